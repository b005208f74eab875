/*
 * Code-behind for a WPF window whose constructor only loads the markup for the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// TotalCostImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TotalCostImportWindow : Window
    {
        public TotalCostImportWindow()
        {
            InitializeComponent();
        }
    }
}
