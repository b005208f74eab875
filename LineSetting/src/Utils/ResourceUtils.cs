using System;
using Core.Proxy;

namespace LineSetting.Utils
{
    /// <summary>
    /// 资源文字：状态码转显示文字
    /// </summary>
    public class ResourceUtils
    {
        /// <summary>
        /// The text of resource "Lang.Status.{type}.{value}", e.g. type "Default" and value 1 give
        /// the text of "Lang.Status.Default.1". A null or DBNull value gives an empty text.
        /// </summary>
        public static string Status(string type, object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            return Language.TryGet("Lang.Status." + type + "." + value);
        }
    }
}
