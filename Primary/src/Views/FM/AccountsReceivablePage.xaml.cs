/*
 * Code-behind for a page that sends the search box text to its AccountsReceivableViewModel, either
 * from the search button or from Enter in the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Primary.Views.FM
{
    public partial class AccountsReceivablePage : Page
    {
        public AccountsReceivablePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The search box text goes to the view model's SearchAction.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.AccountsReceivableViewModel).SearchAction(txtSearch.Text);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter starts a search and other keys are ignored. The DataContext must be an
            // AccountsReceivableViewModel, because otherwise the cast yields null and the call
            // throws.
            if (e.Key == Key.Enter)
            {
                (DataContext as Primary.ViewModels.FM.AccountsReceivableViewModel).SearchAction(txtSearch.Text);
            }
        }
    }
}
