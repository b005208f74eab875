/*
 * Window defined entirely by its XAML; the code adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// CostSharingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CostSharingWindow : Window
    {
        public CostSharingWindow()
        {
            // Controls exist only after this call.
            InitializeComponent();
        }
    }
}
