/*
 * Attached properties that compare two bound values and publish the result on Equal. A change to
 * NewValue or OldValue runs OnValueChanged, which reads both current values and sets Equal. It is
 * true when both are null, false when only one is null, and otherwise the result of calling
 * NewValue's Equals on OldValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Ext
{
    public class Compare : DependencyObject
    {
        public static object GetNewValue(DependencyObject obj)
        {
            return (object)obj.GetValue(NewValueProperty);
        }

        public static void SetNewValue(DependencyObject obj, object value)
        {
            obj.SetValue(NewValueProperty, value);
        }

        public static object GetOldValue(DependencyObject obj)
        {
            return (object)obj.GetValue(OldValueProperty);
        }

        public static void SetOldValue(DependencyObject obj, object value)
        {
            obj.SetValue(OldValueProperty, value);
        }

        public static bool? GetEqual(DependencyObject obj)
        {
            return (bool?)obj.GetValue(EqualProperty);
        }

        public static void SetEqual(DependencyObject obj, bool? value)
        {
            obj.SetValue(EqualProperty, value);
        }

        public static readonly DependencyProperty NewValueProperty =
        DependencyProperty.RegisterAttached("NewValue", typeof(object), typeof(Compare), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnValueChanged)));

        public static readonly DependencyProperty OldValueProperty =
            DependencyProperty.RegisterAttached("OldValue", typeof(object), typeof(Compare), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// No default is given, so Equal stays null until NewValue or OldValue changes for the
        /// first time.
        /// </summary>
        public static readonly DependencyProperty EqualProperty =
            DependencyProperty.RegisterAttached("Equal", typeof(bool?), typeof(Compare), new PropertyMetadata());

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            dynamic value1 = GetNewValue(obj);
            object value2 = GetOldValue(obj);

            if (value1 == null && value2 == null)
            {
                SetEqual(obj, true);
            }
            else if (value1 != null && value2 != null)
            {
                // Equals is resolved on the runtime type of NewValue, so a boxed int 1 and a long
                // 1 compare unequal, and a type that does not override Equals compares by
                // reference.
                if (value1.Equals(value2))
                {
                    SetEqual(obj, true);
                }
                else
                {
                    SetEqual(obj, false);
                }
            }
            else
            {
                SetEqual(obj, false);
            }
        }
    }
}
