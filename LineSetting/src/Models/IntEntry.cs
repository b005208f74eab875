/*
 * Pairs an integer value with its display name for drop-down lists.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 整数值的下拉项
    /// </summary>
    public class IntEntry
    {
        public int Value { get; set; }

        public string Name { get; set; }
    }
}
