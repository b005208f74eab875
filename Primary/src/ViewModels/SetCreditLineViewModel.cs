/*
 * Edits a client's settlement terms. Query reads the settlement mode, pay days and credit limit of
 * the client with the given Id into Data, and update posts those entries with the Id to the client
 * update endpoint. Id must be set before QueryCommand runs, and update returns without posting
 * while Data is null. The W_ClientBalance permission sets IsDisplayM and the ClientBalanceAuth
 * visibility string once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;

namespace Primary.ViewModels
{
    public class SetCreditLineViewModel : NotificationObject
    {
        private bool _isDisplayM;
        private string _clientBalanceAuth;
        private int? _id;
        private string _clientName;
        /// <summary>
        /// The loaded client row. Update reads SETTLEMENT_MODE, PAYDAYS and CREDIT_LIMIT from it by
        /// upper-case key.
        /// </summary>
        private Dictionary<string, object> _data;

        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// Holds "Visible" or "Collapsed" to match the names of WPF Visibility values.
        /// </summary>
        public string ClientBalanceAuth
        {
            get { return _clientBalanceAuth; }
            set
            {
                _clientBalanceAuth = value;
                RaisePropertyChanged("ClientBalanceAuth");
            }
        }

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public SetCreditLineViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_ClientBalance");
            if (IsDisplayM)
            {
                ClientBalanceAuth = "Visible";
            }
            else
            {
                ClientBalanceAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        public void Query()
        {
            try
            {
                string sql = "\r\n                                 select\r\n\t\t                                c. id as clientid,\r\n\t\t                                c. name as clientname,\r\n\t\t                                c.settlement_mode,\r\n                                        c.paydays,\r\n\t\t                                c.credit_limit\r\n\t\t                                from t_client c where c.id=?";
                this.Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void update(Window win)
        {
            if (this.Data == null)
            {
                return;
            }
            try
            {
                // The id comes from the Id property, not from the loaded row. The credit limit is
                // converted to a string and pay days to a nullable int, so in the JSON they appear
                // as a string and as a number or null.
                var client = new
                {
                    id = Converter.Convert<int?>(Id),
                    settlementMode = Converter.Convert<string>(this.Data["SETTLEMENT_MODE"]),
                    creditLimit = Converter.Convert<string>(this.Data["CREDIT_LIMIT"]),
                    paydays = Converter.Convert<int?>(this.Data["PAYDAYS"])
                };
                string json = JsonConvert.SerializeObject(client);
                // Uses the same endpoint as activation in the registration list, which sends a
                // status instead; here only the id and the three settlement fields are included.
                Result<int?> result = DataRequest.Post<int?>("/client/update", json, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Closes the modal window with a true result; a failure keeps it open.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
