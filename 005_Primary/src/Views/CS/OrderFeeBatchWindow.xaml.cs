using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderFeeBatchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderFeeBatchWindow : Window
    {
        /// <summary>
        /// Loads the batch fee window's XAML so its controls exist before use.
        /// </summary>
        public OrderFeeBatchWindow()
        {
            InitializeComponent();
        }
    }
}
