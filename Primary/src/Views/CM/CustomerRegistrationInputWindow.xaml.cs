/*
 * WPF window whose constructor only loads its XAML. After the window loads, it runs the
 * QueryCommand of CustomerRegistrationInputViewModel, so the record the opener chose on the view
 * model is fetched once the window is ready.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;
using Primary.Utils;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerRegistrationInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerRegistrationInputWindow : Window
    {
        #region 全局变量

        public CustomerRegistrationInputWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the registration whose Id the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CustomerManage.CustomerRegistrationInputViewModel).QueryCommand.Execute();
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
