using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Primary.Models;
using Primary.Views.WIN;

namespace Primary.Views.CS
{
    public partial class PickingEditingWindow : Window
    {
        public PickingEditingWindow()
        {
            // The event handlers below are attached in XAML, so they stay unused until that markup
            // wires them.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.PickingEditingViewModel)?.QueryCommand.Execute();
        }

        /// <summary>
        /// Handle image double clicking event to show full image.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ImageClick(object sender, MouseButtonEventArgs e)
        {
            // The first click of a double-click also raises this event with ClickCount 1, so only
            // the second and later clicks open the viewer.
            if (e.ClickCount > 1)
            {
                // ShowDialog blocks this window until the full-size view is closed; the sender
                // must be an Image or the cast yields null.
                new ImageWindow() { Source = (sender as Image).Source }.ShowDialog();
            }
        }

        /// <summary>
        /// Handle control got focus event to select all text inside.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
