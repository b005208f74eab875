/*
 * WPF window that passes its grid, dg, to the LoadedCommand of CustomerUpdateBatchWindowViewModel
 * once the window has loaded. DataContext must be that view model type, because the as-cast
 * otherwise gives null.
 */
using System.Windows;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NLog;
using DyDataGrid = System.Windows.Controls.DataGrid;
using DyDataGridCell = System.Windows.Controls.DataGridCell;
using DyDataGridCellsPresenter = System.Windows.Controls.Primitives.DataGridCellsPresenter;
using DyDataGridColumnHeader = System.Windows.Controls.Primitives.DataGridColumnHeader;
using DyDataGridRow = System.Windows.Controls.DataGridRow;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerUpdateBatchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerUpdateBatchWindow : Window
    {
        #region 全局变量
        public CustomerUpdateBatchWindow()
        {
            // Creates dg and the other named elements; the Loaded handler later hands dg to the
            // view model, so this must come first.
            InitializeComponent();
        }

        /// <summary>
        /// Hands the grid to the view model, which reads its selected cells and column order.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CM.CustomerUpdateBatchWindowViewModel).LoadedCommand.Execute(dg);
        }
        #endregion

        #region 数据初始化
        #endregion

        #region 控件事件
        #endregion

        #region 函数
        #endregion
    }
}
