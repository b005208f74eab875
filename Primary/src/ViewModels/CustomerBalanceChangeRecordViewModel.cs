/*
 * Loads the transaction history of one client for display. Once Id is set, QueryCommand posts that
 * id to the server and, when the reply reports success, replaces Data with the returned list; the
 * change notification on Data lets any bound view refresh. Errors appear as message boxes.
 */
using History = BRIVABEX.Models.History;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models;
using System;
using System.Collections.Generic;

namespace Primary.ViewModels
{
    public class CustomerBalanceChangeRecordViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; set; }

        private int? _id;
        public int? Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private List<History> _data;
        public List<History> Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public CustomerBalanceChangeRecordViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
        }
        /// <summary>
        /// Does nothing while Id is null. The id is sent as the string form field clientId. A reply
        /// whose Status is anything but "success" leaves the previous Data in place, and any
        /// exception, including one from the request, is shown in a message box rather than
        /// rethrown.
        /// </summary>
        public void Query()
        {
            if (!Id.HasValue) return;

            try
            {
                List<History> init = new List<History>();
                var dic = new Dictionary<string, string>() {
                    {"clientId",Converter.Convert<string>(Id) }
                };
                Result<TransactionHistory> result = DataRequest.Post<TransactionHistory>("/client/getTransactionHistory", dic);

                if (result.Status == "success")
                {
                    this.Data =  result.Data.list;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        
    }
}
