using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels.LC;

namespace Primary.Views.LC
{
    /// <summary>
    /// SupplierCostEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierCostEditWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads this window's XAML; named elements are unavailable before this
        /// call.
        /// </summary>
        public SupplierCostEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the cost table whose Id the caller set (none for a new one).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SupplierCostEditViewModel).QueryCommand.Execute();
        }
    }
}
