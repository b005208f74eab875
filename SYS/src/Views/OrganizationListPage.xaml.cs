using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYS.ViewModels;

namespace SYS.Views
{
    /// <summary>
    /// OrganizationListPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrganizationListPage : Page
    {
        #region 全局变量
        /// <summary>
        /// The view model (set in the XAML) loads the list when it is built.
        /// </summary>
        public OrganizationListPage()
        {
            InitializeComponent();
        }
        #endregion

        #region 控件事件
        /// <summary>
        /// The search box text goes to the view model's SearchAction.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as OrganizationListViewModel).SearchAction(txtSearch.Text);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (DataContext as OrganizationListViewModel).SearchAction(txtSearch.Text);
            }
        }
        #endregion
    }
}
