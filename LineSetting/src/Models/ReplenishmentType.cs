/*
 * Holds one type text as a plain property with no change notification.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 补款类型
    /// </summary>
    public class ReplenishmentType
    {
        public string Type { get; set; }
    }
}
