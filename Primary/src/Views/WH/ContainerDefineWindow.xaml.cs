using System.Windows;
using Primary.ViewModels.WH;

namespace Primary.Views.WH
{
    /// <summary>
    /// The ContainerDefineWindow screen; its view model is ContainerDefineWindowViewModel.
    /// </summary>
    public partial class ContainerDefineWindow : Window
    {
        public ContainerDefineWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand when the screen opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ContainerDefineWindowViewModel).LoadedCommand.Execute();
        }
    }
}
