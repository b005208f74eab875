using System.Windows;
using Primary.ViewModels.WH;

namespace Primary.Views.WH
{
    /// <summary>
    /// The StorageCheckItemAddByResultWindow screen; its view model is StorageCheckItemAddByResultWindowViewModel.
    /// </summary>
    public partial class StorageCheckItemAddByResultWindow : Window
    {
        public StorageCheckItemAddByResultWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as StorageCheckItemAddByResultWindowViewModel).LoadedCommand.Execute();
        }
    }
}
