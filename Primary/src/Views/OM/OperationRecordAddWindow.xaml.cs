using Primary.ViewModels.OM;
using System.Windows;

namespace Primary.Views.OM
{
    /// <summary>
    /// OperationRecordAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OperationRecordAddWindow : Window
    {
        public OperationRecordAddWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the record whose ID the caller set (no ID leaves the form empty).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as OperationRecordAddViewModel).QueryCommand.Execute();
        }
    }
}
