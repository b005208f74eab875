using System.Windows;
using Primary.ViewModels.WH;

namespace Primary.Views.WH
{
    /// <summary>
    /// The StorageCheckItemDetailWindow screen; its view model is StorageCheckItemDetailWindowViewModel.
    /// </summary>
    public partial class StorageCheckItemDetailWindow : Window
    {
        public StorageCheckItemDetailWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as StorageCheckItemDetailWindowViewModel).LoadedCommand.Execute();
        }
    }
}
