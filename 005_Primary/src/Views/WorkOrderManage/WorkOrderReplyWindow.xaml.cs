using Primary.Data;
using System.Windows;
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
    }
}
