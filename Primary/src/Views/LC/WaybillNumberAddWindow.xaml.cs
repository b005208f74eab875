/*
 * Code-behind for a WPF window that only builds its XAML-defined content and defines no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.LC
{
    /// <summary>
    /// WaybillNumberAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WaybillNumberAddWindow : Window
    {
        public WaybillNumberAddWindow()
        {
            InitializeComponent();
        }
    }
}
