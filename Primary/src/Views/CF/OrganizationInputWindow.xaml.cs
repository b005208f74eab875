/*
 * Code-behind for a WPF window whose constructor only loads its XAML content; it keeps no state
 * and defines no handlers.
 */
using NLog;
using Primary.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CF
{
    /// <summary>
    /// OrganizationInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrganizationInputWindow : Window
    {
        #region 全局变量

        public OrganizationInputWindow()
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
