/*
 * Code-behind for a page that only calls InitializeComponent to build its XAML content; it has no
 * handlers.
 */
#region Using

using Core;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderInboundScanPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderInboundScanPage : Page
    {
        public OrderInboundScanPage()
        {
            InitializeComponent();
        }
    }
}
