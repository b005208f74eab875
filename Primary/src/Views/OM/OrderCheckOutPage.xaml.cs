#region Using

using Core;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderCheckOutPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutPage : Page
    {
        /// <summary>
        /// The page is defined in XAML; this constructor only loads the markup.
        /// </summary>
        public OrderCheckOutPage()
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
