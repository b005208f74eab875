/*
 * Code-behind for the batch reply window; it does nothing beyond loading its XAML layout.
 */
using System.Windows;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrderBatchReplyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrderBatchReplyWindow : Window
    {
        public WorkOrderBatchReplyWindow()
        {
            InitializeComponent();
        }
    }
}
