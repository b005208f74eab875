using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// AccountBalanceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AccountBalanceWindow : Window
    {
        /// <summary>
        /// Account balance window; its XAML declares an empty grid.
        /// </summary>
        public AccountBalanceWindow()
        {
            // Builds the window from its XAML before any other code.
            InitializeComponent();
        }

        /// <summary>
        /// Loads the balance of the account the caller set before ShowDialog.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CM.AccountBalanceViewModel).QueryCommand.Execute();
        }
    }
}
