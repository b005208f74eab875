using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels.LC;

namespace Primary.Views.LC
{
    /// <summary>
    /// SelectTypeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTypeWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads the XAML, so no named element exists before this call.
        /// </summary>
        public SelectTypeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the service types of the provider the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SelectTypeViewModel).QueryCommand.Execute();
        }
    }
}
