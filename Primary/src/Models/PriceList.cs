using Microsoft.Practices.Prism.ViewModel;

namespace Primary.Models
{
    /// <summary>
    /// The cost price sheet of a service type (ServiceTypeManagementViewModel): Path is the
    /// stored t_service_type.cost_price_path of the selected row.
    /// </summary>
    public class PriceList : NotificationObject
    {
        private string _path;
        public string Path
        {
            get { return _path; }
            set { _path = value; RaisePropertyChanged("Path"); }
        }
    }
}
