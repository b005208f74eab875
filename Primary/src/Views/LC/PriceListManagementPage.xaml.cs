using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// PriceListManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListManagementPage : Page
    {
        /// <summary>
        /// Builds the page from its XAML; named elements and bindings exist only after this call.
        /// </summary>
        public PriceListManagementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the zones of the selected table.
        /// </summary>
        private void PriceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as PriceListManagementViewModel).PriceSelectedCommand.Execute();
        }

        /// <summary>
        /// Loads the rates of the selected zone.
        /// </summary>
        private void AreaGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as PriceListManagementViewModel).AreaSelectedCommand.Execute();
        }

        /// <summary>
        /// Copies the selected rate into the edit fields.
        /// </summary>
        private void PriceItemGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as PriceListManagementViewModel).PriceItemSelectionChangedCommand.Execute();
        }
    }
}
