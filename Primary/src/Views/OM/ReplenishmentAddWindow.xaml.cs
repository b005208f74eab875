#region Using

using Core;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// ReplenishmentAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReplenishmentAddWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; this constructor only loads the markup.
        /// </summary>
        public ReplenishmentAddWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A chosen charge type shows the weight field when it is the weight-difference fee.
        /// </summary>
        private void Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as Primary.ViewModels.OM.ReplenishmentAddWindowViewModel;
            viewModel.Type = e.AddedItems.Count > 0 ? e.AddedItems[0] as string : viewModel.Type;
            viewModel.TypesCommand.Execute();
        }

        /// <summary>
        /// On load the view model reads the fields of the row the opener set (OperType Mod).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.OM.ReplenishmentAddWindowViewModel).LoadedCommand.Execute();
        }
    }
}
