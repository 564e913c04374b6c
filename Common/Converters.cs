using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Cardio.Common
{
    /// <summary>
    /// Shows a DateTime as the culture's short date and time.
    /// </summary>
    public class TsTypeConverter : DateTimeConverter
    {
        private readonly string format;

        public TsTypeConverter() : this("g") { }

        protected TsTypeConverter(string format)
        {
            this.format = format;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is DateTime && destinationType == typeof(string))
                return ((DateTime)value).ToString(format, culture);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Shows a DateTime as the culture's short date, and reads it back from that text.
    /// </summary>
    public class DateTypeConverter : TsTypeConverter
    {
        public DateTypeConverter() : base("d") { }
    }

    /// <summary>
    /// Shows an enum value as the text of its [Description], and reads it back from that text.
    /// </summary>
    public class EnumTypeConverter : EnumConverter
    {
        public EnumTypeConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            string name = value == null || destinationType != typeof(string) ? null : Enum.GetName(EnumType, value);
            if (name != null)
                return Description(EnumType.GetField(name));
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            FieldInfo field = EnumType.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => Description(f).Equals(value));
            return field != null ? field.GetValue(null) : base.ConvertFrom(context, culture, value);
        }

        private static string Description(FieldInfo field)
        {
            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? field.Name : attribute.Description;
        }
    }
}
