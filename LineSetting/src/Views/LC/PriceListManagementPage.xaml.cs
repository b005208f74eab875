/*
 * Drives a three-level drill-down over the page's grids: picking a price list loads its areas,
 * picking an area loads its price items, and picking an item is passed on as it is. Each handler
 * first writes the chosen key into the view model, then runs the command with a null parameter, so
 * the key reaches the command only through PriceId or AreaId.
 */
using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using Core.Proxy;
using LineSetting.ViewModels;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.LC
{
    /// <summary>
    /// PriceListManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListManagementPage : Page
    {
        /// <summary>
        /// The constructor loads the XAML; the handlers below pass the grids' selections to the view model.
        /// </summary>
        public PriceListManagementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cast with as, so this is null until the page's DataContext is a
        /// PriceListManagementViewModel.
        /// </summary>
        private PriceListManagementViewModel ViewModel
        {
            get { return DataContext as PriceListManagementViewModel; }
        }

        /// <summary>
        /// 选择价格表：记下其 ID 并加载其分区
        /// </summary>
        private void PriceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = PriceGrid.SelectedItem as DataRowView;
            // SelectedItem is null when the selection is cleared; returning early keeps the
            // earlier PriceId and skips the reload.
            if (row == null) return;
            // The ID column is read by name from the row, and it is set before the command runs.
            ViewModel.PriceId = Converter.Convert<int?>(row["ID"]);
            ViewModel.PriceSelectedCommand.Execute(null);
        }

        /// <summary>
        /// 选择分区：记下其 AREA_ID 并加载其价格条目
        /// </summary>
        private void AreaGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = AreaGrid.SelectedItem as DataRowView;
            if (row == null) return;
            // Same pattern, so the area grid's rows must carry an AREA_ID column.
            ViewModel.AreaId = Converter.Convert<int?>(row["AREA_ID"]);
            ViewModel.AreaSelectedCommand.Execute(null);
        }

        /// <summary>
        /// An item selection carries no key, so the command is run with null.
        /// </summary>
        private void PriceItemGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.PriceItemSelectionChangedCommand.Execute(null);
        }
    }
}
