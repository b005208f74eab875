namespace Primary.Models
{
    /// <summary>
    /// An employee of DynamicDataProvider.User.
    /// </summary>
    public class User : Selectable
    {
        public string Id { get; set; }

        public string Account { get; set; }

        public string Name { get; set; }
    }
}
