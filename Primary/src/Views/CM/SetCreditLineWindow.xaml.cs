using System.Windows;
using System.Windows.Controls;
using NLog;
using Primary.Utils;

namespace Primary.Views.CM
{
    /// <summary>
    /// SetCreditLineWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetCreditLineWindow : Window
    {
        #region 全局变量

        /// <summary>
        /// No parameters and no fields, so the window opens with the XAML defaults only.
        /// </summary>
        public SetCreditLineWindow()
        {
            // Controls named in the XAML exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Loads the client whose Id the caller set, so its credit settings can be edited.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.SetCreditLineViewModel).QueryCommand.Execute();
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
