/*
 * Code-behind for a WPF page whose constructor only loads its XAML content; it adds no fields,
 * state or event handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Primary.Utils;
using DatagridCellContext = Primary.Controls.DataCellContext;

namespace Primary.Views.CF
{
    /// <summary>
    /// UserManagementListPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserManagementListPage : Page
    {
        public UserManagementListPage()
        {
            InitializeComponent();
        }

        #region 全局变量
        #endregion

        #region 数据初始化
        #endregion

        #region 控件事件
        #endregion

        #region 函数
        #endregion
    }
}
