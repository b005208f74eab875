using System.Windows;
using Primary.ViewModels.MarketingActivityManagement;

namespace Primary.Views.MarketingActivityManagement
{
    /// <summary>
    /// The ContractEditWindow screen; its view model is ContractEditViewModel.
    /// </summary>
    public partial class ContractEditWindow : Window
    {
        public ContractEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the contract whose Id the caller set before ShowDialog (a new contract has none).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ContractEditViewModel).QueryCommand.Execute();
        }
    }
}
