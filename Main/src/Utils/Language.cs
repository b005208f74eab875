namespace Main.Utils
{
    /// <summary>
    /// The login window's texts, read from the application's resources as Core.Proxy.Language reads them.
    /// </summary>
    public class Language
    {
        public static string Get(string key)
        {
            return Core.Proxy.Language.Get(key);
        }

        public static string TryGet(string key)
        {
            return Core.Proxy.Language.TryGet(key);
        }

        public static string Get(string key, string arg)
        {
            return Core.Proxy.Language.Get(key, arg);
        }
    }
}
