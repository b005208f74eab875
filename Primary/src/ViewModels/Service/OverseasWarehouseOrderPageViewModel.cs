/*
 * Drives an order list screen. Query turns the filter properties into Oracle SQL conditions with
 * positional "?" values and runs the request on a BackgroundWorker. It then either replaces or
 * extends the shared DataTable and recomputes TotalCount, TotalFee and TotalWeight from it.
 * Remove, keep, delete and the detail exports all read the IsSelected and ID columns of that same
 * table, so they need a loaded table. Editing goes through a detail window, after which
 * RefreshSingleLine patches the edited row using queryOrderById. Typed destination text narrows
 * the country list in SelectDes, and DesSelectionChanged reloads the product channels for the
 * chosen DesCode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Data;
using System.Windows;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Core.Proxy;
using System.Windows.Controls;
using Primary.Views.WIN;
using System.Linq;
using Export;
using Controls;
using Primary.Models;
using Primary.Utils;
using Primary.Views;
using Core.Utils;
using Primary.Data;
using Core;
using Controls.ViewModels;
using System.ComponentModel;

namespace Primary.ViewModels.service
{
    /// <summary>
    /// Every property setter calls RaisePropertyChanged with its own name so WPF bindings refresh.
    /// The instance holds the filter values, the loaded DataTable and the running totals, and every
    /// command handler in this class reads or changes that shared state.
    /// </summary>
    public class OverseasWarehouseOrderPageViewModel : NotificationObject
    {
        /// <summary>
        /// Query receives the string argument as its type. "1" fetches the first window and
        /// replaces the table. "2" moves PageArgument forward by 5000 rows and appends the fetched
        /// rows to the table already shown.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        /// <summary>
        /// 注册按钮
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand<object> CallCommand3 { get; private set; }
        /// <summary>
        /// The commands in this class are built without a CanExecute delegate, so Prism treats them
        /// as always enabled. The IsHidden visibility properties only hide the matching buttons and
        /// do not stop a command from running if it is invoked some other way.
        /// </summary>
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ExportDetailedCommand { get; private set; }
        public DelegateCommand ExportFBADetailedCommand { get; private set; }
        /// <summary>
        /// Wired to the same Update method as UpdateCommand, so a double-click edits whichever row
        /// is current in Row. With no current row it shows the "please check" message instead of
        /// opening the detail window.
        /// </summary>
        public DelegateCommand MouseDoubleClickModifyCommand { get; private set; }
        /// <summary>
        /// Runs SelectDes, which filters SaveDataDes by the text in Des, writes the result to
        /// DataDes and opens the destination drop-down.
        /// </summary>
        public DelegateCommand SelectDesCommand { get; private set; }
        //调用打印Fba仓库标签
        public DelegateCommand PrintFbaWarehouseReceiptLabelCommand { get; private set; }

        //调用fba打印上架标签
        public DelegateCommand PrintFbaSquattingLabelCommand { get; private set; }

        //调用fba打印货物标签
        public DelegateCommand PrintFbaBillCommand { get; private set; }

        public DelegateCommand FirstPageCommand { get; private set; }
        public DelegateCommand PreviousPageCommand { get; private set; }
        public DelegateCommand NextPageCommand { get; private set; }
        public DelegateCommand LastPageCommand { get; private set; }
        public DelegateCommand SelectPageSizeCommand { get; private set; }


        public DelegateCommand CostInfoCommand { get; private set; }
        public DelegateCommand OrderFeeInfoCommand { get; private set; }
        /// <summary>
        /// 跟踪编辑
        /// </summary>
        public DelegateCommand TrackCommand { get; private set; }
        //移除已选
        /// <summary>
        /// 移除已选
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        /// <summary>
        /// 保留已选
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }


        /// <summary>
        /// Runs DesSelectionChanged, which rebuilds DataExpressModel from the database for the
        /// current DesCode. Because the collection is replaced, any channel ticks made before are
        /// lost.
        /// </summary>
        public DelegateCommand DesSelectionChangedCommand { get; private set; }

        private string _selectionFormat;
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                // Property names are passed as string literals throughout this class, so renaming
                // a property also means renaming its string, or bound controls stop updating for
                // it.
                RaisePropertyChanged("SelectionFormat");
            }
        }
        /// <summary>
        /// 批量面单页小计
        /// </summary>
        private int _pageCount;
        /// <summary>
        /// A type "1" query copies this value into PageArgument.RowsStart, and each later type "2"
        /// call steps forward by 5000 from there. It is therefore the start value that
        /// SqlUtils.ConvertSql receives for the first request and the base of every later step.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// 是否隐藏productChannelType  
        /// </summary>
        private string _isHiddenProductChannelTypeCommand;
        /// <summary>
        /// Holds a VisibilityModel string rather than a bool. The constructor sets it to VISIBLE
        /// with no permission check, and nothing else in this class changes it afterwards.
        /// </summary>
        public string IsHiddenProductChannelTypeCommand
        {
            get { return _isHiddenProductChannelTypeCommand; }
            set
            {
                _isHiddenProductChannelTypeCommand = value;
                RaisePropertyChanged("IsHiddenProductChannelTypeCommand");
            }
        }

        private int? _productChannelType;
        public int? ProductChannelType
        {
            get { return _productChannelType; }
            set
            {
                _productChannelType = value;
                RaisePropertyChanged("ProductChannelType");
            }
        }

        //经理
        private string _sHiddenManagermentCommand;
        /// <summary>
        /// 是否隐藏运客经理
        /// </summary>
        public string IsHiddenManagermentCommand
        {
            get { return _sHiddenManagermentCommand; }
            set
            {
                _sHiddenManagermentCommand = value;
                RaisePropertyChanged("IsHiddenManagermentCommand");
            }
        }
        //经理
        private string _managerment;
        /// <summary>
        /// Query compares C.MANAGER_NAME to this text by exact equality as a bound value. A blank
        /// value, or one equal to the localized "All" text, adds no manager condition at all.
        /// </summary>
        public string Managerment
        {
            get { return _managerment; }
            set
            {
                _managerment = value;
                RaisePropertyChanged("Managerment");
            }
        }
        private string _selectedDownLoadTemplate;
        /// <summary>
        /// ExportFbaOrderDetail maps this to a delivery type by comparing it with the localized
        /// names that also fill DownLoadTemplate. It therefore holds a display name string, not a
        /// numeric value.
        /// </summary>
        public string SelectedDownLoadTemplate
        {
            get { return _selectedDownLoadTemplate; }
            set
            {
                _selectedDownLoadTemplate = value;
                RaisePropertyChanged("SelectedDownLoadTemplate");
            }
        }

        private List<IntEntry> _downLoadTemplate;
        /// <summary>
        /// Only Name is set on these entries and Value is left unset. Code that needs a number has
        /// to map the chosen name, as ExportFbaOrderDetail does with its two comparisons.
        /// </summary>
        public List<IntEntry> DownLoadTemplate
        {
            get { return _downLoadTemplate; }
            set
            {
                _downLoadTemplate = value;
                RaisePropertyChanged("DownLoadTemplate");
            }
        }

        private List<IntEntry> _downLoadBillTemplate;
        /// <summary>
        /// Holds the same two localized names as DownLoadTemplate, again with only Name set on each
        /// entry.
        /// </summary>
        public List<IntEntry> DownLoadBillTemplate
        {
            get { return _downLoadBillTemplate; }
            set
            {
                _downLoadBillTemplate = value;
                RaisePropertyChanged("DownLoadBillTemplate");
            }
        }

        /// <summary>
        /// This field and the other IsHidden fields below hold VisibilityModel strings. The
        /// constructor first sets each one to COLLAPSED and switches it to VISIBLE only when the
        /// matching permission check passes, so without the permission the button stays collapsed.
        /// </summary>
        private string _isHiddenOrderTrackCommand;

        /// <summary>
        /// 是否隐藏轨迹接口查询按钮
        /// </summary>
        public string IsHiddenOrderTrackCommand
        {
            get { return _isHiddenOrderTrackCommand; }
            set
            {
                _isHiddenOrderTrackCommand = value;
                RaisePropertyChanged("IsHiddenOrderTrackCommand");
            }
        }

        private string _isHiddenExportFeeCommand;

        /// <summary>
        /// 批量导出费用按钮是否显示
        /// </summary>
        public string IsHiddenExportFeeCommand
        {
            get { return _isHiddenExportFeeCommand; }
            set
            {
                _isHiddenExportFeeCommand = value;
                RaisePropertyChanged("IsHiddenExportFeeCommand");
            }
        }

        private string _isHiddenDoloadLabelOrderCommand;

        /// <summary>
        /// 下载合箱标签按钮是否显示
        /// </summary>
        public string IsHiddenDoloadLabelOrderCommand
        {
            get { return _isHiddenDoloadLabelOrderCommand; }
            set
            {
                _isHiddenDoloadLabelOrderCommand = value;
                RaisePropertyChanged("IsHiddenDoloadLabelOrderCommand");
            }
        }


        private string _isHiddenOrderFeeCommand;

        /// <summary>
        /// 费用是否显示
        /// </summary>
        public string IsHiddenOrderFeeCommand
        {
            get { return _isHiddenOrderFeeCommand; }
            set
            {
                _isHiddenOrderFeeCommand = value;
                RaisePropertyChanged("IsHiddenOrderFeeCommand");
            }
        }

        private string _isHiddenOrderCostCommand;

        /// <summary>
        /// 是否隐藏添加成本
        /// </summary>
        public string IsHiddenOrderCostCommand
        {
            get { return _isHiddenOrderCostCommand; }
            set
            {
                _isHiddenOrderCostCommand = value;
                RaisePropertyChanged("IsHiddenOrderCostCommand");
            }
        }


        private string _isHiddenAddCommand;

        /// <summary>
        /// 是否隐藏添加
        /// </summary>
        public string IsHiddenAddCommand
        {
            get { return _isHiddenAddCommand; }
            set
            {
                _isHiddenAddCommand = value;
                RaisePropertyChanged("IsHiddenAddCommand");
            }
        }

        private string _isHiddenUpdateCommand;

        /// <summary>
        /// 是否隐藏修改
        /// </summary>
        public string IsHiddenUpdateCommand
        {
            get { return _isHiddenUpdateCommand; }
            set
            {
                _isHiddenUpdateCommand = value;
                RaisePropertyChanged("IsHiddenUpdateCommand");
            }
        }

        private string _isHiddenExportCommand;

        /// <summary>
        /// 是否隐藏导出
        /// </summary>
        public string IsHiddenExportCommand
        {
            get { return _isHiddenExportCommand; }
            set
            {
                _isHiddenExportCommand = value;
                RaisePropertyChanged("IsHiddenExportCommand");
            }
        }

        private string _isHiddenDoloadCommand;

        /// <summary>
        /// 是否隐藏批量下载面单
        /// </summary>
        public string IsHiddenDoloadCommand
        {
            get { return _isHiddenDoloadCommand; }
            set
            {
                _isHiddenDoloadCommand = value;
                RaisePropertyChanged("IsHiddenDoloadCommand");
            }
        }

        private string _isHiddenDoloadBillCommand;

        /// <summary>
        /// 是否隐藏批量下载托寄面单
        /// </summary>
        public string IsHiddenDoloadBillCommand
        {
            get { return _isHiddenDoloadBillCommand; }
            set
            {
                _isHiddenDoloadBillCommand = value;
                RaisePropertyChanged("IsHiddenDoloadBillCommand");
            }
        }

        private string _isHiddenDeleteCommand;

        /// <summary>
        /// 是否隐藏删除
        /// </summary>
        public string IsHiddenDeleteCommand
        {
            get { return _isHiddenDeleteCommand; }
            set
            {
                _isHiddenDeleteCommand = value;
                RaisePropertyChanged("IsHiddenDeleteCommand");
            }
        }

        /// <summary>
        /// 正在加载
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// DoWork sets this to true on the worker thread, and RunWorkerCompleted sets it back to
        /// false. It therefore covers the whole request and is cleared again even when the request
        /// throws and no result comes back.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// Client fills this from the selection window. Query does not read it. It filters by the
        /// ClientName text instead, so a typed name and a picked client reach the SQL the same way.
        /// </summary>
        private int? _clientId;

        /// <summary>
        /// 客户编号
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
        /// This is either typed in or set by Client after a selection. Query adds it as a bound
        /// value rather than writing it into the SQL text, so quotes in a client name do not change
        /// the statement.
        /// </summary>
        private string _clientName;
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// 运单编号
        /// </summary>
        private string _waybillNumber;
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }
        /// <summary>
        /// 参考编号
        /// </summary>
        private string _referenceNo;
        public string ReferenceNo
        {
            get { return _referenceNo; }
            set
            {
                _referenceNo = value;
                RaisePropertyChanged("ReferenceNo");
            }
        }

        /// <summary>
        /// 目的地
        /// </summary>
        private string _des;
        /// <summary>
        /// Free text from the destination box. SelectDes reads it to filter the country list, while
        /// Query ignores it and filters by DesCode instead.
        /// </summary>
        public string Des
        {
            get { return _des; }
            set
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }
        /// <summary>
        /// 对象状态
        /// </summary>
        private int? _state;
        public int? State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }
        /// <summary>
        /// 入库时间
        /// </summary>
        private DateTime? _checkInBeginDate;
        public DateTime? CheckInBeginDate
        {
            get { return _checkInBeginDate; }
            set
            {
                _checkInBeginDate = value;
                RaisePropertyChanged("CheckInBeginDate");
            }
        }
        /// <summary>
        /// 入库时间
        /// </summary>
        private DateTime? _checkInEndDate;
        public DateTime? CheckInEndDate
        {
            get { return _checkInEndDate; }
            set
            {
                _checkInEndDate = value;
                RaisePropertyChanged("CheckInEndDate");
            }
        }
        /// <summary>
        /// 出库时间
        /// </summary>
        private DateTime? _checkOutBeginDate;
        public DateTime? CheckOutBeginDate
        {
            get { return _checkOutBeginDate; }
            set
            {
                _checkOutBeginDate = value;
                RaisePropertyChanged("CheckOutBeginDate");
            }
        }
        /// <summary>
        /// 出库时间
        /// </summary>
        private DateTime? _checkOutEndDate;
        public DateTime? CheckOutEndDate
        {
            get { return _checkOutEndDate; }
            set
            {
                _checkOutEndDate = value;
                RaisePropertyChanged("CheckOutEndDate");
            }
        }
        /// <summary>
        /// 快件类型
        /// </summary>
        private int? _goodsType;
        public int? GoodsType
        {
            get { return _goodsType; }
            set
            {
                _goodsType = value;
                RaisePropertyChanged("GoodsType");
            }
        }

        /// <summary>
        /// 订单状态
        /// </summary>
        private int? _orderStatus;
        public int? OrderStatus
        {
            get { return _orderStatus; }
            set
            {
                _orderStatus = value;
                RaisePropertyChanged("OrderStatus");
            }
        }
        private DataTable _dataTable;
        /// <summary>
        /// Holds the rows from the last query. Query passes DataColumnUtils.IsSelectedDefaultFalse
        /// when loading them, and every row action parses the IsSelected column with bool.Parse.
        /// Assigning a new table raises the DataTable change. Rows.Add and Rows.Remove change the
        /// same object and raise nothing from this setter.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private DataRowView _row;
        /// <summary>
        /// The grid's current row. Update reads its ID, while Delete and the exports use the ticked
        /// IsSelected rows, so the current row and the ticked rows can be different orders.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        private bool? _isReadOnlyTextBox;
        /// <summary>
        /// 是否禁用客户公司
        /// </summary>
        public bool? IsReadOnlyTextBox
        {
            get { return _isReadOnlyTextBox; }
            set
            {
                _isReadOnlyTextBox = value;
                RaisePropertyChanged("IsReadOnlyTextBox");
            }
        }
        private int _numberType;
        /// <summary>
        /// Chooses which column or columns Query searches with the Number text. Each value is
        /// handled by its own branch in Query.
        /// </summary>
        public int NumberType
        {
            get { return _numberType; }
            set
            {
                _numberType = value;
                RaisePropertyChanged("NumberType");
            }
        }
        public string _number;
        /// <summary>
        /// Query splits this text on runs of whitespace, so several numbers can be pasted at once.
        /// For example, "A1  B2" followed by a line break and "C3" gives the three terms A1, B2 and
        /// C3, and each is passed to SqlUtils.getOracleSQLLike.
        /// </summary>
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                RaisePropertyChanged("Number");
            }
        }
        private ObservableCollection<ProductModel> _dataExpressModel;
        /// <summary>
        /// Product channels with tick boxes. The constructor fills it from DynamicDataProvider,
        /// leaving out Type 1 entries, and DesSelectionChanged replaces it as a whole. Query reads
        /// IsSelected and Code from these entries.
        /// </summary>
        public ObservableCollection<ProductModel> DataExpressModel
        {
            get { return _dataExpressModel; }
            set
            {
                _dataExpressModel = value;
                RaisePropertyChanged("DataExpressModel");
            }
        }
        private List<IntEntry> _dataStatus;
        /// <summary>
        /// Status entries from EnumProvider with Optional set. Query reads the IsSelected flag and
        /// Value of each entry to build the status condition.
        /// </summary>
        public List<IntEntry> DataStatus
        {
            get { return _dataStatus; }
            set
            {
                _dataStatus = value;
                RaisePropertyChanged("dataStatus");
            }
        }
        private List<Country> _dataDes;
        /// <summary>
        /// The list the destination drop-down shows. SelectDes sets it either to the SaveDataDes
        /// list itself or to a filtered copy of it.
        /// </summary>
        public List<Country> DataDes
        {
            get { return _dataDes; }
            set
            {
                _dataDes = value;
                RaisePropertyChanged("DataDes");
            }
        }

        private bool _isDropDownOpen;

        /// <summary>
        /// SelectDes sets this to true after every filter pass, including one that leaves no
        /// matches, so the drop-down opens while the user types.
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
        /// The full country list that SelectDes filters from. It has to be set before the user
        /// types. While it is null, any text in Des makes the Where call throw, which SelectDes
        /// catches and shows as a message.
        /// </summary>
        public List<Country> SaveDataDes
        {
            get { return _saveDataDes; }
            set
            {
                _saveDataDes = value;
                RaisePropertyChanged("SaveDataDes");
            }
        }
        /// <summary>
        /// When this is not null, Query binds it and matches o.DELIVERY_TYPE exactly. Null means
        /// orders of any delivery type are listed.
        /// </summary>
        private int? _deliveryType;
        /// <summary>
        /// 运输方式
        /// </summary>
        public int? DeliveryType
        {
            get { return _deliveryType; }
            set
            {
                _deliveryType = value;
                RaisePropertyChanged("DeliveryType");
            }
        }

        private int _pageSize;
        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                // The guard skips RaisePropertyChanged when the same value is set again, which the
                // plain setters above do not do. The paging and total properties below follow the
                // same pattern.
                if (_pageSize != value)
                {
                    _pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }
        private int _currentPage;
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
        private int _totalPage;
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

        /// <summary>
        /// After a query this equals DataTable.Rows.Count. RemoveSelectedItem lowers it by the
        /// number of rows removed, and KeepSelectedItem sets it to the number of rows kept.
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// 总条数
        /// </summary>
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
        /// A null total means some summed value was missing, or the table was empty when the sum
        /// was computed. See the completion handler in Query and the remove and keep actions.
        /// </summary>
        private decimal? _totalWeight;
        /// <summary>
        /// 总重
        /// </summary>
        public decimal? TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                // For nullable decimals the != operator is lifted. Null against null counts as
                // equal and null against 5 as different, so changing from a number to null still
                // raises the change.
                if (_totalWeight != value)
                {
                    _totalWeight = value;
                    RaisePropertyChanged("TotalWeight");
                }

            }
        }

        /// <summary>
        /// After each query this is the Compute sum of TOTAL_AMOUNT over every row in the table.
        /// The remove and keep actions then adjust it row by row.
        /// </summary>
        private decimal? _totalFee;
        /// <summary>
        /// 总费用
        /// </summary>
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

        private string _desCode;
        /// <summary>
        /// The chosen destination code. Query matches o.des exactly against it as a bound value,
        /// and DesSelectionChanged limits the product channels to countries with this code.
        /// </summary>
        public string DesCode
        {
            get { return _desCode; }
            set
            {
                if (_desCode != value)
                {
                    _desCode = value;
                    RaisePropertyChanged("DesCode");
                }
            }
        }
        // 移除已选
        public void RemoveSelectedItem()
        {
            try
            {
                // DataTable is null before the first query, so this returns without doing anything
                // instead of throwing.
                if (DataTable == null) { return; }

                // bool.Parse throws on DBNull or empty text, so every row must carry an
                // "IsSelected" value of True or False. The catch below then shows the message and
                // removes nothing.
                var items = DataTable.AsEnumerable().Where(i =>
                {
                    return bool.Parse(i["IsSelected"].ToString());
                }).ToList();

                // Rows are removed one by one, so if a row fails partway through, the earlier rows
                // are already gone and the totals already lowered.
                foreach (var item in items)
                {
                    // The running totals are lowered per removed row. A null amount or weight
                    // makes the whole total null from then on, since nullable arithmetic with null
                    // gives null.
                    TotalFee = TotalFee - item["TOTAL_AMOUNT"].ToString().Convert<decimal?>();
                    TotalWeight = TotalWeight - item["ACTUAL_WEIGHT"].ToString().Convert<decimal?>();
                    // Rows.Remove takes the row out of the table entirely rather than marking it
                    // deleted, so the grid drops it at once and later Compute sums no longer see
                    // it.
                    DataTable.Rows.Remove(item);
                }

                //总单数计算
                TotalCount = TotalCount - items.Count();
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and not rethrown, so the command that ran this
                // never passes an exception up to the view.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        //保留已选
        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null) { return; }
                // The selection is read before the new table is built, so an IsSelected value that
                // cannot be parsed stops the method before the totals are reset.
                var items = DataTable.AsEnumerable().Where(i =>
                {
                    return bool.Parse(i["IsSelected"].ToString());
                }).ToList();
                var newTable = new DataTable();
                // Clone copies only the schema, including the IsSelected column, so the rows kept
                // below keep their selection.
                newTable = DataTable.Clone();
                // The totals restart at zero and are rebuilt from the kept rows only. For example,
                // kept amounts of 5 and 7 give a TotalFee of 12.
                TotalFee = 0;
                TotalWeight = 0;
                foreach (var item in items)
                {
                    // ItemArray copies the row's values in column order. They line up because
                    // newTable is a clone of the same schema. The original row stays in the old
                    // table, which is let go when DataTable is replaced.
                    newTable.Rows.Add(item.ItemArray);
                    TotalFee = TotalFee + item["TOTAL_AMOUNT"].ToString().Convert<decimal?>();
                    TotalWeight = TotalWeight + item["ACTUAL_WEIGHT"].ToString().Convert<decimal?>();
                }
                // Replacing the table, rather than removing rows from it, gives the bound grid a
                // new source to show.
                DataTable = newTable;
                //总单数计算
                TotalCount = items.Count();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs as the user types in the destination box. For example, "us" is upper-cased to "US"
        /// for the code test, but the English-name test looks for "us" exactly as typed. An English
        /// name that has those letters only in capitals therefore matches only if its code also
        /// contains "US".
        /// </summary>
        private void SelectDes()
        {
            try
            {
                // A box holding only spaces counts as empty here and restores the whole list.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    // An empty entry restores the full saved country list.
                    DataDes = SaveDataDes;
                }
                else
                {
                    char[] arrChar = Des.ToCharArray();
                    // The filter is re-evaluated for every character and only the last character's
                    // result remains. A last character in the CJK range (0x4E00–0x9FBB) searches
                    // Chinese names, and any other last character searches codes and English
                    // names.
                    for (int i = 0; i < arrChar.Length; i++)
                    {
                        if (arrChar[i] >= 0x4e00 && arrChar[i] <= 0x9fbb)
                        {
                            // Des is used untrimmed here, while the other branch trims it, so a
                            // leading space remains part of the Chinese-name search.
                            DataDes = SaveDataDes.Where(p => p.Cname.Contains(Des)).ToList();
                        }
                        else
                        {
                            // Codes are compared upper-cased and English names case-sensitively.
                            // Countries without a code are never offered here.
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
        /// Builds the screen state without running any query. It sets button visibility from
        /// permissions, wires the commands, and loads the status list, the product list and the
        /// template names. DataTable stays null until Query first runs.
        /// </summary>
        public OverseasWarehouseOrderPageViewModel()
        {
            // Every role-gated button starts collapsed and is shown only when the user holds the
            // matching permission, checked by its localized permission name.
            IsHiddenManagermentCommand = VisibilityModel.VISIBLE;
            // These two are shown to every user, with no permission check.
            IsHiddenProductChannelTypeCommand = VisibilityModel.VISIBLE;

            // Every gated button is collapsed first, so each check below only has to turn on what
            // is granted and any permission that is not found leaves its button hidden.
            IsHiddenAddCommand = VisibilityModel.COLLAPSED;
            IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
            IsHiddenExportCommand = VisibilityModel.COLLAPSED;
            IsHiddenDoloadCommand = VisibilityModel.COLLAPSED;
            IsHiddenDoloadBillCommand = VisibilityModel.COLLAPSED;
            IsHiddenDeleteCommand = VisibilityModel.COLLAPSED;
            IsHiddenOrderFeeCommand = VisibilityModel.COLLAPSED;
            IsHiddenOrderCostCommand = VisibilityModel.COLLAPSED;
            IsHiddenExportFeeCommand = VisibilityModel.COLLAPSED;
            IsHiddenOrderTrackCommand = VisibilityModel.COLLAPSED;
            IsHiddenDoloadLabelOrderCommand = VisibilityModel.COLLAPSED;

            // Each check is independent, so any mix of granted permissions maps directly onto the
            // matching buttons.
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.AddOrder")))
            {
                IsHiddenAddCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.UpdateOrder")))
            {
                IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.ExportOrder")))
            {
                IsHiddenExportCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.DoloadOrder")))
            {
                IsHiddenDoloadCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.DoloadOrderBill")))
            {
                IsHiddenDoloadBillCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.DeleteOrder")))
            {
                IsHiddenDeleteCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.AddCost")))
            {
                IsHiddenOrderCostCommand = VisibilityModel.VISIBLE;
            }

            // The fee button shows if any one of add, update or query fee is granted.
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.AddFee")) || Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.UpdateFee")) || Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.QueryFee")))
            {
                IsHiddenOrderFeeCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.ExportFee")))
            {
                IsHiddenExportFeeCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.DoloadLabelOrder")))
            {
                IsHiddenDoloadLabelOrderCommand = VisibilityModel.VISIBLE;
            }

            // QueryTracking is tested twice. Add or update tracking alone also shows the button.
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.QueryTracking")) || Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.AddTracking")) || Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.UpdateTracking")) || Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.QueryTracking")))
            {
                IsHiddenOrderTrackCommand = VisibilityModel.VISIBLE;
            }

            QueryCommand = new DelegateCommand<string>(Query);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(Update);
            DeleteCommand = new DelegateCommand(Delete);
            ClientCommand = new DelegateCommand(Client);
            ExportCommand = new DelegateCommand(Export);
            ExportDetailedCommand = new DelegateCommand(ExportDetail);
            MouseDoubleClickModifyCommand = new DelegateCommand(Update);
            SelectDesCommand = new DelegateCommand(SelectDes);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            DesSelectionChangedCommand = new DelegateCommand(DesSelectionChanged);

            //状态列表
            EnumProvider provider = new EnumProvider();
            provider.Optional = true;
            // The list is taken from the provider once, here. Query later reads the IsSelected
            // flags that the view sets on these same entries.
            DataStatus = provider.OrderStatus;

            //获取产品列表
            var productList = new DynamicDataProvider() { Optional = true }.ExpressModel;
            // If the provider returns null, an empty collection is built, so Query then finds no
            // ticked channels and adds no channel condition.
            productListToObservableCollection(productList);
            // Paging starts on page 1.
            CurrentPage = 1;

            // The entry names are matched back by text in ExportFbaOrderDetail, so the localized
            // names here must stay the same as those used there.
            DownLoadTemplate = new List<IntEntry>()
            {
                new IntEntry(){Name= Core.Proxy.Language.Get("Lang.SeaTempalteDownload")},
                new IntEntry(){Name= Core.Proxy.Language.Get("Lang.AirTempalteDownload")},
            };
            DownLoadBillTemplate = new List<IntEntry>
            {
                new IntEntry(){Name= Core.Proxy.Language.Get("Lang.SeaTempalteDownload")},
                new IntEntry(){Name= Core.Proxy.Language.Get("Lang.AirTempalteDownload")},
            };
        }

        /// <summary>
        /// 查询按钮事件
        /// </summary>
        public void Query(string type)
        {
            // Any error while the SQL is being built is shown here and the request is not sent.
            // Errors during the request itself are handled inside the worker instead.
            try
            {
                //绑定的值
                var parameters = new List<object>();

                // Each condition appended to sqlArgs starts with "and" and is placed after "WHERE
                // 1=1", so any combination of filters still gives valid SQL.
                string sqlArgs = "";

                // PC comes from a left join, so requiring PC.TYPE = 2 also drops orders whose
                // channel code has no T_PRODUCT_CHANNEL row, because a null TYPE fails the test.
                sqlArgs += " and ( PC.TYPE = 2 )";

                //产品渠道
                if (DataExpressModel != null)
                {
                    // The ticks are read at the moment Query runs. The codes keep the order and
                    // any duplicates of the collection.
                    var codes = DataExpressModel.Where(i => i.IsSelected).Select(i => i.Code).ToList();
                    // The channel filter applies only when every selected entry has a code. A
                    // selected entry with a null code (the "optional" item) means no filter at
                    // all.
                    if (codes.Count > 0 && !codes.Contains(null))
                    {
                        var paras = "";
                        foreach (var code in codes)
                        {
                            // Each code gets one "?" and one bound value, in collection order, so
                            // the marks and the values stay paired by position.
                            parameters.Add(code);
                            paras += ",?";
                        }
                        // paras starts with a comma, so Substring(1) drops that leading comma. Two
                        // codes give "?,?".
                        sqlArgs += string.Format("and o.express_model_code in ({0}) ", paras.Substring(1));
                    }
                }

                var nums = new List<string>();
                // Regex.Split returns an empty first item when Number starts with whitespace, and
                // the Trim check below drops it. For example, "  A1 B2" splits into "", "A1" and
                // "B2", and nums ends up as A1 and B2. IgnoreCase does not change how \s matches.
                if (!string.IsNullOrWhiteSpace(Number))
                    foreach (var item in System.Text.RegularExpressions.Regex.Split(Number, @"\s{1,}", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string num = item.ToString().Trim();
                            nums.Add(num);
                        }
                    }


                // NumberType picks which number column to match. 2 matches any of the six columns,
                // and 0, 1, 3, 4, 5 and 6 each match a single column. Any other value adds no
                // number filter.
                if (NumberType == 2)
                {
                    // Nothing is added to parameters for these conditions, so the text from
                    // getOracleSQLLike has to carry its own values. A "?" inside it would shift
                    // every bound value that follows.
                    if (!string.IsNullOrWhiteSpace(Number))
                        sqlArgs += string.Format("and ({0} or  {1}  or  {2} or {3} or {4} or {5}) ",
                        SqlUtils.getOracleSQLLike(nums, "o.waybill_num"), SqlUtils.getOracleSQLLike(nums, "o.tracking_Num"), SqlUtils.getOracleSQLLike(nums, "o.refer_num"), SqlUtils.getOracleSQLLike(nums, "o.fba_num"), SqlUtils.getOracleSQLLike(nums, "OT.LADING_NUM"), SqlUtils.getOracleSQLLike(nums, "OT.CONTAINER_NUM"));
                }
                else if (NumberType == 0)
                {
                    // The single-column branches also wrap their condition in parentheses, so an
                    // "or" inside it cannot combine with the surrounding "and" conditions.
                    if (!string.IsNullOrWhiteSpace(Number))
                        sqlArgs += string.Format("and ({0})", SqlUtils.getOracleSQLLike(nums, "o.waybill_num"));
                }
                else if (NumberType == 1)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                        sqlArgs += string.Format("and ({0}) ", SqlUtils.getOracleSQLLike(nums, "o.tracking_Num"));
                }
                else if (NumberType == 3)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                        sqlArgs += string.Format("and ({0})", SqlUtils.getOracleSQLLike(nums, "o.refer_num"));
                }
                else if (NumberType == 4)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                        sqlArgs += string.Format("and ({0})", SqlUtils.getOracleSQLLike(nums, "o.fba_num"));
                }
                else if (NumberType == 5)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                        sqlArgs += string.Format("and ({0})", SqlUtils.getOracleSQLLike(nums, "OT.LADING_NUM"));
                }
                else if (NumberType == 6)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                        sqlArgs += string.Format("and ({0})", SqlUtils.getOracleSQLLike(nums, "OT.CONTAINER_NUM"));
                }

                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameters.Add(ClientName);
                    // Matches client names starting with the typed text, ignoring case.
                    sqlArgs += " and upper(c.name) like upper( ? ||'%') ";
                }
                // This is an exact match on the stored destination code. The DES name shown in the
                // grid comes from T_COUNTRY through the CCC join instead.
                if (!string.IsNullOrEmpty(DesCode))
                {
                    parameters.Add(DesCode);
                    sqlArgs += " and o.des=?  ";
                }
                if (DeliveryType != null)
                {
                    // DeliveryType is known not to be null here, so boxing it stores the plain int
                    // value as the bound parameter.
                    parameters.Add(DeliveryType);
                    sqlArgs += "  and o.DELIVERY_TYPE = ? ";
                }
                // The localized "All" entry means no manager filter.
                if (!string.IsNullOrWhiteSpace(Managerment) && !Managerment.Equals(Core.Proxy.Language.Get("Lang.All")))
                {
                    parameters.Add(Managerment);
                    sqlArgs += "  AND C.MANAGER_NAME = ?";
                }
                // When DataStatus is null, no status clause is written, so orders with status 70
                // are listed along with all the others.
                if (DataStatus != null)
                {
                    //状态
                    var statusIds = DataStatus.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                    if (statusIds.Count > 0)
                    {
                        // A selected status with a null value stands for the optional entry.
                        // Choosing it, or choosing nothing, leaves out orders with status 70
                        // rather than filtering by status.
                        if (!statusIds.Contains(null))
                        {
                            var paras = "";
                            foreach (var Id in statusIds)
                            {
                                parameters.Add(Id);
                                paras += ",?";
                            }
                            // paras only ever holds ",?" marks, so this check passes unless the
                            // localized "None" text is itself made of those characters. Even when
                            // the clause is skipped, the status ids are already in parameters.
                            if (!paras.Contains(Core.Proxy.Language.Get("Lang.None")))
                            {
                                sqlArgs += string.Format("and o.status in ({0}) ", paras.Substring(1));
                            }

                        }
                        else
                        {
                            sqlArgs += string.Format("and o.status != 70 ");

                        }
                    }
                    else
                    {
                        sqlArgs += string.Format("and o.status != 70 ");
                    }
                }
                //入库时间查询
                if (CheckInBeginDate != null)
                {
                    // The dates are written in the 'YYYY-MM-DD HH24:MI:SS' layout that the SQL
                    // parses, whatever the current culture is.
                    string beginDate = CheckInBeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDate);
                    // trunc drops the time of day on the stored date, so both bounds are inclusive
                    // whole days.
                    sqlArgs += "and trunc(o.STORAGE_DATE) >= to_date(?,'YYYY-MM-DD HH24:MI:SS') ";
                }
                if (CheckInEndDate != null)
                {
                    string endDate = CheckInEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDate);
                    sqlArgs += " and trunc(o.STORAGE_DATE) <= to_date(?,'YYYY-MM-DD HH24:MI:SS') ";
                }
                //出库时间查询
                if (CheckOutBeginDate != null)
                {
                    string beginDate = CheckOutBeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDate);
                    // This mask is written in lower case while the other three are in upper case.
                    // Oracle reads these format elements the same way in either case, so all four
                    // bounds are parsed identically.
                    sqlArgs += " and trunc(o.out_date) >= to_date(?,'yyyy-mm-dd hh24:mi:ss') ";
                }
                if (CheckOutEndDate != null)
                {
                    string endDate = CheckOutEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDate);
                    sqlArgs += " and trunc(o.out_date) <= to_date(?,'YYYY-MM-DD HH24:MI:SS') ";
                }
                //出货时间小于1个月
                if (sqlArgs == "")
                {
                    sqlArgs += string.Format(" AND TRUNC(o.CREATE_DATE)>SYSDATE-30 ");
                }

                if (type == "1")
                {//首页
                    // A type "1" query takes its window from PageCount and resets RowsEnd to 0. It
                    // also discards the loaded table (cleared in DoWork, replaced on completion).
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {//下一页
                    // Each type "2" call slides the window forward by 5000. The old start becomes
                    // the new end. For example, with start 5000 and end 0, the next call gives
                    // start 10000 and end 5000, and those rows are appended to the current table.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }

                // IS_MY_CREATED is '1' when the client name equals the order's creating user.
                // TOTAL_PAYMENT_FEE counts only fees with IS_PAYMENT = 1.
                var sql = string.Format(@"SELECT
                                                           
                                                              O.ID,
                                                              o.CHECK_IN_SITE as SITE_NAME,
                                                              O.CLIENT_ID,
                                                              O.DEPARTURE,
                                                              O.REFER_NUM,
                                                              O.FBA_WAREHOUSING_CODE,
                                                              w.name,
                                                              O.EXPRESS_MODEL_CODE AS PRODUCT_CHANNEL_CODE,
                                                              PC.NAME AS PRODUCT_CHANNEL_NAME,
                                                              O.SENDER_NAME,
                                                              O.SENDER_ADDR,
                                                              O.SENDER_EMAIL,
                                                              O.SENDER_PHONE,
                                                              O.SENDER_UNIT,
                                                              CCC.NAME AS DES,
                                                              O.PIECES,
                                                              O.ACTUAL_PIECES,
                                                              p.weight,
                                                              O.ACTUAL_WEIGHT,
                                                                o.SCALE_WEIGHT,
                                                              O.VOLUMETRIC_WEIGHT,
                                                              O.LENGTH,
                                                              O.WIDTH,
                                                              O.HEIGHT,
                                                              O.ACTUAL_LENGTH,
                                                              O.ACTUAL_WIDTH,
                                                              O.ACTUAL_HEIGHT,
                                                              O.VOLUME,
                                                              O.ACTUAL_VOLUME,
                                                              O.TOTAL_AMOUNT,
                                                              O.IS_TAX,
                                                              O.IS_CUSTOMS,
                                                              O.IS_PUBLISH,
                                                              O.CUSTOMS_NUM,
                                                              O.RECEIVER_NAME,
                                                              O.RECEIVER_UNIT,
                                                              O.RECEIVER_ADDR,
                                                              O.RECEIVER_CITY,
                                                              O.RECEIVER_POSTCODE,
                                                              O.RECEIVER_PROVINCE,
                                                              O.RECEIVER_PHONE,
                                                              O.RECEIVER_EMAIL,
                                                              O.CREATE_USER,
                                                              O.CREATE_DATE,
                                                              O.MODIFY_USER,
                                                              O.MODIFY_DATE,
                                                              O.STATUS,
                                                              O.MEMO,
                                                              O.VOLUMETRIC_WEIGHT_DESCRIPTION,
                                                              NVL(O.UNIT_PRICE,0.00) AS UNIT_PRICE,
                                                              O.WAYBILL_NUM,
                                                              O.TRACKING_NUM,
                                                              O.DES_TYPE,
                                                              O.TERMS,
                                                              O.ITEM_TYPE,
                                                              O.SPECIAL_GOODS,
                                                              O.OUT_DATE,
                                                              O.IS_PICK_UP,
                                                              O.STORAGE_DATE,
                                                              O.OPER_MEMO,
                                                              O.FBA_NUM,
                                                              O.RESERVATION_NUM,
                                                              O.DELIVERY_TYPE,
                                                              C.NAME AS CLIENT_NAME,
                                                                
                                                              C.MANAGER_NAME AS MANAGER_NAME,
                                                              C.AUTH_ID,
                                                              O.SERVICE_PROVIDER AS SERVICE_PROVIDER_NAME,
                                                              O.POD,
                                                              O.DELIVERY_EXPRESS,
                                                              OT.ID AS ORDER_TRACKING_ID,
                                                              OT.LADING_NUM,
                                                              OT.CONTAINER_NUM,
                                                              OT.ETD, OT.ETA,
                                                              OT.TWO_ETD,
                                                              OT.TWO_ETA,
                                                              OT.TWO_CARRIER,
                                                              OT.PICKUP_DATE,
                                                              OT.DEMOLITION_DATE,
                                                              OT.DELIVERY_DATE,
                                                              OT.CHECK_LINK,
                                                              OT.VESSEL,
                                                              OT.VOYAGE,
                                                             
                                                              OT.MEMO AS ORDER_TRACKING_MEMO,
                                                              CC.TOTAL_AMOUNT AS TOTAL_COST,
                                                              OFF.TOTAL_IS_PAYMENT_FEE AS TOTAL_PAYMENT_FEE,
                                                              (NVL(O.TOTAL_AMOUNT,0.00)-OFF.TOTAL_IS_PAYMENT_FEE) AS NO_PAYMENT_FEE,
                                                              (NVL(O.TOTAL_AMOUNT,0.00)-CC.TOTAL_AMOUNT) AS GROSS_PROFIT
                                                             ,(CASE C.NAME WHEN O.CREATE_USER THEN '1' ELSE '0' END ) AS IS_MY_CREATED
                                                            FROM
                                                              T_ORDER O
                                                                left join (select t.name,t.code from t_warehouse t) w on o.fba_warehousing_code=w.code
                                                                LEFT JOIN T_CLIENT C ON C.ID=O.CLIENT_ID
                                                                left join (
                                                              SELECT order_id,sum(weight) weight  FROM t_packing_list_pre where status=1  group by order_id
                                                                ) p on o.id=p.order_id
                                                                LEFT JOIN T_PRODUCT_CHANNEL PC ON PC.CODE=O.EXPRESS_MODEL_CODE
                                                                LEFT JOIN T_ORDER_TRACKING OT ON OT.ORDER_ID=O.ID
                                                                LEFT JOIN (SELECT C.CODE,MIN(C.CNAME) AS NAME,COUNT(*) FROM T_COUNTRY C
                                                                    GROUP BY C.CODE HAVING COUNT(*)>=1) CCC ON CCC.CODE =O.DES
                                                                LEFT JOIN (SELECT SUM(NVL(AMOUNT,0.00)) AS TOTAL_IS_PAYMENT_FEE,
                                                                                  ORDER_ID
                                                                FROM T_ORDER_FEE
                                                                WHERE IS_PAYMENT = 1 GROUP BY ORDER_ID)
                                                                  OFF ON OFF.ORDER_ID = O.ID
                                                                LEFT JOIN  (SELECT NVL(SUM(C.AMOUNT),0.00) AS TOTAL_AMOUNT,C.ORDER_ID FROM T_COST C GROUP BY C.ORDER_ID ) CC ON CC.ORDER_ID=O.ID
                                                            WHERE 1=1 {0}
                                                            ", sqlArgs);
                // The query text is formatted twice: once when sql is built and again here with
                // the same sqlArgs. Any literal brace in sqlArgs would therefore be read as a
                // format item on the second pass.
                var QuerySql = SqlUtils.ConvertSql(string.Format(sql, sqlArgs), PageArgument.RowsStart, PageArgument.RowsEnd);

                // In the SELECT above, p, OFF and CC are grouped by order id and CCC by country
                // code, so each joins at most one row per order. NO_PAYMENT_FEE is null when the
                // order has no paid fee rows, and GROSS_PROFIT is null when it has no cost rows,
                // because the left join gives null there. For example, a TOTAL_AMOUNT of 100 with
                // paid fees of 30 gives a NO_PAYMENT_FEE of 70, and costs of 40 give a
                // GROSS_PROFIT of 60.
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // A new worker is created for each call. Its handlers capture type, parameters
                    // and QuerySql as they stood when Query ran, so editing the filters afterwards
                    // does not affect a request already running.
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Clearing runs on the UI thread, since the grid may still be
                            // bound to DataTable. If the query then fails, e.Result stays null and
                            // the grid is left empty.
                            if (type == "1")
                                Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // Bound values in parameters line up by position with the "?" marks in
                            // sqlArgs. They are added in the same order the clauses are appended,
                            // so any clause that is reordered must move its parameters.Add with
                            // it.
                            var dataTable = DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            // The table reaches the UI thread only through e.Result. DoWork never
                            // assigns DataTable itself.
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    };
                    // Query is started from command handlers on the UI thread, and
                    // BackgroundWorker raises RunWorkerCompleted back on that thread. Assigning
                    // DataTable and adding rows here therefore happen on the thread that owns the
                    // grid.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // e.Result is null when DoWork caught an exception. In that case the
                        // totals below are left as they were and only IsLoading is reset.
                        var result = (DataTable)e.Result;
                        if (result != null)
                        {
                            if (type == "1")
                                DataTable = result;

                            // Appended pages are added to the table loaded before, or to an
                            // empty copy of the page's columns when none is loaded yet.
                            if (type == "2")
                            {
                                if (DataTable == null)
                                    DataTable = result.Clone();
                                foreach (var row in result.Rows)
                                {
                                    // ItemArray values are copied by column position. This matches
                                    // because every page comes from the same SELECT column list.
                                    DataTable.Rows.Add((row as DataRow).ItemArray);
                                }
                            }
                            // The totals are recomputed from every row now in the table, not only
                            // from the newly fetched rows.
                            TotalCount = DataTable.Rows.Count;
                            // Compute skips DBNull values. An empty table gives DBNull, which
                            // converts to a null total.
                            TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString().Convert<decimal?>();
                            // The "true" filter takes in every row. Compute finds the column by
                            // name without regard to case, so total_amount resolves to
                            // TOTAL_AMOUNT.
                            TotalWeight = DataTable.Compute("sum(ACTUAL_WEIGHT)", "true").ToString().Convert<decimal?>();
                        }
                        // This is reset only after the totals, so a bound loading indicator hides
                        // once the grid and the totals are both up to date.
                        IsLoading = false;
                    };
                    // RunWorkerAsync returns at once, so Query finishes before the data arrives.
                    // Callers such as Add still see the old table right after their call.
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the client picker modally. Only a true dialog result copies the choice, so
        /// cancelling keeps ClientId and ClientName as they were.
        /// </summary>
        public void Client()
        {
            var view = new ClientSelectWindow();
            if (view.ShowDialog() == true)
            {
                // The window's ClientId is converted rather than assigned directly, so its type on
                // the window does not have to be int?.
                ClientId = view.ClientId.Convert<int?>();
                ClientName = view.ClientName;
            }
        }

        /// <summary>
        /// Opens the detail window with its Id set to null. Update uses the same window and puts a
        /// real order id there instead.
        /// </summary>
        public void Add()
        {
            try
            {
                var view = new OverseasWarehouseOrderDetailWindow();
                (view.DataContext as OverseasWarehouseOrderDetailWindowViewModel).Id = null;
                // ShowDialog returns true only when the window sets a true DialogResult. Closing
                // it any other way skips the reload.
                if (view.ShowDialog() == true)
                {
                    // After a save the list is reloaded from the first window, which discards
                    // appended pages and kept or removed row edits.
                    Query("1");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Edits the order in Row through the detail window, then refreshes only that row from the
        /// database.
        /// </summary>
        public void Update()
        {
            try
            {
                int? id = null;
                if (Row != null)
                {
                    // If the row's ID cannot be converted, id is null, and the window is opened
                    // with a null Id just as Add does. After saving, RefreshSingleLine then skips
                    // the null id.
                    id = Row["ID"].Convert<int?>();
                    var win = new OverseasWarehouseOrderDetailWindow();
                    (win.DataContext as OverseasWarehouseOrderDetailWindowViewModel).Id = id == null ? (long?)null : (long)id;
                    if (win.ShowDialog() == true)
                    {
                        var ids = new List<long?>();
                        // The id is converted to long? because RefreshSingleLine compares rows by
                        // long? values.
                        ids.Add(id.Convert<long?>());
                        // Only the edited row is reloaded, so totals and other rows stay as they
                        // were.
                        RefreshSingleLine(ids);
                    }
                }
                else
                {
                    // Shown when no grid row is current. Ticked rows are not used by this method.
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Delete()
        {
            try
            {
                //获取所有选中的行
                var datas = DataTable.AsEnumerable().Where(i => { return bool.Parse(i["IsSelected"].ToString()); }).Select(i => { return i["ID"].ToString(); });
                // datas is a deferred query. It is evaluated here for the count and again in the
                // loop below, so bool.Parse runs over all the rows twice.
                if (datas.ToList().Count > 0)
                {
                    // Nothing is sent to the server unless the user confirms with OK.
                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.ConfirmDeleteSelected", "Lang.Order"), Core.Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        var ids = new List<long>();
                        foreach (var item in datas)
                        {
                            // long.Parse throws on a blank ID, which cancels the delete before any
                            // request is sent.
                            ids.Add(long.Parse(item.ToString()));
                        }
                        // The IDs are sent as a JSON array of numbers, for example [12,15].
                        var postStr = JsonConvert.SerializeObject(ids);
                        // Request timeout is 300000 ms, which is 5 minutes.
                        var result = DataRequest.Post<int?>("/order/deleteOfStatusById", postStr, 300000, true);
                        // Only the exact status text "success" counts as success. Any other status
                        // shows the server message after the failure text.
                        if (result.Status == "success")//success
                        {
                            MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                            var list = new List<DataRow>();
                            // Matching rows are collected first and removed afterwards, because
                            // removing rows while looping over DataTable.Rows would break the
                            // enumeration. TotalCount, TotalFee and TotalWeight are not changed
                            // here.
                            foreach (var row in DataTable.Rows)
                            {
                                // A row whose ID converts to null is never matched, so it stays in
                                // the table. The nested loop compares every row with every deleted
                                // ID, so the work grows with the number of rows times the number
                                // of IDs.
                                var id = (row as DataRow)["ID"].Convert<long?>();
                                foreach (var i in ids)
                                {
                                    if (id != null)
                                    {
                                        if (i == id)
                                        {
                                            //删除此条id
                                            list.Add(row as DataRow);
                                        }
                                    }
                                }
                            }
                            foreach (var item1 in list)
                            {
                                DataTable.Rows.Remove(item1);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);//fail
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports every row now in DataTable, ticked or not, through ExportWindow. Unlike
        /// ExportDetail, it makes no server request.
        /// </summary>
        private void Export()
        {
            // A table with no columns means no query has loaded yet.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.QueryEmpty"));
                return;
            }
            // Each column pairs a localized header with a field name from the query result. A
            // field missing from the query would break the export for that column.
            var columns = new List<ExcelGridTextColumn>();
            // The order of this list is the column order of the export.
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.CreationTime"), "CREATE_DATE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ClientName"), "CLIENT_NAME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.OperationSite"), "SITE_NAME"));
            // The status code is shown through its "Order" resource text instead of the raw
            // number.
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.OrderStatus"), "STATUS", new ExcelGridConverter((value) => { return ResourceUtils.Status("Order", value); })));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.StartStation"), "DEPARTURE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ReferenceNo"), "REFER_NUM"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.FbaDepot"), "FBA_WAREHOUSING_CODE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ExpressModel"), "PRODUCT_CHANNEL_NAME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.SenderName"), "SENDER_NAME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.rSenderAddr"), "SENDER_ADDR"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.SenderEmail"), "SENDER_EMAIL"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.SenderPhone"), "SENDER_PHONE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.rSenderUnit"), "SENDER_UNIT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Des"), "DES"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.PrePieces"), "PIECES"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.RealPieces"), "ACTUAL_PIECES"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Money"), "TOTAL_AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverName"), "RECEIVER_NAME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverUnit"), "RECEIVER_UNIT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverAddr"), "RECEIVER_ADDR"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverCity"), "RECEIVER_CITY"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverPostcode"), "RECEIVER_POSTCODE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverProvince"), "RECEIVER_PROVINCE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverPhone"), "RECEIVER_PHONE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.receiverEmail"), "RECEIVER_EMAIL"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.PreWeight2"), "WEIGHT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.RealWeight2"), "ACTUAL_WEIGHT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.PreVolume"), "VOLUME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.RealVolume"), "ACTUAL_VOLUME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Length1"), "LENGTH"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Width1"), "WIDTH"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Height1"), "HEIGHT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Length2"), "ACTUAL_LENGTH"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Width2"), "ACTUAL_WIDTH"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Height2"), "ACTUAL_HEIGHT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.CheckInDate"), "STORAGE_DATE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.CalculationProcess"), "VOLUMETRIC_WEIGHT_DESCRIPTION"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.UnitPrice"), "UNIT_PRICE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo"), "MEMO"));
            //列表
            var win = new ExportWindow();
            //查询表格
            (win.DataContext as ExportViewModel).DataSouce = DataTable;
            //将格式转化至WIN
            (win.DataContext as ExportViewModel).Columns = columns;
            (win.DataContext as ExportViewModel).Name = Core.Proxy.Language.Get("Lang.Order");

            // Show is not modal, and the export window gets the live table, so changes made to the
            // list while it is open are visible to it.
            win.Show();

        }

        /// <summary>
        /// Asks the server to build a spreadsheet for the ticked orders, then saves the returned
        /// bytes to a path the user chooses.
        /// </summary>
        private void ExportDetail()
        {
            try
            {
                // The export covers only ticked rows. IDs are sent as strings in a JSON array.
                var ids = DataTable.AsEnumerable().Where(i => { return bool.Parse(i["IsSelected"].ToString()); }).Select(i => { return i["ID"].ToString(); }).ToList();
                if (ids.Count == 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                // The IDs are the ID column text, so the array holds strings such as ["12","15"],
                // unlike the numeric array that Delete sends.
                var postStr = JsonConvert.SerializeObject(ids);

                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        IsLoading = true;
                        // This call blocks the worker thread rather than the UI while the server
                        // builds the file.
                        var result = DataRequest.Post<object>("/order/downloadExecl", postStr, 300000, true);
                        e.Result = result;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // If the request threw, e.Result is null and only IsLoading is reset.
                    var result = (Result<object>)e.Result;
                    // IsLoading is cleared before the save dialog opens, so the loading state does
                    // not stay on while the user picks a path.
                    IsLoading = false;
                    if (result == null)
                    {
                        return;
                    }
                    if (result.Status == "success")
                    {
                        // This is the WinForms save dialog. Its Filter text comes from a language
                        // resource, which must hold a valid "description|pattern" filter string,
                        // or setting it throws.
                        var dialog = new System.Windows.Forms.SaveFileDialog();
                        dialog.Filter = Core.Proxy.Language.Get("Lang.characters.3");
                        dialog.RestoreDirectory = true;
                        // The suggested name carries the current date in yyyyMMdd form:
                        // "OrderData-", eight digits, then ".xlsx".
                        dialog.FileName = "OrderData-" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";

                        // Cancelling the dialog throws away the downloaded data without saving it.
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // The server returns the file as base64 text in Data.
                            byte[] buffer = Convert.FromBase64String((string)(result.Data));
                            // Any existing file is deleted first so that a shorter download fully
                            // replaces it.
                            if (System.IO.File.Exists(dialog.FileName))
                            {
                                System.IO.File.Delete(dialog.FileName);
                            }
                            System.IO.File.WriteAllBytes(dialog.FileName, buffer);
                            if (System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.DownloadCompletedOpenNow"), Core.Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // Process.Start opens the file with whatever program is registered
                                // for its extension.
                                System.Diagnostics.Process.Start(dialog.FileName);
                            }
                        }
                    }
                    else
                    {
                        // The server message is appended straight after the failure text with no
                        // separator.
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + result.Message);
                    }
                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as ExportDetail. The request body also carries a delivery type
        /// derived from SelectedDownLoadTemplate, and it is posted to a different endpoint.
        /// </summary>
        private void ExportFbaOrderDetail()
        {

            try
            {
                var ids = DataTable.AsEnumerable().Where(i => { return bool.Parse(i["IsSelected"].ToString()); }).Select(i => { return i["ID"].ToString(); }).ToList();
                if (ids.Count == 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                int? DeliveryTypeValue = null;

                // A template name other than these two leaves DeliveryType null in the request. In
                // that case the server picks the template.
                if (SelectedDownLoadTemplate == Core.Proxy.Language.Get("Lang.SeaTempalteDownload"))
                {
                    // By the template names, the sea template maps to 1 and the air template to 2.
                    DeliveryTypeValue = 1;
                }
                else if (SelectedDownLoadTemplate == Core.Proxy.Language.Get("Lang.AirTempalteDownload"))
                {
                    DeliveryTypeValue = 2;
                }



                // This method is not wired to a command in the constructor.
                var postObject = new { orderIds = ids, DeliveryType = DeliveryTypeValue };
                // Anonymous type property names are serialized as written, so the body looks like
                // {"orderIds":["12"],"DeliveryType":1}, with mixed casing. A null
                // DeliveryTypeValue is written as "DeliveryType":null.
                var postStr = JsonConvert.SerializeObject(postObject);

                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        IsLoading = true;
                        var result = DataRequest.Post<object>("/order/fbaDownloadExecl", postStr, 300000, true);
                        e.Result = result;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    var result = (Result<object>)e.Result;
                    IsLoading = false;
                    if (result == null)
                    {
                        return;
                    }
                    if (result.Status == "success")
                    {
                        var dialog = new System.Windows.Forms.SaveFileDialog();
                        dialog.Filter = Core.Proxy.Language.Get("Lang.characters.3");
                        dialog.RestoreDirectory = true;
                        // This download is named as a .zip, while the plain detail export is named
                        // as .xlsx.
                        dialog.FileName = "OrderData-" + DateTime.Now.ToString("yyyyMMdd") + ".zip";

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            byte[] buffer = Convert.FromBase64String((string)(result.Data));
                            if (System.IO.File.Exists(dialog.FileName))
                            {
                                System.IO.File.Delete(dialog.FileName);
                            }
                            System.IO.File.WriteAllBytes(dialog.FileName, buffer);
                            if (System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.DownloadCompletedOpenNow"), Core.Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                System.Diagnostics.Process.Start(dialog.FileName);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + result.Message);
                    }
                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Rows are updated in place from a fresh single-order query, so the grid reflects edits
        /// without a full reload. A null id is skipped.
        /// </summary>
        private void RefreshSingleLine(List<long?> orderIds)
        {
            try
            {
                // Cell values are assigned while looping over Rows. That is allowed because no row
                // is added or removed during the loop.
                foreach (DataRow row in DataTable.Rows)
                {
                    // Each row's ID is converted once and compared with every requested id. Update
                    // passes a list holding a single id.
                    var id = row["ID"].Convert<long?>();
                    foreach (var orderId in orderIds)
                    {
                        if (orderId != null)
                        {
                            // Both sides are long?, so the comparison is lifted. A row whose ID
                            // converts to null never equals a non-null orderId.
                            if (orderId == id)
                            {
                                // One query runs per matching row. If the lookup fails, it returns
                                // null and the row is left unchanged.
                                var dictionary = queryOrderById(id);
                                //得到row
                                if (dictionary != null)
                                {
                                    // Each key read here must exist in the dictionary from
                                    // queryOrderById, so renaming a column alias in that query
                                    // means renaming it here too. A missing key throws from the
                                    // Dictionary indexer.
                                    row["DEPARTURE"] = dictionary["DEPARTURE"];
                                    row["REFER_NUM"] = dictionary["REFER_NUM"];
                                    row["FBA_WAREHOUSING_CODE"] = dictionary["FBA_WAREHOUSING_CODE"];
                                    row["PRODUCT_CHANNEL_CODE"] = dictionary["PRODUCT_CHANNEL_CODE"];
                                    row["PRODUCT_CHANNEL_NAME"] = dictionary["PRODUCT_CHANNEL_NAME"];
                                    row["SENDER_NAME"] = dictionary["SENDER_NAME"];
                                    row["SENDER_ADDR"] = dictionary["SENDER_ADDR"];
                                    row["SENDER_EMAIL"] = dictionary["SENDER_EMAIL"];
                                    row["SENDER_PHONE"] = dictionary["SENDER_PHONE"];
                                    // SENDER_EMAIL is assigned twice. WAYBILL_NUM, WEIGHT,
                                    // SITE_NAME, UNIT_PRICE, NAME and several tracking dates are
                                    // not refreshed here, so they keep their listed values.
                                    row["SENDER_EMAIL"] = dictionary["SENDER_EMAIL"];
                                    row["SENDER_UNIT"] = dictionary["SENDER_UNIT"];
                                    row["DES"] = dictionary["DES"];
                                    row["PIECES"] = dictionary["PIECES"];
                                    row["ACTUAL_PIECES"] = dictionary["ACTUAL_PIECES"];
                                    row["ACTUAL_WEIGHT"] = dictionary["ACTUAL_WEIGHT"];
                                    row["SCALE_WEIGHT"] = dictionary["SCALE_WEIGHT"];
                                    row["VOLUMETRIC_WEIGHT"] = dictionary["VOLUMETRIC_WEIGHT"];
                                    row["LENGTH"] = dictionary["LENGTH"];
                                    row["WIDTH"] = dictionary["WIDTH"];
                                    row["HEIGHT"] = dictionary["HEIGHT"];
                                    row["ACTUAL_LENGTH"] = dictionary["ACTUAL_LENGTH"];
                                    row["ACTUAL_WIDTH"] = dictionary["ACTUAL_WIDTH"];
                                    row["ACTUAL_HEIGHT"] = dictionary["ACTUAL_HEIGHT"];
                                    row["VOLUME"] = dictionary["VOLUME"];
                                    row["ACTUAL_VOLUME"] = dictionary["ACTUAL_VOLUME"];
                                    row["TOTAL_AMOUNT"] = dictionary["TOTAL_AMOUNT"];
                                    row["IS_TAX"] = dictionary["IS_TAX"];
                                    row["IS_CUSTOMS"] = dictionary["IS_CUSTOMS"];
                                    row["IS_PUBLISH"] = dictionary["IS_PUBLISH"];
                                    row["CUSTOMS_NUM"] = dictionary["CUSTOMS_NUM"];
                                    row["RECEIVER_NAME"] = dictionary["RECEIVER_NAME"];
                                    row["RECEIVER_UNIT"] = dictionary["RECEIVER_UNIT"];
                                    row["RECEIVER_ADDR"] = dictionary["RECEIVER_ADDR"];
                                    row["RECEIVER_CITY"] = dictionary["RECEIVER_CITY"];
                                    row["RECEIVER_POSTCODE"] = dictionary["RECEIVER_POSTCODE"];
                                    row["RECEIVER_PROVINCE"] = dictionary["RECEIVER_PROVINCE"];
                                    row["RECEIVER_PHONE"] = dictionary["RECEIVER_PHONE"];
                                    row["RECEIVER_EMAIL"] = dictionary["RECEIVER_EMAIL"];
                                    // STATUS is refreshed as the raw code. A row whose new status
                                    // the current filter would exclude stays listed until the next
                                    // query.
                                    row["STATUS"] = dictionary["STATUS"];
                                    row["MEMO"] = dictionary["MEMO"];
                                    row["TRACKING_NUM"] = dictionary["TRACKING_NUM"];
                                    row["DES_TYPE"] = dictionary["DES_TYPE"];
                                    row["TERMS"] = dictionary["TERMS"];
                                    row["ITEM_TYPE"] = dictionary["ITEM_TYPE"];
                                    row["SPECIAL_GOODS"] = dictionary["SPECIAL_GOODS"];
                                    row["OUT_DATE"] = dictionary["OUT_DATE"];
                                    row["IS_PICK_UP"] = dictionary["IS_PICK_UP"];
                                    row["STORAGE_DATE"] = dictionary["STORAGE_DATE"];
                                    row["OPER_MEMO"] = dictionary["OPER_MEMO"];
                                    row["FBA_NUM"] = dictionary["FBA_NUM"];
                                    row["RESERVATION_NUM"] = dictionary["RESERVATION_NUM"];
                                    row["DELIVERY_TYPE"] = dictionary["DELIVERY_TYPE"];
                                    row["CLIENT_NAME"] = dictionary["CLIENT_NAME"];
                                    row["MANAGER_NAME"] = dictionary["MANAGER_NAME"];
                                    row["AUTH_ID"] = dictionary["AUTH_ID"];
                                    row["SERVICE_PROVIDER_NAME"] = dictionary["SERVICE_PROVIDER_NAME"];
                                    row["POD"] = dictionary["POD"];
                                    row["DELIVERY_EXPRESS"] = dictionary["DELIVERY_EXPRESS"];
                                    row["ORDER_TRACKING_ID"] = dictionary["ORDER_TRACKING_ID"];
                                    row["LADING_NUM"] = dictionary["LADING_NUM"];
                                    row["CONTAINER_NUM"] = dictionary["CONTAINER_NUM"];
                                    row["ETD"] = dictionary["ETD"];
                                    row["ETA"] = dictionary["ETA"];
                                    row["TWO_CARRIER"] = dictionary["TWO_CARRIER"];
                                    row["PICKUP_DATE"] = dictionary["PICKUP_DATE"];
                                    row["CHECK_LINK"] = dictionary["CHECK_LINK"];
                                    row["VESSEL"] = dictionary["VESSEL"];
                                    row["VOYAGE"] = dictionary["VOYAGE"];
                                    row["ORDER_TRACKING_MEMO"] = dictionary["ORDER_TRACKING_MEMO"];
                                    row["TOTAL_COST"] = dictionary["TOTAL_COST"];
                                    row["TOTAL_PAYMENT_FEE"] = dictionary["TOTAL_PAYMENT_FEE"];
                                    row["NO_PAYMENT_FEE"] = dictionary["NO_PAYMENT_FEE"];
                                    row["GROSS_PROFIT"] = dictionary["GROSS_PROFIT"];
                                    row["IS_MY_CREATED"] = dictionary["IS_MY_CREATED"];
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // The rethrow keeps the original stack trace and passes the error to Update's
                // catch, which shows it.
                throw;
            }
        }

        /// <summary>
        /// Any failure returns null instead of raising, so callers cannot tell a missing order from
        /// an error.
        /// </summary>
        private Dictionary<string, object> queryOrderById(long? orderId)
        {
            // For example, an orderId of 42 produces the condition "o.id = 42" at the end of the
            // SELECT. The dictionary keys are the column aliases of this query.
            try
            {
                // orderId is written straight into the text. A null id gives "o.id = ", which
                // fails and ends up as null through the catch.
                return DataRequest.QueryDictionary(string.Format(@"SELECT
                                                              O.ID,
                                                              O.CLIENT_ID,
                                                              
                                                              O.DEPARTURE,
                                                              O.REFER_NUM,
                                                              O.FBA_WAREHOUSING_CODE,
                                                              O.EXPRESS_MODEL_CODE AS PRODUCT_CHANNEL_CODE,
                                                              PC.NAME AS PRODUCT_CHANNEL_NAME,
                                                              O.SENDER_NAME,
                                                              O.SENDER_ADDR,
                                                              O.SENDER_EMAIL,
                                                              O.SENDER_PHONE,
                                                              O.SENDER_UNIT,
                                                              CCC.NAME AS DES,
                                                              O.PIECES,
                                                              O.ACTUAL_PIECES,
                                                              
                                                              O.ACTUAL_WEIGHT,
                                                                o.SCALE_WEIGHT,
                                                              O.VOLUMETRIC_WEIGHT,
                                                              O.LENGTH,
                                                              O.WIDTH,
                                                              O.HEIGHT,
                                                              O.ACTUAL_LENGTH,
                                                              O.ACTUAL_WIDTH,
                                                              O.ACTUAL_HEIGHT,
                                                              O.VOLUME,
                                                              O.ACTUAL_VOLUME,
                                                              O.TOTAL_AMOUNT,
                                                              O.IS_TAX,
                                                              O.IS_CUSTOMS,
                                                              O.IS_PUBLISH,
                                                              O.CUSTOMS_NUM,
                                                              O.RECEIVER_NAME,
                                                              O.RECEIVER_UNIT,
                                                              O.RECEIVER_ADDR,
                                                              O.RECEIVER_CITY,
                                                              O.RECEIVER_POSTCODE,
                                                              O.RECEIVER_PROVINCE,
                                                              O.RECEIVER_PHONE,
                                                              O.RECEIVER_EMAIL,
                                                              O.CREATE_USER,
                                                              O.CREATE_DATE,
                                                              O.MODIFY_USER,
                                                              O.MODIFY_DATE,
                                                              O.STATUS,
                                                              O.MEMO,

                                                              O.WAYBILL_NUM,
                                                              O.TRACKING_NUM,
                                                              O.DES_TYPE,
                                                              O.TERMS,
                                                              O.ITEM_TYPE,
                                                              O.SPECIAL_GOODS,
                                                              O.OUT_DATE,
                                                              O.IS_PICK_UP,
                                                              O.STORAGE_DATE,
                                                              O.OPER_MEMO,
                                                              O.FBA_NUM,
                                                              O.RESERVATION_NUM,
                                                              O.DELIVERY_TYPE,
                                                              C.NAME AS CLIENT_NAME,
                                                                
                                                              C.MANAGER_NAME AS MANAGER_NAME,
                                                              C.AUTH_ID,
                                                              O.SERVICE_PROVIDER AS SERVICE_PROVIDER_NAME,
                                                              O.POD,
                                                              O.DELIVERY_EXPRESS,
                                                              OT.ID AS ORDER_TRACKING_ID,
                                                              OT.LADING_NUM,
                                                              OT.CONTAINER_NUM,
                                                              OT.ETD, 
                                                              OT.ETA,
                                                              OT.TWO_ETD,
                                                              OT.TWO_ETA,
                                                              OT.TWO_CARRIER,
                                                              OT.PICKUP_DATE,
                                                              OT.DEMOLITION_DATE,
                                                              OT.DELIVERY_DATE,
                                                              OT.CHECK_LINK,
                                                              OT.VESSEL,
                                                              OT.VOYAGE,
                                                              OT.MEMO AS ORDER_TRACKING_MEMO,
                                                              CC.TOTAL_AMOUNT AS TOTAL_COST,
                                                              OFF.TOTAL_IS_PAYMENT_FEE AS TOTAL_PAYMENT_FEE,
                                                              (NVL(O.TOTAL_AMOUNT,0.00)-OFF.TOTAL_IS_PAYMENT_FEE) AS NO_PAYMENT_FEE,
                                                              (NVL(O.TOTAL_AMOUNT,0.00)-CC.TOTAL_AMOUNT) AS GROSS_PROFIT
                                                             ,(CASE C.NAME WHEN O.CREATE_USER THEN '1' ELSE '0' END ) AS IS_MY_CREATED
                                                            FROM
                                                              T_ORDER O
                                                                LEFT JOIN T_CLIENT C ON C.ID=O.CLIENT_ID
                                                                LEFT JOIN T_PRODUCT_CHANNEL PC ON PC.CODE=O.EXPRESS_MODEL_CODE
                                                                LEFT JOIN T_ORDER_TRACKING OT ON OT.ORDER_ID=O.ID
                                                                LEFT JOIN (SELECT C.CODE,MIN(C.CNAME) AS NAME,COUNT(*) FROM T_COUNTRY C
                                                                    GROUP BY C.CODE HAVING COUNT(*)>=1) CCC ON CCC.CODE =O.DES
                                                                LEFT JOIN (SELECT SUM(NVL(AMOUNT,0.00)) AS TOTAL_IS_PAYMENT_FEE,
                                                                                  ORDER_ID
                                                                FROM T_ORDER_FEE
                                                                WHERE IS_PAYMENT = 1 GROUP BY ORDER_ID)
                                                                  OFF ON OFF.ORDER_ID = O.ID
                                                                LEFT JOIN  (SELECT NVL(SUM(C.AMOUNT),0.00) AS TOTAL_AMOUNT,C.ORDER_ID FROM T_COST C GROUP BY C.ORDER_ID ) CC ON CC.ORDER_ID=O.ID
                                                            WHERE 1=1 and  o.id = {0}", orderId));

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reloads the product channels shown on the page from the database. Only active channels
        /// linked through an active T_PRODUCT_CHANNEL_COUNTRY row are included, and only countries
        /// with DesCode when it is set.
        /// </summary>
        private void DesSelectionChanged()
        {
            //目的地
            string sqlDesSelectionChanged = "";
            // With no DesCode, the subquery has no code condition and returns every channel that
            // has at least one active country link.
            if (!string.IsNullOrEmpty(DesCode))
            {
                // Doubling single quotes keeps the code inside its SQL string literal.
                sqlDesSelectionChanged = string.Format(" AND C.CODE = '{0}' ", DesCode.Replace("'", "''"));
            }
            try
            {
                //产品渠道
                var dataTable = DataRequest.Query(string.Format(@"SELECT T.ID,
                            T.CODE,
                            T.NAME,
                            T.DELIVERY_TYPE
                        FROM T_PRODUCT_CHANNEL T
                        WHERE T.STATUS=1 AND T.TYPE = 2  AND T.ID IN
                         (SELECT DISTINCT PC.PRODUCT_CHANNEL_ID FROM T_PRODUCT_CHANNEL_COUNTRY PC
                         LEFT JOIN T_COUNTRY C ON  C.ID=PC.COUNTRY_ID WHERE PC.STATUS=1   {0} ) ", sqlDesSelectionChanged));

                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // A new collection is built each time, so ticks on the previous channel list
                    // are lost and the view rebinds to the new object.
                    DataExpressModel = new ObservableCollection<ProductModel>();
                    foreach (DataRow item in dataTable.Rows)
                    {
                        // Type 1 channels cannot appear here, because the SQL keeps only TYPE 2
                        // channels with STATUS 1, matching the PC.TYPE = 2 condition in Query.
                        ProductModel productModel = new ProductModel
                        {
                            Id = item["ID"] == null ? null : item["ID"].Convert<int?>(),
                            Code = item["CODE"] == null ? "" : item["CODE"].Convert<string>(),
                            Name = item["NAME"] == null ? "" : item["NAME"].Convert<string>(),
                            DeliveryType = item["DELIVERY_TYPE"] == null ? 1 : item["DELIVERY_TYPE"].Convert<int?>(),
                        };
                        DataExpressModel.Add(productModel);
                    }
                }
                else
                {
                    // When no channel matches, the list is emptied, so the channel filter in Query
                    // adds nothing.
                    DataExpressModel = new ObservableCollection<ProductModel>();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        //集合转化
        private void productListToObservableCollection(List<ProductModel> list)
        {
            // A null list still gives an empty collection, so Query finds an empty collection
            // rather than null.
            if (list == null)
            {
                DataExpressModel = new ObservableCollection<ProductModel>();
                return;
            }
            DataExpressModel = new ObservableCollection<ProductModel>();

            foreach (var model in list)
            {
                // By the meaning listed beside Type, 1 is the customs-declaration channel, which
                // does not belong on this page.
                int? productType = model.Type;//产品渠道类型0,运单,1关单,2退件,3 出口运单,4 fba关单,5 Fba退件
                int expCode = 1;
                // Comparing an int? with an int is lifted, so entries with a null Type are kept
                // and only Type 1 entries are skipped. For example, Types 0, 1, null and 4 keep 0,
                // null and 4.
                if (productType != null && productType == expCode)
                {
                    continue;
                }
                else
                {
                    DataExpressModel.Add(model);
                }
            }
        }
    }


}
