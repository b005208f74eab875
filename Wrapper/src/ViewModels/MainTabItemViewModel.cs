/*
 * Holds the bindable state of one tab: whether it is active, five flags that enable its close
 * actions, the menu item model it shows, and the Frame that hosts its content. Each enable flag
 * starts true. The five close commands are not created here; whoever builds the tab assigns them,
 * and each takes a MainMenuItemModel.
 */
using Microsoft.Practices.Prism.ViewModel;
using Wrapper.Models;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Wrapper.ViewModels
{
    public class MainTabItemViewModel : NotificationObject
    {
        private bool _isActive = false;
        private bool _enableClose = true;
        private bool _enableCloseOther = true;
        private bool _enableCloseAll = true;
        private bool _enableCloseLeft = true;
        private bool _enableCloseRight = true;
        private MainMenuItemModel _data;
        /// <summary>
        /// The view model holds this Frame reference directly, so the hosted content stays with the
        /// tab object.
        /// </summary>
        private Frame _frame;
        /// <summary>
        /// Each of these commands is null until the owner assigns it.
        /// </summary>
        public DelegateCommand<MainMenuItemModel> CloseCommand { get; set; }
        public DelegateCommand<MainMenuItemModel> CloseOtherCommand { get; set; }
        public DelegateCommand<MainMenuItemModel> CloseAllCommand { get; set; }
        public DelegateCommand<MainMenuItemModel> CloseLeftCommand { get; set; }
        public DelegateCommand<MainMenuItemModel> CloseRightCommand { get; set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                this.RaisePropertyChanged("IsActive");
            }
        }

        public bool EnableClose
        {
            get { return _enableClose; }
            set
            {
                _enableClose = value;
                this.RaisePropertyChanged("EnableClose");
            }
        }

        public bool EnableCloseOther
        {
            get { return _enableCloseOther; }
            set
            {
                _enableCloseOther = value;
                this.RaisePropertyChanged("EnableCloseOther");
            }
        }

        public bool EnableCloseAll
        {
            get { return _enableCloseAll; }
            set
            {
                _enableCloseAll = value;
                this.RaisePropertyChanged("EnableCloseAll");
            }
        }

        public bool EnableCloseLeft
        {
            get { return _enableCloseLeft; }
            set
            {
                _enableCloseLeft = value;
                this.RaisePropertyChanged("EnableCloseLeft");
            }
        }

        public bool EnableCloseRight
        {
            get { return _enableCloseRight; }
            set
            {
                _enableCloseRight = value;
                this.RaisePropertyChanged("EnableCloseRight");
            }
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

        public Frame Frame
        {
            get { return _frame; }
            set
            {
                _frame = value;
                this.RaisePropertyChanged("Frame");
            }
        }

        public override string ToString()
        {
            // Returns the text of Data's own ToString; with Data unset this throws a
            // NullReferenceException.
            return Data.ToString();
        }
    }
}
