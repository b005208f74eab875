/*
 * Attached Behavior that keeps a ListBox's selected item scrolled into view. It subscribes to
 * SelectionChanged on attach and unsubscribes on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Primary.Utils
{
    /// <summary>
    /// ListBox选择后自动滚动到选择项
    /// </summary>
    public class AutoScrollBehavior : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }
        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox)
            {
                ListBox listbox = sender as ListBox;
                //如果输出内容过长将不会滚动，原因在于 元素与列表宽度不一致导致ScrollIntoView失效，解决方法就是 先update
                if (listbox.SelectedItem != null)
                    listbox.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        listbox.UpdateLayout();
                        listbox.ScrollIntoView(listbox.SelectedItem);
                    }));
            }
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unhooking here releases the ListBox's reference to this behavior.
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }
    }
}
