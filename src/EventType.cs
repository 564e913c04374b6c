/*
 * Lists the kinds of event that can be recorded, each with display text in a Description
 * attribute; Null is zero and the rest count up from one.
 */
using System.ComponentModel;

namespace Cardio.Research
{
    /// <summary>
    /// Event types
    /// </summary>
    public enum EventType : long
    {
        [Description("")]
        Null = 0,

        [Description("Болезнь")]
        Disease,

        [Description("Прием лекарств")]
        Drug,

        [Description("Прием алкоголя")]
        Alcohol,

        [Description("Переедание")]
        Overeating,

        [Description("Недосыпание")]
        NoSleep,

        [Description("Кардиостимулятор")]
        Pacer,
    };
}
