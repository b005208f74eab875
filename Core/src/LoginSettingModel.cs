namespace Core
{
    /// <summary>
    /// 登录设置
    /// </summary>
    [System.Serializable]
    public class LoginSettingModel
    {
        /// <summary>
        /// 登录名
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 记住密码
        /// </summary>
        public bool IsRememberPassword { get; set; }

        /// <summary>
        /// 自动登录
        /// </summary>
        public bool IsAutoLogin { get; set; }
    }
}
