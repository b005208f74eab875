namespace Primary.Models
{
    /// <summary>
    /// A schedule entry of DynamicDataProvider.Schedule: its key, value and display name.
    /// </summary>
    public class KeyValueEntry
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Name { get; set; }
    }
}
