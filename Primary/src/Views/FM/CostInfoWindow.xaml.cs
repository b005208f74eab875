using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// CostInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CostInfoWindow : Window
    {
        public CostInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moving through the cost lines recomputes the total cost.
        /// </summary>
        private void dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.CostInfoViewModel).RowSelectedCommand.Execute();
        }

        /// <summary>
        /// On load the view model reads the costs of the order the opener set (OrderId).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.CostInfoViewModel).QueryCommand.Execute();
        }
    }
}
