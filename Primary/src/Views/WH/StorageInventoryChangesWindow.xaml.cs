using System.Windows;

namespace Primary.Views.WH
{
    /// <summary>
    /// The StorageInventoryChangesWindow screen; its view model is StorageInventoryChangesWindowViewModel.
    /// </summary>
    public partial class StorageInventoryChangesWindow : Window
    {
        public StorageInventoryChangesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as StorageInventoryChangesWindowViewModel).LoadedCommand.Execute();
        }
    }
}
