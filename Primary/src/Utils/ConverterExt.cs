using Core.Proxy;

namespace Primary.Utils
{
    /// <summary>
    /// value.Convert&lt;T&gt;(): the call form of Core.Proxy.Converter.Convert the list pages use on
    /// row cells and texts.
    /// </summary>
    public static class ConverterExt
    {
        public static T Convert<T>(this object value)
        {
            return Converter.Convert<T>(value);
        }
    }
}
