using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.LC
{
    /// <summary>
    /// AddCostWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddCostWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads the window's XAML, so no named element exists before this
        /// call.
        /// </summary>
        public AddCostWindow()
        {
            InitializeComponent();
        }
    }
}
