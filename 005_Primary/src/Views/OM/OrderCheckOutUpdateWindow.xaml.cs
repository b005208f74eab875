#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderCheckOutUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutUpdateWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderCheckOutUpdateWindow()
        {
            InitializeComponent();
        }
    }
}
