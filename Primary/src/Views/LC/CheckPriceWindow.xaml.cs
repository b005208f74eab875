/*
 * Code-behind for a WPF window that only builds its XAML-defined content, with no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.LC
{
    /// <summary>
    /// CheckPriceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CheckPriceWindow : Window
    {
        public CheckPriceWindow()
        {
            InitializeComponent();
        }
    }
}
