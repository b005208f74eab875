using System.Windows;
using Primary.ViewModels;
using System.Windows.Controls;
using NLog;
using Primary.Utils;

namespace Primary.Views.CF
{
    /// <summary>
    /// RolePermissionsEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RolePermissionsEditWindow : Window
    {
        #region 全局变量

        /// <summary>
        /// Has no constructor input, so the role to edit is not supplied here.
        /// </summary>
        public RolePermissionsEditWindow()
        {
            // Controls declared in the XAML become available after this call.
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
            (DataContext as RolePermissionsEditViewModel).QueryCommand.Execute();
        }
        #endregion

        #region 函数
        #endregion
    }
}
