using System.Windows;
using System.Windows.Controls;
using RPT.ViewModels;

namespace RPT.Views
{
    /// <summary>
    /// ReportRunPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportRunPage : Page
    {
        public ReportRunPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the tree to the view model once the selection has changed, so it loads the
        /// selected report's variables.
        /// </summary>
        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            (DataContext as ReportRunViewModel).SelectedCommand.Execute(sender as TreeView);
        }

        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyName.Equals("IsSelected"))
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
        }
    }
}
