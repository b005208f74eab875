/*
 * Loads order rows with their estimated costs into a bindable DataTable and lets the user filter,
 * page through, trim, set aside and recompute them. Query turns the filter properties into SQL
 * conditions with positional parameters and splices them into BaseSql. It runs the request on a
 * BackgroundWorker whose completion handler either replaces Data or appends a further page, then
 * refreshes TotalCount, TotalFee and TotalWeight. The row commands act on rows whose IsSelected
 * column parses as true: RemoveSelectedItem and KeepSelectedItem change Data, SaveSelected copies
 * rows into SaveData, and Return puts SaveData back into Data. ReCalc posts each selected waybill
 * to the budget-cost endpoint and writes the re-read values into the matching rows.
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
using ColumnSettingModel = BRIVABEX.Models.Settings.ColumnSettingModel;
using Column = BRIVABEX.Models.Column;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using BRIVABEX.Models.Settings;

namespace Primary.ViewModels.FM
{
    public class EstimatedCostViewModel : NotificationObject
    {
        /// <summary>
        /// 记录sql
        /// </summary>
        private String BaseSql { get; set; }

        #region 属性

        /// <summary>
        /// 查询需要
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        /// <summary>
        /// Client fills ClientId and ClientName from a modal picker, and Express fills ExpressCode
        /// and ExpressName the same way; ExportCommand receives the grid so its saved column layout
        /// can be looked up.
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand ExpressCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        /// <summary>
        /// 删除选中项
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        /// <summary>
        /// 保留选中项
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        /// <summary>
        /// 保存已选项
        /// </summary>
        public DelegateCommand SaveSelectedCommand { get; private set; }
        /// <summary>
        /// 返回
        /// </summary>
        public DelegateCommand ReturnCommand { get; private set; }
        /// <summary>
        /// 查询服务类型
        /// </summary>
        public DelegateCommand SelectServiceTypeNameCommand { get; private set; }
        /// <summary>
        /// 重新计算
        /// </summary>
        public DelegateCommand ReCalcCommand { get; private set; }
        /// <summary>
        /// 是否显示下拉框
        /// </summary>
        private bool _isDropDownOpensTwo = false;
        /// <summary>
        /// SelectServiceTypeName sets this to true after narrowing the list so the filtered choices
        /// show at once; nothing in this class sets it back to false.
        /// </summary>
        public bool IsDropDownOpensTwo
        {
            get { return _isDropDownOpensTwo; }
            set
            {
                _isDropDownOpensTwo = value;
                this.RaisePropertyChanged("IsDropDownOpensTwo");
            }
        }

        private DataTable _data;
        /// <summary>
        /// Type "1" queries, KeepSelectedItem and Return replace the whole table through this
        /// setter. Type "2" queries (once Data exists), RemoveSelectedItem and ReCalc change rows
        /// in place, which raises no Data notification.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;

                this.RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// 产品类型
        /// </summary>
        private List<ServiceType> _serviceTypeData;
        /// <summary>
        /// This is the list the drop-down shows; SelectServiceTypeName replaces it with filtered
        /// copies of SaveServiceTypeData, which keeps the full set.
        /// </summary>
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
        /// 保存产品类型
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

        private string _serviceTypeName;
        public string ServiceTypeName
        {
            get { return _serviceTypeName; }
            set
            {
                _serviceTypeName = value;

                this.RaisePropertyChanged("ServiceTypeName");
            }
        }
        private string _expressCode;
        /// <summary>
        /// Holds the picker's codes as one comma-separated string. Query splits it into one
        /// parameter per code, but only when ExpressName is non-empty.
        /// </summary>
        public string ExpressCode
        {
            get { return _expressCode; }
            set
            {
                _expressCode = value;

                this.RaisePropertyChanged("ExpressCode");
            }
        }
        private string _expressName;
        public string ExpressName
        {
            get { return _expressName; }
            set
            {
                _expressName = value;

                this.RaisePropertyChanged("ExpressName");
            }
        }

        private int _totalCount = 0;
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }
        private string _totalFee = "0";
        /// <summary>
        /// Both totals are strings because they take DataTable.Compute results through ToString;
        /// summing over a table with no rows yields DBNull, which shows as an empty string.
        /// </summary>
        public string TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                this.RaisePropertyChanged("TotalFee");
            }
        }
        private string _totalWeight = "0";
        public string TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                _totalWeight = value;
                this.RaisePropertyChanged("TotalWeight");
            }
        }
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
        private DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                // A non-empty SaveData reveals the panel, while null or an empty table leaves
                // Visible unchanged; only Return collapses it again.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    this.RaisePropertyChanged("Visible");
                }

                this.RaisePropertyChanged("SaveData");
            }
        }
        private string _visible = "Collapsed";
        /// <summary>
        /// Holds a Visibility name as text, "Collapsed" at start and "Visible" once SaveData gets
        /// rows.
        /// </summary>
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }

        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        public string _clientName = "";

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        public int? _clientId = null;

        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }
        private int _numberType;
        /// <summary>
        /// Chooses the column or columns Query matches the Number list against: 0 waybill_num, 1
        /// transfer_num, 2 any of the four, 3 refer_num, 4 customs_num. Any other value adds no
        /// number condition.
        /// </summary>
        public int NumberType
        {
            get { return _numberType; }
            set
            {
                _numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
        }
        public string _number = "";

        /// <summary>
        /// Free text with one number per line; Query splits it into the list used by the number
        /// filter.
        /// </summary>
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.RaisePropertyChanged("Number");
            }
        }
        public string _dateType = "业务日期";

        public string DateType
        {
            get { return _dateType; }
            set
            {
                _dateType = value;
                this.RaisePropertyChanged("DateType");
            }
        }
        public DateTime? _startTime = null;

        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }
        public DateTime? _endTime = null;

        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }

        public string _des = "";

        public string Des
        {
            get { return _des; }
            set
            {
                _des = value;
                this.RaisePropertyChanged("Des");
            }
        }
        public int? _status = null;

        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }

        private Visibility _isReadOnly;

        public Visibility IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                this.RaisePropertyChanged("IsReadOnly");
            }
        }
        private int _pageCount = 5000;

        /// <summary>
        /// Sets RowsStart for the first window of a type "1" query and for ReCalc's single-waybill
        /// re-read; later pages in Query step by a fixed 5000, not by this value.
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
        #endregion

        public EstimatedCostViewModel()
        {
            // Each command forwards to the method of the same name below, so binding a button only
            // needs the command property.
            QueryCommand = new DelegateCommand<string>(Query);
            ReCalcCommand = new DelegateCommand(ReCalc);
            ClientCommand = new DelegateCommand(Client);
            ExpressCommand = new DelegateCommand(Express);
            SelectServiceTypeNameCommand = new DelegateCommand(SelectServiceTypeName);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            DynamicDataProvider dynamicDataProvider = new DynamicDataProvider();
            dynamicDataProvider.Optional = true;
            //初始化 产品类型
            ServiceTypeData = dynamicDataProvider.ServiceType;
            // Both lists start from the provider's ServiceType, so a blank search in
            // SelectServiceTypeName restores everything the drop-down began with.
            SaveServiceTypeData = dynamicDataProvider.ServiceType;
            // The innermost query turns each t_cost_budget row into "cost_name：amount", listagg
            // joins them per order, modify user and modify date, and row_number keeps only the
            // newest group per order, so each order appears once with its latest breakdown.
            // Orders, clients, express models and service types are outer-joined; clients whose
            // feature equals 'test' in any case are dropped, and the client_id check then drops
            // orders pointing at them. The _old columns start equal to their sources and MESSAGE
            // starts empty, for ReCalc to fill. {0} takes Query's conditions, each starting with
            // "and".
            BaseSql = @"select o.waybill_num,
                                    o.transfer_num,
                                    o .refer_num,
                                    o.customs_num,
                                    o.weight,
                                   to_number(decode(o.total_amount, 0, 0, o.total_amount)) as total_amount,
                                   to_number(decode(o.total_amount, 0, 0, o.total_amount)) as total_amount_old,
                                   o.status,
                                   o.create_date,
                                   t.cost_name,
                                   t.cost_name cost_name_old,
                                    c.name,                                   
                                    e.code,
                                   e.name express_name,
                                   st.name service_type_name,
                                   t.modify_user,
                                   t.modify_date,
                                   '' message
                              from (select *
                                      from (select g.order_id,
                                                   g.modify_user,
                                                   g.modify_date,
                                                   g.cost_name,
                                                   row_number() over(partition by g.order_id order by g.modify_date desc) rw
                                              from (select c.order_id,
                                                           c.modify_user,
                                                           c.modify_date,
                                                           listagg(c.cost_name, ',') within group(order by c.order_id) cost_name
                                                      from (select gr.order_id,
                                                                   gr.modify_date,
                                                                   gr.modify_user,
                                                                   gr.cost_name || '：' || gr.amount as cost_name
                                                              from t_cost_budget gr) c
                                                     group by c.order_id, c.modify_user, c.modify_date) g) bb
                                     where bb.rw = 1) t,
                                   t_order o,
                                   (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c,
                                   t_express_model e,
                                   t_service_type st
                             where t.order_id = o.id(+)
                               and o.client_id = c.id(+)
                               and (o.client_id is null or c.id is not null)
                               and o.express_model_code = e.code(+)
                               and o.service_type_id = st.id(+)  {0}
                             order by t.modify_date desc";
        }

        /// <summary>
        /// Type "1" starts a new search at the first window and type "2" loads the next window; any
        /// other value leaves PageArgument unchanged and assigns nothing to Data. Each filter
        /// appends a fragment with '?' placeholders and adds its values to parameterlist in the
        /// same order, because the placeholders are matched by position.
        /// </summary>
        public void Query(String type)
        {
            try
            {
                string appendSql = "";
                List<Object> parameterlist = new List<Object>();

                //承运商
                if (!string.IsNullOrEmpty(ExpressName))
                {
                    // For ExpressCode "A,B", A and B are added as parameters and v becomes ",?,?",
                    // so Substring(1) gives "and e.code in (?,?) ".
                    string[] ss = ExpressCode.Split(',');
                    string v = "";

                    foreach (var item in ss)
                    {
                        parameterlist.Add(item);
                        v = v + ",?";
                    }
                    appendSql += String.Format("and e.code in ({0}) ", v.Substring(1));
                }
                //服务类型
                if (!string.IsNullOrEmpty(ServiceTypeName) && ServiceTypeName != Language.Get("Lang.None"))
                {
                    // The localized Lang.None text stands for no choice, so it adds no condition.
                    appendSql += "and st.name = ? ";
                    parameterlist.Add(ServiceTypeName);
                }
                //客户
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // Both sides are upper-cased and the parameter is wrapped in %, so the name
                    // matches as a case-insensitive substring: "abc" finds "XABCY".
                    appendSql += String.Format("and upper(c. name) like '%'||?||'%'");
                    parameterlist.Add(ClientName.ToUpper());
                }

                //批量号
                List<string> lists = new List<string>();
                // Each line is trimmed, which also drops the \r left by \r\n input, and blank
                // lines are skipped; "A1\r\n\r\n B2" gives A1 and B2. WaybillNumberRule.ReturnNo's
                // result replaces an entry only when non-empty.
                if (!String.IsNullOrWhiteSpace(this.Number))
                {
                    string[] no = Regex.Split(this.Number, "\n", RegexOptions.IgnoreCase); //以换行为号分隔为数组
                    foreach (var item in no)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string itemString = item.ToString().Trim();
                        string returnstring = WaybillNumberRule.ReturnNo(itemString);
                        if (!String.IsNullOrEmpty(returnstring))
                        {
                            itemString = returnstring;
                        }
                        lists.Add(itemString);
                    }
                }
                //批量号类型
                if (NumberType == 2)
                {
                    if (!String.IsNullOrWhiteSpace(this.Number))
                    {
                        // With type 2 a number may sit in any of the four number columns, so one
                        // list can mix waybill, transfer, refer and customs numbers.
                        appendSql += String.Format("and ({0} or  {1}  or  {2} or  {3}) ", SqlUtils.getOracleSQLIn(lists, "o .waybill_num"), SqlUtils.getOracleSQLIn(lists, "o .transfer_num"), SqlUtils.getOracleSQLIn(lists, "o.refer_num"), SqlUtils.getOracleSQLIn(lists, "o.customs_num"));
                    }

                }
                else if (NumberType == 0)
                {
                    if (!String.IsNullOrWhiteSpace(this.Number))
                    {
                        //批量过滤条件 - 此处为订单主号
                        appendSql += String.Format("and ({0})", SqlUtils.getOracleSQLIn(lists, "o .waybill_num"));
                    }
                }
                else if (NumberType == 1)
                {
                    if (!String.IsNullOrWhiteSpace(this.Number))
                    {

                        appendSql += String.Format("and ({0}) ", SqlUtils.getOracleSQLIn(lists, "o.transfer_num"));
                    }
                }
                else if (NumberType == 3)
                {
                    if (!String.IsNullOrWhiteSpace(this.Number))
                    {

                        appendSql += String.Format("and ({0})", SqlUtils.getOracleSQLIn(lists, "o .refer_num"));
                    }
                }
                else if (NumberType == 4)
                {
                    if (!String.IsNullOrWhiteSpace(this.Number))
                    {

                        appendSql += String.Format("and ({0})", SqlUtils.getOracleSQLIn(lists, "o.customs_num"));
                    }
                }
                // Both bounds compare trunc(o.create_date), i.e. whole days, so they are
                // inclusive: an order created late on the end day still passes.
                if (this.StartTime != null)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for TO_DATE with
                    // 'yyyy-MM-dd'.
                    string s = this.StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string startDate = "TO_DATE('" + s + "','yyyy-MM-dd')";
                    appendSql += string.Format(" AND trunc(o.create_date)>={0}", startDate);
                }
                if (this.EndTime != null)
                {
                    string s = this.EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string endDate = "TO_DATE('" + s + "','yyyy-MM-dd')";
                    appendSql += string.Format(" AND trunc(o.create_date)<={0}", endDate);
                }
                // With PageCount 5000, type "1" sets RowsStart 5000 and RowsEnd 0. Each type "2"
                // then moves the old RowsStart into RowsEnd and adds 5000, giving 5000/10000, then
                // 10000/15000; ConvertSql receives these bounds.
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
                var sql = SqlUtils.ConvertSql(string.Format(BaseSql, appendSql), PageArgument.RowsStart, PageArgument.RowsEnd);
                // An empty result from ConvertSql skips the request, leaving Data, the totals and
                // IsLoading as they were.
                if (!String.IsNullOrEmpty(sql))
                {
                    BackgroundWorker loginSocketWorker = new BackgroundWorker();
                    // An exception in this handler is shown and leaves e.Result null, which the
                    // completion handler treats as no data.
                    loginSocketWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // The bound table is cleared on the UI thread; IsLoading is raised
                                // from the worker thread.
                                Application.Current.Dispatcher.Invoke(new Action(() => Data?.Clear()));
                            }

                            IsLoading = true;
                            // sql and parameterlist were completed before the worker started, and
                            // nothing changes them afterwards.
                            var data = DataRequest.Query(sql, parameterlist.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                    };
                    // BackgroundWorker raises this on the thread that called RunWorkerAsync, so
                    // when Query runs from a UI command, Data is assigned on the UI thread.
                    loginSocketWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable dataTable = (DataTable)e.Result;
                        if (dataTable != null)
                        {
                            if (type == "1")
                            {
                                // Type "1" replaces the whole table. Type "2" appends copies of
                                // the rows instead, to an empty copy if no query has set Data yet.
                                Data = dataTable;
                            }

                            if (type == "2")
                            {
                                if (Data == null)
                                {
                                    Data = dataTable.Clone();
                                }
                                foreach (DataRow row in dataTable.Rows)
                                {
                                    Data.Rows.Add(row.ItemArray);
                                }
                            }
                            // Totals are computed over every row in Data, so after type "2" pages
                            // they cover all pages loaded so far.
                            TotalCount = Data.Rows.Count;
                            TotalFee = Data.Compute("sum(total_amount)", "true").ToString();
                            TotalWeight = Data.Compute("sum(weight)", "true").ToString();
                        }
                        // Loading is cleared whether or not a table came back.
                        IsLoading = false;
                    };
                    loginSocketWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 查找服务类型
        /// </summary>
        public void SelectServiceTypeName()
        {
            try
            {
                // A blank entry restores the full list. Otherwise only names containing the text
                // are kept, using case-sensitive String.Contains, and the drop-down opens; an
                // exception such as one from a null Name is shown.
                if (string.IsNullOrWhiteSpace(ServiceTypeName))
                {
                    ServiceTypeData = SaveServiceTypeData;
                }
                else
                {
                    ServiceTypeData = SaveServiceTypeData.Where(p => p.Name.Contains(ServiceTypeName)).ToList();
                    IsDropDownOpensTwo = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Client()
        {
            // ShowDialog blocks until the picker closes, and only a true result copies the choice,
            // so cancelling keeps the previous client.
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            bool? result = clientSelectWindow.ShowDialog();
            if (result == true)
            {
                this.ClientId = clientSelectWindow.ClientId;
                this.ClientName = clientSelectWindow.ClientName;
            }
        }
        /// <summary>
        /// 选择时效
        /// </summary>
        public void Express()
        {
            // The window's DataContext must be an ExpressModelSelectedViewModel; otherwise the as
            // cast yields null and the resulting exception is shown. Cancelling keeps the earlier
            // code and name.
            ExpressModelSelectedWindow clientSelectWindow = new ExpressModelSelectedWindow();
            bool? result = clientSelectWindow.ShowDialog();
            if (result == true)
            {
                try
                {
                    this.ExpressCode = (clientSelectWindow.DataContext as ExpressModelSelectedViewModel).ResultCode;
                    this.ExpressName = (clientSelectWindow.DataContext as ExpressModelSelectedViewModel).ResultName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// 重新计算
        /// </summary>
        public void ReCalc()
        {
            // Without loaded data there are no rows to select, so nothing is posted.
            if (Data == null)
            {
                return;
            }
            BackgroundWorker loginSocketWorker = new BackgroundWorker();
            loginSocketWorker.DoWork += (sender, e) =>
            {
                try
                {
                    IsLoading = true;
                    // Selection is read by parsing the IsSelected cell's text with bool.Parse, so
                    // only "True" or "False" in any case is accepted; anything else throws into
                    // the catch below and stops the loop.
                    List<DataRow> dataRowList = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    if (dataRowList.Count > 0)
                    {
                        foreach (DataRow item in dataRowList)
                        {
                            // Each selected waybill is posted on its own as JSON of
                            // OrderBudgetCostParam, so a failed status shows a message for that
                            // waybill and the loop continues with the next.
                            OrderBudgetCostParam<string> s = new OrderBudgetCostParam<string>(item["WAYBILL_NUM"].Convert<string>());
                            string bodyParameter = JsonConvert.SerializeObject(s);
                            var data = DataRequest.Post<Dictionary<string, Object>>("/order/budgetCost", bodyParameter, 300000, true);
                            if (data.Status == "success")
                            {
                                // Only a "success" status re-reads the order; the parameter is
                                // s.waybillNum, the value built from the row's WAYBILL_NUM.
                                string appendSql = " and o.waybill_num=?";
                                // The re-read uses the first window, as a fresh query does, so
                                // the single waybill's row is found whatever page is loaded.
                                var sql = SqlUtils.ConvertSql(string.Format(BaseSql, appendSql), PageCount, 0);
                                var queryData = DataRequest.Query(sql, new Object[] { s.waybillNum }, DataColumnUtils.IsSelectedDefaultFalse, true);
                                if (queryData != null)
                                {
                                    for (int i = 0; i < queryData.Rows.Count; i++)
                                    {
                                        for (int j = 0; j < Data.Rows.Count; j++)
                                        {
                                            if (queryData.Rows[i]["WAYBILL_NUM"].Convert<string>() == Data.Rows[j]["WAYBILL_NUM"].Convert<string>())
                                            {
                                                // Re-read values go into the _old columns while
                                                // total_amount and cost_name keep the loaded values,
                                                // so both can be shown: loaded 10 and re-read 12
                                                // sets total_amount_old to 12. cost_name_old is
                                                // written only when the amounts agree. MESSAGE gets
                                                // the status text, which is "success" here, on every
                                                // row with the same waybill number.
                                                if (queryData.Rows[i]["TOTAL_AMOUNT"].Convert<decimal?>() != Data.Rows[j]["TOTAL_AMOUNT"].Convert<decimal?>())
                                                {
                                                    Data.Rows[j]["total_amount_old"] = queryData.Rows[i]["TOTAL_AMOUNT"].Convert<decimal?>();
                                                }
                                                else if (queryData.Rows[i]["COST_NAME"].Convert<string>() != Data.Rows[j]["COST_NAME"].Convert<string>())
                                                {
                                                    Data.Rows[j]["cost_name_old"] = queryData.Rows[i]["COST_NAME"].Convert<string>();
                                                }

                                                Data.Rows[j]["MESSAGE"] = data.Status;
                                            }
                                        }
                                    }
                                }


                            }
                            else
                            {
                                // The failure text is the waybill number followed by the localized
                                // Lang.RunFailed message.
                                MessageBox.Show(item["WAYBILL_NUM"].Convert<string>() + Language.Get("Lang.RunFailed"));
                            }
                        }

                    }
                    else
                    {
                        // Nothing selected means no request is sent.
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            loginSocketWorker.RunWorkerCompleted += (sender, e) =>
            {
                // Loading is cleared even when the worker caught an exception.
                IsLoading = false;
            };
            loginSocketWorker.RunWorkerAsync();
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="grid"></param>
        private void Export(DataGrid grid)
        {
            // An export needs at least one row in Data.
            if (Data == null || Data.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            // The grid's ColumnManager.IdProperty value keys its saved column layout; when that
            // layout exists, its headers and paths are exported in saved order.
            string id = (string)grid.GetValue(ColumnManager.IdProperty);

            ColumnSettingModel setting = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();

            if (null != setting && null != id && setting.Setting.ContainsKey(id))
            {
                columns = setting.Setting[id];
            }

            List<ExcelGridTextColumn> exportColumns = new List<ExcelGridTextColumn>();

            foreach (Column item in columns)
            {
                // STATUS cells pass through ResourceUtils.Status("Order", value) both here and in
                // the fallback list, so the export shows a status text rather than the stored
                // value.
                if (item.Path == "STATUS")
                {
                    exportColumns.Add(new ExcelGridTextColumn(item.Header, "STATUS", (value) => ResourceUtils.Status("Order", value)));
                }
                else
                {
                    exportColumns.Add(new ExcelGridTextColumn(item.Header, item.Path));
                }
            }
            // With no saved layout, a fixed set of eleven columns is exported instead.
            if (exportColumns.Count.Equals(0))
            {
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Client"), "NAME"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "WEIGHT"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderAmount"), "TOTAL_AMOUNT"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", (value) => ResourceUtils.Status("Order", value)));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.BusinessDate"), "CREATE_DATE"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.EstimatedCost"), "COST_NAME"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESS_NAME"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICE_TYPE_NAME"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));
                exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedTime"), "MODIFY_DATE"));
            }

            // The export window receives Data itself, not a copy, and is shown without blocking
            // this view.
            ExportWindow exportWindow = new ExportWindow();
            (exportWindow.DataContext as ExportViewModel).DataSouce = Data;
            (exportWindow.DataContext as ExportViewModel).Columns = exportColumns;
            (exportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.EstimatedCost");
            exportWindow.Show();
        }
        //删除选中项
        public void RemoveSelectedItem()
        {
            try
            {
                if (Data == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // ToList collects the selected rows first because removing rows while enumerating
                // the table itself would fail; the totals are then recomputed from what is left.
                List<DataRow> dataRowList = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

                foreach (DataRow item in dataRowList)
                {
                    Data.Rows.Remove(item);
                }
                TotalCount = Data.Rows.Count;
                TotalFee = Data.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = Data.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 保留选中项
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (Data == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                List<DataRow> dataRowList = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable tempData = new DataTable();
                // Clone copies only the schema, so the new table holds just the selected rows'
                // values; assigning it to Data raises the change that rebinds the grid.
                tempData = Data.Clone();
                foreach (DataRow item in dataRowList)
                {
                    tempData.Rows.Add(item.ItemArray);
                }
                Data = tempData;
                TotalCount = Data.Rows.Count;
                TotalFee = Data.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = Data.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 保存所选
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (Data == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The selected rows are copied into a new table with the same schema, so later
                // edits to Data leave SaveData unchanged. Saving with nothing selected stores an
                // empty table and leaves Visible as it was.
                List<DataRow> dataRowList = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable tempData = new DataTable();
                tempData = Data.Clone();
                foreach (DataRow item in dataRowList)
                {
                    tempData.Rows.Add(item.ItemArray);
                }
                SaveData = tempData;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 返回
        /// </summary>
        public void Return()
        {
            try
            {
                // Data becomes the SaveData table itself, so later edits to Data also change
                // SaveData. With nothing saved, Data is set to null and the Rows access below
                // throws into the catch after Visible is already collapsed.
                Data = SaveData;
                Visible = "Collapsed";
                TotalCount = Data.Rows.Count;
                TotalFee = Data.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = Data.Compute("sum(weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
