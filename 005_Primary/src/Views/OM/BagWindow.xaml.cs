#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// BagWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BagWindow : Window
    {
        /// <summary>
        /// The XAML defines this window; the constructor only loads it.
        /// </summary>
        public BagWindow()
        {
            InitializeComponent();
        }
    }
}
