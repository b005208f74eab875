namespace SYS.Models
{
    /// <summary>
    /// A cost template or bill type, listed by name.
    /// </summary>
    public class ExpressModel
    {
        public string Name { get; set; }
    }
}
