/*
 * Notification helpers for the user. Most show a modal MessageBox with localized text, SaveSuccess
 * and IsDoing show a non-blocking Toast, and the ShowText overloads open a modal TextWindow for
 * longer text.
 */
using System.Windows;
using System.Windows.Media;
using Controls;
using Core.Proxy;

namespace Primary.Utils
{
    public class MessageUtils
    {
        public static void Show(string info)
        {
            MessageBox.Show(info);
        }

        public static void PleaseCompleteTheInformation()
        {
            MessageBox.Show(Language.Get("Lang.PleaseCompleteTheInformation"));
        }

        public static void Required(string info)
        {
            // The info text comes first, followed directly by the localized suffix with no
            // separator.
            MessageBox.Show(info + Language.Get("Lang.IsRequired"));
        }

        public static void OnlyOneCanBeSelected()
        {
            MessageBox.Show(Language.Get("Lang.OnlyOneCanBeSelected"));

        }

        public static void SaveSuccess()
        {
            Toast.Show(Language.Get("Lang.SaveSuccess"));
        }

        public static void SaveFailed(string errinfo)
        {
            // The error detail goes on its own line after the localized failure text.
            MessageBox.Show(Language.Get("Lang.SaveFailed") + "\r\n" + errinfo);
        }

        public static void IsDoing()
        {
            Toast.Show(Language.Get("Lang.IsDoing"));
        }

        /// <summary>
        /// This overload names the missing field in the required-field message; the parameterless
        /// one reports that there is no data.
        /// </summary>
        public static void NotNull(string key)
        {
            MessageBox.Show(Language.Get("Lang.Validate.Required",key));
        }
        public static void NotNull()
        {
            MessageBox.Show(Language.Get("Lang.Validate.NoData"));
        }
        public static void PleaseCheckTheSata()
        {
            MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
        }

        /// <summary>
        /// Returns true only when OK is pressed. Cancel or closing the box gives false.
        /// </summary>
        public static bool ConfirmWithOkCancel(string confirmInfo)
        {
            if (MessageBox.Show(confirmInfo, Language.Get("Lang.Title.Alert"),
                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                return true;
            }

            return false;
        }

        public static void ShowText(string title, string text)
        {
            var w = new TextWindow {Title = title, Text = text};
            w.ShowDialog();
        }

        public static void ShowText(string title, string text,bool warn)
        {
            var w = new TextWindow();
            if (warn)
            {
                // Warning text is drawn in pure red through the window's foreground brush.
                w.Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            }

            w.Title = title;
            w.Text = text;

            w.ShowDialog();
        }

        public static void ShowText(string text)
        {
            var w = new TextWindow { Title =Language.Get("Lang.Title.Alert"), Text = text };
            w.ShowDialog();
        }
    }
}
