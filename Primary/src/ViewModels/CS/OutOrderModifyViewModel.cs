/*
 * Backs an edit dialog that sets one outbound-order status and memo on every row of DataSouse.
 * Save posts one JSON request per row to the updateStatus endpoint, keyed by that row's
 * TRACKING_NUMBER. It closes the dialog with a true result only when every request succeeded;
 * otherwise the dialog stays open and shows the gathered messages. The caller must fill DataSouse,
 * OutOrderStatus and Memo before Save runs. Both commands take the hosting Window as their
 * parameter, and the other bindable properties are not read by either method.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.CS
{
    public class OutOrderModifyViewModel : NotificationObject
    {

        #region 属性

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }


        public string _outOrderStatus;
        public string OutOrderStatus
        {
            get { return _outOrderStatus; }
            set
            {
                _outOrderStatus = value;
                this.RaisePropertyChanged("OutOrderStatus");
            }
        }

        public string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }

        public string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                this.RaisePropertyChanged("Title");
            }
        }

        public bool _newIsReadOnly;
        public bool NewIsReadOnly
        {
            get { return _newIsReadOnly; }
            set
            {
                _newIsReadOnly = value;
                this.RaisePropertyChanged("NewIsReadOnly");
            }
        }

        public string _newCustomerService;
        public string NewCustomerService
        {
            get { return _newCustomerService; }
            set
            {
                _newCustomerService = value;
                this.RaisePropertyChanged("NewCustomerService");
            }
        }

        public int? _workOrderID;
        public int? WorkOrderID
        {
            get { return _workOrderID; }
            set
            {
                _workOrderID = value;
                this.RaisePropertyChanged("WorkOrderID");
            }
        }

        public int _clientId;
        public int ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        public DataTable _dataSouse;
        public DataTable DataSouse
        {
            get { return _dataSouse; }
            set
            {
                _dataSouse = value;
                this.RaisePropertyChanged("DataSouse");
            }
        }


        private List<User> _userData;
        public List<User> UserData
        {
            get { return _userData; }
            set
            {
                _userData = value;
                this.RaisePropertyChanged("UserData");
            }
        }


        #endregion


        #region 命令

        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        #endregion

        #region 构造函数
        public OutOrderModifyViewModel()
        {
            CancelCommand = new DelegateCommand<Window>(Cancel);
            SaveCommand = new DelegateCommand<Window>(Save);
        }
        #endregion



        #region 方法
        public void Save(Window win)
        {
            try
            {
                string hint_ = null;
                // DataSouse must be set: a null table throws here and the outer catch shows the
                // message. An empty table sends nothing and leaves hint_ null, so Save reports
                // success and closes the dialog.
                foreach (System.Data.DataRow data in DataSouse.Rows)
                {
                    // Every row receives the same status and memo and only the tracking number
                    // changes, so three rows send three requests.
                    string data_ = JsonConvert.SerializeObject(new { trackingNumber = data["TRACKING_NUMBER"], outOrderStatus = OutOrderStatus, memo = Memo });
                    var result = DataRequest.Post<int?>("/out_order/updateStatus", data_);
                    // A non-success status keeps the loop going, and the messages are joined
                    // without any separator. An exception from Post instead ends the loop, and
                    // rows already sent stay updated.
                    if (result.Status != "success")
                        hint_ += result.Message;
                }
                // On any failure the dialog stays open and the collected text in hint_ is shown.
                if (hint_ == null)
                {
                    Primary.Utils.Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // For a window opened with ShowDialog, setting DialogResult closes it and
                    // hands true back to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(hint_);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes the dialog. Any exception raised while closing or setting DialogResult is
        /// swallowed, so Cancel never reports an error.
        /// </summary>
        public void Cancel(Window win)
        {
            try
            {
                win.Close();
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
            }
        }



        #endregion
    }
}
