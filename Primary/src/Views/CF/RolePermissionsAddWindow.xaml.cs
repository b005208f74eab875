using System.Windows;
using Primary.ViewModels;
using System.Windows.Controls;
using NLog;
using Primary.Utils;

namespace Primary.Views.CF
{
    /// <summary>
    /// RolePermissionsAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RolePermissionsAddWindow : Window
    {
        #region 全局变量
        /// <summary>
        /// Opens with the XAML defaults; no role data is passed in here.
        /// </summary>
        public RolePermissionsAddWindow()
        {
            // Named controls are created by this call and are null before it.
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
            (DataContext as RolePermissionsAddViewModel).QueryCommand.Execute();
        }
        #endregion

        #region 函数
        #endregion
    }
}
