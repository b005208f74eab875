#region Using

using Core;

using Primary.ViewModels;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderCheckOutUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutUpdateWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderCheckOutUpdateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the master waybill whose Id the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as OrderCheckOutUpdateViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// A chosen service type fills in its provider.
        /// </summary>
        private void ServiceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as OrderCheckOutUpdateViewModel).SelectedChangeCommand.Execute();
        }
    }
}
