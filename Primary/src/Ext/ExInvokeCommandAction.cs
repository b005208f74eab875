/*
 * Runs an ICommand when its interaction trigger fires. The command receives one ExCommandParameter
 * carrying the attached element, the trigger's event arguments and the bound CommandParameter. The
 * command is taken from the Command property when set, otherwise from a public ICommand property
 * on the attached element whose name matches CommandName.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Primary.Ext
{
    /// <summary>
    /// 扩展触发行为
    /// </summary>
    public class ExInvokeCommandAction : TriggerAction<DependencyObject>
    {
        private string commandName;

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ExInvokeCommandAction), null);

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ExInvokeCommandAction), null);

        public string CommandName
        {
            // CommandName is a plain field rather than a dependency property, so the Freezable
            // preamble calls check access and WritePostscript raises the change notification.
            get { this.ReadPreamble(); return this.commandName; }
            set { if (CommandName != value) { this.WritePreamble(); this.commandName = value; this.WritePostscript(); } }
        }

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(ExInvokeCommandAction.CommandProperty); }
            set { this.SetValue(ExInvokeCommandAction.CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return this.GetValue(ExInvokeCommandAction.CommandParameterProperty); }
            set { this.SetValue(ExInvokeCommandAction.CommandParameterProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            if (this.AssociatedObject != null)
            {
                ICommand command = this.ResolveCommand();
                // The trigger passes its event arguments as parameter; anything that is not an
                // EventArgs leaves EventArgs null.
                var param = new ExCommandParameter() { Sender = this.AssociatedObject, Parameter = this.GetValue(ExInvokeCommandAction.CommandParameterProperty), EventArgs = parameter as EventArgs };
                if (command != null && command.CanExecute(param))
                {
                    command.Execute(param);
                }
            }
        }

        private ICommand ResolveCommand()
        {
            ICommand command = null;
            // A Command that has been set takes precedence over CommandName.
            if (this.Command != null)
            {
                command = this.Command;
            }
            else if (this.AssociatedObject != null)
            {
                // The ordinal comparison makes the name match case-sensitive. If no property
                // matches, command stays null and Invoke does nothing.
                foreach (PropertyInfo property in this.AssociatedObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (typeof(ICommand).IsAssignableFrom(property.PropertyType) && string.Equals(property.Name, this.CommandName, StringComparison.Ordinal))
                    {
                        command = (ICommand)property.GetValue(this.AssociatedObject, null);
                    }
                }
            }
            return command;
        }
    }
}
