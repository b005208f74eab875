/*
 * Attached properties that drive a DataGrid's selection from a bound value and copy the grid's
 * selection back onto its row items. IsSelectedAll selects or clears every row. SyncRowState adds
 * or removes a SelectionChanged handler that writes each row's selected state into its item.
 */
using System.Windows;
using System.Windows.Controls;
using Core;
using SYS.Models;

namespace SYS.Ext {
    public class DataGridExt : DependencyObject {
        #region Propertires

        // SelectAll
        public static readonly DependencyProperty IsSelectedAllProperty = DependencyProperty.RegisterAttached( "IsSelectedAll",
            typeof( bool? ), typeof( DataGridExt ), new PropertyMetadata( false, OnIsSelectedAllChanged ) );

        /// <summary>
        /// The handler is added only on a false-to-true change and removed only on true-to-false,
        /// so it is attached at most once per grid.
        /// </summary>
        public static readonly DependencyProperty SyncRowStateProperty = DependencyProperty.RegisterAttached( "SyncRowState",
            typeof( bool ), typeof( DataGridExt ), new PropertyMetadata( false, OnSyncRowStateChanged ) );

        public static bool GetSyncRowState( DependencyObject obj ) {
            return ( bool )obj.GetValue( SyncRowStateProperty );
        }

        public static void SetSyncRowState( DependencyObject obj, bool value ) {
            obj.SetValue( SyncRowStateProperty, value );
        }


        public static bool? GetIsSelectedAll( DependencyObject obj ) {
            return ( bool? )obj.GetValue( IsSelectedAllProperty );
        }

        public static void SetIsSelectedAll( DependencyObject obj, bool? value ) {
            obj.SetValue( IsSelectedAllProperty, value );
        }

        #endregion

        #region Event

        /// <summary>
        /// true calls SelectAll, false calls UnselectAll, and null does nothing; because the
        /// default is false, first setting false does not fire this callback.
        /// </summary>
        static void OnIsSelectedAllChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e ) {
            if ( obj is DataGrid dg && e.NewValue != null ) {
                if ( e.NewValue.Equals( true ) ) {
                    dg.SelectAll();
                }
                else if ( e.NewValue.Equals( false ) ) {
                    dg.UnselectAll();
                }
            }
        }

        static void OnSyncRowStateChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e ) {
            if ( obj is DataGrid dg ) {
                if ( e.OldValue.Equals( false ) && e.NewValue.Equals( true ) ) {
                    dg.SelectionChanged += SelectionChanged;
                }
                else if ( e.OldValue.Equals( true ) && e.NewValue.Equals( false ) ) {
                    dg.SelectionChanged -= SelectionChanged;
                }
            }
        }

        static void SelectionChanged( object sender, SelectionChangedEventArgs e ) {
            var list      = sender as DataGrid;
            var selection = list.SelectedItems;
            var items     = list.Items;
            // Every item is rewritten on each change, selected or not, with a lookup in
            // SelectedItems per item. A DataRowView's table must have an IsSelected column or the
            // row indexer throws; items of other types are left alone.
            foreach ( var item in list.Items ) {
                if ( item is System.Data.DataRowView view ) {
                    view.Row["IsSelected"] = selection.Contains( item );
                }
                else if ( item is Selectable selectable ) {
                    selectable.IsSelected = selection.Contains( item );
                }
            }
        }

        #endregion
    }
}
