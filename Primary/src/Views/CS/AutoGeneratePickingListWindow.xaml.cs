using System.Windows;

namespace Primary.Views.CS
{
    /// <summary>
    /// Window of AutoGeneratePickingListViewModel, opened by OutOrderManageViewModel with the
    /// view model's Type set to "Single" or "Polymerization".
    /// </summary>
    public partial class AutoGeneratePickingListWindow : Window
    {
        public AutoGeneratePickingListWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand once the window is loaded, after its opener has set
        /// Type.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.CS.AutoGeneratePickingListViewModel)?.LoadedCommand.Execute();
        }
    }
}
