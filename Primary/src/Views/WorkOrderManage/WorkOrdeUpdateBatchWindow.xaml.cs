/*
 * Code-behind for the batch update window; it does nothing beyond loading its XAML layout.
 */
using System.Windows;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrdeUpdateBatchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrdeUpdateBatchWindow : Window
    {
        public WorkOrdeUpdateBatchWindow()
        {
            InitializeComponent();
        }
    }
}
