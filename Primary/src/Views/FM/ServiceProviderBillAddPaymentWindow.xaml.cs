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

        /// <summary>
        /// On load the view model reads the payment the opener set (PaymentRow), or an empty one.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.ServiceProviderBillAddPaymentWindowViewModel).OperateCommand.Execute("Init");
        }
    }
}
