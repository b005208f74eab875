#region Using

using Core;

using Primary.ViewModels.OM;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// BagWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BagWindow : Window
    {
        /// <summary>
        /// The XAML defines this window; the constructor only loads it.
        /// </summary>
        public BagWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the bags of the master waybill the caller set in MubId.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as BagViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// A new bag row shows its details.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as BagViewModel).SelectedChangeCommand.Execute();
        }
    }
}
