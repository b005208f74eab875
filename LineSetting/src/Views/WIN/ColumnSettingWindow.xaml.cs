/*
 * Lets the user choose which columns to show and in what order. Both list boxes are given the same
 * ColumnSource collection. The arrow handlers flip Column.IsSelected to move items between the
 * chosen and unchosen sets, and reorder items within one set. On OK, the chosen columns are
 * numbered in their current order and placed in SelectedColumns for the caller.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using LineSetting.Models;

// |========================================
// | 功能：资料栏位设定区
// |========================================
namespace LineSetting.Views.WIN
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        private ListBox _listbox;

        public ObservableCollection<Column> ColumnSource { get; set; }
        public List<Column> SelectedColumns { get; set; }

        /// <summary>
        /// Sorts the caller's list in place by Column's own comparison, then copies it into
        /// ColumnSource before the XAML loads.
        /// </summary>
        public ColumnSettingWindow(List<Column> columns)
        {
            columns.Sort();
            ColumnSource = new ObservableCollection<Column>();
            foreach (var column in columns)
            {
                ColumnSource.Add(column);
            }

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.lbx_fields_display.ItemsSource = ColumnSource;
            this.lbx_fields_available.ItemsSource = ColumnSource;
        }

        /// <summary>
        /// Numbers only the chosen columns from 0 in collection order; e.g. A (chosen), B, C
        /// (chosen) gives A=0, C=1, while B keeps its old DisplayIndex and is left out.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedColumns = new List<Column>();
            int index = 0;
            foreach (Column col in this.ColumnSource)
            {
                if (col.IsSelected)
                {
                    col.DisplayIndex = index++;
                    this.SelectedColumns.Add(col);
                }
            }

            DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Moves the item above the nearest earlier item in its own set, or to index 0 if none
        /// matches; e.g. [A chosen, B, C chosen] with C moved gives [C, A, B].
        /// </summary>
        private void ToUp(object sender, RoutedEventArgs e)
        {
            if (_listbox == null) return;
            Column item = this._listbox.SelectedItem as Column;
            if (item == null) return;
            int index = ColumnSource.IndexOf(item);
            if (index <= 0) return;
            int newIndex = 0;
            for (int i = index - 1; i >= 0; i--)
            {
                if (this.ColumnSource[i].IsSelected == item.IsSelected)
                {
                    newIndex = i;
                    break;
                }
            }
            if (newIndex >= 0)
            {
                this.ColumnSource.Remove(item);
                this.ColumnSource.Insert(newIndex, item);
            }
        }

        /// <summary>
        /// Moves the item below the next later item in its own set, or to the end; after Remove
        /// later items shift down one, so [A chosen, B, C chosen] with A moved gives [B, C, A].
        /// </summary>
        private void ToDown(object sender, RoutedEventArgs e)
        {
            if (_listbox == null) return;
            Column item = this._listbox.SelectedItem as Column;
            if (item == null) return;
            if (ColumnSource.IndexOf(item) >= ColumnSource.Count - 1) return;
            int index = ColumnSource.Count - 1;
            for (int i = ColumnSource.IndexOf(item) + 1; i < ColumnSource.Count; i++)
            {
                if (this.ColumnSource[i].IsSelected == item.IsSelected)
                {
                    index = i;
                    break;
                }
            }
            if (index <= ColumnSource.Count - 1)
            {
                this.ColumnSource.Remove(item);
                this.ColumnSource.Insert(index, item);
            }
        }

        /// <summary>
        /// Makes each unchosen item with IsSelected2 set chosen, clearing IsSelected1 and
        /// IsSelected2.
        /// </summary>
        private void ToLeft(object sender, RoutedEventArgs e)
        {
            foreach (Column item in this.ColumnSource)
            {
                if (item.IsSelected2 && !item.IsSelected)
                {
                    item.IsSelected = true;
                    item.IsSelected1 = false;
                    item.IsSelected2 = false;
                }
            }
        }

        /// <summary>
        /// Makes each chosen item with IsSelected1 set unchosen, clearing both flags.
        /// </summary>
        private void ToRight(object sender, RoutedEventArgs e)
        {
            foreach (Column item in this.ColumnSource)
            {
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
