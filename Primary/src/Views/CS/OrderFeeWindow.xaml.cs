/*
 * WPF window code-behind whose constructor only loads the XAML markup for the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderFeeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderFeeWindow : Window
    {
        public OrderFeeWindow()
        {
            InitializeComponent();
        }
    }
}
