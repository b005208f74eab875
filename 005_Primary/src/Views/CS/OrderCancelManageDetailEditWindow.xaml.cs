using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderCancelManageDetailEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCancelManageDetailEditWindow : Window
    {
        /// <summary>
        /// Loads the edit window's XAML. Named elements are usable only after this call, so later
        /// setup must follow it.
        /// </summary>
        public OrderCancelManageDetailEditWindow()
        {
            InitializeComponent();
        }
    }
}
