/*
 * Sends searches from a WPF page to its RolePermissionsListViewModel. The search button and the
 * Enter key both pass the text box's current text to SearchAction. DataContext must be that view
 * model type, because otherwise the as-cast gives null and the call throws.
 */
using NLog;
using Primary.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Primary.ViewModels;

namespace Primary.Views.CF
{
    /// <summary>
    /// RolePermissionsListPage.xaml 的交互逻辑
    /// </summary>
    public partial class RolePermissionsListPage : Page
    {
        #region 全局变量
        public RolePermissionsListPage()
        {
            InitializeComponent();
        }
        #endregion

        #region 数据初始化
        #endregion

        #region 控件事件
        /// <summary>
        /// The search box text goes to the view model's SearchAction.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as RolePermissionsListViewModel).SearchAction(txtSearch.Text);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys do nothing here, so typing only edits the text; Enter runs the same
            // search as the button.
            if (e.Key == Key.Enter)
            {
                (DataContext as RolePermissionsListViewModel).SearchAction(txtSearch.Text);
            }
        }
        #endregion

        #region 函数
        #endregion
    }
}
