using Primary.Models;
using System.Windows;
using Primary.ViewModels.WorkOrderManage;
using System.Windows.Controls;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrderBatchAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrderBatchAddWindow : Window
    {
        /// <summary>
        /// Code-behind only loads the XAML; adding orders in a batch is left to bindings and
        /// commands.
        /// </summary>
        public WorkOrderBatchAddWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the input grid to the view model when the window opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as WorkOrderBatchAddViewModel).LoadedCommand.Execute(dg);
        }
    }
}
