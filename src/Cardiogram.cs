/*
 * Presents a cardiogram JSON record as five typed properties. Every one of them is read-only,
 * whatever the wrapper's own flag.
 */
using System;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using Cardio.Common;

namespace Cardio.Research
{
    /// <summary>
    /// A cardiogram record as the grid and the property grid show it.
    /// </summary>
    public class Cardiogram : DynamicObjectWrapper
    {
        public Cardiogram(JObject obj, bool readOnly)
            : base(obj, readOnly)
        {
            // The leading tabs do not show, but they make the property grid sort this category
            // ahead of categories that have no tabs.
            fields.Add("id", new Field { Category = "\t\t\tСистемные", Name = "Id", Type = typeof(long), ReadOnly = true });
            // The JSON value is milliseconds since the epoch; the wrapper makes it a local
            // DateTime, and TsTypeConverter shows it as short date and time.
            fields.Add("ts", new Field { Category = "\t\t\tСистемные", Name = "Дата изменения", Type = typeof(DateTime), ReadOnly = true, Attributes = new Attribute[] { new TypeConverterAttribute(typeof(TsTypeConverter)) } });
            fields.Add("accountId", new Field { Category = "\t\t\tСистемные", Name = "Пациент", Type = typeof(long), ReadOnly = true });
            fields.Add("date", new Field { Name = "Дата записи", Type = typeof(DateTime), ReadOnly = true, Attributes = new Attribute[] { new TypeConverterAttribute(typeof(TsTypeConverter)) } });
            // This field has no Type, so it is shown as a string.
            fields.Add("file", new Field { Name = "Записи", ReadOnly = true });
        }
    }
}
