using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Primary.Views.WIN;
using Newtonsoft.Json.Linq;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderEditingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderEditingWindow : Window
    {
        public OrderEditingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OrderEditingViewModel)?.QueryCommand.Execute();
        }

        /// <summary>
        /// Opens the image in a modal viewer, and only on a double click. The handler must be
        /// attached to an Image, because sender is cast to Image.
        /// </summary>
        private void ImageClick(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 1 is a single click and is ignored, so double and later clicks open
            // the viewer.
            if (e.ClickCount > 1)
            {
                ImageWindow imgwd = new ImageWindow();
                imgwd.Source = (sender as Image).Source;
                // ShowDialog blocks this window until the viewer closes.
                imgwd.ShowDialog();
            }
        }

        /// <summary>
        /// Selects the whole text on focus, so typing replaces the old value. Only attach this to
        /// TextBox elements.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            txtBox.SelectAll();
        }
    }
}
