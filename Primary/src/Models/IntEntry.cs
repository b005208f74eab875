namespace Primary.Models
{
    /// <summary>
    /// A choice-list entry with an int value (Data/EnumProvider). The "none" entry has only its Name, so its Value is null.
    /// </summary>
    public class IntEntry : Selectable
    {
        public int? Value { get; set; }

        public string Name { get; set; }
    }
}
