/*
 * Queries the payment account balance of one client and exposes the result as bindable properties.
 * Query, wired to QueryCommand, posts the client id and payment account as JSON to the
 * "/fm/findPayAccount" endpoint and writes the returned data into AccountBalance. It sends nothing
 * while ClientId is null. Errors during the request appear in a message box.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Core.Proxy;
using Newtonsoft.Json;
using System.Windows;
using Primary.Utils;

namespace Primary.ViewModels.CM
{
    public class AccountBalanceViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// Nullable so the view can leave the client unset; Query sends no request while this is
        /// null.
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
        private string _accountBalance;
        public string AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                _accountBalance = value;
                RaisePropertyChanged("AccountBalance");
            }
        }
        /// <summary>
        /// Sent with the request and left as entered; ClientAddress is not part of the query.
        /// </summary>
        private string _paymentAccount;
        public string PaymentAccount 
        {
            get { return _paymentAccount; }
            set
            {
                _paymentAccount = value;
                RaisePropertyChanged("PaymentAccount");
            }
        }
        private string _clientAddress;
        public string ClientAddress
        {
            get { return _clientAddress; }
            set
            {
                _clientAddress = value;
                RaisePropertyChanged("ClientAddress");
            }
        }
        public AccountBalanceViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
        }
        public void Query()
        {
            try
            {
                // Without a client id, the method returns with no message and the old balance
                // stays.
                if (ClientId != null)
                {
                    // Example payload for ClientId 42 and no account entered:
                    // {"clientId":"42","payAccount":""}.
                    var data = new Dictionary<string, string>();
                    data.Add("clientId", ClientId.ToString());
                    // A null account is sent as an empty string, so the key is always present in
                    // the JSON.
                    data.Add("payAccount", PaymentAccount == null ? "" : PaymentAccount);
                    var json = JsonConvert.SerializeObject(data);
                    var result = DataRequest.Post<string>("/fm/findPayAccount", json, 300000);
                    // Any status other than "success" is ignored, so the user sees no feedback and
                    // AccountBalance keeps its previous value.
                    if (result.Status == "success")
                    {
                        AccountBalance = result.Data.ToString();
                        // Reassigning the same value raises PropertyChanged for PaymentAccount
                        // again.
                        PaymentAccount = PaymentAccount;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("查询失败" + "\r\n" + ex.Message);
            }
        }
    }
}
