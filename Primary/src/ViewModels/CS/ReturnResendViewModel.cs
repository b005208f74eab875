/*
 * Drives a WPF screen for returned orders and their resends. Bound filter properties become the
 * WHERE tail of an Oracle query (decode, the (+) outer join, trunc, TO_DATE), and the rows load
 * into one shared DataTable, either a fresh window or appended "load more" rows. Every row command
 * reads selection from that table's IsSelected column, and Query, Import, KeepSelectedItem and
 * Return refill or replace the table. Update and Resend post each selected row on a
 * BackgroundWorker and write the outcome into RESULT_STATUS and RESULT_MESSAGE. The constructor
 * must run first, because it seeds the lookup lists and BaseSql and gives DataTable its column
 * schema before any command uses it.
 */
using Controls;
using Controls.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Core.Proxy;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Ext;
using Primary.Views.WIN;
using Primary.ViewModels.WIN;
using Microsoft.Win32;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// Every setter in this class raises PropertyChanged with the property name as a string
    /// literal. Renaming a property therefore means changing that literal as well, or bound
    /// controls stop refreshing.
    /// </summary>
    public class ReturnResendViewModel : NotificationObject
    {
        /// <summary>
        /// Assigned once in the constructor and never changed afterwards. The constructor formats
        /// it for the schema-only load, and Query formats it for every search.
        /// </summary>
        private string BaseSql;

        /// <summary>
        /// Only SelectServiceTypeName writes this after the constructor, and only with true, after
        /// it has narrowed the service-type list on non-blank text.
        /// </summary>
        private bool _isDropDownOpensTwo = false;
        public bool IsDropDownOpensTwo
        {
            get { return _isDropDownOpensTwo; }
            set
            {
                _isDropDownOpensTwo = value;
                this.RaisePropertyChanged("IsDropDownOpensTwo");
            }
        }
        /// <summary>
        /// SelectServiceTypeName reads this as a substring filter over SaveServiceTypeData, and its
        /// setter also runs the provider lookup.
        /// </summary>
        private string _serviceTypeName;
        public string ServiceTypeName
        {
            get { return _serviceTypeName; }
            set
            {
                _serviceTypeName = value;
                // Setting the name refreshes ServiceProviderId from the ServiceTypeId value
                // current at that moment.
                SelectedServiceTypeChange();
                this.RaisePropertyChanged("ServiceTypeName");
            }
        }
        /// <summary>
        /// The list currently offered for choice. SelectServiceTypeName replaces it with a filtered
        /// copy, or with the full cached list when the search text is blank.
        /// </summary>
        private List<ServiceType> _serviceTypeData;
        public List<ServiceType> ServiceTypeData
        {
            get { return _serviceTypeData; }
            set
            {
                _serviceTypeData = value;
                this.RaisePropertyChanged("ServiceTypeData");
            }
        }
        /// <summary>
        /// Holds the unfiltered service-type list, so each filter pass starts from every entry and
        /// not from the last filtered result.
        /// </summary>
        private List<ServiceType> _saveServiceTypeData;
        public List<ServiceType> SaveServiceTypeData
        {
            get { return _saveServiceTypeData; }
            set
            {
                _saveServiceTypeData = value;
                this.RaisePropertyChanged("SaveServiceTypeData");
            }
        }
        /// <summary>
        /// Chooses which date column Query filters on. The localized ReturnTime text filters
        /// t.return_time, and the localized ReissueTime text filters r.create_date. The comparisons
        /// use Language.Get strings, so any value written here must come from the same calls.
        /// </summary>
        private string _numberType = Language.Get("Lang.ReturnTime");
        public string NumberType
        {
            get { return _numberType; }
            set
            {
                _numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
        }
        /// <summary>
        /// Only the first window uses this size: a type "1" query sets RowsStart to PageCount. Each
        /// "load more" step then adds a fixed 5000, whatever this value is.
        /// </summary>
        private int _pageCount = 5000;
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }
        /// <summary>
        /// Status entries from the EnumProvider. Update turns a row's STATUS text into the matching
        /// entry's Value, while Import keeps the entry's Name.
        /// </summary>
        private List<IntEntry> _orderReturnStatus;
        public List<IntEntry> OrderReturnStatus
        {
            get { return _orderReturnStatus; }
            set
            {
                _orderReturnStatus = value;
                this.RaisePropertyChanged("OrderReturnStatus");
            }
        }
        /// <summary>
        /// Entry 0 is the blank "none" item inserted by the constructor, followed by the two depot
        /// codes with their localized names.
        /// </summary>
        private List<StringEntry> _depotData;
        public List<StringEntry> DepotData
        {
            get { return _depotData; }
            set
            {
                _depotData = value;
                this.RaisePropertyChanged("DepotData");
            }
        }
        /// <summary>
        /// Depot code that Query binds as a parameter. A null or empty value adds no depot
        /// condition.
        /// </summary>
        private string _depot;
        public string Depot
        {
            get { return _depot; }
            set
            {
                _depot = value;
                this.RaisePropertyChanged("Depot");
            }
        }
        /// <summary>
        /// SelectedServiceTypeChange writes this from t_service_type, and only when the lookup
        /// returns a non-null id.
        /// </summary>
        public int? _serviceProviderId;
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }
        /// <summary>
        /// Holds the W_ReturnResend check made once in the constructor. ReturnResendAuth is derived
        /// from it at that moment and is not recalculated if this property changes later.
        /// </summary>
        private bool _isDisplayM;
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }
        /// <summary>
        /// Holds a Visibility name as text, either "Visible" or "Collapsed", and is set only in the
        /// constructor.
        /// </summary>
        private string _returnResendAuth;
        public string ReturnResendAuth
        {
            get { return _returnResendAuth; }
            set
            {
                _returnResendAuth = value;
                this.RaisePropertyChanged("ReturnResendAuth");
            }
        }
        /// <summary>
        /// Query and Resend set this to true while they work and back to false when their worker
        /// completes. Update and DownLoad leave it alone.
        /// </summary>
        private bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        private bool _isDropDownOpen = false;
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }
        /// <summary>
        /// Holds the grid's rows. Query type "1", KeepSelectedItem and Return replace the instance
        /// and raise a change. Import, RemoveSelectedItem and "load more" change the rows in place,
        /// so no change is raised for the table itself.
        /// </summary>
        private DataTable _dataTable;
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
        /// Rows parked by SaveSelected. Return makes this same instance the grid table, so later
        /// grid edits and removals also change SaveData.
        /// </summary>
        private DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                // Showing the saved-list panel happens only here, for a non-empty set. Collapsing
                // it is left to Return.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    this.RaisePropertyChanged("Visible");
                }
                this.RaisePropertyChanged("SaveData");
            }
        }
        /// <summary>
        /// Visibility text for the saved-rows panel. It starts collapsed, the SaveData setter opens
        /// it, and Return collapses it again.
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }
        /// <summary>
        /// Resend and DownLoad refuse to run while this is null. Setting only this property does
        /// not run the provider lookup; that happens when ServiceTypeName is set.
        /// </summary>
        public int? _serviceTypeId;
        public int? ServiceTypeId
        {
            get { return _serviceTypeId; }
            set
            {
                _serviceTypeId = value;
                this.RaisePropertyChanged("ServiceTypeId");
            }
        }
        public string _expressModelCode;
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set
            {
                _expressModelCode = value;
                this.RaisePropertyChanged("ExpressModelCode");
            }
        }
        /// <summary>
        /// Query matches this as an upper-cased substring of the client name. Client fills it from
        /// the selection dialog, but it can also be typed directly.
        /// </summary>
        public string _clientName;
        public string ClientName//客户名称
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// Client fills this together with ClientName, but Query builds its client condition from
        /// ClientName alone.
        /// </summary>
        public int? _clientId;
        /// <summary>
        /// 客户Id
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }
        /// <summary>
        /// Multi-line text in which each non-blank line is one return number. Query turns the lines
        /// into IN lists on t.return_waybill_num.
        /// </summary>
        public string _returnWaybillNumber;
        public string ReturnWaybillNumber//退件单号
        {
            get { return _returnWaybillNumber; }
            set
            {
                _returnWaybillNumber = value;
                RaisePropertyChanged("ReturnWaybillNumber");
            }
        }
        /// <summary>
        /// Parsed the same way as ReturnWaybillNumber, but matched against t.resend_waybill_num.
        /// </summary>
        public string _resendWaybillNumber;
        public string ResendWaybillNumber//重发单号
        {
            get { return _resendWaybillNumber; }
            set
            {
                _resendWaybillNumber = value;
                RaisePropertyChanged("ResendWaybillNumber");
            }
        }
        /// <summary>
        /// Numeric status code for Query. Null means no status condition, while 0 is a real filter
        /// value.
        /// </summary>
        private int? _status;
        public int? Status//状态
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// Query matches this as a substring of t.memo. Unlike the client filter it is compared as
        /// typed, with no upper() on either side.
        /// </summary>
        private string _memo;
        /// <summary>
        /// 备注
        /// </summary>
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
        /// Inclusive lower day bound for Query, which keeps only the date part. DownLoad sends the
        /// full value as startTime.
        /// </summary>
        public DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }
        /// <summary>
        /// Inclusive upper day bound for Query, compared against the truncated date, so rows from
        /// any time on that day match. DownLoad sends it as endTime.
        /// </summary>
        public DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// Query, RemoveSelectedItem, KeepSelectedItem and Return recalculate this from
        /// DataTable.Rows.Count. Import and in-grid edits do not.
        /// </summary>
        private int _totalCount = 0;

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        /// <summary>
        /// Text form of DataTable.Compute over total_amount. It starts as "0" and becomes empty
        /// text when the table has no rows to sum.
        /// </summary>
        private string _totalFee = "0";

        public string TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                RaisePropertyChanged("TotalFee");
            }
        }
        /// <summary>
        /// Text form of DataTable.Compute over weight, recalculated at the same points as TotalFee.
        /// </summary>
        private string _totalWeight = "0";

        public string TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                _totalWeight = value;
                RaisePropertyChanged("TotalWeight");
            }
        }

        /// <summary>
        /// Every command is created in the constructor with no CanExecute delegate, so each one
        /// stays enabled whatever the current data is.
        /// </summary>
        public DelegateCommand ResendCommand { get; private set; }
        public DelegateCommand SelectServiceTypeNameCommand { get; private set; }
        public DelegateCommand DownLoadCommand { get; private set; }
        /// <summary>
        /// Its string argument is passed straight to Query as the type: "1" starts a fresh search
        /// and "2" appends the next window.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        /// <summary>
        /// Receives the DataGrid itself so Export can read the grid's ColumnManager id and look up
        /// the saved column layout.
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand NumCommand { get; private set; }

        /// <summary>
        /// Runs the permission check and the lookup lists first, then the commands, then BaseSql.
        /// The schema-only load comes last because it formats BaseSql, which must already be
        /// assigned.
        /// </summary>
        public ReturnResendViewModel()
        {
            // The resend controls are bound to ReturnResendAuth. They are shown only when the user
            // holds W_ReturnResend.
            IsDisplayM = UserPermition.HasPermition("W_ReturnResend");
            if (IsDisplayM)
            {
                ReturnResendAuth = "Visible";
            }
            else
            {
                ReturnResendAuth = "Collapsed";
            }
            var dataProvider = new DynamicDataProvider();
            dataProvider.Optional = true;
            var enumprovider = new EnumProvider();
            ServiceTypeData = dataProvider.ServiceType;
            SaveServiceTypeData = dataProvider.ServiceType;
            // The names in this list are what Update and Import compare against each row's STATUS
            // text.
            OrderReturnStatus = enumprovider.OrderReturnStatus;
            // 城市
            var arrayDepot = new[]
            {
                    new StringEntry(){ Value="R01", Name=Language.Get("Lang.Moscow") },
                    new StringEntry(){ Value="I01", Name=Language.Get("Lang.Israel") }
                };
            // The list is built from a fixed array of two depot codes, so adding a depot means
            // adding an entry here and matching its code in BaseSql's decode.
            DepotData = arrayDepot.ToList();
            // The blank first entry lets the depot filter be cleared. A null Value means Query
            // adds no depot condition.
            DepotData.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });

            QueryCommand = new DelegateCommand<string>(Query);
            UpdateCommand = new DelegateCommand(Update);
            ImportCommand = new DelegateCommand(Import);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            SelectServiceTypeNameCommand = new DelegateCommand(SelectServiceTypeName);
            ResendCommand = new DelegateCommand(Resend);
            DownLoadCommand = new DelegateCommand(DownLoad);
            ClientCommand = new DelegateCommand(Client);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            NumCommand = new DelegateCommand(Num);
            // {0} receives the extra conditions and must start with "and". The decode turns status
            // and depot codes into display text, and Update and Import map that text back through
            // OrderReturnStatus and DepotData.
            BaseSql = @"select t.id,
                                       t.return_waybill_num,
                                       t.shelf,
                                       t.return_time,
                                       decode(t.depot, 'R01', '莫斯科海外仓', 'I01', '以色列海外仓') depot,
                                       t.resend_waybill_num,
                                       t.create_user,
                                       t.create_date,
                                       t.modify_user,
                                       t.modify_date,
                                       decode(t.status,
                                              0,
                                              '未处理',
                                              1,
                                              '已重发',
                                              2,
                                              '已上架',
                                              3,
                                              '已销毁',
                                              null) status,
                                       t.memo,
                                       c.id client_id,
                                       c.name client_name,
                                       r.weight,
                                       r.total_amount,
                                       r.create_date ReissueTime,
                                       0 result_status,
                                       '' result_message
                                  from t_order_return t,
                                       t_order o,
                                       (select *
                                          from t_client c
                                         where upper(c.feature) != upper('test')
                                            or c.feature is null) c,
                                        t_order r
                                 where (t.return_waybill_num = o.waybill_num or t.return_waybill_num = o.transfer_num)
                                   and o.client_id = c.id(+) 
                                   and t.resend_waybill_num = r.waybill_num(+) {0}
                                 order by t.return_time desc";
            // "1!=1" returns no rows but yields the full column schema, including IsSelected,
            // RESULT_STATUS and RESULT_MESSAGE. Import and NewRow rely on that schema before any
            // query has run.
            string sql = string.Format(BaseSql, "and 1!=1");
            // Query calls an overload with the same column flag and true, plus its parameter
            // array. Keeping these arguments aligned keeps the schema here the same as that of
            // later results.
            DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
        }

        /// <summary>
        /// Builds the filter tail on the calling thread, windows the statement with
        /// SqlUtils.ConvertSql and runs it on a BackgroundWorker. Type "1" resets the window and
        /// replaces the grid, and type "2" moves the window forward and appends rows. Any other
        /// type string reuses PageArgument unchanged, replaces and appends nothing, and still
        /// recomputes the totals from the current table.
        /// </summary>
        public void Query(string type)
        {
            try
            {
                string wheres = "";
                // Every "?" in wheres is bound positionally from this list, so each condition must
                // add its parameter in the same order its text is appended.
                List<object> parameterlist = new List<object>();
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The % wildcards are concatenated in SQL around the bound value, so the value
                    // is bound as plain text. A % or _ typed by the user still acts as a LIKE
                    // wildcard.
                    wheres += string.Format("and upper(c. name) like '%'||?||'%'");
                    // The value is upper-cased to match the upper(c.name) comparison, which makes
                    // the client filter case-insensitive.
                    parameterlist.Add(ClientName.ToUpper());
                }
                if (!string.IsNullOrEmpty(Depot))
                {
                    wheres += string.Format("and t. depot=?");
                    parameterlist.Add(Depot);
                }
                // HasValue is tested rather than truthiness, so choosing status code 0 still adds
                // "t. status=?" with 0 bound to it.
                if (Status.HasValue)
                {
                    wheres += string.Format("and t. status=?");
                    parameterlist.Add(Status);
                }
                if (!string.IsNullOrEmpty(Memo))
                {
                    wheres += string.Format("and t. memo like '%'||?||'%'");
                    parameterlist.Add(Memo);
                }
                // IsNullOrWhiteSpace means text made only of blanks or line breaks adds no
                // condition, while the depot and memo checks above use IsNullOrEmpty.
                if (!string.IsNullOrWhiteSpace(ReturnWaybillNumber))
                {
                    List<string> waybillNums = new System.Collections.Generic.List<string>();
                    // Staff paste one number per line. Blank lines are skipped, and each number is
                    // replaced by WaybillNumberRule.ReturnNo's result when that result is
                    // non-empty.
                    var strs = Regex.Split(ReturnWaybillNumber, "\n", RegexOptions.IgnoreCase);
                    // Splitting on "\n" alone leaves a trailing "\r" from Windows line breaks, and
                    // Trim removes it. For example, "A1\r\nB2" splits to "A1\r" and "B2", which
                    // become "A1" and "B2".
                    foreach (var item in strs)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string num = item.ToString().Trim();
                        var actalNum = WaybillNumberRule.ReturnNo(num);
                        if (!string.IsNullOrEmpty(actalNum))
                            num = actalNum;
                        waybillNums.Add(num);
                    }
                    // Goes through BuildInCondition so long pasted lists stay within 1000 items
                    // per IN list.
                    wheres += string.Format(" and  ({0}) ", BuildInCondition(waybillNums, "t.return_waybill_num", parameterlist));
                }
                // Uses the same line parsing and ReturnNo mapping as the return-number block.
                if (!string.IsNullOrWhiteSpace(ResendWaybillNumber))
                {
                    List<string> waybillNums = new System.Collections.Generic.List<string>();
                    var strs = Regex.Split(ResendWaybillNumber, "\n", RegexOptions.IgnoreCase);
                    foreach (var item in strs)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string num = item.ToString().Trim();
                        var actalNum = WaybillNumberRule.ReturnNo(num);
                        if (!string.IsNullOrEmpty(actalNum))
                            num = actalNum;
                        waybillNums.Add(num);
                    }
                    // This block runs after the return-number block, so its placeholders and its
                    // values come after those in both the SQL text and parameterlist.
                    wheres += string.Format(" and  ({0}) ", BuildInCondition(waybillNums, "t.resend_waybill_num", parameterlist));
                }
                // The date is written into the SQL text as a literal, not as a bound "?", so it
                // takes no position in parameterlist. The time of day in StartTime and EndTime is
                // dropped.
                if (NumberType == Language.Get("Lang.ReturnTime"))
                {
                    if (StartTime != null)
                    {
                        // Formats the date with the invariant culture as yyyy-MM-dd for TO_DATE.
                        var datetime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        var newStartTime = "TO_DATE('" + datetime + "','yyyy-MM-dd')";
                        // trunc on the column compares whole days, so the start and end bounds are
                        // both inclusive.
                        wheres += string.Format(" and trunc(t .return_time)>=" + newStartTime);
                    }
                    // Each bound is checked separately, so a start without an end, or an end
                    // without a start, gives an open-ended range.
                    if (EndTime != null)
                    {
                        var datetime1 = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        var newEndTime = "TO_DATE('" + datetime1 + "','yyyy-MM-dd')";
                        wheres += string.Format(" and trunc(t .return_time)<=" + newEndTime);
                    }
                }
                // NumberType picks which column the date range filters. Any value other than these
                // two labels applies no date filter.
                if (NumberType == Language.Get("Lang.ReissueTime"))
                {
                    if (StartTime != null)
                    {
                        var datetime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        var newStartTime = "TO_DATE('" + datetime + "','yyyy-MM-dd')";
                        wheres += string.Format(" and trunc(r.create_date)>=" + newStartTime);
                    }
                    if (EndTime != null)
                    {
                        var datetime1 = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        var newEndTime = "TO_DATE('" + datetime1 + "','yyyy-MM-dd')";
                        wheres += string.Format(" and trunc(r.create_date)<=" + newEndTime);
                    }
                }
                // Type "1" starts a fresh query from the first window. RowsEnd of 0 marks the
                // lower bound for SqlUtils.ConvertSql.
                if (type == 1.ToString())
                {
                    // The first window's size follows PageCount, while later "load more" steps use
                    // the fixed 5000 below.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                // Type "2" loads the next 5000 rows: the old start becomes the end. For example,
                // RowsStart 5000 becomes RowsEnd 5000 and RowsStart 10000. This relies on
                // PageArgument still holding the previous window.
                if (type == 2.ToString())
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // The filter text is placed in BaseSql first, and ConvertSql then applies the row
                // window to the whole statement. An empty result from ConvertSql skips running the
                // query.
                string sql = SqlUtils.ConvertSql(string.Format(BaseSql, wheres), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The worker lambdas capture sql, parameterlist and type, which are all
                    // complete before RunWorkerAsync starts the work.
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == 1.ToString())
                            {
                                // A fresh query empties the grid before the new rows arrive. "Load
                                // more" keeps the existing rows.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            }

                            IsLoading = true;
                            var table = DataRequest.Query(sql, parameterlist.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = table;
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show(exp.Message);
                        }
                    };
                    bg.RunWorkerCompleted += (sender, e) =>
                    {
                        // e.Result stays null when the query threw, so the grid and totals are
                        // left as they were.
                        var table = (DataTable)e.Result;
                        if (table != null)
                        {
                            if (type == 1.ToString())
                            {
                                // Assigning the new instance raises DataTable's change
                                // notification, so the grid binds to the fresh rows and the totals
                                // below count only them.
                                DataTable = table;
                            }
                            if (type == 2.ToString())
                            {
                                // For "load more" the current table must already exist. Right
                                // after the constructor it is the empty schema table, so rows can
                                // be appended to it.
                                foreach (DataRow item in table.Rows)
                                {
                                    // Appends by ItemArray, so the new rows must have the same
                                    // column order as the current table.
                                    DataTable.Rows.Add(item.ItemArray);
                                }
                            }
                            // The totals cover every row now in the grid, including rows appended
                            // by earlier "load more" calls.
                            TotalCount = DataTable.Rows.Count;
                            // The filter "true" sums all rows. With no rows the sum is DBNull and
                            // the total shows as empty text.
                            TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                            TotalWeight = DataTable.Compute("sum(weight)", "true").ToString();

                        }
                        IsLoading = false;
                    };
                    bg.RunWorkerAsync();
                }
            }
            catch (Exception ee)
            {
                // This catch covers building the SQL and starting the worker. Errors inside the
                // worker are handled by its own catch.
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Splits the values into IN lists of at most 1000 placeholders each and joins them with
        /// "or". For example, 2500 numbers give three groups of 1000, 1000 and 500. The values are
        /// appended to parameters in the same order as their "?" marks, so the caller must add
        /// earlier parameters first. An empty list gives "1=0", which matches nothing rather than
        /// everything.
        /// </summary>
        private static string BuildInCondition(List<string> values, string column, List<object> parameters)
        {
            var groups = new List<string>();
            // Example with three values: the loop runs once with i = 0 and appends "col in
            // (?,?,?)" plus those three values. With 1000 values it still runs once, and with 1001
            // it runs twice.
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                // Parameters are bound by position, so this AddRange has to follow the
                // placeholders of the same chunk.
                parameters.AddRange(chunk);
            }
            // An empty value list still yields a valid clause, so the " and (...)" wrapper in
            // Query never becomes "and ()".
            return groups.Count > 0 ? string.Join(" or ", groups) : "1=0";
        }

        /// <summary>
        /// Sends each selected row to /orderReturn/update on a background worker. RESULT_STATUS 2
        /// marks success and 3 marks failure, with the reason in RESULT_MESSAGE.
        /// </summary>
        public void Update()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // bool.Parse needs each IsSelected value to print as True or False. An empty cell
                // makes it throw, and the outer catch shows the message.
                var selectRow = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (selectRow.Count > 0)
                {
                    // The selected rows are fixed before the worker starts, so rows ticked
                    // afterwards are not sent in this run.
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += (sender, e) =>
                    {
                        foreach (var item in selectRow)
                        {
                            int? status = null;
                            var depots = "";
                            // Turns the displayed status text back into its numeric value. The
                            // last match wins, and text with no match gives null.
                            var statusName = OrderReturnStatus.Where(p => p.Name == item["STATUS"].ToString()).ToList();
                            foreach (var name in statusName)
                            {
                                status = name.Value;
                            }
                            // The depot text goes back to its code the same way. No match leaves
                            // an empty string, which is sent as null.
                            var depotName = DepotData.Where(p => p.Name == item["DEPOT"].ToString()).ToList();
                            foreach (var name in depotName)
                            {
                                depots = name.Value;
                            }
                            // The anonymous object's property names become the JSON keys. Each
                            // text field turns an empty string into null, so the server receives
                            // null rather than "".
                            var orderReturnModel = new
                            {
                                id = Converter.Convert<int?>(item["ID"]),
                                returnWaybillNum = Converter.Convert<string>(item["RETURN_WAYBILL_NUM"]) == "" ? null : Converter.Convert<string>(item["RETURN_WAYBILL_NUM"]),
                                shelf = Converter.Convert<string>(item["SHELF"]) == "" ? null : Converter.Convert<string>(item["SHELF"]),
                                returnTime = Converter.Convert<DateTime>(item["RETURN_TIME"]),
                                depot = depots == "" ? null : depots,
                                resendWaybillNum = Converter.Convert<string>(item["RESEND_WAYBILL_NUM"]) == "" ? null : Converter.Convert<string>(item["RESEND_WAYBILL_NUM"]),
                                status = Converter.Convert<int?>(status),
                                memo = Converter.Convert<string>(item["MEMO"]) == "" ? null : Converter.Convert<string>(item["MEMO"])
                            };

                            // Rows without a return number are not sent. They are marked failed
                            // with a required-field message.
                            if (!string.IsNullOrEmpty(orderReturnModel.returnWaybillNum))
                            {
                                try
                                {
                                    string json = JsonConvert.SerializeObject(orderReturnModel);
                                    // The post runs synchronously on the worker thread, so rows go
                                    // out one at a time in selection order, each waiting for its
                                    // reply.
                                    var result = DataRequest.Post<int?>("/orderReturn/update", json, 300000, true);
                                    if (result.Status == "success")
                                    {
                                        // Status 2 with a check mark, and status 3 with a message,
                                        // are the same result pair that Resend writes.
                                        item["RESULT_STATUS"] = 2;
                                        item["RESULT_MESSAGE"] = "√";
                                    }
                                    else
                                    {
                                        item["RESULT_STATUS"] = 3;
                                        item["RESULT_MESSAGE"] = result.Message;
                                    }
                                }
                                catch (Exception eui)
                                {
                                    MessageBox.Show(eui.Message);
                                    // An exception ends the whole loop, so the remaining selected
                                    // rows are not sent. The completion toast still appears.
                                    return;
                                }
                            }
                            else
                            {
                                item["RESULT_STATUS"] = 3;
                                item["RESULT_MESSAGE"] = Language.Get("Lang.Alert.Required", "Lang.ReturnNumber");
                            }
                        }
                    };
                    // The completion handler does not look at RESULT_STATUS, so per-row failures
                    // show only in the grid's result columns.
                    bg.RunWorkerCompleted += (sender, e) =>
                    {
                        Toast.Show(Language.Get("Lang.RunSuccess"));
                    };
                    bg.RunWorkerAsync();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }
        /// <summary>
        /// 切换查询类型
        /// </summary>
        public void Num()
        {
            // A NumberType that matches neither label is left unchanged, so the toggle does
            // nothing in that case.
            if (NumberType == Language.Get("Lang.ReturnTime"))
            {
                NumberType = Language.Get("Lang.ReissueTime");
            }
            else if (NumberType == Language.Get("Lang.ReissueTime"))
            {
                NumberType = Language.Get("Lang.ReturnTime");
            }
        }
        /// <summary>
        /// Opens the client picker modally. ClientId and ClientName change only when the dialog
        /// returns true, so cancelling keeps the previous client.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            var isDialog = clientSelectWindow.ShowDialog();
            if (isDialog == true)
            {
                ClientId = clientSelectWindow.ClientId;
                ClientName = clientSelectWindow.ClientName;
            }
        }
        /// <summary>
        /// Loads an Excel sheet into the grid in place of the current rows. Header texts are
        /// matched through the localized column names below.
        /// </summary>
        public void Import()
        {
            // Limits the file dialog to .xls and .xlsx files. Nothing happens unless the user
            // confirms a file.
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "Excel文件|*.xls;*.xlsx";
            var isTrue = open.ShowDialog();
            if (isTrue == true)
            {
                // The keys are localized header texts. Dictionary.Add throws if two of these
                // headers localize to the same text.
                var dicColumn = new Dictionary<string, string>();
                dicColumn.Add(Language.Get("Lang.ClientName"), "CLIENT_NAME");
                dicColumn.Add(Language.Get("Lang.ReturnNumber"), "RETURN_WAYBILL_NUM");
                dicColumn.Add(Language.Get("Lang.StorageShelf"), "SHELF");
                dicColumn.Add(Language.Get("Lang.ReturnTime"), "RETURN_TIME");
                dicColumn.Add(Language.Get("Lang.Depot"), "DEPOT");
                dicColumn.Add(Language.Get("Lang.State"), "STATUS");
                dicColumn.Add(Language.Get("Lang.Memo"), "MEMO");
                dicColumn.Add(Language.Get("Lang.ReissueNumber"), "RESEND_WAYBILL_NUM");
                dicColumn.Add(Language.Get("Lang.ChargeableWeight"), "WEIGHT");
                dicColumn.Add(Language.Get("Lang.Fee"), "TOTAL_AMOUNT");
                dicColumn.Add(Language.Get("Lang.Created"), "CREATE_USER");
                dicColumn.Add(Language.Get("Lang.CreateTime"), "CREATE_DATE");
                dicColumn.Add(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER");
                dicColumn.Add(Language.Get("Lang.ModifiedTime"), "MODIFY_DATE");

                try
                {
                    // The loop below reads dt by the internal names, such as STATUS and DEPOT, so
                    // the sheet conversion must produce columns with those names.
                    DataTable dt = ExcelHelper.ExcelToTable(open.FileName, dicColumn, "");
                    if (DataTable != null)
                    {
                        // Clear removes the rows but keeps the columns, so NewRow below still has
                        // the full schema. If a later row throws, the rows already added stay and
                        // the remaining sheet rows are not loaded.
                        DataTable.Clear();
                    }

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string status = "";
                        string depots = "";
                        // Imported status and depot are stored by their display name, matching
                        // what the query's decode produces. Unknown text becomes an empty string.
                        var statusName = OrderReturnStatus.Where(p => p.Name == dt.Rows[i]["STATUS"].ToString()).ToList();
                        foreach (var name in statusName)
                        {
                            status = name.Name;
                        }
                        var depotName = DepotData.Where(p => p.Name == dt.Rows[i]["DEPOT"].ToString()).ToList();
                        foreach (var name in depotName)
                        {
                            depots = name.Name;
                        }
                        // Rows without a return number are skipped before the database lookup.
                        if (string.IsNullOrEmpty(dt.Rows[i]["RETURN_WAYBILL_NUM"].ToString()))
                        {
                            continue;
                        }
                        // Quotes in the number are doubled before it goes into the SQL literal.
                        // For example, O'1 becomes 'O''1'.
                        string sql = string.Format("select * from t_order_return t where t.return_waybill_num='{0}'", dt.Rows[i]["RETURN_WAYBILL_NUM"].ToString().Replace("'", "''"));
                        // The stored record supplies the return, create and modify times when the
                        // sheet leaves them blank.
                        var queryData = DataRequest.QueryDictionary(sql, true);
                        DataRow row = DataTable.NewRow();
                        row["CLIENT_NAME"] = Converter.Convert<string>(dt.Rows[i]["CLIENT_NAME"]);
                        // These columns fall back to an empty string only when the cell is a C#
                        // null. A DBNull cell already prints as empty text through ToString.
                        row["RETURN_WAYBILL_NUM"] = dt.Rows[i]["RETURN_WAYBILL_NUM"] == null ? "" : dt.Rows[i]["RETURN_WAYBILL_NUM"].ToString();
                        row["SHELF"] = dt.Rows[i]["SHELF"] == null ? "" : dt.Rows[i]["SHELF"].ToString();
                        if (string.IsNullOrEmpty(dt.Rows[i]["RETURN_TIME"].ToString()))
                        {
                            row["RETURN_TIME"] = Converter.Convert<DateTime>(queryData["RETURN_TIME"]);
                        }
                        else
                        {
                            row["RETURN_TIME"] = dt.Rows[i]["RETURN_TIME"] == null ? null : dt.Rows[i]["RETURN_TIME"].ToString();
                        }
                        row["DEPOT"] = depots;
                        row["STATUS"] = status;
                        row["MEMO"] = dt.Rows[i]["MEMO"] == null ? "" : dt.Rows[i]["MEMO"].ToString();
                        row["RESEND_WAYBILL_NUM"] = dt.Rows[i]["RESEND_WAYBILL_NUM"] == null ? "" : dt.Rows[i]["RESEND_WAYBILL_NUM"].ToString();
                        // WEIGHT and TOTAL_AMOUNT stay DBNull when the cell is blank.
                        // DataTable.Compute sums skip nulls, so those rows add nothing to the
                        // totals.
                        if (!string.IsNullOrEmpty(dt.Rows[i]["WEIGHT"].ToString()))
                        {
                            row["WEIGHT"] = dt.Rows[i]["WEIGHT"].ToString() == "" ? (decimal?)null : Converter.Convert<decimal?>(dt.Rows[i]["WEIGHT"]);
                        }
                        if (!string.IsNullOrEmpty(dt.Rows[i]["TOTAL_AMOUNT"].ToString()))
                        {
                            row["TOTAL_AMOUNT"] = Converter.Convert<decimal?>(dt.Rows[i]["TOTAL_AMOUNT"]);
                        }
                        row["CREATE_USER"] = dt.Rows[i]["CREATE_USER"] == null ? "" : dt.Rows[i]["CREATE_USER"].ToString();
                        if (string.IsNullOrEmpty(dt.Rows[i]["CREATE_DATE"].ToString()))
                        {
                            row["CREATE_DATE"] = Converter.Convert<DateTime>(queryData["CREATE_DATE"]);
                        }
                        else
                        {
                            row["CREATE_DATE"] = dt.Rows[i]["CREATE_DATE"] == null ? "" : dt.Rows[i]["CREATE_DATE"].ToString();
                        }
                        row["MODIFY_USER"] = dt.Rows[i]["MODIFY_USER"] == null ? "" : dt.Rows[i]["MODIFY_USER"].ToString();
                        if (string.IsNullOrEmpty(dt.Rows[i]["MODIFY_DATE"].ToString()))
                        {
                            row["MODIFY_DATE"] = Converter.Convert<DateTime>(queryData["MODIFY_DATE"]);
                        }
                        else
                        {
                            row["MODIFY_DATE"] = dt.Rows[i]["MODIFY_DATE"] == null ? "" : dt.Rows[i]["MODIFY_DATE"].ToString();
                        }
                        // Imported rows start with result status 0 and an empty message, like
                        // freshly queried rows.
                        row["RESULT_STATUS"] = 0;
                        row["RESULT_MESSAGE"] = "";
                        DataTable.Rows.Add(row);
                    }
                }
                catch (Exception er)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + er.Message);
                }

            }
        }
        /// <summary>
        /// Uses the column layout saved for this grid's ColumnManager id. When none is saved, it
        /// falls back to the full default column set.
        /// </summary>
        public void Export(DataGrid grid)
        {
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            // Reads the ColumnManager id attached to the grid, which is null when none is set, and
            // then no saved layout is looked up.
            var id = (string)grid.GetValue(ColumnManager.IdProperty);
            // Any saved entry under that id is used, even an empty list. An empty list falls
            // through to the default columns below.
            var setting = SerializeUtils.Deserialize<ColumnSettingModel>() as ColumnSettingModel;
            List<Column> cols = new List<Column>();
            if (setting != null && id != null && setting.Setting.ContainsKey(id))
            {
                cols = setting.Setting[id];
            }
            List<Export.ExcelGridTextColumn> columns = new List<Export.ExcelGridTextColumn>();
            foreach (var i in cols)
            {
                columns.Add(new Export.ExcelGridTextColumn(i.Header, i.Path));
            }
            // The defaults mirror the header-to-column pairs used by Import, so a default export
            // can be re-imported with the same headers.
            if (columns.Count.Equals(0))
            {
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReturnNumber"), "RETURN_WAYBILL_NUM"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.StorageShelf"), "SHELF"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReturnTime"), "RETURN_TIME"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReissueNumber"), "RESEND_WAYBILL_NUM"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ChargeableWeight"), "WEIGHT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Fee"), "TOTAL_AMOUNT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ModifiedTime"), "MODIFY_DATE"));
            }
            // The export window gets a reference to the current DataTable, not a snapshot of it.
            var victims = new ExportWindow();
            (victims.DataContext as ExportViewModel).DataSouce = DataTable;
            (victims.DataContext as ExportViewModel).Columns = columns;
            (victims.DataContext as ExportViewModel).Name = Language.Get("Lang.ReturnResend");
            // Show is non-modal, so this method returns while the export window stays open on the
            // shared DataTable.
            victims.Show();
        }

        /// <summary>
        /// Removes the selected rows from the current table in place and recomputes the totals.
        /// SaveData is a separate copy unless Return has made it the grid table.
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var selectRow = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // The selection is materialized by ToList before removal, so removing rows does
                // not disturb the enumeration.
                foreach (var item in selectRow)
                {
                    DataTable.Rows.Remove(item);
                }
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Replaces the grid with a new table holding copies of only the selected rows. The
        /// original table is dropped.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var selectRow = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable newDataTable = new DataTable();
                // Clone copies the columns and constraints but no rows. The new DataTable created
                // on the line above is replaced here.
                newDataTable = DataTable.Clone();
                foreach (var item in selectRow)
                {
                    // ItemArray copies the values, so the kept rows belong to the new table and
                    // not to the old one.
                    newDataTable.Rows.Add(item.ItemArray);
                }
                DataTable = newDataTable;
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Parks copies of the selected rows in SaveData, leaving the grid untouched. Return can
        /// later restore them.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var selectRow = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable newDataTable = new DataTable();
                newDataTable = DataTable.Clone();
                foreach (var item in selectRow)
                {
                    newDataTable.Rows.Add(item.ItemArray);
                }
                // A table with at least one row opens the saved-rows panel. With nothing selected
                // an empty table is stored, and the panel keeps its current visibility.
                SaveData = newDataTable;
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Swaps the parked rows back into the grid and hides the panel. With nothing parked, the
        /// count line throws and the error is shown.
        /// </summary>
        public void Return()
        {
            try
            {
                // Visible is set before the totals are computed, so the panel collapses even when
                // the count then fails on a null table.
                DataTable = SaveData;
                Visible = "Collapsed";
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        public void SelectServiceTypeName()
        {
            try
            {
                // Blank text restores the full list and does not set the drop-down flag.
                if (string.IsNullOrWhiteSpace(ServiceTypeName))
                {
                    ServiceTypeData = SaveServiceTypeData;
                }
                else
                {
                    // Filters the cached full list by substring, so clearing the text restores
                    // every service type.
                    ServiceTypeData = SaveServiceTypeData.Where(p => p.Name.Contains(ServiceTypeName)).ToList();
                    IsDropDownOpensTwo = true;
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }
        /// <summary>
        /// Looks up the provider of the chosen service type. ServiceProviderId is only overwritten
        /// when the lookup returns a non-null provider, so it keeps its old value otherwise.
        /// </summary>
        public void SelectedServiceTypeChange()
        {
            if (Converter.Convert<int?>(ServiceTypeId) != null)
            {
                Dictionary<string, object> queryData = new Dictionary<string, object>();
                // The id is an int, so it is formatted into the SQL as a plain number.
                string sql1 = string.Format("select t.service_provider_id from t_service_type t where t.id={0}", Converter.Convert<int?>(ServiceTypeId));
                queryData = DataRequest.QueryDictionary(sql1, true);
                if (Converter.Convert<int?>(queryData["SERVICE_PROVIDER_ID"]) != null)
                {
                    ServiceProviderId = Converter.Convert<int?>(queryData["SERVICE_PROVIDER_ID"]);
                }
            }
        }
        /// <summary>
        /// 重发
        /// </summary>
        public void Resend()
        {
            try
            {
                // A service type is required before any row is resent, because its id goes into
                // every request.
                if (ServiceTypeId == null)
                {
                    MessageBox.Show(Language.Get("Lang.ChooseServiceType"));
                    return;
                }
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // IsLoading is reset both in the completion handler and in the no-selection
                // branch, so the spinner does not stay on.
                IsLoading = true;
                var selectRow = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (selectRow.Count > 0)
                {
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += (sender, e) =>
                    {
                        foreach (var items in selectRow)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            // Each request carries the row's existing resend number, the chosen
                            // service type and the return number.
                            dic.Add("waybillNum", Converter.Convert<string>(items["RESEND_WAYBILL_NUM"]));
                            // Convert<int> is used because the null case was rejected at the start
                            // of the method.
                            dic.Add("serviceTypeId", Converter.Convert<int>(ServiceTypeId));
                            dic.Add("returnWaybillNum", Converter.Convert<string>(items["RETURN_WAYBILL_NUM"]));
                            try
                            {
                                string json = JsonConvert.SerializeObject(dic);
                                // Each row is posted separately and waits for its reply before the
                                // next one is sent.
                                var result = DataRequest.Post<object>("/orderTransfer", json, 300000, true);
                                if (result.Status == "success")
                                {
                                    items["RESULT_STATUS"] = 2;
                                    items["RESULT_MESSAGE"] = "√";
                                }
                                else
                                {
                                    items["RESULT_STATUS"] = 3;
                                    items["RESULT_MESSAGE"] = result.Message;
                                }
                            }
                            catch (Exception ee)
                            {
                                MessageBox.Show(ee.Message);
                                // An exception stops the remaining rows. The completion handler
                                // still clears loading and shows the toast.
                                return;
                            }
                        }
                    };
                    bg.RunWorkerCompleted += (sender, e) =>
                    {
                        IsLoading = false;
                        Toast.Show(Language.Get("Lang.RunSuccess"));
                    };
                    bg.RunWorkerAsync();
                }
                else
                {
                    IsLoading = false;
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Asks the server to pull returns for the chosen service type and date range. On success
        /// it reruns a fresh query so the grid shows the new records.
        /// </summary>
        public void DownLoad()
        {
            try
            {
                // Newtonsoft writes null dates as JSON null, so an unset StartTime or EndTime is
                // sent as null.
                var dic = new
                {
                    serviceTypeId = ServiceTypeId,
                    startTime = StartTime,
                    endTime = EndTime
                };
                if (dic.serviceTypeId == null)
                {
                    MessageBox.Show(Language.Get("Lang.ChooseServiceType"));
                    return;
                }
                string json = JsonConvert.SerializeObject(dic);
                // Unlike Update and Resend, this post runs on the calling thread, and the method
                // returns only after the server replies.
                var result = DataRequest.Post<int?>("/orderReturn/download", json, 300000, true);
                if (result.Status == "success")
                {
                    // "1" resets paging, so the grid reloads from the first window.
                    Query("1");
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DownLoadError") + " " + result.Message);
                }
            }
            catch (Exception ee)
            {

                MessageBox.Show(ee.Message);
            }
        }
    }
}
