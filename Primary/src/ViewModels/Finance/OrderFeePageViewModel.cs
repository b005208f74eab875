/*
 * Backs the order fee screen by building a filtered Oracle query over orders, clients, product
 * channels and paid fee sums, then loading it on a BackgroundWorker into DataList along with
 * TotalCount, TotalFee and TotalWeight. Query("1") starts a new result set and Query("2") appends
 * the next batch, so the row actions have data only after a query has filled DataList. Row actions
 * gather order ids from the rows whose IsSelected is true, or read the current Row. They post JSON
 * through Core.Proxy.DataRequest or open a dialog seeded with row values. Afterwards they either
 * reload just those orders through RefreshSingleLine and queryOrderById, or rerun Query("1"). The
 * constructor sets button visibility from the user's permissions and binds every command to its
 * handler.
 */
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
using ColumnSettingModel = BRIVABEX.Models.Settings.ColumnSettingModel;
using Column = BRIVABEX.Models.Column;
using Primary.Utils;
using Primary.Views;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using BRIVABEX.Models.Settings;
using DataGrid = System.Windows.Controls.DataGrid;
using DataTable = System.Data.DataTable;
using MessageBox = System.Windows.MessageBox;

namespace Primary.ViewModels.Finance
{
    /// <summary>
    /// View model of the order fee screen. Search results live in DataList as a DataTable. Most
    /// actions work on rows whose IsSelected column is true, and a few on the current Row only.
    /// After a change they either reload the affected rows or rerun the whole search.
    /// </summary>
    public class OrderFeePageViewModel : NotificationObject
    {
        /// <summary>
        /// The constructor assigns each command it uses. QueryCommand and RefreshCommand both run
        /// Query, and their string argument picks a fresh search ("1") or the next batch ("2").
        /// ModifyCommand runs ModifActualWeight, ExportBillCommand runs DownloadBill, and
        /// BatchAddOrderFeeCommand runs BulkAddCost.
        /// </summary>
        public DelegateCommand AntiWriteOffCommand { get; private set; }
        public DelegateCommand ReceivableCommand { get; private set; }
        public DelegateCommand DateCommand { get; private set; }
        public DelegateCommand ModifyCommand { get; private set; }
        public DelegateCommand UpdateMemoCommand { get; private set; }
        public DelegateCommand CheckBillCommand { get; private set; }
        public DelegateCommand ResetBillWeightCommand { get; private set; }
        public DelegateCommand ResetChargedCommand { get; private set; }
        public DelegateCommand ReleaseCommand { get; private set; }
        public DelegateCommand ChangePeriodCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand ChangeRowVisilCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand ChargebackCommand { get; private set; }
        public DelegateCommand ExportBillCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand BatchAddOrderFeeCommand { get; private set; }
        public DelegateCommand OrderFeeInfoCommand { get; private set; }
        public DelegateCommand<string> RefreshCommand { get; private set; }
        public DelegateCommand SelectDesCommand { get; private set; }
        public DelegateCommand FirstPageCommand { get; private set; }
        public DelegateCommand PreviousPageCommand { get; private set; }
        public DelegateCommand NextPageCommand { get; private set; }
        public DelegateCommand LastPageCommand { get; private set; }
        public DelegateCommand SelectPageSizeCommand { get; private set; }
        public DelegateCommand<string> ManualModStatusCommand { get; private set; }
        public DelegateCommand CollectionCommand { get; private set; }
        public DelegateCommand SpecialPriceCommand { get; private set; }
        public DelegateCommand PaymentStatusCommand { get; private set; }
        #region Property

        /// <summary>
        /// Starting row bound for a fresh search; see the paging step in Query.
        /// </summary>
        private int _pageCount;
        /// <summary>
        /// 显示分页数量
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }

            set
            {
                _pageCount = value;
                // The name passed to RaisePropertyChanged must match the property name exactly, or
                // bound controls do not pick up the new value.
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// Starts as the localized ReceiptDate text. DateChange cycles this text, and Query
        /// compares it with the same three localized strings to decide which date column BeginDate
        /// and EndDate filter on.
        /// </summary>
        private string _dateType = Core.Proxy.Language.Get("Lang.ReceiptDate");
        /// <summary>
        /// 日期类型选择
        /// </summary>
        public string DateType
        {
            get
            {
                return _dateType;
            }

            set
            {
                _dateType = value;
                RaisePropertyChanged("DateType");
            }
        }

        /// <summary>
        /// Query compares this with the computed IS_PAYMENT_COMPLETED text.
        /// </summary>
        private int? _settleFinish = null;
        /// <summary>
        /// 账单是否结清(0-未结 1-已结)
        /// </summary>
        public int? SettleFinish
        {
            get
            {
                return _settleFinish;
            }

            set
            {
                _settleFinish = value;
                RaisePropertyChanged("SettleFinish");
            }
        }

        /// <summary>
        /// Holds a visibility name as text rather than a Visibility value, starting at Visible.
        /// </summary>
        private string _isVisi = "Visible";
        /// <summary>
        /// 表格展开 收起
        /// </summary>
        public string IsVisi
        {
            get
            {
                return _isVisi;
            }

            set
            {
                _isVisi = value;
                RaisePropertyChanged("IsVisi");
            }
        }

        /// <summary>
        /// Holds a row-details visibility name, either Collapsed or VisibleWhenSelected, as set by
        /// ChangeRowVisil.
        /// </summary>
        private string _rowDetailVisl = "Collapsed";
        /// <summary>
        /// 表格详情展开 收起
        /// </summary>
        public string RrowDetailVisl
        {
            get
            {
                return _rowDetailVisl;
            }

            set
            {
                _rowDetailVisl = value;
                RaisePropertyChanged("RrowDetailVisl");
            }
        }

        /// <summary>
        /// Ranges 0 to 6 and chooses which number column Number is matched against in Query.
        /// </summary>
        private int _numberType;

        public int NumberType
        {
            get
            {
                return _numberType;
            }

            set
            {
                _numberType = value;
                RaisePropertyChanged("NumberType");
            }
        }

        /// <summary>
        /// Whitespace-separated numbers; each one is matched as a substring.
        /// </summary>
        public string _number;
        public string Number
        {
            get
            {
                return _number;
            }

            set
            {
                _number = value;
                RaisePropertyChanged("Number");
            }
        }

        /// <summary>
        /// Set to VisibilityModel.VISIBLE in the constructor, and no permission check changes it
        /// afterwards.
        /// </summary>
        private string _billVisi;
        public string BillVisi
        {
            get
            {
                return _billVisi;
            }
            set
            {
                _billVisi = value;
                RaisePropertyChanged("BillVisi");
            }
        }

        /// <summary>
        /// Each IsHidden property holds the visibility value itself: VisibilityModel.VISIBLE shows
        /// the control and COLLAPSED hides it. The constructor starts every action button collapsed
        /// and switches one to visible when the matching permission is present.
        /// </summary>
        private string _isHiddenCheckBillCommand;
        public string IsHiddenCheckBillCommand
        {
            get
            {
                return _isHiddenCheckBillCommand;
            }
            set
            {
                _isHiddenCheckBillCommand = value;
                RaisePropertyChanged("IsHiddenCheckBillCommand");
            }
        }
        private string _isHiddenResetBillWeightCommand;
        public string IsHiddenResetBillWeightCommand
        {
            get
            {
                return _isHiddenResetBillWeightCommand;
            }
            set
            {
                _isHiddenResetBillWeightCommand = value;
                RaisePropertyChanged("IsHiddenResetBillWeightCommand");
            }
        }
        private string _isHiddenResetChargedCommand;
        public string IsHiddenResetChargedCommand
        {
            get
            {
                return _isHiddenResetChargedCommand;
            }
            set
            {
                _isHiddenResetChargedCommand = value;
                RaisePropertyChanged("IsHiddenResetChargedCommand");
            }
        }
        private string _isHiddenReleaseCommand;
        public string IsHiddenReleaseCommand
        {
            get
            {
                return _isHiddenReleaseCommand;
            }
            set
            {
                _isHiddenReleaseCommand = value;
                RaisePropertyChanged("IsHiddenReleaseCommand");
            }
        }
        private string _isHiddenChargebackCommand;
        public string IsHiddenChargebackCommand
        {
            get
            {
                return _isHiddenChargebackCommand;
            }
            set
            {
                _isHiddenChargebackCommand = value;
                RaisePropertyChanged("IsHiddenChargebackCommand");
            }
        }
        /// <summary>
        /// The constructor collapses this for users with the Q_Client permission, since Query then
        /// ignores ManagerNameId for them.
        /// </summary>
        private string _sHiddenManagermentCommand;
        public string IsHiddenManagermentCommand
        {
            get
            {
                return _sHiddenManagermentCommand;
            }
            set
            {
                _sHiddenManagermentCommand = value;
                RaisePropertyChanged("IsHiddenManagermentCommand");
            }
        }

        /// <summary>
        /// The constructor sets this to visible and nothing else in the class changes it.
        /// </summary>
        private string _isHiddenProductChannelTypeCommand;
        public string IsHiddenProductChannelTypeCommand
        {
            get
            {
                return _isHiddenProductChannelTypeCommand;
            }
            set
            {
                _isHiddenProductChannelTypeCommand = value;
                RaisePropertyChanged("IsHiddenProductChannelTypeCommand");
            }
        }
        private int? _productChannelType;
        public int? ProductChannelType
        {
            get
            {
                return _productChannelType;
            }
            set
            {
                _productChannelType = value;
                RaisePropertyChanged("ProductChannelType");
            }
        }
        private string _selectionFormat;
        public string SelectionFormat
        {
            get
            {
                return _selectionFormat;
            }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }


        /// <summary>
        /// Query and DownloadBill set this to true on their worker thread and back to false in
        /// their completion handlers. Those handlers run even when the work failed, so the loading
        /// state always clears.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// Query type "1" and KeepSelectedItem replace the whole table, which raises the change
        /// notification. RemoveSelectedItem, Query type "2", CheckBill and both RefreshSingleLine
        /// overloads edit rows of the existing table in place.
        /// </summary>
        private DataTable _dataList;
        /// <summary>
        /// 选择数据
        /// </summary>
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }

            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// The current grid row. AntiWriteOff, Receivable, ModifActualWeight, ChangeRowVisil,
        /// UpdateMemo and OrderFeeInfo read it, and each of them returns early when it is null.
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// 选择行数据
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }

            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        /// <summary>
        /// QueryFeeList fills this with the fee lines of one order when ChangeRowVisil opens the
        /// row details. Collapsing the details does not clear it.
        /// </summary>
        private DataTable _orderFeeData;
        /// <summary>
        /// 订单费用数据
        /// </summary>
        public DataTable OrderFeeData
        {
            get
            {
                return _orderFeeData;
            }

            set
            {
                _orderFeeData = value;
                RaisePropertyChanged("OrderFeeData");
            }
        }

        private DataRowView _orderFeeRow;
        /// <summary>
        /// 选择费用行数据
        /// </summary>
        public DataRowView OrderFeeRow
        {
            get
            {
                return _orderFeeRow;
            }

            set
            {
                _orderFeeRow = value;
                RaisePropertyChanged("OrderFeeRow");
            }
        }

        /// <summary>
        /// Client sets this from the selection dialog, but Query filters by ClientName only and
        /// does not read this id.
        /// </summary>
        private int? _clientId;
        /// <summary>
        /// 客户ID
        /// </summary>
        public int? ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// Query matches this exactly against Sclient_name, the client's plain name. The displayed
        /// client_name column instead has the client feature text joined in front of the name.
        /// </summary>
        private string _clientName;
        /// <summary>
        /// 客户
        /// </summary>
        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// Query compares this by calendar day. DateType decides the column: bill_date, create_date
        /// or STORAGE_DATE.
        /// </summary>
        private DateTime? _beginDate;
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? BeginDate
        {
            get
            {
                return _beginDate;
            }
            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }

        /// <summary>
        /// Inclusive for all three date types. The bill and create dates compare yyyy-MM-dd text
        /// with &lt;=, and the business date compares against the following day with a strict &lt;.
        /// </summary>
        private DateTime? _endDate;
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }
        /// <summary>
        /// Query matches this against express_id, the id of the product channel joined through the
        /// order's express_model_code.
        /// </summary>
        private int? _modelId;
        /// <summary>
        /// modelId
        /// </summary>
        public int? ModelId
        {
            get
            {
                return _modelId;
            }
            set
            {
                _modelId = value;
                RaisePropertyChanged("ModelId");
            }
        }
        private string _waybillNum;
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNum
        {
            get
            {
                return _waybillNum;
            }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }

        private string _transferNum;
        /// <summary>
        /// 转单号
        /// </summary>
        public string TransferNum
        {
            get
            {
                return _transferNum;
            }
            set
            {
                _transferNum = value;
                RaisePropertyChanged("TransferNum");
            }
        }

        /// <summary>
        /// Used in two places. SelectDes filters the destination drop-down with it, and Query keeps
        /// orders whose destination name (ccc.name, shown as des) starts with this text.
        /// </summary>
        private string _des;
        /// <summary>
        /// 目的地
        /// </summary>
        public string Des
        {
            get
            {
                return _des;
            }
            set
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }

        /// <summary>
        /// When set to anything other than blank or the localized Lang.All text, Query keeps only
        /// orders whose client manager_name equals it exactly.
        /// </summary>
        private string _managerNameId;
        /// <summary>
        /// 客户经理
        /// </summary>
        public string ManagerNameId
        {
            get
            {
                return _managerNameId;
            }
            set
            {
                _managerNameId = value;
                RaisePropertyChanged("ManagerNameId");
            }
        }

        /// <summary>
        /// Query applies this to ot.is_publish.
        /// </summary>
        private int? _isPayment;
        /// <summary>
        /// 是否结清
        /// </summary>
        public int? IsPayment
        {
            get
            {
                return _isPayment;
            }
            set
            {
                _isPayment = value;
                RaisePropertyChanged("IsPayment");
            }
        }

        /// <summary>
        /// Query keeps clients whose settler_name starts with this text; the match is
        /// case-sensitive.
        /// </summary>
        private string _settler;

        /// 结算人
        public string Settler
        {
            get
            {
                return _settler;
            }
            set
            {
                _settler = value;
                RaisePropertyChanged("Settler");
            }
        }

        /// <summary>
        /// Query uppercases this and compares it with the uppercased client memo as a prefix, so
        /// the match ignores case: "vip" finds a memo starting with "VIP".
        /// </summary>
        public string _clientMemo;

        /// 客户备注
        public string ClientMemo
        {
            get
            {
                return _clientMemo;
            }
            set
            {
                _clientMemo = value;
                RaisePropertyChanged("ClientMemo");
            }
        }

        /// <summary>
        /// Query compares this for exact equality with the client's settlement_mode column.
        /// </summary>
        private string _settlementMode;
        public string SettlementMode
        {
            get
            {
                return _settlementMode;
            }
            set
            {
                _settlementMode = value;
                RaisePropertyChanged("SettlementMode");
            }
        }
        /// <summary>
        /// Order status options with selection flags; Query reads the selected values.
        /// </summary>
        private List<IntEntry> _dataStatus;

        public List<IntEntry> DataStatus
        {
            get
            {
                return _dataStatus;
            }
            set
            {
                _dataStatus = value;
                RaisePropertyChanged("dataStatus");
            }
        }

        private bool? _isReadOnlyTextBox;
        /// <summary>
        /// 是否禁用文本框
        /// </summary>
        public bool? IsReadOnlyTextBox
        {
            get
            {
                return _isReadOnlyTextBox;
            }

            set
            {
                _isReadOnlyTextBox = value;
                RaisePropertyChanged("IsReadOnlyTextBox");
            }
        }

        private string _isHiddenAddCommand;
        /// <summary>
        /// 增加
        /// </summary>
        public string IsHiddenAddCommand
        {
            get
            {
                return _isHiddenAddCommand;
            }

            set
            {
                _isHiddenAddCommand = value;
                RaisePropertyChanged("IsHiddenAddCommand");
            }
        }

        private string _isHiddenUpdateCommand;
        /// <summary>
        /// 更新
        /// </summary>
        public string IsHiddenUpdateCommand
        {
            get
            {
                return _isHiddenUpdateCommand;
            }

            set
            {
                _isHiddenUpdateCommand = value;
                RaisePropertyChanged("IsHiddenUpdateCommand");
            }
        }

        private string _isHiddenExportCommand;
        /// <summary>
        /// 导出
        /// </summary>
        public string IsHiddenExportCommand
        {
            get
            {
                return _isHiddenExportCommand;
            }

            set
            {
                _isHiddenExportCommand = value;
                RaisePropertyChanged("IsHiddenExportCommand");
            }
        }

        /// <summary>
        /// The list the destination drop-down shows. SelectDes replaces it with a filtered copy
        /// drawn from SaveDataDes, or with SaveDataDes itself when Des is blank.
        /// </summary>
        private List<Country> _dataDes;
        /// <summary>
        /// 目的地名称
        /// </summary>
        public List<Country> DataDes
        {
            get
            {
                return _dataDes;
            }

            set
            {
                _dataDes = value;
                RaisePropertyChanged("DataDes");
            }
        }

        /// <summary>
        /// SelectDes sets this to true after every filtering pass, so the drop-down opens with the
        /// new matches.
        /// </summary>
        private bool _isDropDownOpen;
        /// <summary>
        /// 打开下拉
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return _isDropDownOpen;
            }

            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }
        private List<Country> _saveDataDes;
        /// <summary>
        /// 保留目的地名称数据
        /// </summary>
        public List<Country> SaveDataDes
        {
            get
            {
                return _saveDataDes;
            }

            set
            {
                _saveDataDes = value;
                RaisePropertyChanged("SaveDataDes");
            }
        }
        //=====================================分页==========================================================

        private int _pageSize = 0; //每页条数
        /// <summary>
        /// The constructor sets this to 1.
        /// </summary>
        private int _currentPage = 0; //当前页索引,从0开始
        private int _totalPage = 0; //总页数
        private int _totalCount;//总条数

        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                // Assigning the same value again raises no notification; the other paging and
                // total setters below behave the same way.
                if (_pageSize != value)
                {
                    _pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }

        //当前页索引,从0开始
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (_currentPage != value)
                {
                    _currentPage = value;
                    RaisePropertyChanged("CurrentPage");
                }
            }
        }

        //总页数
        public int TotalPage
        {
            get { return _totalPage; }
            set
            {
                if (_totalPage != value)
                {
                    _totalPage = value;
                    RaisePropertyChanged("TotalPage");
                }
            }
        }

        //总条数
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                if (_totalCount != value)
                {
                    _totalCount = value;
                    RaisePropertyChanged("TotalCount");
                }
            }
        }

        /// <summary>
        /// Query sets this to the sum of ACTUAL_WEIGHT over every loaded row. RemoveSelectedItem
        /// subtracts from it and KeepSelectedItem rebuilds it from zero. Because it is nullable,
        /// once it holds null, later additions and subtractions leave it null.
        /// </summary>
        private decimal? _totalWeight;

        public decimal? TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                if (_totalWeight != value)
                {
                    _totalWeight = value;
                    RaisePropertyChanged("TotalWeight");
                }
            }
        }

        /// <summary>
        /// Kept the same way as TotalWeight, but over ORDER_AMOUNT, which is the order's
        /// total_amount with null read as 0.
        /// </summary>
        private decimal? _totalFee;

        public decimal? TotalFee
        {
            get { return _totalFee; }
            set
            {
                if (_totalFee != value)
                {
                    _totalFee = value;
                    RaisePropertyChanged("TotalFee");
                }
            }
        }


        #endregion

        #region Constructor
        /// <summary>
        /// Every action button starts collapsed, and each permission reveals its own. AddFee and
        /// UpdateFee both reveal add and update. AddChargeback reveals both chargeback and check
        /// bill. ImportFee reveals export. Q_Client hides the manager selector because Query then
        /// filters by the user's own name.
        /// </summary>
        public OrderFeePageViewModel()
        {
            #region "权限"
            // Sets the starting state before the permission checks. The bill, manager and product
            // channel areas are shown and every action button is collapsed. The checks below only
            // switch buttons to visible, except Q_Client, which hides the manager selector.
            BillVisi = VisibilityModel.VISIBLE;
            IsHiddenManagermentCommand = VisibilityModel.VISIBLE;
            IsHiddenProductChannelTypeCommand = VisibilityModel.VISIBLE;
            IsHiddenCheckBillCommand = VisibilityModel.COLLAPSED;
            IsHiddenAddCommand = VisibilityModel.COLLAPSED;
            IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
            IsHiddenExportCommand = VisibilityModel.COLLAPSED;
            IsHiddenResetBillWeightCommand = VisibilityModel.COLLAPSED;
            IsHiddenResetChargedCommand = VisibilityModel.COLLAPSED;
            IsHiddenReleaseCommand = VisibilityModel.COLLAPSED;
            IsHiddenChargebackCommand = VisibilityModel.COLLAPSED;


            // Permissions are looked up by their localized text through Language.TryGet, so a
            // check passes only when that text matches a permission the user holds. Q_Client is
            // checked by its literal name instead.
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddFee")))
            {
                IsHiddenAddCommand = VisibilityModel.VISIBLE;
                IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateFee")))
            {
                IsHiddenAddCommand = VisibilityModel.VISIBLE;
                IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ImportFee")))
            {
                IsHiddenExportCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddChargeback")))
            {
                IsHiddenChargebackCommand = VisibilityModel.VISIBLE;
                IsHiddenCheckBillCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ResetWeight")))
            {
                IsHiddenResetBillWeightCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ResetFee")))
            {
                IsHiddenResetChargedCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ReleaseFee")))
            {
                IsHiddenReleaseCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition("Q_Client"))
            {
                IsHiddenManagermentCommand = VisibilityModel.COLLAPSED;
            }
            #endregion
            // ReceivableCommand, AntiWriteOffCommand, ModifyCommand and several others have no
            // visibility property, so they are not limited by any of the permission checks above.
            AntiWriteOffCommand = new DelegateCommand(AntiWriteOff);
            ReceivableCommand = new DelegateCommand(Receivable);
            DateCommand = new DelegateCommand(DateChange);
            QueryCommand = new DelegateCommand<string>(Query);
            ClientCommand = new DelegateCommand(Client);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            BatchAddOrderFeeCommand = new DelegateCommand(BulkAddCost);
            OrderFeeInfoCommand = new DelegateCommand(OrderFeeInfo);
            RefreshCommand = new DelegateCommand<string>(Query);
            ChargebackCommand = new DelegateCommand(ChargebackPost);
            SelectDesCommand = new DelegateCommand(SelectDes);
            // DataDes is what the drop-down shows; SaveDataDes is the full list SelectDes filters
            // from.
            DataDes = new DynamicDataProvider().Country;
            SaveDataDes = new DynamicDataProvider().Country;
            UpdateMemoCommand = new DelegateCommand(UpdateMemo);
            CheckBillCommand = new DelegateCommand(CheckBill);
            ResetBillWeightCommand = new DelegateCommand(ResetBillWeight);
            ResetChargedCommand = new DelegateCommand(ResetCharged);
            ReleaseCommand = new DelegateCommand(Release);
            ChangePeriodCommand = new DelegateCommand(ChangePeriod);
            ChangeRowVisilCommand = new DelegateCommand(ChangeRowVisil);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            ModifyCommand = new DelegateCommand(ModifActualWeight);
            ExportBillCommand = new DelegateCommand(DownloadBill);
            CollectionCommand = new DelegateCommand(Collection);
            SpecialPriceCommand = new DelegateCommand(SpecialPrice);
            PaymentStatusCommand = new DelegateCommand(UpdatePaymentStatus);

            // Query treats a selected status entry whose Value is null as "all statuses except 10,
            // 11, 12 and 70". The other entries supply concrete status values for an in-list.
            EnumProvider dataProvider = new EnumProvider();
            dataProvider.Optional = true;
            DataStatus = dataProvider.OrderStatus;
            CurrentPage = 1;
        }
        /// <summary>
        /// 反核销
        /// </summary>
        private void AntiWriteOff()
        {
            try
            {
                // With no current row, nothing happens and no message is shown, unlike Receivable
                // and UpdateMemo.
                if (Row == null)
                {
                    return;
                }

                if (MessageBox.Show(Language.Get("Lang.AntiWriteOffConfirm"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    // The body holds orderId and waybillNum from the current row. A successful
                    // reversal reruns the whole search instead of refreshing one row, so the
                    // current selection and any CheckBill results are lost.
                    string json = JsonConvert.SerializeObject(new
                    {
                        orderId = Converter.Convert<int>(Row["ORDER_ID"]),
                        waybillNum = Converter.Convert<string>(Row["WAYBILL_NUM"])
                    });
                    Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/fm/orderFee/refund", json);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.AntiWriteOffSuccess"));
                        Query("1");
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.AntiWriteOffFailed"));
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 收款
        /// </summary>
        public void Receivable()
        {
            // The dialog needs a current row, because every value it is seeded with comes from
            // that row.
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                return;
            }

            // The dialog's view model gets the order id and client id, ORDER_AMOUNT as the amount
            // receivable, and the computed IS_PAYMENT_COMPLETED text ('1' or '0') as the bill
            // status. The grid is not refreshed after the dialog closes, whatever it returns.
            ReceivableWindow window = new ReceivableWindow();
            (window.DataContext as ReceivableViewModel).OrderId = Converter.Convert<int>(Row["ORDER_ID"].ToString());
            (window.DataContext as ReceivableViewModel).ClientId = Converter.Convert<int>(Row["CLIENT_ID"].ToString());
            (window.DataContext as ReceivableViewModel).AmountReceivable = Converter.Convert<decimal?>(Row["ORDER_AMOUNT"].ToString());
            (window.DataContext as ReceivableViewModel).BillStatus = Converter.Convert<string>(Row["IS_PAYMENT_COMPLETED"].ToString());
            window.ShowDialog();
        }

        /// <summary>
        /// 日期类型
        /// </summary>
        public void DateChange()
        {
            // Each call moves one step through the cycle ReceiptDate, then DateOfGeneration, then
            // BusinessDate, then back to ReceiptDate. A value that matches none of the three
            // localized texts is left unchanged, and Query then applies no date filter.
            if (DateType == Language.Get("Lang.ReceiptDate"))
            {
                DateType = Language.Get("Lang.DateOfGeneration");
            }
            else
            if (DateType == Language.Get("Lang.DateOfGeneration"))
            {
                DateType = Language.Get("Lang.BusinessDate");
            }
            else
            if (DateType == Language.Get("Lang.BusinessDate"))
            {
                DateType = Language.Get("Lang.ReceiptDate");
            }
        }

        /// <summary>
        /// 修改实际重量
        /// </summary>
        public void ModifActualWeight()
        {
            try
            {

                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
                    return;
                }

                // Posts the row's current ORDER_ID and ACTUAL_WEIGHT values as the order's id and
                // actual weight. On success the whole search reruns, so ORDER_AMOUNT and the
                // totals are read fresh from the database.
                string json = JsonConvert.SerializeObject(new
                {
                    id = Row["ORDER_ID"],
                    actualWeight = Row["ACTUAL_WEIGHT"]
                });

                Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/order/update", json);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    Query("1");
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除选择的
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                // With no table loaded there is nothing to remove, so a message is shown.
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                // bool.Parse needs IsSelected to hold a boolean; a DBNull turns into an empty
                // string and throws.
                List<DataRow> dataRowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                // ToList takes a snapshot of the selected rows first, so removing them from the
                // table inside the loop does not disturb the enumeration. The rows leave only the
                // grid, never the database. The totals are reduced by subtraction: TotalFee 300
                // and TotalWeight 12, minus a selected row with ORDER_AMOUNT 100 and ACTUAL_WEIGHT
                // 5, leave 200 and 7.
                foreach (DataRow data in dataRowList)
                {
                    TotalFee -= Converter.Convert<decimal?>(data["ORDER_AMOUNT"].ToString());
                    TotalWeight -= Converter.Convert<decimal?>(data["ACTUAL_WEIGHT"].ToString());
                    DataList.Rows.Remove(data);
                }
                TotalCount -= dataRowList?.Count() ?? 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保留选择的
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                List<DataRow> dataRowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();

                // Clone copies only the columns, not the rows. Each kept row is copied by value
                // through ItemArray, because a DataRow can belong to only one table. The new table
                // then replaces DataList, which raises the change notification.
                System.Data.DataTable dt = new System.Data.DataTable();
                dt = DataList.Clone();
                TotalWeight = decimal.Parse("0");
                TotalFee = decimal.Parse("0");
                // The totals are rebuilt from zero over the kept rows only: keeping two rows with
                // ORDER_AMOUNT 40 and 60 gives TotalFee 100 and TotalCount 2.
                foreach (DataRow data in dataRowList)
                {
                    TotalFee += Converter.Convert<decimal?>(data["ORDER_AMOUNT"].ToString());
                    TotalWeight += Converter.Convert<decimal?>(data["ACTUAL_WEIGHT"].ToString());
                    dt.Rows.Add(data.ItemArray);
                }

                DataList = dt;
                TotalCount = dataRowList?.Count() ?? 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 更改表格明细可见性
        /// </summary>
        public void ChangeRowVisil()
        {
            // Opening the details loads the fee lines of the current Row through QueryFeeList.
            // Closing them only collapses the details and leaves OrderFeeData as it was. With no
            // Row, or a Row without an ORDER_ID, the details open but no fees are loaded.
            if (RrowDetailVisl == "Collapsed")
            {
                RrowDetailVisl = "VisibleWhenSelected";
                if (Row != null)
                {
                    long? orderId = Converter.Convert<long?>(Row["ORDER_ID"]);
                    if (!orderId.HasValue)
                    {
                        return;
                    }

                    QueryFeeList(orderId);
                }
            }
            else
            {
                RrowDetailVisl = "Collapsed";
            }
        }
        /// <summary>
        /// 对账
        /// </summary>
        private void CheckBill()
        {
            try
            {
                // The selection is a deferred LINQ query. Count evaluates it here, and the
                // worker's foreach evaluates it again later. When DataList is null or no row is
                // selected, the method does nothing and shows no message.
                var dataList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (dataList != null && dataList.Count() > 0)
                {
                    // The price calls run one after another on a BackgroundWorker, and each row's
                    // result columns are written as soon as its call returns. The completion toast
                    // appears once the loop ends, including when the catch below showed an error.
                    var bgCalculationOrder = new BackgroundWorker();
                    bgCalculationOrder.DoWork += (sender, e) =>
                    {

                        try
                        {
                            foreach (var row in dataList)
                            {
                                var orderId = Converter.Convert<long?>(row["ORDER_ID"]);
                                var id = Converter.Convert<int?>(row["ORDER_ID"]);
                                var waybillNum = row["WAYBILL_NUM"].ToString();
                                decimal? oldOrderAmount = Converter.Convert<decimal?>(row["ORDER_AMOUNT"]);
                                decimal? actualWeight = Converter.Convert<decimal?>(row["ACTUAL_WEIGHT"]);
                                // Posts with the order id in the URL and no body. The reply is
                                // read as a dictionary with the keys baseFee, clearanceFee,
                                // taxRefundFee, insuranceFee and weight; a fee that converts to
                                // null counts as 0 in the total.
                                var result = Core.Proxy.DataRequest.Post<Dictionary<string, object>>("/calculationOrder/price/" + orderId);
                                if (result.Status == "success")
                                {
                                    var baseFee = Converter.Convert<decimal?>(result.Data["baseFee"])??0.0m;
                                    var clearanceFee = Converter.Convert<decimal?>(result.Data["clearanceFee"]) ?? 0.0m;
                                    var taxRefundFee = Converter.Convert<decimal?>(result.Data["taxRefundFee"]) ?? 0.0m;
                                    var insuranceFee = Converter.Convert<decimal?>(result.Data["insuranceFee"]) ?? 0.0m;
                                    var totalAmount1 = Converter.Convert<decimal?>(result.Data["weight"]) ?? 0.0m;
                                    var totalAmount = baseFee + clearanceFee +taxRefundFee+ insuranceFee;
                                    // The four fees are summed and formatted with F, which keeps
                                    // two decimals, before the total is compared with the recorded
                                    // amount. For example, 10.5 + 2.256 gives 12.756, which
                                    // becomes 12.76.
                                    decimal? myAmount = Converter.Convert<decimal>(string.Format("{0:F}", totalAmount));

                                    row["MY_AMOUNT"] = myAmount.ToString();
                                    // DIFFER_AMOUNT is the recalculated amount minus the recorded
                                    // ORDER_AMOUNT. DIFFER_BILL_WEIGHT is the row's ACTUAL_WEIGHT
                                    // minus the server weight: 5.2 against 5.0 gives 0.2, and the
                                    // weight check below then sets CHECK_RESULT to 4.
                                    row["DIFFER_AMOUNT"] = Converter.Convert<decimal?>(myAmount - oldOrderAmount).ToString();
                                    row["DIFFER_BILL_WEIGHT"] = Converter.Convert<decimal?>(actualWeight - totalAmount1).ToString();
                                    // CHECK_RESULT is 3 when the recalculated amount is above
                                    // ORDER_AMOUNT, 2 when below and 1 when equal. 0 remains only
                                    // when ORDER_AMOUNT is null, because every comparison with a
                                    // null decimal is false. Example: 12.76 recalculated against
                                    // 12.00 recorded gives DIFFER_AMOUNT 0.76 and code 3.
                                    if (myAmount > oldOrderAmount)
                                    {
                                        row["CHECK_RESULT"] = 3;
                                    }
                                    else if (myAmount < oldOrderAmount)
                                    {
                                        row["CHECK_RESULT"] = 2;
                                    }
                                    else if (myAmount == oldOrderAmount)
                                    {
                                        row["CHECK_RESULT"] = 1;
                                    }
                                    else
                                    {
                                        row["CHECK_RESULT"] = 0;
                                    }

                                    // A weight difference overrides the amount code with 4,
                                    // including when ACTUAL_WEIGHT is null and the server weight
                                    // is not. totalAmount1 holds the "weight" value returned by
                                    // the server, not an amount.
                                    if (actualWeight != totalAmount1)
                                    {
                                        row["CHECK_RESULT"] = 4;
                                    }

                                }
                                else
                                {
                                    // When the price call fails, the message goes into MY_AMOUNT
                                    // and CHECK_RESULT keeps its earlier value; the remaining rows
                                    // are still checked.
                                    row["MY_AMOUNT"] = "Faild to Check Bill：" + result.Message;
                                    continue;
                                }
                            }


                        }
                        catch (Exception ex)
                        {

                            MessageBox.Show(ex.Message);
                        }
                    };
                    bgCalculationOrder.RunWorkerCompleted += (sender, e) =>
                    {
                        Toast.Show(Language.Get("Lang.RunSuccess"));
                    };

                    bgCalculationOrder.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Language.Get("Lang.RunFailed") + ":" + ex.Message);
            }
        }

        /// <summary>
        /// 撤销计费
        /// </summary>
        private void ResetBillWeight()
        {
            try
            {
                // Only rows whose IsSelected is true are used. An empty selection stops with a
                // message before any request is sent.
                List<DataRow> dataRowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (dataRowList == null || dataRowList.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }

                // The worker fills orderIds and the completion handler reads it. BackgroundWorker
                // raises RunWorkerCompleted only after DoWork has returned, so the list is
                // complete by the time RefreshSingleLine walks it.
                List<long?> orderIds = new List<long?>();
                var bgCalculationOrder = new BackgroundWorker();
                bgCalculationOrder.DoWork += (sender, e) =>
                {
                    try
                    {

                        foreach (var data in dataRowList)
                        {
                            orderIds.Add(Converter.Convert<long?>(data["ORDER_ID"]));
                        }

                        if (orderIds.Count == 0)
                        {
                            return;
                        }
                        // Every selected id goes out in one request as a JSON array, for example
                        // [101,102], rather than as one call per order.
                        string json = JsonConvert.SerializeObject(orderIds);

                        Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/order/resetOrderWeight", json);
                        if (result.Status != "success")
                        {
                            MessageBox.Show(Language.Get("Lang.AddFailed") + " " + result.Message);
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };

                // The refresh reloads each collected order from the database, so the rows show the
                // server's current values whatever the post returned.
                bgCalculationOrder.RunWorkerCompleted += (sender, e) =>
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    RefreshSingleLine(orderIds);
                };
                bgCalculationOrder.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 撤销收费
        /// </summary>
        private void ResetCharged()
        {
            try
            {
                List<DataRow> dataRowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (dataRowList == null || dataRowList.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }

                List<long?> orderIds = new List<long?>();
                var bgCalculationOrder = new BackgroundWorker();
                bgCalculationOrder.DoWork += (sender, e) =>
                {
                    try
                    {

                        // Rows whose IS_PAYMENT_COMPLETED converts to 1 are skipped, so fully paid
                        // orders keep their fees. Every other selected order gets its own
                        // UpdatePrice post, with the id in the URL, one after another on the
                        // worker.
                        foreach (DataRow row in dataRowList)
                        {
                            int? satatus = Converter.Convert<int?>(row["IS_PAYMENT_COMPLETED"]);
                            if (satatus != 1)
                            {
                                long? orderId = Converter.Convert<long?>(row["ORDER_ID"]);
                                if (!orderId.HasValue)
                                {
                                    return;
                                }

                                // The id is added before its post. So when a post fails, the
                                // message is shown and the loop ends, yet that order is still
                                // refreshed along with the earlier ones, while later rows are
                                // neither posted nor refreshed.
                                orderIds.Add(orderId);

                                Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/fm/orderFee/UpdatePrice/" + orderId);
                                if (result.Status != "success")
                                {
                                    MessageBox.Show(Language.Get("Lang.AddFailed") + " " + result.Message);
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                bgCalculationOrder.RunWorkerCompleted += (sender, e) =>
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    RefreshSingleLine(orderIds);
                };

                bgCalculationOrder.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 解除
        /// </summary>
        private void Release()
        {
            try
            {
                List<DataRow> dataRowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (dataRowList == null || dataRowList.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }

                List<long?> orderIds = new List<long?>();

                int record = 0;
                // Runs on the calling thread with one releaseOrderFee post per selected row, each
                // with a body like {"orderId":101}. The first failure shows its message and
                // returns before any refresh, even for orders already released. record counts
                // successes, and any success permits the refresh.
                foreach (DataRow row in dataRowList)
                {
                    long? orderId = Converter.Convert<long?>(row["ORDER_ID"]);
                    orderIds.Add(orderId);
                    string json = JsonConvert.SerializeObject(new
                    {
                        orderId
                    });

                    Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/fm/orderFee/releaseOrderFee", json);
                    if (result.Status == "success")
                    {
                        record++;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.AddFailed") + " " + result.Message);
                        return;
                    }
                }
                if (record > 0)
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    RefreshSingleLine(orderIds);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 修改账单日期
        /// </summary>
        public void ChangePeriod()
        {
            try
            {
                // OrderIdData holds the selected ORDER_ID values as text. They feed the dialog as
                // one comma-joined string, become the parameters of the history query, and after a
                // confirmed dialog become the ids for the row refresh.
                var OrderIdData = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ORDER_ID"].ToString()).ToList();
                if (OrderIdData.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                //判断账单状态
                var checkedRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // Stops with the BillPaid message if any selected order is fully paid, meaning its
                // IS_PAYMENT_COMPLETED text converts to 1.
                if (checkedRows.Any(i => Converter.Convert<int?>(i["IS_PAYMENT_COMPLETED"]) == 1))
                {
                    MessageBox.Show(Language.Get("Lang.BillPaid"));
                    return;
                }
                // The dialog is seeded with BILL_DATE and MEMO from the first selected row only,
                // even when several orders are selected.
                ChangePeriodWindow changePeriodWindow = new ChangePeriodWindow();
                var OrderId = "";
                // Several orders are passed as one comma-separated string such as "101,102". A
                // single order is passed as its own id text.
                if (OrderIdData.Count > 1)
                {
                    OrderId = string.Join(",", OrderIdData);
                }
                else
                {
                    OrderId = OrderIdData[0].ToString();
                }

                (changePeriodWindow.DataContext as ChangePeriodWindowViewModel).OrderId = OrderId;
                (changePeriodWindow.DataContext as ChangePeriodWindowViewModel).BillDate = Converter.Convert<DateTime?>(checkedRows[0]["BILL_DATE"]);
                (changePeriodWindow.DataContext as ChangePeriodWindowViewModel).Memo = Converter.Convert<string>(checkedRows[0]["MEMO"]);
                // Reads type 1 processing records for the selected orders as the change history. With
                // three or more records, the window's VisilLog is collapsed.
                DataTable dt = DataRequest.Query("select t.bill_date,\r\n                                                       t.modify_user,\r\n                                                       t.modify_date,\r\n                                                       t.memo from T_CLIENT_BILL_PROCESSING t where t.type=1 and t.order_id in (" + string.Join(",", OrderIdData.Select(i => "?")) + ")", OrderIdData.Cast<object>().ToArray(), new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse });
                // The in-list of the history query has one ? per selected order, so three orders
                // give "in (?,?,?)" with the three ids bound in order. DataLog is set only when at
                // least one record exists.
                if (dt.Rows.Count > 0)
                {
                    (changePeriodWindow.DataContext as ChangePeriodWindowViewModel).DataLog = dt;
                    if (dt.Rows.Count >= 3)
                    {
                        (changePeriodWindow.DataContext as ChangePeriodWindowViewModel).VisilLog = Visibility.Collapsed;
                    }
                }
                // Isbool is true for a change covering several orders and false for a single one.
                // OrderIdData always has at least one entry at this point.
                if (OrderIdData.Count > 1)
                {
                    (changePeriodWindow.DataContext as ChangePeriodWindowViewModel).Isbool = true;
                }
                if (OrderIdData.Count == 1)
                {
                    (changePeriodWindow.DataContext as ChangePeriodWindowViewModel).Isbool = false;
                }
                // Rows are refreshed only when the dialog is confirmed. An id that fails to
                // convert becomes null and is skipped by RefreshSingleLine.
                if (changePeriodWindow.ShowDialog() == true)
                {
                    List<long?> orderIds = new List<long?>();
                    if (OrderIdData.Count > 0)
                    {
                        foreach (var orderList in OrderIdData)
                        {
                            orderIds.Add(Converter.Convert<long?>(orderList));
                        }
                    }

                    RefreshSingleLine(orderIds);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Language.Get("Lang.Retry")+ex.Message);
            }
            
        }
        /// <summary>
        /// 更新备注
        /// </summary>
        private void UpdateMemo()
        {
            try
            {
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }
                // FEE_MEMO is the column the list query fills from o.memo3, so this dialog edits
                // that memo, not the MEMO column that ChangePeriod shows.
                long? orderId = Converter.Convert<long?>(Row["ORDER_ID"]);
                string memo = Converter.Convert<string>(Row["FEE_MEMO"]);
                if (!orderId.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }
                UpdateBillMemoWindow updateBillMemoWindow = new UpdateBillMemoWindow();
                (updateBillMemoWindow.DataContext as UpdateBillMemoViewModel).OrderId = orderId;
                (updateBillMemoWindow.DataContext as UpdateBillMemoViewModel).Memo = memo;

                // Only FEE_MEMO is set in place, to the memo left in the dialog; the order is not
                // reloaded from the database.
                if (updateBillMemoWindow.ShowDialog() == true)
                {
                    List<long?> orderIds = new List<long?>();
                    orderIds.Add(orderId);
                    RefreshSingleLine(orderIds, "FEE_MEMO", (updateBillMemoWindow.DataContext as UpdateBillMemoViewModel).Memo);
                }

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 查询目的地
        /// </summary>
        private void SelectDes()
        {
            try
            {
                // A blank or whitespace-only Des restores the full country list.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    DataDes = SaveDataDes;
                }
                else
                {
                    char[] c = Des.ToCharArray();
                    for (int i = 0; i < c.Length; i++)
                    {
                        // Each character filters again from the full SaveDataDes, so the branch
                        // taken for the last character decides DataDes. Text ending in a character
                        // in the 19968 to 40891 range is matched as a substring of Cname. Any
                        // other text is matched against Code (uppercased and trimmed) or Ename
                        // (trimmed), and only countries that have a Code qualify.
                        if (c[i] >= 19968 && c[i] <= 40891)
                        {
                            DataDes = SaveDataDes.Where(p => p.Cname.Contains(Des)).ToList();
                        }
                        else
                        {
                            DataDes = SaveDataDes.Where(P => !string.IsNullOrEmpty(P.Code) && (P.Code.Contains(Des.ToUpper().Trim()) || P.Ename.Contains(Des.Trim()))).ToList();
                        }
                    }
                }

                IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 批量新增费用
        /// </summary>
        public void BulkAddCost()
        {
            // A confirmed batch add reruns the whole search, since the affected orders are not
            // known here.
            OrderFeeBatchAddWindow orderFeeBatchAddWindow = new OrderFeeBatchAddWindow();
            if (orderFeeBatchAddWindow.ShowDialog() == true)
            {
                Query("1");
            }
        }
        /// <summary>
        /// 费用管理
        /// </summary>
        public void OrderFeeInfo()
        {
            if (Row == null)
            {
                return;
            }
            // The dialog receives the order id as int?. After a confirmed close, only that order
            // is reloaded, with its id read from Row again.
            OrderFeeInfoWindow orderFeeInfoWindow = new OrderFeeInfoWindow();
            (orderFeeInfoWindow.DataContext as OrderFeeInfoViewModel).OrderId = Converter.Convert<int?>(Row["ORDER_ID"]);
            if (orderFeeInfoWindow.ShowDialog() == true)
            {
                long? orderID = Converter.Convert<long?>(Row["ORDER_ID"]);
                List<long?> orderIds = new List<long?>();
                orderIds.Add(orderID);
                RefreshSingleLine(orderIds);

            }
        }

        /// <summary>
        /// 查询订单费用数据
        /// </summary>
        public void Query(string type)
        {
            // parameters and sql start empty and grow together. Every clause starts with "and", so
            // it attaches after "where 1=1" in the outer query. With no filter entered, only the
            // product channel clause and, when DataStatus is set, a status clause remain.
            List<object> parameters = new List<object>();
            string sql = "";
            try
            {
                // Compares ClientName with the client's plain name for exact equality; ClientId is
                // not used.
                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameters.Add(ClientName);
                    sql += " and  ot.Sclient_name =  ?  ";
                }

                //接收日期
                if (DateType == Language.Get("Lang.ReceiptDate"))
                {
                    // The receipt date compares bill_date as yyyy-MM-dd text, which sorts the same
                    // way as the dates themselves. Both bounds are inclusive by day, so an order
                    // billed at any time on the end day still matches.
                    if (BeginDate != null)
                    {
                        string beginDate = BeginDate != null ? BeginDate.Value.ToString("yyyy-MM-dd") : null;
                        parameters.Add(beginDate);
                        sql += " and to_char(ot.bill_date,'yyyy-MM-dd')>= ?";
                    }
                    if (EndDate != null)
                    {
                        string endDate = EndDate != null ? EndDate.Value.ToString("yyyy-MM-dd") : null;
                        parameters.Add(endDate);
                        sql += " and to_char(ot.bill_date,'yyyy-MM-dd')<= ?";
                    }
                }

                //生成日期
                if (DateType == Language.Get("Lang.DateOfGeneration"))
                {
                    // The generation date applies the same inclusive yyyy-MM-dd text comparison to
                    // create_date instead.
                    if (BeginDate != null)
                    {
                        string beginDate = BeginDate != null ? BeginDate.Value.ToString("yyyy-MM-dd") : null;
                        parameters.Add(beginDate);
                        sql += " and to_char(ot.create_date,'yyyy-MM-dd')>= ?";
                    }
                    if (EndDate != null)
                    {
                        string endDate = EndDate != null ? EndDate.Value.ToString("yyyy-MM-dd") : null;
                        parameters.Add(endDate);
                        sql += " and to_char(ot.create_date,'yyyy-MM-dd')<= ?";
                    }
                }

                //业务日期
                if (DateType == Language.Get("Lang.BusinessDate"))
                {
                    if (BeginDate != null)
                    {
                        // The bound is formatted with the invariant culture so that to_date reads
                        // it in the format given. trunc removes the time part of STORAGE_DATE, so
                        // a BeginDate at midnight includes its whole day.
                        parameters.Add(BeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                        sql += "  and trunc(ot.STORAGE_DATE)>=to_date(?,'yyyy-MM-dd  HH24:MI:SS') ";
                    }
                    if (EndDate != null)
                    {
                        // The end bound is the day after EndDate with a strict less-than, which
                        // covers every time on the EndDate day. EndDate is first turned into text
                        // and parsed back with the current culture.
                        DateTime date = DateTime.Parse(EndDate.ToString()).AddDays(1);
                        parameters.Add(date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                        sql += " and trunc(ot.STORAGE_DATE)< to_date(?,'yyyy-MM-dd  HH24:MI:SS') ";
                    }
                }
                var list = new List<string>();
                // Number may hold several values separated by any run of whitespace: "A1  B2", a
                // line break, then "C3" yields A1, B2 and C3. Regex.Split returns an empty first
                // item when the text starts with whitespace, and the check below drops it.
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    var strList = Regex.Split(Number, @"\s{1,}", RegexOptions.IgnoreCase);
                    foreach (var str in strList)
                    {
                        if (!str.ToString().Trim().Equals(""))
                        {
                            var npStr = str.ToString().Trim();
                            list.Add(npStr);

                        }
                    }
                }
                //单号
                if (NumberType == 2)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        // The six calls run left to right, the same order as placeholders {0} to
                        // {5}, so the parameters line up with the text. Each number is added once
                        // per column: two numbers give twelve parameters.
                        sql += string.Format("and ({0} or  {1}  or  {2} or {3} or {4} or {5}) ", BuildLikeCondition(list, "ot.waybill_num", parameters), BuildLikeCondition(list, "ot.tracking_Num", parameters), BuildLikeCondition(list, "ot.refer_num", parameters), BuildLikeCondition(list, "ot.fba_num", parameters), BuildLikeCondition(list, "OT.LADING_NUM", parameters), BuildLikeCondition(list, "OT.CONTAINER_NUM", parameters));

                    }
                }
                else if (NumberType == 0)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        sql += string.Format("and ({0})", BuildLikeCondition(list, "ot.waybill_num", parameters));

                    }
                }
                else if (NumberType == 1)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        sql += string.Format("and ({0}) ", BuildLikeCondition(list, "ot.tracking_Num", parameters));

                    }
                }
                else if (NumberType == 3)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        sql += string.Format("and ({0})", BuildLikeCondition(list, "ot.refer_num", parameters));

                    }
                }
                else if (NumberType == 4)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        sql += string.Format("and ({0})", BuildLikeCondition(list, "ot.fba_num", parameters));

                    }
                }
                else if (NumberType == 5)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        sql += string.Format("and ({0})", BuildLikeCondition(list, "OT.LADING_NUM", parameters));

                    }
                }
                else if (NumberType == 6)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        sql += string.Format("and ({0})", BuildLikeCondition(list, "OT.CONTAINER_NUM", parameters));

                    }
                }

                //运输类型
                if (ModelId != null)
                {
                    // ModelId is bound as the value of express_id, the id of the joined product
                    // channel.
                    parameters.Add(ModelId);
                    sql += " and ot.express_id  = ?  ";
                }

                //目的地
                if (!string.IsNullOrEmpty(Des))
                {
                    // A prefix match on the destination name: "Ger" keeps any order whose des
                    // starts with "Ger".
                    parameters.Add(Des);
                    sql += "  and  ot.des like  ?  || '%' ";
                }

                // Users with Q_Client only see orders whose manager is their own
                // Environmental.Name, and ManagerNameId is ignored for them. The constructor hides
                // the manager selector for the same permission. For other users the Lang.All entry
                // means no manager filter.
                if (Core.Proxy.UserPermition.HasPermition("Q_Client"))
                {
                    parameters.Add(Environmental.Name);
                    sql += " and ( ot.manager_name = ? )";
                }
                else if (!string.IsNullOrWhiteSpace(ManagerNameId) && !ManagerNameId.Equals(Language.Get("Lang.All")))
                {
                    parameters.Add(ManagerNameId);
                    sql += " and ( ot.manager_name = ? )";
                }
                // Every search is limited to product channel type 2; ProductChannelType is not
                // read here.
                sql += " and ( ot.product_channel_type = 2 )";
                //是否发布&&客户结算方式&&客户备注LIKE
                if (IsPayment != null)
                {
                    parameters.Add(this.IsPayment);
                    sql += " and   ot.is_publish = ?  ";
                }


                if (!string.IsNullOrEmpty(ClientMemo))
                {
                    // Uppercasing both sides makes the memo prefix match ignore case.
                    parameters.Add(ClientMemo.ToUpper());
                    sql += " and upper(clientmemo) like ?||'%'";
                }
                if (!string.IsNullOrEmpty(Settler))
                {
                    parameters.Add(Settler);
                    sql += string.Format(" and ot.settler_name like ?||'%'");
                }
                if (!string.IsNullOrEmpty(SettlementMode))
                {
                    parameters.Add(SettlementMode);
                    sql += string.Format(" and ot.settlement_mode=?");
                }
                //是否结清
                if (SettleFinish != null)
                {
                    // IS_PAYMENT_COMPLETED is computed as the text '1' or '0', and SettleFinish 1
                    // or 0 is compared with that text.
                    parameters.Add(SettleFinish);
                    sql += string.Format(" and ot.IS_PAYMENT_COMPLETED=?");
                }
                //状态
                if (DataStatus != null)
                {
                    // Only checked entries count. When none are checked, or any checked entry has
                    // a null Value, orders with status 10, 11, 12 or 70 are left out instead of
                    // listing the chosen statuses.
                    var status = DataStatus.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                    if (status.Count > 0)
                    {
                        if (!status.Contains(null))
                        {
                            string ParameStatus = "";
                            foreach (var sta in status)
                            {
                                parameters.Add(sta);
                                ParameStatus = ParameStatus + "," + "?";
                            }
                            if (!ParameStatus.Contains(Language.Get("Lang.None")))
                            {
                                // Substring(1) drops the leading comma: three statuses build
                                // ",?,?,?", which becomes "?,?,?".
                                sql += string.Format("and ot.order_status in ({0}) ", ParameStatus.Substring(1));
                            }
                        }
                        else
                        {
                            //全部除去状态10,11,12,70
                            sql += string.Format("and ot.order_status not in (10,11,12,70) ");
                        }
                    }
                    else
                    {
                        sql += string.Format("and ot.order_status not in (10,11,12,70) ");
                    }
                }

                // Type "1" is a fresh search: the row window starts at PageCount with an end of 0.
                // Type "2" loads the next batch: the old start becomes the end and the start moves
                // 5000 further. With PageCount 5000, a fresh search uses 5000/0, the next "2" uses
                // 10000/5000, and the one after uses 15000/10000. Any other type leaves
                // PageArgument as it was.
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

                // Each ? in {sql} is filled from parameters in the order the values were added
                // above. So every filter adds its value in the same step that appends its clause,
                // and reordering the filters keeps both in step. The inner select is sorted by
                // order_id descending before rownum is taken in the outer select, so rn counts
                // rows starting at the newest order. The grouped T_COUNTRY subquery keeps one name
                // per code (the smallest CNAME), and the T_ORDER_FEE subquery keeps one paid sum
                // per order, so neither join adds rows. The inner join on t_client_payment with a
                // null bill_type leaves out orders whose client has no such payment row.
                // IS_PAYMENT_COMPLETED is the text '1' when the total is zero or fully paid,
                // otherwise '0'. For example, a total of 100 with 60 paid gives ORDER_AMOUNT_PAID
                // 60, ORDER_AMOUNT_NO_PAID 40 and '0'. COLLECTION_TIMES counts processing records
                // of type 2, the type that Collection posts. MY_AMOUNT, DIFFER_AMOUNT and
                // DIFFER_BILL_WEIGHT start empty and are only filled by CheckBill.
                string sql1 = $@"
                                      select * from(select aa.*,rownum as rn   
                                       from (select
                                            ot.*,
                                            '' as MY_AMOUNT,
                                            '' as DIFFER_AMOUNT,
                                            '' as DIFFER_bill_weight
                                            from
                                            (select
                                            pay.restime,
                                            o.id order_id,
                                            o.STORAGE_DATE,
                                            o.client_id,
                                            o.bill_date,
                                            o.create_date,
                                            o.memo,
                                            e.name         express_name,
                                            e.id as  express_id,
                                            e.code as express_model_code,
                                            o.waybill_num,
                                            o.refer_num,
                                            o.tracking_num,
                                            O.fba_num,
                                             o.memo3 as FEE_MEMO,
                                             decode(o.oper_memo,'328','是','否') oper_memo,
                                             OTT.LADING_NUM,
                                             OTT.CONTAINER_NUM,
                                            o.actual_Weight,
                                            o.scale_Weight,
                                            o.volumetric_Weight,
                                            o.is_publish,
                                             o.IS_TAX,
                                             o.IS_INSURED,
                                           (select nvl(count(*),0) as count from t_client_bill_processing p where p.order_id=o.id and p.type=2) as Collection_times,
                                            o.VOLUMETRIC_WEIGHT_MODE,
                                            o.VOLUMETRIC_WEIGHT_DESCRIPTION,
                                            nvl(o.UNIT_PRICE,0.00) as UNIT_PRICE,
                                            o.status as order_status,
                                            e.type as product_channel_type,
                                            nvl(o.total_amount,0) as order_amount,
                                             ccc.name as des,
                                             NVL(OFF.TOTAL_IS_PAYMENT_FEE,0.00) AS ORDER_AMOUNT_PAID,
                                             (NVL(O.TOTAL_AMOUNT,0.00)-nvl(OFF.TOTAL_IS_PAYMENT_FEE,0.00)) AS ORDER_AMOUNT_NO_PAID,
                                                                                case
                                             when nvl(o.total_amount, 0.00) = 0 or (nvl(o.total_amount, 0.00) > 0 and
                                                  nvl(o.total_amount, 0.00) -
                                                  nvl(off.total_is_payment_fee, 0.00) = 0) then
                                              '1'
                                             else
                                              '0'
                                           end as is_payment_completed,
                                               concat(c.feature, c.name) client_name,
                                                 c.name Sclient_name,
                                                 c.memo clientmemo,
                                                 p.pay_account,
                                                 c.settlement_mode,
                                                 c.paydays,
                                                 c.credit_limit,
                                                 c.manager_name,
                                                 c.settler_name,
                                                 nvl(ca.amount, 0) Customer_Balance
                                            from t_order o
                                            LEFT JOIN T_ORDER_TRACKING OTT ON OTT.ORDER_ID=O.ID
                                            left join t_client c on o.client_id = c.id
                                            inner join t_client_payment p on p.client_id=c.id and p.bill_type is null
                                            left join t_payment pay on o.waybill_num=pay.tno
                                            left join t_cache_amount ca
                                                                on p.pay_account = ca.pay_account
                                            left join t_product_channel e on o.express_model_code = e.code
                                            LEFT JOIN (SELECT C.CODE,MIN(C.CNAME) AS NAME,COUNT(*) FROM T_COUNTRY C
                                                                    GROUP BY C.CODE HAVING COUNT(*)>=1) CCC ON CCC.CODE =O.DES
                                            left join (select sum(nvl(amount,0.00)) as total_is_payment_fee,
                                              order_id
                                            from t_order_fee
                                            where is_payment = 1 group by order_id)  off on off.order_id = o.id
                                            ) ot
                                               where 1=1  {sql} order by ot.order_id desc)aa)

                                        ";


                // The bounds from the paging step travel with the text into SqlUtils.ConvertSql.
                // An empty result text skips the load entirely.
                string QuerySql = SqlUtils.ConvertSql(sql1, PageArgument.RowsStart, PageArgument.RowsEnd);

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // The query runs on a BackgroundWorker. The grid's table is cleared through
                    // the UI Dispatcher, and the new table is assigned in RunWorkerCompleted,
                    // which BackgroundWorker raises on the thread that started the worker.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Only a fresh search empties the grid. A type "2" load keeps the rows
                            // already shown, and the completion handler appends the new batch.
                            if (type == "1")
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;

                            // Passes DataColumnUtils.IsSelectedDefaultFalse and
                            // DataColumnUtils.CHECK_RESULT as extra columns. The selection-based
                            // actions parse the IsSelected column, and CheckBill writes
                            // CHECK_RESULT.
                            DataTable data = DataRequest.Query(QuerySql, parameters.ToArray(), new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.CHECK_RESULT });
                            e.Result = data;

                        }
                        catch (Exception ex)
                        {
                            // Errors are shown from the worker thread and leave e.Result unset,
                            // which the completion handler treats as no new data.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // e.Result stays null when the query threw, and then the grid keeps its
                        // current rows. Type "1" replaces the table. Type "2" copies values row by
                        // row through ItemArray, because a DataRow can belong to only one table.
                        DataTable result = (DataTable)e.Result;
                        if (result != null)
                        {
                            if (type == "1")
                            {
                                DataList = result;
                            }
                            if (type == "2")
                            {
                                foreach (DataRow dr in result.Rows)
                                {
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }
                            // The count and sums cover every loaded batch, not only the last one.
                            // The fee total sums ORDER_AMOUNT and the weight total sums
                            // ACTUAL_WEIGHT, the same columns RemoveSelectedItem subtracts.
                            TotalCount = DataList.Rows.Count;
                            TotalFee = Converter.Convert<decimal?>(DataList.Compute("sum(ORDER_AMOUNT)", "true").ToString());
                            TotalWeight = Converter.Convert<decimal?>(DataList.Compute("sum(ACTUAL_WEIGHT)", "true").ToString());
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
        /// 选择客户
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            if (clientSelectWindow.ShowDialog() == true)
            {
                // ClientId and ClientName change only when the selection is confirmed, and Query
                // reads only ClientName.
                ClientId = clientSelectWindow.ClientId;
                ClientName = clientSelectWindow.ClientName;
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="grid">DATAGRID</param>
        public void Export(DataGrid grid)
        {
            // A table that has columns but no rows still passes this check and exports just the
            // headers.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.QueryEmpty"));
                return;
            }
            // The grid's ColumnManager id keys the saved column layout. A saved layout exports its
            // columns in the saved order. Five headers (fee release status, settled, order status,
            // insurance and settlement mode) have their codes turned into display text through
            // ResourceUtils.
            string id = (string)grid.GetValue(ColumnManager.IdProperty);
            ColumnSettingModel columnSetting = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            if (columnSetting != null && id != null && columnSetting.Setting.ContainsKey(id))
            {
                columns = columnSetting.Setting[id];
            }
            List<ExcelGridTextColumn> excelColumns = new List<ExcelGridTextColumn>();

            foreach (var item in columns)
            {
                if (item.Header.Equals(Language.Get("Lang.FeeReleaseStatus")))
                {
                    excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.FeeReleaseStatus"), "IS_PUBLISH", new ExcelGridConverter(value =>
                    {
                        return ResourceUtils.Status("OrderFeeStatus", value);
                    })));

                }
                else if (item.Header.Equals(Language.Get("Lang.FeeIsSettled")))
                {
                    excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.FeeIsSettled"), "IS_PAYMENT_COMPLETED", new ExcelGridConverter(value =>
                    {
                        return ResourceUtils.Enum("FeeIsSettled", value);
                    })));

                }
                else if (item.Header.Equals(Language.Get("Lang.OrderStatus")))
                {
                    excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderStatus"), "ORDER_STATUS", new ExcelGridConverter(value =>
                    {
                        return ResourceUtils.Status("Order", value);
                    })));

                }
                else if (item.Header.Equals(Language.Get("Lang.BuyInsurance")))
                {
                    excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.BuyInsurance"), "IS_INSURED", new ExcelGridConverter(value =>
                    {
                        return ResourceUtils.Enum("Public", value);
                    })));
                }
                else if (item.Header.Equals(Language.Get("Lang.SettlementMode")))
                {
                    excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.SettlementMode"), "SETTLEMENT_MODE", new ExcelGridConverter(value =>
                    {
                        return ResourceUtils.Enum("BillingMode", value);
                    })));

                }
                else
                {
                    // Any other saved column exports the raw values at its Path under its saved
                    // header.
                    excelColumns.Add(new ExcelGridTextColumn(item.Header, item.Path));
                }
            }

            // Reached both when no layout is saved and when the saved layout is empty; the fixed
            // default list is used instead.
            if (excelColumns.Count.Equals(0))
            {
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.BusinessDate"), "STORAGE_DATE"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.AccountPeriod"), "PAYDAYS"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CollectionTimes"), "COLLECTION_TIMES"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpirationDate"), "BILL_DATE"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.FeeReleaseStatus"), "IS_PUBLISH", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Status("OrderFeeStatus", value);
                })));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderFee"), "ORDER_AMOUNT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "FEE_MEMO"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderPaiedTotalFee"), "ORDER_AMOUNT_PAID"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderNoPayTotalFee"), "ORDER_AMOUNT_NO_PAID"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.FeeIsSettled"), "IS_PAYMENT_COMPLETED", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Enum("FeeIsSettled", value);
                })));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderStatus"), "ORDER_STATUS", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Status("Order", value);
                })));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TaxRefundFee"), "IS_TAX"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.UnitPrice"), "UNIT_PRICE"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CalculationProcess"), "VOLUMETRIC_WEIGHT_DESCRIPTION"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRACKING_NUM"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFER_NUM"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Product"), "PRODUCT_CHANNEL_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RealWeight3"), "ACTUAL_WEIGHT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ScaleWeight"), "SCALE_WEIGHT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.VolumetricWeight"), "VOLUMETRIC_WEIGHT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LineOfCredit"), "CREDIT_LIMIT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.SettlementMode"), "SETTLEMENT_MODE", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Enum("BillingMode", value);
                })));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.PayTime"), "BILL_DATE"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerBalance"), "CUSTOMER_BALANCE"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.PaymentNeeded"), "MY_AMOUNT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.DiffAmount"), "DIFFER_AMOUNT"));
                excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.DiffWeight"), "DIFFER_BILL_WEIGHT"));
            }

            // The export window opens modelessly over the whole DataList, not only the selected
            // rows.
            Controls.ExportWindow window = new Controls.ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = DataList;
            (window.DataContext as ExportViewModel).Columns = excelColumns;
            (window.DataContext as ExportViewModel).Name = Language.Get("Lang.OrderFeeManagement");
            window.Show();
        }
        /// <summary>
        /// 新增扣款单
        /// </summary>
        public void ChargebackPost()
        {
            try
            {
                List<DataRow> dataRowList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (dataRowList == null || dataRowList.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }

                // Only the first selected row is used, even when several are selected.
                DataRow dataRow = dataRowList[0];

                // The order's IS_PUBLISH must be 1; null or any other value stops with a message.
                int? billStatus = Converter.Convert<int?>(dataRow["IS_PUBLISH"]);
                if (!billStatus.HasValue || billStatus != 1)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.ReceiptPage5"));
                    return;
                }

                long? orderId = Converter.Convert<long?>(dataRow["ORDER_ID"]);
                int? clientId = Converter.Convert<int?>(dataRow["CLIENT_ID"]);
                string clientName = Converter.Convert<string>(dataRow["CLIENT_NAME"]);
                string waybillNum = Converter.Convert<string>(dataRow["WAYBILL_NUM"]);
                string payAccount = Converter.Convert<string>(dataRow["PAY_ACCOUNT"]);
                // The amount comes from the server rather than the row. QueryBePaidFee returns 0
                // when the call fails, so a failure shows the same message as an order with
                // nothing left to pay.
                decimal? amount = QueryBePaidFee(orderId);
                if (!amount.HasValue || amount <= 0)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.ReceiptPage4"));
                    return;
                }
                AddChargebackWindow addChargebackWindow = new AddChargebackWindow();
                (addChargebackWindow.DataContext as AddChargebackWindowViewModel).OrderId = orderId;
                (addChargebackWindow.DataContext as AddChargebackWindowViewModel).WaybillNum = waybillNum;
                (addChargebackWindow.DataContext as AddChargebackWindowViewModel).ClientId = clientId;
                (addChargebackWindow.DataContext as AddChargebackWindowViewModel).ClientName = clientName;
                (addChargebackWindow.DataContext as AddChargebackWindowViewModel).PayAccount = payAccount;
                (addChargebackWindow.DataContext as AddChargebackWindowViewModel).Amount = amount;

                if (addChargebackWindow.ShowDialog() == true)
                {
                    List<long?> orderIds = new List<long?>();
                    orderIds.Add(orderId);
                    RefreshSingleLine(orderIds);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 查询应收达费用
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        private decimal? QueryBePaidFee(long? orderId)
        {
            try
            {
                // The body is {"orderId":101} for order 101. A reply with Status "success" gives
                // its Data converted to decimal?.
                string json = JsonConvert.SerializeObject(new
                {
                    orderId
                });

                Result<decimal?> result = Core.Proxy.DataRequest.Post<decimal?>("/fm/orderFee/queryBePaidFee", json);
                if (result.Status == "success")
                {
                    return Converter.Convert<decimal?>(result.Data);
                }
                else
                {
                    // A failed status and an exception both give 0, so callers cannot tell them
                    // apart from an order that owes nothing.
                    return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        private static string GetTimeStamp()
        {
            // Formats the local current time as year-month-day and 24-hour time with seconds.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Adds one parameter per value and returns the matching clauses joined with or. The
        /// returned text must therefore sit in the SQL exactly where its parameters fall in order.
        /// Example: values A1 and B2 on ot.waybill_num add two parameters and give "ot.waybill_num
        /// like '%' || ? || '%' or ot.waybill_num like '%' || ? || '%'". An empty list adds nothing
        /// and returns an empty string.
        /// </summary>
        private static string BuildLikeCondition(List<string> values, string column, List<object> parameters)
        {
            List<string> conditions = new List<string>();
            foreach (var value in values)
            {
                parameters.Add(value);
                conditions.Add(column + " like '%' || ? || '%'");
            }
            return string.Join(" or ", conditions);
        }

        /// <summary>
        /// 查询订单费用
        /// </summary>
        private void QueryFeeList(long? orderId)
        {
            try
            {
                // Lines are ordered by ID. IS_PAYMENT descending only affects the order of lines
                // that share an ID.
                string sql = @"SELECT T.ID,T.ORDER_ID,
                                                        T.TYPE AS ORDER_FEE_TYPE,
                                                       
                                                        T.MEMO,
                                                      
                                                        T.AMOUNT,
                                                        T.IS_PAYMENT,
                                                        T.MODIFY_DATE 
                                                        FROM T_ORDER_FEE T WHERE T.ORDER_ID=?  
                                                ORDER BY T.ID ASC,T.IS_PAYMENT DESC";
                // A null orderId is bound as 0. ChangeRowVisil calls this only after checking that
                // the id has a value.
                OrderFeeData = DataRequest.Query(sql, new object[] { orderId == null ? 0 : orderId }, new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse });

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 导出订单账单数据
        /// </summary>
        private void DownloadBill()
        {
            try
            {
                List<DataRow> dataRowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (dataRowList == null || dataRowList.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }
                // Client ids go into a HashSet, so duplicates collapse: two rows of client 7 and
                // one of client 9 give a set of two, and the export stops with a message.
                HashSet<string> clientIds = new HashSet<string>();
                List<long?> orderIds = new List<long?>();
                for (int i = 0; i < dataRowList.Count; i++)
                {
                    DataRow dataRow = dataRowList[i];
                    clientIds.Add(Converter.Convert<string>(dataRow["CLIENT_ID"]));
                    orderIds.Add(Converter.Convert<long?>(dataRow["ORDER_ID"]));
                }

                if (clientIds.Count > 1)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseChackOneClientData"));
                    return;
                }

                // The request carries settleMode 2, exportType 2 and the selected order ids, in
                // selection order, as a JSON array.
                var req = new { settleMode = 2, exportType = 2, orderIds };
                string json = JsonConvert.SerializeObject(req);

                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (sender, e) =>
                {
                    try
                    {
                        IsLoading = true;

                        Result<object> result = DataRequest.Post<object>("/fm/orderFee/downloadBill", json);
                        e.Result = result;

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    Result<object> result = (Result<object>)e.Result;
                    // The loading state clears before the result check, so it also clears when the
                    // worker failed and left no result.
                    IsLoading = false;
                    if (result == null)
                    {
                        return;
                    }
                    if (result.Status == "success")
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = Language.Get("Lang.characters.3");
                        saveFileDialog.RestoreDirectory = true;
                        // The default name carries the day as yyyyMMdd plus a random number, so
                        // repeated exports on one day get different suggestions.
                        saveFileDialog.FileName = $"OrderData-{DateTime.Now.ToString("yyyyMMdd")}{new Random().Next()}.xlsx";
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            // Data is read as a Base64 string holding the file bytes. A file
                            // already at the chosen path is deleted and then written again with
                            // these bytes.
                            var fileBytes = Convert.FromBase64String((string)result.Data);
                            if (System.IO.File.Exists(saveFileDialog.FileName))
                            {
                                System.IO.File.Delete(saveFileDialog.FileName);
                            }

                            System.IO.File.WriteAllBytes(saveFileDialog.FileName, fileBytes);
                            if (MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"),
                                    Language.Get("Lang.Title.Hint"),
                                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                System.Diagnostics.Process.Start(saveFileDialog.FileName);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                    }

                };

                backgroundWorker.RunWorkerAsync();



            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// 催缴话术
        /// </summary>
        public void Collection()
        {
            try
            {
                string strMsg = "";
                // A null DataList gives a null list and the PleaseCheckTheSata message. A table
                // with no selected rows gives an empty list, skips the loop and shows the success
                // toast.
                List<DataRow> dataRowList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList(); if (dataRowList != null)
                {
                    foreach (DataRow data in dataRowList)
                    {
                        int? billStatus = Converter.Convert<int?>(data["IS_PUBLISH"].ToString());
                        // Orders whose IS_PUBLISH is not 1 are added to the failure report instead
                        // of being posted.
                        if (!billStatus.HasValue || billStatus != 1)
                        {
                            strMsg = strMsg + Language.Get("Lang.CollectionFailed") + ":" + Language.Get("Lang.OrderUnpublish") + "\r\n";
                        }
                        else
                        {
                            // Each published order gets its own addFeeProcessing post with type 2,
                            // the record type that COLLECTION_TIMES counts. The post also carries
                            // the row's BILL_DATE, IS_PUBLISH and MEMO.
                            var req = new
                            {
                                orderId = Converter.Convert<int?>(data["ORDER_ID"].ToString()),
                                type = 2,
                                billDate = Converter.Convert<DateTime?>(data["BILL_DATE"].ToString()),
                                status = Converter.Convert<int?>(data["IS_PUBLISH"].ToString()),
                                memo = Converter.Convert<string>(data["MEMO"].ToString()),
                            };

                            try
                            {
                                string json = JsonConvert.SerializeObject(req);

                                Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/fm/orderFee/addFeeProcessing", json);
                                if (result.Status == "success")
                                {
                                    List<long?> orderIds = new List<long?>();
                                    orderIds.Add(req.orderId);
                                    // Each success reloads its row immediately, so
                                    // COLLECTION_TIMES on screen goes up by one per successful
                                    // post.
                                    RefreshSingleLine(orderIds);
                                }
                                else
                                {
                                    strMsg = strMsg + Language.Get("Lang.CollectionFailed") + ":" + result.Message + "\r\n";
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception during a post shows the message and returns, so
                                // remaining rows are skipped and no summary window appears.
                                MessageBox.Show(ex.Message);
                                return;
                            }
                        }
                    }
                    // Failure lines gathered along the way appear together in one text window;
                    // with none, a success toast appears instead.
                    if (!string.IsNullOrEmpty(strMsg))
                    {
                        Controls.TextWindow window = new Controls.TextWindow();
                        window.Text = strMsg;
                        window.ShowDialog();
                    }
                    else
                    {
                        Toast.Show(Language.Get("Lang.CollectionSuccess"));
                    }

                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        ///  特殊定价
        /// </summary>
        private void SpecialPrice()
        {
            try
            {
                List<DataRow> dataRowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();

                if (dataRowList == null || dataRowList.Count == 0)
                {
                    // Does nothing when no row is selected; no message is shown.
                    return;
                }

                // Only the first selected row is passed on. The dialog gets its ACTUAL_WEIGHT,
                // UNIT_PRICE and IS_PAYMENT_COMPLETED values plus a list holding its one order id.
                DataRow rowData = dataRowList[0];

                List<long?> ids = new List<long?>();
                ids.Add(Converter.Convert<long?>(rowData["ORDER_ID"].ToString()));

                SpecialPriceWindow specialPriceWindow = new SpecialPriceWindow();
                (specialPriceWindow.DataContext as SpecialPriceWindowViewModel).RealWeight = Converter.Convert<decimal?>(rowData["ACTUAL_WEIGHT"].ToString());
                (specialPriceWindow.DataContext as SpecialPriceWindowViewModel).UnitPrice = Converter.Convert<decimal?>(rowData["UNIT_PRICE"].ToString());
                (specialPriceWindow.DataContext as SpecialPriceWindowViewModel).IsPaymentCompleted = Converter.Convert<int?>(rowData["IS_PAYMENT_COMPLETED"].ToString());
                (specialPriceWindow.DataContext as SpecialPriceWindowViewModel).Ids = ids;


                // A confirmed dialog reloads that single order; the id list handed to the dialog
                // is reused for the refresh.
                if (specialPriceWindow.ShowDialog() == true)
                {
                    RefreshSingleLine(ids);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Toggles the payment status of each selected bill: PAYMENT_STATUS 0 becomes 1, and any
        /// other value, null included, becomes 0. Bills with STATUS 1, and bills whose
        /// THIS_BILL_AMOUNT is not zero, are reported instead of updated; a null amount counts as
        /// not zero. Each success reruns the whole search with Query("1").
        /// </summary>
        public void UpdatePaymentStatus()
        {
            try
            {
                string strMsg = "";
                List<DataRow> dataRowList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (dataRowList != null)
                {
                    foreach (DataRow data in dataRowList)
                    {
                        int? status = Converter.Convert<int?>(data["STATUS"].ToString());

                        if (status == 1)
                        {
                            strMsg = strMsg + Language.Get("Lang.UpdateFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + Language.Get("Lang.BillUnpublish") + "\r\n";
                        }
                        else
                        {
                            if (Converter.Convert<decimal?>(data["THIS_BILL_AMOUNT"].ToString()) != 0)
                            {
                                strMsg = strMsg + Language.Get("Lang.UpdateFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + Language.Get("Lang.UpdatePayStatusFail") + "\r\n";
                            }
                            else
                            {
                                // paymentStatus defaults to 0 and becomes 1 only when the current
                                // PAYMENT_STATUS converts to 0.
                                int paymentStatus = 0;
                                status = Converter.Convert<int?>(data["PAYMENT_STATUS"].ToString());
                                if (status == 0)
                                {
                                    paymentStatus = 1;
                                }

                                var req = new
                                {
                                    id = Converter.Convert<int?>(data["ID"].ToString()),
                                    billDate = Converter.Convert<DateTime?>(data["BILL_DATE"].ToString()),
                                    memo = Converter.Convert<string>(data["MEMO"].ToString()),
                                    paymentStatus
                                };

                                string json = JsonConvert.SerializeObject(req);
                                Result<object> result = Core.Proxy.DataRequest.Post<object>("/fm/clientBill/update", json);
                                if (result.Status == "success")
                                {
                                    // Each successful row starts a new background search through
                                    // Query("1"), so three successes start three searches.
                                    Query("1");
                                }
                                else
                                {
                                    strMsg = strMsg + Language.Get("Lang.UpdateFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + result.Message + "\r\n";
                                }
                            }
                        }

                    }

                    if (!string.IsNullOrEmpty(strMsg))
                    {

                        Controls.TextWindow window = new Controls.TextWindow();
                        window.Text = strMsg;
                        window.ShowDialog();
                    }
                    else
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 单行刷新
        /// </summary>
        /// <param name="orderIds"></param>
        private void RefreshSingleLine(List<long?> orderIds, string paramName, object value)
        {
            try
            {
                // Sets one named column to the given value on every loaded row whose ORDER_ID
                // equals a non-null id in orderIds, without reading the database. UpdateMemo uses
                // it to write FEE_MEMO. A column name that is not in the table throws, and the
                // exception is rethrown.
                foreach (DataRow row in DataList.Rows)
                {
                    long? id = Converter.Convert<long?>(row["ORDER_ID"]);
                    foreach (var item in orderIds)
                    {
                        if (item.HasValue)
                        {
                            if (item == id)
                            {
                                row[paramName] = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                throw;
            }
        }
        /// <summary>
        /// Reloads each loaded row whose ORDER_ID is in orderIds, using one queryOrderById call per
        /// match, and copies the listed columns back. Columns not listed, such as CLIENT_ID, MEMO,
        /// MY_AMOUNT, CHECK_RESULT and IsSelected, keep their values, so check results and the
        /// selection survive a refresh. A null lookup leaves the row as it was. TotalFee and
        /// TotalWeight are not recomputed here.
        /// </summary>
        private void RefreshSingleLine(List<long?> orderIds)
        {
            try
            {
                foreach (DataRow row in DataList.Rows)
                {
                    long? id = Converter.Convert<long?>(row["ORDER_ID"]);
                    foreach (var item in orderIds)
                    {
                        if (item.HasValue)
                        {
                            if (item == id)
                            {
                                // Each matching row costs one database read. An id listed twice in
                                // orderIds causes a second read of the same row.
                                Dictionary<string, object> tempRow = queryOrderById(id);
                                if (tempRow != null)
                                {
                                    // Every key read here must be in queryOrderById's select list.
                                    // A missing key makes the Dictionary indexer throw, and the
                                    // exception reaches the caller through the rethrow below.
                                    row["STORAGE_DATE"] = tempRow["STORAGE_DATE"];
                                    row["EXPRESS_NAME"] = tempRow["EXPRESS_NAME"];
                                    row["EXPRESS_MODEL_CODE"] = tempRow["EXPRESS_MODEL_CODE"];
                                    row["WAYBILL_NUM"] = tempRow["WAYBILL_NUM"];
                                    row["REFER_NUM"] = tempRow["REFER_NUM"];
                                    row["TRACKING_NUM"] = tempRow["TRACKING_NUM"];
                                    row["FBA_NUM"] = tempRow["FBA_NUM"];
                                    row["FEE_MEMO"] = tempRow["FEE_MEMO"];
                                    row["LADING_NUM"] = tempRow["LADING_NUM"];
                                    row["CONTAINER_NUM"] = tempRow["CONTAINER_NUM"];
                                    row["BILL_DATE"] = tempRow["BILL_DATE"];
                                    row["PAYDAYS"] = tempRow["PAYDAYS"];
                                    row["COLLECTION_TIMES"] = tempRow["COLLECTION_TIMES"];
                                    row["ACTUAL_WEIGHT"] = tempRow["ACTUAL_WEIGHT"];
                                    row["SCALE_WEIGHT"] = tempRow["SCALE_WEIGHT"];
                                    row["VOLUMETRIC_WEIGHT"] = tempRow["VOLUMETRIC_WEIGHT"];
                                    row["IS_PUBLISH"] = tempRow["IS_PUBLISH"];
                                    row["IS_TAX"] = tempRow["IS_TAX"];
                                    row["IS_INSURED"] = tempRow["IS_INSURED"];
                                    row["VOLUMETRIC_WEIGHT_MODE"] = tempRow["VOLUMETRIC_WEIGHT_MODE"];
                                    row["VOLUMETRIC_WEIGHT_DESCRIPTION"] = tempRow["VOLUMETRIC_WEIGHT_DESCRIPTION"];
                                    row["UNIT_PRICE"] = tempRow["UNIT_PRICE"];
                                    row["ORDER_STATUS"] = tempRow["ORDER_STATUS"];
                                    row["PRODUCT_CHANNEL_TYPE"] = tempRow["PRODUCT_CHANNEL_TYPE"];
                                    row["ORDER_AMOUNT"] = tempRow["ORDER_AMOUNT"];
                                    row["DES"] = tempRow["DES"];
                                    row["ORDER_AMOUNT_PAID"] = tempRow["ORDER_AMOUNT_PAID"];
                                    row["ORDER_AMOUNT_NO_PAID"] = tempRow["ORDER_AMOUNT_NO_PAID"];
                                    row["IS_PAYMENT_COMPLETED"] = tempRow["IS_PAYMENT_COMPLETED"];
                                    row["CLIENT_NAME"] = tempRow["CLIENT_NAME"];
                                    row["PAY_ACCOUNT"] = tempRow["PAY_ACCOUNT"];
                                    row["SETTLEMENT_MODE"] = tempRow["SETTLEMENT_MODE"];
                                    row["PAYDAYS"] = tempRow["PAYDAYS"];
                                    row["CREDIT_LIMIT"] = tempRow["CREDIT_LIMIT"];
                                    row["MANAGER_NAME"] = tempRow["MANAGER_NAME"];
                                    row["CUSTOMER_BALANCE"] = tempRow["CUSTOMER_BALANCE"];
                                    row["SETTLER_NAME"] = tempRow["SETTLER_NAME"];

                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                throw;
            }
        }

        /// <summary>
        /// Reads one order with the same joins and computed columns as the list query, so that
        /// RefreshSingleLine can copy them over. Any exception returns null, which the caller
        /// treats as nothing to update.
        /// </summary>
        private Dictionary<string, object> queryOrderById(long? orderId)
        {
            // Unlike the list query, this select has no payment-time join, no filters and no
            // paging. So it returns the order's current values even when the order no longer
            // matches the search on screen.
            string sql = $@"select
                                           o.id order_id,
                                            o.storage_date,
                                            o.client_id,
                                            o.bill_date,
                                            o.create_date,
                                            e.name         express_name,
                                            e.id as  express_id,
                                            e.code as express_model_code,
                                            o.waybill_num,
                                            o.refer_num,
                                            o.tracking_num,
                                            o.fba_num,
                                             o.memo3 as fee_memo,
                                             ott.lading_num,
                                             ott.container_num,
                                            o.actual_weight,
                                            o.scale_weight,
                                            o.volumetric_weight,
                                            o.is_publish,
                                             o.is_tax,
                                             o.is_insured,
                                            o.volumetric_weight_mode,
                                            o.volumetric_weight_description,
                                            nvl(o.unit_price,0.00) as unit_price,
                                            o.status as order_status,
                                            e.type as product_channel_type,
                                            nvl(o.total_amount,0) as order_amount,
                                             ccc.name as des,
                                          (select count(*) from t_client_bill_processing p where p.order_id=o.id and p.type=2) as Collection_times,
                                             nvl(off.total_is_payment_fee,0.00) as order_amount_paid,
                                             (nvl(o.total_amount,0.00)-nvl(off.total_is_payment_fee,0.00)) as order_amount_no_paid,
                                             case
                                             when nvl(o.total_amount, 0.00) = 0 or (nvl(o.total_amount, 0.00) > 0 and
                                                  nvl(o.total_amount, 0.00) -
                                                  nvl(off.total_is_payment_fee, 0.00) = 0) then
                                              '1'
                                             else
                                              '0'
                                           end as is_payment_completed,     
                                            c.name         client_name,
                                                 p.pay_account,
                                                 c.settlement_mode,
                                                 c.paydays,
                                                 c.credit_limit,
                                                 c.manager_name,
                                                 c.settler_name,
                                                 nvl(ca.amount, 0) customer_balance
                                            from t_order o
                                          
                                            left join t_order_tracking ott on ott.order_id=o.id
                                            left join t_client c on o.client_id = c.id
                                            inner join t_client_payment p on p.client_id=c.id and p.bill_type is null
                                            left join t_cache_amount ca
                                                                on p.pay_account = ca.pay_account
                                            left join t_product_channel e on o.express_model_code = e.code
                                            left join (select c.code,min(c.cname) as name,count(*) from t_country c
                                                                    group by c.code having count(*)>=1) ccc on ccc.code =o.des
                                            left join (select sum(nvl(amount,0.00)) as total_is_payment_fee,
                                              order_id
                                            from t_order_fee
                                            where is_payment = 1 group by order_id)  off on off.order_id = o.id where  o.id = {orderId}";
            try
            {
                // QueryDictionary turns the single-row result into a map from column name to
                // value; the catch below swallows any exception and returns null.
                return DataRequest.QueryDictionary(sql);
            }
            catch (Exception ex)
            {

                return null;
            }
        }

        #endregion
    }
}
