using System.Windows;
using Primary.ViewModels.WorkOrderManage;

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

        /// <summary>
        /// Loads the messages of the work order whose id the caller set into the list.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as WorkOrderChatViewModel).LoadedCommand.Execute(box);
        }
    }
}
