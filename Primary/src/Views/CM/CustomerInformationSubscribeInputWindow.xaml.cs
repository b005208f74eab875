/*
 * WPF window whose constructor only loads its XAML. Once the window has loaded, it runs the
 * QueryCommand of InformationSubscribeInputViewModel, so values the opener set on the view model
 * before showing the window are read then, not at construction.
 */
using NLog;
using Primary.Utils;
using System.Windows;

namespace Primary.Views.CM
{
    /// <summary>
    /// 认购证录入
    /// </summary>
    public partial class CustomerInformationSubscribeInputWindow : Window
    {
        #region 全局变量

        public CustomerInformationSubscribeInputWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the subscription whose SubscribeId the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CM.InformationSubscribeInputViewModel).QueryCommand.Execute();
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
