/*
 * Code-behind for the work order add window; its constructor only loads the XAML layout, and no
 * other logic lives here.
 */
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrderAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrderAddWindow : Window
    {
        public WorkOrderAddWindow()
        {
            InitializeComponent();
        }
    }
}
