using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderUpdateWindow : Window
    {
        /// <summary>
        /// Single order update window; the column setting button and data grid come from its XAML.
        /// </summary>
        public OrderUpdateWindow()
        {
            // Until this call returns, btn_setting_column and dg are null, so wire any handlers
            // after it.
            InitializeComponent();
        }

        /// <summary>
        /// Hands the grid to the view model's LoadedCommand, which keeps it for pasting.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OrderUpdateViewModel)?.LoadedCommand.Execute(dg);
        }
    }
}
