using System.Windows;

namespace Primary.Views.WH
{
    /// <summary>
    /// The StorageCheckItemSolveWindow screen; its view model is StorageCheckItemSolveWindowViewModel.
    /// </summary>
    public partial class StorageCheckItemSolveWindow : Window
    {
        public StorageCheckItemSolveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as StorageCheckItemSolveWindowViewModel).LoadedCommand.Execute();
        }
    }
}
