/*
 * Enums kept as long, matching the JSON numbers, and shown by EnumTypeConverter through their
 * Description text. Each has a Null of 0 with an empty description for an unset value.
 */
using System.ComponentModel;

namespace Cardio.Common
{
    /// <summary>
    /// Account roles; a researcher signs in to this program, a patient's records are browsed.
    /// </summary>
    public enum Role : long
    {
        /// <summary>
        /// When the grid reads back empty text, EnumTypeConverter takes the first field whose
        /// description matches, which is Null.
        /// </summary>
        [Description("")]
        Null = 0,

        [Description("Исследователь")]
        Researcher,

        /// <summary>
        /// Patient is fixed at 5, so Researcher is 1 and Role takes the values 0, 1 and 5;
        /// Service.Login sends this number as the role.
        /// </summary>
        [Description("Пациент")]
        Patient = 5,
    };

    public enum Gender : long
    {
        [Description("")]
        Null = 0,

        [Description("Мужской")]
        Male,

        [Description("Женский")]
        Female,
    };

    public enum Blood : long
    {
        [Description("")]
        Null = 0,

        [Description("0 (I)")]
        O,

        [Description("A (II)")]
        A,

        [Description("B (III)")]
        B,

        [Description("AB (IV)")]
        AB,
    };

    public enum EyesColor : long
    {
        [Description("")]
        Null = 0,

        [Description("Голубые")]
        Blue,

        [Description("Серые")]
        Gray,

        [Description("Зеленые")]
        Green,

        [Description("Карие")]
        Brown,
    };

    public enum HairColor : long
    {
        [Description("")]
        Null = 0,

        [Description("Черные")]
        Black,

        [Description("Каштановые")]
        Brown,

        [Description("Русые")]
        LightBrown,

        [Description("Светлые")]
        Blond,

        [Description("Рыжие")]
        Red,
    };
}
