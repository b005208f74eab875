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
    }
}
