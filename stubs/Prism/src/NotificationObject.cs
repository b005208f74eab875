// Stand-in for Prism 4's NotificationObject (Microsoft.Practices.Prism is not served by NuGet):
// INotifyPropertyChanged raised by property name or by property expression.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Microsoft.Practices.Prism.ViewModel
{
    /// <summary>
    /// Raises PropertyChanged by one name, by several names in turn, or by the member name at the
    /// top of a property expression's body.
    /// </summary>
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                RaisePropertyChanged(name);
            }
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var member = propertyExpression.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property.", nameof(propertyExpression));
            }
            RaisePropertyChanged(member.Member.Name);
        }
    }
}
