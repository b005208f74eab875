using Primary.Models;
using Column = BRIVABEX.Models.Column;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.WIN
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        public ObservableCollection<Column> ColumnSource { get; set; }
        public List<Column> SelectedColumns { get; set; }

        public ColumnSettingWindow(List<Column> columns)
        {
            // Sorts the caller's own list in place by Column's default comparison, so the caller
            // sees the new order too.
            columns.Sort();
            ColumnSource = new ObservableCollection<Column>();
            foreach (var col in columns)
                ColumnSource.Add(col);
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbx_fields_display.ItemsSource = ColumnSource;
            // Both lists share one collection, so a move or flag change made through either one
            // shows in both.
            lbx_fields_available.ItemsSource = ColumnSource;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // SelectedColumns is only built here, so after Cancel it keeps whatever it held
            // before, which is null at first.
            SelectedColumns = new List<Column>();
            var index = 0;
            foreach (var column in ColumnSource)
            {
                if (column.IsSelected)
                {
                    // Chosen columns are renumbered from 0 in collection order. For A (chosen), B
                    // (not chosen), C (chosen), A gets 0 and C gets 1, while B keeps its old
                    // index.
                    column.DisplayIndex = index++;
                    SelectedColumns.Add(column);
                }
            }
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ToUp(object sender, RoutedEventArgs e)
        {
            if (_listbox == null)
                return;
            var selectedCol = _listbox.SelectedItem as Column;
            if (selectedCol == null)
                return;
            var index1 = ColumnSource.IndexOf(selectedCol);
            if (index1 <= 0)
                return;
            var index2 = 0;
            // Scans backward for the nearest column with the same IsSelected state. For [A chosen,
            // B not, C chosen], moving C up ends at index 0 and gives [C, A, B]. If nothing
            // matches, index2 stays 0.
            for (var i = index1 - 1; i >= 0; i--)
            {
                if (ColumnSource[i].IsSelected == selectedCol.IsSelected)
                {
                    index2 = i;
                    break;
                }
            }
            if (index2 < 0)
                return;
            ColumnSource.Remove(selectedCol);
            ColumnSource.Insert(index2, selectedCol);
        }

        private void ToDown(object sender, RoutedEventArgs e)
        {
            if (_listbox == null)
                return;
            var selectedCol = _listbox.SelectedItem as Column;
            if (selectedCol == null)
                return;
            var index1 = ColumnSource.IndexOf(selectedCol);
            if (index1 >= ColumnSource.Count - 1)
                return;
            var index2 = ColumnSource.Count - 1;
            // Scans forward the same way. Removing first shifts the target down one place, so
            // inserting at index2 lands after it: moving A down in [A, B, C], with A and C chosen,
            // gives [B, C, A].
            for (var i = index1 + 1; i < ColumnSource.Count; i++)
            {
                if (ColumnSource[i].IsSelected == selectedCol.IsSelected)
                {
                    index2 = i;
                    break;
                }
            }
            if (index2 > ColumnSource.Count - 1)
                return;
            ColumnSource.Remove(selectedCol);
            ColumnSource.Insert(index2, selectedCol);
        }

        private void ToLeft(object sender, RoutedEventArgs e)
        {
            foreach (var col in ColumnSource)
            {
                if (col.IsSelected2 && !col.IsSelected)
                {
                    // Both check flags are cleared after the move, so no check mark carries over.
                    col.IsSelected = true;
                    col.IsSelected1 = false;
                    col.IsSelected2 = false;
                }
            }
        }

        private void ToRight(object sender, RoutedEventArgs e)
        {
            foreach (var col in ColumnSource)
            {
                if (col.IsSelected1 && col.IsSelected)
                {
                    col.IsSelected = false;
                    col.IsSelected1 = false;
                    col.IsSelected2 = false;
                }
            }
        }

        private ListBox _listbox;
        private void lbx_GotFocus(object sender, RoutedEventArgs e)
        {
            _listbox = sender as ListBox;
        }
    }
}
