using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYS.ViewModels;

namespace SYS.Views
{
    /// <summary>
    /// LabelManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class LabelManagementPage : Page
    {
        #region 全局变量
        /// <summary>
        /// The view model is set in the XAML; the list is read when the page is loaded.
        /// </summary>
        public LabelManagementPage()
        {
            InitializeComponent();
        }
        #endregion

        #region 控件事件
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LabelManagementViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// The selected row is already bound to Row; the view model copies it into the edit fields.
        /// </summary>
        private void dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as LabelManagementViewModel).SelectionChangeCommand.Execute();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as LabelManagementViewModel).SearchAction(txtSearch.Text);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (DataContext as LabelManagementViewModel).SearchAction(txtSearch.Text);
            }
        }
        #endregion
    }
}
