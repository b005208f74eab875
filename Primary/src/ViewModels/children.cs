/*
 * Bindable permission group with a name and a collection of permission entries; both setters store
 * the value and raise a change notification named after the property, while the collection reports
 * its own item changes.
 */
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.ObjectModel;

namespace Primary.ViewModels
{
    public class children : NotificationObject
    {
        private string _name;
        public string Name
        {
            get { return _name; }

            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }




        public ObservableCollection<PermissionList> _PermissionListData;
        public ObservableCollection<PermissionList> PermissionListData
        {
            get { return _PermissionListData; }

            set
            {
                _PermissionListData = value;
                RaisePropertyChanged("PermissionListData");
            }
        }
    }
}
