/*
 * Backs a WPF page that lists replenishment charges, filters them, and acts on the rows checked in
 * the grid. Query builds an Oracle-style condition fragment with positional ? parameters from the
 * bound filter properties. It inserts that fragment into BaseSql and runs the request on a
 * BackgroundWorker, either replacing DataList for a new search or appending rows for the next
 * block. Add, Menu and the selection commands read the IsSelected column of DataList and post
 * changes to server endpoints. Afterwards they refresh either the whole list through Query or
 * single rows through UpdateRow. DataList, TotalCount and the PageArgument row window are the
 * state these methods pass between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Window = System.Windows.Window;

using System.Text.RegularExpressions;
using Primary.Views.OM;
using Primary.Views.WIN;

namespace Primary.ViewModels.OM
{
    /// <summary>
    /// Every bound setter raises PropertyChanged through Prism's NotificationObject, so assigning a
    /// different DataTable to DataList is what makes the grid show new content.
    /// </summary>
    class ReplenishmentPageViewModel:NotificationObject
    {
        /// <summary>
        /// Number of rows currently held in DataList, set after each load; it counts local rows,
        /// not a server-side total.
        /// </summary>
        private int _totalCount = 0;

        private string _settlementMode;
        /// <summary>
        /// SQL template with one {0} slot for extra conditions; every fragment placed there must
        /// begin with and so that it extends the existing WHERE clause.
        /// </summary>
        private string BaseSql;
        private string _clientName;
        private Visibility _menuVisible;
        private string _createUser;
        private string _managerment;
        private string _customerServicel;
        private string _setterName;
        private string _replenishmentType;
        /// <summary>
        /// Null means any status; 100 selects charges that have no bill, matching the
        /// nvl(tc.status, 100) default in BaseSql.
        /// </summary>
        private int? _billStatus;
        private string _waybillNumber;
        private DateTime? _beginDate;
        private DateTime? _endDate;
        /// <summary>
        /// Size of the first block: Query with type 1 copies it into PageArgument.RowsStart.
        /// </summary>
        private int _pageCount = 5000;
        private bool? _isLoading = false;
        private DataTable _dataList;
        private DataRowView _row;

        /// <summary>
        /// 查询事件处理
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }
        /// <summary>
        /// 查询事件处理
        /// </summary>
        public Action<string> SearchAction { get; set; }
        /// <summary>
        /// 菜单事件处理
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }
        /// <summary>
        /// 生成账单事件处理
        /// </summary>
        public DelegateCommand AddCommand { get; private set; }
        /// <summary>
        /// 刷新事件处理
        /// </summary>
        public DelegateCommand RefreshCommand { get; set; }

        /// <summary>
        /// 客户事件处理
        /// </summary>
        public DelegateCommand ClientCommand { get; set; }

        //删除本页选中项
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        //仅保留本页选中项
        public DelegateCommand KeepSelectedItemCommand { get; private set; }


        /// <summary>
        /// 结算方式
        /// </summary>
        public String SettlementMode
        {
            get { return _settlementMode; }
            set
            {
                _settlementMode = value;
                RaisePropertyChanged("SettlementMode");
            }
        }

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
        /// Menu菜单
        /// </summary>
        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set
            {
                _menuVisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }
        /// <summary>
        /// 创建人
        /// </summary>
        public string CreateUser
        {
            get { return _createUser; }
            set
            {
                _createUser = value;
                RaisePropertyChanged("CreateUser");
            }
        }
        /// <summary>
        /// 业务经理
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

        /// <summary>
        /// 客服
        /// </summary>
        public string CustomerServicel
        {
            get { return _customerServicel; }
            set
            {
                _customerServicel = value;
                RaisePropertyChanged("CustomerServicel");
            }
        }

        /// <summary>
        /// 结算人
        /// </summary>
        public string SetterName
        {
            get { return _setterName; }
            set
            {
                _setterName = value;
                RaisePropertyChanged("SetterName");
            }
        }

        /// <summary>
        /// 补款类型
        /// </summary>
        public string ReplenishmentType
        {
            get { return _replenishmentType; }
            set
            {
                _replenishmentType = value;
                RaisePropertyChanged("ReplenishmentType");
            }
        }

        /// <summary>
        /// 账单状态
        /// </summary>
        public int? BillStatus
        {
            get { return _billStatus; }
            set
            {
                _billStatus = value;
                RaisePropertyChanged("BillStatus");
            }
        }

        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }



        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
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
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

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
        /// Query and Search set this to true while a request runs and back to false when it
        /// completes.
        /// </summary>
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Builds the commands and the SQL template only; no data is loaded here, so the grid stays
        /// empty until a query or refresh runs.
        /// </summary>
        public ReplenishmentPageViewModel()
        {
           
            //运营菜单权限
            if (Core.Proxy.UserPermition.HasPermition("W_ClientBill"))
            {
                 // Users holding the W_ClientBill permission see the operations menu; for everyone
                 // else it is collapsed.
                 MenuVisible = Visibility.Visible;
            }
            else
            {
                 MenuVisible = Visibility.Collapsed;
            }

            QueryCommand = new DelegateCommand<string>(Query);
            SearchAction = Search;
            AddCommand = new DelegateCommand(Add);
            MenuCommand = new DelegateCommand<string>(Menu);
            ClientCommand = new DelegateCommand(Client);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            RefreshCommand = new DelegateCommand(Refresh);
            // Starting at the localized none text means Query skips the type filter until the user
            // picks a real type.
            ReplenishmentType = Core.Proxy.Language.Get("Lang.None");

            // Joins each charge to its client, skipping clients whose feature is test in any
            // letter case, and to the organization name of the creator's account. The (+) outer
            // joins keep charges that have no order or no type 2 bill item, leaving bill_status
            // null and bill at 100. Newest charges come first.
            BaseSql = @"select distinct( t.id) id,
                                   o.id order_id,
                                   t.client_id,
                                   c.name         client_name,
                                   c.service_user_name,
                                   c.settler_name,
                                   c.settlement_mode,
                                   t.waybill_num,
                                   t.amount,
                                   t.type,
                                   t.manager_name,
                                   t.description,
                                   t.status,
                                   t.create_user,
                                   t.create_date,
                                   t.modify_user,
                                   t.weight,
                                   t.modify_date,
                                   s.name sitename,
                                   tc.status bill_status,
                                   nvl(tc.status, 100) bill
                              from t_charge t,
                                   t_order o,
                                   (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c,
                                    (select o.name,u.account from t_user u,
                                     t_organization o where u.organization_id=o.id) s,
                                   (select bt.charge_id,b.status, bt.waybill_num
                                      from t_client_bill b, t_client_bill_item bt
                                     where b.id = bt.bill_id and bt.type=2) tc
                             where t.client_id = c.id
                            and t.create_user=s.account
                                and t.id = tc.charge_id(+)
                                and t.waybill_num=o.waybill_num(+) {0}
                             order by t.create_date desc";
        }


        //条件查询语句
        private void Query(string type)
        {
            // type selects the paging mode: 1 starts a new search from the first block, 2 fetches
            // the next block and appends it, and any other value reuses the current PageArgument
            // window.
            try
            {
                // Each ? is positional, so values must be added in the same order as their
                // conditions are appended; adding one without the other would shift every later
                // value.
                List<object> parameters = new List<object>();
                var sqlcondition = "";
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The client name is matched case-insensitively by upper-casing both sides, so
                    // abc becomes %ABC%. The other text filters below keep the user's case.
                    parameters.Add("%" + ClientName.ToUpper() + "%");
                    sqlcondition += "and upper(c.name) like ?";
                }
                if (!string.IsNullOrEmpty(CreateUser))
                {
                    parameters.Add("%" + CreateUser + "%");
                    sqlcondition += "and  t.create_user like ?";
                }
                if (!string.IsNullOrEmpty(Managerment))
                {
                    parameters.Add("%" + Managerment + "%");
                    sqlcondition += " and t.manager_name like ?";
                }
                if (!string.IsNullOrEmpty(CustomerServicel))
                {
                    parameters.Add("%" + CustomerServicel + "%");
                    sqlcondition += " and c.service_user_name like ?";
                }
                if (!string.IsNullOrEmpty(SetterName))
                {
                    parameters.Add("%" + SetterName + "%");
                    sqlcondition += " and c.settler_name like ?";
                }
                if (!string.IsNullOrEmpty(SettlementMode))
                {
                    // Settlement mode is an exact match, not a like pattern.
                    parameters.Add(SettlementMode);
                    sqlcondition += string.Format(" and c.settlement_mode=?");
                }

                // An empty type or one equal to the localized "none" text (the first choice,
                // selected when the page opens) means no filter.
                if (!string.IsNullOrEmpty(ReplenishmentType) && ReplenishmentType != Core.Proxy.Language.Get("Lang.None"))
                {
                    parameters.Add(ReplenishmentType);
                    sqlcondition += " and t.type = ?";
                }
                if (BillStatus != null)
                {
                    // 100 is not a stored bill status; it marks charges with no bill item, so it
                    // becomes an is null test and adds no parameter.
                    if (BillStatus == 100)
                    {
                        sqlcondition += " and tc.status is null";
                    }
                    else
                    {
                        parameters.Add(BillStatus);
                        sqlcondition += " and tc.status = ?";
                    }

                }

                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // Waybill numbers may be separated by any whitespace, so 'A1  B2\nC3' yields
                    // three values and the fragment in (?,?,?). Trimming first avoids an empty
                    // leading element that would add a blank value.
                    string[] waybilllist = Regex.Split(WaybillNumber.Trim(), @"[\s]+");

                    string waybilllist1 = "";
                    foreach (string singlewaybill in waybilllist)
                    {
                        parameters.Add(singlewaybill);
                        waybilllist1 += ",?";
                    }
                    // Substring(1) drops the leading comma of the placeholder list.
                    // IsNullOrWhiteSpace above guarantees at least one value, so the list is never
                    // empty.
                    sqlcondition += string.Format("and t.waybill_num in ({0})", waybilllist1.Substring(1));
                }
                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd, such as 1 May 2020
                    // becoming "2020-05-01", for to_date(?,'yyyy-MM-dd').
                    var date = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(date);
                    sqlcondition += " and trunc(t .create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    // Same formatting as the begin date; trunc on both sides keeps the end day
                    // inclusive, so charges created at any time on EndDate still match.
                    var date = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(date);
                    sqlcondition += " and trunc(t .create_date)<=to_date(?,'yyyy-MM-dd')";
                }
                if (type == "1")
                {
                    // A new search resets the window: RowsStart becomes PageCount (5000 by
                    // default) and RowsEnd becomes 0.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    // For the next block, the old RowsStart becomes RowsEnd and RowsStart grows by
                    // a fixed 5000, so 5000/0 moves to 10000/5000. PageCount is not used for this
                    // step.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }

                // The window is read here on the calling thread, so the worker runs exactly the
                // statement built from the values computed above.
                var sql = SqlUtils.ConvertSql(string.Format(BaseSql, sqlcondition), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sql))
                {
                    // A new worker is made on each call and nothing cancels an earlier one, so
                    // completion handlers run in the order the requests finish.
                    var BackgroundData = new BackgroundWorker();
                    BackgroundData.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // Clearing runs on the UI thread, since the grid may still be
                                // bound to the same table.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // parameters is captured by the lambda and is not changed after
                            // RunWorkerAsync, so the worker reads the finished list.
                            var result = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            // The error is shown from the worker thread, and e.Result stays unset.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    //worker完成操作时的代码；不能访问不同线程的东西（就是子线程创建的窗体,使用RunWorkerCompletedEventArgs参数）     
                    BackgroundData.RunWorkerCompleted += (sender, e) =>
                    {
                        // If DoWork failed, e.Result stays null, so the current table is kept and
                        // the count is read from it. Rows loaded before any table is set start it.
                        var result = (DataTable)e.Result;
                        if (result != null)
                        {
                            if (type == "1" || DataList == null)
                            {
                                DataList = result;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow dr in result.Rows)
                                {
                                    // Rows are copied by ItemArray because a DataRow that belongs
                                    // to result cannot be added to another table directly.
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }

                        }
                        // After an append this counts every loaded block, so 5000 plus 1200 gives
                        // 6200.
                        TotalCount = DataList?.Rows.Count ?? 0;
                        IsLoading = false;
                    };

                    BackgroundData.RunWorkerAsync();//调用DoWork
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //模糊查询
        public void Search(string str)
        {
            // Reached through SearchAction; an empty string runs a new full query with the current
            // filters instead.
            if (string.IsNullOrEmpty(str))
            {
                Query("1");
            }
            else
            {
                try
                {
                    // A non-empty string is an exact waybill match that ignores every other filter
                    // property.
                    var sqlcondition = "and t.waybill_num=?";
                    List<object> parameters = new List<object>();
                    parameters.Add(str);

                    // The statement is used as formatted, without the SqlUtils.ConvertSql step and
                    // the PageArgument window that Query applies.
                    var sql = string.Format(BaseSql, sqlcondition);
                    if (!string.IsNullOrEmpty(sql))
                    {
                        var BackgroundData = new BackgroundWorker();
                        BackgroundData.DoWork += (sender, e) =>
                        {
                            try
                            {
                                // Unlike Query, the table is cleared on every search before the
                                // request is made.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                                IsLoading = true;
                                var result = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                                e.Result = result;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        };
                        //worker完成操作时的代码；不能访问不同线程的东西（就是子线程创建的窗体,使用RunWorkerCompletedEventArgs参数）     
                        BackgroundData.RunWorkerCompleted += (sender, e) =>
                        {
                            // As in Query, a failed request leaves e.Result null, and the
                            // current table is kept.
                            if (!(e.Result is DataTable))
                            {
                                IsLoading = false;
                                return;
                            }
                            // Replaces the table, so a later type 2 Query appends its rows to
                            // these search results.
                            DataList = (DataTable)e.Result;
                            TotalCount = DataList.Rows.Count;
                            IsLoading = false;
                        };

                        BackgroundData.RunWorkerAsync();//调用DoWork

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }



        //生成账单
        public void Add()
        {
            try
            {
                // Rows are chosen by the IsSelected column; bool.Parse throws on text other than
                // True or False, and that error ends in the catch below.
                List<DataRow> rows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows.Count > 0)
                {
                    // A bill belongs to one client, so a selection that spans several CLIENT_ID
                    // values is refused before any confirmation.
                    var custumercount = rows.GroupBy(c => c["CLIENT_ID"].ToString()).Count();
                    if (custumercount > 1)
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheOneUser"));
                        return;
                    }
                    MessageBoxResult drs = MessageBox.Show(Core.Proxy.Language.Get("Lang.AddBillSelected", "Lang.Order"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (drs == MessageBoxResult.OK)
                    {
                        var client = rows[0]["CLIENT_ID"];
                        var chargeids = "";
                        foreach (var row in rows)
                        {
                            // IDs are joined with commas, so rows 12 and 15 give ',12,15', which
                            // the Substring below trims to '12,15'.
                            chargeids += "," + (row["ID"]?.ToString());
                        }
                        if (!string.IsNullOrEmpty(chargeids))
                            chargeids = chargeids.Substring(1);

                        // billBegin and billEnd both take the local time at the moment of the
                        // call, formatted by GetTimeStamp; billMode is sent as 1.
                        var queryParam = new
                        {
                            clientid = client,
                            billBegin = GetTimeStamp(),
                            billEnd = GetTimeStamp(),
                            billMode = 1,
                            chargeIds = chargeids
                        };
                        var str = Newtonsoft.Json.JsonConvert.SerializeObject(queryParam);

                        // The post runs on the calling thread, so the page waits for the server's
                        // answer.
                        var result = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill", str, 300000, true);
                        if (result.Status == "success")
                        {
                            Toast.Show(Core.Proxy.Language.Get("Lang.GenerateBillSuccess"));
                            foreach (var dr in rows)
                            {
                                // Each billed row is reread from the database so that its bill
                                // status columns show the new bill without reloading the whole
                                // list.
                                UpdateRow(int.Parse(dr["ID"].ToString()));
                            }
                        }
                        else
                        {
                            MessageBox.Show(Core.Proxy.Language.Get("Lang.GenerateBillFail") + " " + result.Message);
                        }
                    }

                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //增删改
        private void Menu(string aOperType)
        {
            // aOperType comes from the view's command parameter; only Add, Mod, Del and Import are
            // handled, and any other value does nothing.
            if (aOperType.Equals("Add"))
            {
                try
                {
                    // OperType Add tells the dialog's ReplenishmentAddWindowViewModel to create a
                    // new charge rather than edit a row.
                    ReplenishmentAddWindow personPickupAddWindow = new ReplenishmentAddWindow();
                    (personPickupAddWindow.DataContext as ReplenishmentAddWindowViewModel).OperType = "Add";
                    personPickupAddWindow.ShowDialog();
                    bool? result = personPickupAddWindow.DialogResult;
                    if (result == true)
                    {
                        // A new charge can land anywhere in the create_date order, so the whole
                        // list is reloaded from the first block.
                        Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("Mod"))
            {
                DataTable search = DataList;
                // Editing needs exactly one checked row. The dialog is given that checked row, and
                // the refresh after saving uses its ID.
                List<string> rows = search?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (rows == null || rows.Count != 1)
                {
                    MessageBox.Show(Core.Proxy.Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }

                try
                {
                    ReplenishmentAddWindow form = new ReplenishmentAddWindow();
                    (form.DataContext as ReplenishmentAddWindowViewModel).Row = search.AsEnumerable().First(i => bool.Parse(i["IsSelected"].ToString()));
                    (form.DataContext as ReplenishmentAddWindowViewModel).OperType = "Mod";
                    form.ShowDialog();
                    bool? result = form.DialogResult;
                    if (result == true)
                    {
                        // Only the edited row is reread, which keeps the other loaded blocks and
                        // the user's place in the grid.
                        UpdateRow(Core.Proxy.Converter.Convert<int?>(rows[0]));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("Del"))
            {
                // item is a lazy query, so Count() and the foreach below each evaluate it again
                // over DataList.
                var item = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (item != null && item.Count() > 0)
                {
                    MessageBoxResult drs = MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.ConfirmDelete"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (drs == MessageBoxResult.OK)
                    {
                        try
                        {
                            var idlist = new List<object>();
                            // Rows are collected first so they can be removed after the loop
                            // rather than while item is being enumerated.
                            var delrolist = new List<DataRow>();
                            foreach (var dr in item)
                            {
                                Dictionary<string, int> idDic = new Dictionary<string, int>();
                                idDic.Add("id", int.Parse(dr["ID"].ToString()));
                                idlist.Add(idDic);
                                delrolist.Add(dr);
                            }
                            // Serializes to a JSON array of objects, such as
                            // [{"id":12},{"id":15}].
                            var deletestr = Newtonsoft.Json.JsonConvert.SerializeObject(idlist);
                            var result = Core.Proxy.DataRequest.Post<int?>("/charge/delete", deletestr, 300000, true);
                            if (result.Status == "success")
                            {
                                Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                foreach (var dr in delrolist)
                                {
                                    DataList.Rows.Remove(dr);
                                }
                                // Rebuilding the table from its default view and reassigning
                                // DataList raises PropertyChanged, so the grid rebinds to the
                                // reduced table.
                                DataList = DataList.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            if (aOperType.Equals("Import"))
            {
                try
                {
                    // The list is reloaded after the import window closes, whatever result the
                    // window returned.
                    ReplenshImportWindow importWindow = new ReplenshImportWindow();
                    importWindow.ShowDialog();
                    Query("1");
                }
                catch (Exception e)
                {
                    // Unlike the other branches, which show a message, import errors are written
                    // to the console and rethrown.
                    Console.WriteLine(e);
                    throw;
                }
            }


        }

        public void Client()
        {
            // Only the ClientName filter is set here; no query runs until the user searches.
            ClientSelectWindow personPickupAddWindow = new ClientSelectWindow();
            bool? result = personPickupAddWindow.ShowDialog();
            if (result == true)
            {
                ClientName = personPickupAddWindow.ClientName;
            }
        }

        //刷新datatable中的某一行数据
        private void UpdateRow(int? id)
        {
            // A null id leaves the table unchanged.
            if (id == null)
            {
                return;
            }
            var condition = string.Format(" and t.id = {0}", id);
            var sql = string.Format(BaseSql, condition);
            DataTable dt = Core.Proxy.DataRequest.Query(sql, true);
            DataRow newRow = dt?.Rows[0];
            // The fetched values are copied into a new array, and that array is assigned to every
            // row in DataList whose ID matches.
            var value = new Object[newRow.ItemArray.Length];
            for (int i = 0; i < newRow.ItemArray.Length; i++)
            {
                value[i] = newRow.ItemArray[i];
            }
            // Select takes a DataTable filter expression; the bracketed [ID] names the column
            // called ID.
            DataList.Select($"[ID] = {id}").ToList().ForEach(r =>
            {
                r.ItemArray = value;
            });
        }

        private void Refresh()
        {
            // Refreshing drops the loaded blocks and reloads from the first one, using the current
            // filters.
            Query("1");
        }
        private static string GetTimeStamp()
        {
            // Local time in the form sent as billBegin and billEnd, such as 2020-05-01 14:30:00.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        //删除本页选中项
        public void RemoveSelectedItem()
        {
            try
            {
                // Removes checked rows from the loaded table only; nothing is sent to the server,
                // and the next query brings these rows back.
                if (DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                List<DataRow> yxs = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow dr in yxs)
                {
                    // The list was built before this loop, so rows are not removed while the query
                    // enumerates the table. The table object stays the same, so the grid sees the
                    // row removals and DataList is not replaced.
                    DataList.Rows.Remove(dr);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        //仅保留本页选中项
        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                List<DataRow> yxs = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable tableNew = new DataTable();
                // Clone copies the columns and constraints but no rows, so the new table keeps the
                // same layout as the loaded one.
                tableNew = DataList.Clone();

                foreach (DataRow dr in yxs)
                {
                    tableNew.Rows.Add(dr.ItemArray);
                }
                // Assigning the new table raises PropertyChanged; like RemoveSelectedItem, this
                // changes only the local list.
                DataList = tableNew;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
