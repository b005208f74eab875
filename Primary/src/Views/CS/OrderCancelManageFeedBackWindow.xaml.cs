using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderCancelManageFeedBackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCancelManageFeedBackWindow : Window
    {
        /// <summary>
        /// Loads the feedback window's XAML. Named elements are usable only after this call, so
        /// later setup must follow it.
        /// </summary>
        public OrderCancelManageFeedBackWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OrderCancelManageFeedBackViewModel)?.QueryCommand.Execute();
        }
    }
}
