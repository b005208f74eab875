using System.Windows;

namespace Primary.Views.WH
{
    /// <summary>
    /// The TemporaryStorageDetailWindow screen; its view model is TemporaryStorageDetailWindowViewModel.
    /// </summary>
    public partial class TemporaryStorageDetailWindow : Window
    {
        public TemporaryStorageDetailWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as TemporaryStorageDetailWindowViewModel).LoadedCommand.Execute();
        }
    }
}
