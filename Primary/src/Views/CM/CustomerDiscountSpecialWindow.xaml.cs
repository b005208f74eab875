using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerDiscountSpecialWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerDiscountSpecialWindow : Window
    {
        /// <summary>
        /// Window for special customer discounts; its XAML holds an empty grid.
        /// </summary>
        public CustomerDiscountSpecialWindow()
        {
            // Builds the window content from the XAML; other setup must follow.
            InitializeComponent();
        }

        /// <summary>
        /// Builds the special discount table from the Special text the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CustomerDiscountSpecialViewModel).QueryCommand.Execute();
        }
    }
}
