/*
 * Presents a profile JSON object as a set of described fields for property display, through the
 * field table inherited from DynamicObjectWrapper. Each entry maps a JSON key to a display name
 * and, optionally, a category, a value type, a read-only flag and attributes that attach
 * converters or editors. The id, ts and role entries share one category and are marked read-only
 * themselves; the remaining entries set no ReadOnly flag of their own.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Cardio.Common;
using Newtonsoft.Json.Linq;

namespace Cardio.Research {
    public class Profile : DynamicObjectWrapper {
        public Profile(JObject obj, bool readOnly) :
        base(obj, readOnly) {
            // The keys passed to fields.Add are the JSON property names of the profile object.
            fields.Add("id", new Field {
                Category = "\t\t\tСистемные",
                Name = "Id",
                ReadOnly = true,
                Type = typeof(long)
            });
            // Declared as DateTime, with TsTypeConverter attached through a
            // TypeConverterAttribute.
            fields.Add("ts", new Field {
                Attributes = new Attribute[] { new TypeConverterAttribute(typeof(TsTypeConverter)) },
                Category = "\t\t\tСистемные",
                Name = "Дата изменения",
                ReadOnly = true,
                Type = typeof(System.DateTime)
            });
            // role, gender, blood, eyesColor and hairColor all declare their enum type and attach
            // EnumTypeConverter.
            fields.Add("role", new Field {
                Attributes = new Attribute[] { new TypeConverterAttribute(typeof(EnumTypeConverter)), },
                Category = "\t\t\tСистемные",
                Name = "Роль",
                ReadOnly = true,
                Type = typeof(Role)
            });
            // Combines a custom editor, StartDateEditor registered as a UITypeEditor, with
            // DateTypeConverter.
            fields.Add("birthdate", new Field {
                Attributes = new Attribute[] { new EditorAttribute(typeof(StartDateEditor), typeof(UITypeEditor)),
                new TypeConverterAttribute(typeof(DateTypeConverter)) },
                Name = "Дата рождения",
                Type = typeof(System.DateTime),
            });
            fields.Add("gender", new Field {
                Attributes = new Attribute[] { new TypeConverterAttribute(typeof(EnumTypeConverter)), },
                Name = "Пол",
                Type = typeof(Gender)
            });
            fields.Add("height", new Field {
                Name = "Рост",
                Type = typeof(double)
            });
            fields.Add("weight", new Field {
                Name = "Вес",
                Type = typeof(double)
            });
            fields.Add("blood", new Field {
                Attributes = new Attribute[] { new TypeConverterAttribute(typeof(EnumTypeConverter)), },
                Name = "Группа крови",
                Type = typeof(Blood)
            });
            fields.Add("pacer", new Field {
                Name = "К/С: наличие",
                Type = typeof(bool)
            });
            // commentary, birthplace and profession set only a display name, with no Type,
            // category or attributes.
            fields.Add("commentary", new Field {
                Name = "Комментарий"
            });
            fields.Add("birthplace", new Field {
                Name = "Место рождения"
            });
            fields.Add("profession", new Field {
                Name = "Профессия"
            });
            fields.Add("smoking", new Field {
                Name = "Курильщик",
                Type = typeof(bool)
            });
            fields.Add("eyesColor", new Field {
                Attributes = new Attribute[] { new TypeConverterAttribute(typeof(EnumTypeConverter)), },
                Name = "Цвет глаз",
                Type = typeof(EyesColor)
            });
            fields.Add("hairColor", new Field {
                Attributes = new Attribute[] { new TypeConverterAttribute(typeof(EnumTypeConverter)), },
                Name = "Цвет волос",
                Type = typeof(HairColor)
            });
        }
    }
}
