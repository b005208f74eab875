using System.Windows;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderPayInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderPayInfoWindow : Window
    {
        /// <summary>
        /// Builds the pay info window from its XAML.
        /// </summary>
        public OrderPayInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.CS.OrderPayInfoWindowViewModel)?.LoadedCommand.Execute();
        }
    }
}
