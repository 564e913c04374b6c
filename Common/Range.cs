namespace Cardio.Common
{
    /// <summary>
    /// A page of a server-side list: Items (JObjects) from index Start, of Total in all.
    /// </summary>
    public class Range
    {
        public int Start { get; set; }
        public int Total { get; set; }
        public object[] Items { get; set; }
    }

    /// <summary>
    /// One condition of a list's filter, sent as the query parameter Field.Name=Value.
    /// </summary>
    public class FilterValue
    {
        public FilterField Field { get; set; }
        public string Value { get; set; }
    }

    public class FilterField
    {
        public string Name { get; set; }
    }
}
