/*
 * Subclass of the WPF checkbox column that takes its look from its XAML; ColumnManager treats it
 * as a fixed first column.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Ext
{
    /// <summary>
    /// DataGridCheckBoxColumn.xaml 的交互逻辑
    /// </summary>
    public partial class DataGridCheckBoxColumn : System.Windows.Controls.DataGridCheckBoxColumn
    {
        public DataGridCheckBoxColumn()
        {
            InitializeComponent();
        }
    }
}
