/*
 * WPF window code-behind whose only work is loading the window's XAML markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// BulkAddTrackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BulkAddTrackWindow : Window
    {
        public BulkAddTrackWindow()
        {
            InitializeComponent();
        }
    }
}
