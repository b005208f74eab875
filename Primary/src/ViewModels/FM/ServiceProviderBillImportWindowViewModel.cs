/*
 * Builds a service-provider bill in a window. When Id is positive, the saved bill header and items
 * are loaded. Provider lines imported from a details dialog are matched against orders on a
 * background worker. Selected rows can be trial-costed one by one through the server, and the
 * whole bill is posted to the server on save. DataTable is the state every command shares: Query
 * rebuilds its schema, AddDetails replaces it with the worker's result, Delete and CostTrial
 * change its rows in place, and Save and Export read it. TotalFee is recomputed from
 * SERVICEPROVIDER_COST after a load, an import and a delete.
 */
using Controls;
using Controls.ViewModels;
using BRIVABEX.Models.Settings;
using Export;
using Microsoft.Practices.Prism.Commands;
using NLog;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.ViewModels.WIN;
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
    /// <summary>
    /// Each public property setter stores the value and raises PropertyChanged with the property's
    /// own name, so bound controls refresh. Commands are created once in the constructor and call
    /// the private methods below.
    /// </summary>
    class ServiceProviderBillImportWindowViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        #region Fields
        /// <summary>
        /// ID
        /// </summary>
        private int? _id;
        /// <summary>
        /// 服务商
        /// </summary>
        private List<Primary.Models.ServiceProvider> _dataServiceProvider;
        /// <summary>
        /// 保存的服务商
        /// </summary>
        private List<Primary.Models.ServiceProvider> _saveServiceProvider;
        /// <summary>
        /// 账单名称
        /// </summary>
        private string _billNum;
        /// <summary>
        /// 服务商Id
        /// </summary>
        private int? _serviceProviderId;
        /// <summary>
        /// 匹配方式：0 运单号，1 转单号，其他 参考号
        /// </summary>
        private int? _matchingMethod;
        /// <summary>
        /// 币种
        /// </summary>
        private string _currency;
        /// <summary>
        /// 汇率
        /// </summary>
        private decimal? _exchangeRate;
        /// <summary>
        /// 账单日期
        /// </summary>
        private DateTime? _createDate;
        /// <summary>
        /// 账单状态
        /// </summary>
        private int? _billingStatus;
        /// <summary>
        /// 备注
        /// </summary>
        private string _memo;
        /// <summary>
        /// 表
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// 是否加载状态
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// 总费用
        /// </summary>
        private string _totalFee = "0";
        /// <summary>
        /// 各种费用
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// 当前选中行
        /// </summary>
        private DataRowView _row;
        #endregion

        #region Properties
        #region Command
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<System.Windows.Window> SaveCommand { get; private set; }
        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<System.Windows.Window> CloseCommand { get; private set; }
        /// <summary>
        /// 添加明细
        /// </summary>
        public DelegateCommand AddDetailsCommand { get; private set; }
        /// <summary>
        /// 选择服务商
        /// </summary>
        public DelegateCommand<string> SelectServiceProviderCommand { get; private set; }
        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }
        /// <summary>
        /// 导出
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// 日期选中事件
        /// </summary>
        public DelegateCommand DateClickCommand { get; private set; }
        /// <summary>
        /// 设置
        /// </summary>
        public DelegateCommand SettingCommand { get; private set; }
        /// <summary>
        /// 试算
        /// </summary>
        public DelegateCommand CostTrialCommand { get; private set; }
        /// <summary>
        /// Fetched through SerializeUtils.Get on every access and never held in a field. CostTrial
        /// reads WeightError and CostError from it as the tolerances for DIFF_WEIGHT and
        /// DIFF_AMOUNT.
        /// </summary>
        private OrderInputPreSettingModel SettingValue { get { return Core.Proxy.SerializeUtils.Get<OrderInputPreSettingModel>(); } }
        #endregion
        /// <summary>
        /// Bill key. Query loads the header and items only when Id &gt; 0. A null or zero Id leaves
        /// a grid with columns and no rows. Save sends this value as "id" whether or not it is set.
        /// </summary>
        public int? Id
        {
            set
            {
                _id = value;
                base.RaisePropertyChanged("Id");
            }
            get
            {
                return _id;
            }
        }
        /// <summary>
        /// 服务商
        /// </summary>
        public List<Primary.Models.ServiceProvider> DataServiceProvider
        {
            // The list the view shows for choosing a provider. SelectServiceProvider replaces it
            // with a filtered copy of SaveServiceProvider, so the full list is never lost while
            // filtering.
            set
            {
                _dataServiceProvider = value;
                base.RaisePropertyChanged("DataServiceProvider");
            }
            get
            {
                return _dataServiceProvider;
            }
        }
        /// <summary>
        /// 保存的服务商
        /// </summary>
        public List<Primary.Models.ServiceProvider> SaveServiceProvider
        {
            // Full provider list, filled once in the constructor and only read afterwards, as the
            // source for SelectServiceProvider's filter.
            set
            {
                _saveServiceProvider = value;
                base.RaisePropertyChanged("SaveServiceProvider");
            }
            get
            {
                return _saveServiceProvider;
            }
        }
        /// <summary>
        /// 账单名称
        /// </summary>
        public string BillNum
        {
            set
            {
                _billNum = value;
                base.RaisePropertyChanged("BillNum");
            }
            get
            {
                return _billNum;
            }
        }
        /// <summary>
        /// 服务商Id
        /// </summary>
        public int? ServiceProviderId
        {
            set
            {
                _serviceProviderId = value;
                base.RaisePropertyChanged("ServiceProviderId");
            }
            get
            {
                return _serviceProviderId;
            }
        }
        /// <summary>
        /// 匹配方式：0 运单号，1 转单号，其他 参考号
        /// </summary>
        public int? MatchingMethod
        {
            // AddDetails picks the order column to match on from this value: 0 picks WAYBILL_NUM,
            // 1 picks TRANSFER_NUM, anything else picks REFER_NUM. A null value compares unequal
            // to both 0 and 1, so null also matches on REFER_NUM.
            set
            {
                _matchingMethod = value;
                base.RaisePropertyChanged("MatchingMethod");
            }
            get
            {
                return _matchingMethod;
            }
        }
        /// <summary>
        /// 币种
        /// </summary>
        public string Currency
        {
            set
            {
                _currency = value;
                base.RaisePropertyChanged("Currency");
            }
            get
            {
                return _currency;
            }
        }
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate
        {
            // AddDetails multiplies each imported provider cost by this rate to get
            // SERVICEPROVIDER_COST. Save rejects null and negative values but accepts zero.
            set
            {
                _exchangeRate = value;
                base.RaisePropertyChanged("ExchangeRate");
            }
            get
            {
                return _exchangeRate;
            }
        }
        /// <summary>
        /// 账单日期
        /// </summary>
        public DateTime? CreateDate
        {
            set
            {
                _createDate = value;
                base.RaisePropertyChanged("CreateDate");
            }
            get
            {
                return _createDate;
            }
        }
        /// <summary>
        /// 账单状态
        /// </summary>
        public int? BillingStatus
        {
            set
            {
                _billingStatus = value;
                base.RaisePropertyChanged("BillingStatus");
            }
            get
            {
                return _billingStatus;
            }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo
        {
            set
            {
                _memo = value;
                base.RaisePropertyChanged("Memo");
            }
            get
            {
                return _memo;
            }
        }
        /// <summary>
        /// The table the grid binds to. It is replaced whole by Query and by the import worker's
        /// result, and is changed in place by Delete and CostTrial.
        /// </summary>
        public DataTable DataTable
        {
            set
            {
                _dataTable = value;
                base.RaisePropertyChanged("DataTable");
            }
            get
            {
                return _dataTable;
            }
        }
        /// <summary>
        /// 是否加载状态
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                base.RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// 总费用
        /// </summary>
        public string TotalFee
        {
            // Text form of the sum of SERVICEPROVIDER_COST. It starts as "0". DataTable.Compute
            // returns DBNull when there are no rows to sum, and its text is empty, so TotalFee
            // becomes "" after Query on a bill with no items or after Delete removes every row.
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                base.RaisePropertyChanged("TotalFee");
            }
        }
        /// <summary>
        /// Raw rows returned by the details dialog. AddDetails converts them to a SomeData list
        /// before the worker starts, so the worker never reads this table.
        /// </summary>
        public DataTable Data
        {
            set
            {
                _data = value;
                base.RaisePropertyChanged("Data");
            }
            get
            {
                return _data;
            }
        }
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                base.RaisePropertyChanged("Row");
            }
        }
        #endregion

        /// <summary>
        /// Wires every command to its handler. It also fills both provider lists from one
        /// DynamicDataProvider, so the shown list and the full list start with the same entries.
        /// </summary>
        public ServiceProviderBillImportWindowViewModel()
        {
            this.QueryCommand = new DelegateCommand(this.Query);
            this.AddDetailsCommand = new DelegateCommand(this.AddDetails);
            this.CostTrialCommand = new DelegateCommand(this.CostTrial);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.SelectServiceProviderCommand = new DelegateCommand<string>(this.SelectServiceProvider);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
            this.ExportCommand = new DelegateCommand(this.Export);
            this.DateClickCommand = new DelegateCommand(this.DateClick);
            this.SettingCommand = new DelegateCommand(this.Setting);

            DynamicDataProvider generalProvider = new DynamicDataProvider();
            DataServiceProvider = generalProvider.ServiceProvider;
            SaveServiceProvider = generalProvider.ServiceProvider;
            
        }
        /// <summary>
        /// 查询
        /// </summary>
        private void Query()
        {
            // A fresh table is built on every call, so earlier rows, selections and trial results
            // are discarded. Later code addresses these columns by name, so a rename here must
            // also be made in AddDetails, Save, Delete, CostTrial and Export.
            DataTable = new DataTable();
            // Checkbox column. Delete and CostTrial run bool.Parse on its text, so each row must
            // hold true or false here. An empty or DBNull value has text that bool.Parse rejects.
            DataTable.Columns.Add(new DataColumn("IsSelected", typeof(bool)));
            DataTable.Columns.Add("WAYBILL_NUM", typeof(string));
            DataTable.Columns.Add("TRANSFER_NUM", typeof(string));
            DataTable.Columns.Add("REFER_NUM", typeof(string));
            DataTable.Columns.Add("WEIGHT", typeof(decimal));
            DataTable.Columns.Add("FEE", typeof(decimal));
            DataTable.Columns.Add("FORECAST_COST", typeof(decimal));
            DataTable.Columns.Add("SERVICEPROVIDER_WEIGHT", typeof(decimal));
            DataTable.Columns.Add("SERVICEPROVIDER_COST", typeof(decimal));
            DataTable.Columns.Add("SERVICEPROVIDER_FORECAST_COST", typeof(decimal));
            DataTable.Columns.Add("ORIGINAL_AMOUNT", typeof(decimal));
            DataTable.Columns.Add("DIFF_WEIGHT", typeof(decimal));
            DataTable.Columns.Add("DIFF_AMOUNT", typeof(decimal));
            DataTable.Columns.Add("HINT_INFORMATION", typeof(string));
            DataTable.Columns.Add("SERVICEPROVIDER_MEMO", typeof(string));
            DataTable.Columns.Add("MEMO", typeof(string));
            DataTable.Columns.Add("SERVICEPROVIDER_ID", typeof(Int64));
            DataTable.Columns.Add("ORDER_ID", typeof(Int64));
            DataTable.Columns.Add("CLIENT_ID", typeof(Int32));
            DataTable.Columns.Add("COMPARISON_RESULT", typeof(int));

            // A lifted comparison with a null Id is false, so a new, unsaved bill skips both
            // queries and ends with an empty table and an unchanged TotalFee.
            if (Id > 0)
            {
                string sqlmaster = string.Format(@"
                                                select t.service_provider_id, 
                                                       t.bill_num,
                                                       t.create_date,
                                                       t.status,
                                                       t.memo,
                                                       t.currency,
                                                       t.exchange_rate
                                                  from t_service_provider_bill t
                                                 where t.id = ?");

                var keyValuesMaster = new Dictionary<string, object>();
                keyValuesMaster = Core.Proxy.DataRequest.QueryDictionary(sqlmaster, new object[] { Id }, true);
                keyValuesMaster = Core.Proxy.DataRequest.QueryDictionary(sqlmaster, new object[] { Id }, true);
                keyValuesMaster = Core.Proxy.DataRequest.QueryDictionary(sqlmaster, new object[] { Id }, true);
                
                // The header properties are assigned only when BILL_NUM came back non-null.
                // Otherwise they keep whatever values they held before.
                if (keyValuesMaster["BILL_NUM"] != null)
                {
                    BillNum = Core.Proxy.Converter.Convert<string>(keyValuesMaster["BILL_NUM"]);
                    ServiceProviderId = Core.Proxy.Converter.Convert<int?>(keyValuesMaster["SERVICE_PROVIDER_ID"]);
                    CreateDate = Core.Proxy.Converter.Convert<DateTime?>(keyValuesMaster["CREATE_DATE"]);
                    BillingStatus = Core.Proxy.Converter.Convert<int?>(keyValuesMaster["STATUS"]);
                    Memo = Core.Proxy.Converter.Convert<string>(keyValuesMaster["MEMO"]);
                    Currency = Core.Proxy.Converter.Convert<string>(keyValuesMaster["CURRENCY"]);
                    ExchangeRate = Core.Proxy.Converter.Convert<decimal?>(keyValuesMaster["EXCHANGE_RATE"]);
                }
                DataTable data = new DataTable();
                string sql = string.Format(@"select t.*, t.rowid from T_SERVICE_PROVIDER_BILL_ITEM t where t.bill_id = ? order by t.create_date");
                // The item query selects no IsSelected column. The value copied into each new row
                // comes from the column option passed to this call.
                data = Core.Proxy.DataRequest.Query(sql, new object[] { Id }, DataColumnUtils.IsSelectedDefaultFalse);
                if (data != null && data.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in data.Rows)
                    {
                        // Renames columns while copying: AMOUNT goes to FEE,
                        // SERVICE_PROVIDER_WEIGHT to SERVICEPROVIDER_WEIGHT,
                        // SERVICE_PROVIDER_AMOUNT to SERVICEPROVIDER_COST, and DESCRIPTION to
                        // SERVICEPROVIDER_MEMO. REFER_NUM, the forecast columns, ORIGINAL_AMOUNT,
                        // the ids and COMPARISON_RESULT stay empty on loaded rows.
                        DataRow newDataRow = DataTable.NewRow();
                        newDataRow["IsSelected"] = dataRow["IsSelected"];
                        newDataRow["WAYBILL_NUM"] = Core.Proxy.Converter.Convert<string>(dataRow["WAYBILL_NUM"]);
                        newDataRow["TRANSFER_NUM"] = Core.Proxy.Converter.Convert<string>(dataRow["TRANSFER_NUM"]);
                        newDataRow["WEIGHT"] = Core.Proxy.Converter.Convert<decimal>(dataRow["WEIGHT"]);
                        newDataRow["FEE"] = Core.Proxy.Converter.Convert<decimal>(dataRow["AMOUNT"]);
                        newDataRow["SERVICEPROVIDER_WEIGHT"] = Core.Proxy.Converter.Convert<decimal>(dataRow["SERVICE_PROVIDER_WEIGHT"]);
                        newDataRow["SERVICEPROVIDER_COST"] = Core.Proxy.Converter.Convert<decimal>(dataRow["SERVICE_PROVIDER_AMOUNT"]);
                        newDataRow["DIFF_WEIGHT"] = Core.Proxy.Converter.Convert<decimal>(dataRow["DIFF_WEIGHT"]);
                        newDataRow["DIFF_AMOUNT"] = Core.Proxy.Converter.Convert<decimal>(dataRow["DIFF_AMOUNT"]);
                        newDataRow["SERVICEPROVIDER_MEMO"] = Core.Proxy.Converter.Convert<string>(dataRow["DESCRIPTION"]);
                        newDataRow["MEMO"] = Core.Proxy.Converter.Convert<string>(dataRow["MEMO"]);
                        DataTable.Rows.Add(newDataRow);
                    }
                }
                // The filter "true" keeps every row. For example, two items costing 10.50 and 4.25
                // give TotalFee "14.75".
                TotalFee = DataTable.Compute("sum(serviceprovider_cost)", "true").ToString();
            }
        }
        /// <summary>
        /// 添加明细
        /// </summary>
        private void AddDetails()
        {
            try
            {
                // Captured by every parallel item body and appended to under lock(SaveList). It is
                // read only in RunWorkerCompleted, after all bodies have finished.
                string hintMsg = "";

                // Every imported BillData row is stamped with this provider id, so a provider must
                // be chosen before the dialog opens. Without one, the method shows a message and
                // does nothing else.
                if (!ServiceProviderId.HasValue)
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.Alert.Select, Lang.ServiceProvider));
                    return;
                }

                ServiceProviderBillingDetailsWindow billingDetailsWindow = new ServiceProviderBillingDetailsWindow();

                // ShowDialog returns true only when the dialog sets DialogResult to true.
                // Cancelling leaves Data, DataTable and TotalFee unchanged.
                if (billingDetailsWindow.ShowDialog() == true)
                {
                    this.Data = (billingDetailsWindow.DataContext as ServiceProviderBillingDetailsViewModel).DataTable;
                    //根据导入的单号查询费用 如果没有查询到费用将费用设为零
                    //费用明细表格

                    if (this.Data.Rows.Count > 0)
                    {
                        // Query is called first to reset DataTable and reload the saved header and
                        // items when Id is set. The window's exchange rate and currency are taken
                        // after it, so the reload does not overwrite them. The worker's result then
                        // replaces that table.
                        Query();
                        ExchangeRate = (billingDetailsWindow.DataContext as ServiceProviderBillingDetailsViewModel).ExchangeRate;
                        Currency = (billingDetailsWindow.DataContext as ServiceProviderBillingDetailsViewModel).Currency;

                        // Converted on the UI thread before the worker starts, so the worker works
                        // only on this list and never touches a DataTable that the UI binds to.
                        List<SomeData> dataList = NPOIHelper.DataTableToList<SomeData>(this.Data, 0);
                        List<BillData> SaveList = new List<BillData>();

                        // IsLoading stays true from here until the end of RunWorkerCompleted,
                        // which runs after the hint window has closed.
                        IsLoading = true;
                        // DoWork runs on a thread-pool thread. Because RunWorkerAsync is called on
                        // the UI thread, RunWorkerCompleted is raised back on that thread, so it
                        // can open windows and set bound properties.
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += (sender, e) =>
                        {
                            DateTime dt = DateTime.Now;
                            ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = 1000 };  // 通过控制  MaxDegreeOfParallelism 参数控制任务的并行度

                            // Items are processed independently and in no fixed order. SaveList
                            // and hintMsg are shared by all bodies and change only inside
                            // lock(SaveList). Rows therefore reach SaveList in completion order,
                            // not in the order they were imported.
                            Parallel.ForEach<SomeData>(dataList, options, (item, ParallelLoopState) =>
                            {
                                try
                                {
                                    BillData billData = new BillData();
                                    billData.IsSelected = false;
                                    billData.SERVICEPROVIDER_ID = this.ServiceProviderId;
                                    decimal? weight = Core.Proxy.Converter.Convert<decimal?>(item.SERVICEPROVIDER_WEIGHT);
                                    decimal? cost = Core.Proxy.Converter.Convert<decimal?>(item.SERVICEPROVIDER_COST);
                                    billData.SERVICEPROVIDER_WEIGHT = weight;
                                    // Worked example: a cost of 12.345 at a rate of 7.1 gives
                                    // 87.6495, which rounds to 87.65 for SERVICEPROVIDER_COST.
                                    // ORIGINAL_AMOUNT rounds 12.345 itself, and Math.Round on a
                                    // decimal rounds a midpoint to even, so it gives 12.34.
                                    billData.SERVICEPROVIDER_COST = Math.Round(Core.Proxy.Converter.Convert<decimal>(cost * this.ExchangeRate), 2);
                                    billData.ORIGINAL_AMOUNT = Math.Round(Core.Proxy.Converter.Convert<decimal>(cost), 2);
                                    billData.SERVICEPROVIDER_MEMO = Core.Proxy.Converter.Convert<string>(item.SERVICEPROVIDER_MEMO);
                                    billData.MEMO = Core.Proxy.Converter.Convert<string>(item.MEMO);

                                    // Starts empty so that a blank provider number, which skips
                                    // the order lookup, fails the Count > 0 test below and takes
                                    // the else branch.
                                    Dictionary<string, object> keyValues = new Dictionary<string, object>();
                                    // A blank number still produces a row, carrying a not-exist
                                    // hint. No order or duplicate lookup is made for it.
                                    if (item.SERVICEPROVIDER_NUMBER == null || item.SERVICEPROVIDER_NUMBER == "")
                                    {
                                        billData.HINT_INFORMATION = Core.Proxy.Language.Get("Lang.Alert.NotExist", "Lang.ServiceProviderNumber");
                                    }
                                    else
                                    {
                                        string prompt = "";
                                        // Only the column name is inserted into the SQL text
                                        // through string.Format. The provider number itself goes
                                        // in as a bound parameter.
                                        if (MatchingMethod == 0)
                                        {
                                            prompt = "T.WAYBILL_NUM";
                                        }
                                        else if (MatchingMethod == 1)
                                        {
                                            prompt = "T.TRANSFER_NUM";
                                        }
                                        else
                                        {
                                            prompt = "T.REFER_NUM";
                                        }

                                        string sql = string.Format(@"
                                        select
                                           t.id as order_id,
                                             t.waybill_num,
                                            t.transfer_num,
                                            t.total_amount,
                                            t.weight,
                                            t.client_id,
                                            t.refer_num
                                            from t_order t
                                            where {0} = ?", prompt);

                                        keyValues = Core.Proxy.DataRequest.QueryDictionary(sql, new object[] { item.SERVICEPROVIDER_NUMBER.ToString().Trim() }, true);
                                        // When no order matches, the number is reported in
                                        // hintMsg. The return ends only this item's body, so the
                                        // item is left out of the result table.
                                        if (keyValues["WAYBILL_NUM"] == null)
                                        {
                                            lock (SaveList)
                                            {
                                                hintMsg += item.SERVICEPROVIDER_NUMBER.ToString().Trim() + Core.Proxy.Language.Get("Lang.Alert.NotExist", "Lang.ServiceProviderNumber") + "\r\n";
                                            }
                                            return;
                                        }

                                        // Looks for any saved bill item whose waybill or transfer
                                        // number equals the provider number. A match only adds a
                                        // warning with that bill's BILL_NUM to hintMsg; the row is
                                        // still imported.
                                        string checkSql = @"select b.* from t_service_provider_bill b,
                                                                                        t_service_provider_bill_item i 
                                                                                        where b.id = i.bill_id 
                                                                                        and (i.waybill_num = ? or i.transfer_num = ?) ";
                                        var checkValues = new Dictionary<string, object>();
                                        checkValues = Core.Proxy.DataRequest.QueryDictionary(checkSql, new object[] { item.SERVICEPROVIDER_NUMBER.Trim(), item.SERVICEPROVIDER_NUMBER.Trim() }, true);
                                        if (checkValues.Count > 0)
                                        {
                                            if (checkValues["BILL_NUM"] != null)
                                            {
                                                lock (SaveList)
                                                {
                                                    hintMsg += item.SERVICEPROVIDER_NUMBER.ToString() + Core.Proxy.Language.Get("Lang.ServiceBillExists") + ":" + checkValues["BILL_NUM"].ToString().Trim() + Core.Proxy.Language.Get("Lang.DeleteIfNecessary") + "\r\n";
                                                }
                                            }
                                        }
                                    }
                                    // Null order fields default to 0 before conversion.
                                    // DIFF_WEIGHT is the provider weight minus the order weight:
                                    // 5.2 against 4.8 gives 0.4. COMPARISON_RESULT is set to 0,
                                    // the state before any trial calculation. An exception here is
                                    // rethrown to the catch below, which drops the item.
                                    if (keyValues != null && keyValues.Count > 0)
                                    {
                                        try
                                        {
                                            billData.ORDER_ID = Core.Proxy.Converter.Convert<int?>((keyValues["ORDER_ID"] == null ? 0 : keyValues["ORDER_ID"]));
                                            billData.CLIENT_ID = Core.Proxy.Converter.Convert<int?>((keyValues["CLIENT_ID"] == null ? 0 : keyValues["CLIENT_ID"]));
                                            billData.WAYBILL_NUM = Core.Proxy.Converter.Convert<string>(keyValues["WAYBILL_NUM"]);
                                            billData.TRANSFER_NUM = Core.Proxy.Converter.Convert<string>(keyValues["TRANSFER_NUM"]);
                                            billData.REFER_NUM = Core.Proxy.Converter.Convert<string>(keyValues["REFER_NUM"]);
                                            decimal? weights = Core.Proxy.Converter.Convert<decimal?>((keyValues["WEIGHT"] == null ? 0 : keyValues["WEIGHT"]));
                                            decimal? fee = Core.Proxy.Converter.Convert<decimal?>((keyValues["TOTAL_AMOUNT"] == null ? 0 : keyValues["TOTAL_AMOUNT"]));
                                            billData.WEIGHT = weights;
                                            billData.FEE = fee;
                                            billData.DIFF_WEIGHT = weight - weights;
                                            billData.COMPARISON_RESULT = 0;
                                        }
                                        catch (Exception)
                                        {
                                            throw;
                                        }
                                    }
                                    else
                                    {
                                        // Reached only for a blank provider number, because a
                                        // non-blank number has either returned early or filled
                                        // keyValues. The row keeps "" in TRANSFER_NUM, which Save
                                        // later rejects.
                                        billData.TRANSFER_NUM = (item.SERVICEPROVIDER_NUMBER == null ? "" : item.SERVICEPROVIDER_NUMBER.ToString());
                                    }
                                    lock (SaveList)
                                    {
                                        SaveList.Add(billData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    lock (SaveList)
                                    {
                                        hintMsg += item.SERVICEPROVIDER_NUMBER + ":" + ex.Message + "\r\n";
                                    }
                                }
                            });

                            DateTime dt1 = DateTime.Now;
                            TimeSpan ts = dt1 - dt;
                            string st2 = ts.ToString();

                            // The elapsed-time line is appended on every run, so hintMsg is never
                            // empty by completion and the hint window always opens.
                            hintMsg += "并发执行所用时间:" + st2;


                            // The collected rows become the table handed to RunWorkerCompleted
                            // through e.Result.
                            e.Result = NPOIHelper.ToDataTableTow<BillData>(SaveList);
                        };
                        worker.RunWorkerCompleted += (sender, e) =>
                        {
                            if (!string.IsNullOrEmpty(hintMsg))
                            {
                                TextWindow tw = new TextWindow();
                                tw.Text = hintMsg;
                                tw.ShowDialog();
                            }

                            // The worker's table replaces whatever Query loaded, including saved
                            // items of an existing bill.
                            DataTable = (DataTable)e.Result;
                            // TotalFee is recomputed only when the result has rows. An import in
                            // which every item was dropped keeps the previous total.
                            if (DataTable.Rows.Count > 0)
                            {
                                TotalFee = DataTable.Compute("sum(SERVICEPROVIDER_COST)", "true").ToString();
                            }
                            IsLoading = false;
                        };
                        worker.RunWorkerAsync();
                    }
                   
                }
            }
            catch (Exception ex)
            {
                // Catches only failures on the UI thread before the worker starts. Errors inside
                // item bodies go to hintMsg instead.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            try
            {
                // The checks run in this order and stop at the first failure with a message, so no
                // request is sent. Header checks come before any row is read.
                if (DataTable == null || DataTable.Rows.Count == 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.AddFailed) + ":" + Core.Proxy.Language.Get(Lang.Data) + Core.Proxy.Language.Get(Lang.IsRequired));
                    return;
                }
                if (!ServiceProviderId.HasValue)
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.ServiceProvider) + Core.Proxy.Language.Get(Lang.IsRequired));
                    return;
                }
                if (string.IsNullOrEmpty(BillNum))
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.BillName) + Core.Proxy.Language.Get(Lang.IsRequired));
                    return;
                }
                if (string.IsNullOrEmpty(Currency))
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.Currency) + Core.Proxy.Language.Get(Lang.IsRequired));
                    return;
                }
                if (ExchangeRate == null || ExchangeRate < 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.ExchangeRate) + Core.Proxy.Language.Get(Lang.IsRequired));
                    return;
                }
                if (!BillingStatus.HasValue)
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.BillingStatus) + Core.Proxy.Language.Get(Lang.IsRequired));
                    return;
                }

                // These keys become the JSON property names of the request body. "id" is null for
                // a new bill.
                var keyValues = new Dictionary<string, object>();
                keyValues.Add("id", this.Id);
                keyValues.Add("serviceProviderId", ServiceProviderId);
                keyValues.Add("billNum", BillNum);
                keyValues.Add("currency", Currency);
                keyValues.Add("exchangeRate", ExchangeRate);
                keyValues.Add("status", BillingStatus);
                keyValues.Add("memo", Memo);
                keyValues.Add("orderCount", DataTable.Rows.Count);
                List<object> ItemsList = new List<object>();
                // Both totals start at 0. The loop adds each row's SERVICEPROVIDER_COST to fee,
                // which is sent as "amount", and each row's ORIGINAL_AMOUNT to originalAmount. For
                // example, rows costing 87.65 and 10.00 send an amount of 97.65.
                decimal? fee = 0M;
                decimal? originalAmount = 0M;
                for (int i = 0; i < DataTable.Rows.Count; i++)
                {
                    var dataRow = DataTable.Rows[i];
                    var waybill_num = Core.Proxy.Converter.Convert<string>(dataRow["WAYBILL_NUM"] == null ? "" : dataRow["WAYBILL_NUM"]);
                    var transfer_num = Core.Proxy.Converter.Convert<string>(dataRow["TRANSFER_NUM"] == null ? "" : dataRow["TRANSFER_NUM"]);
                    var serviceprovider_weight = Core.Proxy.Converter.Convert<decimal>(dataRow["SERVICEPROVIDER_WEIGHT"] == null ? 0 : dataRow["SERVICEPROVIDER_WEIGHT"]);
                    var serviceprovider_cost = Core.Proxy.Converter.Convert<decimal>(dataRow["SERVICEPROVIDER_COST"] == null ? 0 : dataRow["SERVICEPROVIDER_COST"]);

                    originalAmount += Core.Proxy.Converter.Convert<decimal?>(dataRow["ORIGINAL_AMOUNT"] == null ? 0 : dataRow["ORIGINAL_AMOUNT"]);

                    // Each row is checked inside the loop, and the first invalid row aborts the
                    // whole save with a message. A row without a transfer number, such as a blank
                    // import line, always fails here.
                    if (string.IsNullOrEmpty(transfer_num))
                    {
                        MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.ServiceProviderNumber) + Core.Proxy.Language.Get(Lang.IsRequired));
                        return;
                    }
                    if (serviceprovider_weight < 0)
                    {
                        MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.ServiceProviderWeight) + Core.Proxy.Language.Get(Lang.IsRequired));
                        return;
                    }
                    if (serviceprovider_cost < 0)
                    {
                        MessageBox.Show(Core.Proxy.Language.Get(Lang.ExcelError) + ":" + Core.Proxy.Language.Get(Lang.CostOfServiceProviders) + Core.Proxy.Language.Get(Lang.IsRequired));
                        return;
                    }

                    decimal? weight = Core.Proxy.Converter.Convert<decimal?>(dataRow["WEIGHT"] == null ? 0 : dataRow["WEIGHT"]);
                    decimal? fees = Core.Proxy.Converter.Convert<decimal?>(dataRow["FEE"] == null ? 0 : dataRow["FEE"]);
                    int? clientId = Core.Proxy.Converter.Convert<int?>(dataRow["CLIENT_ID"] == null ? null : dataRow["CLIENT_ID"]);
                    if (fee == null)
                    {
                        fee = 0 + serviceprovider_cost;
                    }
                    else
                    {
                        fee = fee + serviceprovider_cost;
                    }
                    // The request names differ from the grid columns. referNum carries
                    // TRANSFER_NUM, amount carries the order WEIGHT, surcharge carries FEE, and
                    // originalWeight and originalAmount carry the provider values. diffWeight is
                    // the order weight minus the provider weight, the opposite sign of the
                    // imported DIFF_WEIGHT: 4.8 against 5.2 sends -0.4.
                    var data = new
                    {
                        clientId = clientId,
                        waybillNum = waybill_num,
                        referNum = transfer_num,
                        amount = weight,
                        surcharge = fees,
                        originalWeight = serviceprovider_weight,
                        originalAmount = serviceprovider_cost,
                        diffWeight = weight - serviceprovider_weight,
                        diffAmount = fees - serviceprovider_cost,
                        memo = Core.Proxy.Converter.Convert<string>(dataRow["SERVICEPROVIDER_MEMO"] == null ? null : dataRow["SERVICEPROVIDER_MEMO"]),
                        diffMemo = Core.Proxy.Converter.Convert<string>(dataRow["MEMO"] == null ? null : dataRow["MEMO"])
                    };
                    ItemsList.Add(data);
                }
                keyValues.Add("originalAmount", originalAmount);
                keyValues.Add("amount", fee);
                keyValues.Add("itemsList", ItemsList);
                // A fixed type value is sent with every bill saved from this window.
                keyValues.Add("type", 1);
                var inputModelString = Newtonsoft.Json.JsonConvert.SerializeObject(keyValues);
                // The serialized body is posted with a timeout argument of 300000. Only a Status
                // of "success" counts as saved; any other status shows the returned Message and
                // keeps the window open.
                var result = Core.Proxy.DataRequest.Post<int?>("/serviceProviderBill/add", inputModelString, 300000);
                if (result.Status == "success")
                {
                    Utils.Toast.Show(Core.Proxy.Language.Get(Lang.SaveSuccess));
                    // Setting DialogResult on a window opened with ShowDialog closes it and makes
                    // ShowDialog return true to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.SaveFailed) + ":" + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 选择服务商
        /// </summary>
        /// <param name="text"></param>
        public void SelectServiceProvider(string text)
        {
            // Empty or null text restores the full list. Other text keeps the providers whose Name
            // contains it. string.Contains is case-sensitive, so "Ex" matches "Express" but not
            // "express", and every provider must have a non-null Name.
            if (string.IsNullOrEmpty(text))
            {
                this.DataServiceProvider = SaveServiceProvider;
                return;
            }
            DataServiceProvider = SaveServiceProvider.Where(i => i.Name.Contains(text)).ToList();
        }
        /// <summary>
        /// 删除
        /// </summary>
        private void Delete()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.PleaseCheckTheData));
                    return;
                }
                // Selected rows are collected into a list before any removal, because removing
                // rows while enumerating DataTable.Rows would break the enumeration. Rows.Remove
                // takes each row out at once, so the following Compute sums only the remaining
                // rows.
                List<DataRow> list = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in list)
                {
                    DataTable.Rows.Remove(item);
                }
                TotalFee = DataTable.Compute("sum(serviceprovider_cost)", "true").ToString();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 选中日期事件
        /// </summary>
        private void DateClick()
        {
            // Sets the bill date to the local current time, including the time of day.
            CreateDate = DateTime.Now;
        }
        /// <summary>
        /// 试算
        /// </summary>
        private void CostTrial()
        {
            // The null-conditional operator turns a missing table into a null list, so it gets the
            // same message as having nothing selected.
            var list = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (list == null || list.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get(Lang.PleaseCheckTheData));
                return;
            }
            else
            {
                try
                {
                    //元素添加线程
                    new Thread(() =>
                    {
                        // These thread-pool limits apply to the whole process, not only to the
                        // work items queued below.
                        ThreadPool.SetMinThreads(1, 1);
                        ThreadPool.SetMaxThreads(3, 3);
                        // Starts at the number of selected rows. Each work item signals in its
                        // finally block, so Wait returns once every item has finished, whether it
                        // succeeded, failed or threw.
                        CountdownEvent countdown = new CountdownEvent(list.Count);

                        foreach (var item in list)
                        {
                            // Passed as the work item's state only. The body reads the captured
                            // item directly; each foreach iteration has its own item variable, so
                            // every closure sees its own row.
                            var waybill_num = Core.Proxy.Converter.Convert<string>(item["WAYBILL_NUM"]);
                            ThreadPool.QueueUserWorkItem(state => //将匿名方法插入线程池
                            {
                                try
                                {
                                    try
                                    {
                                        //需要的参数
                                        var inputModel = new { WaybillNum = Core.Proxy.Converter.Convert<string>(item["WAYBILL_NUM"]), Weight = Core.Proxy.Converter.Convert<decimal?>(item["SERVICEPROVIDER_WEIGHT"]) };
                                        try
                                        {
                                            // The body sends only the waybill number and the
                                            // provider weight. The server's forecastCost and
                                            // serviceProviderCost come back in result.Data.
                                            var inputModelString = Newtonsoft.Json.JsonConvert.SerializeObject(inputModel);
                                            //翻译 Newtonsoft.Json.JsonConvert.SerializeObject(inputModel)=》序列化传输
                                            var result = Core.Proxy.DataRequest.Post<Dictionary<string, object>>("/serviceProviderBill/calculateCost", inputModelString, 300000);
                                            if (result.Status == "success")
                                            {
                                                lock (DataTable)
                                                {

                                                    item["FORECAST_COST"] = Core.Proxy.Converter.Convert<decimal?>(result.Data["forecastCost"]);
                                                    item["SERVICEPROVIDER_FORECAST_COST"] = Core.Proxy.Converter.Convert<decimal?>(result.Data["serviceProviderCost"]);
                                                    // DIFF_AMOUNT is the provider cost minus the
                                                    // forecast cost. For example, 87.65 against 80.00
                                                    // gives 7.65, and with a CostError of 5 the row gets
                                                    // COMPARISON_RESULT 2. When either side converts to
                                                    // null, the difference is null, both lifted
                                                    // comparisons are false, and the row gets 1.
                                                    item["DIFF_AMOUNT"] = Core.Proxy.Converter.Convert<decimal?>(item["SERVICEPROVIDER_COST"]) - Core.Proxy.Converter.Convert<decimal?>(item["FORECAST_COST"]);
                                                    // COMPARISON_RESULT is 2 when either difference
                                                    // exceeds its configured tolerance, and 1
                                                    // otherwise. SettingValue is read again from the
                                                    // stored settings each time it is used.
                                                    if (Core.Proxy.Converter.Convert<decimal?>(item["DIFF_WEIGHT"]) > SettingValue.WeightError
                                                    || Core.Proxy.Converter.Convert<decimal?>(item["DIFF_AMOUNT"]) > SettingValue.CostError)
                                                    {
                                                        item["COMPARISON_RESULT"] = 2;
                                                    }
                                                    else
                                                    {
                                                        item["COMPARISON_RESULT"] = 1;
                                                    }
                                                    item["HINT_INFORMATION"] = Core.Proxy.Language.Get(Lang.RunSuccess);
                                                }
                                            }
                                            else
                                            {
                                                lock (DataTable)
                                                {
                                                    // On a failed calculation, FORECAST_COST is treated
                                                    // as 0 when it converts to null, so DIFF_AMOUNT
                                                    // becomes the full provider cost. For example, 87.65
                                                    // with a CostError of 5 gives 2. The hint carries
                                                    // the server's message.
                                                    item["DIFF_AMOUNT"] = Core.Proxy.Converter.Convert<decimal?>(item["SERVICEPROVIDER_COST"]) - (Core.Proxy.Converter.Convert<decimal?>(item["FORECAST_COST"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(item["FORECAST_COST"]));
                                                    if (Core.Proxy.Converter.Convert<decimal?>(item["DIFF_WEIGHT"]) > SettingValue.WeightError
                                                    || Core.Proxy.Converter.Convert<decimal?>(item["DIFF_AMOUNT"]) > SettingValue.CostError)
                                                    {
                                                        item["COMPARISON_RESULT"] = 2;
                                                    }
                                                    else
                                                    {
                                                        item["COMPARISON_RESULT"] = 1;
                                                    }
                                                    item["HINT_INFORMATION"] = Core.Proxy.Language.Get(Lang.RunFailed) + result.Message;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception from the request shows a message from a
                                            // pool thread and leaves the row unchanged. The
                                            // finally block below still signals the countdown.
                                            MessageBox.Show(ex.Message);
                                            return;
                                        }
                                    }
                                    catch {
                                        
                                    }
                                }
                                finally //完成之后计数器减一
                                {
                                    countdown.Signal();
                                }

                            }, waybill_num);
                        }
                        // Only the helper thread blocks here. The UI thread returned from
                        // CostTrial as soon as the thread started.
                        countdown.Wait();
                    }).Start();

                    // Shown right after the helper thread starts, before any row has been
                    // calculated. Results appear as the work items update rows in place.
                    Utils.Toast.Show(Core.Proxy.Language.Get(Lang.SendCompleted));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// 导出
        /// </summary>
        private void Export()
        {
            try
            {
                // Checks columns, not rows, so an empty grid built by Query can still be exported.
                // Only a table that was never built is refused.
                if (DataTable == null || DataTable.Columns.Count == 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get(Lang.Tips.DataRequired));
                    return;
                }

                // Fixes both the order and the headers of the export. Two columns share the
                // TryCalc header. ORIGINAL_AMOUNT, SERVICEPROVIDER_MEMO, the ids and
                // COMPARISON_RESULT are not exported.
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.WaybillNumber), "WAYBILL_NUM"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.TransportNumber), "TRANSFER_NUM"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.Receipt), "FEE"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.Weight), "WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.TryCalc), "FORECAST_COST"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.ServiceProviderWeight), "SERVICEPROVIDER_WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.TryCalc), "SERVICEPROVIDER_FORECAST_COST"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.ActualCosts), "SERVICEPROVIDER_COST"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.DiffWeight), "DIFF_WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.DiffAmount), "DIFF_AMOUNT"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.Memo), "MEMO"));
                columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get(Lang.HintInformation), "HINT_INFORMATION"));


                // The export view model is handed this same DataTable object rather than a
                // snapshot, and the window opens modeless, so this window stays usable while it is
                // open.
                ExportWindow exportWindow = new ExportWindow();
                (exportWindow.DataContext as ExportViewModel).DataSouce = DataTable;
                (exportWindow.DataContext as ExportViewModel).Columns = columns;
                (exportWindow.DataContext as ExportViewModel).Name = Core.Proxy.Language.Get("Lang.BillDetail");
                exportWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 设置
        /// </summary>
        private void Setting()
        {
            // Opened modally. Nothing here reloads after it closes; CostTrial picks up the
            // tolerances when it next reads SettingValue.
            ServiceProviderBillSettingWindow serviceProviderBillSettingWindow = new ServiceProviderBillSettingWindow();
            serviceProviderBillSettingWindow.ShowDialog();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closes without setting DialogResult, so a caller waiting on ShowDialog gets false
            // and nothing is saved.
            win.Close();
        }
    }
}
