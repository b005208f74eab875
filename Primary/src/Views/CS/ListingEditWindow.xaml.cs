using System.Windows;

namespace Primary.Views.CS
{
    public partial class ListingEditWindow : Window
    {
        public ListingEditWindow()
        {
            // The window has no code-behind logic beyond loading its XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.CS.ListingEditViewModel)?.LoadedCommand.Execute();
        }
    }
}
