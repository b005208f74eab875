/*
 * Searches outbound orders, each joined with its newest tracking record, and lets the user filter,
 * tick, narrow, snapshot, export and re-track the rows. Loaded stores the Oracle query template.
 * Query fills the template's {0} slot with filter text built from the bound properties, and
 * collects the positional '?' values in the shared parameters list in the same order the markers
 * appear. The query runs on a BackgroundWorker, and its completion handler either replaces
 * DataList (type "1") or appends the next page (type "2"). The row actions read DataList's
 * IsSelected column, and an edited row is reloaded on its own by ID through RefreshRow.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.WarehouseManage;
using Primary.Views.Common;
using Primary.Views.WIN;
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
using Converter = Core.Proxy.Converter;

namespace Primary.ViewModels.CustomerManage
{
    /// <summary>
    /// Inherits NotificationObject, so each bound setter below stores its value and then raises
    /// PropertyChanged with a property name string; every command handler works on these shared
    /// properties rather than on arguments.
    /// </summary>
    class OrderTrackManagePageViewModel : NotificationObject
    {
        /// <summary>
        /// Query template with two format slots: {0} receives the filter text and {1} the ORDER BY
        /// clause. It is assigned only in Loaded, so it is null until the page has loaded.
        /// </summary>
        private string BaseSql;
        /// <summary>
        /// Goes into the {1} slot of BaseSql so the most recently created orders come first.
        /// </summary>
        private string BaseSqlOrder;
        /// <summary>
        /// 查询条件格式
        /// </summary>
        private string _selectionFormat;
        /// <summary>
        /// 查询语句
        /// </summary>
        private string _querySql;
        /// <summary>
        /// 查询条数
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// 查询起始页
        /// </summary>
        private int _pageCount;

        /// <summary>
        /// 仅查询30天内
        /// </summary>
        private bool? _OnlyDisplay30Days = true;

        /// <summary>
        /// 总金额
        /// </summary>
        private double? _totalMoney = 0;

        /// <summary>
        /// 总重量
        /// </summary>
        private double? _tatalWeight = 0;

        /// <summary>
        /// 经办人
        /// </summary>
        private string _handlePerson;

        /// <summary>
        /// 最新轨迹
        /// </summary>
        private DataTable _trackData;

        /// <summary>
        /// Text form of the chosen track states, kept in step by the SelectValue setter, which
        /// joins the values with CRLF.
        /// </summary>
        private string _selectTrackStr;
        /// <summary>
        /// Track texts picked in the selection window; Query binds each one as its own parameter.
        /// </summary>
        private List<string> _SelectValue;
        /// <summary>
        /// Row count of DataList stored as a double; the DataList setter writes it each time the
        /// table is assigned.
        /// </summary>
        private double _totalOrder;

        private string _distributeProvider;

        /// <summary>
        /// 滞留天数保存数据源
        /// </summary>
        private DataTable _saveData;

        /// <summary>
        /// Holds a Visibility name as text so it can bind directly. The SaveData setter switches it
        /// to "Visible" and Return switches it back to "Collapsed".
        /// </summary>
        private string _visible = "Collapsed";
        /// <summary>
        /// 滞留天数
        /// </summary>
        private string _stagnationDay;

        /// <summary>
        /// Channel choices; the Value of each ticked entry becomes one bound m.code value in Query.
        /// </summary>
        public List<StringEntry> _channelList;
        /// <summary>
        /// Outbound status choices; the Values of ticked entries are matched with t.STATUS IN (...)
        /// in Query.
        /// </summary>
        private List<IntEntry> _dataStatus;

        /// <summary>
        /// 最新轨迹状态
        /// </summary>
        private List<StringEntry> _trackList;

        /// <summary>
        /// Label of the time toggle. TimeTexCilck cycles it, and Query compares it with the same
        /// localized strings to choose the date column, so a label that matches none of them leaves
        /// the date range unused.
        /// </summary>
        private string _time = Language.Get("Lang.CreationTime");

        #region 属性绑定数据

        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNum;

        /// <summary>
        /// 数据集合
        /// </summary>
        private DataTable _dataList;

        /// <summary>
        /// 选中行
        /// </summary>
        private DataRowView _row;

        /// <summary>
        /// 选中的行索引
        /// </summary>
        private int? _selectedIndex;

        /// <summary>
        /// 查询加载
        /// </summary>
        private bool? _isLoading = false;

        /// <summary>
        /// 客户名称
        /// </summary>
        private string _ClientName;

        /// <summary>
        /// Label of the number toggle; its value decides which number columns Query searches for
        /// the entered waybill lines.
        /// </summary>
        private string text = Language.Get("Lang.Number");
        #endregion 属性绑定数据

        #region 查询参数

        /// <summary>
        /// 仓库代码
        /// </summary>
        private string _Depot;

        /// <summary>
        /// 渠道代码
        /// </summary>
        private string _Channel;

        /// <summary>
        /// 状态
        /// </summary>
        private int? _status;

        /// <summary>
        /// 发件时间
        /// </summary>
        private DateTime? _startTime;

        /// <summary>
        /// 终止时间
        /// </summary>
        private DateTime? _endTime;

        #endregion 查询参数

        #region 注册命令

        /// <summary>
        /// 单号类型切换
        /// </summary>
        public DelegateCommand NumCommand
        {
            get; private set;
        }

        /// <summary>
        /// 时间类型切换
        /// </summary>
        public DelegateCommand TimeTextClickCommad
        {
            get; private set;
        }

        /// <summary>
        /// 客户选择
        /// </summary>
        public DelegateCommand ClientCommand
        {
            get; set;
        }

        /// <summary>
        /// 加载事件
        /// </summary>
        public DelegateCommand LoadedCommand { get; set; }

        /// <summary>
        /// 卸载事件
        /// </summary>
        public DelegateCommand UnLoadedCommand { get; set; }

        /// <summary>
        /// 刷新事件
        /// </summary>
        public DelegateCommand RefreshCommand { get; set; }

        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        /// <summary>
        /// 每行双击事件
        /// </summary>
        public DelegateCommand RowDoubleClickCommand { get; set; }

        /// <summary>
        /// 搜索命令
        /// </summary>
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// 导出命令
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }

        /// <summary>
        /// 菜单命令
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }

        /// <summary>
        /// 清除命令
        /// </summary>
        public DelegateCommand ClearCommand { get; private set; }

        /// <summary>
        /// 轨迹命令
        /// </summary>
        public DelegateCommand TravelCommand { get; private set; }

        /// <summary>
        /// 保存已选中命令
        /// </summary>
        public DelegateCommand SaveSelectedCommand { get; private set; }

        /// <summary>
        /// 返回命令
        /// </summary>
        public DelegateCommand ReturnCommand { get; private set; }

        /// <summary>
        /// 仅保留已选中命令
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        /// <summary>
        /// 移除已选中命令
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        #endregion 注册命令

        #region 属性

        /// <summary>
        /// 查询条件格式
        /// </summary>
        public string SelectionFormat { get => _selectionFormat; set { _selectionFormat = value; this.RaisePropertyChanged("SelectionFormat"); } }

        /// <summary>
        /// 查询语句
        /// </summary>
        public string QuerySql { get => _querySql; set { _querySql = value; this.RaisePropertyChanged("QuerySql"); } }

        /// <summary>
        /// 查询条数
        /// </summary>
        public int TotalCount { get => _totalCount; set { _totalCount = value; this.RaisePropertyChanged("TotalCount"); } }

        /// <summary>
        /// 查询起始页
        /// </summary>
        public int PageCount { get => _pageCount; set { _pageCount = value; this.RaisePropertyChanged("PageCount"); } }

        /// <summary>
        /// 仅查询30天内数据
        /// </summary>
        public bool? OnlyDisplay30Days { get => _OnlyDisplay30Days; set { _OnlyDisplay30Days = value; this.RaisePropertyChanged("OnlyDisplay30Days"); } }

        /// <summary>
        /// 最新轨迹
        /// </summary>
        public DataTable TrackData { get => _trackData; set { _trackData = value; this.RaisePropertyChanged("TrackData"); } }

        public string SelectTrackStr { get => _selectTrackStr; set { _selectTrackStr = value; this.RaisePropertyChanged("SelectTrackStr"); } }
        /// <summary>
        /// Assigning a list also rewrites SelectTrackStr, so the joined text always mirrors the
        /// last assigned list. The list must be non-null because string.Join needs a sequence.
        /// </summary>
        public List<string> SelectValue { get => _SelectValue; set { _SelectValue = value; SelectTrackStr = string.Join("\r\n", _SelectValue); this.RaisePropertyChanged("SelectValue"); } }

        /// <summary>
        /// 总金额
        /// </summary>
        public double? TotalMoney { get => _totalMoney; set { _totalMoney = value; this.RaisePropertyChanged("TotalMoney"); } }

        /// <summary>
        /// 重量
        /// </summary>
        public double? TatalWeight { get => _tatalWeight; set { _tatalWeight = value; this.RaisePropertyChanged("TatalWeight"); } }

        /// <summary>
        /// 总订单数
        /// </summary>
        public double TotalOrder { get => _totalOrder; set { _totalOrder = value; this.RaisePropertyChanged("TotalOrder"); } }

        /// <summary>
        /// 经办人
        /// </summary>
        public string HandlePerson { get => _handlePerson; set { _handlePerson = value; this.RaisePropertyChanged("HandlePerson"); } }

        /// <summary>
        /// Compared for equality with t.distribute_provider in Query; null or empty adds no
        /// condition.
        /// </summary>
        public string DistributeProvider { get => _distributeProvider; set { _distributeProvider = value; this.RaisePropertyChanged("DistributeProvider"); } }

        /// <summary>
        /// 控制控件是否显示
        /// </summary>
        public string Visible { get => _visible; set { _visible = value; this.RaisePropertyChanged("Visible"); } }

        /// <summary>
        /// 滞留天数数据源
        /// </summary>
        public DataTable SaveData { get => _saveData; set { _saveData = value; if (_saveData != null && _saveData.Rows.Count > 0) { _visible = "Visible"; this.RaisePropertyChanged("Visible"); } this.RaisePropertyChanged("SaveData"); } }

        /// <summary>
        /// 滞留天数
        /// </summary>
        public string StagnationDay { get => _stagnationDay; set { _stagnationDay = value; this.RaisePropertyChanged("StagnationDay"); } }

        /// <summary>
        /// Setting these lists replaces the bound choices, whereas Clear unticks the existing
        /// entries in place.
        /// </summary>
        public List<StringEntry> ChannelList { get => _channelList; set { _channelList = value; RaisePropertyChanged("ChannelList"); } }
        public List<IntEntry> DataStatus { get => _dataStatus; set { _dataStatus = value; RaisePropertyChanged("dataStatus"); } }

        /// <summary>
        /// 最新轨迹状态
        /// </summary>
        public List<StringEntry> TrackList { get => _trackList; set { _trackList = value; RaisePropertyChanged("TrackList"); } }

        /// <summary>
        /// 运单编码
        /// </summary>
        public string WaybillNum { get => _waybillNum; set { _waybillNum = value; this.RaisePropertyChanged("WaybillNum"); } }

        public string Time { get => _time; set { _time = value; this.RaisePropertyChanged("Time"); } }

        /// <summary>
        /// 数据集合
        /// </summary>
        public DataTable DataList { get => _dataList; set { _dataList = value; TotalOrder = _dataList.Rows.Count; this.RaisePropertyChanged("DataList"); } }

        /// <summary>
        /// 选中的行
        /// </summary>
        public DataRowView Row { get => _row; set { _row = value; this.RaisePropertyChanged("Row"); } }

        /// <summary>
        /// 选择当前行
        /// </summary>
        public int? SelectedIndex { get => _selectedIndex; set { _selectedIndex = value; this.RaisePropertyChanged("SelectedIndex"); } }

        /// <summary>
        /// Set true on the worker just before the query runs, and false in the completion handler,
        /// including after a failed query.
        /// </summary>
        public bool? IsLoading { get => _isLoading; set { _isLoading = value; this.RaisePropertyChanged("IsLoading"); } }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName { get => _ClientName; set { _ClientName = value; RaisePropertyChanged("ClientName"); } }

        public string Text { get => text; set { text = value; RaisePropertyChanged("Text"); } }

        #endregion 属性
        /// <summary>
        /// 仓库代码
        /// </summary>
        public string Depot { get => _Depot; set { _Depot = value; RaisePropertyChanged("Depot"); } }

        /// <summary>
        /// 渠道代码
        /// </summary>
        public string Channel { get => _Channel; set { _Channel = value; RaisePropertyChanged("Channel"); } }

        /// <summary>
        /// 状态
        /// </summary>
        public int? Status { get => _status; set { _status = value; RaisePropertyChanged("Status"); } }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? StartTime { get => _startTime; set { _startTime = value; RaisePropertyChanged("StartTime"); } }

        /// <summary>
        /// 截止时间
        /// </summary>
        public DateTime? EndTime { get => _endTime; set { _endTime = value; RaisePropertyChanged("EndTime"); } }

        #region 菜单权限

        /// <summary>
        /// 権限
        /// </summary>
        private MenuPermition _permition = new MenuPermition();

        /// <summary>
        /// Holds menu-item visibility for permission checks. ModVisible starts Collapsed and only
        /// MenuInit sets it to Visible.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            public Visibility ModVisible { get { return _modVisibleVisibility; } set { _modVisibleVisibility = value; this.RaisePropertyChanged("ModVisible"); } }
            private Visibility _modVisibleVisibility = Visibility.Collapsed;

        }

        public MenuPermition Permition { get => _permition; set { _permition = value; this.RaisePropertyChanged("Permition"); } }

        #endregion 菜单权限

        /// <summary>
        /// Wires each command to its handler. The two choice lists are filled here, with Optional =
        /// true, so Clear and Query can enumerate them from the start.
        /// </summary>
        public OrderTrackManagePageViewModel()
        {
            NumCommand = new DelegateCommand(NumTextClick);
            TimeTextClickCommad = new DelegateCommand(TimeTexCilck);
            ExportCommand = new DelegateCommand<DataGrid>(this.Export);
            ClearCommand = new DelegateCommand(Clear);
            TravelCommand = new DelegateCommand(Travels);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            MenuCommand = new DelegateCommand<string>(Menu);
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = new Action<string>(Search);
            ClientCommand = new DelegateCommand(Client);
            DataStatus = new EnumProvider() { Optional = true }.OutboundStatus;
            ChannelList = new DynamicDataProvider() { Optional = true }.ChannelList;
        }

        /// <summary>
        /// Builds the export column list from the grid's saved column settings, keyed by the grid's
        /// ColumnManager id, and falls back to a fixed full column list when nothing is saved for
        /// that grid.
        /// </summary>
        private void Export(DataGrid grid)
        {
            string id = (string)grid.GetValue(ColumnManager.IdProperty);
            var setting = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            // Any of three cases leaves columns empty and leads to the fallback list: no saved
            // settings, a grid without an id, or an id that was never saved.
            if (setting != null && id != null && setting.Setting.ContainsKey(id))
            {
                columns = setting.Setting[id];
            }

            var list = new List<ExcelGridTextColumn>();
            foreach (var item in columns)
            {
                // The status column is recognised by its localized header text, not its path, and
                // is exported through the OutboundStatus enum resource so status codes become
                // readable names.
                if (item.Header.Equals(Language.Get("Lang.State")))
                {
                    list.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value => ResourceUtils.Enum("OutboundStatus", value)));

                }
                else
                    list.Add(new ExcelGridTextColumn(item.Header, item.Path));
            }
            // Reached only when no saved layout produced columns. The paths here are the
            // upper-case result column names of BaseSql, including the aliases days, modelname,
            // clientname and track_source.
            if (list.Count.Equals(0))
            {
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.NumberOfdaysOfStagnation"), "DAYS"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value => ResourceUtils.Enum("OutboundStatus", value)));

                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderAmount"), "AMOUNT"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ShipFee"), "SHIP_FEE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Insuraned"), "INSURANCE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.OtherFee"), "OTHER_FEE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFER_NO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientMemo"), "MEMO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.OPER_MEMO"), "OPER_MEMO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationDate"), "CREATE_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.OUT_DATE"), "OUT_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.SIGN_DATE"), "SIGN_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.MODIFY_DATE"), "MODIFY_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.RECEIVER_NAME"), "RECEIVER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveAddress"), "RECEIVER_ADDR"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCity"), "RECEIVER_CITY"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePostCode"), "RECEIVER_POSTCODE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveProvince"), "RECEIVER_PROVINCE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCountry"), "RECEIVER_COUNTRY"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePhone"), "RECEIVER_PHONE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientInformation"), "RECEIVER_SMS"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverID"), "RECEIVER_IDNUMBER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverTaxNumber"), "RECEIVER_TAXNUMBER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Source"), "SOURCE")); //订单来源
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.TransshipmentNumber"), "TRANSFER_NUM"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "MEMO1"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "MEMO2"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "MEMO3"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "MEMO4"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "MEMO5"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Channel"), "MODELNAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Client"), "CLIENTNAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackSource"), "TRACK_SOURCE")); //轨迹来源
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackUpdateTime"), "TIME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackLocation"), "LOCATION"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackInformation"), "INFO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackInformation"), "LOCAL_INFO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackLocalInformation"), "LOCAL_INFO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackStandardInformation"), "STANDARD_INFO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackStandardAddress"), "STANDARD_LOCATION"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.LatestTrackNotes"), "TRACK_MEMO"));
            }

            // The export window receives the whole DataList table, not just the rows the grid
            // shows, together with the chosen columns and a localized name.
            var wd = new ExportWindow();
            (wd.DataContext as ExportViewModel).DataSouce = DataList;
            (wd.DataContext as ExportViewModel).Columns = list;
            (wd.DataContext as ExportViewModel).Name = Language.Get("Lang.OutBoundQuery");
            wd.Show();
        }

        /// <summary>
        /// 单号类型切换
        /// </summary>
        public void NumTextClick()
        {
            // Cycles Number → DistributeNumber → MixedNumber → Number by comparing the current
            // label with freshly localized strings; a label that matches none of them stays
            // unchanged.
            try
            {
                if (Text == Language.Get("Lang.Number"))
                {
                    Text = Language.Get("Lang.DistributeNumber");
                }
                else if (Text == Language.Get("Lang.DistributeNumber"))
                {
                    Text = Language.Get("Lang.MixedNumber");
                }
                else if (Text == Language.Get("Lang.MixedNumber"))
                {
                    Text = Language.Get("Lang.Number");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Cycles CreationTime → CheckOutDate → SIGN_DATE → CreationTime; Query maps these labels
        /// to create_date, out_date and sign_date.
        /// </summary>
        private void TimeTexCilck()
        {
            if (Time == Language.Get("Lang.CreationTime"))
            {
                Time = Language.Get("Lang.CheckOutDate");
                return;
            }
            else if (Time == Language.Get("Lang.CheckOutDate"))
            {
                Time = Language.Get("Lang.SIGN_DATE");
                return;
            }
            else if (Time == Language.Get("Lang.SIGN_DATE"))
            {
                Time = Language.Get("Lang.CreationTime");
                return;
            }
        }

        /// <summary>
        /// 清除查询条件
        /// </summary>
        private void Clear()
        {
            // Resets the text, client and date filters. Status, StagnationDay and
            // DistributeProvider are not touched here and still apply to the next Query.
            ClientName = null;
            Depot = null;
            WaybillNum = null;
            Channel = null;
            StartTime = null;
            EndTime = null;
            HandlePerson = null;
            // The empty list goes through the SelectValue setter, which sets SelectTrackStr to an
            // empty string before the next line sets it to null.
            SelectValue = new List<string>();
            SelectTrackStr = null;
            // Choice entries are unticked in place, so the bound controls keep the same item
            // objects.
            DataStatus.ForEach(i => i.IsSelected = false);
            ChannelList.ForEach(i => i.IsSelected = false);
        }

        /// <summary>
        /// Loads the distinct latest-track texts and lets the user pick some of them in a selection
        /// window; the pick becomes SelectValue, which Query turns into a track filter.
        /// </summary>
        private void Travels()
        {
            // The loading window is opened on the UI thread and closed in the completion handler,
            // which runs after DoWork whether or not the query succeeded.
            var load = new LoadingWindow();
            load.Show();
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                // TrackData is filled only on the first call and reused by later clicks for the
                // life of this view model.
                if (TrackData == null)
                {
                    // For each order the newest tracking item (row_number by time desc, rn = 1)
                    // supplies its info text, cut at the first '('. With no '(', instr gives 0, so
                    // instr - 1 is -1 and decode keeps length(info), the whole text. For example,
                    // 'Delivered (City)' becomes 'Delivered'. Query applies the same expression,
                    // so the picked values match.
                    string sql = $@"SELECT distinct (trim(substr(info,
                                           0,
                                           decode(instr(info, '(') - 1,
                                                  -1,
                                                  length(info),
                                                  instr(info, '(') - 1)))) Value
                FROM (select t.*,
                             row_number() over(partition by T.ORDER_ID order by T.time desc) rn
                        from t_tracking_item t )
               where rn = '1' order by Value
            ";
                    TrackData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                }
            };
            backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                load.Close();
                var win = new SelecteWindow();

                (win.DataContext as SelecteViewModel).DataTable = TrackData;
                // SelectValue changes only when the dialog returns true; cancelling keeps the
                // previous choice.
                if (win.ShowDialog() == true)
                {
                    SelectValue = (win.DataContext as SelecteViewModel).Value;
                };
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Opens the client picker modally; the chosen name fills ClientName, which Query matches
        /// as a substring of cli.name.
        /// </summary>
        public void Client()
        {
            var window = new ClientSelectWindow();
            var result = window.ShowDialog();
            if (result == true)
            {
                ClientName = window.ClientName;
            }
        }

        /// <summary>
        /// Must run before Query or RefreshRow, because both format BaseSql and BaseSqlOrder, which
        /// are set here. MenuInit applies the permission-based menu visibility first.
        /// </summary>
        private void Loaded()
        {
            MenuInit();

            // days: decode gives 0 for statuses 4, 1, 30, 50, 60 and 70. For any other status it
            // is the time since the latest track, rounded up, so 2.3 days gives 3; with no track,
            // tt.time is null and so is days. The tt subquery keeps one tracking row per order,
            // newest time first with the highest id on ties. The left joins keep orders that have
            // no track, client or model.
            BaseSql = @"
                       SELECT t.waybill_num, t.id,
       decode( t.status, 4, 0 ,1,0,30,0,50,0,60,0,70,0, ceil(sysdate -tt.time )) days,
       t.depot_code,
       t.sku,   
       t.quantity,
       nvl(t.amount,0),
       t.ship_fee,
       t.insurance,
       t.other_fee,
       t.refer_no,
       t.memo,
       t.oper_memo,
       t.create_user,
       t.create_date,
       t.out_date,
       t.sign_date,
       t.modify_user,
       t.modify_date,
       t.status,
       t.receiver_name,
       t.receiver_addr,
       t.receiver_city,
       t.receiver_postcode,
       t.receiver_province,
       t.receiver_country,
       t.receiver_phone,
       t.receiver_sms,
       t.receiver_idnumber,
       t.receiver_taxnumber,
       t.insuraned,
       t.source,
       t.transfer_num,
       t.status_payment,
       t.AMOUNT,
       t.memo1,
       t.memo2,
       t.memo3,
       t.memo4,
       t.memo5, 
       t.distribute_provider,
       t.distribute_number,
       cli.manager_name,
       cli.Service_User_Name,
       cli.settler_name,
       m.name               modelname,
       cli.name               clientname,
       tt.SOURCE track_source,
tt.TIME,
tt.LOCATION,
tt.INFO,
tt.LOCAL_INFO,
tt.STANDARD_INFO,
tt.STANDARD_LOCATION, 
tt.MEMO track_memo,
m.TRACKING_NETWORK
  FROM t_sendout_order t
  left join (SELECT *
               FROM (select t.*,
                            row_number() over(partition by T.ORDER_ID order by T.time desc,t.id desc) rn
                       from t_tracking_item t)
              where rn = '1') tt
    on t.id = tt.order_id
  left join t_client cli
    on t.client_id = cli.id
  left join t_express_model m
      on t.model_code = m.code
                         WHERE 1 = 1 {0} {1}
                            ";

            BaseSqlOrder = " ORDER BY t.CREATE_DATE desc";
        }

        /// <summary>
        /// Replaces DataList with a new table holding only the ticked rows. Clone copies the
        /// columns only, and ItemArray copies each row's values, so the new rows are independent of
        /// the old table.
        /// </summary>
        private void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // bool.Parse needs IsSelected text of True or False; any other value throws, and
                // the catch below shows the error.
                var lists = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                var dtTable = new DataTable();
                dtTable = DataList.Clone();
                foreach (var list in lists)
                {
                    dtTable.Rows.Add(list.ItemArray);
                }
                // Assigning through the property raises the DataList notification and updates
                // TotalOrder to the kept count.
                DataList = dtTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unlike KeepSelectedItem, deletes the ticked rows from the same table object rather than
        /// building a new one.
        /// </summary>
        private void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // ToList fixes the set of rows first, because removing rows while enumerating the
                // live Rows collection would fail.
                var lists = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var list in lists)
                {
                    DataList.Rows.Remove(list);
                    // The self-assignment re-runs the setter, so TotalOrder and the DataList
                    // notification follow each removal.
                    DataList = DataList;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the ticked rows into SaveData as a snapshot and leaves DataList unchanged. The
        /// SaveData setter shows the Return control only when the snapshot has rows.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                var lists = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                var dtTable = new DataTable();
                dtTable = DataList.Clone();
                foreach (var list in lists)
                {
                    dtTable.Rows.Add(list.ItemArray);
                }
                SaveData = dtTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Makes the snapshot table itself the grid source and hides the Return control. Because
        /// both properties then hold one table object, later row removals change SaveData too.
        /// </summary>
        public void Return()
        {
            try
            {
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Positional values for the '?' markers, rebuilt at the start of every Query. BindIn and
        /// each filter step append to it in the same order their markers appear in parameter.
        /// </summary>
        private List<object> parameters;
        /// <summary>
        /// Filter text for BaseSql's {0} slot; each piece begins with AND so it can follow WHERE 1
        /// = 1.
        /// </summary>
        private string parameter;

        /// <summary>
        /// 生成绑定参数的IN条件（每组最多1000项）
        /// </summary>
        private string BindIn(List<string> values, string column)
        {
            // Splits the values into chunks of 1000 because Oracle rejects IN lists longer than
            // that. For example, 2500 values give (col in 1000 markers or col in 1000 markers or
            // col in 500 markers) and append 2500 parameters.
            var groups = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                // Parameters are appended as the markers are written, so calls to BindIn must
                // happen in the same order as their text appears in the final SQL.
                parameters.AddRange(chunk);
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
            }
            // The outer parentheses keep the OR groups together when further AND conditions
            // follow.
            return "(" + string.Join(" or ", groups) + ")";
        }

        /// <summary>
        /// 查询
        /// </summary>
        private void Query(string type)
        {
            try
            {
                // Both accumulators are reset, so each run starts with no filters; type "1" starts
                // a new search and type "2" fetches the next page.
                parameter = "";
                parameters = new List<object>();
                // Users holding this permission see only orders whose client's manager name equals
                // the signed-in user's name.
                if (UserPermition.HasPermition("OutOrderTrackManageDate"))
                {
                    parameter += " and cli.manager_name = ? ";
                    parameters.Add(Environmental.Name);
                }
                // The value is bound and wrapped in % on the database side, so it matches anywhere
                // within the client name.
                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameter += " and cli.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }

                //运单号
                List<string> whereNumber = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNum))
                {
                    // Each non-blank line of the box is one number, trimmed; lines are split on
                    // CRLF or on a lone CR.
                    foreach (var item in Regex.Split(WaybillNum, "\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            var str = item.ToString().Trim();
                            whereNumber.Add(str);
                        }
                    }
                    // Number searches the waybill, transfer and reference numbers;
                    // DistributeNumber searches only the distribute number; any other label
                    // searches all four. Each BindIn call appends the full list again, so three
                    // numbers in mixed mode add 12 parameters.
                    if (Text == Language.Get("Lang.Number"))
                    {
                        // string.Format evaluates its arguments left to right, so the BindIn calls
                        // append parameters in the same order as their placeholders in the format
                        // string.
                        parameter += string.Format("and ({0} or {1} or {2} )", BindIn(whereNumber, " t.WAYBILL_NUM "), BindIn(whereNumber, " t.TRANSFER_NUM "), BindIn(whereNumber, " t.REFER_NO "));
                    }
                    else if (Text == Language.Get("Lang.DistributeNumber"))
                    {
                        parameter += string.Format("and ({0})", BindIn(whereNumber, " t.distribute_number "));
                    }
                    else
                    {
                        parameter += string.Format("and ({0} or {1} or {2} or {3})", BindIn(whereNumber, " t.WAYBILL_NUM "), BindIn(whereNumber, " t.TRANSFER_NUM "), BindIn(whereNumber, " t.REFER_NO "), BindIn(whereNumber, " t.distribute_number "));
                    }
                }

                if (StartTime != null)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd to fit the
                    // 'yyyy-MM-dd' mask. The result is written into the SQL as a literal and adds
                    // nothing to parameters.
                    string startTime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string StartTimeSql = "TO_DATE('" + startTime + "','yyyy-MM-dd')";
                    // The date bounds use trunc, so they compare whole days and include both ends:
                    // the same start and end day returns that day's orders. A time label that
                    // matches none of the three adds no bound.
                    if (Time == Language.Get("Lang.CreationTime"))
                    {
                        parameter += string.Format(" AND trunc(t.create_date)>={0}", StartTimeSql);
                    }
                    else if (Time == Language.Get("Lang.CheckOutDate"))
                    {
                        parameter += string.Format(" AND trunc(t.out_date)>={0}", StartTimeSql);
                    }
                    else if (Time == Language.Get("Lang.SIGN_DATE"))
                    {
                        parameter += string.Format(" AND trunc(t.sign_date)>={0}", StartTimeSql);
                    }
                }
                if (EndTime != null)
                {
                    string endTime = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string EndTimeSql = "TO_DATE('" + endTime + "','yyyy-MM-dd')";
                    if (Time == Language.Get("Lang.CreationTime"))
                    {
                        parameter += string.Format(" AND trunc(t.create_date)<={0}", EndTimeSql);
                    }
                    else if (Time == Language.Get("Lang.CheckOutDate"))
                    {
                        parameter += string.Format(" AND trunc(t.out_date)<={0}", EndTimeSql);
                    }
                    else if (Time == Language.Get("Lang.SIGN_DATE"))
                    {
                        parameter += string.Format(" AND trunc(t.sign_date)<={0}", EndTimeSql);
                    }

                }
                // Exact match on the order's depot code.
                if (!string.IsNullOrEmpty(Depot))
                {
                    parameter += " and T.DEPOT_CODE = ? ";
                    parameters.Add(Depot);
                }
                //渠道名称
                if (ChannelList != null)
                {
                    // Only ticked entries count. A ticked entry with a null Value turns the
                    // channel filter off, and with nothing ticked no condition is added.
                    var channelLists = ChannelList.Where(i => i.IsSelected == true).Select(i => i.Value).ToList();
                    if (channelLists.Count > 0 && !channelLists.Contains(null))
                    {
                        var whereChannel = "";
                        foreach (var code in channelLists)
                        {
                            parameters.Add(code);
                            whereChannel += ",?";
                        }
                        if (!whereChannel.Contains(Language.Get("Lang.None")))
                        {
                            parameter += string.Format("and m.code in ({0}) ", whereChannel.Substring(1));
                        }
                    }
                }
                //订单状态
                if (Status != null)
                {
                    // Status and the ticked DataStatus entries are applied independently, so when
                    // both are set an order must meet both conditions.
                    parameter += " and t.STATUS= ? ";
                    parameters.Add(Status);
                }
                if (DataStatus != null)
                {
                    // Same rule as the channel filter: nothing ticked, or a ticked null Value,
                    // adds no status condition.
                    var status = DataStatus.Where(i => i.IsSelected == true).Select(i => i.Value).ToList();
                    if (status.Count > 0 && !status.Contains(null))
                    {
                        var whereStatus = "";
                        foreach (var code in status)
                        {
                            parameters.Add(code);
                            whereStatus += ",?";
                        }
                        if (!whereStatus.Contains(Language.Get("Lang.None")))
                        {
                            parameter += string.Format("and t.STATUS in ({0}) ", whereStatus.Substring(1));
                        }
                    }
                }
                //轨迹状态
                if (SelectValue != null && SelectValue.Count > 0)
                {
                    // Each chosen track text is bound and compared with the same cut-at-'('
                    // expression that built the choices in Travels.
                    var whereStatus = "";
                    foreach (var code in SelectValue)
                    {
                        parameters.Add(code.ToString());
                        whereStatus += ",?";
                    }
                    if (!whereStatus.Contains(Language.Get("Lang.None")))
                    {
                        parameter += string.Format(@"and trim(substr(tt.info,
                             0,
                             decode(instr(tt.info, '(') - 1,
                                    -1,
                                    length(tt.info),
                                    instr(tt.info, '(') - 1))) in ({0}) ", whereStatus.Substring(1));
                    }
                }

                //滞留天数
                if (!string.IsNullOrEmpty(StagnationDay) && !StagnationDay.Equals(Language.Get("Lang.None")))
                {
                    // Only the first character of the choice is converted; a choice starting with
                    // 3 keeps orders whose computed days value is greater than 3. If the
                    // conversion yields null, no condition is added.
                    var day = Converter.Convert<int?>(StagnationDay.Substring(0, 1));
                    if (day != null)
                    {
                        // nvl turns a missing track time into 0 days here, so an order without
                        // tracks has 0 days and fails this greater-than test for any digit 0 to 9.
                        parameter += string.Format(" and decode( t.status, 4, 0 ,1,0,30,0,50,0,60,0,70,0, ceil(nvl(sysdate -tt.time,0) ))>{0} ", day);
                    }
                }

                // Compares the order's own t.MANAGER_NAME, not the client's manager name used by
                // the permission filter above.
                if (!string.IsNullOrEmpty(HandlePerson))
                {
                    parameter += " and  t.MANAGER_NAME= ? ";
                    parameters.Add(HandlePerson);
                }
                //配送商
                if (!string.IsNullOrEmpty(DistributeProvider))
                {
                    parameter += " and  t.distribute_provider= ? ";
                    parameters.Add(DistributeProvider);
                }

                // Only when no filter at all was added (the permission filter counts as one) is
                // the search limited to orders created within the last 30 days.
                if (parameter == "")  //默认查询30天数据
                {
                    parameter += string.Format(" AND TRUNC(T.CREATE_DATE)>SYSDATE-30 ");
                }

                // Paging values live in the shared PageArgument. If PageCount is 5000, a type "1"
                // run passes (5000, 0), and each type "2" run then passes (10000, 5000), (15000,
                // 10000) and so on.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }

                // BaseSql first receives the filter text and ORDER BY clause; SqlUtils.ConvertSql
                // then receives the result with the two paging values.
                QuerySql = string.Format(SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd));
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // The query runs off the UI thread; the completion handler applies its result
                    // to DataList.
                    var backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            // Clearing the old rows happens on the UI thread before the query
                            // runs, so a new search empties the grid at once.
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // parameters is read here, on the worker, after the builder above has
                            // finished appending to it.
                            var dataTable = DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            // On failure e.Result stays null, so the completion handler applies
                            // nothing, and after a type "1" clear it reports an empty result.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        // Runs after DoWork on the thread that started the worker, so DataList is
                        // changed there.
                        var dataTable = (DataTable)e.Result;
                        if (dataTable != null)
                        {
                            if (type == "1")
                            {
                                DataList = dataTable;
                            }
                            // Type "2" appends copies of the new page's values to the existing
                            // table, so earlier rows and their ticks stay.
                            if (type == "2")
                            {
                                foreach (DataRow item in dataTable.Rows)
                                {
                                    DataList.Rows.Add(item.ItemArray);
                                }
                            }
                            // TotalCount is every row loaded so far, across all appended pages.
                            TotalCount = DataList.Rows.Count;
                        }
                        // Checked even when no table came back, so failed searches and empty
                        // searches both show the empty notice.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 菜单命令
        /// </summary>
        /// <param name="aOperType"></param>
        private void Menu(string aOperType)
        {
            // Detail opens the tracking window for the single ticked row; any other number of
            // ticked rows shows a prompt instead.
            if (aOperType.Equals("Detail"))
            {
                // Exactly one row must be ticked. The window receives that ticked row.
                var rows = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows == null || rows.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    // The row view is found through DefaultView by matching its Row, because the
                    // window takes a DataRowView rather than the DataRow.
                    var win = new OrderTrackingWindow();
                    (win.DataContext as OrderTrackingViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().First(v => v.Row == rows[0]);
                    win.ShowDialog();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            // Mod edits the single ticked row in OutBoundRecordEditWindow by passing its row view.
            // After OK, only that row is reloaded from the database by its ID.
            if (aOperType.Equals("Mod"))
            {
                try
                {
                    var idList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                    if (idList == null || idList.Count != 1)
                    {
                        MessageBox.Show(Language.Get("Lang.OnlyOneCanBeSelected"));
                        return;
                    }
                    // The first ticked view; the count check above means exactly one row is
                    // ticked.
                    DataRowView checkedRow = DataList.DefaultView.Cast<DataRowView>().First(i => bool.Parse(i["IsSelected"].ToString()));
                    var win = new OutBoundRecordEditWindow();
                    (win.DataContext as OutboundRecordEditViewModel).Row = checkedRow;
                    win.ShowDialog();
                    if (win.DialogResult == true)
                    {
                        RefreshRow(Converter.Convert<int?>(checkedRow["ID"]));
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            // GetTrack sends the ticked waybill numbers to the tracking endpoint as one JSON array
            // and reports only whether the request was accepted; DataList is not reloaded.
            if (aOperType.Equals("GetTrack"))
            {
                try
                {
                    if (DataList == null)
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                        return;
                    }

                    //发送指令
                    var jsonParame = new List<object>();

                    var waybillNumberList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();

                    if (waybillNumberList.Count == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                        return;
                    }
                    foreach (var waybill in waybillNumberList)
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic.Add("waybillNum", waybill.ToString());
                        jsonParame.Add(dic);
                    }
                    // Serialises to an array of one-key objects, such as
                    // [{"waybillNum":"A1"},{"waybillNum":"B2"}].
                    string jsonstr = JsonConvert.SerializeObject(jsonParame);
                    var result = DataRequest.Post<object>("/tracking/waybillNum", jsonstr, 300000, true);
                    // Any status text other than "success" is treated as a failure, and the
                    // returned message is appended to the prompt.
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.InstructionSent"));
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.InstructionSentFail") + result.Message);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        private void UnLoaded()
        {
        }

        /// <summary>
        /// Reruns the current filters as a new first page through Query("1").
        /// </summary>
        private void Refresh()
        {
            Query("1");
        }

        public void Search(string str)
        {
        }

        /// <summary>
        /// Double-click behaves like the Mod menu item, including its single-tick check.
        /// </summary>
        private void RowDoubleClick()
        {
            Menu("Mod");
        }

        /// <summary>
        /// Reloads one order by ID with the same BaseSql and writes its values over every DataList
        /// row with that ID, keeping the row objects the grid is bound to.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            // The id is an int, so it is formatted straight into the SQL without quoting and adds
            // no bound parameter.
            string param = string.Format("and t.id={0}", id);

            string QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, param, BaseSqlOrder), 10, 0);

            var dataList = DataList.Clone();
            // IsSelectedDefaultFalse brings the edited row back unticked after the refresh.
            dataList = DataRequest.Query(QuerySql, DataColumnUtils.IsSelectedDefaultFalse, true);
            DataRow dRow = dataList?.Rows[0];
            // Assigning ItemArray replaces every column value by position, which relies on both
            // tables sharing BaseSql's column order.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                r.ItemArray = dRow.ItemArray;
            });
        }

        /// <summary>
        /// 菜单初始化
        /// </summary>
        private void MenuInit()
        {
            // Without the permission, ModVisible keeps its Collapsed default; nothing here sets it
            // back to Collapsed.
            if (UserPermition.HasPermition("OutOrderTrackManageMod"))
            {
                Permition.ModVisible = Visibility.Visible;
            }
        }
    }
}
