using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderBillSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillSettingWindow : Window
    {
        public ServiceProviderBillSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On load the view model reads the saved bill settings.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.ServiceProviderBillSettingViewModel).LoadCommand.Execute();
        }
    }
}
