/*
 * Builds Profile, Event and Cardiogram from JSON and reads them through TypeDescriptor. It checks
 * property order, display names, categories, read-only flags and the text each property's
 * converter gives under a fixed culture. GetValue is compared against the descriptors to show that
 * it returns the raw JSON value rather than the converted one. An editable Profile is written
 * through its descriptors, and the shared JObject is then checked for the stored numbers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Cardio.Common;
using Cardio.Research;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cardio.Tests
{
    /// <summary>
    /// Records built from JSON as the views build them, read as the property grid and the data
    /// grids read them.
    /// </summary>
    public class WrapperTests
    {
        // App.Main's short date pattern, with a fixed time pattern.
        static readonly CultureInfo culture = new CultureInfo("")
        {
            DateTimeFormat = { ShortDatePattern = "yyyy-MM-dd", ShortTimePattern = "HH:mm" }
        };

        /// <summary>
        /// DateTimeOffset applies the local offset to these unspecified-kind dates, so the
        /// milliseconds convert back to the same local date and time in any time zone.
        /// </summary>
        static readonly long birth = new DateTimeOffset(new DateTime(1980, 5, 17)).ToUnixTimeMilliseconds();
        static readonly long ts = new DateTimeOffset(new DateTime(2026, 3, 4, 9, 30, 0)).ToUnixTimeMilliseconds();

        static JObject ProfileJson()
        {
            // profession, smoking and hairColor are left out, and commentary is null, so both
            // missing and null fields get exercised. weight is written as an integer.
            return JObject.Parse("{\"id\": 7, \"ts\": " + ts + ", \"role\": 5, \"birthdate\": " + birth + ", \"gender\": 2, \"height\": 172.5, \"weight\": 70, \"blood\": 3, \"pacer\": false, \"commentary\": null, \"birthplace\": \"Tver\", \"eyesColor\": 4}");
        }

        static string Shown(object component, string name)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(component)[name];
            // Unlike JobTests, this passes the fixed culture explicitly, so dates format as
            // yyyy-MM-dd and HH:mm.
            return property.Converter.ConvertToString(null, culture, property.GetValue(component));
        }

        [Fact]
        public void ProfileShowsEachFieldInThePropertyGrid()
        {
            Profile profile = new Profile(ProfileJson(), true);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(profile);

            // The properties come out in a fixed order that includes fields absent from the JSON.
            Assert.Equal(new[] { "id", "ts", "role", "birthdate", "gender", "height", "weight", "blood", "pacer", "commentary", "birthplace", "profession", "smoking", "eyesColor", "hairColor" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal("Пол", properties["gender"].DisplayName);
            // The category name includes three leading tab characters, so the expected string must
            // contain them exactly.
            Assert.Equal("\t\t\tСистемные", properties["role"].Category);
            // Building with true makes every property read-only, not just the system fields.
            Assert.All(properties.Cast<PropertyDescriptor>(), p => Assert.True(p.IsReadOnly));
            Assert.Equal(typeof(string), properties["birthplace"].PropertyType);

            Assert.Equal("Пациент", Shown(profile, "role"));
            Assert.Equal("Женский", Shown(profile, "gender"));
            Assert.Equal("B (III)", Shown(profile, "blood"));
            Assert.Equal("1980-05-17", Shown(profile, "birthdate"));
            Assert.Equal("2026-03-04 09:30", Shown(profile, "ts"));
            Assert.Equal(172.5, properties["height"].GetValue(profile));
            // weight is an integer 70 in the JSON but comes back from the descriptor as the double
            // 70.0.
            Assert.Equal(70.0, properties["weight"].GetValue(profile));
            Assert.Null(properties["commentary"].GetValue(profile));
            // A field missing from the JSON reads as null, the same as one set to null.
            Assert.Null(properties["profession"].GetValue(profile));
        }

        [Fact]
        public void GetValueGivesTheRawJsonValue()
        {
            Profile profile = new Profile(ProfileJson(), true);

            // GetValue gives role as the long 5 and birthdate as milliseconds, where the
            // descriptors give an enum member and a date.
            Assert.Equal(5L, (long)profile.GetValue("role"));
            Assert.Equal(birth, profile.GetValue("birthdate"));
            Assert.Equal(172.5, profile.GetValue("height"));
            Assert.Equal(false, profile.GetValue("pacer"));
            Assert.Equal("Tver", profile.GetValue("birthplace"));
            Assert.Null(profile.GetValue("commentary"));
            Assert.Null(profile.GetValue("smoking"));
        }

        [Fact]
        public void AnEditableRecordKeepsItsReadOnlyFieldsAndWritesBackTheRest()
        {
            JObject json = ProfileJson();
            // Building with false makes the fields editable, yet id and role stay read-only.
            Profile profile = new Profile(json, false);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(profile);

            Assert.True(properties["id"].IsReadOnly);
            Assert.True(properties["role"].IsReadOnly);
            Assert.False(properties["gender"].IsReadOnly);

            // The description text is parsed to a member, and the JObject then stores that
            // member's number, which is 1 here.
            properties["gender"].SetValue(profile, properties["gender"].Converter.ConvertFromString(null, culture, "Мужской"));
            // The parsed date is written back as local-midnight Unix milliseconds.
            properties["birthdate"].SetValue(profile, properties["birthdate"].Converter.ConvertFromString(null, culture, "1981-02-03"));
            properties["height"].SetValue(profile, 180.0);

            Assert.Equal(1L, json["gender"].Value<long>());
            Assert.Equal(new DateTimeOffset(new DateTime(1981, 2, 3)).ToUnixTimeMilliseconds(), json["birthdate"].Value<long>());
            Assert.Equal(180.0, json["height"].Value<double>());
            // Reading through the descriptor after the write gives the enum member again, not the
            // stored number.
            Assert.Equal(Gender.Male, properties["gender"].GetValue(profile));
        }

        [Fact]
        public void EventShowsItsTypeAndDates()
        {
            long start = new DateTimeOffset(new DateTime(2026, 3, 1)).ToUnixTimeMilliseconds();
            // endDate is start plus 86400000 minus 1, the last millisecond of 1 March, so it still
            // shows as 2026-03-01.
            Event ev = new Event(JObject.Parse("{\"id\": 3, \"accountId\": 7, \"deleted\": false, \"type\": 2, \"startDate\": " + start + ", \"endDate\": " + (start + 86400000 - 1) + "}"), true);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(ev);

            Assert.Equal("Прием лекарств", Shown(ev, "type"));
            Assert.Equal(EventType.Drug, properties["type"].GetValue(ev));
            Assert.Equal("2026-03-01", Shown(ev, "startDate"));
            Assert.Equal("2026-03-01", Shown(ev, "endDate"));
            // The raw accountId is converted with Convert.ToInt32, so the test does not depend on
            // which numeric type GetValue returns.
            Assert.Equal(7, Convert.ToInt32(ev.GetValue("accountId")));
            // Editing endDate goes through EndDateEditor, whose Day moves the picked date to the
            // last millisecond of that day.
            Assert.IsType<EndDateEditor>(properties["endDate"].GetEditor(typeof(System.Drawing.Design.UITypeEditor)));
        }

        [Fact]
        public void CardiogramGivesWhatTheCardiogramsTabReads()
        {
            // file holds a string that is itself a JSON object whose keys are 100 and 200.
            Cardiogram cardiogram = new Cardiogram(JObject.Parse("{\"id\": 11, \"ts\": " + ts + ", \"accountId\": 7, \"date\": " + ts + ", \"file\": \"{\\\"100\\\": 1, \\\"200\\\": 1}\"}"), true);

            Assert.Equal(11L, Convert.ToInt64(cardiogram.GetValue("id")));
            Assert.Equal(ts, Convert.ToInt64(cardiogram.GetValue("date")));
            // The file string has to be parsed separately before its keys can be listed.
            Assert.Equal(new[] { "100", "200" }, JObject.Parse((string)cardiogram.GetValue("file")).Properties().Select(x => x.Name));
            Assert.Equal("2026-03-04 09:30", Shown(cardiogram, "date"));
            // Through the descriptor, accountId comes back as a long.
            Assert.Equal(7L, TypeDescriptor.GetProperties(cardiogram)["accountId"].GetValue(cardiogram));
        }
    }
}
