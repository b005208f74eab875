using System.Windows;

namespace Primary.Views.WH
{
    /// <summary>
    /// The TemporaryStorageDefineWindow screen; its view model is TemporaryStorageDefineWindowViewModel.
    /// </summary>
    public partial class TemporaryStorageDefineWindow : Window
    {
        public TemporaryStorageDefineWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as TemporaryStorageDefineWindowViewModel).LoadedCommand.Execute();
        }
    }
}
