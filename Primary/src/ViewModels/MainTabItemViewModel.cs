/*
 * View model for one tab of the main tab control. It holds the tab's menu entry in Data, the Frame
 * that hosts its page, whether the tab is active, and five flags that enable its close actions.
 * Each setter stores the value first and then raises PropertyChanged with the property's name, so
 * bindings read the new value. The six commands take a MainMenuItemModel and have public setters,
 * so their handlers are assigned from outside this class. ToString forwards to Data.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Controls;

namespace Primary.ViewModels
{
    public class MainTabItemViewModel : NotificationObject
    {
        private bool _isActive;
        /// <summary>
        /// These commands are not created here and stay null until a caller assigns them.
        /// </summary>
        public DelegateCommand<MainMenuItemModel> CopyPageCommand { get; set; }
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
                RaisePropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Every close flag starts true, so all close options are available until a caller turns
        /// one off.
        /// </summary>
        private bool _enableClose = true;
        public bool EnableClose
        {
            get { return _enableClose; }
            set { _enableClose = value; RaisePropertyChanged("EnableClose"); }
        }

        private bool _enableCloseOther = true;
        public bool EnableCloseOther
        {
            get { return _enableCloseOther; }
            set { _enableCloseOther = value; RaisePropertyChanged("EnableCloseOther"); }
        }

        private bool _enableCloseAll = true;
        public bool EnableCloseAll
        {
            get { return _enableCloseAll; }
            set { _enableCloseAll = value; RaisePropertyChanged("EnableCloseAll"); }
        }

        private bool _enableCloseLeft = true;
        public bool EnableCloseLeft
        {
            get { return _enableCloseLeft; }
            set { _enableCloseLeft = value; RaisePropertyChanged("EnableCloseLeft"); }
        }

        private bool _enableCloseRight = true;
        public bool EnableCloseRight
        {
            get { return _enableCloseRight; }
            set { _enableCloseRight = value; RaisePropertyChanged("EnableCloseRight"); }
        }

        private MainMenuItemModel _data;
        public MainMenuItemModel Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }

        private Frame _frame;
        public Frame Frame
        {
            get { return _frame; }
            set { _frame = value; RaisePropertyChanged("Frame"); }
        }

        public override string ToString()
        {
            // Data must be set first; while it is null, this call throws a NullReferenceException.
            return Data.ToString();
        }
    }
}
