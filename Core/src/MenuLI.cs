namespace Core
{
    /// <summary>
    /// 二级菜单
    /// </summary>
    public class MenuLI
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 标识
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 加载URL
        /// </summary>
        public string Url { get; set; }
    }
}
