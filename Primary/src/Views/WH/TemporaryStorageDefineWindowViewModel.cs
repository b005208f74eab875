/*
 * Collects a client name and a status in a WPF dialog and posts them to a server as JSON. ClientId
 * and ClientName can be filled from a separate client-selection dialog. Save sends ClientName,
 * Status and the operator name to the server. The dialog closes with DialogResult true only when
 * the server reply is "success"; Close ends it with false. Each property setter raises a change
 * notification so bound controls refresh.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Windows;
using Core.Proxy;
using Primary.Utils;
using Primary.Views.WIN;

namespace Primary.Views.WH
{
    class TemporaryStorageDefineWindowViewModel : NotificationObject
    {
        public DelegateCommand LoadedCommand { set; get; }
        public DelegateCommand UnLoadedCommand { set; get; }
        public DelegateCommand ClientCommand { private set; get; }
        public DelegateCommand<Window> SaveCommand { private set; get; }
        public DelegateCommand<Window> CloseCommand { private set; get; }

        private int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }
        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                this.RaisePropertyChanged("Email");
            }
        }
        private int _status;
        public int Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }
        private DataRowView _paraRow;
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                this.RaisePropertyChanged("ParaRow");
            }
        }

        /// <summary>
        /// The commands get no CanExecute predicate, so bound controls stay enabled.
        /// </summary>
        public TemporaryStorageDefineWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            SaveCommand = new DelegateCommand<Window>(Save);
            ClientCommand = new DelegateCommand(Client);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        /// <summary>
        /// Acts only for type "2", and ParaRow must already be set or the indexer throws. A DBNull
        /// in "XX" converts to an empty string, so it counts as empty. In that case Status becomes
        /// 2 and ClientName is taken from the NAME column.
        /// </summary>
        private void Init(string type)
        {
            if (type == "2")
            {
                if (string.IsNullOrEmpty(ParaRow["XX"].ToString()))
                {
                    Status = 2;
                    ClientName = Core.Proxy.Converter.Convert<string>(ParaRow["NAME"]);
                }
            }
        }

        private void UnLoaded()
        {
        }

        private void Loaded()
        {
            Init("1");
        }

        public void Save(Window win)
        {
            try
            {
                var param = new
                {
                    clientName = ClientName,
                    status = Status,
                    operationName = Core.Proxy.Environmental.Name
                };
                // A blank name stops the save before any request is made. Status is not checked,
                // so it is sent as 0 if never set.
                if (string.IsNullOrEmpty(param.clientName))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                    return;
                }
                string prm = JsonConvert.SerializeObject(param);
                // Only the exact status string "success" counts as a successful save.
                var dto = DataRequest.Post<int?>("/XXX/XXX", prm, 300000, true);
                if (dto.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Close(Window win)
        {
            win.DialogResult = false;
        }

        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            bool? dlg = win.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true copies the picked client,
            // so cancelling keeps the current one.
            if (dlg == true)
            {
                this.ClientId = win.ClientId;
                this.ClientName = win.ClientName;
            }
        }
    }
}
