/*
 * Attached properties that let XAML drive and mirror DataGrid selection. Setting IsSelectedAll to
 * true or false selects or clears every row. Turning SyncRowState on subscribes a shared handler
 * to SelectionChanged. On each change, that handler writes every item's selection state back onto
 * the item: either an IsSelected column of a DataRowView or the IsSelected member of a Selectable.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;


using System.Data;


namespace Core.Ext
{
    public class DataGridExt : DependencyObject
    {
        /// <summary>
        /// Defaults to false. The callback subscribes only on a false-to-true change and
        /// unsubscribes only on true-to-false, so each grid with the value true holds one
        /// subscription.
        /// </summary>
        public static readonly DependencyProperty SyncRowStateProperty =
          DependencyProperty.RegisterAttached("SyncRowState", typeof(bool), typeof(DataGridExt), new PropertyMetadata(false, OnSyncRowStateChanged));

        public static bool GetSyncRowState(DependencyObject obj)
        {
            return (bool)obj.GetValue(SyncRowStateProperty);
        }

        public static void SetSyncRowState(DependencyObject obj, bool value)
        {
            obj.SetValue(SyncRowStateProperty, value);
        }


        /// <summary>
        /// Nullable so a binding can carry null, which the callback ignores and leaves the current
        /// selection as it is.
        /// </summary>
        public static readonly DependencyProperty IsSelectedAllProperty =
        DependencyProperty.RegisterAttached("IsSelectedAll", typeof(bool?), typeof(DataGridExt), new PropertyMetadata(false, OnIsSelectedAllChanged));

        public static bool? GetIsSelectedAll(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsSelectedAllProperty);
        }

        public static void SetIsSelectedAll(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsSelectedAllProperty, value);
        }

        private static void OnIsSelectedAllChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = obj as DataGrid;
            if (dataGrid != null && e.NewValue != null)
            {
                if (e.NewValue.Equals(true))
                {
                    dataGrid.SelectAll();
                }
                else if (e.NewValue.Equals(false))
                {
                    dataGrid.UnselectAll();
                }
            }
        }

        private static void OnSyncRowStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = obj as DataGrid;
            if (dataGrid != null)
            {
                // The exact old/new checks keep a repeated or out-of-order change from adding or
                // removing the handler twice.
                if (e.OldValue.Equals(false) && e.NewValue.Equals(true))
                {
                    dataGrid.SelectionChanged += SelectionChanged;
                }
                else if (e.OldValue.Equals(true) && e.NewValue.Equals(false))
                {
                    dataGrid.SelectionChanged -= SelectionChanged;
                }
            }
        }

        private static void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            var selectedItems = dataGrid.SelectedItems;

            // Rewrites all items, not just those in the event's added or removed lists. For
            // example, selecting row 2 of 3 writes false, true, false.
            foreach (var item in dataGrid.Items)
            {
                bool selected = selectedItems.Contains(item);
                if (item is DataRowView)
                {
                    (item as DataRowView).Row["IsSelected"] = selected;
                }
                else if (item is Selectable)
                {
                    (item as Selectable).IsSelected = selected;
                }
            }
        }
    }

}
