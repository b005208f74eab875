/*
 * Code-behind for a WPF page; the constructor loads its XAML markup, and nothing else runs here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using Primary.Views.WIN;
using Controls;
using Newtonsoft.Json.Linq;
using Export;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderManagementPage : Page
    {
        public OrderManagementPage()
        {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
