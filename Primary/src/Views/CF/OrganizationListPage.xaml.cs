/*
 * Code-behind for a WPF page that only loads its XAML content in the constructor and adds no
 * handlers, fields or state of its own.
 */
using NLog;
using Primary.Utils;
using System.Windows;
using System.Windows.Controls;
using DatagridCellContext = Primary.Controls.DataCellContext;

namespace Primary.Views.CF
{
    /// <summary>
    /// OrganizationListPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrganizationListPage : Page
    {
        #region 全局变量
        public OrganizationListPage()
        {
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
