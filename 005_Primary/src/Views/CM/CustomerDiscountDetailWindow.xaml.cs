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
    }
}
