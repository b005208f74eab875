using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// TotalOrderDetailsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TotalOrderDetailsWindow : Window
    {
        /// <summary>
        /// Window that shows total order details; its XAML holds only an empty grid.
        /// </summary>
        public TotalOrderDetailsWindow()
        {
            // Builds the window content from the XAML; other setup belongs after this line.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.TotalOrderDetailsViewModel)?.QueryCommand.Execute();
        }
    }
}
