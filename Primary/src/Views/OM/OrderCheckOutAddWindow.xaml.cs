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
    /// OrderCheckOutAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutAddWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderCheckOutAddWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A chosen service type fills in its provider.
        /// </summary>
        private void ServiceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as OrderCheckOutAddViewModel).SelectedChangeCommand.Execute();
        }
    }
}
