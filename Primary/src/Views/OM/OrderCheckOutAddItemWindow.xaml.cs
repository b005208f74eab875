using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Core;
using System.Windows.Threading;

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderCheckOutAddItemWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutAddItemWindow : Window
    {
        /// <summary>
        /// The window is defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderCheckOutAddItemWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The generated columns stay read-only; only the IsSelected check-box column is edited.
        /// </summary>
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Column.IsReadOnly = true;
        }
    }
}
