using System.Windows;
using Primary.ViewModels.Sys;

namespace Primary.Views.Sys
{
    /// <summary>
    /// CountryManagementAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CountryManagementAddWindow : Window
    {
        /// <summary>
        /// The country list sets the view model's Id before ShowDialog (null adds a country).
        /// </summary>
        public CountryManagementAddWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as CountryManagementAddWindowViewModel).QueryCommand.Execute();
        }
    }
}
