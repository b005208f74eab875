using Primary.ViewModels.OM;
using System.Windows;

namespace Primary.Views.OM
{
    public partial class SecurityCheckInputWindow : Window
    {
        /// <summary>
        /// Dialog for entering security check data.
        /// </summary>
        public SecurityCheckInputWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the check whose Id the caller set (no Id leaves a new check).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SecurityCheckInputViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// Closes the camera window the view model opened.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SecurityCheckInputViewModel).UnloadedCommand.Execute();
        }
    }
}
