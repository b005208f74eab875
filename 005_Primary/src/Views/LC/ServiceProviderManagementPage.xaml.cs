using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// ServiceProviderManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderManagementPage : Page
    {
        /// <summary>
        /// Builds the page from its XAML; named elements, bindings and resources exist only after
        /// this call.
        /// </summary>
        public ServiceProviderManagementPage()
        {
            InitializeComponent();
        }
    }
}
