/*
 * Backs a WPF screen that searches pre-recorded orders in an Oracle database, shows them in a grid
 * built on a DataTable, and lets the user add, edit, trim, export and batch-print invoices for
 * them. Query turns the bound filter properties into SQL fragments with "?" placeholders and a
 * parallel parameter list, and splices them into BaseSql. It then runs the query on a
 * BackgroundWorker, and the result either replaces or extends DataTable before the totals are
 * recomputed. The rows' IsSelected column is read by IsSelectAll, Export, BatchPrintInvoice and
 * the remove and keep commands. The Save* lists hold the full lookup data, and the Select* methods
 * filter them into the lists bound to the drop-downs. After an edit, UpdateRow re-runs BaseSql for
 * one id and overwrites that row in place.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.CS;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels
{
    /// <summary>
    /// Derives from Prism's NotificationObject. Each bound property raises PropertyChanged with its
    /// own name written as a string, so renaming a property means changing that string and the XAML
    /// binding together.
    /// </summary>
    public class PreRecordManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Drives the busy indicator. Query and BatchPrintInvoice set it to true inside their
        /// worker and back to false in the completed handler.
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Nullable so the header check box can hold an indeterminate state. The IsSelectAll setter
        /// explains how null is treated.
        /// </summary>
        private bool? _IsSelectAll = false;
        private bool _isDropDownOpen = false;
        private bool _isDropDownOpenExpress = false;
        /// <summary>
        /// _des, _line and _server hold the text typed into the destination, express model and
        /// provider boxes. They start as empty strings, so the first call of SelectDes, SelectLine
        /// or SelectServiceProvider can call ToString on them without hitting a null value.
        /// </summary>
        public string _des = "";
        public string _line = "";
        public string _server = "";
        /// <summary>
        /// _totalCount, _totalFee and _totalWeight hold the row count and the sums of total_amount
        /// and weight over the loaded table. Fee and weight are kept as the text produced by
        /// DataTable.Compute(...).ToString().
        /// </summary>
        private int _totalCount = 0;
        private string _totalFee = "0";
        private string _totalWeight = "0";
        public DelegateCommand BatchPrintInvoiceCommand { get; private set; }
        /// <summary>
        /// A string.Format template with a single {0} slot, where Query and UpdateRow insert their
        /// extra "and ..." conditions. It returns only t_order_pre rows whose order_id is null,
        /// with the highest ids first. Cargo names and weights are comma-joined per order with
        /// wm_concat, total_price sums declare_value times quantity over the cargo rows, and
        /// abnormal descriptions are joined per waybill with listagg. Status 0 maps to one fixed
        /// label and any other value to the other. Because the template goes through string.Format,
        /// any literal brace added to the SQL must be doubled, or formatting throws.
        /// </summary>
        private string BaseSql;
        /// <summary>
        /// _dataLine is the express model list bound to the line drop-down. _saveLine keeps the
        /// full list that SelectLine filters from.
        /// </summary>
        private List<ExpressModel> _dataLine;
        private List<ExpressModel> _saveLine;
        /// <summary>
        /// The provider list shown in the drop-down. SelectServiceProvider rebuilds it from
        /// _saveService.
        /// </summary>
        private List<Models.ServiceProvider> _dataService;
        //保存库中数据
        private List<Models.ServiceProvider> _saveService;
        //页数
        private int _pageCount = 5000;
        /// <summary>
        /// When set, Query filters on the provider id reached through the order's service type join
        /// (ss.service_provider_id). A null value adds no provider condition.
        /// </summary>
        public int? _serviceProviderId;

        private bool _isDisplayM;

        public DelegateCommand SelectServiceProviderCommand { get; private set; }

        //收件经理权限控制
        private string _orderPreAuth;

        //保存资料库中目的地数据
        private List<Destination> _saveDes;

        /// <summary>
        /// The destination list bound to the drop-down. SelectDes replaces it with a filtered
        /// subset of _saveDes or restores the full list.
        /// </summary>
        private List<Destination> _desList;

        public DelegateCommand SelectLineCommand { get; private set; }

        public DelegateCommand SelectDesCommand { get; private set; }

        /// <summary>
        /// Holds every loaded row across all fetched blocks. The grid, the totals, export, printing
        /// and the selection commands all work on this one table.
        /// </summary>
        private DataTable _dataTable;

        /// <summary>
        /// The grid's current row. Update reads its ID and CLIENTID columns, and a null value makes
        /// Update show a prompt instead.
        /// </summary>
        private DataRowView _row;

        public int? _serviceTypeId;
        public string _expressModelCode;
        public string _clientName;
        public int? _clientId;
        /// <summary>
        /// Chooses which number column or columns Query searches: 0 is waybill, 1 transfer, 2 all
        /// four columns, 3 reference and 4 customs. Any other value ignores the Number text
        /// completely.
        /// </summary>
        private int _numberType;

        /// <summary>
        /// Multi-line text with one number per line. Query splits it on line feeds, trims each
        /// piece and drops blank lines.
        /// </summary>
        public string _number;
        /// <summary>
        /// _startTime and _endTime bound the order's create date by whole days. Either one may be
        /// null to leave that side of the range open.
        /// </summary>
        public DateTime? _startTime;
        public DateTime? _endTime;
        /// <summary>
        /// _managerment, _customerService1 and _receipt are substring filters on the client's
        /// manager name, the client's service user name and the receiver name.
        /// </summary>
        private string _managerment;
        private string _customerService1;
        private string _receipt;

        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }

        public DelegateCommand UpdateCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }
        /// <summary>
        /// Takes the DataGrid as its command parameter, so Export can look up the grid's saved
        /// column settings by its ColumnManager id.
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }

        /// <summary>
        /// These two commands trim the loaded table in memory, to either the unticked or the ticked
        /// rows. Neither one writes to the database.
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        public List<ExpressModel> SaveLine
        {
            get { return _saveLine; }
            set { _saveLine = value; this.RaisePropertyChanged("SaveLine"); }
        }

        public List<ExpressModel> DataLine
        {
            get { return _dataLine; }
            set { _dataLine = value; this.RaisePropertyChanged("DataLine"); }
        }

        public List<Models.ServiceProvider> SaveService
        {
            get { return _saveService; }
            set { _saveService = value; this.RaisePropertyChanged("SaveService"); }
        }

        public List<Models.ServiceProvider> DataService
        {
            get { return _dataService; }
            set { _dataService = value; this.RaisePropertyChanged("DataService"); }
        }

        /// <summary>
        /// Sets the upper row bound of a fresh search (type "1"). Later blocks (type "2") always
        /// step by a fixed 5000, so changing PageCount changes only the first window. With
        /// PageCount 2000 the windows are 0–2000, then 2000–7000, then 7000–12000.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                this.RaisePropertyChanged("PageCount");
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

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        public string OrderPreAuth
        {
            get
            {
                return _orderPreAuth;
            }
            set
            {
                _orderPreAuth = value;
                this.RaisePropertyChanged("OrderPreAuth");
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Writes the same value into the IsSelected column of every loaded row, so all the grid's
        /// check boxes follow the header. Setting it while DataTable is null only stores the value.
        /// </summary>
        public bool? IsSelectAll
        {
            get
            {
                return _IsSelectAll;
            }
            set
            {
                _IsSelectAll = value;
                // A null (indeterminate) value leaves each row's own selection unchanged. Only
                // true or false is pushed to every row.
                if (_IsSelectAll != null && DataTable != null)
                {
                    foreach (var row in DataTable.Rows)
                    {
                        (row as DataRow)["IsSelected"] = value;
                    }
                }
                this.RaisePropertyChanged("IsSelectAll");
            }
        }
        public List<Destination> SaveDes
        {
            get { return _saveDes; }
            set { _saveDes = value; this.RaisePropertyChanged("SaveDes"); }
        }
        public List<Destination> DesList
        {
            get { return _desList; }
            set { _desList = value; this.RaisePropertyChanged("DesList"); }
        }

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }

        public bool IsDropDownOpenExpress
        {
            get { return _isDropDownOpenExpress; }
            set
            {
                _isDropDownOpenExpress = value;
                this.RaisePropertyChanged("IsDropDownOpenExpress");
            }
        }

        /// <summary>
        /// Replacing the whole table, as a fresh search and KeepSelectedItem do, raises
        /// PropertyChanged so the grid rebinds. Appending or removing rows changes the same table
        /// in place and does not go through this setter.
        /// </summary>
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

        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        public int? ServiceTypeId
        {
            get
            {
                return _serviceTypeId;
            }
            set
            {
                _serviceTypeId = value;
                this.RaisePropertyChanged("ServiceTypeId");
            }
        }

        public string ExpressModelCode
        {
            get
            {
                return _expressModelCode;
            }
            set
            {
                _expressModelCode = value;
                this.RaisePropertyChanged("ExpressModelCode");
            }
        }

        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        public int? ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        public int NumberType
        {
            get
            {
                return _numberType;
            }
            set
            {
                _numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
        }

        public string Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
                this.RaisePropertyChanged("Number");
            }
        }

        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }

        public DateTime? EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }

        public string Des
        {
            get
            {
                return _des;
            }
            set
            {
                _des = value;
                this.RaisePropertyChanged("Des");
            }
        }

        public string Line
        {
            get
            {
                return _line;
            }
            set
            {
                _line = value;
                this.RaisePropertyChanged("Line");
            }
        }

        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
                this.RaisePropertyChanged("Server");
            }
        }

        public string Managerment
        {
            get
            {
                return _managerment;
            }
            set
            {
                _managerment = value;
                this.RaisePropertyChanged("Managerment");
            }
        }

        public string CustomerService1
        {
            get
            {
                return _customerService1;
            }
            set
            {
                _customerService1 = value;
                this.RaisePropertyChanged("CustomerService1");
            }
        }

        public string Receipt
        {
            get
            {
                return _receipt;
            }
            set
            {
                _receipt = value;
                this.RaisePropertyChanged("Receipt");
            }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        public string TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                RaisePropertyChanged("TotalFee");
            }
        }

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
        /// The constructor does not call Query, so the grid stays empty until QueryCommand runs. It
        /// reads the permission, loads the lookup lists and wires the commands.
        /// </summary>
        public PreRecordManagementViewModel()
        {
            // W_OrderPre decides whether the manager-only parts of the screen show. OrderPreAuth
            // carries the matching Visibility name for XAML binding.
            IsDisplayM = UserPermition.HasPermition("W_OrderPre");

            // IsDisplayM and OrderPreAuth always agree: true gives the text "Visible" and false
            // gives "Collapsed".
            if (IsDisplayM)
            {
                OrderPreAuth = "Visible";
            }
            else
            {
                OrderPreAuth = "Collapsed";
            }

            // The Save* lists keep the full sets from the provider. The filter methods below
            // rebuild the Des, Service and Line lists from them on every keystroke.
            SaveDes = new DynamicDataProvider().Destination;
            DesList = new DynamicDataProvider().Destination;

            // Each command calls one method of this class. QueryCommand's parameter becomes
            // Query's type argument, which Query compares against "1" and "2".
            AddCommand = new DelegateCommand(Add);
            QueryCommand = new DelegateCommand<string>(Query);
            UpdateCommand = new DelegateCommand(Update);
            ClientCommand = new DelegateCommand(Client);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            BatchPrintInvoiceCommand = new DelegateCommand(BatchPrintInvoice);
            SelectServiceProviderCommand = new DelegateCommand(SelectServiceProvider);
            SelectDesCommand = new DelegateCommand(SelectDes);
            SelectLineCommand = new DelegateCommand(SelectLine);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            DataService = new DynamicDataProvider().ServiceProvider;
            DataLine = new DynamicDataProvider(true).ExpressModel;
            SaveService = new DynamicDataProvider().ServiceProvider;
            SaveLine = new DynamicDataProvider(true).ExpressModel;
            //查询sql
            BaseSql = @"select
	                                            t.id,
                                                c.id as clientId,
	                                            c.name,
                                                Concat(c.feature, c.name) client_name,
                                                c.service_user_name,
                                                c.manager_name,
	                                            t.waybill_num,
	                                            t.transfer_num,
                                                t.refer_num,
                                                t.customs_num,
	                                            t.create_date,
	                                            e.name as expressname,
	                                            t.weight,
                                                t.receiver_name,
                                               t.receiver_addr,
                                               t.receiver_city,
                                               t.receiver_postcode,
                                               t.receiver_province,
                                               t.receiver_country,
                                               t.receiver_phone,
                                               t.receiver_sms,
                                               t.receiver_email,
	                                            t.total_amount,
                                                  (select wmsys.wm_concat(p.name)
                                                      from t_order_pre_cargo p
                                                     where p.order_pre_id = t.id) pre_name,
                                                   (select wmsys.wm_concat(p.weight)
                                                      from t_order_pre_cargo p
                                                     where p.order_pre_id = t.id) pre_weight,
                                                    (select sum(p.declare_value * p.quantity) total_price
                                                      from T_ORDER_PRE_CARGO p
                                                     where p.order_pre_id = t.id
                                                     group by p.order_pre_id) total_price,
                                                t.source,
	                                            t.des,
                                                t.memo,
                                                t.pieces,
                                                o.DESCRIPTION,
                                                i.reason,
                                                ch.memo check_memo ,
                                                case t.status when 0 then '删除' else '正常' end status
                                            from
	                                            t_order_pre t
                                            left join (select t.id,t.service_provider_id from t_service_type t 
                                            left join t_service_provider s on t.service_provider_id=s.id) ss on t.service_type_id=ss.id
                                            left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c on t .client_id = c. id
                                            left join t_express_model e on t .express_model_code = e .code
                                             left join (SELECT oc.waybill_num,
                                    listagg(oc.description, ',') within group(order by oc.waybill_num) description
                               FROM t_order_abnormal oc
                              group by oc.waybill_num) o
                                                on t.waybill_num = o.waybill_num
                                              left join t_order_intercept i
                                                on t.waybill_num = i.waybill_num
                                              left join t_order_check ch
                                                on t.waybill_num = ch.waybill_num
                                            where t.order_id is null {0}  order by t.id desc";
        }

        /// <summary>
        /// Builds the condition tail with its parameters in the same order, picks the row window
        /// from type, and then runs the query off the UI thread. Type "1" replaces the table and
        /// type "2" appends the next block. Any other value re-runs the current window: the result
        /// becomes the table only if none is loaded yet, and otherwise only the totals are
        /// recomputed.
        /// </summary>
        public void Query(string type)
        {
            try
            {
                // Collects the extra conditions that replace {0} in BaseSql. Each one begins with
                // "and", so it follows "t.order_id is null".
                var sql = "";
                // Every "?" added to sql below needs a matching entry here, in the same order.
                // Inserting a filter in the middle means adding its parameter at the same point.
                List<object> parameterlist = new List<object>();

                // Only a null id skips this filter. An id of 0 still adds a condition.
                if (ServiceProviderId != null)
                {
                    sql += string.Format(@"and ss.service_provider_id=?");
                    parameterlist.Add(ServiceProviderId);
                }

                // A null code and an empty code both skip the express model filter, so clearing
                // the selection to an empty string removes it.
                if (ExpressModelCode != null && ExpressModelCode != "")
                {
                    sql += string.Format(@"and t.express_model_code=?");
                    parameterlist.Add(ExpressModelCode);
                }

                // Both sides are upper-cased, so the match ignores case: "abc" finds a client
                // named "ABC Trading". The client join drops clients whose feature is "test", so
                // their orders have a null name and never match this filter, the manager filter or
                // the service filter.
                if (ClientName != null && ClientName != "")
                {
                    sql += string.Format(@"and upper(c. name) like '%'||?||'%'");
                    parameterlist.Add(ClientName.ToUpper());
                }

                // The manager and service-user filters are case-sensitive substring matches,
                // unlike the client name and receiver filters.
                if (Managerment != null && Managerment != "")
                {
                    sql += string.Format(@"and c.manager_name like '%'||?||'%'");
                    parameterlist.Add(Managerment);
                }

                if (CustomerService1 != null && CustomerService1 != "")
                {
                    sql += string.Format(@"and c.service_user_name like '%'||?||'%'");
                    parameterlist.Add(CustomerService1);
                }
                // Both sides are lower-cased here, so the receiver match ignores case.
                if (Receipt != null && Receipt != "")
                {
                    sql += string.Format(@"and lower( t.receiver_name) like '%'||?||'%'");
                    parameterlist.Add(Receipt.ToLower());
                }

                // Type 2 lets one number sit in any of the four number columns. With three
                // numbers, each IN group gets three placeholders, so twelve values are added to
                // parameterlist, three for each column.
                if (NumberType == 2)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        List<string> lstRes = new List<string>();

                        // One number per line. The Trim below also strips the carriage return that
                        // Windows line breaks leave at the end of each piece, and blank lines are
                        // skipped.
                        var strArray = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                        foreach (var item in strArray)
                        {
                            if (item.ToString().Trim().Equals("")) continue;
                            string waybillnumber = item.ToString().Trim();
                            // When ReturnNo gives a non-empty result, that result is searched
                            // instead of the typed text. Otherwise the trimmed input is used as it
                            // stands.
                            var reutrnStr = WaybillNumberRule.ReturnNo(waybillnumber);
                            if (!string.IsNullOrEmpty(reutrnStr))
                            {
                                waybillnumber = reutrnStr;
                            }
                            lstRes.Add(waybillnumber);
                        }

                        // Each of these four calls adds the whole number list to the parameters
                        // again, in the order the four IN groups appear in the format string
                        // below. Swapping the calls without swapping the {0}..{3} slots would bind
                        // values to the wrong columns.
                        var inRefer = BuildInCondition(lstRes, "t.refer_num", parameterlist);
                        var inWaybill = BuildInCondition(lstRes, "t.waybill_num", parameterlist);
                        var inTransfer = BuildInCondition(lstRes, "t.transfer_num", parameterlist);
                        var inCustoms = BuildInCondition(lstRes, "t .customs_num", parameterlist);
                        sql += string.Format(@" and  ({0} or {1} or {2} or {3}) ", inRefer, inWaybill, inTransfer, inCustoms);

                    }
                }
                else if (NumberType == 0)
                {
                    // The branches for types 0, 1, 3 and 4 parse the text the same way as type 2,
                    // but each builds a single IN group on one column.
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        List<string> lstRes = new List<string>();

                        var strArray = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                        foreach (var item in strArray)
                        {
                            if (item.ToString().Trim().Equals("")) continue;
                            string waybillnumber = item.ToString().Trim();
                            var reutrnStr = WaybillNumberRule.ReturnNo(waybillnumber);
                            if (!string.IsNullOrEmpty(reutrnStr))
                            {
                                waybillnumber = reutrnStr;
                            }
                            lstRes.Add(waybillnumber);
                        }

                        sql += string.Format(@" and  ({0})", BuildInCondition(lstRes, "t .waybill_num", parameterlist));
                    }
                }
                else if (NumberType == 1)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        List<string> lstRes = new List<string>();

                        var strArray = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                        foreach (var item in strArray)
                        {
                            if (item.ToString().Trim().Equals("")) continue;
                            string waybillnumber = item.ToString().Trim();
                            var reutrnStr = WaybillNumberRule.ReturnNo(waybillnumber);
                            if (!string.IsNullOrEmpty(reutrnStr))
                            {
                                waybillnumber = reutrnStr;
                            }
                            lstRes.Add(waybillnumber);
                        }

                        sql += string.Format(@" and  ({0})", BuildInCondition(lstRes, "t .transfer_num", parameterlist));
                    }
                }
                else if (NumberType == 3)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        List<string> lstRes = new List<string>();

                        var strArray = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                        foreach (var item in strArray)
                        {
                            if (item.ToString().Trim().Equals("")) continue;
                            string waybillnumber = item.ToString().Trim();
                            var reutrnStr = WaybillNumberRule.ReturnNo(waybillnumber);
                            if (!string.IsNullOrEmpty(reutrnStr))
                            {
                                waybillnumber = reutrnStr;
                            }
                            lstRes.Add(waybillnumber);
                        }

                        sql += string.Format(@" and  ({0})", BuildInCondition(lstRes, "t .refer_num", parameterlist));
                    }
                }
                else if (NumberType == 4)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        List<string> lstRes = new List<string>();

                        var strArray = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                        foreach (var item in strArray)
                        {
                            if (item.ToString().Trim().Equals("")) continue;
                            string waybillnumber = item.ToString().Trim();
                            var reutrnStr = WaybillNumberRule.ReturnNo(waybillnumber);
                            if (!string.IsNullOrEmpty(reutrnStr))
                            {
                                waybillnumber = reutrnStr;
                            }
                            lstRes.Add(waybillnumber);
                        }

                        sql += string.Format(@" and  ({0})", BuildInCondition(lstRes, "t .customs_num", parameterlist));
                    }
                }

                // Dates are written into the SQL as literals, not as "?" placeholders. They add
                // nothing to parameterlist and do not shift the parameter order.
                if (StartTime != null)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for TO_DATE's
                    // yyyy-MM-dd mask.
                    var startTime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    var arg1 = string.Format("{0}{1}{2}", "TO_DATE('", startTime, "','yyyy-MM-dd')");
                    // trunc drops the time of day from CREATE_DATE, so orders from anywhere on the
                    // start day are included.
                    sql += string.Format(@" AND trunc(T .CREATE_DATE)>={0}", arg1);
                }

                if (EndTime != null)
                {
                    var endTime = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    var arg2 = string.Format("{0}{1}{2}", "TO_DATE('", endTime, "','yyyy-MM-dd')");
                    // Because CREATE_DATE is truncated, this bound includes the whole end day.
                    sql += string.Format(@" AND trunc(T .CREATE_DATE)<={0}", arg2);
                }

                // Des must equal t.des exactly. Partial text that does not match a whole
                // destination value returns no rows.
                if (!string.IsNullOrEmpty(Des))
                {
                    sql += string.Format(@"and t.des= ? ");
                    parameterlist.Add(Des);
                }

                //权限控制
                var IsQueryOrderAuth = UserPermition.HasPermition("Q_Order");
                // Holding Q_Order narrows the search to clients whose manager_name equals
                // Environmental.Name exactly. Without that permission no such limit is added.
                if (IsQueryOrderAuth)
                {
                    sql += string.Format(@"and c.manager_name=?");
                    parameterlist.Add(Environmental.Name);
                }

                // Type "1" is a fresh search. It resets the row window from PageCount and clears
                // the loaded table, so the grid starts over.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                // Type "2" loads the next block. The old start becomes the new end and the start
                // moves on by 5000, so each call fetches the next 5000-row window.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }

                //最终
                var finalSql = SqlUtils.ConvertSql(string.Format(BaseSql, sql), PageArgument.RowsStart, PageArgument.RowsEnd);

                // ConvertSql receives the formatted SQL and the window bounds. An empty result
                // skips the query entirely, so IsLoading is never set and the table stays as it
                // was.
                if (!string.IsNullOrEmpty(finalSql))
                {
                    // The worker runs the database call off the UI thread. RunWorkerCompleted is
                    // raised back on the thread that started the worker, and that is where the
                    // table and totals change.
                    var backWork = new BackgroundWorker();

                    backWork.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The old rows are cleared before the request, so a failed fresh
                            // search leaves an empty grid rather than stale results.
                            if (type == "1")
                            {
                                if (DataTable != null)
                                    Application.Current.Dispatcher.Invoke(new Action(() => DataTable.Clear()));
                            }
                            IsLoading = true;
                            // parameterlist becomes an array here, in the same order the
                            // placeholders were written into sql.
                            var data = DataRequest.Query(finalSql, parameterlist.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            // After an exception the message is shown and e.Result stays null, so
                            // the completed handler skips the table update and only resets
                            // IsLoading.
                            MessageBox.Show(ex.Message);
                        }
                    };

                    backWork.RunWorkerCompleted += (sender, e) =>
                    {
                        // The as cast gives null when no table came back, so data is used only
                        // when the query produced a DataTable.
                        var data = e.Result as DataTable;
                        if (data != null)
                        {
                            // A type "2" call made before any table is loaded takes the fetched
                            // block as the whole table.
                            if (type == "1" || DataTable == null)
                            {
                                DataTable = data;
                            }
                            // Rows are appended by value through ItemArray. The existing table
                            // keeps its columns, and the selection flags already set on its rows
                            // stay as they are.
                            else if (type == "2")
                            {
                                foreach (var row in data.Rows)
                                {
                                    DataTable.Rows.Add((row as DataRow).ItemArray);
                                }
                            }
                            // The totals are always computed over every row now in the table, not
                            // just the block that was fetched. When the table is empty, Compute
                            // returns DBNull and the fee and weight show as empty text.
                            TotalCount = DataTable.Rows.Count;
                            TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                            TotalWeight = DataTable.Compute("sum(weight)", "true").ToString();
                        }
                        // IsLoading is reset even when the request failed and no data came back.
                        IsLoading = false;
                    };

                    backWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Blocks on the modal editor. Cancelling, or any result other than true, leaves the grid
        /// unchanged.
        /// </summary>
        public void Add()
        {
            try
            {
                // An Id of 0 with no client or waybill opens the editor for a new order. On
                // success a fresh search is run so the new order appears.
                PreRecordEditWindow win = new PreRecordEditWindow();
                (win.DataContext as PreRecordEditViewModel).Id = 0;
                (win.DataContext as PreRecordEditViewModel).ClientId = null;
                (win.DataContext as PreRecordEditViewModel).WaybillNumber = null;
                var result = win.ShowDialog();
                if (result == true)
                {
                    this.Query("1");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Update()
        {
            int? id = null;
            int? clientId = null;
            // Without a current row, the method shows a prompt and does not open the editor.
            if (Row != null)
            {
                // The ID and CLIENTID columns come from the id and clientId aliases in BaseSql,
                // which Oracle returns in upper case.
                id = Converter.Convert<int?>(Row["ID"]);
                clientId = Converter.Convert<int?>(Row["CLIENTID"]);
                PreRecordEditWindow win = new PreRecordEditWindow();
                (win.DataContext as PreRecordEditViewModel).Id = id;
                (win.DataContext as PreRecordEditViewModel).ClientId = clientId;
                (win.DataContext as PreRecordEditViewModel).WaybillNumber = null;
                var result = win.ShowDialog();
                if (result == true)
                {
                    // Only the edited row is reloaded, not the whole search.
                    this.UpdateRow(id);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// The full DataTable is passed as the export's data source below. The saved settings or
        /// the fixed list only decide which columns are shown and the headers they get.
        /// </summary>
        public void Export(DataGrid grid)
        {
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Column settings saved for this grid's id take priority. The fixed column list below
            // is used only when none are saved.
            string gridId = (string)grid.GetValue(ColumnManager.IdProperty);
            // A null settings object, a grid with no id, or an id with no saved entry all fall
            // through to the fixed column list.
            var base1 = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            if (base1 != null && gridId != null && base1.Setting.ContainsKey(gridId))
            {
                columns = base1.Setting[gridId];
            }
            List<ExcelGridTextColumn> Columns = new List<ExcelGridTextColumn>();
            foreach (Column column in columns)
            {
                Columns.Add(new ExcelGridTextColumn(column.Header, column.Path));
            }
            if (Columns.Count.Equals(0))
            {
                string str = "";
                // With no saved settings, export needs at least one ticked row, or it stops with a
                // message.
                var where = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                // where is a deferred LINQ query, so Count() and the loop below each go through
                // the rows again.
                if (where != null && where.Count() > 0)
                {
                    List<int> lstRes = new List<int>();
                    foreach (DataRow dr in where)
                    {
                        // Each ticked row's ID is converted to int and passed to getOracleSQLIn
                        // for an IN list on pre.id.
                        lstRes.Add(Converter.Convert<int>(dr["ID"]));
                    }
                    str = string.Format(@" and  ({0})", SqlUtils.getOracleSQLIn(lstRes, "pre.id"));
                }
                else
                {
                    MessageBox.Show(Language.TryGet("Lang.ChoseDataToExport"));
                    return;
                }

                // Each fixed column gets a header looked up through Language.TryGet and a path
                // that names an upper-case column of BaseSql's result.
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.SenderMemo"), "MEMO"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.State"), "STATUS"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.ClientName"), "NAME"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.WaybillNumber"), "WAYBILL_NUM"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.TransportNumber"), "TRANSFER_NUM"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.ReferenceNo"), "REFER_NUM"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.CustomsNumber"), "CUSTOMS_NUM"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.NumberOfPieces"), "PIECES"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.ItemName"), "PRE_NAME"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.ItemWeight"), "PRE_WEIGHT"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.BusinessDate"), "CREATE_DATE"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.ExpressModel"), "EXPRESSNAME"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.Weight"), "WEIGHT"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.GoodsTotalPrice"), "TOTAL_PRICE"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.Des"), "DES"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.HandlePerson"), "MANAGER_NAME"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.Source"), "SOURCE"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.Recipient"), "RECEIVER_NAME"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientAddress"), "RECEIVER_ADDR"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientCity"), "RECEIVER_CITY"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientProvince"), "RECEIVER_PROVINCE"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientPhone"), "RECEIVER_PHONE"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientSms"), "RECEIVER_SMS"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.ProblemDescription"), "DESCRIPTION"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.InterceptReason"), "REASON"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.CheckMemo"), "CHECK_MEMO"));

                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.Recipient"), "RECEIVER_NAME"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientAddress"), "RECEIVER_ADDR"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientCity"), "RECEIVER_CITY"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientProvince"), "RECEIVER_PROVINCE"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientPhone"), "RECEIVER_PHONE"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.RecipientSms"), "RECEIVER_SMS"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.ProblemDescription"), "DESCRIPTION"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.InterceptReason"), "REASON"));
                Columns.Add(new ExcelGridTextColumn(Language.TryGet("Lang.CheckMemo"), "CHECK_MEMO"));
            }

            // The window opens modelessly with Show, so Export returns while the window stays open
            // and still holds the same DataTable.
            ExportWindow window = new ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = DataTable;
            (window.DataContext as ExportViewModel).Columns = Columns;

            (window.DataContext as ExportViewModel).Name = Language.Get("Lang.PreRecorded");
            window.Show();
        }

        /// <summary>
        /// Gathers the ticked rows and lets the user pick a template in PrintWindow. It then posts
        /// the waybill list to the label service on a worker, writes the returned base64 PDF under
        /// DownloadTemplate and opens it.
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
                // Only the ticked rows are printed. Their waybill numbers are sent as one
                // comma-separated string.
                var listWaybillnum = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList<string>();
                // With no ticked rows, the same prompt appears as when no table is loaded.
                if (listWaybillnum.Count > 0)
                {
                    // Three ticked rows with waybill numbers A1, B2 and C3 give the single string
                    // "A1,B2,C3".
                    var waybillnumstrings = string.Join(",", listWaybillnum);

                    try
                    {
                        Dictionary<string, dynamic> data = new Dictionary<string, dynamic>();

                        // PrintWindow opens with its template chooser visible and Type set to
                        // INVOICE. The print continues only when the dialog returns true.
                        var win = new PrintWindow();
                        (win.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                        (win.DataContext as PrintViewModel).Type = "INVOICE";
                        var res = win.ShowDialog();
                        if (res == true)
                        {
                            // Paper size and label name are read from the dialog's view model only
                            // after it has returned true.
                            string size = (win.DataContext as PrintViewModel).PaperSize;
                            string source = (win.DataContext as PrintViewModel).OrderSource;
                            string labelname = (win.DataContext as PrintViewModel).LableName;

                            // The dictionary is serialized to JSON in the worker. The source key
                            // always carries the fixed value ORDER_PER, and type asks for PDF
                            // output.
                            data.Add("waybillNum", waybillnumstrings);
                            data.Add("size", size);
                            data.Add("type", "PDF");
                            data.Add("source", "ORDER_PER");
                            data.Add("labelName", labelname);

                            var backWork = new BackgroundWorker();

                            backWork.DoWork += (sender, e) =>
                            {
                                IsLoading = true;
                                var sql = JsonConvert.SerializeObject(data);

                                // The timeout is 300000 ms, which is five minutes, because one PDF
                                // is built for the whole batch on the server.
                                var result = DataRequest.Post<string>("/label/invoice", sql, 300000, true);
                                // Only a success status with non-empty data produces a file. Any
                                // other reply shows the print-failure text followed by the
                                // server's message.
                                if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                                {
                                    // CurrentDirectory is the process working directory. It can
                                    // differ from the executable's folder when the program was
                                    // started from somewhere else.
                                    var path = System.Environment.CurrentDirectory;
                                    var exportPath = path + @"\DownloadTemplate";

                                    // The file name has a timestamp down to the second, so batches
                                    // printed in the same second write to the same file.
                                    var url = exportPath + "\\发票-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                                    // Base64 uses '+', and '+' can arrive here as a space. Putting
                                    // it back keeps FromBase64String from failing or decoding
                                    // wrong bytes.
                                    result.Data = result.Data.Replace(' ', '+');
                                    // The decode sits outside the inner try, so malformed base64
                                    // throws out of DoWork and reaches RunWorkerCompleted as
                                    // e.Error.
                                    MemoryStream responseStream = new MemoryStream(Convert.FromBase64String(result.Data));

                                    byte[] fileBytes = responseStream.ToArray();

                                    try
                                    {
                                        //判断文件夹是否存在，不存在就新建一个
                                        bool isExists = Directory.Exists(exportPath);
                                        if (!isExists)
                                        {
                                            Directory.CreateDirectory(exportPath);
                                        }

                                        // File.Create makes an empty file. The FileStream then
                                        // opens it again with FileMode.Create, which truncates an
                                        // existing file of the same name before writing.
                                        FileStream fso = File.Create(url);
                                        fso.Close();

                                        using (FileStream FileStream = new FileStream(url, FileMode.Create, FileAccess.Write))
                                        {
                                            // 把 Byte[] 写入文件
                                            FileStream.Write(fileBytes, 0, fileBytes.Length);
                                            FileStream.Flush();
                                            //关闭流
                                            FileStream.Close();
                                        }
                                        // The path is set only after the file is written. The
                                        // completed handler opens the file only when this is set.
                                        e.Result = url;
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                                }
                            };

                            backWork.RunWorkerCompleted += (sender, e) =>
                            {
                                // e.Error is set when DoWork throws outside its own try block, for
                                // example from Post or from the base64 decode. IsLoading is reset
                                // before the message so the busy indicator clears.
                                if (e.Error != null)
                                {
                                    IsLoading = false;
                                    MessageBox.Show(e.Error.Message);
                                    return;
                                }
                                // A null path means no file was written, either because the reply
                                // failed or the write threw, so nothing is opened.
                                var path = e.Result as string;

                                // Process.Start opens the PDF with whatever program Windows has
                                // registered for .pdf files.
                                if (!string.IsNullOrEmpty(path))
                                    Process.Start(path);
                                IsLoading = false;
                            };

                            backWork.RunWorkerAsync();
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
        /// Each pass of the loop overwrites DesList, so the last character decides which filter
        /// wins. Text that starts with CJK characters but ends in a Latin letter filters by code,
        /// and text ending in a CJK character filters by name.
        /// </summary>
        private void SelectDes()
        {
            try
            {
                // When the text is empty, the full list is restored. The loop below then does not
                // run because there are no characters.
                if (string.IsNullOrEmpty(Des.ToString()))
                {
                    DesList = SaveDes;
                }
                char[] s = Des.ToCharArray();
                for (int i = 0; i < s.Length; i++)
                {
                    // A character in the CJK range 0x4E00–0x9FBB switches the search to
                    // destination names. Any other character searches codes, in upper case.
                    if ((int)s[i] >= 0x4E00 && (int)s[i] <= 0x9FBB)
                    {
                        // Names are matched against Des untrimmed and with its case as typed.
                        // Codes are matched against the trimmed, upper-cased text.
                        DesList = SaveDes.Where(p => p.Name.Contains(Des)).ToList();
                    }
                    else
                    {
                        DesList = SaveDes.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                    }
                    // The drop-down is opened only inside the loop, so an empty text restores the
                    // full list without opening it.
                    IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unlike SelectDes and SelectLine, this method never opens a drop-down.
        /// </summary>
        private void SelectServiceProvider()
        {
            try
            {
                // An empty search text restores the full provider list. Anything else filters by a
                // case-sensitive name match.
                if (string.IsNullOrEmpty(Server.ToString()))
                {
                    // _saveService is the field behind SaveService, so both branches draw from the
                    // same full provider set.
                    DataService = _saveService;
                }
                else
                {
                    DataService = SaveService.Where(p => p.Name.Contains(Server)).ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SelectLine()
        {
            try
            {
                if (string.IsNullOrEmpty(Line.ToString()))
                {
                    DataLine = SaveLine;
                }
                else
                {
                    DataLine = SaveLine.Where(p => p.Name.Contains(Line)).ToList();
                }
                // Set in both branches, so clearing the text also opens the express model list
                // with every entry.
                IsDropDownOpenExpress = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// ClientId is stored for binding, but Query filters only on ClientName, as a
        /// case-insensitive substring match.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();

            var result = win.ShowDialog();
            if (result == true)
            {
                // The id and name are set only when the dialog is confirmed. Cancelling keeps the
                // previous client filter.
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// Removes ticked rows from the loaded table only. Nothing is written to the database, so a
        /// new search brings those rows back.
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
                // The selected rows are collected into a list first, because removing rows while
                // enumerating the table's own rows would throw.
                var selectedRowCollection = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList<DataRow>();
                // With 10 loaded rows and 3 ticked, 7 rows remain and TotalCount becomes 7.
                foreach (var item in selectedRowCollection)
                {
                    DataTable.Rows.Remove(item);
                }
                // The totals are recomputed here because removing rows does not update them.
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces DataTable with a new table that holds only the ticked rows. With 10 rows and 3
        /// ticked, 3 rows remain, and they are still ticked because ItemArray carries the
        /// IsSelected value.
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
                var selectedRowCollection = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList<DataRow>();

                var copyDataTable = new DataTable();
                // Clone copies only the schema, so the new table starts empty and takes the ticked
                // rows by value.
                copyDataTable = DataTable.Clone();
                foreach (var item in selectedRowCollection)
                {
                    copyDataTable.Rows.Add(item.ItemArray);
                }
                // Assigning the property raises PropertyChanged, so the grid rebinds to the new
                // table.
                DataTable = copyDataTable;
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Oracle rejects an IN list longer than 1000 items, so the values go in chunks of 1000
        /// that are joined with "or". For 2500 values this gives three IN lists of 1000, 1000 and
        /// 500 placeholders. Each chunk's values are added to parameters right after its
        /// placeholders are written, so the caller must build the SQL and the parameter list in the
        /// same order.
        /// </summary>
        private static string BuildInCondition(List<string> values, string column, List<object> parameters)
        {
            var parts = new List<string>();
            // The step of 1000 must match the Take(1000) below, or values would be skipped or
            // repeated across chunks.
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                // Every value becomes a "?" placeholder and is bound as a parameter instead of
                // being written into the SQL. Three values give "col in (?,?,?)".
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                parameters.AddRange(chunk);
            }
            // An empty list gives the condition "1=0", which matches no row. Without it the caller
            // would insert "()", which is not valid SQL.
            if (parts.Count == 0)
            {
                return "1=0";
            }
            // The chunks are joined with "or", and every caller wraps the result in parentheses,
            // so it stays one condition beside the surrounding "and" clauses.
            return string.Join(" or ", parts);
        }

        /// <summary>
        /// After an edit, only the changed row is refreshed in place. This keeps the loaded pages
        /// and the other rows' selection flags.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (id == null) return;
            // The int id is written into the condition directly, so this query is run without a
            // parameter array.
            var finalSql = string.Format(@"and t.id={0}", id);
            // Uses a window of up to 10 rows. Only the first row returned is used below.
            var sql = SqlUtils.ConvertSql(string.Format(BaseSql, finalSql), 10, 0);
            var dataTable = DataTable.Clone();
            // IsSelectedDefaultFalse means the refreshed row comes back unticked.
            dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            // A failed query or an order the base query no longer returns leaves the row as it is.
            if (dataTable == null || dataTable.Rows.Count == 0) return;
            // The Select filter matches on the ID column. If several loaded rows share that id,
            // each one is overwritten with the same values, including the unticked IsSelected.
            var dRow = dataTable?.Rows[0];
            // Rows are matched by ID and overwritten with ItemArray, so the column order of this
            // query must match the loaded table.
            DataTable.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                r.ItemArray = dRow.ItemArray;
            });
        }
    }
}
