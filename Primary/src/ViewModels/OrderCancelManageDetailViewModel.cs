/*
 * Creates order-intercept requests for one or more waybill numbers entered one per line. Save
 * checks that numbers and a reason were entered. Then, for each non-empty line, it calls
 * ExistWayBillNum and posts the number, the shared reason and source 1 to the add endpoint.
 * Failures are collected per number and shown together, and the dialog result is set only when
 * every line succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;

namespace Primary.ViewModels
{
    public class OrderCancelManageDetailViewModel : NotificationObject
    {
        public string _clientName;
        public int? _clientId;
        private int? _id;
        private string _orderNumber;
        private string _reason;

        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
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

        public string OrderNumber
        {
            get { return _orderNumber; }
            set
            {
                _orderNumber = value;
                RaisePropertyChanged("OrderNumber");
            }
        }

        public string Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                RaisePropertyChanged("Reason");
            }
        }

        public OrderCancelManageDetailViewModel()
        {
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        /// <summary>
        /// Looks the number up in both pre-orders and orders with union all, so the same value is
        /// bound to both placeholders. It reads the WAYBILL_NUM entry of the returned dictionary
        /// and treats a non-null value as found.
        /// </summary>
        public bool ExistWayBillNum(string WaybillNum)
        {
            List<object> parameters = new List<object>();
            string sql = "select t.waybill_num from t_order_pre t where t.waybill_num=? union all select t.waybill_num from t_order t where t.waybill_num=?  ";
            parameters.Add(WaybillNum);
            parameters.Add(WaybillNum);
            Dictionary<string, object> data = DataRequest.QueryDictionary(sql, parameters.ToArray(), true);
            return data["WAYBILL_NUM"] != null;
        }

        public void Save(Window win)
        {
            try
            {
                if (string.IsNullOrEmpty(OrderNumber))
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.WaybillNumber") + Language.Get("Lang.IsRequired"));
                    return;
                }
                if (string.IsNullOrEmpty(Reason))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Reason"));
                    return;
                }
                // Splits only on CRLF and keeps each line as typed, without trimming. For example,
                // "A1\r\n\r\nB2" gives "A1", "" and "B2", and the empty entry is skipped below.
                string[] waybillNums = Regex.Split(OrderNumber, "\r\n", RegexOptions.IgnoreCase);
                string errors = "";
                foreach (string waybillNum in waybillNums)
                {
                    if (waybillNum.Equals(""))
                    {
                        continue;
                    }
                    // Each line gets its own lookup and its own request, so earlier numbers have
                    // already been added when a later one fails.
                    if (!ExistWayBillNum(waybillNum))
                    {
                        errors = errors + "[" + waybillNum + "]" + Language.Get("Lang.NoBillNumOrPreOrderNum") + "\n";
                    }
                    else
                    {
                        string json = JsonConvert.SerializeObject(new
                        {
                            waybillNum = waybillNum,
                            reason = Reason,
                            source = 1
                        });
                        Result<int?> result = DataRequest.Post<int?>("/orderIntercept/add", json, 300000, true);
                        if (result.Status != "success")
                        {
                            errors = errors + "[" + waybillNum + "]" + Language.Get("Lang.SaveFailed") + " " + result.Message + "\n";
                        }
                    }
                }
                // If there is any error, the window stays open and the message lists each failing
                // number on its own line, such as "[B2]" followed by the not-found text. Nothing
                // here undoes the numbers that were already added.
                if (!errors.Equals(""))
                {
                    MessageBox.Show(errors);
                    return;
                }
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Close(Window win)
        {
            win.Close();
        }
    }
}
