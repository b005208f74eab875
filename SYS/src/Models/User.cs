namespace SYS.Models
{
    /// <summary>
    /// A row of t_user as DynamicDataProvider lists it.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
    }
}
