using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cardio.Common
{
    /// <summary>
    /// How one JSON field is shown: display name, category, type (string when unset) and the
    /// attributes (converter, editor) of its property.
    /// </summary>
    public class Field
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public Type Type { get; set; }
        public bool ReadOnly { get; set; }
        public Attribute[] Attributes { get; set; }
    }

    /// <summary>
    /// Shows a JSON object to data bindings and the property grid as one typed property for each
    /// entry of fields, named by its JSON key.
    /// </summary>
    public class DynamicObjectWrapper : CustomTypeDescriptor
    {
        private readonly JObject obj;
        private readonly bool readOnly;
        protected Dictionary<string, Field> fields = new Dictionary<string, Field>();

        public DynamicObjectWrapper(JObject obj, bool readOnly)
        {
            this.obj = obj;
            this.readOnly = readOnly;
        }

        /// <summary>
        /// The raw JSON value: long, double, string, bool or null.
        /// </summary>
        public object GetValue(string name)
        {
            JValue value = obj[name] as JValue;
            return value == null ? null : value.Value;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(fields.Select(field => new FieldDescriptor(field.Key, field.Value, readOnly)).ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        private class FieldDescriptor : PropertyDescriptor
        {
            private readonly Field field;
            private readonly bool readOnly;

            public FieldDescriptor(string name, Field field, bool readOnly)
                : base(name, field.Attributes ?? new Attribute[0])
            {
                this.field = field;
                this.readOnly = readOnly || field.ReadOnly;
            }

            public override string DisplayName => field.Name;
            public override string Category => field.Category ?? base.Category;
            public override Type ComponentType => typeof(DynamicObjectWrapper);
            public override bool IsReadOnly => readOnly;
            public override Type PropertyType => field.Type ?? typeof(string);

            /// <summary>
            /// Enums come as their numbers and dates as milliseconds since the epoch.
            /// </summary>
            public override object GetValue(object component)
            {
                object value = ((DynamicObjectWrapper)component).GetValue(Name);
                if (value == null)
                    return null;
                if (PropertyType.IsEnum)
                    return Enum.ToObject(PropertyType, value);
                if (PropertyType == typeof(DateTime))
                    return DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(value)).LocalDateTime;
                return Convert.ChangeType(value, PropertyType, CultureInfo.InvariantCulture);
            }

            public override void SetValue(object component, object value)
            {
                if (value is DateTime)
                    value = new DateTimeOffset((DateTime)value).ToUnixTimeMilliseconds();
                else if (value is Enum)
                    value = Convert.ToInt64(value);
                ((DynamicObjectWrapper)component).obj[Name] = new JValue(value);
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool CanResetValue(object component) => false;
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
