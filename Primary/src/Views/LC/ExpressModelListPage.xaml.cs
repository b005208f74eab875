/*
 * Passes the list box's selected row to ExpressModelListViewModel and runs its SelectedCommand on
 * each selection change.
 */
using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;
using System.Data;

namespace Primary.Views.LC
{
    /// <summary>
    /// ExpressModelListPage.xaml 的交互逻辑
    /// </summary>
    public partial class ExpressModelListPage : Page
    {
        public ExpressModelListPage()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var me = sender as ListBox;
            // This is null when the selection is cleared or the item is not a DataRowView, and it
            // is still passed on.
            var data = me.SelectedItem as DataRowView;

            var viewModel = this.DataContext as ExpressModelListViewModel;

            viewModel.Row = data;
            viewModel.SelectedCommand.Execute();
        }
    }
}
