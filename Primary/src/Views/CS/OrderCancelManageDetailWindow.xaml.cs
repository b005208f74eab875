/*
 * WPF window code-behind with no logic of its own; the constructor just loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderCancelManageDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCancelManageDetailWindow : Window
    {
        public OrderCancelManageDetailWindow()
        {
            InitializeComponent();
        }

    }
}
