// Stand-in for System.Windows.Interactivity's Behavior<T> (the library is not served by NuGet):
// a piece of behaviour attached to one element; Attach stores the element and calls OnAttached,
// Detach calls OnDetaching and lets the element go.
using System;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached.");
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
