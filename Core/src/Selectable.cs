using Microsoft.Practices.Prism.ViewModel;

namespace Core
{
    /// <summary>
    /// A row that a DataGrid can mark as selected (DataGridExt.SyncRowState sets IsSelected).
    /// </summary>
    public class Selectable : NotificationObject
    {
        private bool _isSelected;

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
