/*
 * Backs a dialog that edits a client name and a status and saves them by posting JSON to a server
 * endpoint. The client is chosen through ClientSelectWindow, and Save validates the name,
 * serializes the fields and posts them. The outcome goes back to the opener through the window's
 * DialogResult, which also closes the dialog.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.WH
{
    class StorageMovementDefineWindowViewModel : NotificationObject
    {
        private int? _clientId;
        private string _clientName;
        private string _email;
        /// <summary>
        /// Stays 0 unless Init's type "2" branch sets it to 2.
        /// </summary>
        private int _status;
        private DataRowView _paraRow;
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public int? ClientId
        {
            get { return this._clientId; }
            set
            {
                this._clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }
        public string ClientName
        {
            get { return this._clientName; }
            set
            {
                this._clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        public string Email
        {
            get { return this._email; }
            set
            {
                this._email = value;
                this.RaisePropertyChanged("Email");
            }
        }
        public int Status
        {
            get { return this._status; }
            set
            {
                this._status = value;
                this.RaisePropertyChanged("Status");
            }
        }
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                this._paraRow = value;
                this.RaisePropertyChanged("ParaRow");
            }
        }

        public StorageMovementDefineWindowViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Loaded);
            this.UnLoadedCommand = new DelegateCommand(UnLoaded);
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.ClientCommand = new DelegateCommand(Client);
            this.CloseCommand = new DelegateCommand<Window>(Close);
        }
        /// <summary>
        /// Only type "2" with an empty value in that ParaRow column fills the form, setting Status
        /// to 2 and ClientName from the NAME column; that branch needs ParaRow to be non-null.
        /// Loaded passes "1", so on load the form keeps its defaults.
        /// </summary>
        private void Init(string type)
        {
            if (type == "2" && string.IsNullOrEmpty(ParaRow["XX"].ToString()))
            {
                this.Status = 2;
                this.ClientName = Converter.Convert<string>(ParaRow["NAME"]);

            }

        }
        private void UnLoaded()
        {

        }
        private void Loaded()
        {
            this.Init("1");
        }
        public void Save(Window win)
        {
            try
            {
                // The property names of this anonymous object become the JSON field names.
                // currentUser is taken from Environmental.Name at save time.
                var data = new
                {
                    clientName = this.ClientName,
                    status = this.Status,
                    currentUser = Environmental.Name
                };

                // An empty name stops the save before any request is sent, and the window stays
                // open.
                if (string.IsNullOrEmpty(data.clientName))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                    return;
                }
                string strData = JsonConvert.SerializeObject(data);

                // Post returns a Result wrapper, and only a Status text of exactly "success"
                // counts as saved.
                Result<int?> result = DataRequest.Post<int?>("/XXX/XXX", strData);

                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the opener.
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
            // Closing with false tells the opener nothing was saved.
            win.DialogResult = false;
        }
        /// <summary>
        /// ClientId and ClientName change only when the picker returns true; cancelling leaves both
        /// as they were.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            if (win.ShowDialog() == true)
            {
                this.ClientId = win.ClientId;
                this.ClientName = win.ClientName;
            }
        }
    }
}
