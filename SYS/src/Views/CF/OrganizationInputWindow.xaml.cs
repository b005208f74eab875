using System.Windows;
using SYS.ViewModels;

namespace SYS.Views.CF
{
    /// <summary>
    /// OrganizationInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrganizationInputWindow : Window
    {
        #region 全局变量

        /// <summary>
        /// Takes no arguments: the list sets the view model's Id before ShowDialog, and Loaded
        /// then reads that organization (a null Id gives an empty form for a new one).
        /// </summary>
        public OrganizationInputWindow()
        {
            // Named controls exist only after this call.
            InitializeComponent();
        }
        #endregion

        #region 控件事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as OrganizationInputViewModel).QueryCommand.Execute();
        }
        #endregion
    }
}
