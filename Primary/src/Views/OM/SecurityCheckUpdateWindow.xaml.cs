using Primary.ViewModels.OM;
using System.Windows;

namespace Primary.Views.OM
{
    /// <summary>
    /// SecurityCheckUpdateWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SecurityCheckUpdateWindow : Window
    {
        /// <summary>
        /// Update dialog; its markup has a column-setting button above the grid.
        /// </summary>
        public SecurityCheckUpdateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the grid to the view model, which reads its selected cells and column order.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SecurityCheckUpdateViewModel).LoadedCommand.Execute(dg);
        }
    }
}
