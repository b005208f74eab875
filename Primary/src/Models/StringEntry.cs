namespace Primary.Models
{
    /// <summary>
    /// A choice-list entry with a string value (Data/EnumProvider, DynamicDataProvider). The "none" entry has only its Name.
    /// </summary>
    public class StringEntry : Selectable
    {
        public StringEntry()
        {
        }

        public StringEntry(string value, string name)
        {
            Value = value;
            Name = name;
        }

        public string Value { get; set; }

        public string Name { get; set; }
    }
}
