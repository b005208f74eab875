using System.Windows;
using SYS.ViewModels;

namespace SYS.Views.CF
{
    /// <summary>
    /// UserManagementEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserManagementEditWindow : Window
    {
        /// <summary>
        /// The list sets the view model's Id before ShowDialog; Loaded then reads that user and its roles.
        /// </summary>
        public UserManagementEditWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as UserManagementEditViewModel).QueryCommand.Execute();
        }
    }
}
