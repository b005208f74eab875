/*
 * Looks up the balance of a client's payment account on the server and exposes it for data
 * binding. QueryCommand runs Query, which does nothing until ClientId is set. It then posts the
 * client id and payment account as a JSON object and, on a "success" status, writes the returned
 * data into AccountBalance. Any other status leaves the fields as they were, and any exception is
 * shown in a message box.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using Primary.Data;
using Primary.Utils;
using Primary.Models;
using Primary.Views.WIN;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;
using Core.Proxy;

namespace Primary.ViewModels.CustomerManage
{
    public class AccountBalanceViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// Null means no client has been chosen, and Query skips the request entirely in that case.
        /// </summary>
        int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; this.RaisePropertyChanged("ClientId"); }
        }
        string _accountBalance;//账户余额
        public string AccountBalance
        {
            get { return _accountBalance; }
            set { _accountBalance = value; this.RaisePropertyChanged("AccountBalance"); }
        }

        string _paymentAccount;
        public string PaymentAccount
        {
            get { return _paymentAccount; }
            set { _paymentAccount = value; this.RaisePropertyChanged("PaymentAccount"); }
        }

        string _clientAddress;
        public string ClientAddress
        {
            get { return _clientAddress; }
            set { _clientAddress = value; this.RaisePropertyChanged("ClientAddress"); }
        }
        public AccountBalanceViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
        }

        public void Query()
        {
            try
            {
                if(ClientId != null)
                {
                    // A null PaymentAccount is sent as an empty string so the key is always
                    // present; for example, client 12 with no account gives
                    // {"clientId":"12","payAccount":""}.
                    var param = new Dictionary<string, string>()
                    {
                        { "clientId", ClientId.ToString() },
                        { "payAccount", PaymentAccount == null ? "" : PaymentAccount }
                    };
                    string SendDataJson = JsonConvert.SerializeObject(param);
                    Result<string> result = DataRequest.Post<string>("/fm/findPayAccount", SendDataJson, 300000, true);
                    if (result.Status == "success")
                    {
                        AccountBalance = result.Data.ToString();
                        // Assigning the same value again raises PropertyChanged for PaymentAccount
                        // without changing it.
                        PaymentAccount = PaymentAccount;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("查询失败\r\n" + ex.Message);
            }
        }
    }
}
