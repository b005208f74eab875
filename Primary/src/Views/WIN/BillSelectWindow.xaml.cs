using System.Windows;

namespace Primary.Views.WIN
{
    /// <summary>
    /// BillSelectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class BillSelectWindow : Window
    {
        /// <summary>
        /// Picker for choosing a bill.
        /// </summary>
        public BillSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On load the view model reads the bills of the provider the opener set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.BillSelectWindowViewModel).LoadedCommand.Execute();
        }
    }
}
