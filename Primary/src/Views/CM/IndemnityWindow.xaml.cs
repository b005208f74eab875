/*
 * Code-behind for a WPF window whose constructor only loads its XAML content and which keeps no
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NLog;

namespace Primary.Views.CM
{
    /// <summary>
    /// IndemnityWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IndemnityWindow : Window
    {
        #region 全局变量

        public IndemnityWindow()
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
