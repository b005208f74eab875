using System.Windows;
using Primary.ViewModels;
using System.Windows.Controls;
using NLog;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Primary.Views.CF
{
    /// <summary>
    /// PermiWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PermiWindow : Window
    {
        #region 全局变量
        /// <summary>
        /// The window keeps no state of its own.
        /// </summary>
        public PermiWindow()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }

        #endregion

        #region 数据初始化
        #endregion

        #region 控件事件
        /// <summary>
        /// The caller sets the view model's Id before ShowDialog; Loaded then reads that role.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PerViewmodel).QueryCommand.Execute();
        }
        #endregion

        #region 函数
        #endregion
    }
}
