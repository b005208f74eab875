using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderBillAddPaymentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillAddPaymentWindow : Window
    {
        public ServiceProviderBillAddPaymentWindow()
        {
            InitializeComponent();
        }
    }
}
