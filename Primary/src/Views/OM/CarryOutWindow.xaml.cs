/*
 * Code-behind for a window whose content and behaviour come wholly from its XAML; it adds no
 * handlers.
 */
#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// CarryOutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CarryOutWindow : Window
    {
        public CarryOutWindow()
        {
            InitializeComponent();
        }
    }
}
