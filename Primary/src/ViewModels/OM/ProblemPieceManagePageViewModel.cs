/*
 * Drives the problem-piece list page. Loaded fills Cond with the searchable fields. QueryCommand
 * builds a WHERE clause with ? placeholders and a matching parameter list from the filter
 * properties, sets the paging window in PageArgument and runs the query on a BackgroundWorker. It
 * then either replaces DataList or appends to it. MenuCommand dispatches the toolbar actions: add
 * reloads the whole list, edit opens the detail window for the single ticked row and refreshes it
 * through UpdateRow, delete posts the ticked IDs and removes those rows locally, and the snapshot
 * action shows the current Row's SNAPSHOT text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models;
using System.ComponentModel;
using Primary.Utils;
using Primary.Views.CM;
using Primary.Views.OM;
using Newtonsoft.Json;

namespace Primary.ViewModels.OM
{
    internal class ProblemPieceManagePageViewModel : NotificationObject
    {
        /// <summary>
        /// 说明:包含元数据基本信息SQL检索
        /// </summary>
        string BaseSql;

        /// <summary>
        /// 检索条件
        /// </summary>
        List<StringEntry> _Cond;
        /// <summary>
        /// 运单数量
        /// </summary>
        int _totalCount = 0;
        /// <summary>
        /// Condition
        /// </summary>
        string _Condition;
        /// <summary>
        /// Key
        /// </summary>
        string _key;
        /// <summary>
        /// datatable
        /// </summary>
        DataTable _dataList;
        /// <summary>
        /// 行
        /// </summary>
        DataRowView _row;

        /// <summary>
        /// 选中元素下标
        /// </summary>
        int? _selectedIndex;
        /// <summary>
        /// 单号检索类型
        /// </summary>
        int _numberType;
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? _startTime;
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? _endTime;
        /// <summary>
        /// 进仓地
        /// </summary>
        string _inSite;
        /// <summary>
        /// 显示数量
        /// </summary>
        int _pageCount = 5000;
        /// <summary>
        /// 单号
        /// </summary>
        string _Number;
        /// <summary>
        /// 责任人
        /// </summary>
        string _managerment;
        /// <summary>
        /// 客服人员
        /// </summary>
        string _customerService1;
        /// <summary>
        /// 加载状态
        /// </summary>
        bool? _isLoading = false;
        /// <summary>
        /// 权限菜单
        /// </summary>
        MenuPermition _permition = new MenuPermition();

        /// <summary>
        /// 进入加载
        /// </summary>
        public DelegateCommand LoadedCommand { get; set; }
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        /// <summary>
        /// 菜单
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }

        /// <summary>
        /// Each entry is built from a localized label and a column expression such as t.STATUS;
        /// rebuilt by Loaded.
        /// </summary>
        public List<StringEntry> Cond
        {
            set
            {
                _Cond = value;
                this.RaisePropertyChanged("Cond");
            }
            get { return _Cond; }

        }
        /// <summary>
        /// Written into the SQL text as it stands, as the column compared with Key; Key itself is
        /// bound as a parameter.
        /// </summary>
        public string Condition
        {
            set
            {
                _Condition = value;
                this.RaisePropertyChanged("Condition");
            }
            get { return _Condition; }
        }

        /// <summary>
        /// An empty or whitespace-only Key adds no field filter at all.
        /// </summary>
        public string Key
        {
            set
            {
                _key = value;
                this.RaisePropertyChanged("Key");
            }
            get { return _key; }
        }
        /// <summary>
        /// Total
        /// </summary>
        public int TotalCount
        {
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
            get { return _totalCount; }
        }
        /// <summary>
        /// Replaced as a whole by a full query or a deletion, and extended in place by a next-page
        /// query. Menu reads an IsSelected column from these rows with bool.Parse to find ticked
        /// rows.
        /// </summary>
        public DataTable DataList
        {
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
            get { return _dataList; }
        }
        /// <summary>
        /// The grid's current row, used only by the snapshot action; edit and delete work on ticked
        /// rows instead.
        /// </summary>
        public DataRowView Row
        {
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
            get { return _row; }
        }
        public int? SelectedIndex
        {
            set
            {
                _selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
            get { return _selectedIndex; }
        }


        /// <summary>
        /// Chooses which column Number is matched against in Query: 0 waybill_num, 1 transfer_num,
        /// 2 waybill_num, transfer_num and refer_num together, 3 refer_num, 4 customs_num. Any
        /// other value ignores Number.
        /// </summary>
        public int NumberType
        {
            set
            {
                _numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
            get { return _numberType; }
        }

        /// <summary>
        /// Set true inside the worker and false in its completion handler, including when no table
        /// came back.
        /// </summary>
        public bool? IsLoading
        {
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
            get { return _isLoading; }
        }
        /// <summary>
        /// Replacing the whole object raises PropertyChanged for Permition, and each of its
        /// Visibility properties also raises its own change, so bindings update either way.
        /// </summary>
        public MenuPermition Permition
        {
            set
            {
                _permition = value;
                this.RaisePropertyChanged("Permition");
            }
            get { return _permition; }
        }

        /// <summary>
        /// Only the date part is used: Query formats it as yyyy-MM-dd and compares it with the
        /// truncated create_date.
        /// </summary>
        public DateTime? StartTime
        {
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
            get { return _startTime; }
        }

        public DateTime? EndTime
        {
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
            get { return _endTime; }
        }
        public string InSite
        {
            set
            {
                _inSite = value;
                this.RaisePropertyChanged("InSite");
            }
            get { return _inSite; }
        }

        /// <summary>
        /// Passed as the first paging value on a full query; the next-page step in Query is a fixed
        /// 5000 whatever this holds.
        /// </summary>
        public int PageCount
        {
            set
            {
                _pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
            get { return _pageCount; }
        }

        /// <summary>
        /// Multi-line text, one number per line; Query trims each line, skips blanks and may
        /// replace a line with the number-rule result.
        /// </summary>
        public string Number
        {
            set
            {
                _Number = value;
                this.RaisePropertyChanged("Number");
            }
            get { return _Number; }
        }

        /// <summary>
        /// Matched as a substring of the client's manager_name.
        /// </summary>
        public string Managerment
        {
            set
            {
                _managerment = value;
                this.RaisePropertyChanged("Managerment");
            }
            get { return _managerment; }
        }

        /// <summary>
        /// Matched as a substring of the client's service_user_name.
        /// </summary>
        public string CustomerService1
        {
            set
            {
                _customerService1 = value;
                this.RaisePropertyChanged("CustomerService1");
            }
            get { return _customerService1; }
        }


        /// <summary>
        /// BaseSql has two format slots: {0} takes an extra condition and {1} follows it. UpdateRow
        /// fills {0} with the ID test and {1} with an empty string.
        /// </summary>
        public ProblemPieceManagePageViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Loaded);
            this.QueryCommand = new DelegateCommand<string>(Query);
            this.MenuCommand = new DelegateCommand<string>(Menu);
            // Single-record query used only by UpdateRow. Its column list matches the list
            // query in Query.
            BaseSql = @"
                              select t.id,
                                   t.waybill_num,
                                   t.check_in_site,
                                   t.referer,
                                   t.snapshot,
                                   t.shapshot_time,
                                   t.type,
                                   t.description,
                                   t.status,
                                   t.visibility,
                                   t.amount,
                                   t.create_user,
                                   t.create_date,
                                   t.modify_user,
                                   t.modify_date,
                                   t.memo1,
                                   t.memo2,
                                   t.memo3,
                                   t.memo4,
                                   t.memo5,
                                   t.scale_weight,
                                   t.length,
                                   t.width,
                                   t.height,
                                   c.name,
                                   c.settler_name,
                                   c.manager_name,
                                   c.service_user_name
                              from t_order_abnormal t
                              left join t_order_pre d
                                on t.waybill_num = d.waybill_num
                              left join (select *
                                           from t_client c
                                          where upper(c.feature) != upper('test')
                                             or c.feature is null) c
                                on d.client_id = c.id
                             where 1 = 1 {0} {1}";


        }
        /// <summary>
        /// 加载
        /// </summary>
        private void Loaded()
        {
            // Cond is rebuilt on each load, so it holds the same ten entries every time instead of
            // growing; labels are read in the current language at that moment.
            Cond = new List<StringEntry>();
            Cond.Add(new StringEntry(Language.Get("Lang.Types"), "t.TYPE"));
            Cond.Add(new StringEntry(Language.Get("Lang.State"), "t.STATUS"));
            Cond.Add(new StringEntry(Language.Get("Lang.Description"), "t.DESCRIPTION"));
            Cond.Add(new StringEntry(Language.Get("Lang.Created"), "t.CREATE_USER"));
            Cond.Add(new StringEntry(Language.Get("Lang.ModifiedPerson"), "t.MODIFY_USER"));
            Cond.Add(new StringEntry(Language.Get("Lang.Memo1"), "t.MEMO1"));
            Cond.Add(new StringEntry(Language.Get("Lang.Memo2"), "t.MEMO2"));
            Cond.Add(new StringEntry(Language.Get("Lang.Memo3"), "t.MEMO3"));
            Cond.Add(new StringEntry(Language.Get("Lang.Memo4"), "t.MEMO4"));
            Cond.Add(new StringEntry(Language.Get("Lang.Memo5"), "t.MEMO5"));


        }
        /// <summary>
        /// 菜单
        /// </summary>
        /// <param name="aOperType"></param>
        private void Menu(string aOperType)
        {
            //添加问题件
            if (aOperType.Equals("Add"))
            {
                // The list is fully reloaded after the dialog closes, whatever its result, because
                // Query runs with "1".
                try
                {
                    var addwin = new ProblemPieceAddWindow();
                    addwin.ShowDialog();
                    Query("1");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }
            }
            //编辑问题件
            if (aOperType.Equals("Mod"))
            {
                // Collects the IDs of ticked rows. Editing needs exactly one, so zero, several, or
                // a null DataList all show the same prompt.
                var rows = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (rows == null || rows.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    // The dialog receives the ticked row, and the refresh afterwards uses its
                    // ID.
                    var modwin = new ProblemPieceDetailWindow();
                    //修改窗口VM的值
                    (modwin.DataContext as ProblemPieceDetailWindowViewModel).Row = DataList.AsEnumerable().First(i => bool.Parse(i["IsSelected"].ToString()));

                    // Row is handed over before ShowDialog so the detail view model's Loaded,
                    // which runs when the window loads, can read the record's ID.
                    modwin.ShowDialog();
                    //发送成功检索数据库
                    if (modwin.DialogResult == true)
                    {
                        // Only a true DialogResult, set by the detail window's successful save,
                        // refreshes the row; cancel leaves the grid as it is.
                        UpdateRow(Core.Proxy.Converter.Convert<int?>(rows[0].ToString()));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }
            }
            //删除问题件
            if (aOperType.Equals("Del"))
            {
                // Delete acts on every ticked row; unlike edit, any number above zero is accepted.
                var rows = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows != null && rows.Count > 0)
                {
                    MessageBoxResult flag = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (flag == MessageBoxResult.OK)
                    {
                        try
                        {
                            var aList = new List<object>();
                            var rowsDelete = new List<DataRow>();
                            foreach (DataRow r in rows)
                            {
                                Dictionary<string, int> dic = new Dictionary<string, int>();
                                dic.Add("id", int.Parse(r["ID"].ToString()));
                                aList.Add(dic);
                                rowsDelete.Add(r);
                            }
                            // Each ID becomes a one-key dictionary, so ticked rows with IDs 5 and
                            // 8 serialize to [{"id":5},{"id":8}].
                            var data = JsonConvert.SerializeObject(aList);
                            // Rows are removed locally only after the server reports "success";
                            // otherwise the server's message is appended to the localized failure
                            // text.
                            var result = DataRequest.Post<int?>("/orderAbnormal/delete", data, 300000, true);
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                //删除成功,移除Row
                                foreach (var rd in rowsDelete)
                                {
                                    // rowsDelete holds the same DataRow objects that sit in
                                    // DataList, so Remove takes them out of that table directly.
                                    DataList.Rows.Remove(rd);
                                }

                                // ToTable builds a new table from the view; assigning it raises
                                // PropertyChanged for DataList so the bound grid rebinds.
                                DataList = DataList.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed")+" "+result.Message);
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
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }

            }

            //显示快照
            if (aOperType.Equals("ShowSnapshot"))
            {
                // Uses the grid's current Row, not ticked rows; with no current row nothing opens.
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                else
                {
                    try
                    {
                        // The record's SNAPSHOT text is handed to the snapshot window's view model
                        // before the window is shown.
                        var win = new PreSnapshotWindow();
                        (win.DataContext as PreSnapshotWindowViewModel).SnapShotString = Core.Proxy.Converter.Convert<string>(Row["SNAPSHOT"]);
                        win.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Exception:" + ex.Message);
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// 检索
        /// </summary>
        /// <param name="type"></param>
        private void Query(string type)
        {
            // This try covers building the SQL and starting the worker; a failure inside the
            // worker is shown by the worker's own handler.
            try
            {
                // Each clause appended to strWhere begins with and, following the where 1 = 1 in
                // the SQL. Every ? is matched by position to parameters, so clauses and their
                // values must be appended in the same order.
                string strWhere = "";
                var parameters = new List<object>();
                if (!string.IsNullOrWhiteSpace(Key))
                {
                    strWhere += string.Format(string.Format("and {0}=?", Condition));
                    parameters.Add(Key);
                }
                var BillLInst = new List<string>();
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Splitting on \n leaves a trailing \r on lines that end in \r\n; Trim removes
                    // it along with other whitespace.
                    string[] val = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                    foreach (var item in val)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string RNo = item.ToString().Trim();
                        //智能识别单号
                        var correctNo = WaybillNumberRule.ReturnNo(RNo);
                        if (!string.IsNullOrEmpty(correctNo))
                        {
                            RNo = correctNo;
                        }
                        BillLInst.Add(RNo);
                    }
                }
                // For type 2 the same list is appended to parameters three times, once per column:
                // two numbers give six parameters, ordered waybill, transfer, reference.
                if (NumberType == 2)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        strWhere += string.Format(
                            "and ({0} or  {1}  or  {2}) "
                            , GetSqlIn(BillLInst, "d .waybill_num", parameters)
                            //袋号搜索
                            , GetSqlIn(BillLInst, "d .transfer_num", parameters)
                            //参考号搜索
                            , GetSqlIn(BillLInst, "d .refer_num", parameters));
                    }
                } //单号检索
                else if (NumberType == 0)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        strWhere += string.Format("and ({0})", GetSqlIn(BillLInst, "d .waybill_num", parameters));
                    }
                }
                //袋号检索
                else if (NumberType == 1)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        strWhere += string.Format("and ({0}) ", GetSqlIn(BillLInst, "d .transfer_num", parameters));

                    }

                }
                //参考号检索
                else if (NumberType == 3)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        strWhere += string.Format("and ({0})", GetSqlIn(BillLInst, "d .refer_num", parameters));
                    }
                }
                //报关号检索
                else if (NumberType == 4)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        strWhere += string.Format("and ({0})", GetSqlIn(BillLInst, "d .customs_num", parameters));
                    }
                }

                //责任人
                if (!string.IsNullOrEmpty(Managerment))
                {
                    // The value is bound as a parameter and wrapped in % through SQL string
                    // concatenation, giving a substring match.
                    strWhere += string.Format("and c.manager_name like '%'||?||'%'");
                    parameters.Add(Managerment);
                }
                //客服人员
                if (!string.IsNullOrEmpty(CustomerService1))
                {
                    strWhere += string.Format("and c.service_user_name like '%'||?||'%'");
                    parameters.Add(CustomerService1);
                }
                //时间范围
                if (StartTime != null)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for TO_DATE.
                    var value = StartTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string timeValue = string.Format("{0}{1}{2}", "TO_DATE('", value, "','yyyy-MM-dd')");
                    // trunc drops the time of day from CREATE_DATE, so both bounds are whole days
                    // and inclusive: equal start and end dates return that day's records. The date
                    // is written into the SQL text, not bound.
                    strWhere += string.Format(" AND trunc(T .CREATE_DATE)>={0}", timeValue);

                }
                if (EndTime != null)
                {
                    var value = EndTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string timeValue = string.Format("{0}{1}{2}", "TO_DATE('", value, "','yyyy-MM-dd')");
                    strWhere += string.Format(" AND trunc(T .CREATE_DATE)<={0}", timeValue);
                }
                //进仓地
                if (!string.IsNullOrEmpty(InSite) && InSite != Language.Get("Lang.None"))
                {
                    // An empty site or the localized None choice adds no site filter.
                    strWhere += string.Format("and t.check_in_site =? ");
                    parameters.Add(InSite);
                }

                //查全部
                if (type == 1.ToString())
                {
                    // A full query passes PageCount and 0 to ConvertSql; with the default 5000
                    // that is 5000 and 0.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;

                }
                //下一页
                if (type == 2.ToString())
                {
                    // Next page moves the window forward by 5000. After a full query at 5000 and 0
                    // the values become 10000 and 5000, then 15000 and 10000. PageArgument keeps
                    // these values between calls, so each next page continues from the last query.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                var sql = SqlUtils.ConvertSql(string.Format(@"
                                                                  select t.id,
                                                                       t.waybill_num,
                                                                       t.check_in_site,
                                                                       t.referer,
                                                                       t.snapshot,
                                                                       t.shapshot_time,
                                                                       t.type,
                                                                       t.description,
                                                                       t.status,
                                                                       t.visibility,
                                                                       t.amount,
                                                                       t.create_user,
                                                                       t.create_date,
                                                                       t.modify_user,
                                                                       t.modify_date,
                                                                       t.memo1,
                                                                       t.memo2,
                                                                       t.memo3,
                                                                       t.memo4,
                                                                       t.memo5,
                                                                       t.scale_weight,
                                                                       t.length,
                                                                       t.width,
                                                                       t.height,
                                                                       c.name,
                                                                       c.settler_name,
                                                                       c.manager_name,
                                                                       c.service_user_name
                                                                  FROM t_order_abnormal t
                                                                  left join t_order_pre d
                                                                    on t.waybill_num = d.waybill_num
                                                                  left join (select *
                                                                               from t_client c
                                                                              where upper(c.feature) != upper('test')
                                                                                 or c.feature is null) c
                                                                    on d.client_id = c.id
                                                                 where 1 = 1 {0}
                                                                 order by t.create_date desc", strWhere),
                       PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs off the UI thread. RunWorkerCompleted runs back on the thread
                    // that started the worker, where DataList is replaced or extended.
                    //区分请求的下一页还是全部查询
                    if (type == 1.ToString())
                    {
                        // A full query empties the current grid before the worker starts; a
                        // next-page query keeps the rows so it can append to them.
                        DataList?.Clear();
                    }
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.DoWork += (sender, e) => {
                        try
                        {
                            IsLoading = true;
                            var data = DataRequest.Query(sql, parameters.ToArray(),
                        DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = data;
                        }
                        catch (Exception ee)
                        {
                            // A failed query leaves e.Result null, which the completion handler
                            // treats as no data.
                            MessageBox.Show(ee.Message);
                        }
                    };
                    bgWorker.RunWorkerCompleted += (sender, e) => {
                        // Any non-table result, including null, only clears IsLoading and leaves
                        // DataList as it was.
                        if (!(e.Result is DataTable))
                        {
                            IsLoading = false;
                            return;
                        }
                        if (type == 1.ToString())
                        {
                            DataList = e.Result as DataTable;
                        }
                        else
                        {
                            var tempList = (e.Result as DataTable);
                            foreach (DataRow r in tempList.Rows)
                            {
                                // ItemArray copies the values into new rows, because a DataRow can
                                // belong to only one table. The appended page must therefore have
                                // the same column order as DataList.
                                DataList.Rows.Add(r.ItemArray);
                            }
                        }
                        // TotalCount is the number of rows now loaded in the grid, not a
                        // server-side total.
                        TotalCount = DataList.Rows.Count;
                        IsLoading = false;
                    };
                    // RunWorkerAsync returns at once, so Query finishes before the data arrives.
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 生成IN条件(每组最多1000项)
        /// </summary>
        private static string GetSqlIn(List<string> values, string column, List<object> parameters)
        {
            // Values are split into groups of at most 1000 placeholders. For example, 2500 values
            // give groups of 1000, 1000 and 500 joined by or, and the values are appended to
            // parameters in that same order.
            var groups = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                groups.Add(string.Format("{0} in ({1})", column, string.Join(",", chunk.Select(v => "?"))));
                parameters.AddRange(chunk.Cast<object>());
            }
            // With no values the condition becomes 1 = 0, which matches nothing instead of
            // dropping the filter.
            return groups.Count == 0 ? "1 = 0" : string.Join(" or ", groups);
        }

        /// <summary>
        /// 修改行
        /// </summary>
        private void UpdateRow(int? id)
        {
            // A null ID leaves the grid unchanged.
            if (id == null)
            {
                return;
            }
            // The ID fills BaseSql's {0} slot and {1} receives an empty string; ConvertSql is then
            // called with 10 and 0.
            var baseSql = string.Format("and t.id={0}", id);
            string sql = SqlUtils.ConvertSql(string.Format(BaseSql, baseSql, ""),
               10, 0);
            var tables = DataList.Clone();
            tables = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            // The refreshed record is taken from the first returned row; if none comes back,
            // Rows[0] throws and Menu's catch shows the exception text.
            var dRow = tables?.Rows[0];
            // Every grid row with this ID receives the freshly read values, column by column name; the
            // grid's ROWNUM_ is its place in the list, so it is kept.
            DataList.Select($"[ID] = {id}").ToList().ForEach(r => { foreach (DataColumn column in tables.Columns) if (column.ColumnName != "ROWNUM_" && DataList.Columns.Contains(column.ColumnName)) r[column.ColumnName] = dRow[column]; });
        }



        /// <summary>
        /// 菜单权限
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            /// <summary>
            /// Each of the four Visibility fields starts at Visibility.Visible, the enum's zero
            /// value, so an action stays shown until its property is set otherwise.
            /// </summary>
            Visibility _addVisibleVisibility;
            /// <summary>
            /// 添加
            /// </summary>
            public Visibility AddVisible
            {
                set
                {
                    _addVisibleVisibility = value;
                    this.RaisePropertyChanged("AddVisible");
                }
                get { return _addVisibleVisibility; }
            }

            Visibility _modVisibleVisibility;
            /// <summary>
            /// 编辑
            /// </summary>
            public Visibility ModVisible
            {
                set
                {
                    _modVisibleVisibility = value;
                    this.RaisePropertyChanged("ModVisible");
                }
                get { return _modVisibleVisibility; }
            }

            Visibility _delVisibleVisibility;
            /// <summary>
            /// 删除
            /// </summary>
            public Visibility DelVisible
            {
                set
                {
                    _delVisibleVisibility = value;
                    this.RaisePropertyChanged("DelVisible");
                }
                get { return _delVisibleVisibility; }
            }

            Visibility _showSnapshotVisibleVisibility;
            /// <summary>
            /// 显示快照
            /// </summary>
            public Visibility ShowSnapshotVisible
            {
                set
                {
                    _showSnapshotVisibleVisibility = value;
                    this.RaisePropertyChanged("ShowSnapshotVisible");
                }
                get { return _showSnapshotVisibleVisibility; }
            }
        }

    }
}
