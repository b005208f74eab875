/*
 * Turns a column name into a property name by lowercasing it, title-casing each word with the
 * current culture and removing underscores: ORDER_NO gives OrderNo, NAME gives Name, and orderNo
 * gives Orderno.
 */
using System.Globalization;

namespace Core.Proxy
{
    /// <summary>
    /// 用来把java风格的名字转成camelcase风格格式
    /// </summary>
    public class PropertyUtils
    {

        public static string ToCamelCase(string name)
        {
            if (name.Contains("_"))
            {
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(name.Replace("_", " ").ToLower()).Replace(" ", "");
            }
            else
            {
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(name.ToLower());
            }

        }
    }

}
