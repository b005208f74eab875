#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderCheckOutAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutAddWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderCheckOutAddWindow()
        {
            InitializeComponent();
        }
    }
}
