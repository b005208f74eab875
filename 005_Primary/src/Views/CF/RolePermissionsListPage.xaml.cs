using NLog;
using Primary.Utils;
using System.Windows;
using System.Windows.Controls;
using DatagridCellContext = Primary.Controls.DataCellContext;

namespace Primary.Views.CF
{
    /// <summary>
    /// RolePermissionsListPage.xaml 的交互逻辑
    /// </summary>
    public partial class RolePermissionsListPage : Page
    {
        #region 全局变量
        /// <summary>
        /// No state is set up beyond the XAML markup.
        /// </summary>
        public RolePermissionsListPage()
        {
            // Code that reads named controls must follow this call.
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
