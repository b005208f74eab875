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

        /// <summary>
        /// On load the view model reads the refund the opener set (RefundRow), or a new batch.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.ServiceProviderBillAddRefundWindowViewModel).InitCommand.Execute();
        }
    }
}
