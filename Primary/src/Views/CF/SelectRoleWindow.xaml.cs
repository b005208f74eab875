/*
 * Code-behind for a WPF window that only loads its XAML content and holds no state or event
 * handlers.
 */
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CF
{
    /// <summary>
    /// SelectRoleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectRoleWindow : Window
    {

        #region 全局变量
        public SelectRoleWindow()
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
