namespace Core.Proxy
{
    /// <summary>
    /// 常量
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// 服务地址
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                return Language.Get("server.url");
            }
        }
    }
}
