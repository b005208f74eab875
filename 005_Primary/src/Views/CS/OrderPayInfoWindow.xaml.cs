using System.Windows;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderPayInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderPayInfoWindow : Window
    {
        /// <summary>
        /// Builds the pay info window from its XAML.
        /// </summary>
        public OrderPayInfoWindow()
        {
            InitializeComponent();
        }
    }
}
