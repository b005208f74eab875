/*
 * Code-behind for a WPF window that only loads its XAML content in its constructor; it holds no
 * fields, state or event handlers.
 */
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CF
{
    /// <summary>
    /// UserManagementEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserManagementEditWindow : Window
    {
        #region 全局变量
        /// <summary>
        /// 修改用户
        /// </summary>
        public UserManagementEditWindow()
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
