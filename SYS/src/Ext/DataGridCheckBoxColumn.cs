/*
 * Selection column type whose markup is loaded by InitializeComponent; ColumnManager skips it when
 * it is at index 0.
 */
using System.Windows;
using System.Windows.Controls;
using SYS.Models;

namespace SYS.Ext {
    /// <summary>
    /// DataGridCheckBoxColumn.xaml 的交互逻辑
    /// </summary>
    public partial class DataGridCheckBoxColumn : System.Windows.Controls.DataGridCheckBoxColumn {
        public DataGridCheckBoxColumn() {
            InitializeComponent();
        }
    }
}
