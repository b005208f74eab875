/*
 * Code-behind for a window whose only logic is its load handler, which runs InitCommand on the
 * DataContext's ServiceProviderImportViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using LineSetting.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// ServiceProviderImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderImportWindow : Window
    {
        public ServiceProviderImportWindow()
        {
            // By the time the window loads, DataContext must be a ServiceProviderImportViewModel,
            // or the cast in the load handler yields null.
            InitializeComponent();
        }

        /// <summary>
        /// Builds the empty import table.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceProviderImportViewModel).InitCommand.Execute();
        }
    }
}
