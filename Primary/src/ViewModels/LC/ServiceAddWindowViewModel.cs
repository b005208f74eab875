/*
 * Holds the bound fields of a dialog that adds or edits one service-provider payment transaction.
 * Operate must run before Save, because the query text is built from the properties at the moment
 * it is called. In Update mode, Operate reads one T_SERVICE_PROVIDER_TRANSACTION row on a
 * BackgroundWorker and copies it into the bound properties when the worker completes. Save turns
 * those properties into JSON. Add requires provider, amount and transfer date and posts to
 * /serviceProvider/transaction. Update posts the loaded Id with memo, reference and system account
 * to /serviceProvider/transactionUpdate, so it depends on Operate having filled DataList and Id
 * first. LostFocus recomputes AfterAmount from BeforeAmount and TatalAmount.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.LC
{
    /// <summary>
    /// Dialog for adding or editing a payment transaction for a service provider. Type must be
    /// "Add" or "Update"; any other value makes Operate and Save do nothing.
    /// </summary>
    class ServiceAddWindowViewModel : NotificationObject
    {
        private string _type;
        private bool _isEnabled1;
        private bool _isEnabled2;
        private DataTable _dataList;
        private Visibility _editVisible;
        /// <summary>
        /// Starts at 0 rather than null, so the Add check on amount.HasValue passes even if the
        /// user never edits the amount; it fails only if the bound value is cleared to null.
        /// </summary>
        private double? _tatalAmount = 0;
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        private bool _isLoading = false;
        private DataRowView _row;
        private int _serviceProviderTransactionId;
        private Visibility _menuVisible;
        private int? _id;
        private int? _amount;
        private int? _serviceProviderId;
        private int? _payMethod = 2;//默认转账
        private DateTime? _paymentDate;
        private string _aymentAccountName;
        private string _otherAccounts;
        /// <summary>
        /// By default the payer is the current account, and PayMethod starts at 2.
        /// </summary>
        private string _Payer = Environmental.Account;
        private string _ReferenceNo;
        private string _memo;
        private int? _paymentId;
        /// <summary>
        /// Both balances start at 0, so the first LostFocus gives 0 + TatalAmount, for example 0 +
        /// 250 = 250, instead of null.
        /// </summary>
        private double? _afterAmount = 0;
        private double? _beforeAmount = 0;


        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        public DelegateCommand OperateCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand LostFocusCommand { get; set; }

        public DelegateCommand<Window> SaveCommand { get; set; }
        public DelegateCommand<Window> CloseCommand { get; set; }
        public DelegateCommand SelectionChangedCommand { get; set; }
        public bool IsEnabled1
        {
            get { return _isEnabled1; }
            set
            {
                _isEnabled1 = value;
                RaisePropertyChanged("IsEnabled1");
            }
        }
        public bool IsEnabled2
        {
            get { return _isEnabled2; }
            set
            {
                _isEnabled2 = value;
                RaisePropertyChanged("IsEnabled2");
            }
        }
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }
        public Visibility EditVisible
        {
            get { return _editVisible; }
            set
            {
                _editVisible = value;
                RaisePropertyChanged("EditVisible");
            }
        }
        /// <summary>
        /// The amount shown and sent by Add. For Update it is filled from the AMOUNT column, but
        /// the Update payload does not include it.
        /// </summary>
        public double? TatalAmount
        {
            get { return _tatalAmount; }
            set
            {
                _tatalAmount = value;
                RaisePropertyChanged("TatalAmount");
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
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        //流水Id
        public int ServiceProviderTransactionId
        {
            get { return _serviceProviderTransactionId; }
            set
            {
                _serviceProviderTransactionId = value;
                RaisePropertyChanged("ServiceProviderTransactionId");
            }
        }
        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set
            {
                _menuVisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }

    
        /// <summary>
        /// Stays null in Add mode. In Update mode it is copied from the loaded row's ID and becomes
        /// the id that the update request targets.
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        public int? Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                RaisePropertyChanged("Amount");
            }
        }
        /// <summary>
        /// Used twice: formatted into the Update query and sent as serviceProviderId by Add, which
        /// rejects a null value.
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }
        public int? PayMethod
        {
            get { return _payMethod; }
            set
            {
                _payMethod = value;
                RaisePropertyChanged("PayMethod");
            }
        }
        /// <summary>
        /// Required by Add and sent as transferDate. Json.NET writes a null value as null, but the
        /// Add check stops that case before serialization.
        /// </summary>
        public DateTime? PaymentDate
        {
            get { return _paymentDate; }
            set
            {
                _paymentDate = value;
                RaisePropertyChanged("PaymentDate");
            }
        }
        /// <summary>
        /// Maps to the system_account column when loading and to systemAccount in both save
        /// payloads.
        /// </summary>
        public string PaymentAccountName
        {
            get { return _aymentAccountName; }
            set
            {
                _aymentAccountName = value;
                RaisePropertyChanged("PaymentAccountName");
            }
        }
        /// <summary>
        /// Sent only by Add as otherAccount. Operate does not copy OTHER_ACCOUNT back, so in Update
        /// mode it keeps whatever value it already had.
        /// </summary>
        public string OtherAccounts
        {
            get { return _otherAccounts; }
            set
            {
                _otherAccounts = value;
                RaisePropertyChanged("OtherAccounts");
            }
        }
        /// <summary>
        /// Replaced by the row's CREATE_USER when an Update record loads. Neither save payload
        /// includes it.
        /// </summary>
        public string Payer
        {
            get { return _Payer; }
            set
            {
                _Payer = value;
                RaisePropertyChanged("Payer");
            }
        }
        public string ReferenceNo
        {
            get { return _ReferenceNo; }
            set
            {
                _ReferenceNo = value;
                RaisePropertyChanged("ReferenceNo");
            }
        }
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }
      
        /// <summary>
        /// Written only by LostFocus and never sent by Save.
        /// </summary>
        public double? AfterAmount
        {
            get { return _afterAmount; }
            set
            {
                _afterAmount = value;
                RaisePropertyChanged("AfterAmount");
            }
        }  
        public double? BeforeAmount
        {
            get { return _beforeAmount; }
            set
            {
                _beforeAmount = value;
                RaisePropertyChanged("BeforeAmount");
            }
        }
        public int? PamentId
        {
            get { return _paymentId; }
            set
            {
                _paymentId = value;
                RaisePropertyChanged("PamentId");
            }
        }
        /// <summary>
        /// Only Operate, Save, Close and LostFocus are bound to handlers here. Operate is public,
        /// so the owner of the dialog can also call it directly after setting Type and the IDs.
        /// </summary>
        public ServiceAddWindowViewModel()
        {
            OperateCommand = new DelegateCommand(Operate);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            LostFocusCommand = new DelegateCommand(LostFocus);
        }
        /// <summary>
        /// 页面打开操作
        /// </summary>
        public void Operate()
        {
            // In Add mode there is nothing to load, so the fields keep their initial values:
            // amount 0, PayMethod 2 and Payer as the current account.
            if (this.Type == "Add")
            {
              
            }
            else if (this.Type == "Update")
            {
                // Both IDs are formatted straight into the SQL. If ServiceProviderId is null, the
                // text becomes "service_provider_id=", which is not a valid query.
                string sql = string.Format(" " +
                               "SELECT t.id,t.amount," +
                                   "t.create_user," +
                                   "to_char(t.create_date,'yyyy-mm-dd hh24:mi:ss')create_date," +
                                   "t.memo," +
                                   "t.reference_no," +
                                   "t.system_account," +
                                   "t.other_account, " +
                            "to_char(t.transfer_date,'yyyy-mm-dd')transfer_date" +
                              " FROM T_SERVICE_PROVIDER_TRANSACTION t where t.service_provider_id={0} and id={1}  " +
                             "", ServiceProviderId, ServiceProviderTransactionId);
                if (!String.IsNullOrEmpty(sql))
                {
                    // The query runs off the UI thread. In WPF, RunWorkerCompleted is raised back
                    // on the dispatcher thread that called RunWorkerAsync, so the property
                    // assignments there update bindings on the UI thread.
                    var bwk = new BackgroundWorker();
                    bwk.DoWork += (sender, e) =>
                    {

                        try
                        {
                            // IsLoading is set from the worker thread, and the change notification
                            // is raised there.
                            IsLoading = true;
                            DataTable dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, strict: true);
                            e.Result = dataTable;

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                    };
                    bwk.RunWorkerCompleted += (sender, e) =>
                    {
                        // If DoWork threw an exception, the error is shown and e.Result stays
                        // null. DataList then becomes null, and Save for Update returns without
                        // doing anything.
                        DataList = (DataTable)e.Result;
                        // This is the only place IsLoading is cleared after a failed or empty
                        // query, because the catch in DoWork does not reset it.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            IsLoading = false;
                            return;
                        }
                        // Only the first row is read, because the query filters on a single id.
                        // DataTable column lookup by name is case-insensitive, so the upper-case
                        // keys match the lower-case aliases in the SELECT.
                        Id = Converter.Convert<int?>(DataList.Rows[0]["ID"].ToString());
                        TatalAmount = Converter.Convert<double?>(DataList.Rows[0]["AMOUNT"].ToString());
                        // PaymentDate is filled from transfer_date, not create_date.
                        PaymentDate = Converter.Convert<DateTime?>(DataList.Rows[0]["TRANSFER_DATE"].ToString());
                        PaymentAccountName = Converter.Convert<string>(DataList.Rows[0]["SYSTEM_ACCOUNT"].ToString());
                        ReferenceNo = Converter.Convert<string>(DataList.Rows[0]["REFERENCE_NO"].ToString());
                        Payer = Converter.Convert<string>(DataList.Rows[0]["CREATE_USER"]);
                        Memo = Converter.Convert<string>(DataList.Rows[0]["MEMO"]);
                        IsLoading = false;

                    };
                    // RunWorkerAsync returns at once, so Operate finishes before the fields are
                    // filled. A Save for Update issued before completion still finds DataList null
                    // and returns.
                    bwk.RunWorkerAsync();
                }
            }
        }
        //试算模块的---之前余额
        private void LostFocus()
        {
            try
            {
                // Nullable addition gives null if either balance or amount is null, for example
                // 100 + null = null. It does not throw.
                AfterAmount = this.BeforeAmount + TatalAmount;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        private void Close(Window win)
        {
            // Closes without setting DialogResult, so a ShowDialog caller receives false.
            win.Close();
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        private void Save(Window win)
        {
            // Add and Update are separate ifs, but Type can equal only one value, so at most one
            // branch runs.
            if (Type == "Add")
            {
                // Json.NET uses the anonymous property names as keys, giving for example
                // {"serviceProviderId":5,"amount":0.0,"memo":null,...}; unset text fields are
                // written as null.
                var data = new
                {
                    serviceProviderId = ServiceProviderId,
                    amount = TatalAmount,
                    memo = Memo,
                    referenceNo = ReferenceNo,
                    systemAccount = PaymentAccountName,
                    otherAccount = OtherAccounts,
                    transferDate = PaymentDate
                };
                // The serviceProviderId check appears twice. Memo, reference and account text are
                // optional.
                if (!data.serviceProviderId.HasValue || !data.amount.HasValue || !data.serviceProviderId.HasValue || !data.transferDate.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.PleasePerfectInfo"));
                    return;
                }
                string json = JsonConvert.SerializeObject(data);
                // Only Status is checked; the int? value returned inside the result is not used.
                Result<int?> result = DataRequest.Post<int?>("/serviceProvider/transaction", json, alert: true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    // Setting DialogResult on a window shown with ShowDialog closes it and makes
                    // ShowDialog return true.
                    win.DialogResult = true;

                }
                else
                {
                    // On failure the window stays open with its values, so the user can correct
                    // them and save again.
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + result.Message);
                }
             
            }
            //修改操作的保存
            if (Type == "Update")
            {
                // Update needs the loaded transaction record for its Id. Only memo, reference and
                // system account are sent, so the amount and the dates cannot be changed here.
                if (DataList == null)
                {
                    return;
                }
                // Unlike the Add branch, serialization and the post are wrapped here, so an
                // exception is shown as an update failure instead of propagating.
                try
                {
                    var data = new
                    {
                        id = this.Id,
                        memo = Memo,
                        referenceNo = ReferenceNo,
                        systemAccount = PaymentAccountName

                    };
                    string json = JsonConvert.SerializeObject(data);
                    Result<int?> result = DataRequest.Post<int?>("/serviceProvider/transactionUpdate", json, alert: true);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + result.Message);


                }
                catch (Exception ex)
                {
                    // The window stays open after an exception, as it does after a non-success
                    // status.
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + ex.Message);



                }
            }
        }

    }
}
