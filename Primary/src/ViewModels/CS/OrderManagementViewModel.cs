/*
 * Drives an order search and maintenance screen. Query turns the filter properties into an "and
 * ..." clause with positional "?" values, fills the BaseSql template with it, pages the result
 * with SqlUtils.ConvertSql and loads the rows on a BackgroundWorker into DataTable. DataTable is
 * the grid table shared by every command, and its IsSelected column tells the other commands which
 * rows to use. Export, delete, print, fee and batch-edit commands take ids or waybill numbers from
 * the selected rows and hand them to a query, a server endpoint or another window. Remove, keep,
 * save and return reshape the grid locally, swap it with the SaveData copy and recompute the
 * count, fee and weight totals.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.CS;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// Derives from Prism's NotificationObject, so each setter below calls RaisePropertyChanged
    /// with a literal name. That text must match the property name exactly, or a WPF binding on the
    /// property will not refresh when the value changes.
    /// </summary>
    public class OrderManagementViewModel : NotificationObject
    {
        /// <summary>
        /// SQL语句
        /// </summary>
        private string BaseSql;

        /// <summary>
        /// 是否显示最近三十天
        /// </summary>
        private bool? _OnlyDisplay30Days = true;

        /// <summary>
        /// 付款状态
        /// </summary>
        private string _paymentStatus;

        /// <summary>
        /// 付款状态
        /// </summary>
        public string PaymentStatus
        {
            get { return _paymentStatus; }
            // Holds the chosen payment status text. Query leaves it out when it is null or equal
            // to the localized "none" text. Any other value is bound against ss.payment_status,
            // which the bill subquery in BaseSql fills with one of its two payment labels, or null
            // when the order has no bill item.
            set { _paymentStatus = value; RaisePropertyChanged("PaymentStatus"); }
        }
        /// <summary>
        /// 是否显示最近三十天
        /// </summary>
        public bool? OnlyDisplay30Days
        {
            get { return _OnlyDisplay30Days; }
            set { _OnlyDisplay30Days = value; RaisePropertyChanged("OnlyDisplay30Days"); }
        }
        /// <summary>
        /// 运单字段
        /// </summary>
        private int _field;
        /// <summary>
        /// 运单字段
        /// </summary>
        public int Field { get { return _field; } set { _field = value; RaisePropertyChanged("Field"); } }

        /// <summary>
        /// 选择快递编号
        /// </summary>
        private String _expressCode;
        /// <summary>
        /// 选择快递编号
        /// </summary>
        public String ExpressCode { get { return _expressCode; } set { _expressCode = value; RaisePropertyChanged("ExpressCode"); } }

        /// <summary>
        /// 选择快递名称
        /// </summary>
        private String _expressName;
        /// <summary>
        /// 选择快递名称
        /// </summary>
        public String ExpressName { get { return _expressName; } set { _expressName = value; RaisePropertyChanged("ExpressName"); } }

        /// <summary>
        /// 称重供应商编号
        /// </summary>
        private String _provideId;
        /// <summary>
        /// 称重供应商编号
        /// </summary>
        public String ProvideId { get { return _provideId; } set { _provideId = value; RaisePropertyChanged("ProvideId"); } }


        /// <summary>
        /// 称重供应商名称
        /// </summary>
        private string _provideName;
        /// <summary>
        /// 称重供应商名称
        /// </summary>
        public string ProvideName { get { return _provideName; } set { _provideName = value; RaisePropertyChanged("ProvideName"); } }
        /// <summary>
        /// 数据操作
        /// </summary>
        private List<ExpressModel> _dataExpressModel;
        /// <summary>
        /// 数据操作
        /// </summary>
        public List<ExpressModel> DataExpressModel { get { return _dataExpressModel; } set { _dataExpressModel = value; RaisePropertyChanged("DataExpressModel"); } }

        /// <summary>
        /// 数据状态
        /// </summary>
        private List<IntEntry> _dataStatus;
        /// <summary>
        /// 数据状态
        /// </summary>
        public List<IntEntry> DataStatus { get { return _dataStatus; } set { _dataStatus = value; RaisePropertyChanged("dataStatus"); } }


        /// <summary>
        /// 总数量
        /// </summary>
        private int _totalCount = 0;
        /// <summary>
        /// 总数量
        /// </summary>
        public int TotalCount { get { return _totalCount; } set { _totalCount = value; RaisePropertyChanged("TotalCount"); } }

        /// <summary>
        /// 总金额
        /// </summary>
        private string _totalFee = "0";
        /// <summary>
        /// 总金额
        /// </summary>
        public string TotalFee { get { return _totalFee; } set { _totalFee = value; RaisePropertyChanged("TotalFee"); } }

        /// <summary>
        /// 总重量
        /// </summary>
        private string _totalWeight = "0";
        /// <summary>
        /// 总重量
        /// </summary>
        public string TotalWeight { get { return _totalWeight; } set { _totalWeight = value; RaisePropertyChanged("TotalWeight"); } }

        /// <summary>
        /// 出口国家
        /// </summary>
        private string _outSite;
        /// <summary>
        /// 出口国家
        /// </summary>
        public string OutSite { get { return _outSite; } set { _outSite = value; RaisePropertyChanged("OutSite"); } }

        /// <summary>
        /// 进口网点
        /// </summary>
        private string _inSite;
        /// <summary>
        /// 进口网点
        /// </summary>
        public string InSite { get { return _inSite; } set { _inSite = value; RaisePropertyChanged("InSite"); } }

        /// <summary>
        /// 是否显示修改
        /// </summary>
        private bool _isDisplayM;

        /// <summary>
        /// 是否显示修改
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            // Set once in the constructor from the W_Order permission. The constructor then reads
            // it straight away to choose between the two OrderAuth texts.
            set { _isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }


        /// <summary>
        /// 是否可编辑
        /// </summary>
        private string _orderAuth;

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public string OrderAuth
        {
            get { return _orderAuth; }
            // Holds the text "Visible" or "Collapsed", as chosen by the constructor from
            // IsDisplayM. Nothing else in this class changes it.
            set { _orderAuth = value; RaisePropertyChanged("OrderAuth"); }
        }


        /// <summary>
        /// 是否可删除
        /// </summary>
        private string _orderDelete;

        /// <summary>
        /// 是否可删除
        /// </summary>
        public string OrderDelete
        {
            get { return _orderDelete; }
            // Holds "Visible" or "Collapsed", set by the constructor from the W_OrderDelete
            // permission. It is independent of the W_Order permission, so a user may be able to
            // delete without being able to edit, or the other way round.
            set { _orderDelete = value; RaisePropertyChanged("OrderDelete"); }
        }
        /// <summary>
        /// 是否加载中
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// 是否加载中
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            // Set to true by Query, BatchPrint and BatchPrintInvoice inside their DoWork handlers,
            // and set back to false in their RunWorkerCompleted handlers, including when an error
            // is reported there.
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// 保存的目的地
        /// </summary>
        private List<Primary.Models.Destination> _saveDes;
        /// <summary>
        /// 保存的目的地
        /// </summary>
        public List<Primary.Models.Destination> SaveDes
        {
            get { return _saveDes; }
            // The full destination list, loaded once in the constructor. SelectDes filters it but
            // only assigns new lists to DesList, so this list keeps every entry for later
            // searches.
            set { _saveDes = value; RaisePropertyChanged("SaveDes"); }
        }

        /// <summary>
        /// 目的地列表
        /// </summary>
        private List<Primary.Models.Destination> _desList;
        /// <summary>
        /// 目的地列表
        /// </summary>
        public List<Primary.Models.Destination> DesList
        {
            get { return _desList; }
            // The list the destination dropdown shows. Each SelectDes call replaces it with a new
            // filtered list, or with SaveDes when Des is empty.
            set { _desList = value; RaisePropertyChanged("DesList"); }
        }
        /// <summary>
        /// 显示下拉框
        /// </summary>
        private bool _isDropDownOpen = false;

        /// <summary>
        /// 显示下拉框
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            // SelectDes sets this to true after filtering. No code in this class sets it back to
            // false, so closing the dropdown is left to the bound control.
            set { _isDropDownOpen = value; RaisePropertyChanged("IsDropDownOpen"); }
        }
        /// <summary>
        /// 查询结果
        /// </summary>
        private DataTable _dataTable;

        /// <summary>
        /// 查询结果
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            // Grid rows from the last query. Export, Delete, the print commands and the batch
            // commands find the selected rows by parsing each row's IsSelected column with
            // bool.Parse. Replacing the whole table raises PropertyChanged; editing, adding or
            // removing rows in place does not.
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        /// <summary>
        /// 保存的数据
        /// </summary>
        private DataTable _saveData;

        /// <summary>
        /// 保存的数据
        /// </summary>
        public DataTable SaveData
        {
            get { return _saveData; }
            set { _saveData = value;
                // Setting SaveData with rows shows the saved-data button; setting it empty or to
                // null does not hide it, Return does.
                if(_saveData!=null&& _saveData.Rows.Count>0)
                {
                    // Writes the backing field directly and raises Visible by hand. This has the
                    // same effect as going through the Visible setter, but the field is changed
                    // before SaveData's own notification is raised.
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData"); }
        }


        /// <summary>
        /// 将保存的数据显示出来
        /// </summary>
        private string _visible="Collapsed";

        /// <summary>
        /// 将保存的数据显示出来
        /// </summary>
        public string Visible
        {
            get { return _visible; }
            // Holds "Collapsed" until SaveData is given a table with rows, and is set back to
            // "Collapsed" by Return.
            set { _visible = value; RaisePropertyChanged("Visible"); }
        }

        /// <summary>
        /// 当前选中行
        /// </summary>
        private DataRowView _row;

        /// <summary>
        /// 当前选中行
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            // The current grid row as bound from the view. Update reads its ID, CLIENT_ID and
            // POSTSTATUS columns, so these names must stay in BaseSql's select list.
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        /// <summary>
        /// 已选择的行数
        /// </summary>
        private int _selectedRows;

        /// <summary>
        /// 已选择的行数
        /// </summary>
        public int SelectedRows
        {
            get { return _selectedRows; }
            set { _selectedRows = value; RaisePropertyChanged("SelectedRows"); }
        }

        /// <summary>
        /// 服务商编号
        /// </summary> 
        public int? _serviceProviderId;
        /// <summary>
        /// 服务商编号
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set { _serviceProviderId = value; RaisePropertyChanged("ServiceProviderId"); }
        }



        /// <summary>
        /// 快递类型编号
        /// </summary>
        public string _expressModelCode;
        /// <summary>
        /// 快递类型编号
        /// </summary>
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set { _expressModelCode = value; RaisePropertyChanged("ExpressModelCode"); }
        }



        /// <summary>
        /// 客户姓名
        /// </summary>
        public string _clientName;
        /// <summary>
        /// 客户姓名
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            // Query matches this value as a substring of c.name with both sides upper-cased. For
            // example, "abc" finds a client named "ABC Trading".
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }
        /// <summary>
        /// 客户编号
        /// </summary> 
        public int? _clientId;
        /// <summary>
        /// 客户编号
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            // Set together with ClientName by Client(). Query filters by ClientName only, so this
            // id does not take part in the search.
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }


        /// <summary>
        /// 起始重量
        /// </summary>
        private decimal? _weightStart;
        /// <summary>
        /// 起始重量
        /// </summary>
        public decimal? WeightStart
        {
            get { return _weightStart; }
            // A null value leaves out the lower bound. The bound is compared against t.weight and
            // is inclusive, so 1.5 keeps an order weighing exactly 1.5.
            set { _weightStart = value; RaisePropertyChanged("WeightStart"); }
        }


        /// <summary>
        /// 终止重量
        /// </summary>
        private decimal? _weightEnd;
        /// <summary>
        /// 终止重量
        /// </summary>
        public decimal? WeightEnd
        {
            get { return _weightEnd; }
            // A null value leaves out the upper bound. The bound is inclusive against t.weight,
            // and it can be combined with WeightStart to give a closed range.
            set { _weightEnd = value; RaisePropertyChanged("WeightEnd"); }
        }


        /// <summary>
        /// 收件人姓名
        /// </summary>
        private string _recipient;
        /// <summary>
        /// 收件人姓名
        /// </summary>
        public string Recipient
        {
            get { return _recipient; }
            // Matched case-insensitively as a substring of t.receiver_name, because upper() is
            // applied on both sides in SQL.
            set { _recipient = value; RaisePropertyChanged("Recipient"); }
        }

        /// <summary>
        /// 收件邮编
        /// </summary>
        private string _recipientPostCode;

        /// <summary>
        /// 收件邮编
        /// </summary>
        public string RecipientPostCode
        {
            get { return _recipientPostCode; }
            // Compared with t.receiver_postcode for exact equality, with no trimming and no change
            // of case.
            set { _recipientPostCode = value; RaisePropertyChanged("RecipientPostCode"); }
        }


        /// <summary>
        /// 货物名称
        /// </summary>
        private string _orderCargoName;
        /// <summary>
        /// 货物名称
        /// </summary>
        public string OrderCargoName
        {
            get { return _orderCargoName; }
            // Keeps the orders that have at least one cargo line whose name contains this text.
            // The match is case-sensitive.
            set { _orderCargoName = value; RaisePropertyChanged("OrderCargoName"); }
        }
        /// <summary>
        /// 业务员姓名
        /// </summary>
        private string _managerment;
        /// <summary>
        /// 业务员姓名
        /// </summary>
        public string Managerment
        {
            get { return _managerment; }
            // A case-sensitive substring match against the order's manager_name. It is separate
            // from the exact manager_name condition that Query adds for users who have the Q_Order
            // permission.
            set { _managerment = value; RaisePropertyChanged("Managerment"); }
        }


        /// <summary>
        /// 客服姓名
        /// </summary>
        private string _customerService1;

        /// <summary>
        /// 客服姓名
        /// </summary>
        public string CustomerService1
        {
            get { return _customerService1; }
            // A case-sensitive substring match against the client's service_user_name.
            set { _customerService1 = value; RaisePropertyChanged("CustomerService1"); }
        }



        /// <summary>
        /// 业务类型
        /// </summary>
        private int _numberType;
        /// <summary>
        /// 业务类型
        /// </summary>
        public int NumberType
        {
            get { return _numberType; }
            // Chooses which number column Query searches with the Number lines. The field starts
            // at 0, which is the waybill number, until the view changes it.
            set { _numberType = value; RaisePropertyChanged("NumberType"); }
        }




        /// <summary>
        /// 单号
        /// </summary>
        public string _number;
        /// <summary>
        /// 单号
        /// </summary>
        public string Number
        {
            get { return _number; }
            // Free text holding one number per line. Query splits it on "\n" only and trims each
            // piece, which also removes the "\r" that Windows line endings leave at the end of
            // each piece.
            set { _number = value; RaisePropertyChanged("Number"); }
        }

        /// <summary>
        /// 订单日期类型
        /// </summary>
        public string _dateType = "业务日期";

        /// <summary>
        /// 订单日期类型
        /// </summary>
        public string DateType
        {
            get { return _dateType; }
            // Starts as the business-date text. Query switches on the exact Chinese text, so the
            // view must supply one of the three texts Query lists, or no date condition is added
            // at all.
            set { _dateType = value; RaisePropertyChanged("DateType"); }
        }

        /// <summary>
        /// 起始时间
        /// </summary> 
        public DateTime? _startTime;

        /// <summary>
        /// 起始时间
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                // Only the date part is used. Query formats the value as yyyy-MM-dd, so any time
                // of day chosen in the picker has no effect.
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }


        /// <summary>
        /// 终止时间
        /// </summary> 
        public DateTime? _endTime;

        /// <summary>
        /// 终止时间
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                // The inclusive end day. Its time part is dropped when Query formats it, the same
                // way as for StartTime.
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// 目的地
        /// </summary>
        public String _des = "";

        /// <summary>
        /// 目的地
        /// </summary>
        public String Des
        {
            get { return _des; }
            // Starts as an empty string rather than null, so SelectDes can call Des.ToString()
            // before the user has typed anything. Query needs an exact match with t.des.
            set { _des = value; RaisePropertyChanged("Des"); }
        }

        /// <summary>
        /// 状态码
        /// </summary>
        public int? _status;

        /// <summary>
        /// 状态码
        /// </summary>
        public int? Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged("Status"); }
        }



        /// <summary>
        /// 是否显示修改
        /// </summary>
        private Visibility _isReadOnly;

        /// <summary>
        /// 是否显示修改
        /// </summary>
        public Visibility IsReadOnly
        {
            get { return _isReadOnly; }
            set { _isReadOnly = value; RaisePropertyChanged("IsReadOnly"); }
        }

        /// <summary>
        /// 分页起始行数
        /// </summary>
        private int _pageCount = 5000;

        /// <summary>
        /// 分页起始行数
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            // The row window for a new search. Query with type "1" sets RowsStart to this value
            // and RowsEnd to 0, while type "2" always moves the window on by a fixed 5000,
            // whatever this value is.
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }
        /// <summary>
        /// 选择目的地命令
        /// </summary>
        public DelegateCommand SelectDesCommand { get; private set; }

        /// <summary>
        /// 删除命令
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }

        /// <summary>
        /// 修改命令
        /// </summary>
        public DelegateCommand UpdateCommand { get; private set; }

        /// <summary>
        /// 批量修改
        /// </summary>
        public DelegateCommand UpdateBatchCommand { get; private set; }

        /// <summary>
        /// 批量修改命令
        /// </summary>
        public DelegateCommand UpdateBatchMultipleCommand { get; private set; }

        /// <summary>
        /// 计算费用命令
        /// </summary>
        public DelegateCommand CalcPriceCommand { get; private set; }


        /// <summary>
        /// 客户选择命令
        /// </summary> 
        public DelegateCommand ClientCommand { get; private set; }

        /// <summary>
        /// 转运商选择命令
        /// </summary> 
        public DelegateCommand ExpressCommand { get; private set; }

        /// <summary>
        /// 运输方式选择命令
        /// </summary>
        public DelegateCommand ServiceProviderCommand { get; private set; }
        
        /// <summary>
        /// 导出命令
        /// </summary> 
        public DelegateCommand<DataGrid> ExportsCommand { get; private set; }

        /// <summary>
        /// 操作日志导出命令
        /// </summary> 
        public DelegateCommand OperaterExportCommand { get; private set; }

        /// <summary>
        /// 删除选中行命令
        /// </summary> 
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        /// <summary>
        /// 保留选中行命令
        /// </summary> 
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        /// <summary>
        /// 保存数据
        /// </summary> 
        public DelegateCommand SaveSelectedCommand { get; private set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public DelegateCommand ReturnCommand { get; private set; }

        /// <summary>
        /// 批量打印
        /// </summary>
        public DelegateCommand BatchPrintCommand { get; private set; }

        /// <summary>
        /// 批量发票打印
        /// </summary>
        public DelegateCommand BatchPrintInvoiceCommand { get; private set; }


        /// <summary>
        /// 构造方法
        /// </summary> 
        public OrderManagementViewModel()
        {

            // Order edit and delete permissions are read once here; changing permissions later
            // does not update this screen.
            IsDisplayM = UserPermition.HasPermition("W_Order");
            // The two permission checks are complementary, so OrderDelete always ends as either
            // "Visible" or "Collapsed" and is never left null.
            if (UserPermition.HasPermition("W_OrderDelete"))
            {
                OrderDelete = "Visible";
            }
            if (!UserPermition.HasPermition("W_OrderDelete"))
            {
                OrderDelete = "Collapsed";
            }
            // Mirrors the delete check using IsDisplayM, so OrderAuth is always given one of the
            // two visibility texts.
            if (IsDisplayM)
            {
                OrderAuth = "Visible";
            }
            if (!IsDisplayM)
            {
                OrderAuth = "Collapsed";
            }

            // Two separate calls fill the list, so SaveDes keeps the full destination list while
            // DesList is filtered by SelectDes.
            SaveDes = new DynamicDataProvider().Destination;
            DesList = new DynamicDataProvider().Destination;

            // None of these commands is given a CanExecute predicate, so each bound button is
            // always enabled. Each method therefore checks for itself whether the table exists and
            // whether rows are selected.
            QueryCommand = new DelegateCommand<string>(Query);
            UpdateCommand = new DelegateCommand(Update);
            UpdateBatchCommand = new DelegateCommand(UpdateBatch);
            UpdateBatchMultipleCommand = new DelegateCommand(UpdateBatchMultiple);
            SelectDesCommand = new DelegateCommand(SelectDes);
            DeleteCommand = new DelegateCommand(Delete);
            CalcPriceCommand = new DelegateCommand(CalcPrice);
            ClientCommand = new DelegateCommand(Client);
            ExpressCommand = new DelegateCommand(Express);
            ServiceProviderCommand = new DelegateCommand(ServiceProvider);
            ExportsCommand = new DelegateCommand<System.Windows.Controls.DataGrid>(Export);
            OperaterExportCommand = new DelegateCommand(OperaterExport);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            BatchPrintCommand = new DelegateCommand(BatchPrint);
            BatchPrintInvoiceCommand = new DelegateCommand(BatchPrintInvoice);
            // Optional is set on the provider before OrderStatus is read. Query later uses each
            // entry's IsSelected and Value to build the status condition.
            EnumProvider provider = new EnumProvider();
            provider.Optional = true;
            DataStatus = provider.OrderStatus;

            // BaseSql is a format string whose single {0} slot receives the filter clause built by
            // Query or UpdateRow, so every clause appended there must start with "and" and may
            // reference only the aliases t, c, e, ss, st, oa, i and ch of the inner select, or
            // tables of its own subquery.
            BaseSql = @"select         j.id,
               j.client_id,
               j.name,
               j.client_name,
               j.service_user_name,
               j.settler_name,
               j.precreate_date,
               j.waybill_num,
               j.transfer_num,
               j.refer_num,
               j.customs_num,
               j.check_in_site,
               j.create_user,
               j.create_date,
               j.expressname,
               j.expresscode,
               j.weight,
               j.scale_weight,
               j.total_amount,
               j.des,
               j.manager_name,
               j.status,
               j.oper_memo,
               j.memo1,
               j.memo2,
               j.memo3,
               j.memo4,
               j.memo5,
               j.receiver_name,
               j.receiver_addr,
               j.receiver_city,
               j.receiver_postcode,
               j.receiver_province,
               j.receiver_country,
               j.receiver_phone,
               j.receiver_sms,
               j.receiver_id_number,
               j.receiver_tax_number,
               j.receiver_email,
               j.receiver_unit,
               j.service_name,
               j.poststatus,
               j.payment_status,
               j.goodsname,
               j.DESCRIPTION,
               j.reason,
               j.check_memo ,
               spliter(j.mwb, '#', 1) package_num,
               spliter(j.mwb, '#', 2) mwb_num,
               spliter(j.mwb, '#', 3) out_site,
               spliter(j.mwb, '#', 4) out_operator
          from (select t.id,
                       t.client_id,
                       c.name,
                       concat(c.feature, c.name) client_name,
                       c.service_user_name,
                       c.settler_name,
                       t.waybill_num,
                       t.transfer_num,
                       t.refer_num,
                       t.customs_num,
                       t.check_in_site,
                       t.create_user,
                       t.create_date,
                       e.name as expressname,
                       e.code expresscode,
                       t.weight,
                       t.scale_weight,
                       t.total_amount,
                       t.des,
                       t.manager_name,
                       t.status,
                       t.oper_memo,
                       t.memo1,
                       t.memo2,
                       t.memo3,
                       t.memo4,
                       t.memo5,
                       t.receiver_name,
                       t.receiver_addr,
                       t.receiver_city,
                       t.receiver_postcode,
                       t.receiver_province,
                       t.receiver_country,
                       t.receiver_phone,
                       t.receiver_sms,
                       t.receiver_id_number,
                       t.receiver_tax_number,
                       t.Receiver_Email,
                       t.receiver_unit,
                       oa.DESCRIPTION,
                       i.reason,
                       ch.memo check_memo ,
                       st.service_name,
                       ss.poststatus,
                       ss.payment_status,
                       (SELECT listagg(name, ',') within group(order by name)
                          FROM T_ORDER_CARGO oc
                         where oc.order_id = t.id
                         group by oc.order_id) goodsName,
                       (select wm_concat(distinct mi.package_num) || '#' ||
                               max(m.mwb_num) || '#' || max(m.out_site) || '#' ||
                               max(m.create_user)
                          from t_main_waybill_item mi, t_main_waybill m
                         where mi.waybill_num = t.waybill_num
                           and mi.mwb_id = m.id) mwb,
                       (SELECT pre.create_date FROM t_order_pre pre where pre.order_id=t.id) precreate_date
                  from t_order t
                  left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                    on t.client_id = c.id
                  left join t_express_model e
                    on t.express_model_code = e.code
                  left join (select bi.waybill_num waybill_num,
                                   case b.status
                                     when 0 then
                                      '删除'
                                     when 1 then
                                      '新建'
                                     when 2 then
                                      '已发布'
                                     else                                     
                                      null
                                   end postStatus,
                                   case b.payment_status
                                     when 0 then
                                      '未支付'
                                     when 1 then
                                      '已支付'
                                   end payment_status
                              from t_client_bill_item bi, t_client_bill b
                             where bi.bill_id = b.id
                               and bi.type <> 2) ss
                    on t.waybill_num = ss.waybill_num
                  left join (select t.id,
                                   t.service_provider_id,
                                   s.name service_name
                              from t_service_type t
                              left join t_service_provider s
                                on t.service_provider_id = s.id) st
                    on t.service_type_id = st.id
                  left join (SELECT oc.waybill_num,
                                    listagg(oc.description, ',') within group(order by oc.waybill_num) description
                               FROM t_order_abnormal oc
                              group by oc.waybill_num) oa
                              on t.waybill_num = oa.waybill_num
                            left join (select * from t_order_intercept where status=1) i
                              on t.waybill_num = i.waybill_num
                            left join t_order_check ch
                              on t.waybill_num = ch.waybill_num
                                         where 1 = 1 {0}  order by t.id desc) j";
        }

        /// <summary>
        /// 选择目的地
        /// </summary>
        private void SelectDes()
        {
            // A Des value mixing letters and Chinese characters filters once per character and
            // keeps the result of the last character.
            try
            {
                // An empty Des restores the full list; the loop then has no characters, so the
                // dropdown is not opened.
                if (String.IsNullOrEmpty(Des.ToString()))
                {
                    DesList = SaveDes;
                }
                char[] chararry = Des.ToCharArray();

                for (int i = 0; i < chararry.Length; i++)
                {
                    // A character in the range 0x4e00 to 0x9fbb matches on destination name; any
                    // other character matches the upper-cased, trimmed input against the code.
                    if (chararry[i] >= 0x4e00 && chararry[i] <= 0x9fbb)
                    {
                        // The name match uses the whole Des text, not only the current character,
                        // and it is case-sensitive. Every Chinese character in the input therefore
                        // repeats the same filter.
                        DesList = SaveDes.Where(p => p.Name.Contains(Des)).ToList();
                    }
                    else
                    {
                        // Codes are matched against the upper-cased, trimmed input. Entries with
                        // an empty or null Code are skipped first, so Contains is never called on
                        // null. For example, "us" becomes "US" and matches the code "US".
                        DesList = SaveDes.Where(P => !String.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                    }
                    // Set inside the loop, so PropertyChanged for IsDropDownOpen is raised once
                    // for each character of Des.
                    IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 选择客户姓名窗口
        /// </summary>  
        public void Client()
        {
            ClientSelectWindow wind = new ClientSelectWindow();
            bool? result = wind.ShowDialog();
            // Only an OK result (true) copies the choice. Cancel or closing the window leaves the
            // earlier ClientId and ClientName in place, so an earlier client filter stays active.
            if (result == true)
            {
                ClientId = wind.ClientId;
                ClientName = wind.ClientName;
            }
        }
        /// <summary>
        /// 运输方式窗口
        /// </summary>  
        public void Express()
        {
            ExpressModelSelectedWindow wind = new ExpressModelSelectedWindow();
            bool? result = wind.ShowDialog();
            if (result == true)
            {
                try
                {
                    // Reads the picked codes and names from the dialog's view model after the
                    // dialog closes. If DataContext is some other type, the as-cast gives null and
                    // the property access throws a NullReferenceException, which the catch below
                    // shows.
                    ExpressCode = (wind.DataContext as ExpressModelSelectedViewModel).ResultCode;
                    ExpressName = (wind.DataContext as ExpressModelSelectedViewModel).ResultName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }


        /// <summary>
        /// 服务商窗口
        /// </summary>  
        public void ServiceProvider()
        {
            ServiceProviderSelectedWindow wind = new ServiceProviderSelectedWindow();
            bool? result = wind.ShowDialog();
            // Cancelling the dialog leaves ProvideId and ProvideName as they were, so a provider
            // filter chosen earlier stays in Query.
            if (result == true)
            {
                try
                {
                    // The picked providers' ids and names are kept as comma-separated text; Query
                    // filters by names only.
                    ProvideId = (wind.DataContext as ServiceProviderSelectedViewModel).ResultId;
                    ProvideName = (wind.DataContext as ServiceProviderSelectedViewModel).ResultName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// 批量导出数据
        /// </summary> 
        public void Export(System.Windows.Controls.DataGrid grid)
        {
            // This is checked before the selection, so an empty grid shows the data-required
            // message instead of the message asking the user to select rows.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            List<ExcelGridTextColumn> excelColumns = new List<ExcelGridTextColumn>();
            string parms = "";

            // Only rows whose IsSelected column parses as true are exported; bool.Parse throws if
            // that column holds anything but "True" or "False".
            if (DataTable?.AsEnumerable().Where(i => (bool.Parse(i["IsSelected"].ToString()))) is EnumerableRowCollection<DataRow> selected && selected.Count() > 0)
            {
                List<int> ids = new List<int>();
                foreach (DataRow dr in selected)
                {
                    // Converter.Convert<int> turns each ID cell into an int for the IN list that
                    // SqlUtils.getOracleSQLIn builds against o.id.
                    ids.Add(Converter.Convert<int>(dr["ID"]));
                }
                // The selected ids are passed to SqlUtils.getOracleSQLIn against o.id and appended
                // to the export query, so nothing outside the selection is read again from the
                // database.
                parms = string.Format(" and  ({0})", SqlUtils.getOracleSQLIn(ids, "o.id"));
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.SelectExportData"));
                return;
            }

            // The {0} slot receives the id condition. The tracking join keeps only the row with rn
            // = 1, the latest tracking item of each order. The main-waybill join and the bill-item
            // join are not reduced, so an order matching several such rows appears once per match.
            var sql = string.Format(@" SELECT o.CHECK_IN_SITE,
                                                   ss.payment_status,
                                                   o.create_user,
                                                   pre.create_date,
                                                   o.create_date BUSINISS_DATE,
                                                   c.name CLIENTNAME,
                                                   em.name EMNAME,
                                                   o.des,
                                                   c.SERVICE_USER_NAME,
                                                   c.manager_name,
                                                   o.WAYBILL_NUM,
                                                   o.TRANSFER_NUM,
                                                   o.customs_num,
                                                   o.REFER_NUM,
                                                   o.INSURANCE_FEE,
                                                   o.SCALE_WEIGHT,
                                                   o.VOLUMETRIC_WEIGHT,
                                                   o.WEIGHT,
                                                   o.TOTAL_AMOUNT,
                                                   decode(o.CARGO_TYPE, 1, '包裹', 0, '文件', 3, '防水袋') CARGO_TYPE,
                                                   o.RECEIVER_NAME,
                                                   o.RECEIVER_ADDR,
                                                   o.RECEIVER_SMS,
                                                   o.RECEIVER_PHONE,
                                                   o.RECEIVER_COUNTRY,
                                                   o.RECEIVER_PROVINCE,
                                                   o.RECEIVER_CITY,
                                                   decode(o.status,
                                                          10,
                                                          '未发送',
                                                          11,
                                                          '已发送',
                                                          20,
                                                          '转运中',
                                                          21,
                                                          '投递中',
                                                          22,
                                                          '到达待取',
                                                          30,
                                                          '签收',
                                                          41,
                                                          '转运异常',
                                                          42,
                                                          '清关异常',
                                                          43,
                                                          '投递异常',
                                                          44,
                                                          '操作异常',
                                                          45,
                                                          '包裹异常',
                                                          50,
                                                          '退件',
                                                          60,
                                                          '销毁') status,
                                                   goods.NAME GOODNAME,
                                                   goods.ALIAS,
                                                   goods.ATTRIBUTE,
                                                   goods.URL,
                                                   o.RECEIVER_POSTCODE,
                                                   goods.QUANTITY,
                                                   o.PIECES,
                                                   goods.DECLARE_VALUE,
                                                   mainbill.MWB_NUM,
                                                   o.MEMO,
                                                   o.MEMO1,
                                                   o.MEMO2,
                                                   o.MEMO3,
                                                   o.MEMO4,
                                                   o.MEMO5,
                                                   goods.HS_CODE
                                              FROM t_order o
                                              left join t_order_pre pre
                                                on o.id = pre.order_id
                                                left join (select bi.waybill_num waybill_num,
                                               case b.status
                                                 when 0 then
                                                  '删除'
                                                 when 1 then
                                                  '新建'
                                                 when 2 then
                                                  '已发布'
                                                 else                                     
                                                  null
                                               end postStatus,
                                               case b.payment_status
                                                 when 0 then
                                                  '未支付'
                                                 when 1 then
                                                  '已支付'
                                               end payment_status
                                          from t_client_bill_item bi, t_client_bill b
                                         where bi.bill_id = b.id
                                           and bi.type <> 2) ss
                                                on o.waybill_num = ss.waybill_num
                                              left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                on o.client_id = c.id
                                              left join t_express_model em
                                                on o.express_model_code = em.code
                                              left join t_service_type st
                                                on o.SERVICE_TYPE_ID = st.id
                                              left join (SELECT order_id,
                                                                listagg(name, ',') within group(order by alias) name,
                                                                listagg(alias, ',') within group(order by alias) alias,
                                                                listagg(url, ',') within group(order by url) url,
                                                                listagg(ATTRIBUTE, ',') within group(order by alias) ATTRIBUTE,
                                                                sum(QUANTITY) QUANTITY,
                                                                sum(DECLARE_VALUE * QUANTITY) DECLARE_VALUE,
                                                                listagg(HS_CODE, ',') within group(order by alias) HS_CODE
                                                           FROM T_ORDER_CARGO oc
                                                          group by oc.order_id) goods
                                                on o.id = goods.order_id
                                              left join T_MAIN_WAYBILL_ITEM mainitem
                                                on o.waybill_num = mainitem.waybill_num
                                              left join T_MAIN_WAYBILL mainbill
                                                on mainitem.mwb_id = mainbill.id
                                              left join (select ot. id,
                                                                ot.order_id,
                                                                ot.time,
                                                                ot.location,
                                                                ot.local_info,
                                                                ot.info,
                                                                row_number() over(partition by ot.order_id order by ot.time desc) rn
                                                           from t_tracking_item ot) a
                                                on o. id = a.order_id
                                               and a.rn = 1
                                             where 1 = 1 {0} ", parms);
            // The export runs its own query with a wider column set than the grid, so changed grid
            // values only show here once they are saved.
            DataTable table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue);
            // The second argument of each column must match the upper-case name Oracle returns for
            // the alias in the select above; a mismatch gives an empty Excel column, not an error.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperationSite"), "CHECK_IN_SITE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.PaymentStatus"), "PAYMENT_STATUS"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Operator"), "CREATE_USER"));
            // Here CREATE_DATE is pre.create_date from t_order_pre, shown as the recording time.
            // BUSINISS_DATE on the next line is the order's own create_date.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecordingTime"), "CREATE_DATE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.BusinessDate"), "BUSINISS_DATE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENTNAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Permission.R_ExpressModel"), "EMNAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.InternalOrderNumber"), "WAYBILL_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransferOrderNumber"), "TRANSFER_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFER_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomsNumber"), "CUSTOMS_NUM"));
            // INSURANCE_FEE and VOLUMETRIC_WEIGHT come only from this export query; BaseSql does
            // not select them, so the grid cannot show them.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Insurance"), "INSURANCE_FEE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weighing"), "SCALE_WEIGHT"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.BubbleWeight"), "VOLUMETRIC_WEIGHT"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.DiscountPrice"), "TOTAL_AMOUNT"));
            // CARGO_TYPE is the text decoded in the select. Because the decode has no default, a
            // code other than 0, 1 or 3 gives null and an empty cell.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressCategory"), "CARGO_TYPE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Recipient"), "RECEIVER_NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientAddress"), "RECEIVER_ADDR"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingSms"), "RECEIVER_SMS"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingCall"), "RECEIVER_PHONE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingCountry"), "RECEIVER_COUNTRY"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingProvinces"), "RECEIVER_PROVINCE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingCity"), "RECEIVER_CITY"));
            // STATUS is the decoded text from the select. A status code missing from the decode
            // list has no default, so it exports as an empty cell.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ItemName"), "GOODNAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoAlias"), "ALIAS"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoMemo"), "ATTRIBUTE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ItemLink"), "URL"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.IncomingPostalCode"), "RECEIVER_POSTCODE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoQuantity"), "QUANTITY"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.NumberOfPieces"), "PIECES"));
            // DECLARE_VALUE is the sum of each cargo line's declared value times its quantity. For
            // example, lines of 2 × 10 and 1 × 5 export as 25.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotolPrice"), "DECLARE_VALUE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalOrderNumber"), "MWB_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.SenderMemo"), "MEMO"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "MEMO1"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "MEMO2"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "MEMO3"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "MEMO4"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "MEMO5"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomsHsCode"), "HS_CODE"));
            // The window is shown without waiting, so the export finishes after this method has
            // returned.
            ExportWindow win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = table;
            (win.DataContext as ExportViewModel).Columns = excelColumns;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.Order");
            win.Show();
        }


        /// <summary>
        /// 操作日志导出
        /// </summary> 
        public void OperaterExport()
        {
            // Uses the same selection rule and id condition as Export, but without the empty-table
            // check. A null DataTable makes the ?. expression null, the pattern match fails and
            // the select-rows message is shown.
            string parms = "";
            if (DataTable?.AsEnumerable().Where(i => (bool.Parse(i["IsSelected"].ToString()))) is EnumerableRowCollection<DataRow> selected && selected.Count() > 0)
            {
                List<int> ids = new List<int>();
                foreach (DataRow dr in selected)
                {
                    ids.Add(Converter.Convert<int>(dr["ID"]));
                }
                parms = string.Format(" and  ({0})", SqlUtils.getOracleSQLIn(ids, "o.id"));
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.SelectExportData"));
                return;
            }

            // Adds the forecast weight from t_order_pre, st.name as the service type name, a
            // length*width*height text and the latest tracking item. A null dimension concatenates
            // as nothing, so an order with no sizes gives "**".
            var sql = string.Format(@"SELECT o.create_user ,
                                           o.create_date ,
                                           pre.create_date BUSINISS_DATE ,
                                           c.name ,
                                           c.SERVICE_USER_NAME ,
                                           c.manager_name ,
                                           decode(o.status,
                                                  10,
                                                  '未发送',
                                                  11,
                                                  '已发送',
                                                  20,
                                                  '转运中',
                                                  21,
                                                  '投递中',
                                                  22,
                                                  '到达待取',
                                                  30,
                                                  '签收',
                                                  41,
                                                  '转运异常',
                                                  42,
                                                  '清关异常',
                                                  43,
                                                  '投递异常',
                                                  44,
                                                  '操作异常',
                                                  45,
                                                  '包裹异常',
                                                  50,
                                                  '退件',
                                                  60,
                                                  '销毁') status,
                                           st.name spname,
                                           decode(o.CARGO_TYPE, 1, '包裹', 0, '文件', 3, '防水袋') CARGO_TYPE,
                                           mainitem.PACKAGE_NUM ,
                                           mainbill.MWB_NUM ,
                                           o.des ,
                                           o.WAYBILL_NUM ,
                                           o.TRANSFER_NUM ,
                                           o.customs_num,
                                           o.MEMO ,
                                           o.MEMO1 ,
                                           o.MEMO2 ,
                                           o.MEMO3 ,
                                           o.MEMO4 ,
                                           o.MEMO5 ,
                                           pre.weight PREWEIGHT,
                                           o.SCALE_WEIGHT ,
                                           o.WEIGHT ,
                                           to_char(o.LENGTH) || '*' || to_char(o.WIDTH) || '*' ||
                                           to_char(o.HEIGHT) LWH,
                                           
                                           o.PIECES            ,
                                           goods.QUANTITY      ,
                                           goods.DECLARE_VALUE ,
                                           goods.ATTRIBUTE     ,
                                           goods.ALIAS         ,
                                           goods.NAME GOODS_NAME  ,
                                           goods.HS_CODE       ,
                                           goods.url          ,
                                           o.RECEIVER_NAME     ,
                                           o.RECEIVER_ADDR     ,
                                           o.RECEIVER_SMS      ,
                                           o.RECEIVER_PHONE    ,
                                           o.RECEIVER_COUNTRY  ,
                                           o.RECEIVER_PROVINCE ,
                                           o.RECEIVER_CITY     ,
                                           o.RECEIVER_POSTCODE ,
                                           a.TIME              ,
                                           a.LOCAL_INFO        ,
                                           a.LOCATION
                                      FROM t_order o
                                      left join t_order_pre pre
                                        on o.id = pre.order_id
                                      left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                        on o.client_id = c.id
                                      left join t_express_model em
                                        on o.express_model_code = em.code
                                      left join t_service_type st
                                        on o.SERVICE_TYPE_ID = st.id
                                      left join (SELECT order_id,
                                                                listagg(name, ',') within group(order by alias) name,
                                                                listagg(alias, ',') within group(order by alias) alias,
                                                                listagg(url, ',') within group(order by url) url,
                                                                listagg(ATTRIBUTE, ',') within group(order by alias) ATTRIBUTE,
                                                                sum(QUANTITY) QUANTITY,
                                                                sum(DECLARE_VALUE * QUANTITY) DECLARE_VALUE,
                                                                listagg(HS_CODE, ',') within group(order by alias) HS_CODE
                                                           FROM T_ORDER_CARGO oc
                                                          group by oc.order_id) goods 
                                        on o.id = goods.order_id
                                      left join T_MAIN_WAYBILL_ITEM mainitem
                                        on o.waybill_num = mainitem.waybill_num
                                      left join T_MAIN_WAYBILL mainbill
                                        on mainitem.mwb_id = mainbill.id
                                      left join (select ot. id,
                                                        ot.order_id,
                                                        ot.time,
                                                        ot.location,
                                                        ot.local_info,
                                                        ot.info,
                                                        row_number() over(partition by ot.order_id order by ot.time desc) rn
                                                   from t_tracking_item ot) a
                                        on o. id = a.order_id
                                       and a.rn = 1
                                     where 1 = 1
                                    {0}", parms);

            DataTable table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue);
            List<ExcelGridTextColumn> excelColumns = new List<ExcelGridTextColumn>();
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CheckinOperater"), "CREATE_USER"));
            // In this query BUSINISS_DATE is pre.create_date and CREATE_DATE is o.create_date,
            // which is the reverse of Export's aliases. The header texts are paired to match this
            // query.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecordingTime"), "BUSINISS_DATE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerPreentryTime"), "CREATE_DATE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceProvider"), "SPNAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressCategory"), "CARGO_TYPE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.BagNumber"), "PACKAGE_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalOrderNumber"), "MWB_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.InternalOrderNumber"), "WAYBILL_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransferOrderNumber"), "TRANSFER_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomsNumber"), "CUSTOMS_NUM"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.SenderMemo"), "MEMO"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "MEMO1"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "MEMO2"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "MEMO3"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "MEMO4"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "MEMO5"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerForecastWeight"), "PREWEIGHT"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weighing"), "SCALE_WEIGHT"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ThrowWeight"), "WEIGHT"));
            // LWH is the text built in the select by joining length, width and height with "*".
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecordSize"), "LWH"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.NumberOfPieces"), "PIECES"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoQuantity"), "QUANTITY"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotolPrice"), "DECLARE_VALUE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoMemo"), "ATTRIBUTE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.GooodsName"), "GOODS_NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoAlias"), "ALIAS"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomsHsCode"), "HS_CODE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ItemLink"), "URL"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Recipient"), "RECEIVER_NAME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientAddress"), "RECEIVER_ADDR"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingSms"), "RECEIVER_SMS"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingCall"), "RECEIVER_PHONE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingCountry"), "RECEIVER_COUNTRY"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingProvinces"), "RECEIVER_PROVINCE"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivingCity"), "RECEIVER_CITY"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.IncomingPostalCode"), "RECEIVER_POSTCODE"));
            // TIME, LOCAL_INFO and LOCATION come from the latest tracking item of each order.
            // Orders with no tracking rows export these three cells empty.
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LastMessageDateAndTime"), "TIME"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LastMessageDetails"), "LOCAL_INFO"));
            excelColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LastOperationLocation"), "LOCATION"));
            // Unlike Export, this writes the Excel file directly through ExportUtils without an
            // export window.
            ExportUtils.ToExcel(table, excelColumns, Language.Get("Lang.Order"));
        }

        /// <summary>
        /// 删除选中行
        /// </summary> 
        public void RemoveSelectedItem()
        {
            try
            {
                // Only null is rejected here. An empty table passes, removes nothing and just
                // recomputes the totals.
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Rows are first copied into a list because removing them from DataTable.Rows
                // while enumerating the table would break the enumeration.
                var selectedList = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in selectedList)
                {
                    // DataRowCollection.Remove takes the row out of the table entirely rather than
                    // marking it deleted. The database is not touched; the row only leaves this
                    // grid.
                    DataTable.Rows.Remove(item);
                }
                //计算数量和金额
                TotalCount = DataTable.Rows.Count;
                // After removal the totals are taken from what remains; an empty table gives an
                // empty string.
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 只保留所选行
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
                // With no row selected, the loop below adds nothing, and the grid becomes an empty
                // table that keeps the same columns.
                var selectedList = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable table = new DataTable();
                // Clone copies only the schema, and ItemArray copies the values, so the new table
                // has no link to the old rows or their row states.
                table = DataTable.Clone();
                foreach (var item in selectedList)
                {
                    table.Rows.Add(item.ItemArray);
                }
                // Assigning the new table raises DataTable so the grid rebinds. If SaveData was
                // set by SaveSelected, it keeps its own separate copy of the rows.
                DataTable = table;
                //计算数量和金额
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存当前选择的数据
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

                // An empty selection still produces an empty table. The SaveData setter then
                // leaves Visible as it was, so the return button is not shown for an empty save.
                var selectedList = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable table = new DataTable();
                table = DataTable.Clone();
                foreach (var item in selectedList)
                {
                    table.Rows.Add(item.ItemArray);
                }
                // The saved copy is kept apart from the grid; setting it with any rows also shows
                // the button for returning to it.
                SaveData = table;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 返回保存的数据
        /// </summary> 
        public void Return()
        {
            try
            {
                // If nothing was saved yet, DataTable becomes null and the Rows access below
                // throws, which the catch reports.
                DataTable = SaveData;
                // The return button is hidden before the totals are computed, so it stays hidden
                // even if the code after it throws.
                Visible = "Collapsed"; //计算数量和金额
                // The grid now holds the same table object as SaveData, not a copy. Later removals
                // or edits on the grid therefore also change the saved data, and a second Return
                // brings back the changed rows.
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 查询命令
        /// </summary> 
        public void Query(string type)
        {
            try
            {
                // Every clause appended to parms starts with "and". parameterlist must receive its
                // values in the same order as the "?" placeholders appear in the finished text,
                // because the values are bound by position.
                string parms = "";

                List<object> parameterlist = new List<object>();

                if (!string.IsNullOrEmpty(InSite))
                {
                    // An exact match on the check-in site of the order.
                    parms = parms + string.Format("and t.check_in_site =? ");
                    parameterlist.Add(InSite);
                }

                if (!string.IsNullOrEmpty(OutSite))
                {
                    // The exists subquery keeps each order once, even when it belongs to several
                    // main waybills that have the chosen out site.
                    parms = parms + string.Format("and exists (select 1 from t_main_waybill_item mi, t_main_waybill m where mi.waybill_num = t.waybill_num and mi.mwb_id = m.id and m.out_site = ?) ");
                    parameterlist.Add(OutSite);
                }
                if (!string.IsNullOrEmpty(ProvideName))
                {
                    // Each comma-separated service name becomes its own "?" placeholder; instr
                    // starts with a comma, which Substring(1) removes, so "A,B" gives "in (?,?)".
                    string[] provieName = ProvideName.Split(',');
                    string instr = "";

                    foreach (string _proName in provieName)
                    {
                        // Each name is bound as it is, without trimming. For example, "A, B" binds
                        // "A" and " B", the second with its leading space.
                        parameterlist.Add(_proName);
                        instr += ",?";
                    }

                    parms = parms + string.Format("and st.service_name in ({0}) ", instr.Substring(1));
                }
                // The condition is triggered by ExpressName but built from ExpressCode, both
                // comma-separated lists filled together by Express(); each code becomes one bound
                // placeholder.
                if (!string.IsNullOrEmpty(ExpressName))
                {
                    string[] expressCode = ExpressCode.Split(',');
                    string instr = "";

                    foreach (string _expressCode in expressCode)
                    {
                        parameterlist.Add(_expressCode);
                        instr += ",?";
                    }

                    parms = parms + string.Format("and e.code in ({0}) ", instr.Substring(1));
                }

                if (DataStatus != null)
                {
                    // Selecting the optional empty status entry (a null value) turns off the
                    // status condition entirely, even if other statuses are selected as well.
                    var statuses = DataStatus.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                    if (statuses.Count > 0)
                    {
                        if (!statuses.Contains(null))
                        {
                            string instr = "";
                            foreach (var status in statuses)
                            {
                                // Each selected status Value is bound once. Three selected
                                // statuses add three values here and three "?" placeholders to
                                // instr.
                                parameterlist.Add(status);
                                instr += ",?";
                            }
                            if (!instr.Contains(Language.Get("Lang.None")))
                            {
                                parms = parms + string.Format("and t.status in ({0}) ", instr.Substring(1));
                            }

                        }
                    }
                }




                if (!string.IsNullOrEmpty(ClientName))
                {
                    // Both sides are upper-cased, the input here and the column in the SQL, so the
                    // match does not depend on case.
                    parms = parms + string.Format("and upper(c. name) like '%'||?||'%'");
                    parameterlist.Add(ClientName.ToUpper());
                }

                if (!string.IsNullOrEmpty(Managerment))
                {
                    // A case-sensitive substring match: '%'||?||'%' wraps the bound value in
                    // wildcards inside SQL.
                    parms = parms + string.Format("and t.manager_name like '%'||?||'%'");
                    parameterlist.Add(Managerment);
                }
                // A payment status equal to the "none" text means no condition; any other value
                // must match the text built in the ss subquery.
                if (PaymentStatus != null)
                {
                    if (PaymentStatus != Language.Get("Lang.None"))
                    {
                        parms = parms + string.Format("and  ss.PAYMENT_STATUS=? ");
                        parameterlist.Add(PaymentStatus);
                    }
                }
                if (!string.IsNullOrEmpty(CustomerService1))
                {
                    // A case-sensitive substring match on the client's customer-service name.
                    parms = parms + string.Format("and c.service_user_name like '%'||?||'%'");
                    parameterlist.Add(CustomerService1);
                }


                if (!string.IsNullOrEmpty(Recipient))
                {
                    // upper() on both the column and the wrapped value makes this substring match
                    // case-insensitive.
                    parms = parms + string.Format("and upper(t.receiver_name) like upper('%'||?||'%')");
                    parameterlist.Add(Recipient);
                }

                if (!string.IsNullOrEmpty(RecipientPostCode))
                {
                    // An exact equality test, so the postcode must be entered exactly as it is
                    // stored.
                    parms = parms + string.Format("and t.receiver_postcode=?");
                    parameterlist.Add(RecipientPostCode);
                }

                if (!string.IsNullOrEmpty(OrderCargoName))
                {
                    // Inside this subquery, c is t_order_cargo and hides the outer client alias c.
                    // The group by returns each matching order id once, however many of its cargo
                    // lines match.
                    parms = parms + string.Format(@"and t.id in(SELECT o.id
                                                 FROM t_order o
                                                inner join t_order_cargo c
                                                 on o.id = c.order_id
                                                where c.name like '%'||?||'%'
                                                group by o.id)");
                    parameterlist.Add(OrderCargoName);
                }

                List<string> numbers = new List<string>();
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Numbers are taken one per line; blank lines are skipped, and a number that
                    // WaybillNumberRule.ReturnNo maps to a non-empty value is replaced by that
                    // value before it is searched.
                    string[] strarry = System.Text.RegularExpressions.Regex.Split(Number, "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    foreach (var str in strarry)
                    {
                        // For example, "A1\r\nB2\n" splits into "A1\r", "B2" and "". Trimming
                        // turns the first two into A1 and B2, and the empty piece is skipped.
                        if (str.ToString().Trim().Equals(""))
                            continue;

                        var number = str.ToString().Trim();
                        var no = WaybillNumberRule.ReturnNo(number);
                        if (!string.IsNullOrEmpty(no))
                        {
                            number = no;
                        }

                        numbers.Add(number);
                    }
                }

                // NumberType picks the column searched: 0 waybill, 1 transfer, 3 reference, 4
                // customs, and 2 any of the four. Any other value ignores the entered numbers.
                if (NumberType == 2)
                {
                    // With the numbers A and B, this appends "and (t .waybill_num in (?,?) or t
                    // .transfer_num in (?,?) or ...)". The four groups are joined by or, so a
                    // number found in any one of the columns matches.
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        // With type 2 the same number list is bound four times, once for each
                        // number column, so the parameter list grows by four times the count of
                        // numbers.
                        parms = parms + string.Format("and ({0} or  {1}  or  {2} or  {3}) ",
                         BuildParameterIn(numbers, "t .waybill_num", parameterlist),
                         BuildParameterIn(numbers, "t .transfer_num", parameterlist),
                         BuildParameterIn(numbers, "t .refer_num", parameterlist),
                         BuildParameterIn(numbers, "t .customs_num", parameterlist));
                    }
                }
                else if (NumberType == 0)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        parms = parms + string.Format("and ({0})", BuildParameterIn(numbers, "t .waybill_num", parameterlist));
                    }

                }
                else if (NumberType == 1)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        parms = parms + string.Format("and ({0}) ", BuildParameterIn(numbers, "t .transfer_num", parameterlist));
                    }
                }
                else if (NumberType == 3)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        parms = parms + string.Format("and ({0})", BuildParameterIn(numbers, "t .refer_num", parameterlist));
                    }
                }
                else if (NumberType == 4)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        parms = parms + string.Format("and ({0})", BuildParameterIn(numbers, "t .customs_num", parameterlist));
                    }
                }
                // The weight bounds are written into the text directly instead of going through
                // parameterlist, so they add no placeholder and do not shift the positional
                // parameters.
                if (WeightStart != null)
                {
                    // The decimal is formatted by string.Format with the current culture. For
                    // example, 1.5 gives " AND t.weight>=1.5" where the decimal separator is a
                    // dot.
                    parms = parms + string.Format(" AND t.weight>={0}", WeightStart);
                }
                if (WeightEnd != null)
                {
                    parms = parms + string.Format(" AND t.weight<={0}", WeightEnd);
                }

                // Only the three listed date type texts add a date condition; any other DateType
                // ignores StartTime and EndTime. Both bounds are inclusive whole days because the
                // stored date is truncated.
                if (!string.IsNullOrEmpty(DateType))
                {
                    switch (DateType)
                    {
                        case "业务日期":
                            if (StartTime.HasValue)
                            {
                                // Formats the date with the invariant culture as yyyy-MM-dd for the
                                // 'yyyy-MM-dd' mask given to TO_DATE.
                                string start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                string startsTime = "TO_DATE('" + start + "','yyyy-MM-dd')";
                                parms = parms + string.Format(" AND trunc(T .CREATE_DATE)>={0}", startsTime);
                            }
                            if (EndTime.HasValue)
                            {
                                string end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                string endsTime = "TO_DATE('" + end + "','yyyy-MM-dd')";
                                parms = parms + string.Format(" AND trunc(T .CREATE_DATE)<={0}", endsTime);
                            }
                            break;
                        case "出库日期":
                            if (StartTime.HasValue)
                            {
                                string start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                string startsTime = "TO_DATE('" + start + "','yyyy-MM-dd')";
                                // The same pattern against OUT_DATE. An order with no out date
                                // fails both bounds, because comparing with null is never true, so
                                // it drops out once either bound is set.
                                parms = parms + string.Format(" AND trunc(T .OUT_DATE)>={0}", startsTime);
                            }
                            if (EndTime.HasValue)
                            {
                                string end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                string endsTime = "TO_DATE('" + end + "','yyyy-MM-dd')";
                                parms = parms + string.Format(" AND trunc(T .OUT_DATE)<={0}", endsTime);
                            }
                            break;
                        case "签收日期":
                            if (StartTime.HasValue)
                            {
                                string start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                string startsTime = "TO_DATE('" + start + "','yyyy-MM-dd')";
                                // The same pattern against SIGN_DATE. Orders not yet signed have
                                // no sign date and are excluded whenever a bound is set.
                                parms = parms + string.Format(" AND trunc(T .SIGN_DATE)>={0}", startsTime);
                            }
                            if (EndTime.HasValue)
                            {
                                string end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                string endsTime = "TO_DATE('" + end + "','yyyy-MM-dd')";
                                parms = parms + string.Format(" AND trunc(T .SIGN_DATE)<={0}", endsTime);
                            }
                            break;
                    }
                }

                // Requires exact equality with t.des. SelectDes only filters the dropdown list and
                // does not change Des, so partly typed text here finds nothing unless it equals a
                // stored destination.
                if (!string.IsNullOrEmpty(Des))
                {
                    parms = parms + string.Format("and t.des= ? ");
                    parameterlist.Add(Des);
                }

                // A user with Q_Order permission sees only orders whose manager_name equals the
                // signed-in name; this condition is added after all others.
                if (UserPermition.HasPermition("Q_Order"))
                {
                    parms = parms + string.Format(" and t.manager_name = ? ");
                    // Binds Environmental.Name for an exact match on manager_name. This is
                    // stricter than the Managerment substring filter, and the two conditions apply
                    // together.
                    parameterlist.Add(Environmental.Name);
                }

               
                //翻页处理
                if (type == "1")
                {
                    // A new search: with the default PageCount, RowsStart is 5000 and RowsEnd is
                    // 0. These are the two numbers ConvertSql receives. Any type other than "1" or
                    // "2" leaves the window as it was.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    // Next page: from 5000 and 0, the window becomes RowsEnd 5000 and RowsStart
                    // 10000, then 10000 and 15000 on the following call.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                // When no filter at all was chosen, the query is limited to orders created in
                // roughly the last thirty days so that an empty form does not pull the whole order
                // table. Any filter, even a single weight bound, turns this limit off.
                if (parms == "")
                {
                    // For example, with SYSDATE at noon on day D, TRUNC(create_date) must be later
                    // than noon on day D-30. That keeps orders from day D-29 onward and drops the
                    // whole of day D-30.
                    parms += string.Format(" AND TRUNC(T.CREATE_DATE)>SYSDATE-30 ");
                }

                // The filter text is placed into BaseSql first and only then is the whole
                // statement wrapped by ConvertSql with the row window, so paging applies to the
                // filtered and ordered result rather than to the raw table.
                var sql = SqlUtils.ConvertSql(string.Format(BaseSql, parms), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs on a worker thread. The command starts from the UI thread, so
                    // RunWorkerCompleted runs back on it, where DataTable and the totals can be
                    // set for the bound grid.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // For a new search the current rows are cleared before the query runs,
                            // so the grid is already empty while loading and stays empty if the
                            // query fails.
                            if (type == "1")
                            {
                                // The clear goes through the dispatcher because the table is bound
                                // to the grid. Invoke waits until it has finished, so the old rows
                                // are gone before the query starts.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            }
                            IsLoading = true;
                            // parameterlist is captured by this lambda and turned into an array
                            // only here, after every clause has been added on the UI thread.
                            DataTable table = DataRequest.Query(sql, parameterlist.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);

                            e.Result = table;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                    };
                    backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {

                        // e.Result stays null when DoWork threw, so the table check below is what
                        // keeps a failed query from replacing or emptying the grid; IsLoading is
                        // reset either way.
                        DataTable table = (DataTable)e.Result;
                        if (table != null)
                        {
                            if (type == "1")
                            {
                                DataTable = table;
                            }
                            // A next-page result is appended row by row into the existing table
                            // instead of replacing it, so the totals below cover every page loaded
                            // so far, not just the last block.
                            if (type == "2")
                            {
                                // If no table was loaded yet, an empty clone of the page becomes
                                // the target. Assigning DataTable to itself still goes through the
                                // setter and raises PropertyChanged, so the grid refreshes after
                                // the rows are appended.
                                DataTable = DataTable ?? table.Clone();
                                foreach (DataRow dr in table.Rows)
                                {
                                    DataTable.Rows.Add(dr.ItemArray);
                                }
                            }
                            //计算数量和金额
                            TotalCount = DataTable.Rows.Count;
                            TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                            TotalWeight = DataTable.Compute("sum(scale_weight)", "true").ToString();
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
        /// 生成带参数占位符的IN条件（每组最多1000项）
        /// </summary>
        private static string BuildParameterIn(List<string> values, string column, List<object> parameterlist)
        {
            // An empty list gives "1 = 0", so a number box holding only blank lines matches no
            // rows instead of dropping the condition.
            if (values.Count == 0)
            {
                return "1 = 0";
            }
            List<string> parts = new List<string>();
            // Chunks of 1000 keep each IN list within Oracle's limit of 1000 expressions. For
            // example, 2500 numbers give groups of 1000, 1000 and 500, joined with or.
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                // The chunk values are appended in the same order as their "?" placeholders in the
                // returned text. The caller must therefore insert this text exactly where those
                // values fall in the parameter order.
                parameterlist.AddRange(chunk);
                parts.Add(string.Format("{0} in ({1})", column, string.Join(",", chunk.Select(c => "?"))));
            }
            return string.Join(" or ", parts);
        }

        /// <summary>
        /// 删除命令
        /// </summary> 
        public void Delete()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }


                var selectedList = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (selectedList.Count > 0)
                {
                    String information = "";
                    List<object> parms = new List<object>(); //修改后用此集合做成json批量传给接口
                    List<DataRow> removeList = new List<DataRow>(); //要删除的dataTable行集合
                    // Confirmation is asked before any status is checked, so rows that cannot be
                    // deleted are only reported after the user presses OK.
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        foreach (var item in selectedList)
                        {

                            Dictionary<string, long> parametersList = new Dictionary<string, long>();

                            // Only orders with status 10 are sent for deletion; every other
                            // selected row is listed in the information text and left in the grid.
                            if (Converter.Convert<int>(item["STATUS"]) == 10)
                            {
                                // The ID text is parsed as a long for the request, and the DataRow
                                // itself is kept so that it can be removed from the grid after the
                                // server reports success.
                                parametersList.Add("id", long.Parse(item["ID"].ToString()));
                                parms.Add(parametersList);
                                removeList.Add(item);
                            }
                            else
                            {
                                // ResourceUtils.Status turns the numeric status into display text.
                                // Each refused row adds one line with its waybill number and that
                                // status.
                                string status = ResourceUtils.Status("Order", item["STATUS"].ToString());
                                information = information + Language.Get("Lang.WaybillNumber")+item["WAYBILL_NUM"].ToString()+ " "+ status+ Language.Get("Lang.DeleteDoNot")+ "\r\n";
                            }
                        }
                        try
                        {
                            // When no selected row was deletable, only the list of refused rows is
                            // shown and the server is not called.
                            if(parms.Count==0)
                            {
                                TextWindow wind1 = new TextWindow();
                                wind1.Text = information;
                                wind1.ShowDialog();
                                return;
                            }
                            // The request body is a JSON array of {"id": n} objects, one per
                            // deletable order, sent with a 300000 ms timeout.
                            string json = JsonConvert.SerializeObject(parms); 
                            var orders = DataRequest.Post<int?>("/order/delete", json, 300000, true);   
                            // Only the reply's Status text is checked. Any value other than
                            // "success" keeps every row in the grid and shows the server's
                            // Message.
                            if (orders.Status == "success")
                            {
                                if(string.IsNullOrEmpty(information))
                                {
                                    // When some rows were refused, the refusal list is shown
                                    // instead of the success toast, even though the other rows
                                    // were deleted.
                                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                }else
                                {
                                    TextWindow wind1 = new TextWindow();
                                    wind1.Text = information;
                                    wind1.ShowDialog();
                                }
                                
                                // Rows leave the grid only after the server reports success, so a
                                // failed call keeps the grid matching the database.
                                foreach (var item in removeList)
                                {
                                    DataTable.Rows.Remove(item);
                                }
                                // The table is rebuilt from its default view so that a new
                                // DataTable instance is set and the grid refreshes.
                                DataTable = DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " "+orders.Message);
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 批量打印
        /// </summary> 
        public void BatchPrint()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // Here ids are waybill numbers read from WAYBILL_NUM, not database ids.
                List<string> ids = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                if (ids.Count > 0)
                {
                    // The selected waybill numbers go to the label service as one comma-joined
                    // string.
                    string idss = string.Join(",", ids);
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    // The window is set up for order labels: paper size, order source and template
                    // pickers are visible, Type is "ORDER" and OfficialOrder is on. The choices
                    // are read back only after it closes with OK.
                    PrintWindow wind = new PrintWindow();
                    (wind.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                    (wind.DataContext as PrintViewModel).OrderVisi = "Visible";
                    (wind.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                    (wind.DataContext as PrintViewModel).Type = "ORDER"; 
                    (wind.DataContext as PrintViewModel).OfficialOrder = true;
                    bool? result = wind.ShowDialog();
                    if (result == true)
                    {
                        // Paper size, order source and label name are read from the view model
                        // after the dialog has closed and are sent unchanged in the request body.
                        string size = (wind.DataContext as PrintViewModel).PaperSize;
                        string source = (wind.DataContext as PrintViewModel).OrderSource;
                        string labelName = (wind.DataContext as PrintViewModel).LableName;
                        data.Add("waybillNum", idss);
                        data.Add("size", size);
                        // Asks for a PDF. A successful reply carries the file as Base64 text in
                        // Data, which is decoded and written to disk below.
                        data.Add("type", "PDF");
                        data.Add("source", source);
                        data.Add("labelName", labelName);
                        BackgroundWorker backgroundWorker = new BackgroundWorker();
                        backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                        {
                            // IsLoading is set from the worker thread, while RunWorkerCompleted
                            // resets it on the UI thread.
                            IsLoading = true;
                            string json = JsonConvert.SerializeObject(data);
                            // Posted with a 300000 ms timeout, the same value Delete uses.
                            Result<string> print = DataRequest.Post<string>("/label", json, 300000, true);
                            if (print.Status == "success" && !string.IsNullOrEmpty(print.Data))
                            {
                                //获取当前应用程序所在目录
                                string path = Environment.CurrentDirectory;
                                // Environment.CurrentDirectory is the process's working directory,
                                // which can differ from the executable's folder, so the PDF is
                                // saved under the folder the process was started from.
                                string dir = path + "\\DownloadTemplate";
                                // The file name carries the time to the second, so two prints in
                                // the same second write the same file.
                                string filepath = dir + "\\面单-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                                //将Base64字符串转换为字节
                                print.Data = print.Data.Replace(' ', '+');
                                // Convert.FromBase64String throws on invalid text. This line sits
                                // outside the inner try, so the exception ends DoWork and arrives
                                // in RunWorkerCompleted as e.Error, which shows it and resets
                                // IsLoading.
                                MemoryStream stream = new MemoryStream(Convert.FromBase64String(print.Data));
                                byte[] bt = stream.ToArray();
                                try
                                {
                                    // 判断指定文件夹是否存在
                                    bool exists = System.IO.Directory.Exists(dir);
                                    if (!exists)
                                    {
                                        System.IO.Directory.CreateDirectory(dir);
                                    }
                                    //创建文件
                                    FileStream fs1 = System.IO.File.Create(filepath);
                                    // File.Create makes an empty file and closes it. The
                                    // FileStream below opens the same path again with
                                    // FileMode.Create, which truncates the file before the bytes
                                    // are written.
                                    fs1.Close();

                                    using (FileStream fs = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                                    {
                                        //开始写入
                                        fs.Write(bt, 0, bt.Length);
                                        //清空缓冲区、关闭流
                                        fs.Flush();
                                        fs.Close();
                                    }

                                    // A file path is set only when writing worked;
                                    // RunWorkerCompleted opens the PDF only when the path is
                                    // non-empty.
                                    e.Result = filepath;
                                }
                                catch (Exception ex)
                                {
                                    // A write failure is shown from the worker thread and leaves
                                    // e.Result null, so RunWorkerCompleted opens nothing.
                                    MessageBox.Show(ex.Message);
                                }
                            }
                            else
                            {
                                // A failed reply or an empty Data value also leaves e.Result null,
                                // so nothing is opened.
                                MessageBox.Show(Language.Get("Lang.PrintFail") + print.Message);
                            }
                        };
                        backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                        {
                            if (e.Error != null)
                            {
                                IsLoading = false;
                                MessageBox.Show(e.Error.Message);
                                return;
                            }
                            // e.Result is null after any failure handled in DoWork. Casting null
                            // to string is allowed, so the check below simply skips opening.
                            string filepath = (string)e.Result;
                            if (!string.IsNullOrEmpty(filepath))
                            {
                                // Process.Start opens the PDF with whatever program is linked to
                                // .pdf files.
                                System.Diagnostics.Process.Start(filepath);
                            }
                            IsLoading = false;
                        };
                        backgroundWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 批量发票打印
        /// </summary> 
        public void BatchPrintInvoice()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                List<string> ids = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                if (ids.Count > 0)
                {
                    string idss = string.Join(",", ids);
                    try
                    {
                        Dictionary<string, object> data = new Dictionary<string, object>();
                        // Only the template picker is shown, and Type is "INVOICE". The paper size
                        // and label name are still read from the view model after OK.
                        PrintWindow wind = new PrintWindow();
                        (wind.DataContext as PrintViewModel).PrintTempleteVisi = "Visible"; 
                        (wind.DataContext as PrintViewModel).Type = "INVOICE"; 
                        bool? result = wind.ShowDialog();
                        if (result == true)
                        {
                            string size = (wind.DataContext as PrintViewModel).PaperSize;
                            string source = (wind.DataContext as PrintViewModel).OrderSource;
                            string labelName = (wind.DataContext as PrintViewModel).LableName;
                            data.Add("waybillNum", idss);
                            data.Add("size", size);
                            data.Add("type", "PDF");
                            // The invoice request always sends source "ORDER"; the source picked
                            // in the window is read but not used.
                            data.Add("source", "ORDER");
                            data.Add("labelName", labelName);
                            BackgroundWorker backgroundWorker = new BackgroundWorker();
                            backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                            {
                                IsLoading = true;
                                string json = JsonConvert.SerializeObject(data); 
                                // Posts the same body shape to /label/invoice instead of /label,
                                // with the same 300000 ms timeout.
                                Result<string> print = DataRequest.Post<string>("/label/invoice", json, 300000, true);
                                if (print.Status == "success" && !string.IsNullOrEmpty(print.Data))
                                {
                                    //获取当前应用程序所在目录
                                    string path = Environment.CurrentDirectory;
                                    string dir = path + "\\DownloadTemplate";
                                    // Invoices are saved to the same folder as labels, with their
                                    // own file name prefix.
                                    string filepath = dir + "\\发票-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                                    //将Base64字符串转换为字节
                                    print.Data = print.Data.Replace(' ', '+');
                                    // As in BatchPrint, a decode error here is outside the inner
                                    // try and reaches RunWorkerCompleted as e.Error.
                                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(print.Data));
                                    byte[] bt = stream.ToArray();

                                    try
                                    {
                                        // 判断指定文件夹是否存在
                                        bool exists = System.IO.Directory.Exists(dir);
                                        if (!exists)
                                        {
                                            System.IO.Directory.CreateDirectory(dir);
                                        }
                                        //创建文件
                                        FileStream fs1 = System.IO.File.Create(filepath);
                                        fs1.Close();

                                        using (FileStream fs = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                                        {
                                            //开始写入
                                            fs.Write(bt, 0, bt.Length);
                                            //清空缓冲区、关闭流
                                            fs.Flush();
                                            fs.Close();
                                        }

                                        e.Result = filepath;
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.PrintFail") + print.Message);
                                }
                            };
                            backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                            {
                                if (e.Error != null)
                                {
                                    IsLoading = false;
                                    MessageBox.Show(e.Error.Message);
                                    return;
                                }
                                string filepath = (string)e.Result;
                                if (!string.IsNullOrEmpty(filepath))
                                {
                                    System.Diagnostics.Process.Start(filepath);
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
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 操作行
        /// </summary> 
        public void Update()
        {
            // id and clientId stay null unless a row is current, and in that case only the message
            // is shown.
            int? id = null;
            int? clientId = null;

            if (Row != null)
            {
                // Reads ID and CLIENT_ID from the current row. The editing view model then gets
                // these two values, with Num cleared to null.
                id = Converter.Convert<int?>(Row["ID"]);
                clientId = Converter.Convert<int?>(Row["CLIENT_ID"]);
                //类似于进件的窗口
                OrderEditingWindow win = new OrderEditingWindow();
                (win.DataContext as OrderEditingViewModel).Id = id;
                    (win.DataContext as OrderEditingViewModel).Num = null;
                (win.DataContext as OrderEditingViewModel).ClientId = clientId;
                // For an order whose bill is already published, the editing window hides its fee
                // section.
                if (Converter.Convert<string>(Row["POSTSTATUS"]) == "已发布")
                {
                    (win.DataContext as OrderEditingViewModel).FeeVisi = "Collapsed";
                }
                bool? result = win.ShowDialog();
                if (result == true)
                {
                    // After a save only this order's row is reloaded, not the whole page, so
                    // paging and totals stay as they were.
                    UpdateRow(id);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }


        /// <summary>
        /// 更新行内容
        /// </summary> 
        private void UpdateRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            // For id 123 this gives "and t.id=123", which fills BaseSql's {0} slot in place of
            // Query's filter text.
            String parms = string.Format("and t.id={0}", id);
            // The edited order is fetched by id alone through BaseSql, with the same 10 and 0 row
            // window arguments passed to ConvertSql.
            var sql = SqlUtils.ConvertSql(string.Format(BaseSql, parms), 10, 0);
            DataTable table = DataTable.Clone();
            // No parameter array is passed, because the id is already written into the SQL text.
            table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            // If the order is no longer returned, Rows[0] throws, which Update does not catch.
            var dRow = table?.Rows[0];

            // Copying ItemArray needs the refetched table to have the same columns in the same
            // order as the grid table, which holds because both come from BaseSql.
            DataTable?.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                // Every grid row whose ID matches gets the fetched values. Setting ItemArray
                // changes the row in place, so the bound view sees the update without DataTable
                // being replaced.
                r.ItemArray = dRow.ItemArray;
            });
        }

        /// <summary>
        /// 批量修改命令
        /// </summary> 
        public void UpdateBatch()
        {
            try
            {
                StringBuilder sf = new StringBuilder();
                // With no table loaded, the window still opens, with an empty number list.
                if (DataTable is DataTable table)
                {
                    // Only non-blank waybill numbers of the selected rows are passed on, one per
                    // line, to match the one-per-line number input.
                    var selectList = table?.AsEnumerable().Where(i => (bool.Parse(i["IsSelected"].ToString()))).Select(i => i["WAYBILL_NUM"]).ToList();
                    foreach (object i in selectList)
                    {
                        string str = Converter.Convert<string>(i);
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            sf.AppendLine(i as string);
                        }
                    }
                }
                // Numbers is a newline-separated list that ends in a line break, because
                // AppendLine adds one after each number.
                OrderUpdateBatchWindow wind = new OrderUpdateBatchWindow();
                (wind.DataContext as OrderUpdateBatchViewModel).Numbers = sf.ToString();
                bool? result = wind.ShowDialog();
                if (result == true)
                {
                    // After a batch update the whole search is run again as a new search, so
                    // appended pages and removed rows are lost.
                    Query("1");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 批量修改命令
        /// </summary> 
        public void UpdateBatchMultiple()
        {
            // Opens a separate update window without waiting and without passing the selection.
            // The grid is not reloaded after that window closes.
            OrderUpdateWindow wind = new OrderUpdateWindow();
            wind.Show();
        }

        /// <summary>
        /// 批量修改费用命令
        /// </summary> 
        public void CalcPrice()
        {
            try
            {
                StringBuilder sf = new StringBuilder();
                if (DataTable is DataTable table)
                {
                    var selectList = table?.AsEnumerable().Where(i => (bool.Parse(i["IsSelected"].ToString()))).Select(i => i["ID"]).ToList();
                    foreach (var item in selectList)
                    {
                        int? id = Converter.Convert<int?>(item);
                        if (id != null)
                        {
                            // The ids are joined with commas and the trailing comma is cut below;
                            // ids that do not convert are skipped.
                            sf.Append(id + ",");
                        }
                    }

                    if (sf.Length > 0)
                    {
                        // For ids 5 and 9 the builder holds "5,9," and becomes "5,9".
                        sf.Remove(sf.Length - 1, 1);
                    }
                }

                // When nothing convertible was selected the fee window is not opened.
                if (sf.Length == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
                else
                {
                    // The fee window opens without waiting and receives the ids as one
                    // comma-separated string. The grid is not refreshed after it closes.
                    OrderFeeBatchWindow wind = new OrderFeeBatchWindow();
                    (wind.DataContext as OrderFeeBatchViewModel).Ids = sf.ToString();
                    wind.Show();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
