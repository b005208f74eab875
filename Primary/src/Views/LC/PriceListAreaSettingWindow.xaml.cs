using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// PriceListAreaSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListAreaSettingWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads this window's XAML; named elements are unavailable before this
        /// call.
        /// </summary>
        public PriceListAreaSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the zones of the price list whose Id the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PriceListAreaSettingViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// Shows the selected zone's destination and status.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as PriceListAreaSettingViewModel).PriceSelectedCommand.Execute();
        }
    }
}
