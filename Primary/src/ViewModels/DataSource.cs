/*
 * Holds a string and a DataTable as a bindable pair. Each setter stores the value and then raises
 * Prism's property-changed notification under the property's name, even when the value assigned
 * equals the current one.
 */
using System.Data;
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels
{
    public class DataSource : NotificationObject
    {
        private string _parentNode;
        private DataTable _childNode;
        
        public string ParentNode
        {
            get { 
                return _parentNode;
            }

            set {
                _parentNode = value;
                this.RaisePropertyChanged("ParentNode");
            }
        }

        public DataTable ChildNode
        {
            get
            {
                return _childNode;
            }

            set
            {
                _childNode = value;
                this.RaisePropertyChanged("ChildNode");
            }
        }
    }
}
