/*
 * Looks up strings in the WPF application resources, so Application.Current must exist and hold
 * the keys. Get throws ResourceReferenceKeyNotFoundException for a missing key, while TryGet
 * returns the key itself. The formatting overloads fetch the pattern with Get and each argument
 * with TryGet; for example, pattern "{0} saved" with argument "Order" and no resource for it gives
 * "Order saved".
 */
using System;
using System.Windows;

namespace Core.Proxy
{
    /// <summary>
    /// 维护多语言的地方
    /// </summary>
    public class Language
    {
        public static string Get(string key)
        {
            return Convert.ToString(Application.Current.FindResource(key));
        }
        public static string TryGet(string key)
        {
            try
            {
                return Convert.ToString(Application.Current.FindResource(key));
            }
            catch (ResourceReferenceKeyNotFoundException) {
                return key;
            }
        }
        public static string Get(string key,string arg)
        {
            return String.Format(Get(key), TryGet(arg));
        }
        public static string Get(string key, string arg1,string arg2)
        {
            return String.Format(Get(key), TryGet(arg1), TryGet(arg2));
        }
        public static string Get(string key, string arg1, string arg2,string arg3)
        {
            return String.Format(Get(key), TryGet(arg1), TryGet(arg2), TryGet(arg3));
        }
        /// <summary>
        /// This is an instance method, unlike the rest, and its args are inserted as given, without
        /// any resource lookup.
        /// </summary>
        public string Get(string key,string[] args)
        {
            return String.Format(Language.Get(key), args);
        }
    }
}
