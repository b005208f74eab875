using Core.Proxy;

namespace Primary
{
    /// <summary>
    /// The call form the Primary files use for Core.Proxy.Converter: <c>value.Convert&lt;T&gt;()</c>.
    /// </summary>
    internal static class ObjectExt
    {
        public static T Convert<T>(this object value)
        {
            return Converter.Convert<T>(value);
        }
    }
}
