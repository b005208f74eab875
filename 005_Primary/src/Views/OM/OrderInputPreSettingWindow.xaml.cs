#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderInputPreSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderInputPreSettingWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderInputPreSettingWindow()
        {
            InitializeComponent();
        }
    }
}
