/*
 * Window whose controls and bindings all come from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// DetailedBillAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DetailedBillAddWindow : Window
    {
        public DetailedBillAddWindow()
        {
            // Must run before any control is touched.
            InitializeComponent();
        }
    }
}
