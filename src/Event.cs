/*
 * Describes one event record held as a JSON object by registering, in the inherited fields table,
 * an entry per JSON property name with a display name, value type and, where needed, converter or
 * editor attributes. The first five entries share one category and are read-only whatever readOnly
 * is passed; the other five set no category or read-only flag.
 */
using System;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Drawing.Design;
using Cardio.Common;

namespace Cardio.Research
{
    public class Event : DynamicObjectWrapper
    {
        public Event(JObject obj, bool readOnly)
            : base(obj, readOnly)
        {
            fields.Add("id", new Field { Category = "\t\t\tСистемные", Name = "Id", Type = typeof(long), ReadOnly = true });
            fields.Add("ts", new Field { Category = "\t\t\tСистемные", Name = "Дата изменения", Type = typeof(DateTime), ReadOnly = true, Attributes = new Attribute[] { new TypeConverterAttribute(typeof(TsTypeConverter)) } });
            fields.Add("accountId", new Field { Category = "\t\t\tСистемные", Name = "Пациент", Type = typeof(long), ReadOnly = true });
            fields.Add("issuerId", new Field { Category = "\t\t\tСистемные", Name = "Создатель", Type = typeof(long), ReadOnly = true });
            fields.Add("deleted", new Field { Category = "\t\t\tСистемные", Name = "Удалено", Type = typeof(bool), ReadOnly = true });
            fields.Add("type", new Field { Name = "Тип", Type = typeof(EventType), Attributes = new Attribute[] { new TypeConverterAttribute(typeof(EnumTypeConverter)) } });
            fields.Add("code", new Field { Name = "Код" });
            // Start and end dates each get their own editor but share one date converter, while ts
            // above uses a separate timestamp converter.
            fields.Add("startDate", new Field { Name = "Дата начала", Type = typeof(DateTime), Attributes = new Attribute[] { new EditorAttribute(typeof(StartDateEditor), typeof(UITypeEditor)), new TypeConverterAttribute(typeof(DateTypeConverter)) } });
            fields.Add("endDate", new Field { Name = "Дата окончания", Type = typeof(DateTime), Attributes = new Attribute[] { new EditorAttribute(typeof(EndDateEditor), typeof(UITypeEditor)), new TypeConverterAttribute(typeof(DateTypeConverter)) } });
            fields.Add("commentary", new Field { Name = "Комментарий" });
        }
    }
}
