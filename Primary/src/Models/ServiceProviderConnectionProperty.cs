using Microsoft.Practices.Prism.ViewModel;

namespace Primary.Models
{
    /// <summary>
    /// One connection property of a ServiceProviderConnectionMessage; its Value follows the
    /// selected service type's stored config, so the view is notified when it changes.
    /// </summary>
    public class ServiceProviderConnectionProperty : NotificationObject
    {
        public string Name { get; set; }

        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
}
