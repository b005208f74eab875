/*
 * Attached properties that let the user choose a DataGrid's column layout and keep it between
 * sessions. Setting TriggerElement to a Button on a DataGrid attaches two handlers once. The
 * button's click builds a Column list from the grid, opens ColumnSettingWindow, applies the result
 * through render and saves it under the grid's Id in ColumnSettingModel. The grid's Loaded handler
 * reads that model back and applies the stored list through render. Id must be set for a layout to
 * be saved or restored, and HasBindingTrigger records that the handlers are already attached.
 */
using Primary.Models;
using Column = BRIVABEX.Models.Column;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Ext
{
    /// <summary>
    /// 数据表格扩展
    /// </summary>
    public class ColumnManager : DependencyObject
    {
        public static string GetId(DependencyObject obj)
        {
            return (string)obj.GetValue(IdProperty);
        }

        public static void SetId(DependencyObject obj, string value)
        {
            obj.SetValue(IdProperty, value);
        }

        public static bool GetHasBindingTrigger(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasBindingTriggerProperty);
        }

        public static void SetHasBindingTrigger(DependencyObject obj, bool value)
        {
            obj.SetValue(HasBindingTriggerProperty, value);
        }

        public static bool GetTriggerElement(DependencyObject obj)
        {
            return (bool)obj.GetValue(TriggerElementProperty);
        }

        public static void SetTriggerElement(DependencyObject obj, bool value)
        {
            obj.SetValue(TriggerElementProperty, value);
        }

        /// <summary>
        /// Key under which this grid's layout is stored in ColumnSettingModel.Setting; when it is
        /// null or blank, no layout is saved or restored.
        /// </summary>
        public static readonly DependencyProperty IdProperty =
          DependencyProperty.RegisterAttached("Id", typeof(string), typeof(ColumnManager), new PropertyMetadata(null));

        /// <summary>
        /// OnChanged sets this to true once the handlers are attached, so a later TriggerElement
        /// change adds no more handlers.
        /// </summary>
        public static readonly DependencyProperty HasBindingTriggerProperty =
          DependencyProperty.RegisterAttached("HasBindingTrigger", typeof(bool), typeof(ColumnManager), new PropertyMetadata(false));

        /// <summary>
        /// Changing this on a DataGrid runs OnChanged, which takes the new value as the Button
        /// whose click opens the column dialog.
        /// </summary>
        public static readonly DependencyProperty TriggerElementProperty =
            DependencyProperty.RegisterAttached("TriggerElement", typeof(object), typeof(ColumnManager), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnChanged)));

        private static void OnChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dg = obj as DataGrid;
            if (dg != null)
            {
                // Only the first assignment attaches handlers; once HasBindingTrigger is true,
                // assigning a different button attaches nothing to it.
                var rst = obj.GetValue(HasBindingTriggerProperty) as bool?;
                if (rst == null || rst == false)
                {
                    // Loaded can fire more than once, for example when the grid is added to the
                    // visual tree again, so the saved layout is applied again each time.
                    dg.Loaded += Dg_Loaded;
                    Button btn = e.NewValue as Button;
                    btn.Click += delegate (object sender, RoutedEventArgs rea)
                    {
                        // Id is read when the button is clicked, so an Id set after the button was
                        // assigned is still used.
                        string id = obj.GetValue(IdProperty) as string;

                        ObservableCollection<DataGridColumn> columns = dg.Columns;
                        List<Column> list = new List<Column>();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            DataGridColumn column = columns[i];
                            // A checkbox column in first position is left out of the dialog;
                            // render skips it the same way and shifts every other column by one.
                            if (i == 0 && column is Ext.DataGridCheckBoxColumn)
                            {


                            }
                            else
                            {
                                // Header is read with 'as string', so a non-string header becomes
                                // null and the blank check below drops that column; visibility is
                                // saved as IsSelected and SortMemberPath as Path.
                                Column item = new Column()
                                {
                                    Header = column.Header as string,
                                    DisplayIndex = column.DisplayIndex,
                                    IsSelected = column.Visibility == Visibility.Visible ? true : false,
                                    ActualWidth = column.ActualWidth,
                                    Path = column.SortMemberPath
                                };

                                if (!string.IsNullOrWhiteSpace(item.Header))

                                {
                                    // For this server value the two amount columns are hidden from
                                    // the dialog, so they are never saved and render leaves them as
                                    // they are.
                                    if (Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8011")
                                    {
                                        if (item.Header == Core.Proxy.Language.Get("Lang.TheTotalAmountOfTheBill")) continue;
                                        if (item.Header == Core.Proxy.Language.Get("Lang.AmountOfPaid"))
                                            continue;
                                    }
                                    list.Add(item);
                                }
                            }
                        }


                        // The dialog gets only the filtered list; its SelectedColumns becomes the
                        // new layout when the dialog closes with true.
                        ColumnSettingWindow win = new ColumnSettingWindow(list);
                        var bol = win.ShowDialog();
                        if (bol == true)
                        {
                            // render runs before saving and sorts SelectedColumns in place, so the
                            // stored list is saved in its sorted order.
                            render(win.SelectedColumns, columns);

                            if (!string.IsNullOrWhiteSpace(id))
                            {
                                // The whole settings model is read, the entry for this Id is
                                // replaced or added, and the model is written back, so the layouts
                                // of other grids are kept.
                                var entity = Core.Proxy.SerializeUtils.Deserialize<BRIVABEX.Models.Settings.ColumnSettingModel>();
                                if (entity == null)
                                {
                                    entity = new BRIVABEX.Models.Settings.ColumnSettingModel();
                                }
                                entity.Setting[id] = win.SelectedColumns;
                                Core.Proxy.SerializeUtils.Serialize(entity);
                            }
                        }
                    };
                    //指示已经绑定事件，否则，不在绑定
                    obj.SetValue(HasBindingTriggerProperty, true);
                }
            }
        }

        /// <summary>
        /// Applies a stored layout when the grid loads; with no model, no Id, no entry or an empty
        /// entry, the grid keeps its declared columns.
        /// </summary>
        private static void Dg_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            DataGrid dg0 = sender as DataGrid;
            string id = dg0.GetValue(IdProperty) as string;

            ObservableCollection<DataGridColumn> columns = dg0.Columns;

            var entity = Core.Proxy.SerializeUtils.Deserialize<BRIVABEX.Models.Settings.ColumnSettingModel>();
            if (entity == null || string.IsNullOrWhiteSpace(id)) return;
            if (entity.Setting.ContainsKey(id))
            {
                var list = entity.Setting[id];
                if (list == null || list.Count == 0) return;
                render(list, columns);
            }
            }
            catch (Exception ex)
            {
                // A failure while reading or applying the layout is shown to the user instead of
                // escaping from the Loaded event.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies a saved layout: matched columns become visible at offset plus their saved index,
        /// with their saved width when it is not zero; unmatched columns are placed after them, and
        /// collapsed when the dialog offers them. For three saved columns and a checkbox first, an unmatched column gets
        /// DisplayIndex 1 + 3 = 4, the next 5.
        /// </summary>
        private static void render(List<Column> list, ObservableCollection<DataGridColumn> columns)
        {
            // Unmatched columns are placed after the saved ones: the count starts at list.Count
            // and goes up by one for each unmatched column.
            int maxDisplayIndex = list.Count;

            int offset = 0;
            #region 检查是否带checkbox
            //如果序号列是checkbox，那么移动位移
            if (columns != null && columns.Count > 0)
            {
                var first = columns[0];
                if (first is Ext.DataGridCheckBoxColumn)
                {
                    // A checkbox first column keeps DisplayIndex 0, and every other index is
                    // shifted up by one.
                    offset = 1;
                }
            }
            #endregion

            // An exception stops the loop, and the columns already handled keep their new values;
            // for example, DataGridColumn.DisplayIndex rejects a saved index at or beyond the
            // column count.
            try
            {
                if (list != null && list.Count > 0)
                {
                    // 按照列（字段）的显示的次序，排序。
                    list.Sort();

                    for (int i = 0; i < columns.Count; i++)
                    {
                        DataGridColumn column = columns[i];
                        if (i == 0 && column is Ext.DataGridCheckBoxColumn)
                        {

                        }
                        else
                        {
                            string header = column.Header as string;
                            Column ct = null;
                            // Columns are matched to saved entries by header text, and the first
                            // entry with that header is used; a header that no longer matches any
                            // saved text counts as unmatched.
                            foreach (var item in list)
                            {
                                if (item.Header == header)
                                {
                                    ct = item;
                                    break;
                                }
                            }

                            if (ct != null)
                            {
                                // Example: a saved DisplayIndex of 2 with a checkbox first column
                                // gives 1 + 2 = 3.
                                column.DisplayIndex = offset + ct.DisplayIndex;

                                #region visibility
                                column.Visibility = Visibility.Visible;
                                // A saved width of 0 leaves the column at its current width.
                                if (ct.ActualWidth != 0)
                                {
                                    column.Width = ct.ActualWidth;
                                }
                                #endregion
                            }
                            else
                            {
                                column.DisplayIndex = offset + maxDisplayIndex++;

                                #region visiblitiy
                                // A column is hidden only if the dialog would list it; columns
                                // with a blank header, and the two amount columns for that server
                                // value, keep their current visibility.
                                if (!string.IsNullOrWhiteSpace(header)
                                    && !(Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8011"
                                        && (header == Core.Proxy.Language.Get("Lang.TheTotalAmountOfTheBill") || header == Core.Proxy.Language.Get("Lang.AmountOfPaid"))))
                                {
                                    column.Visibility = Visibility.Collapsed;
                                }
                                #endregion
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 微软本身的bug，过不去了。
            }
        }
    }
}
