/*
 * Code-behind for a WPF page whose constructor only loads the page's XAML markup; no other code
 * runs here.
 */
using System.Windows;
using System.Windows.Controls;
using Export;
using Controls;
using Primary.Views.WIN;

namespace Primary.Views.FM
{
    /// <summary>
    /// Interaction logic for ServiceProviderPaymentPage.xaml
    /// </summary>
    public partial class ServiceProviderPaymentPage : Page
    {
        public ServiceProviderPaymentPage()
        {
            InitializeComponent();
        }
    }
}
