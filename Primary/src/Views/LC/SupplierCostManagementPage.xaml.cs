using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;
using Primary.ViewModels.LC;

namespace Primary.Views.LC
{
    /// <summary>
    /// SupplierCostManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierCostManagementPage : Page
    {
        /// <summary>
        /// Builds the page from its XAML; named elements and bindings exist only after this call.
        /// </summary>
        public SupplierCostManagementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the zones of the selected table.
        /// </summary>
        private void PriceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SupplierCostManagementViewModel).PriceSelectedCommand.Execute();
        }

        /// <summary>
        /// Loads the rates of the selected zone.
        /// </summary>
        private void AreaGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SupplierCostManagementViewModel).AreaSelectedCommand.Execute();
        }

        /// <summary>
        /// Copies the selected rate into the edit fields.
        /// </summary>
        private void PriceItemGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SupplierCostManagementViewModel).PriceItemSelectionChangedCommand.Execute();
        }
    }
}
