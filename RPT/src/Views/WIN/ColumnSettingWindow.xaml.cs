using RPT.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace RPT.Views.WIN
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        private ListBox _listbox;
        public ObservableCollection<Column> ColumnSource { get; set; }
        public List<Column> SelectedColumns { get; set; }
        public ColumnSettingWindow(List<Column> columns)
        {
            // Sorts the caller's list in place with Column's default comparison before copying it
            // into the observable collection, so the dialog opens in sorted order.
            columns.Sort();
            ColumnSource = new ObservableCollection<Column>();
            foreach(var column in columns) 
            {
                ColumnSource.Add(column);
            }
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbx_fields_display.ItemsSource = ColumnSource;
            lbx_fields_available.ItemsSource = ColumnSource;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Chosen columns get DisplayIndex 0, 1, 2 and so on in collection order, skipping
            // unchosen ones: for [A chosen, B not, C chosen], A gets 0 and C gets 1.
            SelectedColumns = new List<Column>();
            var index = 0;
            foreach (var item in ColumnSource)
            {
                if (item.IsSelected)
                {
                    item.DisplayIndex = index++;
                    SelectedColumns.Add(item);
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
            {
                return;
            }
            var col = _listbox.SelectedItem as Column;
            if (col == null)
            {
                return;
            }
            var index = ColumnSource.IndexOf(col);
            if (index <= 0)
            {
                return;
            }
            // Finds the nearest earlier item with the same IsSelected state, skipping items in the
            // other group; if none exists, top stays 0 and the column moves to the front. Example:
            // in [A, B, C] with C moving up and B in its group, C is removed and inserted at 1,
            // giving [A, C, B].
            int top = 0;
            for (int i = index - 1; i >= 0; i--)
            {
                if (ColumnSource[i].IsSelected == col.IsSelected)
                {
                    top = i;
                    break;
                }
            }
            if (top >= 0)
            {
                ColumnSource.Remove(col);
                ColumnSource.Insert(top, col);
            }
        }

        private void ToDown(object sender, RoutedEventArgs e)
        {
            if (_listbox == null)
            {
                return;
            }
            var col = _listbox.SelectedItem as Column;
            if (col == null)
            {
                return;
            }
            var index = ColumnSource.IndexOf(col);
            if (index >= ColumnSource.Count - 1)
            {
                return;
            }
            // Finds the nearest later item in the same IsSelected group, or else the last index.
            // Because the column is removed first, inserting at that old index puts it just after
            // that item: in [A, B, C], moving A past B gives [B, A, C].
            int bottom = ColumnSource.Count - 1;
            for (int i = index + 1; i < ColumnSource.Count; i++)
            {
                if (ColumnSource[i].IsSelected == col.IsSelected)
                {
                    bottom = i;
                    break;
                }
            }
            if (bottom <= ColumnSource.Count - 1)
            {
                ColumnSource.Remove(col);
                ColumnSource.Insert(bottom, col);
            }
        }

        private void ToLeft(object sender, RoutedEventArgs e)
        {
            foreach (var item in ColumnSource)
            {
                // Only items marked by IsSelected2 that are not yet chosen become chosen, and both
                // marks are cleared afterwards.
                if (item.IsSelected2 && !item.IsSelected)
                {
                    item.IsSelected = true;
                    item.IsSelected1 = false;
                    item.IsSelected2 = false;
                }
            }
        }

        private void ToRight(object sender, RoutedEventArgs e)
        {
            foreach (var item in ColumnSource)
            {
                // Only chosen items marked by IsSelected1 are unchosen, and both marks are
                // cleared.
                if (item.IsSelected1 && item.IsSelected)
                {
                    item.IsSelected = false;
                    item.IsSelected1 = false;
                    item.IsSelected2 = false;
                }
            }
        }

        private void lbx_GotFocus(object sender, RoutedEventArgs e)
        {
            _listbox = sender as ListBox;
        }
    }
}
