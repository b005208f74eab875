/*
 * Page code-behind that sends the search box text to SearchAction on the DataContext, which must
 * be a ReplenishmentPageViewModel. Both the button click and the Enter key do this.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Primary.Views.OM
{
    public partial class ReplenishmentPage : Page
    {
        public ReplenishmentPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The search box text goes to the view model's SearchAction.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.OM.ReplenishmentPageViewModel).SearchAction(txtSearch.Text);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Any other key falls through, so typing alone never starts a search.
            if (e.Key == Key.Enter)
            {
                (DataContext as Primary.ViewModels.OM.ReplenishmentPageViewModel).SearchAction(txtSearch.Text);
            }
        }
    }
}
