/*
 * Backs an order-tracking screen. Filter properties bound from the view are built by Query into a
 * parameterised Oracle query that joins each order with its newest tracking item and newest
 * tracking request. The query runs on a BackgroundWorker, and its result is shown through
 * DataTable. The grid rows carry an IsSelected column, and the row actions read the ticked rows
 * from it: requesting fresh tracking, bulk adding, removing, keeping, saving and exporting.
 * DataTable, TotalCount and IsLoading are the shared state that each action replaces or refreshes,
 * while picker windows fill the carrier, service provider and client filters.
 */
using Controls;
using Core.Proxy;
using Export;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.CS;
using Primary.Views.WIN;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels
{
    /// <summary>
    /// Every command is created once in the constructor and bound by the view. Each handler works
    /// on the current DataTable or Row, and catches its own exceptions to show them in a message
    /// box instead of letting them reach the UI.
    /// </summary>
    public class OrderTrackManagementViewModel : NotificationObject
    {
        #region 属性
        /// <summary>
        /// The string argument is the paging mode passed to Query. "1" reloads from the first
        /// window and "2" appends the next window of rows, so the view must send one of these for
        /// the grid to change.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }

        public DelegateCommand SelectDesCommand { get; private set; }
        public DelegateCommand SelectTrackCommand { get; private set; }
        public DelegateCommand GetTrackCommand { get; private set; }
        public DelegateCommand TrackCommand { get; private set; }
        public DelegateCommand BulkAddCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand OrderInfoCommand { get; private set; }
        public DelegateCommand ShowPayInfoCommand { get; private set; }
        public DelegateCommand ExpressCommand { get; private set; }
        public DelegateCommand ServiceProviderCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        /// <summary>
        /// Export receives the grid itself so it can read the grid's ColumnManager id and look up
        /// the column layout saved for that grid.
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }


        /// <summary>
        /// When true, Query keeps only orders where TRUNC(CREATE_DATE) &gt; SYSDATE-30. For
        /// example, at 10:00 on day D, SYSDATE-30 is 10:00 on day D-30. Day D-30 truncates to
        /// midnight, which is not greater, so it drops out, and day D-29 through today remain. That
        /// is 30 calendar days counting today. Null or false adds no age condition.
        /// </summary>
        private bool? _OnlyDisplay30Days = true;
        public bool? OnlyDisplay30Days
        {
            get { return _OnlyDisplay30Days; }
            set { _OnlyDisplay30Days = value; RaisePropertyChanged("OnlyDisplay30Days"); }
        }

        /// <summary>
        /// Holds the copy of ticked rows that SaveSelected builds and Return puts back into the
        /// grid. Assigning a table with rows also shows the saved-selection panel through Visible.
        /// </summary>
        private DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                // The saved-selection panel becomes visible only when the saved table has rows. An
                // empty or null table leaves visibility unchanged. Return() hides it again.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData");
            }
        }
        /// <summary>
        /// Holds a Visibility member name as text, so the view can bind it directly. It starts
        /// collapsed, SaveData switches it to "Visible" and Return sets it back to "Collapsed".
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get
            {
                return _visible;
            }
            set { _visible = value; RaisePropertyChanged("Visible"); }
        }

        /// <summary>
        /// Comma-separated carrier codes returned by the carrier picker. Query splits them and
        /// binds each piece to its own "?", so "X1,X2" becomes "in (?,?)" with two values. Query
        /// only reads this when ExpressName is not empty.
        /// </summary>
        private string _expressCode;

        public string ExpressCode
        {
            get { return _expressCode; }
            set { _expressCode = value; RaisePropertyChanged("ExpressCode"); }
        }

        /// <summary>
        /// Acts as the on/off switch for the carrier filter. Clearing the name turns the filter off
        /// even if ExpressCode still holds codes.
        /// </summary>
        private string _expressName;

        public string ExpressName
        {
            get { return _expressName; }
            set { _expressName = value; RaisePropertyChanged("ExpressName"); }
        }

        /// <summary>
        /// Comma-separated provider ids from the service provider picker, bound one value per "?"
        /// against b.service_provider_id. As with the carrier filter, ProvideName decides whether
        /// the ids are used at all.
        /// </summary>
        private string _provideId;

        public string ProvideId
        {
            get { return _provideId; }
            set { _provideId = value; RaisePropertyChanged("ProvideId"); }
        }

        private string _provideName;

        public string ProvideName
        {
            get { return _provideName; }
            set { _provideName = value; RaisePropertyChanged("ProvideName"); }
        }

        /// <summary>
        /// Compared for exact equality with s.name, the organization of the user who created the
        /// order. The localized "None" entry and an empty value both mean no filter.
        /// </summary>
        private string _inSite;

        public string InSite
        {
            get { return _inSite; }
            set { _inSite = value; RaisePropertyChanged("InSite"); }
        }

        /// <summary>
        /// Recomputed from the grid's row count after a query, removal, keep or return, so it
        /// counts the rows shown, not the rows in the database.
        /// </summary>
        private int _totalCount = 0;

        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }

        private string _totalFee = "0";

        public string TotalFee
        {
            get { return _totalFee; }
            set { _totalFee = value; RaisePropertyChanged("TotalFee"); }
        }

        private string _totalWeight = "0";

        public string TotalWeight
        {
            get { return _totalWeight; }
            set { _totalWeight = value; RaisePropertyChanged("TotalWeight"); }
        }

        /// <summary>
        /// Partial match on o.manager_name. The value is bound as typed, without the upper-casing
        /// used for the client name.
        /// </summary>
        private string _managerment;
        public string Managerment
        {
            get { return _managerment; }
            set { _managerment = value; RaisePropertyChanged("Managerment"); }
        }

        /// <summary>
        /// Partial match on the client's service_user_name, bound as typed.
        /// </summary>
        private string _customerServicel;
        public string CustomerServicel
        {
            get { return _customerServicel; }
            set { _customerServicel = value; RaisePropertyChanged("CustomerServicel"); }
        }

        /// <summary>
        /// Upper bound of the first paging window on a reload. Scrolling always steps by a fixed
        /// 5000 rows, whatever this value is.
        /// </summary>
        private int _pageCount = 5000;

        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }

        /// <summary>
        /// Set once in the constructor from the W_OrderTracking permission, and also drives
        /// OrderTrackingAuth.
        /// </summary>
        bool _isDisplayM;

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }

        List<ExpressModel> _dataExpressModel;
        /// <summary>
        /// 承运商数据
        /// </summary>
        public List<ExpressModel> DataExpressModel
        {
            get { return _dataExpressModel; }
            set { _dataExpressModel = value; RaisePropertyChanged("DataExpressModel"); }
        }

        /// <summary>
        /// The entries flagged IsSelected supply the values for the o.status filter in Query.
        /// </summary>
        List<IntEntry> _dataStatus;
        /// <summary>
        /// 订单状态
        /// </summary>
        public List<IntEntry> DataStatus
        {
            get { return _dataStatus; }
            set { _dataStatus = value; RaisePropertyChanged("DataStatus"); }
        }


        /// <summary>
        /// Holds a Visibility member name, "Visible" or "Collapsed", chosen in the constructor from
        /// IsDisplayM.
        /// </summary>
        private string _orderTrackingAuth;
        /// <summary>
        /// 权限
        /// </summary>
        public string OrderTrackingAuth
        {
            get { return _orderTrackingAuth; }
            set { _orderTrackingAuth = value; RaisePropertyChanged("OrderTrackingAuth"); }
        }

        /// <summary>
        /// True while a background query or removal runs. The completed handlers clear it whether
        /// or not a table came back.
        /// </summary>
        private bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Full destination list that SelectDes filters from. DesList is swapped for filtered
        /// copies, and this one is used to restore it.
        /// </summary>
        List<Destination> _saveDes;
        /// <summary>
        /// 项目到达地
        /// </summary>
        public List<Destination> SaveDes
        {
            get { return _saveDes; }
            set { _saveDes = value; RaisePropertyChanged("SaveDes"); }
        }

        /// <summary>
        /// Replaced on each SelectDes run by a filtered subset of SaveDes, or by SaveDes itself
        /// when Des is empty.
        /// </summary>
        List<Destination> _desList;
        /// <summary>
        /// 项目到达地
        /// </summary>
        public List<Destination> DesList
        {
            get { return _desList; }
            set { _desList = value; RaisePropertyChanged("DesList"); }
        }


        /// <summary>
        /// Set true by SelectDes after filtering, so the suggestion dropdown opens as the user
        /// types.
        /// </summary>
        bool _isDropDownOpen = false;

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set { _isDropDownOpen = value; RaisePropertyChanged("IsDropDownOpen"); }
        }
        /// <summary>
        /// Set true by SelectTrack after filtering the track list, so its dropdown opens.
        /// </summary>
        bool _isDropDownOpenTrack = false;

        public bool IsDropDownOpenTrack
        {
            get { return _isDropDownOpenTrack; }
            set { _isDropDownOpenTrack = value; RaisePropertyChanged("IsDropDownOpenTrack"); }
        }


        /// <summary>
        /// Filtered track list for the dropdown. SelectTrack rebuilds it from SaveTrack using the
        /// name and code columns.
        /// </summary>
        DataTable _dataTrack;


        public DataTable DataTrack
        {
            get { return _dataTrack; }
            set { _dataTrack = value; RaisePropertyChanged("DataTrack"); }
        }
        DataTable _saveTrack;
        /// <summary>
        /// 轨迹
        /// </summary>
        public DataTable SaveTrack
        {
            get { return _saveTrack; }
            set { _saveTrack = value; RaisePropertyChanged("SaveTrack"); }
        }



        /// <summary>
        /// Main grid table. The row actions expect the columns IsSelected, ID, CLIENT_ID and
        /// WAYBILL_NUM in it. Queries, removals, keeps and returns replace the whole table instead
        /// of editing rows in place, except for scroll appends.
        /// </summary>
        private DataTable _dataTable;

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        /// <summary>
        /// Current grid row read by Track, ShowPayInfo and OrderInfo. Null means nothing is
        /// selected, and those methods then show the please-check-data message.
        /// </summary>
        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Upper-cased before binding and compared with upper(c.name), so the match ignores case.
        /// For example, "ab" becomes "AB" and finds the client "xAby". Client() fills it from the
        /// client picker.
        /// </summary>
        public string _clientName;

        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }


        /// <summary>
        /// Selects which number columns the typed numbers are matched against: 0 waybill, 1
        /// transfer, 2 waybill, transfer or reference.
        /// </summary>
        private int _numberType;

        public int NumberType
        {
            get { return _numberType; }
            set
            {
                _numberType = value;
                RaisePropertyChanged("NumberType");
            }
        }
        /// <summary>
        /// 客户Id
        /// </summary>
        public int? _clientId;

        /// <summary>
        /// Starts on the business-date option, so a date range applies to CREATE_DATE unless the
        /// user picks another date type.
        /// </summary>
        public string _dateType = "业务日期";

        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }
        /// <summary>
        /// 单号
        /// </summary>
        public string _number;

        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                RaisePropertyChanged("Number");
            }
        }

        public string DateType
        {
            get { return _dateType; }
            set
            {
                _dateType = value;
                RaisePropertyChanged("DateType");
            }
        }

        /// <summary>
        /// Only the date part counts. Query formats it as yyyy-MM-dd and compares it with a
        /// truncated column, so the time of day is ignored.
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

        public DateTime? _endTime;

        public DateTime? EndTime
        {
            get { return _endTime; }
            set { _endTime = value; RaisePropertyChanged("EndTime"); }
        }

        /// <summary>
        /// Matched exactly against o.des in Query. SelectDes also filters the destination
        /// suggestions from it as it changes.
        /// </summary>
        public string _des = "";
        /// <summary>
        /// 目的地
        /// </summary>
        public string Des
        {
            get { return _des; }
            set { _des = value; RaisePropertyChanged("Des"); }
        }

        /// <summary>
        /// Compared exactly with local_info of each order's newest tracking item. The localized
        /// "None" entry turns the filter off.
        /// </summary>
        private string _trackName = "";

        public string TrackName
        {
            get { return _trackName; }
            set { _trackName = value; RaisePropertyChanged("TrackName"); }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Edit controls are shown only to users with the W_OrderTracking permission, exposed as a
        /// Visibility string for binding. Destinations and tracks are each loaded twice. One copy
        /// (SaveDes, SaveTrack) keeps the full list, and the other (DesList, DataTrack) is replaced
        /// while filtering, so it can be restored from the full copy.
        /// </summary>
        public OrderTrackManagementViewModel()
        {
            //权限
            IsDisplayM = UserPermition.HasPermition("W_OrderTracking");
            //VM修改权限
            if (IsDisplayM)
            {
                // Edit controls bound to this string appear only for users holding the permission.
                OrderTrackingAuth = "Visible";
            }
            else
            {
                OrderTrackingAuth = "Collapsed";
            }

            //加载订单状态
            DataStatus = new EnumProvider() { Optional = true }.OrderStatus;
            //加载承运商用于显示
            DataExpressModel = new DynamicDataProvider() { Optional = true }.ExpressModel;
            //获取项目目的地数据
            SaveDes = new DynamicDataProvider().Destination;
            DesList = new DynamicDataProvider().Destination;
            //获取轨迹数据
            DataTrack = new DynamicDataProvider().OrderTracks;
            SaveTrack = new DynamicDataProvider().OrderTracks;
            #region Command注册
            //加载查询Command注册
            QueryCommand = new DelegateCommand<string>(Query);
            //保存数据
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            SelectDesCommand = new DelegateCommand(SelectDes);
            //订单轨迹
            TrackCommand = new DelegateCommand(Track);
            ClientCommand = new DelegateCommand(Client);
            //订单信息-修改
            OrderInfoCommand = new DelegateCommand(OrderInfo);
            //获取轨迹的命令
            GetTrackCommand = new DelegateCommand(GetTrack);
            //导出
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            //补录
            BulkAddCommand = new DelegateCommand(BulkAdd);
            //账户详情
            ShowPayInfoCommand = new DelegateCommand(ShowPayInfo);
            SelectTrackCommand = new DelegateCommand(SelectTrack);
            ExpressCommand = new DelegateCommand(Express);
            ServiceProviderCommand = new DelegateCommand(ServiceProvider);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            // Return pairs with SaveSelected: it brings back the rows that SaveSelected copied.
            ReturnCommand = new DelegateCommand(Return);
            #endregion
        }
        #endregion
        #region 方法

        /// <summary>
        /// Builds the order query from every filter and runs it in the background. type "1" reloads
        /// from the start and type "2" fetches the next page for scrolling; any other value keeps
        /// the current paging window. Each "?" appended to sqlStr needs its value added to
        /// parameters at the same moment. Binding is positional, so inserting a condition without
        /// its value shifts every later value.
        /// </summary>
        public void Query(string type)
        {
            // Errors while building the statement are shown here. One example is a null
            // ExpressCode while ExpressName is set, which makes Split throw, and in that case no
            // query is started.
            try
            {
                // Values are bound by position, so this list must grow in exactly the order in
                // which the "?" marks are appended to sqlStr. All of them end up inside
                // placeholder {0} of the statement.
                var parameters = new List<object>();
                string sqlStr = "";
                // Text for placeholder {1}. It applies after the outer joins against alias a, the
                // newest tracking item, and carries no bound values.
                string sqlprovide = "";//Left join

                //客户名称(外层客户表与内层)
                if ((ClientName != null) && (ClientName != ""))
                {
                    // The upper-cased value pairs with upper(c.name), so both sides compare in one
                    // case.
                    parameters.Add(ClientName.ToUpper());
                    sqlStr += string.Format("and upper(c.name) like '%'||?||'%'");
                }

                //批量查询
                List<string> nums = new List<string>();
                if ((!string.IsNullOrWhiteSpace(Number)))
                {
                    // The input is split on "\n" only. A Windows line ending leaves a trailing
                    // "\r" on each part, which Trim removes. For example, "A1\r\n\r\nB2" yields
                    // "A1", an empty part that is skipped, and "B2".
                    var numbers = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                    foreach (var nu in numbers)
                    {
                        if (nu.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        var num = nu.ToString().Trim();

                        // If the rule returns a non-empty number, that number replaces the typed
                        // entry. Otherwise the trimmed entry is used as typed.
                        var waybillNum = WaybillNumberRule.ReturnNo(num);
                        if (!String.IsNullOrEmpty(waybillNum))
                        {
                            num = waybillNum;
                        }
                        nums.Add(num);
                    }
                }

                // NumberType 2 matches an entry against waybill, transfer or reference number; 0
                // matches waybill only; 1 matches transfer number only. Any other value adds no
                // number condition even when numbers were typed.
                if (NumberType == 2)//快速
                {
                    //单号
                    if ((!string.IsNullOrWhiteSpace(Number)))
                    {
                        // The number conditions are built by SqlUtils from nums and the column
                        // name, and add nothing to parameters, so the positional binding of later
                        // values is unaffected.
                        sqlStr += string.Format("and ({0} or  {1}  or  {2}) ",
                            SqlUtils.getOracleSQLIn(nums, "o .waybill_num"),
                            SqlUtils.getOracleSQLIn(nums, "o.transfer_num"),
                            SqlUtils.getOracleSQLIn(nums, "o.refer_num"));
                    }
                }
                else if (NumberType == 0)//运单号
                {
                    //单号
                    if ((!string.IsNullOrWhiteSpace(Number)))
                    {
                        sqlStr += string.Format("and ({0})",
                            SqlUtils.getOracleSQLIn(nums, "o .waybill_num"));
                    }
                }
                else if (NumberType == 1)//转单号
                {
                    //单号
                    if ((!string.IsNullOrWhiteSpace(Number)))
                    {
                        sqlStr += string.Format("and ({0}) ",
                            SqlUtils.getOracleSQLIn(nums, "o .transfer_num"));
                    }
                }

                //近30天
                if (OnlyDisplay30Days == true)
                {
                    // Compares the truncated creation day with SYSDATE-30. See OnlyDisplay30Days
                    // for how the boundary day falls.
                    sqlStr += string.Format(" AND TRUNC(o.CREATE_DATE)>SYSDATE-30 ");
                }

                // The date range applies to the column picked by DateType: business date, out date
                // or sign date. Either bound may be left empty, and both bounds are inclusive by
                // day.
                if (!(string.IsNullOrEmpty(DateType)))
                {
                    // A DateType other than the three cases adds no date condition, even when
                    // StartTime or EndTime is set.
                    switch (DateType)
                    {
                        case "业务日期":
                            if (StartTime != null)
                            {
                                // The date is written as invariant yyyy-MM-dd text to suit
                                // to_date's 'yyyy-MM-dd'.
                                string start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                parameters.Add(start);
                                // Both bounds compare truncated days and are inclusive. Setting
                                // StartTime and EndTime to the same day returns orders created on
                                // that day only.
                                sqlStr += " and trunc(o .CREATE_DATE)>=to_date(?,'yyyy-MM-dd')";
                            }
                            if (EndTime != null)
                            {
                                string end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                parameters.Add(end);
                                sqlStr += " and trunc(o .CREATE_DATE)<=to_date(?,'yyyy-MM-dd')";
                            }
                            break;
                        // Filters on OUT_DATE. An order with a null out date fails the comparison,
                        // so it drops out whenever either bound is set.
                        case "出库日期":
                            if (StartTime != null)
                            {
                                string start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                parameters.Add(start);
                                sqlStr += " and trunc(o .OUT_DATE)>=to_date(?,'yyyy-MM-dd')";
                            }
                            if (EndTime != null)
                            {
                                string end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                parameters.Add(end);
                                sqlStr += " and trunc(o .OUT_DATE)<=to_date(?,'yyyy-MM-dd')";
                            }
                            break;
                        // Filters on SIGN_DATE. As with out date, orders not yet signed drop out
                        // once a bound is given.
                        case "签收日期":
                            if (StartTime != null)
                            {
                                string start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                parameters.Add(start);
                                sqlStr += " and trunc(o .SIGN_DATE)>=to_date(?,'yyyy-MM-dd')";
                            }
                            if (EndTime != null)
                            {
                                string end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                parameters.Add(end);
                                sqlStr += " and trunc(o .SIGN_DATE)<=to_date(?,'yyyy-MM-dd')";
                            }
                            break;
                    }
                }


                //如果目的地不为空,通过客户下单目的地城市查询(下单来源)
                if (!string.IsNullOrEmpty(Des))
                {
                    // Exact equality: a partially typed destination that matches no o.des value
                    // returns no rows.
                    parameters.Add(Des);
                    sqlStr += " and o.des = ?";
                }

                //对应轨迹
                if (!string.IsNullOrEmpty(TrackName)&& TrackName != Language.Get("Lang.None"))
                {
                    // Single quotes are doubled, so a name containing an apostrophe stays inside
                    // the literal. No value is added to parameters, because the text is inlined.
                    sqlprovide = string.Format(" and a.local_info = '{0}'", TrackName.Replace("'", "''"));
                }

                //如果承运商名称不为空 只通过运输方式表的CODE
                if (!string.IsNullOrEmpty(ExpressName))
                {
                    // Each code gets its own "?" and value. For "X1,X2", code grows to ",?,?" and
                    // Substring(1) leaves "?,?".
                    string[] strs = ExpressCode.Split(',');
                    string code = "";
                    foreach (string codes in strs)
                    {
                        parameters.Add(codes);
                        code = code + ",?";
                    }
                    // Substring(1) drops the leading comma that the loop always adds first.
                    sqlStr += string.Format("and o.express_model_code in ({0}) ", code.Substring(1));
                }

                if (DataStatus != null)
                {
                    // Takes the Value of every ticked status entry. If none are ticked, no status
                    // condition is added.
                    var st = DataStatus.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                    if (st.Count > 0)
                    {
                        //当选择里面包含空时不添加任何条件
                        if (st.Contains(null) == false)
                        {
                            string sta = "";
                            foreach (var s in st)
                            {
                                // One bound value and one "?" per ticked status, in the same
                                // order.
                                parameters.Add(s);
                                sta = sta + ",?";
                            }
                            if (sta.Contains(Language.Get("Lang.None")) == false)
                            {
                                sqlStr += string.Format("and o.status in ({0}) ", sta.Substring(1));
                            }
                        }
                    }
                }

                //外部经办人
                if (!(string.IsNullOrEmpty(Managerment)))
                {
                    // Wrapped in '%'||?||'%', so the value may appear anywhere in the manager
                    // name.
                    parameters.Add(Managerment);
                    sqlStr += string.Format("and o.manager_name like '%'||?||'%'");
                }

                //外部客服
                if (!(string.IsNullOrEmpty(CustomerServicel)))
                {
                    parameters.Add(CustomerServicel);
                    sqlStr += string.Format("and c.service_user_name like '%'||?||'%'");
                }

                //服务商  
                if ((!string.IsNullOrEmpty(ProvideName)))
                {
                    // Same splitting as the carrier codes, so "1,2" becomes "in (?,?)" with the
                    // values "1" and "2".
                    string[] strs = ProvideId.Split(',');
                    string provide = "";
                    foreach (string codes in strs)
                    {
                        parameters.Add(codes);
                        provide = provide + ",?";
                    }
                    sqlStr += string.Format("and b.service_provider_id in ({0}) ", provide.Substring(1));
                }

                //入驻机构（代理商）
                if (!string.IsNullOrEmpty(InSite) && InSite != Language.Get("Lang.None"))
                {
                    // Exact match on the organization name joined through the creating user.
                    parameters.Add(InSite);
                    sqlStr += string.Format("and s.name  =? ");
                }

                // Paging window handed to SqlUtils.ConvertSql. "1" starts again from the first
                // page using PageCount as the upper bound. "2" moves the window on by 5000 rows:
                // the old upper bound becomes the new lower bound.
                if (type == "1")
                {
                    // Starting again: with PageCount 5000, RowsStart becomes 5000 and RowsEnd 0,
                    // and both are handed to SqlUtils.ConvertSql.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                if (type == "2")
                {
                    // Continuing from the reload above, the first scroll sets RowsEnd 5000 and
                    // RowsStart 10000, and the next scroll sets 10000 and 15000. Scrolling before
                    // any reload steps on from whatever PageArgument already holds.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }

                //取业务数据
                string sql = SqlUtils.ConvertSql(string.Format(@"
                                                                select tmp.*,
                                                                       decode(tmp.status, 30, 0, 50, 0, 60, 0, ceil(sysdate - a.time)) days,
                                                                       a.time,
                                                                       a.location,
                                                                       a.info,
                                                                       a.local_info,
                                                                       lo.request_time,
                                                                       lo.result,
                                                                       lo.status request_status
                                                                  from (select *
                                                                          from (select o.status,
                                                                                       o.id,
                                                                                       o.client_id,
                                                                                       o.waybill_num,
                                                                                       o.transfer_num,
                                                                                       o.weight,
                                                                                       o.scale_weight,
                                                                                       o.out_date,
                                                                                       o.create_date,
                                                                                       o.create_user,
                                                                                       o.memo1,
                                                                                       o.memo3,
                                                                                       o.memo2,
                                                                                       o.memo4,
                                                                                       o.memo5,
                                                                                       o.oper_memo,
                                                                                       o.manager_name,
                                                                                       s.name              site_name,
                                                                                       m.name              express_name,
                                                                                       b.                  name provider_name,
                                                                                       o.des,
                                                                                       c.                  name client_name,
                                                                                       c.service_user_name
                                                                                  from t_order o,
                                                                                       (select o.name, t.account
                                                                                          from t_user t, t_organization o
                                                                                         where t.organization_id = o.id) s,
                                                                                       t_express_model m,
                                                                                       (select *
                                                                                          from t_client c
                                                                                         where upper(c.feature) != upper('test')
                                                                                            or c.feature is null) c,
                                                                                       (select p . name, p.id service_provider_id, t . id
                                                                                          from t_service_type t, t_service_provider p
                                                                                         where t.service_provider_id = p . id) b
                                                                                 where o.create_user = s.account(+)
                                                                                   and o.express_model_code = m.code(+)
                                                                                   and o.client_id = c.id(+)
                                                                                   and o.service_type_id = b.id(+) {0}
                                                                                 order by o.id desc)
                                                                         where 1 = 1) tmp,
                                                                       (select *
                                                                          from (select /*+ index(aa IX_TRACK_LOG_WAYBILLNUM) */
                                                                                 request_time,
                                                                                 result,
                                                                                 status,
                                                                                 waybill_num,
                                                                                 row_number() over(partition by waybill_num order by request_time desc) rn
                                                                                  from t_tracking_log aa)
                                                                         where rn = 1) lo,
                                                                       (select *
                                                                          from (select /*+ index(ot IX_TRACKING_ITEM_ORDERID) */
                                                                                 ot. id,
                                                                                 ot.order_id,
                                                                                 ot.time,
                                                                                 ot.location,
                                                                                 ot.local_info,
                                                                                 ot.info,
                                                                                 row_number() over(partition by ot.order_id order by ot.time desc) rn
                                                                                  from t_tracking_item ot)
                                                                         where rn = 1) a
                                                                 where tmp.waybill_num = lo.waybill_num(+)
                                                                   and tmp.id = a.order_id(+) {1}", sqlStr, sqlprovide), PageArgument.RowsStart, PageArgument.RowsEnd);

                // The statement sorts orders newest id first (tmp). It joins lo, the newest
                // t_tracking_log row per waybill, and a, the newest t_tracking_item per order,
                // each picked by row_number() = 1 and outer-joined so that untracked orders still
                // appear with null track columns. Clients whose feature is 'test' in any case are
                // left out of the client set, and a null feature is kept. DAYS is 0 for status 30,
                // 50 or 60, otherwise ceil(sysdate - a.time); for example, a newest track 2.3 days
                // old gives 3.
                if (!String.IsNullOrEmpty(sql))
                {
                    // BackgroundWorker keeps the UI responsive during the query, and its completed
                    // event returns to the UI thread to update the bound table.
                    BackgroundWorker worker = new BackgroundWorker();
                    // Runs on a thread-pool thread, so the bound table is touched only through the
                    // dispatcher.
                    worker.DoWork += (sender, e) =>
                        {
                            try
                            {
                                if (type == "1")
                                {
                                    // A refresh empties the current rows before fetching.
                                    // Otherwise the total shown while loading would still count
                                    // the old rows.
                                    Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));//刷新时清除数据，否则COUNT不对
                                }
                                // Raised from the worker thread. The completed handler clears it
                                // on the UI thread in every case.
                                IsLoading = true;
                                // This runs on a worker thread. If the query throws, e.Result
                                // stays null, so the completed handler leaves the grid as it is
                                // and only clears IsLoading.
                                DataTable dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                                // The fetched table goes back through e.Result, so the grid is
                                // changed only in the completed handler.
                                e.Result = dt;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                        };
                    // This runs back on the UI thread. A refresh ("1") replaces the grid. A scroll
                    // ("2") appends the new rows' values to the existing table, so both tables
                    // must keep the same column order. TotalCount is always recomputed from the
                    // rows now held, not from the query.
                    worker.RunWorkerCompleted += (sender, e) =>
                        {
                            // e.Result is null when DoWork threw or returned early. The cast then
                            // yields null and the grid is left unchanged.
                            DataTable dt = (DataTable)e.Result;
                            if (dt != null)
                            {
                                if (type == "1")
                                {
                                    DataTable = dt;
                                }
                                if (type == "2")//滚动
                                {
                                    foreach (DataRow item in dt.Rows)
                                    {
                                        // Appending by ItemArray copies values by position, so the
                                        // fetched table must keep the grid's column order and
                                        // count. Otherwise the values land in the wrong columns or
                                        // the add throws.
                                        DataTable.Rows.Add(item.ItemArray);
                                    }
                                }
                                // Counts the rows now held after a reload or an append.
                                TotalCount = DataTable.Rows.Count;
                            }
                            IsLoading = false;
                        };

                    // Returns at once. The grid updates later in RunWorkerCompleted, so code after
                    // a Query call cannot rely on the new rows.
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the tracking window for the current row's order ID as a modal dialog.
        /// </summary>
        public void Track()
        {
            // The ID column is converted to a nullable int and handed to the tracking window's
            // view model before it is shown.
            int? oid = null;
            //判断是否选中行
            if (Row != null)
            {
                //打开弹窗订单详情              
                oid = Converter.Convert<int?>(Row["ID"]);
                OrderTrackingWindow wind = new OrderTrackingWindow();
                (wind.DataContext as OrderTrackingViewModel).Id = oid;
                // Modal. The grid is not reloaded when the window closes.
                wind.ShowDialog();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 账户详情
        /// </summary>
        public void ShowPayInfo()
        {
            // Without a current row there is no CLIENT_ID to pass, so the method stops after the
            // message.
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            try
            {
                // The pay-info window is keyed by the row's CLIENT_ID, not by the order.
                OrderPayInfoWindow wind = new OrderPayInfoWindow();
                (wind.DataContext as Primary.ViewModels.CS.OrderPayInfoWindowViewModel).ClientId = Converter.Convert<int?>(Row["CLIENT_ID"]);
                wind.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 获取轨迹
        /// </summary>
        public void GetTrack()
        {
            try
            {
                // A null table means no query has run yet, so there are no rows to tick.
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Requests fresh tracking for the ticked rows by waybill number. The body is a
                // JSON array of {"id": waybill} objects, and the timeout is 300000 ms (5 minutes).
                // Success only means the request was accepted, not that tracking has arrived.
                var ids = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                if (ids.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var parameters = new List<object>();
                // Each waybill becomes its own {"id": waybill} object. Duplicate waybills in the
                // grid are sent once per row.
                foreach (string id in ids)
                {
                    var dic = new Dictionary<string, object>();
                    dic.Add("id", id.ToString());
                    parameters.Add(dic);
                }
                var data = JsonConvert.SerializeObject(parameters);
                var info = DataRequest.Post<object>("/tracking/waybillNum", data, 300000,true);
                // Only the exact status "success" counts as sent. Any other status shows the
                // failure text followed by the server's message.
                if (info.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.InstructionSent"));
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.InstructionSentFail") + info.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 补录
        /// </summary>
        public void BulkAdd()
        {
            // Ticked waybills are joined with "\r\n" after each one. For example, two rows W1 and
            // W2 give "W1\r\nW2\r\n", which prefills the bulk-add window.
            string num = "";
            if (DataTable != null)
            {
                var ids = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                if (ids.Count > 0)
                {
                    foreach (string id in ids)
                    {
                        num = num + id + "\r\n";
                    }
                }
            }

            // The window opens even when no rows are ticked or no query has run, and then starts
            // with empty text.
            BulkAddTrackWindow wind = new BulkAddTrackWindow();
            (wind.DataContext as Primary.ViewModels.CS.BulkAddTrackViewModel).WaybillNum = num;
            bool? isOk = wind.ShowDialog();
            // Only a true dialog result reloads the grid from its first window. Cancelling leaves
            // it as it was.
            if (isOk == true)
            {
                Query("1");
            }
        }

        /// <summary>
        /// 选择轨迹
        /// </summary>
        public void SelectTrack()
        {
            try
            {
                // An empty TrackName restores the full list and skips the loop. A null TrackName
                // throws here, and the catch below restores the full list too.
                if((string.IsNullOrEmpty(TrackName.ToString())))
                {
                    DataTrack = SaveTrack;
                }
                // Each pass reassigns DataTrack, so only the last character decides between name
                // and code filtering. A name filter is used when that character lies in
                // 0x4E00–0x9FBB.
                char[] sen = TrackName.ToCharArray();
                for (int i=0;i<sen.Length;i++)
                {
                    if (sen[i] >= 0x4e00 && sen[i] <= 0x9fbb)//返回的是布尔值
                    {
                        // Filters the full track table by its name column with a LIKE pattern and
                        // copies the result into a new table.
                        DataTrack = new DataView(SaveTrack, string.Format("name like '%{0}%'", TrackName), "", DataViewRowState.CurrentRows).ToTable();
                    }
                    else
                    {
                        // Filters by the code column, with the typed text upper-cased first.
                        DataTrack = new DataView(SaveTrack, string.Format("code like '%{0}%'", TrackName.ToUpper().ToString()), "", DataViewRowState.CurrentRows).ToTable();
                    }
                    // Opens the dropdown after each filter so the matches show while typing.
                    IsDropDownOpenTrack = true;
                }
            }
            catch (Exception)
            {
                // Any failure while filtering falls back to the full track list instead of showing
                // an error.
                DataTrack = SaveTrack;
            }
        }
        /// <summary>
        /// 承运商
        /// </summary>
        public void Express()
        {
            // Modal picker. Only a true result copies its code and name into the filter.
            ExpressModelSelectedWindow wind = new ExpressModelSelectedWindow();
            bool? isOk = wind.ShowDialog();
            if (isOk == true)
            {
                try
                {
                    // Code and name come from the same picker view model, so they stay in step for
                    // Query's split.
                    ExpressCode = (wind.DataContext as Primary.ViewModels.WIN.ExpressModelSelectedViewModel).ResultCode;
                    ExpressName = (wind.DataContext as Primary.ViewModels.WIN.ExpressModelSelectedViewModel).ResultName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// 服务商
        /// </summary>
        public void ServiceProvider()
        {
            // Modal picker. A true result copies both the comma-separated ids and the display
            // name.
            ServiceProviderSelectedWindow wind = new ServiceProviderSelectedWindow();
            bool? isOk = wind.ShowDialog();
            if (isOk == true)
            {
                try
                {
                    ProvideId = (wind.DataContext as Primary.ViewModels.WIN.ServiceProviderSelectedViewModel).ResultId;
                    ProvideName = (wind.DataContext as Primary.ViewModels.WIN.ServiceProviderSelectedViewModel).ResultName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Filters destination suggestions as the user types. A character in the CJK range
        /// 0x4E00–0x9FBB matches on Name; anything else matches on the upper-cased, trimmed Code.
        /// The loop reassigns DesList for each character, so the last character typed decides which
        /// field is used. An empty Des restores the full list.
        /// </summary>
        private void SelectDes()
        {
            try
            {
                // A null Des throws here. Unlike SelectTrack, the catch below shows the error in a
                // message box.
                if ((string.IsNullOrEmpty(Des.ToString())))
                {
                    DesList = SaveDes;
                }
                char[] sen = Des.ToCharArray();
                for (int i = 0; i < sen.Length; i++)
                {
                    if (sen[i] >= 0x4e00 && sen[i] <= 0x9fbb)//返回的是布尔值
                    {
                        // Name matching uses the text as typed, so the case must match.
                        DesList = SaveDes.Where(p => p.Name.Contains(Des)).ToList();
                    }
                    else
                    {
                        // Code matching upper-cases and trims the text, and skips destinations
                        // whose Code is null or empty.
                        DesList = SaveDes.Where(P => !(string.IsNullOrEmpty(P.Code)) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                    }
                    // Opens the suggestion dropdown after each filter pass.
                    IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 修改订单
        /// </summary>
        public void OrderInfo()
        {

            string num = "";
            int? cid = null;
            int? id = null;
            // ID and CLIENT_ID are converted to nullable ints, and all three values go to the
            // editing window's view model before it opens.
            if (Row != null)
            {
                // A null waybill number is passed on as an empty string.
                id = Converter.Convert<int?>(Row["ID"]);
                cid = Converter.Convert<int?>(Row["CLIENT_ID"]);
                num = Row["WAYBILL_NUM"] == null ? "" : Row["WAYBILL_NUM"].ToString();
                OrderEditingWindow wind = new OrderEditingWindow();
                (wind.DataContext as OrderEditingViewModel).Id = id;
                (wind.DataContext as OrderEditingViewModel).Num = num;
                (wind.DataContext as OrderEditingViewModel).ClientId = cid;
                // Modal. The grid is not reloaded afterwards, so edits show only after the next
                // query.
                wind.ShowDialog();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 客户
        /// </summary>
        public void Client()
        {
            // Client name and id are replaced only when the picker returns true. The query filters
            // by name, not id.
            ClientSelectWindow wind = new ClientSelectWindow();
            // The client picker itself exposes ClientId and ClientName, which are read only on a
            // true result.
            bool? isOk = wind.ShowDialog();
            if (isOk == true)
            {
                ClientId = wind.ClientId;
                ClientName = wind.ClientName;
            }
        }

        public void RemoveSelectedItem()
        {
            // Set before the worker starts, so the busy state shows at once. The completed handler
            // clears it even when nothing was removed.
            IsLoading = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
               {
                   try
                   {
                       // Returning here leaves e.Result null, so the completed handler only clears
                       // IsLoading.
                       if (DataTable == null)
                       {
                           MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                           return;
                       }
                       // The selected rows are collected into a list first because removing rows
                       // while enumerating the table itself would throw.
                       var table = DataTable.Copy();
                       // Rows are picked from the copy, so Remove below acts on rows that belong
                       // to that table.
                       var len = table.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                       foreach (var r in len)
                       {
                           table.Rows.Remove(r);
                       }
                       // Copying through DefaultView produces a new table holding only the
                       // remaining rows, which is then swapped in on the UI thread.
                       e.Result = table.DefaultView.ToTable();
                   }
                   catch (Exception ex)
                   {
                       MessageBox.Show(ex.Message);
                   }
               };
            // Back on the UI thread: the reduced table replaces the grid and the count follows it.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                DataTable dt = (DataTable)e.Result;
                if (dt != null)
                {
                    DataTable = dt;
                    TotalCount = DataTable.Rows.Count;
                }
                IsLoading = false;
            };
            // Returns at once. The grid changes only when the worker completes.
            worker.RunWorkerAsync();
        }

        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Runs synchronously on the UI thread. Ticking no rows leaves an empty table with
                // the same columns.
                var rowlie = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dr = new DataTable();
                // Clone copies the columns but no rows, so the selected rows' values can be added
                // to the new table in the same column order.
                dr = DataTable.Clone();
                foreach (var row in rowlie)
                {
                    dr.Rows.Add(row.ItemArray);
                }
                // The grid now shows only the ticked rows, and TotalCount is set from them.
                DataTable = dr;
                TotalCount = DataTable.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores a copy of the ticked rows for Return() to bring back later. The grid itself is
        /// not changed.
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
                // Ticking no rows gives an empty table. The SaveData setter then leaves the panel
                // hidden, but the stored selection is still replaced.
                var rowlie = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dr = new DataTable();
                dr = DataTable.Clone();
                foreach (var row in rowlie)
                {
                    dr.Rows.Add(row.ItemArray);
                }
                // SaveData becomes a new table of its own, so later changes to the grid's table do
                // not reach it.
                SaveData = dr;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Restores the saved selection and hides its panel. If nothing was saved, the exception is
        /// caught and shown after DataTable has already been set to null.
        /// </summary>
        public void Return()
        {
            try
            {
                // After this, the grid and SaveData refer to the same table object. Rows appended
                // by a later scroll query therefore also land in SaveData.
                DataTable = SaveData;
                Visible = "Collapsed";
                // Counts the restored rows.
                TotalCount = DataTable.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Export needs a grid with rows. The column list comes from the saved layout for that
        /// grid, or from a fixed default list when none is saved.
        /// </summary>
        public void Export(DataGrid grid)
        {
            //没有数据不让它弹出导出窗口
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Uses the column layout saved for this grid (looked up by its ColumnManager id) so
            // the export matches what the user arranged. The state column is exported from STATUS
            // through ResourceUtils, so the file gets the status name rather than the code.
            string id = (string)grid.GetValue(ColumnManager.IdProperty);
            // A null settings object, a grid without a ColumnManager id or an id with no saved
            // entry all leave Stemp empty, which leads to the default columns below.
            ColumnSettingModel temp = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> Stemp = new List<Column>();
            if (temp != null && id != null && temp.Setting.ContainsKey(id))
            {
                Stemp = temp.Setting[id];
            }
            List<ExcelGridTextColumn> excelColumns = new List<ExcelGridTextColumn>();
            foreach (Column info in Stemp)
            {
                //导出单独处理订单状态,表格上热序值都是右键设置的名称
                if (info.Header.Equals(Language.Get("Lang.State")))
                {
                    //status orderStatus里面Path字段写的是STATUS
                    excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS",
                         new ExcelGridConverter((value) =>
                         {
                             // ResourceUtils turns the stored status code into the status name for
                             // the exported file.
                             return ResourceUtils.Status("Order", value);
                         })));
                }
                else
                {
                    // Every other saved column is exported with its saved header and binding path,
                    // in the saved order.
                    excelColumns.Add(new ExcelGridTextColumn(info.Header, info.Path));
                }
            }

            // With no saved layout, ticked rows are required and a fixed default column list is
            // used. The whole DataTable is still passed as the export source.
            if (excelColumns.Count.Equals(0))
            {
                // The default layout needs at least one ticked row. Rows whose IsSelected text is
                // not "True" or "False" make bool.Parse throw.
                var rows = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (rows == null || rows.Count() == 0)
                {
                    MessageBox.Show(Language.Get("Lang.SelectExportData"));
                    return;
                }

                //订单轨迹，停留天数=当前日期-最近一次有轨迹的日期，如果订单为拒收、签收、取消则停留天数为0
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.NumberOfdaysOfStagnation"), "DAYS"));
                // The default list starts with DAYS, the days since the newest track, which the
                // query sets to 0 for status 30, 50 or 60.
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS",                                 
                     new ExcelGridConverter((value) =>
                     {
                         return ResourceUtils.Status("Order", value);
                     })));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CliendId"), "CLIENT_ID"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.BusinessDate"), "CREATE_DATE"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "WEIGHT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weighing"), "SCALE_WEIGHT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Operator"), "CREATE_USER"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CheckInSite"), "SITE_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESS_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceProvider"), "PROVIDER_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                //最后追踪时间，最新轨迹中的时间，没有轨迹则为空
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LastUpdateTime"), "TIME"));
                //最后追踪时间，最新轨迹中的地点，没有轨迹则为空
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LastUpdatedLocation"), "LOCATION"));
                //最后追踪时间，最新轨迹中的信息，没有轨迹则为空
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackInformation"), "INFO"));
                //最后追踪时间，最新轨迹中的本地化信息，没有轨迹则为空
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackLocalInformation"), "LOCAL_INFO"));
                //追踪记录请求时间，最后追踪请求时间
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RequestTime"), "REQUEST_TIME"));
                // The operation memo and the five memo columns close the default list in fixed
                // order.
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperationMemo"), "OPER_MEMO"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "MEMO1"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "MEMO2"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "MEMO3"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "MEMO4"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "MEMO5"));
            }
            #region
            // Shown modeless, so the user can keep working while the export window is open.
            ExportWindow dialog = new ExportWindow();
            (dialog.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
            (dialog.DataContext as Controls.ViewModels.ExportViewModel).Columns = excelColumns;
            (dialog.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.OrderTrack");
            // The export view model receives the current DataTable, the chosen columns and the
            // localized order-track title as its name.
            dialog.Show();
            #endregion
        }
        #endregion
    }
}
