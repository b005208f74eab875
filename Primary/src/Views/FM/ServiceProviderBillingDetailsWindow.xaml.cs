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

        /// <summary>
        /// On load the view model builds the empty bill-detail table that 添加行, 删除行 and 导入 fill.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.ServiceProviderBillingDetailsViewModel).QueryCommand.Execute();
        }
    }
}
