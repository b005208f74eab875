using System.Windows;
using Primary.ViewModels.WH;

namespace Primary.Views.WH
{
    /// <summary>
    /// The StorageCheckItemAddByDiffWindow screen; its view model is StorageCheckItemAddByDiffWindowViewModel.
    /// </summary>
    public partial class StorageCheckItemAddByDiffWindow : Window
    {
        public StorageCheckItemAddByDiffWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as StorageCheckItemAddByDiffWindowViewModel).LoadedCommand.Execute();
        }
    }
}
