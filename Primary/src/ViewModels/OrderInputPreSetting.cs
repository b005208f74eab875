/*
 * Holds six on/off preferences for order input and binds them to a WPF settings dialog through
 * Prism commands. LoadCommand copies each flag from the model returned by SerializeUtils.Get into
 * the bound properties, and each setter raises a change notification so the view refreshes.
 * SaveCommand copies the flags back onto the model, calls SerializeUtils.Save and closes the
 * dialog with a true result. CancelCommand closes it with false and writes nothing. Load should
 * run before editing starts; otherwise every flag starts false and Save would store false for all
 * of them.
 */
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Primary.Models.Settings;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;

namespace Primary.ViewModels
{
    public class OrderInputPreSetting : NotificationObject
    {
        #region  command
        /// <summary>
        /// 保存后退出
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }
        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }
        /// <summary>
        /// 加载
        /// </summary>
        public DelegateCommand LoadCommand { get; private set; }
        #endregion

        #region 属性
        /// <summary>
        /// Backing field. The setter below raises a notification on every assignment, even when the
        /// value does not change.
        /// </summary>
        private bool _isReadWeight;
        /// <summary>
        /// 是否读取重量
        /// </summary>
        public bool IsReadWeight
        {
            get { return _isReadWeight; }
            set
            {
                _isReadWeight = value;
                RaisePropertyChanged("IsReadWeight");
            }
        }
        private bool _isReadExpressModel;
        /// <summary>
        /// 是否读取快件类型
        /// </summary>
        public bool IsReadExpressModel
        {
            get { return _isReadExpressModel; }
            set
            {
                _isReadExpressModel = value;
                RaisePropertyChanged("IsReadExpressModel");
            }
        }
        private bool _isReadServiceType;
        /// <summary>
        /// 是否阅读服务类型
        /// </summary>
        public bool IsReadServiceType
        {
            get { return _isReadServiceType; }
            set
            {
                _isReadServiceType = value;
                RaisePropertyChanged("IsReadServiceType");
            }
        }
        private bool _isReadDes;
        /// <summary>
        /// 是否阅读保价类型
        /// </summary>
        public bool IsReadDes
        {
            get { return _isReadDes; }
            set
            {
                _isReadDes = value;
                RaisePropertyChanged("IsReadDes");
            }
        }
        private bool _isElectronicBalanceWeight;
        /// <summary>
        /// 电子秤重
        /// </summary>
        public bool IsElectronicBalanceWeight
        {
            get { return _isElectronicBalanceWeight; }
            set
            {
                _isElectronicBalanceWeight = value;
                RaisePropertyChanged("IsElectronicBalanceWeight");
            }
        }
        private bool _isAutoPrint;
        /// <summary>
        /// 自动打印
        /// </summary>
        public bool IsAutoPrint
        {
            get { return _isAutoPrint; }
            set
            {
                _isAutoPrint = value;
                RaisePropertyChanged("IsAutoPrint");
            }
        }
        #endregion
        /// <summary>
        /// The commands are built here with no can-execute check, so they are always enabled.
        /// </summary>
        public OrderInputPreSetting()
        {
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            LoadCommand = new DelegateCommand(Load);
        }

        public void Load()
        {
            var model = SerializeUtils.Get<OrderInputPreSettingModel>();
            IsReadWeight = model.IsReadWeight;
            IsReadExpressModel = model.IsReadExpressModel;
            IsReadServiceType = model.IsReadServiceType;
            IsReadDes = model.IsReadDes;
            IsAutoPrint = model.IsAutoPrint;
            IsElectronicBalanceWeight = model.IsElectronicBalanceWeight;
        }

        /// <summary>
        /// The command parameter must be the dialog window itself. A null window throws when
        /// DialogResult is set, and DialogResult can only be set on a window opened with
        /// ShowDialog.
        /// </summary>
        public void Save(Window window)
        {
            var model = SerializeUtils.Get<OrderInputPreSettingModel>();
            model.IsReadWeight = IsReadWeight;
            model.IsReadExpressModel = IsReadExpressModel;
            model.IsReadServiceType = IsReadServiceType;
            model.IsReadDes = IsReadDes;
            model.IsAutoPrint = IsAutoPrint;
            model.IsElectronicBalanceWeight = IsElectronicBalanceWeight;
            // Save takes no model argument, so the flags reach storage only through the model that
            // Get handed out. The assignments above must come before this call.
            SerializeUtils.Save<OrderInputPreSettingModel>();
            window.DialogResult = true;
        }

        public void Cancel(Window window)
        {
            // Setting false closes the dialog without writing anything. Any edits stay only in
            // this view model until Load runs again.
            window.DialogResult = false;
        }
    }
}
