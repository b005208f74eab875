/*
 * Code-behind for a WPF page, not a window, that only loads its XAML markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderCancelManagePage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCancelManagePage : Page
    {
        public OrderCancelManagePage()
        {
            InitializeComponent();
        }

    }
}
