using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerDataManagementInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerDataManagementInputWindow : Window
    {
        /// <summary>
        /// Input window for creating or editing customer data; its XAML holds an empty grid.
        /// </summary>
        public CustomerDataManagementInputWindow()
        {
            // Builds the window content from the XAML before any setup.
            InitializeComponent();
        }

        /// <summary>
        /// Loads the client whose Id the caller set (null for a new client).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.Customer.CustomerDataManagementInputViewModel).QueryCommand.Execute();
        }
    }
}
