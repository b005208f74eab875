using System.Windows;
using System.Windows.Controls;
using Primary.Utils;

namespace Primary.Views.CF
{
    /// <summary>
    /// RolePermissionsSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RolePermissionsSettingWindow : Window
    {
        #region 全局变量

        /// <summary>
        /// The window's content comes only from the XAML.
        /// </summary>
        public RolePermissionsSettingWindow()
        {
            // Creates the XAML-declared elements before any other use.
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
