// Stand-in for System.Windows.Interactivity's TriggerAction and TriggerAction<T> (the library is
// not served by NuGet): an action attached to one element that a trigger runs with the event's
// argument. Like the library's, it is a Freezable, so derived actions can use ReadPreamble,
// WritePreamble and WritePostscript around their own fields.
using System;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : Animatable
    {
        private DependencyObject associatedObject;

        protected DependencyObject AssociatedObject
        {
            get { ReadPreamble(); return associatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            WritePreamble();
            associatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            associatedObject = null;
            WritePostscript();
        }

        /// <summary>Runs the action, as the trigger does when its event fires.</summary>
        public void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
