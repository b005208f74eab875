/*
 * Code-behind for a WPF page that sends the search box text to the view model's SearchAction, from
 * either the search button or the Enter key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Export;
using Primary.Views.WIN;

namespace Primary.Views.FM
{
    /// <summary>
    /// TotalCostPage.xaml 的交互逻辑
    /// </summary>
    public partial class TotalCostPage : Page
    {
        public TotalCostPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The search box text goes to the view model's SearchAction.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.TotalCostViewModel).SearchAction(txtSearch.Text);
        }

        /// <summary>
        /// Only Enter triggers a search and other keys pass through; DataContext must be a
        /// TotalCostViewModel or the call throws.
        /// </summary>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (DataContext as Primary.ViewModels.FM.TotalCostViewModel).SearchAction(txtSearch.Text);
            }
        }
    }
}
