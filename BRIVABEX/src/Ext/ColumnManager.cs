/*
 * Lets the user reorder, show, hide and resize a DataGrid's columns through a dialog, and keeps
 * that layout between sessions using attached properties. Setting TriggerElement on a grid runs
 * OnChanged, which subscribes the grid's Loaded event and the given button's Click. The click
 * builds a Column list from the grid, shows ColumnSettingWindow, and passes the chosen columns to
 * render. When the grid has an Id, it also saves them under that Id in the serialized
 * ColumnSettingModel. On Loaded, the list saved for the Id is read back and passed to render, so a
 * grid without an Id never gets a saved layout back.
 */
using BRIVABEX.Models;
using BRIVABEX.Models.Settings;
using BRIVABEX.Views.WIN;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace BRIVABEX.Ext
{
    /// <summary>
    /// 列排序
    /// </summary>
    public class ColumnManager : DependencyObject
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.RegisterAttached("Id", typeof(string), typeof(ColumnManager),new PropertyMetadata(null));
        
        /// <summary>
        /// 唯一标识
        /// </summary>
        public static string GetId(DependencyObject obj) => (string)obj.GetValue(IdProperty);
        
        /// <summary>
        /// 唯一标识
        /// </summary>
        public static void SetId(DependencyObject obj, string value) => obj.SetValue(IdProperty, value);

        /// <summary>
        /// Per-grid flag that OnChanged sets after wiring the handlers, so later changes of
        /// TriggerElement on the same grid add no more handlers.
        /// </summary>
        public static readonly DependencyProperty HasBindingTriggerProperty = DependencyProperty.RegisterAttached("HasBindingTrigger", typeof(bool), typeof(ColumnManager), new PropertyMetadata(false));

        public static bool GetHasBindingTrigger(DependencyObject obj) => (bool)obj.GetValue(HasBindingTriggerProperty);

        public static void SetHasBindingTrigger(DependencyObject obj, bool value) => obj.SetValue(HasBindingTriggerProperty, value);

        /// <summary>
        /// 触发元素
        /// </summary>
        public static readonly DependencyProperty TriggerElementProperty = DependencyProperty.RegisterAttached("TriggerElement", typeof(object), typeof(ColumnManager), new FrameworkPropertyMetadata(null,new PropertyChangedCallback(ColumnManager.OnChanged)));

        /// <summary>
        /// 触发元素
        /// </summary>
        public static bool GetTriggerElement(DependencyObject obj) => (bool)obj.GetValue(TriggerElementProperty);
        
        /// <summary>
        /// 触发元素
        /// </summary>
        public static void SetTriggerElement(DependencyObject obj, bool value) => obj.SetValue(TriggerElementProperty, value);

        private static void OnChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dg = obj as DataGrid;
            if (dg != null)
            {
                if (obj.GetValue(HasBindingTriggerProperty) as bool? == true)
                {
                    return;
                }

                // Loaded reapplies the saved layout every time the grid loads, not only the first
                // time.
                dg.Loaded += Dg_Loaded;
                (e.NewValue as Button).Click += (sender, rea) =>
                {
                    var id = obj.GetValue(IdProperty) as string;
                    var columns = dg.Columns;
                    List<Column> list = new List<Column>();
                    for (int i = 0; i < columns.Count; i++)
                    {
                        System.Windows.Controls.DataGridColumn dC = columns[i];
                        // A checkbox column in first position is left out of the dialog and keeps
                        // its place, and render follows the same rule.
                        if(i == 0 && dC is DataGridCheckBoxColumn)
                        {
                            continue;
                        }
                        // DisplayIndex is the grid's current position and IsSelected is whether
                        // the column is visible now; columns without a non-blank string header are
                        // dropped below.
                        Column column = new Column { Header = dC.Header as string, DisplayIndex = dC.DisplayIndex, IsSelected = dC.Visibility == System.Windows.Visibility.Visible, ActualWidth = dC.ActualWidth ,Path= dC.SortMemberPath};
                        if (!string.IsNullOrWhiteSpace(column.Header))
                        {
                            // When the configured server address equals this fixed value, the
                            // bill-total and paid-amount columns are kept out of the dialog, and
                            // render leaves them visible.
                            if(Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8011"
                                && (column.Header == Core.Proxy.Language.Get("Lang.TheTotalAmountOfTheBill") || column.Header == Core.Proxy.Language.Get("Lang.AmountOfPaid")))
                            {
                                continue;
                            }
                            list.Add(column);
                        }
                    }
                    var form = new ColumnSettingWindow(list);
                    if (form.ShowDialog() == true)
                    {
                        render(form.SelectedColumns, columns);
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            // The whole settings model is loaded and written back, so layouts
                            // saved under other Ids are kept, and the indexer adds or replaces
                            // this Id's entry.
                            var dic = Core.Proxy.SerializeUtils.Deserialize<ColumnSettingModel>();
                            if (dic == null)
                            {
                                dic = new ColumnSettingModel();
                            }
                            dic.Setting[id] = form.SelectedColumns;
                            Core.Proxy.SerializeUtils.Serialize(dic);
                        }
                    }
                };
                obj.SetValue(HasBindingTriggerProperty, true);
            }
        }

        private static void Dg_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var dg = sender as DataGrid;
                var id = dg.GetValue(IdProperty) as string;
                var columns = dg.Columns;
                var dic = Core.Proxy.SerializeUtils.Deserialize<ColumnSettingModel>();
                // Without saved settings or an Id, the grid keeps its designed layout, and an
                // empty saved list is treated the same way.
                if (dic == null || string.IsNullOrWhiteSpace(id)) return;
                if (dic.Setting.ContainsKey(id))
                {
                    var list = dic.Setting[id];

                    if (list == null || list.Count == 0) return;
                    render(list, columns);
                }
            }catch(Exception ex)
            {
                // Any failure while loading or applying settings is shown to the user instead of
                // escaping the event handler.
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Positions and shows or hides grid columns to match a saved list, matching by header
        /// text; the first entry with an equal header wins. Example: columns [checkbox, A, B, C]
        /// and list [B at 0, A at 1] give offset 1 and nextIndex 2. A gets index 2 and B gets 1. C
        /// gets 3 and is collapsed, and the checkbox stays at 0.
        /// </summary>
        private static void render(List<Column> list, ObservableCollection<DataGridColumn> columns)
        {
            int nextIndex = list.Count;
            int offset = 0;
            if (columns != null && columns.Count > 0 && columns[0] is DataGridCheckBoxColumn)
            {
                offset = 1;
            }
            // Any exception while reordering is discarded, which leaves the columns as far as the
            // loop got.
            try
            {
                if (list != null && list.Count > 0)
                {
                    // Sorts the caller's list in place with Column's own ordering, so the passed
                    // list is changed too.
                    list.Sort();
                    for (int i = 0; i < columns.Count; i++)
                    {
                        DataGridColumn dC = columns[i];
                        if (i == 0 && dC is DataGridCheckBoxColumn)
                        {
                            continue;
                        }
                        var header = dC.Header as string;
                        Column match = null;
                        foreach (var column in list)
                        {
                            if (column.Header == header)
                            {
                                match = column;
                                break;
                            }
                        }
                        if (match != null)
                        {
                            dC.DisplayIndex = offset + match.DisplayIndex;
                            dC.Visibility = Visibility.Visible;
                            // A saved width of zero keeps the column's current width.
                            if (match.ActualWidth != 0d)
                            {
                                dC.Width = new DataGridLength(match.ActualWidth);
                            }
                        }
                        else
                        {
                            // A column the dialog offers that is not in the saved list is hidden, not removed.
                            dC.DisplayIndex = offset + nextIndex++;
                            // Headerless columns and the two columns exempted for the fixed server
                            // address stay visible, though they still move after the saved ones.
                            if (!string.IsNullOrWhiteSpace(header)
                                && !(Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8011"
                                    && (header == Core.Proxy.Language.Get("Lang.TheTotalAmountOfTheBill") || header == Core.Proxy.Language.Get("Lang.AmountOfPaid"))))
                            {
                                dC.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
