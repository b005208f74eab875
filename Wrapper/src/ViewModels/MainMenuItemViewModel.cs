/*
 * Wraps one menu entry's model for binding. Its busy flag is set on each child by
 * MainMenuViewModel while the group's open animation runs. The click command is handed in by the
 * creator rather than built here, so items can share one handler.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Wrapper.Models;

namespace Wrapper.ViewModels
{
    public class MainMenuItemViewModel : NotificationObject
    {
        private MainMenuItemModel _data;
        private bool _isBusy;

        public MainMenuItemViewModel(MainMenuItemModel data, DelegateCommand<MainMenuItemModel> clickCommand)
        {
            Data = data;
            ClickCommand = clickCommand;
        }

        public MainMenuItemModel Data
        {
            get { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public DelegateCommand<MainMenuItemModel> ClickCommand { get; set; }
    }
}
