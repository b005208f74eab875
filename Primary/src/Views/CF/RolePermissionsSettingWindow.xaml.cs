using System.Windows;
using Primary.ViewModels.CF;
using System.Windows.Controls;
using Primary.Utils;

namespace Primary.Views.CF
{
    /// <summary>
    /// RolePermissionsSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RolePermissionsSettingWindow : Window
    {
        #region 全局变量

        /// <summary>
        /// The window's content comes only from the XAML.
        /// </summary>
        public RolePermissionsSettingWindow()
        {
            // Creates the XAML-declared elements before any other use.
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
            (DataContext as SettingPermissionsViewModel).QueryCommand.Execute();
        }
        #endregion

        #region 函数
        #endregion
    }
}
