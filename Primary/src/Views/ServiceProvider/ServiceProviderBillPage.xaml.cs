/*
 * Code-behind for a page defined wholly in XAML; the constructor only builds it.
 */
using System.Windows.Controls;

namespace Primary.Views.ServiceProvider
{
    /// <summary>
    /// ServiceProviderBillPage.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillPage : Page
    {
        public ServiceProviderBillPage()
        {
            InitializeComponent();
        }
    }
}
