/*
 * Checks how the shared converters turn values into the text the grids show and back.
 * EnumTypeConverter maps enum members, and raw long numbers, to their descriptions, and reads both
 * descriptions and member names. The date converters format and parse under a culture with fixed
 * patterns. EndDateEditor moves a picked date to the end of its day.
 */
using System;
using System.Globalization;
using Cardio.Common;
using Cardio.Research;
using Xunit;

namespace Cardio.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void EnumTypeConverterReadsAndShowsDescriptions()
        {
            EnumTypeConverter converter = new EnumTypeConverter(typeof(EventType));

            Assert.Equal("Кардиостимулятор", converter.ConvertTo(EventType.Pacer, typeof(string)));
            // A raw long, the way JSON numbers arrive, gets the description of the member with
            // that number.
            Assert.Equal("Болезнь", converter.ConvertTo(1L, typeof(string)));
            // The Null member maps to an empty string, and the empty string maps back to Null.
            Assert.Equal("", converter.ConvertTo(EventType.Null, typeof(string)));
            Assert.Equal(EventType.NoSleep, converter.ConvertFrom("Недосыпание"));
            Assert.Equal(EventType.Null, converter.ConvertFrom(""));
            // On the way in, a member's name is accepted as well as its description.
            Assert.Equal(EventType.Drug, converter.ConvertFrom("Drug"));
        }

        [Fact]
        public void DateConvertersShowDateOrDateAndTime()
        {
            // Fixed patterns on an invariant culture keep the expected strings the same on any
            // machine.
            CultureInfo culture = new CultureInfo("") { DateTimeFormat = { ShortDatePattern = "yyyy-MM-dd", ShortTimePattern = "HH:mm" } };
            DateTime evening = new DateTime(2026, 1, 31, 23, 59, 59, 999);

            Assert.Equal("2026-01-31", new DateTypeConverter().ConvertTo(null, culture, evening, typeof(string)));
            // DateTypeConverter drops the time entirely, while TsTypeConverter keeps hours and
            // minutes but drops seconds and milliseconds.
            Assert.Equal("2026-01-31 23:59", new TsTypeConverter().ConvertTo(null, culture, evening, typeof(string)));
            Assert.Equal(new DateTime(2026, 2, 1), new DateTypeConverter().ConvertFrom(null, culture, "2026-02-01"));
        }

        /// <summary>
        /// Subclassing is the only way the test can reach Day, so Pick passes its date straight
        /// through to it.
        /// </summary>
        class Picker : EndDateEditor
        {
            public DateTime Pick(DateTime date) => Day(date);
        }

        [Fact]
        public void TheEndDateEditorGivesTheDaysLastMillisecond()
        {
            // Noon on 31 January becomes 23:59:59.999 on that same day.
            Assert.Equal(new DateTime(2026, 1, 31, 23, 59, 59, 999), new Picker().Pick(new DateTime(2026, 1, 31, 12, 0, 0)));
        }
    }
}
