/*
 * Bindable permission entry with a name, an alias and a selection flag; each setter assigns its
 * field and then raises a notification with the matching property name, so bound controls refresh.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels
{
    public class PermissionList : NotificationObject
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

        private string _alias;
        public string Alias
        {
            get { return _alias; }

            set
            {
                _alias = value;
                RaisePropertyChanged("Alias");
            }
        }
        /// <summary>
        /// Entries start unselected until a binding or code sets the flag to true.
        /// </summary>
        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }

            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
