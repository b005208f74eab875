using LineSetting.Views.WIN;

namespace LineSetting.Utils
{
    /// <summary>
    /// 提示信息：弹出一个不需用户确认的提示窗口，数秒后自行关闭
    /// </summary>
    public static class Toast
    {
        /// <summary>
        /// 提示窗口停留的秒数
        /// </summary>
        private const double Seconds = 2;

        public static void Show(string info)
        {
            // ToastWindow shows itself and closes on its own timer.
            new ToastWindow(info, Seconds);
        }
    }
}
