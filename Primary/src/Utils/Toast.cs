using Primary.Views.WIN;

namespace Primary.Utils
{
    /// <summary>
    /// A short notice that closes itself (Views/WIN/ToastWindow).
    /// </summary>
    public class Toast
    {
        /// <summary>How long a notice stays, in seconds.</summary>
        private const double Seconds = 2;

        public static void Show(string tip)
        {
            // ToastWindow shows itself and starts its own close timer.
            new ToastWindow(tip, Seconds);
        }
    }
}
