/*
 * Holds a Value and Name pair; the parameterless constructor leaves both null, while the other
 * sets both at once.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 字符串值的下拉项
    /// </summary>
    public class StringEntry
    {
        public StringEntry()
        {
        }

        /// <summary>
        /// Argument order is value, then name.
        /// </summary>
        public StringEntry(string value, string name)
        {
            Value = value;
            Name = name;
        }

        public string Value { get; set; }

        public string Name { get; set; }
    }
}
