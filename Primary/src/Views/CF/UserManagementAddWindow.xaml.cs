/*
 * Code-behind for a WPF window that only loads its XAML content in the constructor and keeps no
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using Primary.Utils;

namespace Primary.Views.CF
{
    /// <summary>
    /// UserManagementAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserManagementAddWindow : Window
    {
        #region 全局变量
        public UserManagementAddWindow()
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
