using System.Windows;
using SYS.ViewModels;

namespace SYS.Views.CF
{
    /// <summary>
    /// UserManagementAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserManagementAddWindow : Window
    {
        /// <summary>
        /// Opens with an empty form: the list sets Id to 0, and Loaded reads that (absent) user so the form gets every field key.
        /// </summary>
        public UserManagementAddWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as UserManagementAddViewModel).QueryCommand.Execute();
        }
    }
}
