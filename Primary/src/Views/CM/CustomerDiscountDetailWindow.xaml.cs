using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerDiscountDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerDiscountDetailWindow : Window
    {
        /// <summary>
        /// Customer discount detail window with an empty grid in its XAML.
        /// </summary>
        public CustomerDiscountDetailWindow()
        {
            // Builds the window from its XAML before any other setup.
            InitializeComponent();
        }

        /// <summary>
        /// Loads the discounts of the client the caller set; the table is needed before lines can be added.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CustomerDiscountDetailViewModel).QueryCommand.Execute();
        }
    }
}
