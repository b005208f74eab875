using System.Windows;
using SYS.ViewModels;

namespace SYS.Views.CF
{
    /// <summary>
    /// UserSettingPpasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserSettingPpasswordWindow : Window
    {
        /// <summary>
        /// The list sets the view model's Id before ShowDialog; Loaded then reads that user's account and name.
        /// </summary>
        public UserSettingPpasswordWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as UserSettingPpasswordViewModel).QueryCommand.Execute();
        }
    }
}
