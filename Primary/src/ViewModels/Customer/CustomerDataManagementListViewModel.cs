/*
 * Drives a customer list screen. It turns the filter fields in Data and the date properties into
 * one parameterised Oracle query, runs the query on a BackgroundWorker, and publishes the result
 * as DataTable for the grid. The grid's IsSelected column drives the local Remove and Keep
 * actions, the server-side Delete, and the ModifySettler action. Editor dialogs refresh only the
 * rows they touched through UpdateRow, while adding or deleting reloads the whole list through
 * Query("1"). At construction, user permissions decide which buttons are visible and whether the
 * manager filter is locked to the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using System.ComponentModel;
using System.Windows;
using Primary.Utils;
using Primary.Views.CM;
using Newtonsoft.Json;
using Export;
using Primary.Data;
using Primary.Models;

namespace Primary.ViewModels.Customer
{
    /// <summary>
    /// The view binds to these public properties, and each setter raises PropertyChanged under the
    /// property's own name. So a new value only reaches the screen when it is assigned through the
    /// property, not through the backing field.
    /// </summary>
    public class CustomerDataManagementListViewModel : NotificationObject
    {
        /// <summary>
        /// Query copies this value into PageArgument.RowsStart whenever it is called with type "1".
        /// </summary>
        private int _pageCount = 5000;
        public DelegateCommand ModifyMultipleBatchCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand UpdateBatchMultipleCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand MouseDoubleClickModifyCommand { get; private set; }
        public DelegateCommand FirstPageCommand { get; private set; }
        public DelegateCommand PreviousPageCommand { get; private set; }

        public DelegateCommand NextPageCommand { get; private set; }
        public DelegateCommand LastPageCommand { get; private set; }
        public DelegateCommand SelectPageSizeCommand { get; private set; }
        public DelegateCommand ModifySettlerCommand { get; private set; }
        /// <summary>
        /// Query reads keys from this map by name and calls ToString on the text filters. The
        /// constructor must add every key Query reads, or the lookup throws KeyNotFoundException.
        /// The text keys start as empty strings so that ToString is safe, while STATUS, AUTO_PAY
        /// and BUSINESS_RECORD start as null, which Query treats as "no filter".
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        private string _selectionFormat;
        private DateTime? _businessStartTime;
        private DateTime? _businessEndTime;
        private string _settlerName;
        /// <summary>
        /// These hold VisibilityModel values, not booleans, so the view can bind them straight to a
        /// Visibility-style property.
        /// </summary>
        private string _isHiddenAddCommand;
        private string _isHiddenUpdateCommand;
        private string _isHiddenExportCommand;
        private string _isHiddenDeleteCommand;
        private bool _isLoading;
        private DataTable _dataTable;
        private DataRowView _row;
        /// <summary>
        /// 页数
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
                this.RaisePropertyChanged("PageCount");
            }
        }
        /// <summary>
        /// 账号|手机|邮箱|姓名
        /// </summary>
        public string SelectionFormat
        {
            get
            {
                return _selectionFormat;
            }
            set
            {
                _selectionFormat = value;
                this.RaisePropertyChanged("SelectionFormat");
            }
        }
        /// <summary>
        /// 业务开始时间
        /// </summary>
        public DateTime? BusinessStartTime
        {
            get
            {
                return _businessStartTime;
            }
            set
            {
                _businessStartTime = value;
                this.RaisePropertyChanged("BusinessStartTime");
            }
        }
        /// <summary>
        /// 业务结束时间
        /// </summary>
        public DateTime? BusinessEndTime
        {
            get
            {
                return _businessEndTime;
            }
            set
            {
                _businessEndTime = value;
                this.RaisePropertyChanged("BusinessEndTime");
            }
        }
        public string SettlerName
        {
            get
            {
                return _settlerName;
            }
            set
            {
                _settlerName = value;
                this.RaisePropertyChanged("SettlerName");
            }
        }
        /// <summary>
        /// 隐藏Add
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
                this.RaisePropertyChanged("IsHiddenAddCommand");
            }
        }
        /// <summary>
        /// 隐藏update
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
                this.RaisePropertyChanged("IsHiddenUpdateCommand");
            }
        }
        /// <summary>
        /// 隐藏导出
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
                this.RaisePropertyChanged("IsHiddenExportCommand");
            }
        }
        /// <summary>
        /// 隐藏删除Delete
        /// </summary>
        public string IsHiddenDeleteCommand
        {
            get
            {
                return _isHiddenDeleteCommand;
            }
            set
            {
                _isHiddenDeleteCommand = value;
                this.RaisePropertyChanged("IsHiddenDeleteCommand");
            }
        }
        /// <summary>
        /// 数据请求
        /// </summary>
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
        /// 表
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
        /// <summary>
        /// 行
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
                this.RaisePropertyChanged("Row");
            }
        }
        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        private DateTime? _startTime;
        private DateTime? _endTime;
        /// <summary>
        /// True when the user has Q_Client. The constructor then prefills MANAGENAME with the
        /// current user, and this flag lets the view lock that box.
        /// </summary>
        private bool? _isReadOnlyTextBox;
        private int _pageSize;
        private int _currentPage;
        private int _totalPage;
        private int _totalCount;

        /// <summary>
        /// 开始时间
        /// </summary>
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
        /// <summary>
        /// 结束时间
        /// </summary>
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
        /// <summary>
        /// 锁定manager_name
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
                this.RaisePropertyChanged("IsReadOnlyTextBox");

            }

        }
        /// <summary>
        /// 分页 页面大小
        /// </summary>
        public int PageSize
        {
            get
            {
                return _pageSize;
            }

            set
            {
                // The paging setters only raise PropertyChanged when the value actually changes,
                // unlike the other properties in this class.
                if (this._pageSize != value)
                {
                    this._pageSize = value;
                    this.RaisePropertyChanged("PageSize");
                }
            }
        }
        /// <summary>
        /// 分页  当前页
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }

            set
            {
                if (this._currentPage != value)
                {
                    this._currentPage = value;
                    this.RaisePropertyChanged("CurrentPage");
                }
            }
        }
        /// <summary>
        /// 分页  总面数
        /// </summary>
        public int TotalPage
        {
            get
            {
                return _totalPage;
            }

            set
            {
                if (this._totalPage != value)
                {
                    this._totalPage = value;
                    this.RaisePropertyChanged("TotalPage");
                }
            }

        }
        /// <summary>
        /// 分页  总数据
        /// </summary>
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }

            set
            {
                if (this._totalCount != value)
                {
                    this._totalCount = value;
                    this.RaisePropertyChanged("TotalCount");
                }
            }

        }

        public CustomerDataManagementListViewModel()
        {
            // The key set must match what Query indexes. A missing key throws, and a null text key
            // would throw at its ToString call.
            Data.Add("ACCOUNT", "");
            Data.Add("TELEPHONE", "");
            Data.Add("EMAIL", "");
            Data.Add("MANAGENAME", "");
            Data.Add("NAME", "");
            Data.Add("Settler", "");
            Data.Add("ID", "");
            Data.Add("STATUS", null);
            Data.Add("AUTO_PAY", null);
            Data.Add("BUSINESS_RECORD", null);

            // Every action button starts collapsed, and each permission check below reveals one of
            // them. A user with none of the four permissions sees none of these buttons.
            IsHiddenAddCommand = VisibilityModel.COLLAPSED;
            IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
            IsHiddenExportCommand = VisibilityModel.COLLAPSED;
            IsHiddenDeleteCommand = VisibilityModel.COLLAPSED;

            // The permission names are looked up through the language table with TryGet, so the
            // string passed to HasPermition is whatever that table returns for each key.
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.AddCustomer")))
            {
                IsHiddenAddCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.UpdateCustomer")))
            {
                IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.ExportCustomer")))
            {
                IsHiddenExportCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.DeleteCustomer")))
            {
                IsHiddenDeleteCommand = VisibilityModel.VISIBLE;
            }
            // Q_Client users are tied to their own customers. MANAGENAME is prefilled for display
            // here, but Query ignores that field for these users and filters on Environmental.Name
            // by exact match.
            if (Core.Proxy.UserPermition.HasPermition("Q_Client"))
            {
                IsReadOnlyTextBox = true;
                Data["MANAGENAME"] = Core.Proxy.Environmental.Name;
            }
            else
            {
                IsReadOnlyTextBox = false;

            }
            // ModifyMultipleBatchCommand and UpdateBatchMultipleCommand both open the same batch
            // window. UpdateCommand and MouseDoubleClickModifyCommand both run Update.
            ModifyMultipleBatchCommand = new DelegateCommand(new Action(ModifyMultipleBatch));
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            UpdateBatchMultipleCommand = new DelegateCommand(UpdateBatchMultiple);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(Update);
            MouseDoubleClickModifyCommand = new DelegateCommand(Update);
            DeleteCommand = new DelegateCommand(Delete);
            QueryCommand = new DelegateCommand<string>(Query);
            ExportCommand = new DelegateCommand(Export);
            ModifySettlerCommand = new DelegateCommand(ModifySettler);
            // The default page size is the Value of the fourth entry (index 3) in
            // EnumProvider.PageNumber. Then CurrentPage starts at 1.
            var enumProvider = new Primary.Data.EnumProvider();
            PageSize = enumProvider.PageNumber[3].Value.Value;
            CurrentPage = 1;
        }
        /// <summary>
        /// 客户资料批量修改
        /// </summary>
        public void ModifyMultipleBatch()
        {
            // Show is non-modal, so the list does not wait for the window and is not refreshed
            // when it closes.
            var window = new CustomerUpdateBatchWindow();
            window.Show();
        }
        /// <summary>
        /// 移除选择
        /// </summary>
        public void RemoveSelectedItem()
        {

            try
            {
                // With no table loaded yet, the user only gets a prompt.
                if (DataTable == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // bool.Parse accepts only "True" or "False" (in any case). A DBNull cell gives "",
                // which throws, and the catch below shows that error. ToList takes a snapshot
                // first, because removing rows while enumerating the table would break the
                // enumeration.
                var rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in rows)
                {
                    // Rows.Remove takes the row out of the table at once, rather than marking it
                    // Deleted. This only changes what is shown; nothing is sent to the server.
                    DataTable.Rows.Remove(item);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 保留选择
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Keeps only the checked rows by building a new table. For example, with 10 rows
                // of which 3 are checked, the new table holds those 3 rows in their original
                // order.
                var rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable table = new DataTable();
                //根据dt中的数据格式来定义一个dt中想要的数据格式
                table = DataTable.Clone();
                // Clone copies the schema but no rows, so the loop adds copies of the checked
                // rows' values into the same columns.
                foreach (var item in rows)
                {
                    //新建的dt表的一行数据等于原dt中的一行数据  
                    table.Rows.Add(item.ItemArray);
                }
                // Assigning the property raises PropertyChanged, so the grid rebinds to the
                // reduced table. The old table is no longer referenced by this view model.
                DataTable = table;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 客户资料批量修改
        /// </summary>
        public void UpdateBatchMultiple()
        {
            // This opens the same non-modal batch window as ModifyMultipleBatch.
            var window = new CustomerUpdateBatchWindow();
            window.Show();
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type"></param>
        public void Query(string type)
        {
            try
            {
                // Each ? placeholder is positional, so every branch appends its parameter in the
                // same order as its placeholder. Adding or reordering a filter must keep the two
                // in step.
                List<object> parameters = new List<object>();
                string wherecondition = "";
                // With no status chosen, the query still excludes rows whose status is 1. To
                // include them, the user has to pick a status explicitly.
                if (Data["STATUS"] != null)
                {
                    parameters.Add(Data["STATUS"]);
                    wherecondition += "  and t.status= ? ";
                }
                else
                {
                    wherecondition += " and t.status!=1 ";
                }
                if (Data["AUTO_PAY"]!= null)
                {
                    parameters.Add(Data["AUTO_PAY"]);
                    wherecondition += "  and p.auto_pay= ? ";
                }

                // The text filters are substring matches built with Oracle's || concatenation
                // around the bound value. For example, TELEPHONE "138" matches any mobile_phone
                // that contains 138.
                if (!string.IsNullOrEmpty(Data["TELEPHONE"].ToString()))
                {
                    parameters.Add(Data["TELEPHONE"].ToString());
                    wherecondition += "  and t.mobile_phone  like '%' || ?  || '%' ";
                }
                if (!string.IsNullOrEmpty(Data["EMAIL"].ToString()))
                {
                    parameters.Add(Data["EMAIL"].ToString());
                    wherecondition += "  and t.email like '%' || ?  || '%' ";
                  
                }
                // This check runs again at query time rather than reusing IsReadOnlyTextBox. A
                // Q_Client user always gets an exact match on their own name, whatever MANAGENAME
                // holds.
                if (Core.Proxy.UserPermition.HasPermition("Q_Client"))
                {
                    parameters.Add(Core.Proxy.Environmental.Name);
                    wherecondition += " and ( t.manager_name = ? )";
                }
                else if (!string.IsNullOrEmpty(Data["MANAGENAME"].ToString()))
                {
                    parameters.Add(Data["MANAGENAME"].ToString());
                    wherecondition += "  and t.manager_name like '%' || ?  || '%' ";
                }
                // The NAME match is case-insensitive because both sides go through upper.
                if (!string.IsNullOrEmpty(Data["NAME"].ToString()))
                {
                    wherecondition += string.Format(" AND upper(t.NAME) like upper('%'||?||'%')");
                    parameters.Add(Data["NAME"].ToString());

                }
                // The ID box holds one auth_id per line. Lines that are empty or only whitespace
                // are dropped, and the others are trimmed.
                List<string> _idarr = new List<string>();
                if (!string.IsNullOrEmpty(Data["ID"].ToString()))
                {
                    // Splitting only on '\n' leaves any '\r' from Windows line ends, but the Trim
                    // that follows removes it.
                    string[] nameArray = Data["ID"].ToString().Split('\n');
                    foreach (var name in nameArray)
                    {
                        if (!name.ToString().Trim().Equals(""))
                        {
                            var _name = name.ToString().Trim();
                            _idarr.Add(_name);
                        }
                    }
                    if (_idarr.Count != 0)
                    {
                        var inGroups = new List<string>();
                        // Oracle accepts at most 1000 expressions in one IN list, so the IDs are
                        // chunked. For example, 2500 IDs give lists of 1000, 1000 and 500
                        // placeholders, OR-ed together inside one bracket. The parameters are
                        // added chunk by chunk in the same order.
                        for (int i = 0; i < _idarr.Count; i += 1000)
                        {
                            var group = _idarr.Skip(i).Take(1000).ToList();
                            inGroups.Add("t.auth_id in (" + string.Join(",", group.Select(g => "?")) + ")");
                            parameters.AddRange(group);
                        }
                        // The brackets keep the OR chain from binding with the earlier AND
                        // clauses.
                        wherecondition += string.Format("and ({0})", string.Join(" or ", inGroups));
                    }
                }
                if (StartTime.HasValue)
                {
                    // Creation dates are truncated to the day. The start bound is inclusive and
                    // the end bound exclusive, and both are sent as invariant yyyy-MM-dd HH:mm:ss
                    // text.
                    var starttime = StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(starttime);
                    wherecondition += "  and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd  HH24:MI:SS') ";
                }
                // The end bound is exclusive on the truncated day. An EndTime of midnight on the
                // 10th therefore keeps customers created up to the end of the 9th.
                if (EndTime.HasValue)
                {
                    var endtime = EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endtime);
                    wherecondition += " and trunc(t.create_date)< to_date(?,'yyyy-MM-dd  HH24:MI:SS') ";
                }
                //业务时间
                if (BusinessStartTime.HasValue)
                {
                    // The date is formatted with the invariant culture as yyyy-MM-dd, which then
                    // goes through TO_DATE with yyyy-mm-dd; for example 3 May 2020 becomes
                    // "2020-05-03".
                    string starttime = BusinessStartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(starttime);
                    string d_starttime = "TO_DATE(?,'yyyy-mm-dd')";
                    wherecondition += string.Format("and t.id in (select distinct(o.client_id)  from t_order o where trunc(o .CREATE_DATE)>={0})", d_starttime);
                }
                // Each business bound is a separate subquery on t_order, and both are inclusive by
                // day. With both set, a customer matches if it has some order on or after the
                // start and some order on or before the end; the two need not be the same order.
                if (BusinessEndTime.HasValue)
                {
                    string endtime = BusinessEndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endtime);
                    string d_endtime = "TO_DATE(?,'yyyy-mm-dd')";
                    wherecondition += string.Format("and t.id in (select distinct(o.client_id)  from t_order o where trunc(o.CREATE_DATE)<={0})", d_endtime);
                }
                // Neither branch adds a parameter, so the placeholder order is unaffected. The
                // Record branch keeps customers that have at least one t_order row, and the
                // NoRecord branch keeps those with none.
                if (Data["BUSINESS_RECORD"] == "Record")
                {
                    wherecondition += string.Format(" and  EXISTS (select 1 from t_order o where o.client_id=t.id)");
                }
                if (Data["BUSINESS_RECORD"] == "NoRecord")
                {
                    wherecondition += string.Format(" and  NOT EXISTS (select 1 from t_order o where o.client_id=t.id)");
                }
                //settlerName
                if (!string.IsNullOrEmpty(Data["Settler"].ToString()))
                {
                    // Settler is a substring match on SETTLER_NAME, like the other text filters.
                    parameters.Add(Data["Settler"].ToString());
                    wherecondition += "  and t.SETTLER_NAME like '%' || ?  || '%' ";
                }

                // Add, Delete and the query button can pass "1" to reset the range in the shared
                // PageArgument before conversion. Any other value reuses the RowsStart and RowsEnd
                // already stored there.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                // The inner select orders by pinyin name order. The outer select numbers the rows
                // as rn after that ordering, so rn follows the displayed order, and the where
                // clause goes into the {0} slot.
                string sql = @" select * from(select aa.*,rownum as rn  from
                                                (select
                                                    t.id,
                                                    t.auth_id,
                                                    t.mobile_phone as telephone,
                                                    t.email,
                                                    t.name,
                                                    t.manager_name,
                                                    t.SETTLER_NAME,
                                                    t.create_date,
                                                    p.AUTO_PAY,
                                                   t.status
                                                from
                                                    t_client t
                                                    inner join t_client_payment p on p.client_id=t.id and p.bill_type is null
                                                where 1=1 {0}
                                                  order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M'))  aa)";
                string _sql = string.Format(sql, wherecondition);
                // SqlUtils.ConvertSql applies the PageArgument range to the statement. An empty or
                // null result skips the request entirely.
                var sqlStr = SqlUtils.ConvertSql(string.Format(_sql, wherecondition), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sqlStr))
                {
                    // The request runs off the UI thread. The Completed handler is raised on the
                    // thread that called RunWorkerAsync, which is the UI thread when a command
                    // calls Query.
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The old table is cleared and IsLoading is raised before the request,
                            // so the grid empties and the loading state shows while the request is
                            // in flight.
                            DataTable = null;
                            IsLoading = true;
                            var dt = Core.Proxy.DataRequest.Query(sqlStr, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // On failure e.Result is never set, so the Completed handler below
                            // assigns null to DataTable and the grid stays empty.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // IsLoading is cleared here rather than in DoWork, so it also resets after a
                    // failed request.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            try
            {
                var editor = new CustomerDataManagementInputWindow();
                (editor.DataContext as CustomerDataManagementInputViewModel).Id = null;
                // A new customer could land anywhere in the name order, so the whole list is
                // reloaded instead of a single row being patched.
                if (editor.ShowDialog() == true)
                {
                    Query("1");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Refreshes only the grid rows whose ID equals id, by running the list query restricted to
        /// that id and copying each shared column across. A null id does nothing. No try block
        /// wraps this method, so callers receive its exceptions.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue) return;
            var sql = $@" select * from(select aa.*,rownum as rn  from
                                                (select
                                                    t.id,
                                                    t.mobile_phone as telephone,
                                                    t.email,
                                                    t.name,
                                                    t.manager_name,
                                                    t.SETTLER_NAME,
                                                    t.create_date,
                                                    p.auto_pay,
                                                    t.status
                                                from
                                                    t_client t
                                                    inner join t_client_payment p on p.client_id=t.id and p.bill_type is null
                                                where 1=1  and t.id={id}  and rownum<=1000 )aa)";
            // The clone is replaced by the query result on the next line. The refreshed row is
            // copied into the grid row column by column name: this query has no auth_id column,
            // unlike the main query, and its RN is not the row's place in the list, so it is kept.
            var dataTable = DataTable.Clone();
            dataTable = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            // If the query returns nothing, Rows[0] throws. If it returns null, dataRow is null
            // and the copy below throws.
            var dataRow = dataTable?.Rows[0];
            // The current grid table is searched by ID. If the row was already removed locally, no
            // row matches and nothing is copied.
            DataTable.Select($"[ID] = {id}").ToList().ForEach(r =>
            {
                foreach (DataColumn column in dataTable.Columns)
                {
                    // Only columns present in both tables are copied. That leaves IsSelected and
                    // any grid-only columns untouched, so a checked row stays checked after the
                    // refresh.
                    if (column.ColumnName != "RN" && DataTable.Columns.Contains(column.ColumnName))
                    {
                        r[column.ColumnName] = dataRow[column];
                    }
                }
            });
        }
        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // Update works on the single current Row, not on the checked rows.
            int? id = null;
            if (Row != null)
            {
                // The ID cell is converted to int? so that it can be passed to the editor and to
                // UpdateRow.
                id = Core.Proxy.Converter.Convert<int?>(Row["ID"]);
                var editor = new CustomerDataManagementInputWindow();
                (editor.DataContext as CustomerDataManagementInputViewModel).Id = id;
                // A confirmed dialog refreshes only the edited row in place, which keeps the list
                // position and other checked rows. An exception from UpdateRow is not caught here.
                if (editor.ShowDialog() == true)
                {
                    UpdateRow(id);
                }
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                // Delete works on the checked rows, not on Row. If DataTable is null this throws,
                // and the outer catch shows the message.
                var selected = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (selected.Count > 0)
                {
                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.ConfirmDeleteSelected", "Lang.CustomerData"), Core.Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Each checked ID becomes its own {"id": n} object. For example, IDs 12
                        // and 15 serialize to [{"id":12},{"id":15}]. long.Parse throws on an ID
                        // cell that is not numeric, and the inner catch shows that error.
                        var ids = new List<object>();
                        foreach (var item in selected)
                        {
                            Dictionary<string, long> table = new Dictionary<string, long>();
                            table.Add("id", long.Parse(item.ToString()));
                            ids.Add(table);
                        }
                        try
                        {
                            var json = JsonConvert.SerializeObject(ids);
                            // The request posts to /client/delete with a timeout argument of
                            // 300000.
                            var result = Core.Proxy.DataRequest.Post<int?>("/client/delete", json, 300000, true);
                            // Only a Status of exactly "success" counts as success and triggers a
                            // full reload. Any other status shows the server's Message after the
                            // failure text.
                            if (result.Status == "success")
                            {
                                Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                Query("1");
                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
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
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // The export needs a table with a schema. A table that has columns but no rows still
            // passes this check.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each ExcelGridTextColumn pairs a translated header with a result column name, so
            // only these five columns are exported, in this order.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Name"), "NAME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.MobliePhone"), "TELEPHONE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Email"), "EMAIL"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            // The raw STATUS value is passed through ResourceUtils.Status with the "Client"
            // category to produce the exported text.
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.State"), "STATUS", value => ResourceUtils.Status("Client", value)));
            // The export window receives the current DataTable itself. Rows removed locally by
            // Remove or Keep are therefore not exported.
            var window = new Controls.ExportWindow();
            (window.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
            (window.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (window.DataContext as Controls.ViewModels.ExportViewModel).Name = Core.Proxy.Language.Get("Lang.Client");
            window.Show();
        }
        /// <summary>
        /// 修改分派人
        /// </summary>
        private void ModifySettler()
        {
            try
            {
                // Unlike Delete, an empty selection returns silently. A null DataTable throws
                // here, and the catch shows the message.
                var selected = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (selected.Count == 0)
                {
                    return;
                }
                var idList = new List<int?>();
                foreach (var item in selected)
                {
                    // int.Parse throws on an ID cell that is not numeric, which ends the method in
                    // the catch before any window opens.
                    idList.Add(int.Parse(item.ToString()));
                }
                var modifySettlerWindow = new ModifySettlerWindow();
                (modifySettlerWindow.DataContext as ModifySettlerWindowViewModel).ClientIdList = idList;
                // A confirmed dialog refreshes each changed customer through UpdateRow, which is
                // one database query per ID. For example, three checked rows lead to three
                // single-row queries and no full reload.
                if (modifySettlerWindow.ShowDialog() == true)
                {
                    foreach (var item in idList)
                    {
                        UpdateRow(item);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
