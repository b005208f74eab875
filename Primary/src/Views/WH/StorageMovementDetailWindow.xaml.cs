using System.Windows;
using Primary.ViewModels.WH;

namespace Primary.Views.WH
{
    /// <summary>
    /// The StorageMovementDetailWindow screen; its view model is StorageMovementDetailWindowViewModel.
    /// </summary>
    public partial class StorageMovementDetailWindow : Window
    {
        public StorageMovementDetailWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as StorageMovementDetailWindowViewModel).LoadedCommand.Execute();
        }
    }
}
