using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderFeeBatchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderFeeBatchWindow : Window
    {
        /// <summary>
        /// Loads the batch fee window's XAML so its controls exist before use.
        /// </summary>
        public OrderFeeBatchWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's RefreshCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OrderFeeBatchViewModel)?.RefreshCommand.Execute();
        }
    }
}
