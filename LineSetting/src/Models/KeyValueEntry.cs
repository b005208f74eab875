/*
 * Plain data record pairing a string key and value with a display name.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 配置项：键、值与显示名
    /// </summary>
    public class KeyValueEntry
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Name { get; set; }
    }
}
