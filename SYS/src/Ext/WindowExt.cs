/*
 * Attached property that, when set true on a Window, adds a Ctrl+B shortcut once the window has
 * loaded; the shortcut flips the application-wide DataGrid selection unit between full rows and
 * cells-or-row-headers. The value is stored as a bool but exposed to its accessors as a string.
 */
using Microsoft.Practices.Prism.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYS.Ext
{
    class WindowExt : DependencyObject
    {
        public static readonly DependencyProperty IsSyncProperty = DependencyProperty.RegisterAttached
            ("IsSync", typeof(bool), typeof(WindowExt),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnChanged)));
        /// <summary>
        /// Returns True or False as text from the stored bool.
        /// </summary>
        public static string GetIsSync(DependencyObject obj)
        {
            return Convert.ToString(obj.GetValue(IsSyncProperty));
        }
        /// <summary>
        /// Accepts true or false in any letter case; a null string sets false, and any other text
        /// makes Convert.ToBoolean throw a FormatException.
        /// </summary>
        public static void SetIsSync(DependencyObject obj, string value)
        {

            obj.SetValue(IsSyncProperty, Convert.ToBoolean(value));
        }
        private static void OnChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Window current = obj as Window;
                if (current != null)
                {
                    // Subscribes only when the target is a Window and the new value is true; a
                    // false value or a non-window target leaves nothing attached.
                    if ((bool?)obj.GetValue(IsSyncProperty) == true)
                    {
                        current.Loaded += wd_Loaded;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        static void wd_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var wd = sender as Window;
                KeyBinding kb = new KeyBinding();
                kb.Gesture = new KeyGesture(Key.B, ModifierKeys.Control);
                // Exec reads one shared application resource, so every window carrying the
                // property toggles the same setting.
                kb.Command = new DelegateCommand(Exec);
                wd.InputBindings.Add(kb);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        static void Exec()
        {
            var selection = (Core.Utils.SelectionUnitViewModel)Application.Current.Resources["SelectionUnit"];
            
                // Any value other than FullRow, such as Cell, becomes FullRow on the next press.
                if (selection.Value == DataGridSelectionUnit.FullRow)
                    selection.Value = DataGridSelectionUnit.CellOrRowHeader;
                else
                    selection.Value = DataGridSelectionUnit.FullRow;   
        }
    }
}
