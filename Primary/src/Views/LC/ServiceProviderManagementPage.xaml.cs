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

        /// <summary>
        /// Reads the service providers when the page opens, so its table exists before 新增 uses it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceProviderManagementViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// Copies the selected provider into the edit fields.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ServiceProviderManagementViewModel).SelectionChangeCommand.Execute();
        }
    }
}
