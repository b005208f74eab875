/*
 * Code-behind for a WPF page whose constructor only loads its XAML content. The page adds no
 * handlers, fields or state, and the region blocks are empty.
 */
using NLog;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Primary.Utils;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerInformationSubscribePage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerInformationSubscribePage : Page
    {
        #region 全局变量

        public CustomerInformationSubscribePage()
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
