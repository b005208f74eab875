/*
 * Bindable tab node that pairs a caption with a collection of child groups; each setter stores its
 * value and then raises a change notification under the property's name.
 */
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.ObjectModel;

namespace Primary.ViewModels
{
    public class Perm : NotificationObject
    {
        private string _tabName;
        public string TabName
        {
            get { return _tabName; }

            set
            {
                _tabName = value;
                RaisePropertyChanged("TabName");
            }
        }

        public ObservableCollection<children> _childrenData;
        public ObservableCollection<children> ChildrenData
        {
            get { return _childrenData; }

            set
            {
                // Replacing the collection raises a notification here, while items added to it are
                // reported by the collection itself.
                _childrenData = value;
                RaisePropertyChanged("ChildrenData");
            }
        }
}
}
