/*
 * Backs a WPF screen that lists service-provider bills in a grid, with totals, filters and bulk
 * actions. Query turns the filter properties into positional SQL conditions, runs an Oracle-style
 * UNION ALL query on a BackgroundWorker, and either replaces the shared DataTable or appends a
 * further row window to it. Bulk commands act on rows whose IsSelected column is ticked, and they
 * call the server over HTTP, then reload with Query("1"); Update instead uses the grid's current
 * Row and refreshes only that row. The grid, the three totals and Export all read the same
 * DataTable, so every change to its rows is followed by a recount of TotalCount, TotalFee and
 * TotalWeight.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.FM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.FM
{
    using ServiceProvider = Primary.Models.ServiceProvider;
    /// <summary>
    /// Holds both the filter inputs and the loaded results for the screen. Each setter passes its
    /// name as a string to Prism's RaisePropertyChanged, so that string must match the property
    /// name exactly or bound controls stop updating.
    /// </summary>
    class ServiceProviderBillViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        /// <summary>
        /// Set once in the constructor from the configured server URL and not changed anywhere else
        /// in this class.
        /// </summary>
        private Visibility _isVisi;
        /// <summary>
        /// 模糊查询
        /// </summary>
        public string _server = "";
        /// <summary>
        /// Runs the provider-name filter. The Server setter only stores the typed text, so the
        /// provider list in DataService changes only when this command runs.
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand SelectSerCommand { get; private set; }
        /// <summary>
        /// 查询执行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand<string> QueryCommand { get; private set; }
        /// <summary>
        /// 添加执行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand AddCommand { get; private set; }
        /// <summary>
        /// 导入执行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand ImportCommand { get; private set; }
        /// <summary>
        /// 导出执行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// 强制修改状态执行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand<string> ManualModStatusCommand { get; private set; }

        /// <summary>
        /// 修改执行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand UpdateCommand { get; private set; }
        /// <summary>
        /// 删除执行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// 移出所选行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand RemoveSelectedItemCommand { get; private set; }

        /// <summary>
        /// 保留所选行工具
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand KeepSelectedItemCommand { get; private set; }
        /// <summary>
        /// 转运公司Visibility
        /// </summary>
        public Visibility IsVisi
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
        /// 服务供应商模糊查询
        /// </summary>
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
                RaisePropertyChanged("Server");
            }
        }
        /// <summary>
        /// 服务供应商集合
        /// </summary>
        private List<ServiceProvider> _saveService;
        /// <summary>
        /// Keeps the full provider list loaded at construction. SelectSeriveProvide filters from
        /// this list and assigns the result to DataService, so SaveService itself is never
        /// narrowed.
        /// </summary>
        public List<ServiceProvider> SaveService
        {
            get { return _saveService; }
            set
            {
                _saveService = value;
                RaisePropertyChanged("SaveService");
            }
        }

        /// <summary>
        /// 服务供应商集合
        /// </summary>
        private List<ServiceProvider> _dataService;
        /// <summary>
        /// The provider list that the picker shows. It is either the same list object as
        /// SaveService (empty filter) or a new filtered list.
        /// </summary>
        public List<ServiceProvider> DataService
        {
            get { return _dataService; }
            set
            {
                _dataService = value;
                RaisePropertyChanged("DataService");
            }
        }

        /// <summary>
        /// 分页条数
        /// </summary>
        private int _pageCount = 5000;
        /// <summary>
        /// Query("1") uses this as the upper row bound of the first window. With the default of
        /// 5000 it matches the fixed step that Query("2") adds.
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
        /// 总条数
        /// </summary>
        private int _totalCount = 0;
        /// <summary>
        /// Recomputed as Rows.Count after every load, append, remove or keep, so it always counts
        /// what is in the grid rather than what is on the server.
        /// </summary>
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
        /// 总费用
        /// </summary>
        private string _totalFee = "0";
        /// <summary>
        /// Held as text because it comes straight from DataTable.Compute("sum(amount)",
        /// ...).ToString(). Like TotalWeight, it is recomputed together with TotalCount.
        /// </summary>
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
        /// 总重量(KG)
        /// </summary>
        private string _totalWeight = "0";
        /// <summary>
        /// The sum of the total_weight column. For a bill with item rows that column is the sum of
        /// the provider weights; for a bill with merged rows it is the sum of the merged weights.
        /// </summary>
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
        /// 数据是否正在加载中
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Set to true inside the worker and back to false in its completion handler. It is reset
        /// even when the query failed, because that handler runs either way.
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
        /// 数据源
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// The single table shared by the grid, the totals and Export. Assigning it through this
        /// property raises a change notification, but adding or removing rows in place does not
        /// raise one for "DataTable".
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
                RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        private Nullable<DateTime> _beginDate;
        /// <summary>
        /// Compared against the date part of create_date only, inclusive.
        /// </summary>
        public Nullable<DateTime> BeginDate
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
        /// 结束时间
        /// </summary>
        private Nullable<DateTime> _endDate;
        /// <summary>
        /// Also inclusive. Because the query truncates create_date, a bill created at any time on
        /// the end day still matches.
        /// </summary>
        public Nullable<DateTime> EndDate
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
        /// 外包商账单编号
        /// </summary>
        private string _billNum;
        /// <summary>
        /// Matched as a substring: Query wraps it in % wildcards for a LIKE comparison.
        /// </summary>
        public string BillNum
        {
            get
            {
                return _billNum;
            }
            set
            {
                _billNum = value;
                RaisePropertyChanged("BillNum");
            }
        }

        /// <summary>
        /// 服务提供商编号
        /// </summary>
        private Nullable<int> _serviceProviderId;
        /// <summary>
        /// Matched exactly against service_provider_id when it has a value.
        /// </summary>
        public Nullable<int> ServiceProviderId
        {
            get
            {
                return _serviceProviderId;
            }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }
        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNumber;
        /// <summary>
        /// Matches bills through the t_service_provider_bill_item table only. A bill that has
        /// merged rows but no item rows is therefore excluded when this filter is set.
        /// </summary>
        public string WaybillNumber
        {
            get
            {
                return _waybillNumber;
            }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }
        /// <summary>
        /// 转单号
        /// </summary>
        private string _transportNumber;
        /// <summary>
        /// Works the same way as WaybillNumber, but compares against transfer_num on the bill
        /// items.
        /// </summary>
        public string TransportNumber
        {
            get
            {
                return _transportNumber;
            }
            set
            {
                _transportNumber = value;
                RaisePropertyChanged("TransportNumber");
            }
        }

        /// <summary>
        /// 选中行
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// The grid's current row, used only by Update. The bulk commands ignore it and read the
        /// IsSelected ticks instead.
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
        /// 菜单可见性
        /// </summary>
        private Visibility _menuVisible;
        /// <summary>
        /// Set once in the constructor from the W_ServiceProviderBill permission.
        /// </summary>
        public Visibility MenuVisible
        {
            get
            {
                return _menuVisible;
            }
            set
            {
                _menuVisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public ServiceProviderBillViewModel()
        {
            // The area tied to IsVisi is collapsed only when the server.url setting equals this
            // one fixed value; every other value shows it.
            if (Language.Get("server.url") == "http://203.0.113.10:8011")
            {
                IsVisi = Visibility.Collapsed;
            }
            else
            {
                IsVisi = Visibility.Visible;
            }

            // A user without this permission sees the menu collapsed. The commands are still
            // created below either way.
            if (Core.Proxy.UserPermition.HasPermition("W_ServiceProviderBill"))
            {
                MenuVisible = Visibility.Visible;
            }
            else
            {
                MenuVisible = Visibility.Collapsed;
            }
            //初始化工具
            SelectSerCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(SelectSeriveProvide);
            AddCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Add);
            QueryCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<string>(Query);
            UpdateCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Update);
            DeleteCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Delete);
            ImportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(ImportWindow);
            ExportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Export);
            ManualModStatusCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<string>(ManualModStatus);
            RemoveSelectedItemCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(KeepSelectedItem);
            // Two separate DynamicDataProvider instances are used, so DataService and SaveService
            // start out as separate lists.
            DataService = new DynamicDataProvider().ServiceProvider;
            SaveService = new DynamicDataProvider().ServiceProvider;
        }

        /// <summary>
        /// Force-sets the payment status of the ticked bills on the server. A parameter of "Pay"
        /// sends operType 1 and "NoPay" sends 0; any other value also sends 0 but shows the
        /// confirmation text for the non-pay variant.
        /// </summary>
        private void ManualModStatus(string aOperType)
        {
            try
            {
                // With no table loaded there is nothing to select, so the user is asked to pick
                // data first.
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                //选中的数据
                List<string> list = DataTable.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();

                // An empty selection shows the same prompt as a missing table and sends nothing.
                if (list.Count > 0)
                {
                    // The confirmation text key is chosen from the parameter, so the user sees
                    // which status change is about to be forced.
                    MessageBoxResult ret = MessageBox.Show(Language.Get("Lang.Alert.AreYouSure",aOperType == "Pay"? "Lang.ManualModStatus" : "Lang.ManualModStatusNoPay"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (ret == MessageBoxResult.OK)
                    {
                        List<object> parameters = new List<object>();

                        // The IDs are read as text from the ID column and parsed to int. An ID
                        // that cannot be parsed throws into the catch below.
                        List<int> paras = new List<int>();
                        foreach(var a in list)
                        {
                            paras.Add(int.Parse(a.ToString()));
                        }

                        // Worked example: "Pay" with ticked IDs 12 and 15 gives paras [12, 15] and
                        // operType 1, both wrapped in one ServiceProviderBillUpdateParam before
                        // JSON serialization.
                        int operType = 0;
                        if (aOperType.Equals("NoPay"))
                        {
                            operType = 0;
                        }
                        if (aOperType.Equals("Pay"))
                        {
                            operType = 1;
                        }

                        ServiceProviderBillUpdateParam<List<int>,int> c = new ServiceProviderBillUpdateParam<List<int>,int>(paras,operType);
                        string str = Newtonsoft.Json.JsonConvert.SerializeObject(c);

                        // Any Status other than "success" counts as a failure, and the server's
                        // Message is appended to the error text.
                        var result = DataRequest.Post<int?>("/serviceProviderBill/update", str, 300000, true);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.UpdateSuccess"));
                            // Reloads from the first window so that the grid and totals show the
                            // status values the server now holds.
                            Query("1");
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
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
                // Unlike the other handlers here, this one only writes the exception to the
                // console and rethrows it, so the exception leaves the command instead of being
                // shown in a message box.
                Console.WriteLine(ex);
                throw;
            }

        }
        /// <summary>
        /// 下拉的服务供应商
        /// </summary>
        private void SelectSeriveProvide()
        {
            // An empty filter restores DataService to the same list object as the full saved list.
            // Otherwise a new list is built holding the providers whose Name contains the text,
            // compared case-sensitively: "Ex" keeps "Express A" but not "express B".
            try
            {
                //根据服务供应商名称查询对应的集合
                if (string.IsNullOrEmpty(Server.ToString()))
                {
                    DataService = _saveService;
                }
                else
                {
                    DataService = SaveService.Where(p => p.Name.Contains(Server)).ToList();
                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 移出所选行
        /// </summary>
        public void RemoveSelectedItem()
        {
            // Drops the ticked rows from the local table only; nothing is sent to the server, and
            // the next Query("1") brings the rows back.
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // The matches are collected into a list first, because removing rows from
                // DataTable.Rows while enumerating it would throw.
                List<DataRow> rows = DataTable.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow item in rows)
                {
                    // Rows.Remove takes the row out of the table outright rather than marking it
                    // as Deleted, so Compute below no longer sees it.
                    DataTable.Rows.Remove(item);
                }
                // The filter "true" includes every remaining row. For example, if rows with
                // amounts 10 and 5 remain, TotalFee becomes "15".
                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(total_weight)", "true").ToString();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 保留所选行
        /// </summary>
        public void KeepSelectedItem()
        {
            // Does the opposite of RemoveSelectedItem: only the ticked rows stay. This is also
            // local only, and the server is not touched.
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                List<DataRow> rows = DataTable.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();

                DataTable dt = new DataTable();
                // Clone copies the columns, including IsSelected, but no rows, so the new table
                // has the same layout with nothing in it.
                dt = DataTable.Clone();

                foreach (DataRow item in rows)
                {
                    // ItemArray copies values by column position, so the kept rows arrive with
                    // IsSelected still true.
                    dt.Rows.Add(item.ItemArray);
                }
                // Assigning through the property raises the change notification, so the grid
                // rebinds to the new table and the untouched rows disappear.
                DataTable = dt;

                TotalCount = DataTable.Rows.Count;
                TotalFee = DataTable.Compute("sum(amount)", "true").ToString();
                TotalWeight = DataTable.Compute("sum(total_weight)", "true").ToString();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 查找
        /// </summary>
        public void Query(string type)
        {
            // A type of "1" runs a fresh load that replaces the table, and "2" fetches the next
            // window and appends it. Any other value leaves the window unchanged and neither
            // replaces nor appends, though the totals are still recounted.
            try
            {
                // The placeholders in cond are positional "?", so values must be added here in
                // exactly the order their fragments are appended below.
                List<object> parameters = new List<object>();

                string cond = "";

                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd to match the
                    // 'yyyy-MM-dd' pattern.
                    string beginDate = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDate);
                    // trunc removes the time part, so the comparison is by calendar day.
                    cond += " and trunc(pp.create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    string endDate = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDate);
                    cond += " and trunc(pp.create_date)<=to_date(?,'yyyy-MM-dd')";
                }
                if (!string.IsNullOrEmpty(BillNum))
                {
                    // The wildcards turn an input of "A1" into the LIKE pattern %A1%, which
                    // matches any bill number containing it.
                    parameters.Add("%" + BillNum + "%");
                    cond += "AND pp.BILL_NUM like ?";
                }
                if (!string.IsNullOrEmpty(WaybillNumber))
                {
                    parameters.Add(WaybillNumber);
                    // An exact match on the item table; the subquery keeps only bills with at
                    // least one item carrying this waybill number.
                    cond += " and pp.id in (select spbi.bill_id from t_service_provider_bill_item spbi where spbi.waybill_num = ?)";
                }
                if (!string.IsNullOrEmpty(TransportNumber))
                {
                    parameters.Add(TransportNumber);
                    cond += " and pp.id in (select spbi.bill_id from t_service_provider_bill_item spbi where spbi.transfer_num = ?)";
                }
                if (ServiceProviderId.HasValue)
                {
                    // Adds the nullable int itself, not its Value, as the parameter.
                    parameters.Add(ServiceProviderId);
                    cond += " and pp.service_provider_id=?";
                }
                // Worked example: with PageCount 5000, a "1" call sets the bounds to (5000, 0). A
                // following "2" call gives (10000, 5000), and another gives (15000, 10000). The
                // bounds persist between calls, so each "2" advances from the last window.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    // The step is a fixed 5000 and does not follow PageCount.
                    PageArgument.RowsStart += 5000;
                }

                // The two branches cover bills with item rows and bills with merged rows. UNION
                // ALL pairs columns by position. Merged rows have no weight difference, so that
                // branch gives 0 as diff_count. A bill that has no matching item or merged row
                // appears in neither branch.
                string sql = $@"SELECT * FROM (select spb.id,
                       decode(max(spb.type),1,'小包成本',2,'总包成本')service_provider_type,
                       max(spb.service_provider_id) service_provider_id,
                       max(sp.name) as service_provider_name,
                       spb.bill_num,
                       max(spb.amount) amount,
                       max(spb.order_count) order_count,
                       max(spb.original_amount) original_amount,
                       max(spb.currency) currency,
                       max(spb.exchange_rate) exchange_rate,
                       max(spb.create_user) create_user,
                       max(to_char(spb.create_date, 'yyyy-mm-dd hh24:mi')) as create_date,
                       max(spb.status) status,
                       max(spb.payment_status) payment_status,
                       max(spb.memo) memo,
                       sum(case when spbi.diff_weight != 0 then 1 else 0 end) as diff_count,
                       nvl(sum(spbi.service_provider_weight), 0) as total_weight,
                       (select sum(tt.payment_amount)
                          from t_service_provider_pay_item tt
                         where tt.bill_num = spb.bill_num
                         group by tt.bill_num) payment_amount
                  from t_service_provider_bill spb, t_service_provider sp, t_service_provider_bill_item spbi
                 where sp.id = spb.service_provider_id
                   and spb.id = spbi.bill_id 
                   group by spb.id,spb.bill_num
                union all
                 select spb.id,
                       decode(max(spb.type),1,'小包成本',2,'总包成本')service_provider_type,
                       max(spb.service_provider_id) service_provider_id,
                       max(sp.name) as service_provider_name,
                       spb.bill_num,
                       max(spb.amount) amount,
                       max(spb.order_count) order_count,
                       max(spb.original_amount) original_amount,
                       max(spb.currency) currency,
                       max(spb.exchange_rate) exchange_rate,
                       max(spb.create_user) create_user,
                       max(to_char(spb.create_date, 'yyyy-mm-dd hh24:mi')) as create_date,
                       max(spb.status) status,
                       max(spb.payment_status) payment_status,
                       max(spb.memo) memo,
                       0 as diff_count,
                       nvl(sum(spbm.weight), 0) as total_weight,
                       (select sum(tt.payment_amount)
                          from t_service_provider_pay_item tt
                         where tt.bill_num = spb.bill_num
                         group by tt.bill_num) payment_amount
                  from t_service_provider_bill spb, t_service_provider sp, t_service_provider_bill_merged spbm
                 where sp.id = spb.service_provider_id
                   and spb.id = spbm.bill_id 
                   group by spb.id,spb.bill_num)pp where 1=1 {cond}";

                // ConvertSql receives the current window bounds along with the query. An empty
                // result skips the load entirely, and IsLoading is left untouched.
                sql = SqlUtils.ConvertSql(sql, PageArgument.RowsStart, PageArgument.RowsEnd);

                if (!string.IsNullOrEmpty(sql))
                {
                    // DoWork runs off the UI thread. RunWorkerCompleted is raised on the thread
                    // that started the worker, which lets the completion handler touch the bound
                    // DataTable.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The table is cleared on the UI thread before the new query runs,
                            // so the grid is empty while a reload is in progress.
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            }
                            IsLoading = true;
                            // If the query throws, the message is shown and e.Result stays null,
                            // which the completion handler treats as "no data".
                            DataTable dataTable = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // A null result skips both the table update and the totals, but IsLoading
                        // is still reset after this block.
                        DataTable dataTable = (DataTable)e.Result;
                        if (dataTable != null)
                        {
                            if (type == "1")
                            {
                                DataTable = dataTable;
                            }
                            if (type == "2")
                            {
                                // Rows are appended by column position through ItemArray. This
                                // depends on the new window having the same column layout as the
                                // loaded table, which holds because both come from the same query
                                // text.
                                foreach (DataRow row in dataTable.Rows)
                                {
                                    DataTable.Rows.Add(row.ItemArray);
                                }
                            }
                            // The totals cover every accumulated row, not just the latest window.
                            TotalCount = DataTable.Rows.Count;
                            TotalFee = DataTable.Compute("sum(amount)", "true").ToString();
                            TotalWeight = DataTable.Compute("sum(total_weight)", "true").ToString();
                        }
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
        /// 更新列表中某项
        /// </summary>
        private void UpdateRow(int? id)
        {
            // Refreshes a single grid row after an edit dialog closes, without reloading the whole
            // list. A null id does nothing.
            if (!id.HasValue)
            {
                return;
            }
            else
            {
                // Repeats the list query but restricts it to this bill's id and ignores the
                // screen's filters, so the row is refreshed even if it no longer matches them.
                string sql = $@"
                               select * from (select i.*, rownum rn from (SELECT * FROM (select spb.id,
                       decode(max(spb.type),1,'小包成本',2,'总包成本')service_provider_type,
                       max(spb.service_provider_id) service_provider_id,
                       max(sp.name) as service_provider_name,
                       spb.bill_num,
                       max(spb.amount) amount,
                       max(spb.order_count) order_count,
                       max(spb.original_amount) original_amount,
                       max(spb.currency) currency,
                       max(spb.exchange_rate) exchange_rate,
                       max(spb.create_user) create_user,
                       max(to_char(spb.create_date, 'yyyy-mm-dd hh24:mi')) as create_date,
                       max(spb.status) status,
                       max(spb.payment_status) payment_status,
                       max(spb.memo) memo,
                       sum(case when spbi.diff_weight != 0 then 1 else 0 end) as diff_count,
                       nvl(sum(spbi.service_provider_weight), 0) as total_weight,
                       (select sum(tt.payment_amount)
                          from t_service_provider_pay_item tt
                         where tt.bill_num = spb.bill_num
                         group by tt.bill_num) payment_amount
                  from t_service_provider_bill spb, t_service_provider sp, t_service_provider_bill_item spbi
                 where sp.id = spb.service_provider_id
                   and spb.id = spbi.bill_id 
                   group by spb.id,spb.bill_num
                union all
                 select spb.id,
                       decode(max(spb.type),1,'小包成本',2,'总包成本')service_provider_type,
                       max(spb.service_provider_id) service_provider_id,
                       max(sp.name) as service_provider_name,
                       spb.bill_num,
                       max(spb.amount) amount,
                       max(spb.order_count) order_count,
                       max(spb.original_amount) original_amount,
                       max(spb.currency) currency,
                       max(spb.exchange_rate) exchange_rate,
                       max(spb.create_user) create_user,
                       max(to_char(spb.create_date, 'yyyy-mm-dd hh24:mi')) as create_date,
                       max(spb.status) status,
                       max(spb.payment_status) payment_status,
                       max(spb.memo) memo,
                       0 as diff_count,
                       nvl(sum(spbm.weight), 0) as total_weight,
                       (select sum(tt.payment_amount)
                          from t_service_provider_pay_item tt
                         where tt.bill_num = spb.bill_num
                         group by tt.bill_num) payment_amount
                  from t_service_provider_bill spb, t_service_provider sp, t_service_provider_bill_merged spbm
                 where sp.id = spb.service_provider_id
                   and spb.id = spbm.bill_id 
                   group by spb.id,spb.bill_num)pp where 1=1 and pp.id={id}) i where rownum <= 5000) where RN >0
                                    ";

                DataTable dataTable = DataTable.Clone();
                // This replaces the cloned table from the line above. The refreshed row arrives
                // with IsSelected false, so the edited bill shows unticked.
                dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                // Only the first returned row is used. If none comes back, Rows[0] throws; since
                // this method has no catch of its own, the exception reaches the caller's handler
                // in Update.
                DataRow row = dataTable?.Rows[0];
                // Every grid row with this ID is overwritten with the first returned row. A bill
                // that has both item and merged rows appears twice through UNION ALL, and both
                // copies get the values of the first result.
                DataTable.Select($"[ID] = {id}").ToList().ForEach(r => { r.ItemArray = row.ItemArray; });
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            // Opens the modal bill-type picker. The list is not reloaded afterwards, so new bills
            // appear only after the next query.
            try
            {
                SelectServiceProviderBillTypeWindow dialog = new SelectServiceProviderBillTypeWindow();
                dialog.ShowDialog();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Update()
        {
            // Edits the grid's current Row rather than the ticked rows. With no current row, the
            // user is prompted to pick data.
            int? id = null;
            string type = null;
            if (Row != null)
            {
                id = Row["ID"].Convert<int?>();
                type = Row["SERVICE_PROVIDER_TYPE"].Convert<string>();
                try
                {
                    // The compared text is the label the query's decode gives to bill type 2.
                    // Every other label, including type 1's, opens the other import window.
                    if (type == "总包成本")
                    {
                        TotalCostImportWindow window = new TotalCostImportWindow();
                        (window.DataContext as TotalCostImportViewModel).Id = id;
                        // Only a true dialog result refreshes the row; Cancel or closing the
                        // window leaves the grid untouched.
                        if (window.ShowDialog() == true)
                        {
                            UpdateRow(id);
                        }
                    }
                    else
                    {
                        // The same window ImportWindow uses, but with Id set so that it edits the
                        // existing bill rather than importing a new one.
                        ServiceProviderBillImportWindow window = new ServiceProviderBillImportWindow();
                        (window.DataContext as ServiceProviderBillImportWindowViewModel).Id = id;
                        if (window.ShowDialog() == true)
                        {
                            UpdateRow(id);
                        }
                    }

                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            // Deletes the ticked bills on the server, then reloads the list.
            try
            {
                //选中的数据
                List<string> list = DataTable.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();

                if (list.Count > 0)
                {
                    // One confirmation covers the whole selection.
                    MessageBoxResult ret = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (ret == MessageBoxResult.OK)
                    {
                        List<object> parameters = new List<object>();

                        foreach(var a in list)
                        {
                            // Each ID becomes its own object. Ticked IDs "12" and "15" serialize
                            // to [{"id":12},{"id":15}].
                            Dictionary<string, long> s = new Dictionary<string, long>();
                            s.Add("id", long.Parse(a.ToString()));
                            parameters.Add(s);
                        }

                        string str = Newtonsoft.Json.JsonConvert.SerializeObject(parameters);

                        // As in ManualModStatus, only a Status of "success" counts; any other
                        // status shows the server's Message.
                        var result = DataRequest.Post<int?>("/serviceProviderBill/delete", str, 300000, true);

                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.DeleteSuccess"));
                            // Reloads from the first window so that the deleted bills and their
                            // totals are gone.
                            Query("1");
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 打开导入Execl窗口
        /// </summary>
        public void ImportWindow()
        {
            // Opens the import window without an Id, so it starts a new import; the list reloads
            // only when the dialog returns true.
            try
            {
                ServiceProviderBillImportWindow window = new ServiceProviderBillImportWindow();
                bool? ret = window.ShowDialog();
                if (ret == true)
                {
                    Query("1");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        private void Export()
        {
            // Exports the rows currently in the grid, including any trimmed by the remove and keep
            // commands, rather than re-querying the server.
            try
            {
                // A table with no columns has never been loaded, so the user is told data is
                // required.
                if (DataTable == null || DataTable.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }

                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BillName"), "BILL_NUM"));
                // PAYMENT_STATUS is stored as a code; each value goes through ResourceUtils.Status
                // under "PaymentStatus" to get display text for the export.
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "PAYMENT_STATUS", value => ResourceUtils.Status("PaymentStatus", value)));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalBillWeight"), "TOTAL_WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalBills"), "ORDER_COUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TheTotalAmountOfTheBill"), "AMOUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.AmountOfPaid"), "PAYMENT_AMOUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.DifferenceTicket"), "DIFF_COUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                // The export window's view model is given the DataTable object that this view
                // model holds at this moment, along with the column map and a title.
                ExportWindow window = new ExportWindow();
                (window.DataContext as ExportViewModel).DataSouce = DataTable;
                (window.DataContext as ExportViewModel).Columns = columns;
                (window.DataContext as ExportViewModel).Name = Language.Get("Lang.ServiceProviderBill");
                // Show rather than ShowDialog, so the window opens without blocking the bill grid.
                window.Show();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
