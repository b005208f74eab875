using System.Windows;
using System.Windows.Controls;
using LineSetting.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// PriceListEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListEditWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads the XAML, so no named element exists before this call.
        /// </summary>
        public PriceListEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the price list whose Id the caller set (none for a new one).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PriceListEditViewModel).QueryCommand.Execute();
        }
    }
}
