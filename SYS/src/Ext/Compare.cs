/*
 * Keeps Equal in step with whether the NewValue and OldValue attached properties hold equal
 * values, so markup can react to a changed value. Setting either value runs OnValueChanged, which
 * reads both values and writes Equal.
 */
using System.Windows;

namespace SYS.Ext {
    public class Compare : DependencyObject {
        #region Properties

        public static readonly DependencyProperty NewValueProperty = DependencyProperty.RegisterAttached( "NewValue", typeof( object ), typeof( Compare ), new FrameworkPropertyMetadata( OnValueChanged ) );

        public static readonly DependencyProperty OldValueProperty = DependencyProperty.RegisterAttached( "OldValue", typeof( object ), typeof( Compare ), new FrameworkPropertyMetadata( OnValueChanged ) );

        /// <summary>
        /// Stays null until NewValue or OldValue first changes, because it has no callback and its
        /// nullable default is null.
        /// </summary>
        public static readonly DependencyProperty EqualProperty = DependencyProperty.RegisterAttached( "Equal", typeof( bool? ), typeof( Compare ), new PropertyMetadata() );

        public static object GetNewValue( DependencyObject obj ) {
            return ( object )obj.GetValue( NewValueProperty );
        }

        public static void SetNewValue( DependencyObject obj, object value ) {
            obj.SetValue( NewValueProperty, value );
        }

        public static object GetOldValue( DependencyObject obj ) {
            return ( object )obj.GetValue( OldValueProperty );
        }

        public static void SetOldValue( DependencyObject obj, object value ) {
            obj.SetValue( OldValueProperty, value );
        }

        public static bool? GetEqual( DependencyObject obj ) {
            return ( bool? )obj.GetValue( EqualProperty );
        }

        public static void SetEqual( DependencyObject obj, bool? value ) {
            obj.SetValue( EqualProperty, value );
        }

        #endregion

        #region Event

        static void OnValueChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e ) {
            // Because of dynamic, Equals binds to runtime types: two separately boxed ints 1 give
            // true, while int 1 against long 1 falls back to Equals(object) and gives false.
            dynamic newValue = GetNewValue( obj );
            var     oldValue = GetOldValue( obj );

            // Two nulls count as equal; a single null counts as unequal.
            if ( newValue == null && oldValue == null ) {
                SetEqual( obj, true );
                return;
            }

            if ( newValue != null && oldValue != null && newValue.Equals( oldValue ) ) {
                SetEqual( obj, true );
            }
            else {
                SetEqual( obj, false );
            }
        }

        #endregion
    }
}
