/*
 * Code-behind for a WPF page that only loads its XAML content in the constructor; it defines no
 * handlers or state.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;
using Primary.Utils;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerPricePage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerPricePage : Page
    {
        #region 全局变量

        public CustomerPricePage()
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
