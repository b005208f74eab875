using System.Windows;
using System.ComponentModel.Composition;
using Core;
using System.Windows.Threading;

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderCheckOutAddItemWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutAddItemWindow : Window
    {
        /// <summary>
        /// The window is defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderCheckOutAddItemWindow()
        {
            InitializeComponent();
        }
    }
}
