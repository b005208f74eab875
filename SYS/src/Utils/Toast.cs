using SYS.Views.WIN;

namespace SYS.Utils
{
    /// <summary>
    /// Shows a short notice in a ToastWindow that closes itself.
    /// </summary>
    public class Toast
    {
        public static void Show(string message)
        {
            // ToastWindow shows itself and closes after the given seconds.
            new ToastWindow(message, 2);
        }
    }
}
