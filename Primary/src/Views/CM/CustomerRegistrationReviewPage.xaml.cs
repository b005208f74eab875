/*
 * Code-behind for a WPF page whose constructor only loads its XAML content, with no handlers,
 * fields or state added here.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NLog;
using Primary.Utils;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerRegistrationReviewPage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerRegistrationReviewPage : Page
    {
        #region 全局变量

        public CustomerRegistrationReviewPage()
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
