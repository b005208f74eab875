using Core.Proxy;
using Primary.Data;
using System;

namespace Primary.Utils
{
    /// <summary>
    /// 资源文字: LineSetting's ResourceUtils (Status) and what Primary's pages call besides, the
    /// display text of a stored code for grid and export columns.
    /// </summary>
    public class ResourceUtils : LineSetting.Utils.ResourceUtils
    {
        /// <summary>
        /// The text of resource "Lang.Enum.{type}.{value}", the keys EnumProvider's lists use; a
        /// null or DBNull value gives an empty text, a value without a resource gives the key.
        /// </summary>
        public static string Enum(string type, object value)
        {
            if (value == null || value == DBNull.Value)
                return "";
            return Language.TryGet("Lang.Enum." + type + "." + value);
        }

        /// <summary>
        /// The name of the receiving account whose value is the given one (the provider's
        /// BankAccount list); an account not in the list is shown as it is.
        /// </summary>
        public static string DataSource(DynamicDataProvider provider, object value)
        {
            if (value == null || value == DBNull.Value)
                return "";
            string text = value.ToString();
            foreach (var entry in provider.BankAccount)
            {
                if (entry.Value == text)
                    return entry.Name;
            }
            return text;
        }
    }
}
