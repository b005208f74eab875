namespace SYS.Models
{
    /// <summary>
    /// One choice of a pick list: Value is the stored code, Name the text shown.
    /// </summary>
    public class StringEntry
    {
        public StringEntry() { }

        public StringEntry(string value, string name)
        {
            Value = value;
            Name = name;
        }

        public string Value { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
