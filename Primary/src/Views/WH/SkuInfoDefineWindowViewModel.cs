/*
 * Backs a dialog that edits a client name and status and saves them with one posted request.
 * Loaded calls Init, which may fill Status and ClientName from ParaRow. ClientCommand lets the
 * user pick a client in a modal ClientSelectWindow and copies its ClientId and ClientName into the
 * bound properties. SaveCommand checks the name, serializes the values and posts them, closing the
 * window with DialogResult true only when the status is "success"; CloseCommand closes it with
 * false. Both window commands receive the window as their command parameter, so the view must bind
 * it.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Data;
using System.Text;
using System.Windows;

using W = Core.Proxy;

namespace Primary.Views.WH
{
    class SkuInfoDefineWindowViewModel : NotificationObject
    {
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// Filled from the client selection dialog in Client.
        /// </summary>
        private int? _clientId;

        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        private string _clientName;

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        private string _email;

        public string Email
        {
            //邮箱
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }
        /// <summary>
        /// Starts at 0; Init sets it to 2 when its condition holds.
        /// </summary>
        private int _status;
        public int Status
        {
            //状态
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// Row supplied by whoever opens the dialog. Init reads it only after type equals "2",
        /// because the &amp;&amp; short-circuits, so with any other type ParaRow may be null.
        /// </summary>
        private DataRowView _paraRow;
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }
        public SkuInfoDefineWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            SaveCommand = new DelegateCommand<Window>(Save);
            ClientCommand = new DelegateCommand(Client);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        /// <summary>
        /// 作用:初始化
        /// </summary>
        private void Init(string type)
        {
            // Both conditions must hold. DBNull.ToString gives an empty string, so a null "XX"
            // column counts as empty here.
            if (type == "2" && string.IsNullOrEmpty(ParaRow["XX"].ToString()))
            {
                Status = 2;
                ClientName = W.Converter.Convert<string>(ParaRow["NAME"]);
            }
        }

        private void UnLoaded() { }

        private void Loaded()
        {
            Init("1");
        }


        public void Save(Window win)
        {
            try
            {
                // ClientName, Status and the environment name from W.Environmental are passed to
                // bt, and the required-name check reads clientName back from it.
                br<string, int, string> bt = new br<string, int, string>(
                 ClientName,Status,
                W.Environmental.Name
                    );
                if (string.IsNullOrEmpty(bt.clientName))
                {
                    MessageBox.Show(W.Language.Get("Lang.Alert.Required", "Lang.ClientName"));

                    // Returns before any request, so a missing name leaves the dialog open for
                    // correction.
                    return;
                }

                string data = JsonConvert.SerializeObject(bt);
                // The JSON text is posted to the path. Only a Status of exactly "success" counts
                // as saved.
                var rst = W.DataRequest.Post<int?>("/XXX/XXX", data);
                if (rst.Status == "success")
                {
                    Toast.Show(W.Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult on a window shown with ShowDialog closes it and makes
                    // ShowDialog return true to the opener.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(W.Language.Get("Lang.UpdateFailed"));
                }
            }
            catch (Exception ex)
            {
                // Any exception from building, serializing or posting is shown as its message, and
                // the window stays open.
                MessageBox.Show(ex.Message);
            }
        }

        public void Close(Window win)
        {
            // Closes the dialog and makes the opener's ShowDialog return false.
            win.DialogResult = false;
        }

        public void Client() //客户
        {
            ClientSelectWindow win = new ClientSelectWindow();
            // ShowDialog returns bool?. Only true copies the selection, so cancelling keeps the
            // previous ClientId and ClientName.
            if (win.ShowDialog() == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }
    }
}
