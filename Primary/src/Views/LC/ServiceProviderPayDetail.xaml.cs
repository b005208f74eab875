using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.LC
{
    /// <summary>
    /// ServiceProviderPayDetail.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderPayDetail : Window
    {
        /// <summary>
        /// InitializeComponent loads this window's XAML; named elements are unavailable before this
        /// call.
        /// </summary>
        public ServiceProviderPayDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the transactions of the provider the caller set in ServiceId.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceProviderPayDetailViewModel).LoadedCommand.Execute();
        }

        /// <summary>
        /// Lets the view model stop its work when the window goes away.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceProviderPayDetailViewModel).UnLoadedCommand.Execute();
        }

        /// <summary>
        /// Opens the selected transaction for editing.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DataContext as ServiceProviderPayDetailViewModel).UpdateCommand.Execute();
        }
    }
}
