/*
 * WPF page code-behind with no behaviour beyond loading the page's XAML markup in its constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Export;
using Controls;
using Primary.Views.WIN;

namespace Primary.Views.FM
{
    /// <summary>
    /// Interaction logic for ServiceProviderRefundPage.xaml
    /// </summary>
    public partial class ServiceProviderRefundPage : Page
    {
        public ServiceProviderRefundPage()
        {
            InitializeComponent();
        }
    }
}
