using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// BatchCheckInWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BatchCheckInWindow : Window
    {
        /// <summary>
        /// Loads the XAML so the window's named controls exist before use.
        /// </summary>
        public BatchCheckInWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On load the view model reads the check-in grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.BatchCheckInWindowViewModel).InitCommand.Execute();
        }
    }
}
