/*
 * Loads one service provider bill and its item rows into a DataTable for an editing dialog. It
 * lets the user add or remove item rows and posts the whole bill as JSON. Nothing loads until
 * QueryCommand runs init, so a caller that wants an existing bill must set Id first; without an Id
 * the dialog starts a new bill dated now. ItemData is shared by the grid, AddLine, DeleteLine and
 * Update. Update checks the header fields, totals the item amounts, builds one object per row and
 * reports success by setting the window's DialogResult to true.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;


namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Each public property raises a change notification under its own name, so a binding refreshes
    /// whenever a value is assigned, including the assignments made by init.
    /// </summary>
    class ServiceProviderBillAddWindowViewModel : NotificationObject
    {
        private long? _id;
        private string _currency;
        private decimal? _exchangeRate;
        private DateTime? _createDate;
        private string _memo;
        private string _billNum;
        private decimal? _amount;
        private int? _orderCount;
        private decimal? _originalAmount;
        private int? _serviceProviderId;
        private int? _paymentStatus;
        /// <summary>
        /// Holds the joined item and bill rows from init; every row repeats the bill header
        /// columns.
        /// </summary>
        private DataTable _itemData;
        private DataRowView _row;
        /// <summary>
        /// init writes this field directly, so assigning it there raises no IsReadonly
        /// notification.
        /// </summary>
        private bool _isReadonly;

        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; set; }

        /// <summary>
        /// 更新
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// Runs AddLine, which appends one blank item row.
        /// </summary>
        public DelegateCommand AddLineCommand { get; private set; }

        /// <summary>
        /// Runs DeleteLine, which removes the rows whose IsSelected value is "True".
        /// </summary>
        public DelegateCommand DeleteLineCommand { get; private set; }

        /// <summary>
        /// Runs UpdateDate, which resets CreateDate to the current time.
        /// </summary>
        public DelegateCommand DateClickCommand { get; private set; }

        /// <summary>
        /// init reads this to decide which bill to load, then overwrites it with BILL_ID from the
        /// first loaded row; Update sends it as "id".
        /// </summary>
        public long? Id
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

        public int? PaymentStatus
        {
            get { return _paymentStatus; }
            set
            {
                _paymentStatus = value;
                this.RaisePropertyChanged("PaymentStatus");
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

        public string BillNum
        {
            get { return _billNum; }
            set
            {
                _billNum = value;
                this.RaisePropertyChanged("BillNum");

            }
        }

        public string Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                this.RaisePropertyChanged("Currency");
            }
        }

        public decimal? ExchangeRate
        {
            get { return _exchangeRate; }
            set
            {
                _exchangeRate = value;
                this.RaisePropertyChanged("ExchangeRate");
            }
        }
        public decimal? Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                this.RaisePropertyChanged("Amount");
            }
        }
        public int? OrderCount
        {
            get { return _orderCount; }
            set
            {
                _orderCount = value;
                this.RaisePropertyChanged("OrderCount");
            }
        }
        public decimal? OriginalAmount
        {
            get { return _originalAmount; }
            set
            {
                _originalAmount = value;
                this.RaisePropertyChanged("OriginalAmount");
            }
        }

        /// <summary>
        /// Shown in the dialog only; Update does not put it in the request.
        /// </summary>
        public DateTime? CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; RaisePropertyChanged("CreateDate"); }
        }

        /// <summary>
        /// AddLine replaces this table with a new instance, while DeleteLine removes rows from it
        /// in place.
        /// </summary>
        public DataTable ItemData
        {
            get { return _itemData; }
            set
            {
                _itemData = value;
                this.RaisePropertyChanged("ItemData");
            }
        }
        /// <summary>
        /// Assigning a row also raises a notification for "Editable", so bindings on that name
        /// re-read as the selection changes.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
                this.RaisePropertyChanged("Editable");
            }
        }

        public bool IsReadonly {
            get { return _isReadonly; }
            set
            {
                _isReadonly = value;
                RaisePropertyChanged("IsReadonly");
            }
        }

        /// <summary>
        /// Only wires the commands; no data is queried until QueryCommand executes init.
        /// </summary>
        public ServiceProviderBillAddWindowViewModel()
        {
            QueryCommand = new DelegateCommand(init);
            UpdateCommand = new DelegateCommand<Window>(Update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            DateClickCommand = new DelegateCommand(UpdateDate);

        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void init()
        {
            string whereStr = "";
            // An existing Id limits the query to that bill's items and marks the dialog read-only;
            // otherwise the filter asks for bill id 0 and CreateDate defaults to now.
            if (Id.HasValue)
            {
                this._isReadonly = true;
                whereStr += string.Format("AND SPB.ID ={0}", this.Id);
            }else
            {
                this._isReadonly = false;
                whereStr += string.Format("AND SPB.id=0");
                CreateDate = DateTime.Now;
            }
            // Item rows are LEFT JOINed to their bill, and the bill's AMOUNT, CREATE_USER,
            // CREATE_DATE and MEMO are aliased so they do not clash with item columns of the same
            // name.
            string sql = string.Format(@"
                                        SELECT
                                          SPBI.ID,
                                          SPBI.BILL_ID,
                                          SPBI.CLIENT_ID,
                                          SPBI.WAYBILL_NUM,
                                          SPBI.TRANSFER_NUM,
                                          SPBI.WEIGHT,
                                          SPBI.AMOUNT,
                                          SPBI.SERVICE_PROVIDER_WEIGHT,
                                          SPBI.SERVICE_PROVIDER_AMOUNT,
                                          SPBI.DIFF_WEIGHT,
                                          SPBI.DIFF_AMOUNT,
                                          SPBI.DESCRIPTION,
                                          SPBI.MEMO,
                                          SPBI.STATUS,
                                          SPB.SERVICE_PROVIDER_ID,
                                          SPB.BILL_NUM,
                                        SPB.AMOUNT AS TOTAL_AMOUNT,
                                        SPB.ORDER_COUNT,
                                        SPB.ORIGINAL_AMOUNT,
                                        SPB.CURRENCY,
                                        SPB.EXCHANGE_RATE,
                                        SPB.CREATE_USER AS BILL_CREATE_USER,
                                        SPB.CREATE_DATE AS BILL_CREATE_DATE,
                                        SPB.PAYMENT_STATUS,
                                        SPB.MEMO AS BILL_MEMO
                                        FROM T_SERVICE_PROVIDER_BILL_ITEM SPBI
                                        LEFT JOIN T_SERVICE_PROVIDER_BILL SPB
                                        ON SPB.ID =  SPBI.BILL_ID
                                             WHERE 1=1
                                            {0}", whereStr
                                        );
            // DeleteLine later reads an IsSelected column from the rows of this table.
            this.ItemData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            // Header properties are filled from the first row only, because every joined row
            // carries the same bill columns; with no rows they keep their current values.
            if (this.ItemData != null && this.ItemData.Rows.Count > 0)
            {
                DataRow data = this.ItemData.Rows[0];
                Currency = Converter.Convert<string>(data["CURRENCY"] == null ? "" : data["CURRENCY"]);
                OrderCount = Converter.Convert<int?>(data["ORDER_COUNT"] == null ? "0" : data["ORDER_COUNT"]);
                BillNum = Converter.Convert<string>(data["BILL_NUM"] == null ? "" : data["BILL_NUM"]);
                // Replaces Id with the bill id stored on the row.
                Id = Converter.Convert<long?>(data["BILL_ID"] == null ? "" : data["BILL_ID"]);
                Amount = Converter.Convert<decimal?>(data["TOTAL_AMOUNT"] == null ? "" : data["TOTAL_AMOUNT"]);
                OriginalAmount = Converter.Convert<decimal?>(data["ORIGINAL_AMOUNT"] == null ? "" : data["ORIGINAL_AMOUNT"]);
                ExchangeRate = Converter.Convert<decimal?>(data["EXCHANGE_RATE"] == null ? "" : data["EXCHANGE_RATE"]);
                CreateDate = Converter.Convert<DateTime?>(data["BILL_CREATE_DATE"] == null ? "" : data["BILL_CREATE_DATE"]);
                ServiceProviderId = Converter.Convert<int?>(data["SERVICE_PROVIDER_ID"] == null ? "" : data["SERVICE_PROVIDER_ID"]);
                PaymentStatus = Converter.Convert<int?>(data["PAYMENT_STATUS"] == null ? "" : data["PAYMENT_STATUS"]);
            }

        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {

            // Closes the window directly, without setting DialogResult.
            win.Close();
        }

        /// <summary>
        /// Adds a blank row, then swaps ItemData for a copy made by DefaultView.ToTable(). The new
        /// table instance goes through the setter and raises the ItemData notification. Code
        /// holding the old table no longer sees later edits.
        /// </summary>
        public void AddLine()
        {
            DataRow row = this.ItemData.NewRow();
            this.ItemData.Rows.Add(row);
            ItemData = ItemData.DefaultView.ToTable();
        }

        /// <summary>
        /// Collects the selected rows first and removes them in a second loop, because removing
        /// rows while enumerating Rows would break the enumeration. A row counts as selected only
        /// when its IsSelected value equals the string "True".
        /// </summary>
        public void DeleteLine()
        {
            List<DataRow> list = new List<DataRow>();

            foreach (DataRow ro in this.ItemData.Rows)
            {
                if (ro["IsSelected"].Equals("True"))
                {
                    list.Add(ro);
                }
            }

            foreach (DataRow ro in list)
            {
                this.ItemData.Rows.Remove(ro);
            }

        }

        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="win"></param>
        public void Update(Window win)
        {
            // Any exception from validation, serialization or the request is shown as a message
            // box, and the window stays open.
            try
            {
                //验证服务商必填
                if (!this.ServiceProviderId.HasValue)
                {
                    // Checks run in order: service provider, currency, exchange rate, then at
                    // least one item row. The first failure shows its message and returns before
                    // anything is posted.
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Alert.Required", Language.Get("Lang.ServiceProvider")));
                    return;
                }
                if (string.IsNullOrEmpty(Currency))
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Alert.Required", Language.Get("Lang.Currency")));
                    return;
                }
                if (!ExchangeRate.HasValue) {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Alert.Required", Language.Get("Lang.ExchangeRate")));
                    return;
                }
                //验证数据不能为空
                if (this.ItemData.Rows.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                // The header keys become the JSON property names of the request body.
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("id", Id);
                data.Add("currency", this.Currency);
                data.Add("exchangeRate", this.ExchangeRate);
                data.Add("billNum", this.BillNum);
                data.Add("memo", this.Memo);
                data.Add("serviceProviderId", this.ServiceProviderId);
                data.Add("paymentStatus", this.PaymentStatus);

                List<object> packageList = new List<object>();
                decimal amountTotal = default(decimal);
                // Each row's weights and amounts are converted to decimal before the differences
                // are taken. The total sums only the AMOUNT column, not SERVICE_PROVIDER_AMOUNT.
                // Example: weight 10 against provider weight 12.5 gives diffWeight 2.5, and amount
                // 30 against provider amount 25 gives diffAmount 5.
                foreach (DataRow dr in this.ItemData.Rows)
                {
                    decimal weight = Converter.Convert<decimal>(dr["WEIGHT"] == null ? "0" : dr["WEIGHT"]);
                    decimal amount = Converter.Convert<decimal>(dr["AMOUNT"] == null ? "0" : dr["AMOUNT"]);
                    decimal serviceProviderWeight = Converter.Convert<decimal>(dr["SERVICE_PROVIDER_WEIGHT"] == null ? "0" : dr["SERVICE_PROVIDER_WEIGHT"]);
                    decimal serviceProviderAmount = Converter.Convert<decimal>(dr["SERVICE_PROVIDER_AMOUNT"] == null ? "0" : dr["SERVICE_PROVIDER_AMOUNT"]);
                    decimal diffWeight = Math.Abs((weight) - (serviceProviderWeight));
                    decimal diffAmount = Math.Abs((amount) - (serviceProviderAmount));
                    amountTotal += amount;

                    // The anonymous object's member names become the JSON keys of each item in
                    // itemsList.
                    var item = new
                    {
                        id = dr["ID"]==null?"0": dr["ID"],
                        billId = dr["BILL_ID"] == null ? "0" : dr["BILL_ID"],
                        waybillNum = dr["WAYBILL_NUM"] == null ? "0" : dr["WAYBILL_NUM"].ToString(),
                        transferNum = dr["TRANSFER_NUM"] == null ? "0" : dr["TRANSFER_NUM"].ToString(),
                        weight = weight,
                        amount = amount,
                        serviceProviderWeight = serviceProviderWeight,
                        serviceProviderAmount = serviceProviderAmount,
                        description = dr["DESCRIPTION"] == null ? "" : dr["DESCRIPTION"].ToString(),
                        memo = dr["MEMO"] == null ? "" : dr["MEMO"].ToString(),
                        diffWeight = diffWeight,
                        diffAmount= diffAmount

                    };
                    packageList.Add(item);
                }

                // ExchangeRate is known to have a value after the checks above. Example: rate 7.1
                // and an item total of 100 give originalAmount 710; orderCount is the number of
                // rows, and amount is the unconverted total.
                data.Add("originalAmount", this.ExchangeRate * amountTotal);
                data.Add("orderCount", this.ItemData.Rows.Count);
                data.Add("amount", amountTotal);
                data.Add("itemsList", packageList);
                string requestData = JsonConvert.SerializeObject(data);
                
                // The bill is sent to the add endpoint whether Id is set or not; a status of
                // "success" is the only outcome treated as saved.
                Result<int?> result = DataRequest.Post<int?>("/serviceProviderBill/add", requestData, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // A true DialogResult is what a caller's ShowDialog returns, letting it
                    // requery after a save.
                    win.DialogResult = true;
                }
                else
                {
                    // On failure the window stays open with the user's edits intact.
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                    return;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Bound through DateClickCommand; it changes only the displayed date, which Update does
        /// not send.
        /// </summary>
        public void UpdateDate() {
            CreateDate = DateTime.Now;
        }
    }
}
