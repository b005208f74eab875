/*
 * Code-behind for the work orders assignment window; it does nothing beyond loading its XAML
 * layout.
 */
using System.Windows;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrdersAssignmentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrdersAssignmentWindow : Window
    {
        public WorkOrdersAssignmentWindow()
        {
            InitializeComponent();
        }
    }
}
