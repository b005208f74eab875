using System.Windows;
using System.Windows.Controls;
using NLog;
using Primary.Utils;

namespace Primary.Views.CF
{
    /// <summary>
    /// RolePermissionsEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RolePermissionsEditWindow : Window
    {
        #region 全局变量

        /// <summary>
        /// Has no constructor input, so the role to edit is not supplied here.
        /// </summary>
        public RolePermissionsEditWindow()
        {
            // Controls declared in the XAML become available after this call.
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
