using System.Windows;
using System.Windows.Controls;
using LineSetting.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// AddCostWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddCostWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads the window's XAML, so no named element exists before this
        /// call.
        /// </summary>
        public AddCostWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the cost tables, and in edit mode reads the cost item the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as AddCostViewModel).LoadCommand.Execute();
        }
    }
}
