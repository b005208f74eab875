using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// ServiceTypeManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceTypeManagementPage : Page
    {
        /// <summary>
        /// Builds the page from its XAML; named elements and bindings exist only after this call.
        /// </summary>
        public ServiceTypeManagementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the service types when the page opens, so its table exists before 新增 uses it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceTypeManagementViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// Copies the selected service type into the edit fields and lists its cost items.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ServiceTypeManagementViewModel).SelectionChangeCommand.Execute();
        }
    }
}
