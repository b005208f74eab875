/*
 * Records how an order-intercept request was handled. Query loads the record by Id, with its
 * waybill's client and express model, into Data, and Save posts the ID, STATUS and DESCRIPTION
 * entries of Data to the update endpoint. Id must be set before QueryCommand runs, and Save relies
 * on Data already being loaded. A successful save shows a toast and sets DialogResult, which
 * closes a dialog opened with ShowDialog.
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
    public class OrderCancelManageFeedBackViewModel : NotificationObject
    {
        /// <summary>
        /// The loaded record, keyed by upper-case column name; its STATUS and DESCRIPTION entries
        /// are the values Save sends.
        /// </summary>
        private Dictionary<string, object> _data;
        public string _clientName;
        public int? _clientId;
        private int? _id;
        private int? _state;
        private string _instructions;

        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }

        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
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

        public int? State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        public string Instructions
        {
            get { return _instructions; }
            set
            {
                _instructions = value;
                RaisePropertyChanged("Instructions");
            }
        }

        public OrderCancelManageFeedBackViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        private void Query()
        {
            try
            {
                // Uses the same joined read as the edit view; the left join leaves CLIENT_ID and
                // EXPRESS_MODEL_CODE null when the waybill has no number row.
                string sql = "\r\n                                SELECT t.id,\r\n       t.source,\r\n       t.reason,\r\n       t.description,\r\n       t.create_user,\r\n       t.create_date,\r\n       t.modify_user,\r\n       t.modify_date,\r\n       t.status,\r\n       t.waybill_num,\r\n       w.client_id,\r\n       w.express_model_code\r\n  FROM T_ORDER_INTERCEPT t\r\n  LEFT JOIN t_waybill_number w\r\n    ON t.waybill_num = w.waybill_num\r\n where  t.id = ?";
                this.Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Save(Window win)
        {
            try
            {
                // Reads straight from Data. If Query has not filled it, the indexer access throws
                // and the catch shows the exception message instead of saving.
                var feedback = new
                {
                    id = this.Data["ID"],
                    status = this.Data["STATUS"],
                    description = this.Data["DESCRIPTION"]
                };
                // A null STATUS stops the save with a required-field message and nothing is
                // posted. Any other value is sent, and so is a null or empty description.
                if (feedback.status == null)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Reason") + Language.Get("Lang.IsRequired"));
                    return;
                }
                string json = JsonConvert.SerializeObject(feedback);
                Result<int?> result = DataRequest.Post<int?>("/orderIntercept/update", json, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // On failure DialogResult stays unset, so the window remains open.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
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
