using Primary.Data;
using System.Windows;
using Primary.ViewModels.WorkOrderManage;
using System.Windows.Controls;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrderReplyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrderReplyWindow : Window
    {
        public WorkOrderReplyWindow()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Click handler wired from the XAML menu; it only shows a message box and changes no data.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("hello");
        }

        /// <summary>
        /// Reads the work order whose ids the caller set before ShowDialog.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as WorkOrderReplyViewModel).LoadedCommand.Execute();
        }
    }
}
