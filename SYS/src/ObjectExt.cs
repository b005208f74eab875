using Core.Proxy;

namespace SYS
{
    /// <summary>
    /// Call forms the SYS files use: <c>value.Convert&lt;T&gt;()</c> for Core.Proxy.Converter and
    /// <c>"Lang.Key".Get()</c> for Core.Proxy.Language.
    /// </summary>
    internal static class ObjectExt
    {
        public static T Convert<T>(this object value)
        {
            return Converter.Convert<T>(value);
        }

        public static string Get(this string key)
        {
            return Language.Get(key);
        }
    }
}
