using System.Windows;

namespace Primary.Views.OM
{
    public partial class ReplenshImportWindow : Window
    {
        /// <summary>
        /// Dialog for importing replenishment data.
        /// </summary>
        public ReplenshImportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On load the view model reads the import grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.OM.ReplenshImportWindowViewModel).InitCommand.Execute();
        }
    }
}
