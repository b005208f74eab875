using System.Windows;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrderChatWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrderChatWindow : Window
    {
        /// <summary>
        /// Code-behind only builds the XAML tree; all behaviour comes from bindings in the markup.
        /// </summary>
        public WorkOrderChatWindow()
        {
            InitializeComponent();
        }
    }
}
