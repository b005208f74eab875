using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels.LC;

namespace Primary.Views.LC
{
    /// <summary>
    /// SupplierCostAreaSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierCostAreaSettingWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads this window's XAML; named elements are unavailable before this
        /// call.
        /// </summary>
        public SupplierCostAreaSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the zones of the cost table whose Id the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SupplierCostAreaSettingViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// Shows the selected zone's destination and status.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SupplierCostAreaSettingViewModel).PriceSelectedCommand.Execute();
        }
    }
}
