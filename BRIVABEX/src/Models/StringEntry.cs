namespace BRIVABEX.Models
{
    /// <summary>
    /// A choice-list entry with a string value. The "none" entry has only its Name, so its Value is null.
    /// </summary>
    public class StringEntry
    {
        public string Value { get; set; }

        public string Name { get; set; }
    }
}
