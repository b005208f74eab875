using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderBillingDetailsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillingDetailsWindow : Window
    {
        public ServiceProviderBillingDetailsWindow()
        {
            InitializeComponent();
        }
    }
}
