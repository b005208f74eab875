using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.Common
{
    /// <summary>
    /// The wait window shown while a long call runs (Base/WindowExt, the SKU sync and the track
    /// query): a borderless box with a running progress bar, closed by the caller when done.
    /// </summary>
    public class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Width = 240;
            Height = 40;
            Content = new ProgressBar { IsIndeterminate = true, Margin = new Thickness(8) };
        }
    }
}
