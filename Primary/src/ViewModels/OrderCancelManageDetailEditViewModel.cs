/*
 * Edits one order-intercept record. Query reads the record by Id, joined to its waybill's client
 * and express model, into the Data dictionary, and Save posts its ID, waybill number and reason to
 * the update endpoint. Id must be set before QueryCommand runs, because it is the only query
 * parameter, and Save returns without posting until Data has been loaded. A successful save sets
 * the window's DialogResult, which closes a dialog shown with ShowDialog. The W_OrderIntercept
 * permission sets IsDisplayM and the OrderInterceptAuth visibility string once, at construction.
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
    public class OrderCancelManageDetailEditViewModel : NotificationObject
    {
        private bool _isDisplayM;
        private string _orderInterceptAuth;
        /// <summary>
        /// Holds the loaded record keyed by upper-case column name. Save reads ID, WAYBILL_NUM and
        /// REASON from it, so whatever those entries hold at save time is what gets posted.
        /// </summary>
        private Dictionary<string, object> _data;
        private int? _id;

        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }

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
        public string OrderInterceptAuth
        {
            get { return _orderInterceptAuth; }
            set
            {
                _orderInterceptAuth = value;
                RaisePropertyChanged("OrderInterceptAuth");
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

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public OrderCancelManageDetailEditViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_OrderIntercept");
            if (IsDisplayM)
            {
                OrderInterceptAuth = "Visible";
            }
            else
            {
                OrderInterceptAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        private void Query()
        {
            try
            {
                // The left join keeps the intercept row even when no waybill-number row matches,
                // and CLIENT_ID and EXPRESS_MODEL_CODE are then null.
                string sql = "\r\n                                select t.id,\r\n                                       t.source,\r\n                                       t.reason,\r\n                                       t.description,\r\n                                       t.create_user,\r\n                                       t.create_date,\r\n                                       t.modify_user,\r\n                                       t.modify_date,\r\n                                       t.status,\r\n                                       t.waybill_num,\r\n                                       w.client_id,\r\n                                       w.express_model_code\r\n                                  from t_order_intercept t\r\n                                  left join t_waybill_number w\r\n                                    on t.waybill_num = w.waybill_num\r\n                                 where  t.id = ?";
                this.Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Save(Window win)
        {
            if (this.Data == null)
            {
                return;
            }
            try
            {
                // Only these three fields are sent; status, description and the audit columns in
                // Data are left out. A missing key throws, and the catch below shows the message.
                object intercept = new
                {
                    id = this.Data["ID"],
                    waybillNum = this.Data["WAYBILL_NUM"],
                    reason = this.Data["REASON"]
                };
                string json = JsonConvert.SerializeObject(intercept);
                Result<int?> result = DataRequest.Post<int?>("/orderIntercept/update", json, 300000, true);
                if (result.Status == "success")
                {
                    // Setting DialogResult on a modal window closes it and returns true from the
                    // caller's ShowDialog. On failure the window stays open for another attempt.
                    win.DialogResult = true;
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + "," + result.Message);
                }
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
