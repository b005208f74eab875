/*
 * Backs the dialog that records a money transfer for a service provider, in a mode chosen by the
 * string Type: "Add" creates a transaction and "Update" edits an existing one. For Update, the
 * caller sets ServiceProviderId and ServiceProviderTransactionId and runs Operate. Operate loads
 * that row on a BackgroundWorker and copies its columns into the bound properties. Save then posts
 * only the editable text fields together with the loaded Id. For Add, Save builds the full record
 * from the bound properties, checks the required ones and posts it. LostFocus keeps AfterAmount
 * equal to BeforeAmount plus TatalAmount.
 */
using Core.Proxy;
using LineSetting.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows;

namespace LineSetting.ViewModels
{
    class ServiceAddWindowViewModel : NotificationObject
    {
        public ServiceAddWindowViewModel()
        {
            OperateCommand = new DelegateCommand(Operate);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            LostFocusCommand = new DelegateCommand(LostFocus);
        }
        /// <summary>
        /// Compared by exact, case-sensitive text, so any value other than "Add" or "Update" makes
        /// both Operate and Save do nothing.
        /// </summary>
        private string _type;

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                this.RaisePropertyChanged("Type");
            }
        }
        private bool _isEnabled1;
        public bool IsEnabled1
        {
            get
            {
                return _isEnabled1;
            }
            set
            {
                _isEnabled1 = value;
                this.RaisePropertyChanged("IsEnabled1");
            }
        }
        private bool _isEnabled2;

        public bool IsEnabled2
        {
            get
            {
                return _isEnabled2;
            }
            set
            {
                _isEnabled2 = value;
                this.RaisePropertyChanged("IsEnabled2");
            }
        }
        /// <summary>
        /// Holds the result of the last Update load. Save in Update mode treats a null DataList as
        /// nothing loaded and returns without posting.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }
        private Visibility _editVisible;

        public Visibility EditVisible
        {
            get
            {
                return _editVisible;
            }
            set
            {
                _editVisible = value;
                this.RaisePropertyChanged("EditVisible");
            }
        }
        /// <summary>
        /// 总金额
        /// </summary>
        private double? _tatalAmount = 0;
        /// <summary>
        /// 总金额
        /// </summary>
        public double? TatalAmount
        {
            get
            {
                return _tatalAmount;
            }
            // Starts at 0 rather than null, so Save's Add check on amount fails only if something
            // sets it to null.
            set
            {
                _tatalAmount = value;
                this.RaisePropertyChanged("TatalAmount");
            }
        }
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        private DataRowView _row;
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        /// <summary>
        /// Raised on the worker thread when a load starts and cleared in the completion handler, on
        /// both the empty-result path and the success path.
        /// </summary>
        private bool _isLoading = false;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// Not nullable, so it is 0 until set, and Operate then queries with "id=0".
        /// </summary>
        private int _serviceProviderTransactionId;
        //Update传过来的转账记录ID
        public int ServiceProviderTransactionId
        {
            get { return _serviceProviderTransactionId; }
            set { _serviceProviderTransactionId = value; this.RaisePropertyChanged("ServiceProviderTransactionId"); }
        }
        private Visibility _menuVisible;

        public Visibility MenuVisible
        {
            get
            {
                return _menuVisible;
            }
            set
            {
                _menuVisible = value;
                this.RaisePropertyChanged("MenuVisible");
            }
        }
        /// <summary>
        /// 转账id
        /// </summary>
        private int? _id;
        /// <summary>
        /// Filled only from the loaded row's ID in Operate, and sent as "id" in the Update payload.
        /// </summary>
        public int? Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }
        private int? _amount;
        /// <summary>
        /// 金额
        /// </summary>
        public int? Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                _amount = value;
                this.RaisePropertyChanged("Amount");
            }
        }
        /// <summary>
        /// 服务商ID
        /// </summary>
        private int? _serviceProviderId;
        public int? ServiceProviderId
        {
            get
            {
                return _serviceProviderId;
            }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }
        /// <summary>
        /// 转账方式
        /// </summary>
        private int? _payMethod = 2;
        public int? PayMethod
        {
            get
            {
                return _payMethod;
            }
            set
            {
                _payMethod = value;
                this.RaisePropertyChanged("PayMethod");
            }
        }
        /// <summary>
        /// 转账时间
        /// </summary>
        private DateTime? _paymentDate;
        public DateTime? PaymentDate
        {
            get
            {
                return _paymentDate;
            }
            set
            {
                _paymentDate = value;
                this.RaisePropertyChanged("PaymentDate");
            }
        }
        /// <summary>
        /// 系统账户
        /// </summary>
        private string _aymentAccountName;
        public string PaymentAccountName
        {
            get
            {
                return _aymentAccountName;
            }
            set
            {
                _aymentAccountName = value;
                this.RaisePropertyChanged("PaymentAccountName");
            }
        }
        /// <summary>
        /// 转账账号
        /// </summary>
        private string _otherAccounts;

        public string OtherAccounts
        {
            get
            {
                return _otherAccounts;
            }
            set
            {
                _otherAccounts = value;
                this.RaisePropertyChanged("OtherAccounts");
            }
        }
        /// <summary>
        /// 记账人
        /// </summary>
        private string _Payer = Environmental.Account;

        /// <summary>
        /// Defaults to Environmental.Account and is replaced by CREATE_USER when an Update load
        /// completes; neither save payload sends it.
        /// </summary>
        public string Payer
        {
            get { return _Payer; }
            set { _Payer = value; this.RaisePropertyChanged("Payer"); }
        }
        /// <summary>
        /// 参考
        /// </summary>
        private string _ReferenceNo;

        public string ReferenceNo
        {
            get
            {
                return _ReferenceNo;
            }
            set
            {
                _ReferenceNo = value;
                this.RaisePropertyChanged("ReferenceNo");
            }
        }

        private string _memo;
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }
        /// <summary>
        /// 转账id
        /// </summary>
        private int? _paymentId;

        public int? PamentId
        {
            get { return _paymentId; }
            set { _paymentId = value; this.RaisePropertyChanged("PamentId"); }
        }
       
        /// <summary>
        /// 转账后余额
        /// </summary>
        private double? _afterAmount = 0;
        public double? AfterAmount
        {
            get { return _afterAmount; }
            set { _afterAmount = value; this.RaisePropertyChanged("AfterAmount"); }
        }
        /// <summary>
        /// 转账前余额
        /// </summary>
        private double? _beforeAmount = 0;
        public double? BeforeAmount
        {
            get { return _beforeAmount; }
            set { _beforeAmount = value; this.RaisePropertyChanged("BeforeAmount"); }
        }
        public DelegateCommand OperateCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand LostFocusCommand { get; set; }
        public DelegateCommand<Window> SaveCommand { get; set; }
        public DelegateCommand<Window> CloseCommand { get; set; }
        public DelegateCommand SelectionChangedCommand { get; set; }
        public void Operate()
        {
            if (Type == "Add")
            {

            }
            else if (Type == "Update")
            {
                // Dates are turned into text with to_char: 'yyyy-mm-dd hh24:mi:ss' for create_date
                // and 'yyyy-mm-dd' for transfer_date. The converters below therefore parse
                // strings. Both ids are formatted into the text, and a null ServiceProviderId is
                // written as an empty string.
                string sql = string.Format(@" 
                               SELECT t.id,t.amount,
                                   t.create_user,
                                   to_char(t.create_date,'yyyy-mm-dd hh24:mi:ss')create_date,
                                   t.memo,
                                   t.reference_no,
                                   t.system_account,
                                   t.other_account, 
                            to_char(t.transfer_date,'yyyy-mm-dd')transfer_date
                              FROM T_SERVICE_PROVIDER_TRANSACTION t where t.service_provider_id={0} and id={1}  
                             ", this.ServiceProviderId, this.ServiceProviderTransactionId);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs off the UI thread. When the worker is started from the UI
                    // thread, RunWorkerCompleted runs back on it, so the property assignments
                    // there happen on the UI thread.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            var data = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            // On failure e.Result is never set, so the completion handler sees
                            // null, clears IsLoading and leaves every property unchanged.
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataList = e.Result as DataTable;
                        // Only the first row is read. A missing or empty result keeps every
                        // field's earlier value.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            IsLoading = false;
                            return;
                        }
                        // AMOUNT goes into TatalAmount, not Amount, and ID into Id, which the
                        // Update save sends later.
                        Id =Converter.Convert<int?>(DataList.Rows[0]["ID"].ToString());
                        this.TatalAmount = Converter.Convert<double?>(DataList.Rows[0]["AMOUNT"].ToString());
                        // Fills PaymentDate from TRANSFER_DATE rather than CREATE_DATE, although
                        // the query selects both.
                        this.PaymentDate = Converter.Convert<DateTime?>(DataList.Rows[0]["TRANSFER_DATE"].ToString());
                        this.PaymentAccountName = Converter.Convert<string>(DataList.Rows[0]["SYSTEM_ACCOUNT"].ToString());
                        this.ReferenceNo = Converter.Convert<string>(DataList.Rows[0]["REFERENCE_NO"].ToString());
                        this.Payer = Converter.Convert<string>(DataList.Rows[0]["CREATE_USER"]);
                        this.Memo = Converter.Convert<string>(DataList.Rows[0]["MEMO"]);
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
        }
        private void LostFocus()
        {
            try
            {
                // Nullable doubles add to null when either side is null, without throwing: 100 +
                // 25.5 gives 125.5, while 100 + null gives null.
                AfterAmount = this.BeforeAmount + this.TatalAmount;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="win"></param>
        private void Close(Window win)
        {
            // Unlike the other commands, this one needs a non-null win. Closing without setting
            // DialogResult makes ShowDialog return false to the caller.
            win.Close();
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        private void Save(Window win)
        {

            if (Type == "Add")
            {
                // The anonymous type's member names become the JSON property names: provider 5
                // with amount 100 serializes as "serviceProviderId":5 and "amount":100.0. Members
                // that are unset are written as null.
                var serviceProvider = new
                {
                    serviceProviderId=this.ServiceProviderId,
                    amount=this.TatalAmount,
                    memo=this.Memo,
                    referenceNo=this.ReferenceNo,
                    systemAccount=this.PaymentAccountName,
                    otherAccount=this.OtherAccounts,
                    transferDate=this.PaymentDate

                };
                // Provider, amount and transfer date are required. Memo, reference number and both
                // account fields may be null.
                if ( serviceProvider.serviceProviderId==null|| serviceProvider.amount==null|| serviceProvider.serviceProviderId==null|| serviceProvider.transferDate==null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleasePerfectInfo"));
                    return;
                }
                var parmas = Newtonsoft.Json.JsonConvert.SerializeObject(serviceProvider);
                // Success means Status equals "success" exactly. Any other status shows the
                // failure text with Message and leaves the dialog open for another try.
                var result = DataRequest.Post<int?>("/serviceProvider/transaction", parmas, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    // Setting DialogResult closes a dialog opened with ShowDialog and returns true
                    // to its caller.
                    win.DialogResult = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + result.Message);
                }


            }
            if (Type == "Update")
            {
                // A null DataList means Operate never finished a load, so there is no Id to send
                // and the save is skipped without a message.
                if (DataList == null)
                {
                    return;
                }
                try
                {
                    // Only id, memo, referenceNo and systemAccount are sent, so edits to amount,
                    // transfer date or the other account do not reach the server.
                    var serviceProvider = new
                    {
                        id=this.Id,
                        memo = this.Memo,
                        referenceNo=this.ReferenceNo,
                        systemAccount=this.PaymentAccountName
                    };
                    var parmas = Newtonsoft.Json.JsonConvert.SerializeObject(serviceProvider);
                    var result = DataRequest.Post<int?>("/serviceProvider/transactionUpdate", parmas, 300000, true);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + result.Message);
                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
