/*
 * Backs a window for entering a service provider's cost bill, made of header fields plus a grid of
 * waybill rows held in a DataTable. Query builds the grid's column schema and, for an existing
 * bill Id, reloads its header and rows from the database. AddDetails imports rows from a dialog,
 * checks each waybill against the database on a background worker, and replaces the grid with the
 * result. Delete removes checked rows, and CostTrial fills the forecast and comparison columns of
 * checked rows through concurrent server calls. Add validates the header and every row, then posts
 * the whole bill as JSON, using TotalFee as the bill amount.
 */
using Controls;
using BRIVABEX.Models.Settings;
using Core;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.FM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Primary.ViewModels.FM
{
    using ServiceProvider = Primary.Models.ServiceProvider;
    /// <summary>
    /// Every field is exposed as a property that raises change notification, so the view binds to
    /// these properties and commands. The DataTable property is the one grid source that Query,
    /// AddDetails, Delete, CostTrial, Export and Add all read or replace.
    /// </summary>
    class TotalCostImportViewModel : NotificationObject
    {
        /// <summary>
        /// Bill identifier. Query loads stored data only when it is greater than zero, and Add
        /// sends it as it stands, including null.
        /// </summary>
        private int? _id;
        private List<ServiceProvider> _dataServiceProvider;
        private List<ServiceProvider> _saveServiceProvider;
        private string _billNum;
        private int? _serviceProviderId;
        private int? _matchingMethod;
        private string _currency;
        private decimal? _exchangeRate;
        private DateTime? _createDate;
        private int? _billingStatus;
        private string _memo;
        private DataTable _dataTable;
        private bool _isLoading = false;
        /// <summary>
        /// Kept as text because it is filled from DataTable.Compute(...).ToString(). It starts at
        /// "0" and is posted unchanged as the bill amount.
        /// </summary>
        private string _totalFee = "0";
        /// <summary>
        /// Holds the raw table returned by the import dialog. AddDetails converts it to objects and
        /// rebuilds the grid from them rather than showing it directly.
        /// </summary>
        DataTable _data;
        DataRowView _row;
        /// <summary>
        /// Calls SerializeUtils.Get on every access instead of keeping the value in a field.
        /// CostTrial reads it for both the weight check and the cost check on each row.
        /// </summary>
        OrderInputPreSettingModel SettingValue
        {
            get { return SerializeUtils.Get<OrderInputPreSettingModel>(); }
        }
        /// <summary>
        /// Wires each command to its handler and fills both provider lists from one
        /// DynamicDataProvider. SaveServiceProvider serves as the source that SelectServiceProvider
        /// filters into DataServiceProvider.
        /// </summary>
        public TotalCostImportViewModel()
        {
            SelectServiceProviderCommand = new DelegateCommand<string>(SelectServiceProvider);
            SaveCommand = new DelegateCommand<Window>(Add);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            ExportCommand = new DelegateCommand(Export);
            DeleteCommand = new DelegateCommand(Delete);
            DateClickCommand = new DelegateCommand(DateClick);
            CostTrialCommand = new DelegateCommand(CostTrial);

            QueryCommand = new DelegateCommand(Query);
            AddDetailsCommand = new DelegateCommand(AddDetails);
            var dyAction = new DynamicDataProvider();
            DataServiceProvider = dyAction.ServiceProvider;
            SaveServiceProvider = dyAction.ServiceProvider;
        }
        public DelegateCommand<string> SelectServiceProviderCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand AddDetailsCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand DateClickCommand { get; private set; }
        public DelegateCommand CurrencyCommand { get; private set; }
        public DelegateCommand CostTrialCommand { get; private set; }
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// The list the provider picker shows. SelectServiceProvider replaces it with a new
        /// filtered list on each call.
        /// </summary>
        public List<ServiceProvider> DataServiceProvider
        {
            get { return _dataServiceProvider; }
            set
            {
                _dataServiceProvider = value;
                RaisePropertyChanged("DataServiceProvider");
            }
        }
        public List<ServiceProvider> SaveServiceProvider
        {
            get { return _saveServiceProvider; }
            set
            {
                _saveServiceProvider = value;
                RaisePropertyChanged("SaveServiceProvider");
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

        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }
        public int? MatchingMethod
        {
            get { return _matchingMethod; }
            set
            {
                _matchingMethod = value;
                this.RaisePropertyChanged("MatchingMethod");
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

        public DateTime? CreateDate
        {
            get { return _createDate; }
            set
            {
                _createDate = value;
                this.RaisePropertyChanged("CreateDate");
            }
        }
        public int? BillingStatus
        {
            get { return _billingStatus; }
            set
            {
                _billingStatus = value;
                this.RaisePropertyChanged("BillingStatus");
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
        /// <summary>
        /// Query and the import completion replace this instance as a whole. Delete and CostTrial
        /// change its rows in place without raising this property's notification.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        /// <summary>
        /// Set true just before the import worker starts and back to false in the worker's
        /// completion handler.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        public string TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                this.RaisePropertyChanged("TotalFee");
            }
        }
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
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

        /// <summary>
        /// Filters with a case-sensitive substring match on Name and always assigns a new list
        /// built from SaveServiceProvider. Clearing the text therefore restores every provider,
        /// because an empty string is contained in any name.
        /// </summary>
        public void SelectServiceProvider(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                DataServiceProvider = SaveServiceProvider;
            }
            DataServiceProvider = SaveServiceProvider.Where(i => i.Name.Contains(text)).ToList();
        }
        private void Query()
        {
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(bool));
            DataTable.Columns.Add("WAYBILLNUM", typeof(string));
            DataTable.Columns.Add("NUMBEROFPIECES", typeof(int));
            DataTable.Columns.Add("WEIGHT", typeof(decimal));
            DataTable.Columns.Add("VOLUME", typeof(decimal));
            DataTable.Columns.Add("MONEY", typeof(decimal));
            DataTable.Columns.Add("MEMO", typeof(string));
            DataTable.Columns.Add("FORECAST_COST", typeof(decimal));
            DataTable.Columns.Add("SERVICEPROVIDER_FORECAST_COST", typeof(decimal));
            DataTable.Columns.Add("DIFF_AMOUNT", typeof(decimal));
            DataTable.Columns.Add("DIFF_WEIGHT", typeof(decimal));
            DataTable.Columns.Add("COMPARISON_RESULT", typeof(int));
            DataTable.Columns.Add("HINT_INFORMATION", typeof(string));
            // Id is nullable, so when it is null this lifted comparison is false. In that case,
            // and for zero or negative ids, the user gets the empty thirteen-column grid built
            // above. Columns after MEMO are left empty by Query itself.
            if (Id > 0)
            {
                //设置面版数据
                var sqlBill = string.Format(@"select t.service_provider_id, 
                                                       t.bill_num,
                                                       t.create_date,
                                                       t.status,
                                                       t.memo,
                                                       t.currency,
                                                       t.exchange_rate
                                                  from t_service_provider_bill t
                                                 where t.id = ?");
                // Header properties are copied only when BILL_NUM came back non-null. Otherwise
                // they keep whatever values they held before.
                Dictionary<string, object> mapBill = new Dictionary<string, object>();
                mapBill = DataRequest.QueryDictionary(sqlBill, new object[] { this.Id }, true);
                if (mapBill["BILL_NUM"] != null)
                {
                    this.BillNum = mapBill["BILL_NUM"].Convert<string>();
                    this.ServiceProviderId = mapBill["SERVICE_PROVIDER_ID"].Convert<int?>();
                    this.CreateDate = mapBill["CREATE_DATE"].Convert<DateTime?>();
                    this.BillingStatus = mapBill["STATUS"].Convert<int?>();
                    this.Memo = mapBill["MEMO"].Convert<string>();
                    this.Currency = mapBill["CURRENCY"].Convert<string>();
                    this.ExchangeRate = mapBill["EXCHANGE_RATE"].Convert<decimal?>();
                }
                //设置明细列表数据
                DataTable bill = new DataTable();
                var sqlBillMerged = string.Format(@"select t.*, t.rowid 
                                                      from t_service_provider_bill_merged t
                                                     where t.bill_id = ?
                                                     order by t.create_date");
                // Rows come back ordered by create_date, with the IsSelected column that is copied
                // into each new grid row below.
                bill = DataRequest.Query(sqlBillMerged, new object[] { Id }, DataColumnUtils.IsSelectedDefaultFalse);
                if (bill != null && bill.Rows.Count > 0)
                {
                    foreach (DataRow r in bill.Rows)
                    {
                        var newRow = DataTable.NewRow();
                        newRow["IsSelected"] = r["IsSelected"];
                        // Database names are mapped onto grid names here: NUM becomes WAYBILLNUM,
                        // PIECES becomes NUMBEROFPIECES, and AMOUNT becomes MONEY.
                        newRow["WAYBILLNUM"] = r["NUM"].Convert<string>();
                        // DBNull.ToString() gives an empty string, which is replaced by "0" before
                        // conversion. A NULL PIECES therefore yields 0, and "4" yields 4.
                        newRow["NUMBEROFPIECES"] = (r["PIECES"].ToString() == "" ? "0" : r["PIECES"].ToString()).Convert<int>();
                        newRow["WEIGHT"] = r["WEIGHT"].Convert<decimal>();
                        newRow["VOLUME"] = r["VOLUME"].Convert<decimal>();
                        newRow["MONEY"] = r["AMOUNT"].Convert<decimal>();
                        newRow["MEMO"] = r["MEMO"].Convert<string>();
                        DataTable.Rows.Add(newRow);
                    }
                }
                // The filter "true" selects every row. For MONEY values 12.5 and 7.5 the result is
                // "20.0". With no rows, Compute returns DBNull and TotalFee becomes an empty
                // string.
                this.TotalFee = DataTable.Compute("sum(MONEY)", "true").ToString();
            }
        }
        /// <summary>
        /// A provider must be chosen before the dialog opens. If the dialog result is not true or
        /// its table is empty, nothing changes. Per-row database checks run off the UI thread, and
        /// their messages are collected in hintMsg, which the worker and the completion handler
        /// share.
        /// </summary>
        void AddDetails()
        {
            try
            {
                // Captured by both lambdas. Inside the parallel loop, every append happens under
                // lock (SaveList) because string += is not atomic.
                var hintMsg = "";
                if (!this.ServiceProviderId.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.Alert.Select", "Lang.ServiceProvider"));
                    return;
                }

                TotalCostAddImportWindow window = new TotalCostAddImportWindow();
                if (window.ShowDialog() == true)
                {
                    // If the dialog's DataContext is not a TotalCostAddImportViewModel, the cast
                    // yields null and the resulting exception is reported by the outer catch.
                    this.Data = (window.DataContext as TotalCostAddImportViewModel).DataTable;
                    if (this.Data.Rows.Count > 0)
                    {
                        // Query rebuilds the grid schema and, for a saved bill, reloads its stored
                        // header and rows. The dialog's exchange rate and currency are taken after
                        // it, so the reload does not overwrite them. The import result assigned on
                        // completion then replaces the table as a whole.
                        Query();
                        this.ExchangeRate = (window.DataContext as TotalCostAddImportViewModel).ExchangeRate;
                        this.Currency = (window.DataContext as TotalCostAddImportViewModel).Currency;
                        // The table is converted before the worker starts, so the worker reads
                        // only this list and never touches the Data table.
                        List<ServiceProviderBillMergedData> list = NPOIHelper.DataTableToList<ServiceProviderBillMergedData>(this.Data, 0);
                        List<TotalCostData> SaveList = new List<TotalCostData>();
                        IsLoading = true;
                        BackgroundWorker bgw = new BackgroundWorker();
                        bgw.DoWork += ((sender, e) =>
                        {
                            DateTime beginTime = DateTime.Now;
                            // The cap of 1000 only limits concurrency; the thread pool decides the
                            // real number of threads. Each iteration makes up to two blocking
                            // database queries.
                            ParallelOptions options = new ParallelOptions() { MaxDegreeOfParallelism = 1000 };
                            Parallel.ForEach(list, options, (item, ParallelLoopState) =>
                            {
                                try
                                {
                                    TotalCostData data = new TotalCostData();
                                    data.WAYBILLNUM = item.WAYBILLNUM;
                                    // Blank fields become "0" before conversion, so an empty
                                    // WEIGHT yields 0 rather than null.
                                    data.WEIGHT = (item.WEIGHT.ToString() == "" ? "0" : item.WEIGHT.ToString()).Convert<decimal?>();
                                    data.NUMBEROFPIECES = (item.NUMBEROFPIECES.ToString() == "" ? "0" : item.NUMBEROFPIECES.ToString()).Convert<int>();
                                    data.VOLUME = (item.VOLUME.ToString() == "" ? "0" : item.VOLUME.ToString()).Convert<decimal>();
                                    data.MONEY = (item.MONEY.ToString() == "" ? "0" : item.MONEY.ToString()).Convert<decimal>();
                                    data.MEMO = item.MEMO;
                                    Dictionary<string, object> mapMerge = new Dictionary<string, object>();
                                    // A missing waybill number is not looked up. The row is still
                                    // kept, carrying the required-field hint in HINT_INFORMATION.
                                    if (item.WAYBILLNUM == null || item.WAYBILLNUM == "")
                                    {
                                        data.HINT_INFORMATION = Language.Get("Lang.Alert.Required", "Lang.ServiceProviderNumber");
                                    }
                                    else
                                    {
                                        var sqls = "SELECT * FROM t_merged_cost t where t.num = ?";
                                        mapMerge = DataRequest.QueryDictionary(sqls, new object[] { item.WAYBILLNUM.Trim() }, true);
                                        // A waybill absent from t_merged_cost is reported in
                                        // hintMsg, and the return skips SaveList.Add below. That
                                        // row is therefore left out of the result, and its hint
                                        // reaches the user only through hintMsg.
                                        if (mapMerge["NUM"] == null)
                                        {
                                            // SaveList is the single lock object for both the list
                                            // and the hintMsg string.
                                            lock (SaveList)
                                            {
                                                hintMsg += item.WAYBILLNUM.ToString().Trim() + Language.Get("Lang.Alert.NotExist", "Lang.ServiceProviderNumber") + "\r\n";
                                            }
                                            data.HINT_INFORMATION = Language.Get("Lang.Alert.NotExist", "Lang.ServiceProviderNumber");//SP MAWB不存在
                                            return;
                                        }
                                        var sqlProvider = "SELECT * FROM t_service_provider_bill_merged bi where bi.num = ?";
                                        Dictionary<string, object> mapProvider = new Dictionary<string, object>();
                                        mapProvider = DataRequest.QueryDictionary(sqlProvider, new object[] { item.WAYBILLNUM.Trim() }, true);
                                        // A waybill already present on a provider bill is only
                                        // reported, with advice to delete it if needed. The row is
                                        // still added to the result.
                                        if (mapProvider.Count > 0)
                                        {
                                            if (mapProvider["NUM"] != null)
                                            {
                                                lock (SaveList)
                                                {
                                                    hintMsg += item.WAYBILLNUM.ToString() + Language.Get("Lang.ServiceBillExists") + ":" + mapProvider["NUM"].ToString().Trim() + Language.Get("Lang.DeleteIfNecessary") + "\r\n";//重复MAWB账单,可删除
                                                }
                                            }
                                        }
                                    }
                                    lock (SaveList)
                                    {
                                        SaveList.Add(data);
                                    }
                                }
                                catch (Exception ex) { lock (SaveList) { hintMsg += item.WAYBILLNUM + ":" + ex.Message + "\r\n"; } }
                            });
                            // The elapsed time is appended unconditionally after the loop. hintMsg
                            // is therefore not empty, and the completion handler opens the message
                            // window after every run that finishes normally.
                            DateTime endTime = DateTime.Now;
                            TimeSpan time = endTime - beginTime;
                            var str = time.ToString();
                            hintMsg += "并发执行所用时间:" + str;
                            // Rows reach SaveList in the order the parallel iterations finish, not
                            // the order of the imported file, so the rebuilt grid can be
                            // reordered.
                            e.Result = NPOIHelper.ToDataTableTow<TotalCostData>(SaveList);
                        });
                        // Runs on the thread that called RunWorkerAsync, here the UI thread, so it
                        // can open windows and set bound properties.
                        bgw.RunWorkerCompleted += ((sender, e) =>
                        {
                            if (!string.IsNullOrEmpty(hintMsg))
                            {
                                TextWindow w = new TextWindow();
                                w.Text = hintMsg;
                                w.ShowDialog();
                            }
                            // The worker's table replaces the grid, discarding the schema that
                            // Query built. TotalFee is recomputed only when rows came back; with
                            // none, it keeps its previous value.
                            this.DataTable = (DataTable)e.Result;
                            if (DataTable.Rows.Count > 0)
                            {
                                this.TotalFee = DataTable.Compute("sum(MONEY)", "true").ToString();
                            }
                            IsLoading = false;
                        });
                        bgw.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void CloseWindown(Window win)
        {
            win.Close();
        }
        /// <summary>
        /// Checks run in order, and the first failure shows a message and returns, so nothing is
        /// sent unless every check passes. On success, setting DialogResult to true closes a window
        /// opened with ShowDialog.
        /// </summary>
        public void Add(Window win)
        {
            try
            {
                if (DataTable == null || DataTable.Rows.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Data") + Language.Get("Lang.IsRequired"));
                    return;
                }
                if (this.ServiceProviderId == null)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.ServiceProvider") + Language.Get("Lang.IsRequired"));
                    return;
                }
                if (string.IsNullOrEmpty(BillNum))
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.BillName") + Language.Get("Lang.IsRequired"));
                    return;
                }
                if (string.IsNullOrEmpty(Currency))
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.Currency") + Language.Get("Lang.IsRequired"));
                    return;
                }
                // An exchange rate of 0 passes; only null or negative values are rejected.
                if (this.ExchangeRate == null || this.ExchangeRate < 0)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.ExchangeRate") + Language.Get("Lang.IsRequired"));
                    return;
                }
                if (this.BillingStatus == null)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.BillingStatus") + Language.Get("Lang.IsRequired"));
                    return;
                }
                var map = new Dictionary<string, object>();
                map.Add("id", Id);
                map.Add("serviceProviderId", ServiceProviderId);
                map.Add("billNum", BillNum);
                map.Add("currency", Currency);
                map.Add("exchangeRate", ExchangeRate);
                map.Add("status", BillingStatus);
                map.Add("memo", Memo);
                var mergedList = new List<object>();
                // originalAmount is never changed below, so it is always posted as 0.
                decimal? originalAmount = 0;
                int? orderCount = 0;
                // Each row is converted through Core.Proxy.Converter, added into orderCount, and
                // checked; one bad row stops the save. For two rows with pieces 3 and 5,
                // orderCount ends at 8.
                for (int index = 0; index < this.DataTable.Rows.Count; index++)
                {
                    DataRow row = this.DataTable.Rows[index];
                    var num = Core.Proxy.Converter.Convert<string>(row["WAYBILLNUM"] == null ? "" : row["WAYBILLNUM"]);
                    var pieces = Core.Proxy.Converter.Convert<int>(row["NUMBEROFPIECES"] == null ? "" : row["NUMBEROFPIECES"]);
                    orderCount = orderCount + pieces;
                    var weight = Core.Proxy.Converter.Convert<decimal>(row["WEIGHT"] == null ? 0 : row["WEIGHT"]);
                    var volume = Core.Proxy.Converter.Convert<decimal>(row["VOLUME"] == null ? 0 : row["VOLUME"]);
                    var amount = Core.Proxy.Converter.Convert<decimal>(row["MONEY"] == null ? 0 : row["MONEY"]);
                    var memo = Core.Proxy.Converter.Convert<string>(row["MEMO"] == null ? "" : row["MEMO"]);
                    if (string.IsNullOrEmpty(num))
                    {
                        MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.ServiceProviderNumber") + Language.Get("Lang.IsRequired"));
                        return;
                    }
                    // Zero amounts, weights and volumes are accepted; only negative values stop
                    // the save.
                    if (amount < 0)
                    {
                        MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.Amount") + Language.Get("Lang.IsRequired"));
                        return;
                    }
                    if (weight < 0)
                    {
                        MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.ServiceProviderWeight") + Language.Get("Lang.IsRequired"));
                        return;
                    }
                    if (volume < 0)
                    {
                        MessageBox.Show(Language.Get("Lang.ExcelError") + ":" + Language.Get("Lang.CostOfServiceProviders") + Language.Get("Lang.IsRequired"));
                        return;
                    }
                    // The anonymous object's member names become the JSON property names, so
                    // renaming these locals changes the request body.
                    var data = new { num, pieces, weight, amount, volume, memo };
                    mergedList.Add(data);
                }
                map.Add("originalAmount", originalAmount);
                // The amount sent is the TotalFee text, not a sum of the rows validated here. It
                // reflects the last recompute done by Query, the import or Delete.
                map.Add("amount", this.TotalFee);
                map.Add("mergedList", mergedList);
                map.Add("type", 2);//全量
                map.Add("orderCount", orderCount);
                var json = JsonConvert.SerializeObject(map);
                // The value 300000 is passed to DataRequest.Post as given. A non-success Status
                // shows the returned Message and leaves the window open.
                var result = DataRequest.Post<int?>("/serviceProviderBill/add", json, 300000);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + ":" + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Exports only the six base columns, waybill number through memo, under localized headers;
        /// the forecast and comparison columns are left out. A table with no columns counts as no
        /// data.
        /// </summary>
        void Export()
        {
            try
            {
                if (DataTable == null || DataTable.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                List<ExcelGridTextColumn> ls = new List<ExcelGridTextColumn>();
                ls.Add(new ExcelGridTextColumn(Language.Get("Lang.Permission.R_WaybillNum"), "WAYBILLNUM"));
                ls.Add(new ExcelGridTextColumn(Language.Get("Lang.NumberOfPieces"), "NUMBEROFPIECES"));
                ls.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"));
                ls.Add(new ExcelGridTextColumn(Language.Get("Lang.Volume"), "VOLUME"));
                ls.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "MONEY"));
                ls.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                ExportWindow resultWindow = new ExportWindow();
                (resultWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
                (resultWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = ls;
                (resultWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.BillDetail");
                // Opened with Show rather than ShowDialog, with the live grid table as its data
                // source.
                resultWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Rows are first gathered into a list because removing them while enumerating the table
        /// would fail. bool.Parse needs "True" or "False", so an IsSelected holding DBNull gives an
        /// empty string and throws FormatException, which the catch reports.
        /// </summary>
        void Delete()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var ls = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var l in ls)
                {
                    DataTable.Rows.Remove(l);
                }
                // When every row has been deleted, the sum is DBNull and TotalFee becomes an empty
                // string.
                this.TotalFee = DataTable.Compute("sum(MONEY)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void DateClick()
        {
            // Stamps CreateDate with the current local time.
            this.CreateDate = DateTime.Now;
        }
        /// <summary>
        /// Requests forecast costs for the checked rows and writes the results back into those same
        /// rows. A null grid makes selectRow null through ?., which is handled like an empty
        /// selection. The work runs on a dedicated thread that queues one pool item per row and
        /// waits on a CountdownEvent, so the click handler returns at once.
        /// </summary>
        void CostTrial()
        {
            var selectRow = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (selectRow == null || selectRow.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            try
            {
                new Thread(new ThreadStart(() =>
                {
                    // These calls change settings of the process-wide thread pool, not of this
                    // work alone.
                    ThreadPool.SetMinThreads(1, 1);
                    ThreadPool.SetMaxThreads(3, 3);
                    // Starts at the number of selected rows. Every work item signals in its
                    // finally block, even after an exception, so Wait returns only after all rows
                    // have been handled.
                    CountdownEvent cds = new CountdownEvent(selectRow.Count);
                    foreach (var item in selectRow)
                    {
                        var waybillNum = Core.Proxy.Converter.Convert<string>(item["WAYBILLNUM"]);

                        ThreadPool.QueueUserWorkItem(p =>
                        {
                            try
                            {
                                // The request pairs the row's waybill number with its WEIGHT,
                                // which is sent as freightRate.
                                var map = new { serverbillNum = Core.Proxy.Converter.Convert<string>(item["WAYBILLNUM"]), freightRate = Core.Proxy.Converter.Convert<decimal?>(item["WEIGHT"]) };
                                try
                                {
                                    string json = JsonConvert.SerializeObject(map);
                                    Result<Dictionary<string, object>> results = DataRequest.Post<Dictionary<string, object>>("/serviceProviderBill/calculateCost", json, 300000);
                                    if (results.Status == "success")
                                    {
                                        // Rows are written from pool threads, so these writes are
                                        // serialized by locking the table instance read from the
                                        // property at that moment.
                                        lock (this.DataTable)
                                        {
                                            item["FORECAST_COST"] = Core.Proxy.Converter.Convert<decimal?>(results.Data["forecastCost"]);
                                            item["SERVICEPROVIDER_FORECAST_COST"] = Core.Proxy.Converter.Convert<decimal?>(results.Data["serviceProviderCost"]);
                                            // DIFF_AMOUNT is the billed MONEY minus the returned
                                            // forecast. For MONEY 120 and a forecast of 100 it is
                                            // 20, giving COMPARISON_RESULT 2 when CostError is 10
                                            // and 1 when it is 25. A null on either side makes the
                                            // difference null, and a comparison with null is
                                            // false, so that row counts as within limits.
                                            item["DIFF_AMOUNT"] = Core.Proxy.Converter.Convert<decimal?>(item["MONEY"]) - Core.Proxy.Converter.Convert<decimal?>(item["FORECAST_COST"]);
                                            // On success a row is marked 2 when the weight
                                            // difference or the cost difference exceeds the
                                            // configured WeightError or CostError, and 1
                                            // otherwise.
                                            if (Core.Proxy.Converter.Convert<decimal?>(item["DIFF_WEIGHT"]) > SettingValue.WeightError
                                            || Core.Proxy.Converter.Convert<decimal?>(item["DIFF_AMOUNT"]) > SettingValue.CostError)
                                            {

                                                item["COMPARISON_RESULT"] = 2;
                                            }
                                            else
                                            {
                                                item["COMPARISON_RESULT"] = 1;
                                            }

                                            item["HINT_INFORMATION"] = Language.Get("Lang.RunSuccess");

                                        }

                                    }
                                    else
                                    {
                                        lock (this.DataTable)
                                        {

                                            // On a non-success reply the forecast columns keep
                                            // their earlier values, and a missing forecast counts
                                            // as 0. For example, MONEY 50 with no forecast gives
                                            // DIFF_AMOUNT 50. The comparison rule is the same as
                                            // on success, and HINT_INFORMATION carries the
                                            // server's message.
                                            item["DIFF_AMOUNT"] = Core.Proxy.Converter.Convert<decimal?>(item["MONEY"]) - (Core.Proxy.Converter.Convert<decimal?>(item["FORECAST_COST"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(item["FORECAST_COST"]));
                                            if (Core.Proxy.Converter.Convert<decimal?>(item["DIFF_WEIGHT"]) > SettingValue.WeightError
                                            || Core.Proxy.Converter.Convert<decimal?>(item["DIFF_AMOUNT"]) > SettingValue.CostError)
                                            {

                                                item["COMPARISON_RESULT"] = 2;
                                            }
                                            else
                                            {
                                                item["COMPARISON_RESULT"] = 1;
                                            }

                                            item["HINT_INFORMATION"] = Language.Get("Lang.RunFailed") + results.Message;
                                        }
                                    }
                                }
                                catch (Exception exx)
                                {
                                    // A failed request or conversion shows its message from the
                                    // pool thread. The finally block still signals the countdown,
                                    // so the waiting thread is not held up.
                                    MessageBox.Show(exx.Message);
                                    return;
                                }
                            }
                            catch { }
                            finally { cds.Signal(); }
                        }, waybillNum);
                    }
                    // Blocks only the dedicated thread, never the UI thread.
                    cds.Wait();
                })).Start();
                // Shown as soon as the thread starts, before any request has finished.
                Toast.Show(Language.Get("Lang.SendCompleted"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
