/*
 * Code-behind for a WPF window that builds its XAML-defined content and adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.LC
{
    /// <summary>
    /// PriceTemplateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceTemplateWindow : Window
    {
        public PriceTemplateWindow()
        {
            InitializeComponent();
        }
    }
}
