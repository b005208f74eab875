/*
 * Lets a user edit a DataGrid's column layout in a dialog and keeps that layout between sessions,
 * keyed by the attached Id. Setting TriggerElement on a DataGrid does this once per grid, guarded
 * by HasBindingTrigger. It hooks the grid's Loaded event to reapply the stored layout. When the
 * value is a Button, it also hooks the Click event to open ColumnSettingWindow with the current
 * columns. Both paths pass a list of Column entries to render, which matches the live columns by
 * header and then reorders, shows or hides, and resizes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SYS.Models;
using SYS.Models.Settings;
using SYS.Views.WIN;
using Core.Proxy;

namespace SYS.Ext {
    public class ColumnManager : DependencyObject {
        #region Properties

        /// <summary>
        /// Key under which a grid's choices are stored in ColumnSettingModel.Setting; when it is
        /// blank, a dialog result is applied to the grid but is neither saved nor restored.
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.RegisterAttached( "Id", typeof( string ), typeof( ColumnManager ), new PropertyMetadata( null ) );

        /// <summary>
        /// Becomes true after the first TriggerElement change on a grid, so the Loaded and Click
        /// handlers are attached only once; later changes, including a different Button, are
        /// ignored.
        /// </summary>
        public static readonly DependencyProperty HasBindingTriggerProperty = DependencyProperty.RegisterAttached(
            "HasBindingTrigger", typeof( bool ), typeof( ColumnManager ), new PropertyMetadata( false ) );

        /// <summary>
        /// Only changes to this value do any work, through OnChanged, and only when it is attached
        /// to a DataGrid.
        /// </summary>
        public static readonly DependencyProperty TriggerElementProperty = DependencyProperty.RegisterAttached( "TriggerElement",
            typeof( object ), typeof( ColumnManager ),
            new FrameworkPropertyMetadata( null, OnChanged ) );

        public static string GetId( DependencyObject obj ) {
            return ( string )obj.GetValue( IdProperty );
        }

        public static void SetId( DependencyObject obj, string value ) {
            obj.SetValue( IdProperty, value );
        }

        public static bool GetHasBindingTrigger( DependencyObject obj ) {
            return ( bool )obj.GetValue( HasBindingTriggerProperty );
        }

        public static void SetHasBindingTrigger( DependencyObject obj, bool value ) {
            obj.SetValue( HasBindingTriggerProperty, value );
        }


        public static bool GetTriggerElement( DependencyObject obj ) {
            return ( bool )obj.GetValue( TriggerElementProperty );
        }

        public static void SetTriggerElement( DependencyObject obj, bool value ) {
            obj.SetValue( TriggerElementProperty, value );
        }

        #endregion

        #region Event

        static void OnChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e ) {
            if ( obj is DataGrid dg ) {
                var hasBindingTrigger = obj.GetValue( HasBindingTriggerProperty ) as bool?;
                if ( hasBindingTrigger == null || hasBindingTrigger == false ) {
                    dg.Loaded += Dg_Loaded;
                    // A trigger that is not a Button still gets the restore on Loaded, but nothing
                    // opens the dialog.
                    if ( e.NewValue is Button btn ) {
                        btn.Click += ( sender, rea ) => {
                            // Id is read when the button is clicked, not when the handler is
                            // attached, so it may be set after TriggerElement.
                            var id           = obj.GetValue( IdProperty ) as string;
                            var columns      = dg.Columns;
                            var columnModels = new List<Column>();
                            for ( var i = 0; i < columns.Count; i++ ) {
                                var column = columns[i];
                                // Inside SYS.Ext this name resolves to
                                // SYS.Ext.DataGridCheckBoxColumn, not the System.Windows.Controls
                                // type, so only that selection column, and only at index 0, is
                                // kept out of the dialog.
                                if ( i == 0 && column is DataGridCheckBoxColumn ) { continue; }

                                var columnModel = new Column() {
                                    Header       = column.Header as string,
                                    DisplayIndex = column.DisplayIndex,
                                    IsSelected   = column.Visibility == Visibility.Visible,
                                    ActualWidth  = column.ActualWidth,
                                    Path         = column.SortMemberPath
                                };
                                // Columns whose header is not a non-blank string are never offered
                                // and so never saved; render matches on this header text alone.
                                if ( !string.IsNullOrWhiteSpace( columnModel.Header ) ) {
                                    // When the server.url setting equals this one value, the two
                                    // amount columns are left out of the dialog; render runs the
                                    // same test so they are not hidden for being absent from the
                                    // saved list.
                                    if ( Language.Get( "server.url" ) == "http://203.0.113.10:8011"
                                         && ( columnModel.Header == Language.Get( "Lang.TheTotalAmountOfTheBill" )
                                              || columnModel.Header == Language.Get( "Lang.AmountOfPaid" ) ) ) {
                                        continue;
                                    }

                                    columnModels.Add( columnModel );
                                }
                            }

                            var win = new ColumnSettingWindow( columnModels );
                            // Cancelling the dialog changes nothing.
                            if ( win.ShowDialog() == true ) {
                                // The layout is applied before the save, so the grid changes even
                                // when no Id is set.
                                render( win.SelectedColumns, columns );
                                if ( !string.IsNullOrWhiteSpace( id ) ) {
                                    // The whole settings object is reloaded and rewritten, so
                                    // other grids' entries are kept and only this Id's entry is
                                    // replaced; a missing store starts from an empty model.
                                    var setting = SerializeUtils.Deserialize<ColumnSettingModel>();
                                    if ( setting == null ) { setting = new ColumnSettingModel(); }

                                    setting.Setting[id] = win.SelectedColumns;
                                    SerializeUtils.Serialize( setting );
                                }
                            }
                        };
                    }

                    // Marks the grid as wired even when the trigger is not a Button.
                    obj.SetValue( HasBindingTriggerProperty, true );
                }
            }
        }

        /// <summary>
        /// Reapplies the stored layout each time the grid raises Loaded, which WPF can do more than
        /// once, for example when the grid re-enters the visual tree. It returns unchanged when
        /// there is no store, no Id, no entry for the Id, or an empty entry, and shows any
        /// exception in a message box.
        /// </summary>
        static void Dg_Loaded( object sender, RoutedEventArgs e ) {
            try {
                var dg         = sender as DataGrid;
                var id         = dg.GetValue( IdProperty ) as string;
                var columns    = dg.Columns;
                var columnData = SerializeUtils.Deserialize<ColumnSettingModel>();
                if ( columnData == null || string.IsNullOrWhiteSpace( id ) ) { return; }

                if ( columnData.Setting.ContainsKey( id ) ) {
                    var column = columnData.Setting[id];
                    if ( column == null || column.Count == 0 ) { return; }

                    render( column, columns );
                }
            }
            catch ( Exception ex ) {
                MessageBox.Show( ex.Message );
            }
        }

        /// <summary>
        /// Applies saved settings by matching headers; unmatched columns are pushed after the saved
        /// ones, and hidden when the dialog offers them. Example: with a checkbox column and 3 saved entries, the first
        /// unmatched column gets DisplayIndex 1 + 3 = 4, the next 5.
        /// </summary>
        static void render( List<Column> list, ObservableCollection<DataGridColumn> columns ) {
            // Number of saved entries, used as the first position for columns that have no saved
            // entry.
            var originIndex = list.Count;
            var offset      = 0;
            // The offset keeps a leading selection column first by shifting saved positions past
            // it, for example saved index 0 becomes DisplayIndex 1.
            if ( columns != null && columns.Count > 0 && columns[0] is DataGridCheckBoxColumn ) { offset = 1; }

            // Any exception in this pass, for example from Sort or an invalid DisplayIndex, is
            // swallowed without notice, and columns already changed stay changed.
            try {
                if ( list != null && list.Count > 0 ) {
                    // Sorts the caller's list in place by Column's own ordering, so
                    // win.SelectedColumns or the stored entry is reordered too.
                    list.Sort();
                    for ( var i = 0; i < columns.Count; i++ ) {
                        var column = columns[i];
                        if ( i == 0 && column is DataGridCheckBoxColumn box ) { continue; }

                        var header      = column.Header as string;
                        Column setting = null;
                        // The first saved entry with an equal header wins; later duplicates are
                        // unused.
                        foreach ( var columnModel in list ) {
                            if ( columnModel.Header == header ) {
                                setting = columnModel;
                                break;
                            }
                        }

                        if ( setting != null ) {
                            column.DisplayIndex = offset + setting.DisplayIndex;
                            column.Visibility   = setting.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                            // A saved width of 0 means there is no saved width, so the current
                            // width is kept.
                            if ( setting.ActualWidth != 0 ) {
                                column.Width = setting.ActualWidth;
                            }
                        }
                        else {
                            // Post-increment gives each unmatched column the next free slot, as in
                            // the summary example.
                            column.DisplayIndex = offset + originIndex++;
                            if ( !string.IsNullOrWhiteSpace( header )
                                 && !( Language.Get( "server.url" ) == "http://203.0.113.10:8011"
                                       && ( header == Language.Get( "Lang.TheTotalAmountOfTheBill" ) || header == Language.Get( "Lang.AmountOfPaid" ) ) ) ) {
                                column.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch ( Exception ) {
            }
        }

        #endregion
    }
}
