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

        /// <summary>
        /// Loads the records of the client whose Id the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CustomerBalanceChangeRecordViewModel).QueryCommand.Execute();
        }
    }
}
