#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// MainNumberSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainNumberSelectWindow : Window
    {
        /// <summary>
        /// The window is defined in XAML; this constructor only loads the markup.
        /// </summary>
        public MainNumberSelectWindow()
        {
            InitializeComponent();
        }
    }
}
