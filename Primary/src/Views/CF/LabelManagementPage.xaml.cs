/*
 * Code-behind for a WPF page that only builds its XAML-defined content. The code here adds no
 * event handlers, fields or state, and the region blocks are empty.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using NLog;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using DyDataGrid = System.Windows.Controls.DataGrid;
using DyDataGridCell = System.Windows.Controls.DataGridCell;
using DyDataGridCellsPresenter = System.Windows.Controls.Primitives.DataGridCellsPresenter;
using DyDataGridColumnHeader = System.Windows.Controls.Primitives.DataGridColumnHeader;
using DyDataGridRow = System.Windows.Controls.DataGridRow;
using Primary.Utils;

namespace Primary.Views.CF
{
    /// <summary>
    /// LabelManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class LabelManagementPage : Page
    {
        #region 全局变量
        public LabelManagementPage()
        {
            // InitializeComponent loads the compiled XAML and creates the named elements, so it
            // must run before any of those elements are used.
            InitializeComponent();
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
