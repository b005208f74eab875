/*
 * Backs a dialog for adding or editing a service provider payment made up of bill line items. The
 * view drives it through Operate. "Init" loads the header from PaymentRow when editing or sets
 * defaults when adding. "Chose" appends bills picked in BillSelectWindow, "Calculate" sums line
 * payment amounts into TatalAmount, and "Delete" drops checked lines. SelectChargeback fills the
 * selected line's payment amount and refund references from ServiceProviderChooseWindow. Save
 * checks the header, turns every line into an item, and posts to the add endpoint when PaymentRow
 * is null or to the update endpoint otherwise.
 */
using System.Data;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models;
using Primary.Utils;
using Primary.Views.FM;
using Primary.Views.WIN;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace Primary.ViewModels.FM 
{
    class ServiceProviderBillAddPaymentWindowViewModel : NotificationObject
    {
        /// <summary>
        /// Header total that Save sends as amount. Only Calculate and Init change it, so editing
        /// lines alone does not update it.
        /// </summary>
        private double? _tatalAmount = 0;
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        private bool _isLoading = false;
        /// <summary>
        /// Visibility of the payment account field, kept in step with PayMethod by that property's
        /// setter.
        /// </summary>
        private Visibility _visib = Visibility.Collapsed;
        /// <summary>
        /// Starts at 2, but Init replaces it: null for a new payment, or the stored method when
        /// editing.
        /// </summary>
        private int? _payMethod = 2;
        public DelegateCommand<string> OperateCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand<Window> SaveCommand { get; set; }
        public DelegateCommand<Window> CloseCommand { get; set; }
        public DelegateCommand SelectChargebackCommand { get; set; }

        private Visibility _editVisible;

        /// <summary>
        /// Line items shown in the grid. The constructor gives it the columns that Chose,
        /// SelectChargeback and Save use; Query replaces the whole table when editing.
        /// </summary>
        private DataTable _dataTable;


        /// <summary>
        /// Grid line currently selected; SelectChargeback writes into it.
        /// </summary>
        private DataRowView _row;

        private Visibility _menuVisible;

        private int? _id;
        private int? _serviceProviderId;
        private DateTime? _paymentDate;
        private string _aymentAccountName;
        private string _Payer;
        private string _PaymentNumber;
        private string _memo;
        /// <summary>
        /// Payment being edited, or null when adding. Whether it is set decides Init's defaults and
        /// whether Save adds or updates.
        /// </summary>
        private DataRowView _paymentRow;

        public Visibility EditVisible
        {
            get { return _editVisible; }
            set
            {
                _editVisible = value;
                this.RaisePropertyChanged("EditVisible");
            }
        }

        public DataTable DataTable
        {
            get
            {
              
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        public  double? TatalAmount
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
                this.RaisePropertyChanged("Row");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set
            {
                _menuVisible = value;
                this.RaisePropertyChanged("MenuVisible");
            }
        }

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }

        public Visibility Visib
        {
            get { return _visib; }
            set
            {
                _visib = value;
                this.RaisePropertyChanged("Visib");
            }
        }

        public int? PayMethod
        {
            get { return _payMethod; }
            set
            {
                _payMethod = value;
                // Method 8 shows the payment account field, and Save requires an account name only
                // for that method.
                if (_payMethod == 8)
                {
                    Visib = Visibility.Visible;
                }
                else
                {
                    Visib = Visibility.Collapsed;
                }
                RaisePropertyChanged("PayMethod");
            }
        }

        public DateTime? PaymentDate
        {
            get { return _paymentDate; }
            set
            {
                _paymentDate = value;
                this.RaisePropertyChanged("PaymentDate");
            }
        }
        public string PaymentAccountName
        {
            get { return _aymentAccountName; }
            set
            {
                _aymentAccountName = value;
                this.RaisePropertyChanged("PaymentAccountName");
            }
        }
        public string Payer
        {
            get { return _Payer; }
            set
            {
                _Payer = value;
                this.RaisePropertyChanged("Payer");
            }
        }
        public string PaymentNumber
        {
            get { return _PaymentNumber; }
            set
            {
                _PaymentNumber = value;
                this.RaisePropertyChanged("PaymentNumber");
            }
        }
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }
        public DataRowView PaymentRow
        {
            get { return _paymentRow; }
            set
            {
                _paymentRow = value;
                this.RaisePropertyChanged("PaymentRow");
            }
        }
        private int? _paymentId;
        /// <summary>
        /// Id of the payment being edited. Init sets it before calling Query, which filters lines
        /// by it.
        /// </summary>
        public int? PamentId
        {
            get { return _paymentId; }
            set { 
                _paymentId = value;
                RaisePropertyChanged("PamentId");
            }
        }
        public ServiceProviderBillAddPaymentWindowViewModel()
        {
            // Starts with an empty table in the line-item schema, so a new payment can take bills
            // from Chose before anything is loaded.
            DataTable = new DataTable();
            DataTable.Columns.Add("ID",typeof(int));
            DataTable.Columns.Add("BILL_NUM",typeof(string));
            DataTable.Columns.Add("AMOUNT",typeof(decimal));
            DataTable.Columns.Add("TOPAY",typeof(decimal));
            DataTable.Columns.Add("PAYMENT_AMOUNT",typeof(decimal));
            DataTable.Columns.Add("REFOUND_BATCH_NUM", typeof(string));
            DataTable.Columns.Add("REFOUND_ID", typeof(string));
            DataTable.Columns.Add("MEMO",typeof(string));
            // Adds the selection column from DataColumnUtils; Delete looks up a column named
            // IsSelected.
            DataTable.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);
            QueryCommand = new DelegateCommand(Query);           
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            OperateCommand = new DelegateCommand<string>(Operate);
            SelectChargebackCommand = new DelegateCommand(SelectChargeback);
        }
        /// <summary>
        /// Replaces DataTable with the stored lines of payment PamentId, so PamentId must be set
        /// first. Each line's comma-separated refund_id is split into one row per id with
        /// regexp_substr under CONNECT BY. Those rows are joined to t_service_provider_refund for
        /// batch numbers, then regrouped with wm_concat, so each line gets its refund ids and batch
        /// numbers as comma lists. The prior dbms_random.value condition keeps Oracle from treating
        /// the per-row CONNECT BY as a cycle. Unquoted aliases come back upper-case, matching names
        /// such as REFOUND_ID, and topay is null for stored lines.
        /// </summary>
        private void Query()
        {
            DataTable = DataRequest.Query(string.Format(@"
                                                                select p.id,
                                                                       p.payment_id,
                                                                       p.bill_num,
                                                                       p.amount,
                                                                       null             topay,
                                                                       p.payment_amount,
                                                                       p.memo,
                                                                       s.batch_num      refound_batch_num,
                                                                       s.refund_id      refound_id
                                                                  from t_service_provider_pay_item p
                                                                  left join (select pt.id,
                                                                                    wmsys.wm_concat(pt.refund_id) refund_id,
                                                                                    wm_concat(r.batch_num) batch_num
                                                                               from (select pp.id,
                                                                                            regexp_substr(pp.refund_id, '[^,]+', 1, level) refund_id
                                                                                       from t_service_provider_pay_item pp
                                                                                     connect by level <= regexp_count(pp.refund_id, ',') + 1
                                                                                            and pp.id = prior pp.id
                                                                                            and prior dbms_random.value is not null) pt
                                                                               left join t_service_provider_refund r
                                                                                 on pt.refund_id = r.id
                                                                              group by pt.id) s
                                                                    on p.id = s.id
                                                                 where p.payment_id = {0}", PamentId), DataColumnUtils.IsSelectedDefaultFalse,true);
        }

        /// <summary>
        /// Needs a selected line; otherwise it does nothing. The chooser gets the current provider
        /// id. On OK, its refund money, batch number and refund id overwrite the line's
        /// PAYMENT_AMOUNT, REFOUND_BATCH_NUM and REFOUND_ID. TatalAmount is not recalculated here.
        /// </summary>
        private void SelectChargeback()
        {
            if (Row != null)
            {
                int? ServiceProviderId = this.ServiceProviderId;
                ServiceProviderChooseWindow win = new ServiceProviderChooseWindow();
                (win.DataContext as ServiceProviderChooseViewModel).ServiceProviderId = ServiceProviderId;
                if (win.ShowDialog() == true)
                {
                    Row["PAYMENT_AMOUNT"] = (win.DataContext as ServiceProviderChooseViewModel).RefoundMoney;
                    Row["REFOUND_BATCH_NUM"] = (win.DataContext as ServiceProviderChooseViewModel).RefoundBatchNumber;
                    Row["REFOUND_ID"] = (win.DataContext as ServiceProviderChooseViewModel).RefoundId;
                }
            }
        }

        /// <summary>
        /// Dispatches on the exact operation string sent by the view; any other string does
        /// nothing.
        /// </summary>
        private void Operate(string aOper)
        {
            if (aOper.Equals("Init"))
            {
           
                // Adding: clears the header, dates the payment now and defaults the payer to the
                // current account. A null PayMethod also collapses the account field.
                if (PaymentRow == null)
                {
                    TatalAmount = 0;
                    PayMethod = default(int?);
                    PaymentDate = DateTime.Now;
                    PaymentAccountName = "";
                    Payer = Environmental.Account;
                    PaymentNumber = "";
                    Memo = "";
                }
                else
                {
                    // Editing: PamentId is set first because the Query call at the end filters
                    // lines by it. PAYMENT_METHOD goes through the PayMethod setter, so method 8
                    // shows the account field.
                    PamentId = Converter.Convert<int?>(PaymentRow["ID"]);
                    ServiceProviderId = Converter.Convert<int?>(PaymentRow["SERVICE_PROVIDER_ID"]);
                    TatalAmount = Converter.Convert<double?>(PaymentRow["AMOUNT"]);
                    PayMethod = Converter.Convert<int?>(PaymentRow["PAYMENT_METHOD"]);
                    PaymentDate = Converter.Convert<DateTime?>(PaymentRow["PAYMENT_DATE"]);
                    PaymentAccountName = Converter.Convert<string>(PaymentRow["payment_account"]);
                    Payer = Converter.Convert<string>(PaymentRow["PAYMENT_USER"]);
                    PaymentNumber = Converter.Convert<string>(PaymentRow["PAYMENT_NUM"]);
                    Memo = Converter.Convert<string>(PaymentRow["MEMO"]);
                    Query();
                }
            }
            else if (aOper.Equals("Chose"))
            {
                // Bills are listed per provider, so a provider must be chosen first.
                if (ServiceProviderId == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Supply"));
                    return;
                }
                BillSelectWindow window = new BillSelectWindow();
                (window.DataContext as BillSelectWindowViewModel).ServiceProviderId = ServiceProviderId;
                if (window.ShowDialog() == true)
                {
                    List<DataRow> dr = (window.DataContext as BillSelectWindowViewModel).DataRows;
                    // Each chosen bill becomes a new line with its number, amount, amount still to
                    // pay and memo. ID, PAYMENT_AMOUNT and the refund columns stay empty until
                    // SelectChargeback or the grid fills them. A bill chosen twice becomes two
                    // lines.
                    foreach (DataRow row in dr)
                    {
                        DataRow newRow = DataTable.NewRow();
                        newRow["BILL_NUM"] = row["BILL_NUM"];
                        newRow["AMOUNT"] = row["AMOUNT"];
                        newRow["TOPAY"] = row["TOPAY"];
                        newRow["MEMO"] = row["MEMO"];
                        DataTable.Rows.Add(newRow);
                    }
                }
            }
            else if (aOper.Equals("Calculate"))
            {
                // Resets the total and re-sums PAYMENT_AMOUNT over every line; for example, lines
                // of 100.5 and 49.5 give 150. The sum uses double?, so once any line converts to
                // null the total stays null, and Save then asks for the money.
                TatalAmount = 0;
                foreach (DataRow row in DataTable.Rows)
                {
                    TatalAmount +=Converter.Convert<double?>(row["PAYMENT_AMOUNT"]); 
                }
            }
            else if (aOper.Equals("Delete"))
            {
                if (DataTable == null)
                {
                    return;
                }
                // Selected lines are collected first and removed afterwards, because removing rows
                // while enumerating DataTable.Rows throws.
                List<DataRow> drs = new List<DataRow>();

                foreach (DataRow row in DataTable.Rows)
                {
                    // A line counts as selected only when its IsSelected value prints as True. A
                    // DBNull prints as an empty string, so that line is kept.
                    if (row["IsSelected"].ToString().Equals("True"))
                    {
                        drs.Add(row);
                    }

                }
                foreach (DataRow dr in drs)
                {
                    DataTable.Rows.Remove(dr);
                }
            }
        }

        private void Save(Window win)
        {
            // A payment needs at least one line before anything is checked or sent.
            if (DataTable == null || DataTable.Rows.Count.Equals(0))
            {
                MessageBox.Show(Language.Get("Lang.PleasePerfectInfo"));
            }
            else
            {
                List<Object> items = new List<object>();
                // Every line becomes an item, and payId is the edited payment's id or null when
                // adding. Trailing commas are stripped from the refund id list, so 12,15, becomes
                // 12,15, and an empty cell becomes an empty string.
                foreach (var row in DataTable.Rows)
                {
                    items.Add(new
                    {
                        payId = PaymentRow == null ? null : PaymentRow["id"],
                        billNum = ((DataRow)row)["BILL_NUM"],
                        amount = ((DataRow)row)["AMOUNT"],
                        paymentAmount = ((DataRow)row)["PAYMENT_AMOUNT"],
                        memo = ((DataRow)row)["MEMO"],
                        refoundId = ((DataRow)row)["REFOUND_ID"].ToString().TrimEnd(',')
                    });
                }
                // New payment: the header and items go to the add endpoint, with the date
                // formatted as yyyy-MM-dd HH:mm:ss, or null when no date is set.
                if (PaymentRow == null)
                {
                    var payObj = new
                    {
                        serviceProviderId = this.ServiceProviderId,
                        paymentNum = this.PaymentNumber,
                        paymentDate = this.PaymentDate.HasValue ? this.PaymentDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null,
                        amount = this.TatalAmount,
                        memo = this.Memo,
                        paymentMethod = this.PayMethod,
                        paymentAccount = this.PaymentAccountName,
                        paymentUser = this.Payer,
                        items = items
                    };
                    // Checks run in a fixed order and only the first failure is reported:
                    // provider, amount, method, payer, then an account name when the method is 8.
                    // Any failure keeps the dialog open.
                    if (!payObj.serviceProviderId.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.ServiceProvider"));
                    }
                    else if (!payObj.amount.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.Money"));
                    }
                    else if (!payObj.paymentMethod.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.PayMethod"));
                    }
                    else if (string.IsNullOrEmpty(payObj.paymentUser))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.Payer"));
                    }
                    else if (payObj.paymentMethod.Equals(8) && string.IsNullOrEmpty(payObj.paymentAccount))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.PaymentAccountName"));
                    }
                    else
                    {
                        string json = JsonConvert.SerializeObject(payObj);
                        // Any status other than success shows the server's message and leaves the
                        // dialog open.
                        var result = DataRequest.Post<int?>("/serviceProviderBill/payment/add", json, 300000, true);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.AddSuccess"));
                            // Setting DialogResult to true closes the modal dialog and tells its
                            // opener the save succeeded.
                            win.DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + result.Message);
                        }
                    }
                }
                else
                {
                    // Existing payment: the same header and items plus payId from PaymentRow,
                    // checked the same way and posted to the update endpoint.
                    var payObj = new
                    {
                        payId = Converter.Convert<int?>(PaymentRow["ID"]),
                        serviceProviderId = this.ServiceProviderId,
                        paymentNum = this.PaymentNumber,
                        paymentDate = this.PaymentDate.HasValue ? this.PaymentDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null,
                        amount = this.TatalAmount,
                        memo = this.Memo,
                        paymentMethod = this.PayMethod,
                        paymentAccount = this.PaymentAccountName,
                        paymentUser = this.Payer,
                        items = items
                    };
                    if (!payObj.serviceProviderId.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.ServiceProvider"));
                    }
                    else if (!payObj.amount.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.Money"));
                    }
                    else if (!payObj.paymentMethod.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.PayMethod"));
                    }
                    else if (string.IsNullOrEmpty(payObj.paymentUser))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.Payer"));
                    }
                    else if (payObj.paymentMethod.Equals(8) && string.IsNullOrEmpty(payObj.paymentAccount))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.PaymentAccountName"));
                    }
                    else
                    {
                        // Serialization and posting errors are shown with the update-failed prefix
                        // instead of propagating, and the dialog stays open.
                        try
                        {
                            string json = JsonConvert.SerializeObject(payObj);
                            Result<int?> result = DataRequest.Post<int?>("/serviceProviderBill/payment/update", json, 300000, true);
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.UpdateSuccess"));
                                win.DialogResult = true;
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.UpdateFailed") + "," + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(Language.Get("Lang.UpdateFailed") + "," + ex.Message);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false to the opener.
        /// </summary>
        private void Close(Window win)
        {
            win.Close();
        }
    }
}
