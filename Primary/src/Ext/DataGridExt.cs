/*
 * Attached properties that tie a DataGrid's selection to its items. SyncRowState adds or removes a
 * shared SelectionChanged handler, which writes each item's selected state back into the item.
 * IsSelectedAll selects or clears every row; this raises SelectionChanged, so when both properties
 * are set the items follow the new selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Ext
{
    /// <summary>
    /// 数据表格扩展
    /// </summary>
    public class DataGridExt : DependencyObject
    {

        public static bool GetSyncRowState(DependencyObject obj)
        {
            return (bool)obj.GetValue(SyncRowStateProperty);
        }

        public static void SetSyncRowState(DependencyObject obj, bool value)
        {
            obj.SetValue(SyncRowStateProperty, value);
        }

        public static bool? GetIsSelectedAll(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsSelectedAllProperty);
        }

        public static void SetIsSelectedAll(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsSelectedAllProperty, value);
        }

        public static readonly DependencyProperty SyncRowStateProperty =
          DependencyProperty.RegisterAttached("SyncRowState", typeof(bool), typeof(DataGridExt), new PropertyMetadata(false, new PropertyChangedCallback(OnSyncRowStateChanged)));

        /// <summary>
        /// The default is false, and callbacks run only on a change, so setting false at the start
        /// does nothing; null leaves the selection as it is.
        /// </summary>
        public static readonly DependencyProperty IsSelectedAllProperty =
            DependencyProperty.RegisterAttached("IsSelectedAll", typeof(bool?), typeof(DataGridExt), new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedAllChanged)));

        private static void OnIsSelectedAllChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dg = obj as DataGrid;
            if (dg != null)
            {
                if (e.NewValue == null)
                {

                }
                else if (e.NewValue.Equals(true))
                {
                    dg.SelectAll();
                }
                else if (e.NewValue.Equals(false))
                {
                    dg.UnselectAll();
                }
            }
        }

        private static void OnSyncRowStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dg = obj as DataGrid;
            if (dg != null)
            {
                // Only real transitions add or remove the handler, so setting true twice does not
                // subscribe twice; the handler is one static method, so removing it matches the
                // delegate that was added.
                if (e.OldValue.Equals(false) && e.NewValue.Equals(true))
                {
                    dg.SelectionChanged += SelectionChanged;
                }
                else if (e.OldValue.Equals(true) && e.NewValue.Equals(false))
                {
                    dg.SelectionChanged -= SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Every item is visited on each selection change and looked up in SelectedItems, so the
        /// work grows with the number of items times the number of selected items.
        /// </summary>
        static void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            System.Collections.IList selectedList = dg.SelectedItems;
            ItemCollection itemList = dg.Items;

            foreach (var item in dg.Items)
            {
                bool selected = selectedList.Contains(item);
                // A DataRowView item needs an IsSelected column in its table; items of any other
                // type are skipped.
                if (item is DataRowView)
                {
                    (item as DataRowView).Row["IsSelected"] = selected;
                }
                else if (item is Models.Selectable)
                {
                    (item as Models.Selectable).IsSelected = selected;
                }
            }
        }
    }
}
