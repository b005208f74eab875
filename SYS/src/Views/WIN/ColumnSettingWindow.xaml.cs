using SYS.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SYS.Views.WIN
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
            // Sorts the caller's own list in place, using Column's default ordering, before the
            // items are copied.
            columns.Sort();


            ColumnSource = new ObservableCollection<Column>();
            foreach (Column column in columns)
            {
                ColumnSource.Add(column);
            }

            InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.lbx_fields_display.ItemsSource = ColumnSource;
            this.lbx_fields_available.ItemsSource = ColumnSource;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            SelectedColumns = new List<Column>();

            // Display indexes are consecutive over selected columns only, in their current order:
            // for [A selected, B not, C selected], A gets 0 and C gets 1.
            int displayIndex = 0;
            foreach (Column column in ColumnSource)
            {
                if (column.IsSelected)
                {
                    column.DisplayIndex = displayIndex++;
                    SelectedColumns.Add(column);
                }
            }

            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        //向上移动
        private void ToUp(object sender, RoutedEventArgs e)
        {
            if (_listbox == null) return;
            Column seledColumn = _listbox.SelectedItem as Column;
            if (seledColumn == null) return;

            int selecteIndex = ColumnSource.IndexOf(seledColumn);
            if (selecteIndex <= 0) return;

            int targetIndex = 0;
            // Searches upward for the nearest column with the same IsSelected value and skips the
            // others; if none is found, targetIndex stays 0 and the column moves to the top.
            for (int i = selecteIndex - 1; i >= 0; i--)
            {
                if (ColumnSource[i].IsSelected == seledColumn.IsSelected)
                {
                    targetIndex = i;
                    break;
                }
            }

            if (targetIndex >= 0)
            {
                // Removing first and then inserting at the target's index puts the column just
                // before the target: for [A, B, C] with C selected and B the target at 1, removal
                // gives [A, B] and insertion gives [A, C, B].
                ColumnSource.Remove(seledColumn);
                ColumnSource.Insert(targetIndex, seledColumn);
            }
        }

        //向下移动
        private void ToDown(object sender, RoutedEventArgs e)
        {
            if (_listbox == null) return;
            Column selectedColumn = _listbox.SelectedItem as Column;
            if (selectedColumn == null) return;

            int selecteIndex = ColumnSource.IndexOf(selectedColumn);
            if (selecteIndex >= ColumnSource.Count - 1) return;

            // Mirrors ToUp: if no later column shares the IsSelected value, the column moves to
            // the end.
            int targetIndex = ColumnSource.Count - 1;
            for (int i = selecteIndex + 1; i < ColumnSource.Count; i++)
            {
                if (ColumnSource[i].IsSelected == selectedColumn.IsSelected)
                {
                    targetIndex = i;
                    break;
                }
            }

            if (targetIndex <= ColumnSource.Count - 1)
            {
                // After removal the target shifts down by one, so inserting at its old index puts
                // the column just after it: moving A in [A, B, C] with target B at 1 gives [B, C],
                // then [B, A, C].
                this.ColumnSource.Remove(selectedColumn);
                this.ColumnSource.Insert(targetIndex, selectedColumn);
            }
        }

        private void ToLeft(object sender, RoutedEventArgs e)
        {

            foreach (var item in ColumnSource)
            {
                if (item.IsSelected2 == true && item.IsSelected == false)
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

                if (item.IsSelected1 == true && item.IsSelected == true)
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
