using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderTrackingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderTrackingWindow : Window
    {
        /// <summary>
        /// Loads the tracking window's XAML. Its named controls exist only after this call.
        /// </summary>
        public OrderTrackingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OrderTrackingViewModel)?.QueryCommand.Execute();
        }
    }
}
