using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderBillAddRefundWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillAddRefundWindow : Window
    {
        public ServiceProviderBillAddRefundWindow()
        {
            InitializeComponent();
        }
    }
}
