using RPT.Views.WIN;

namespace RPT.Utils
{
    /// <summary>
    /// A short message that shows itself on top and closes on its own, without waiting for the
    /// user as a MessageBox does.
    /// </summary>
    public class Toast
    {
        public static void Show(string message)
        {
            new ToastWindow(message, 2);
        }
    }
}
