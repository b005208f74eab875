using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerBalanceChangeRecordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerBalanceChangeRecordWindow : Window
    {
        /// <summary>
        /// Window listing a customer's balance change records; its XAML holds an empty grid.
        /// </summary>
        public CustomerBalanceChangeRecordWindow()
        {
            // Loads the XAML markup; any later setup must follow this call.
            InitializeComponent();
        }
    }
}
