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
    }
}
