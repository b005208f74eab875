namespace SYS.Models
{
    /// <summary>
    /// One choice of a pick list with a numeric code: Value is the stored code, Name the text shown.
    /// </summary>
    public class IntEntry
    {
        public int Value { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
