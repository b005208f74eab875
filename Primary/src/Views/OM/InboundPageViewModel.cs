/*
 * Backs a WPF page that lists inbound records. Loaded stores a SQL template that joins T_INBOUND
 * with t_client, then Query fills it with filter clauses taken from the bound StartTime, EndTime,
 * Number, Status and Type properties, runs it on a BackgroundWorker, and publishes the resulting
 * DataTable through DataList and TotalCount. Menu handles the toolbar actions: opening a define
 * window, opening a detail window for exactly one checked row, and deleting checked rows by
 * POSTing to the delete endpoint, then removing them locally or querying again. Query and
 * RefreshRow both format BaseSql, so Loaded must run before them. Row choice for detail and delete
 * comes from the IsSelected column of DataList, not from Row.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;


namespace Primary.Views.OM
{
    class InboundPageViewModel : NotificationObject
    {
        #region 参数定义
        /// <summary>
        /// Template with two format slots: {0} takes the filter clauses built in Query, and {1}
        /// takes the ORDER BY text held in BaseSqlOrder. Both are assigned only in Loaded.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;

        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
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
                RaisePropertyChanged("StartTime");
            }
        }
        private DateTime? _startTime;

        private string _number;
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
        private DataTable _dataList;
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
        private DataRowView _row;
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
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }
        /// <summary>
        /// Set to true on the worker thread when a query starts and back to false in the completion
        /// handler, so the view can bind a busy indicator to it.
        /// </summary>
        private bool? _isLoading = false;
        public bool? IsLoading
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
        /// Row bound used for the first page: Query("1") copies this value into
        /// PageArgument.RowsStart.
        /// </summary>
        private int _pageCount = 5000;
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }
        /// <summary>
        /// Number of rows in the most recent non-null result, that is, the rows actually loaded
        /// into DataList.
        /// </summary>
        private int _totalCount;
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        /// <summary>
        /// Final paged SQL text produced by SqlUtils.ConvertSql; the worker reads it from here.
        /// </summary>
        private string _querySql;
        public string QuerySql
        {
            get
            {
                return _querySql;
            }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }
        private DataRowView _paraRow;
        public DataRowView ParaRow
        {
            get
            {
                return _paraRow;
            }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }
        private string _status;
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        private string _type;
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        /// <summary>
        /// Both are rebuilt at the start of every Query. Each ? placeholder appended to parameter
        /// gets one matching entry in Parameters, in the same order, because the values are bound
        /// by position.
        /// </summary>
        private string parameter;
        private List<object> Parameters;

        #endregion

        #region 权限
        /// <summary>
        /// Visibility flags for the add, modify and delete buttons. MenuInit sets none of them, so
        /// each keeps default(Visibility), which is Visible.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _addVisibleVisibility;
            public Visibility AddVisible
            {
                get
                {
                    return _addVisibleVisibility;
                }
                set
                {
                    _addVisibleVisibility = value;
                    RaisePropertyChanged("AddVisible");
                }
            }
            private Visibility _modVisibleVisibility;
            public Visibility ModVisible
            {
                get
                {
                    return _modVisibleVisibility;
                }
                set
                {
                    _modVisibleVisibility = value;
                    RaisePropertyChanged("ModVisible");
                }
            }
            private Visibility _delVisibleVisibility;
            public Visibility DelVisible
            {
                get
                {
                    return _delVisibleVisibility;
                }
                set
                {
                    _delVisibleVisibility = value;
                    RaisePropertyChanged("DelVisible");
                }
            }
        }
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get
            {
                return _permition;
            }
            set
            {
                _permition = value;
                RaisePropertyChanged("Permition");
            }
        }

        #endregion

        #region 按钮命令
        /// <summary>
        /// 加载命令
        /// </summary>
        public DelegateCommand LoadedCommand { get; set; }
        /// <summary>
        /// 命令
        /// </summary>
        public DelegateCommand UnLoadedCommand { get; set; }
        /// <summary>
        /// 刷新命令
        /// </summary>
        public DelegateCommand RefreshCommand { get; set; }
        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        /// <summary>
        /// Wired to RowDoubleClick, which runs the same path as the "detail" menu action.
        /// </summary>
        public DelegateCommand RowDoubleClickCommand { get; set; }
        /// <summary>
        /// Assigned to Search in the constructor.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        /// <summary>
        /// 菜单命令
        /// </summary>

        public DelegateCommand<string> MenuCommand { get; set; }

        /// <summary>
        /// 删除按钮命令
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }
        /// <summary>
        /// 明细按钮命令
        /// </summary>
        public DelegateCommand DetailCommand { get; set; }
        #endregion

        #region 主方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public InboundPageViewModel()
        {
            //按钮命令绑定
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);

            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);
        }

        /// <summary>
        /// 加载方法
        /// </summary>
        private void Loaded()
        {
            MenuInit();
            // "WHERE 1 = 1" lets every filter be appended as an " AND ..." clause, with or without
            // earlier ones. The left join keeps inbound rows that have no client; for those rows
            // cname is null.
            BaseSql = @"
                         SELECT t.*, c.name cname
                           FROM T_INBOUND t
                           left join t_client c
                             on t.client_id = c.id
                         WHERE 1 = 1 {0} {1}
                            ";
            BaseSqlOrder = " ORDER BY t.create_date desc";
            // Type "1" resets paging, so each load starts from the first page with whatever
            // filters are bound.
            Query("1");
        }

        /// <summary>
        /// Type "1" resets the row window to the first page and "2" moves it forward by one page;
        /// any other value reuses the current PageArgument bounds. Filters are built first, then
        /// the query runs in the background. Exceptions raised while the SQL is built are shown in
        /// a message box.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                parameter = "";
                Parameters = new List<object>();
                if (StartTime != null)
                {
                    // The date is written as invariant yyyy-MM-dd text.
                    var start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // Builds the text TO_DATE('<date>','yyyy-MM-dd'). Because the comparison uses
                    // trunc(t.create_date), both the start and end bounds include the whole day.
                    var sttr = string.Format("{0}{1}{2}", "TO_DATE('", start, "','yyyy-MM-dd')");
                    parameter += string.Format(" AND trunc(t.create_date)>={0}", sttr);
                }
                if (EndTime != null)
                {
                    var start = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    var sttr = string.Format("{0}{1}{2}", "TO_DATE('", start, "','yyyy-MM-dd')");
                    parameter += string.Format(" AND trunc(t.create_date)<={0}", sttr);
                }
                if (!string.IsNullOrEmpty(Number))
                {
                    // Number is matched exactly against any of the three columns. The clause has
                    // three placeholders, so the same value is added three times.
                    parameter += " and (t.inner_number = ? or  t.barcode = ? or t.batch_number = ? ) ";
                    Parameters.Add(Number);
                    Parameters.Add(Number);
                    Parameters.Add(Number);
                }
                if (!string.IsNullOrEmpty(Status))
                {
                    parameter += " and t.ACCEPT_STATUS= ? ";
                    Parameters.Add(Status);
                }
                if (!string.IsNullOrEmpty(Type))
                {
                    parameter += " and t.type = ? ";
                    Parameters.Add(Type);
                }
                // Worked trace: Query("1") with PageCount 5000 sets RowsStart 5000 and RowsEnd 0.
                // A following Query("2") sets RowsEnd 5000 and RowsStart 10000. Type "2" always
                // steps by a fixed 5000, whatever PageCount holds.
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

                // string.Format puts the filter text into {0} and the ORDER BY into {1}.
                // ConvertSql then applies the RowsStart and RowsEnd bounds to that SQL.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder),
                    PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // Clears the current rows before the worker starts, so the grid is empty while
                    // the new query runs.
                    DataList?.Clear();
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // The ? markers are filled positionally from Parameters. If this call
                            // throws, the message is shown and e.Result stays null.
                            DataTable dt = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // e.Result is null when DoWork failed. In that case DataList becomes null
                        // and the empty-result toast is shown.
                        DataList = (DataTable)e.Result;
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }

                        if (DataList != null)
                        {
                            // Updated only for a non-null result, so a failed query leaves the
                            // previous count in place.
                            TotalCount = DataList.Rows.Count;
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
        /// Dispatches on the operation string: "add", "detail", "del" or "delMany". Any other value
        /// does nothing, and a null value throws at the first Equals call.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("add"))
            {
                try
                {
                    // The define window receives the current Row as ParaRow. The list is queried
                    // again from the first page only when the dialog returns true.
                    InboundDefineWindow defineWindow = new InboundDefineWindow();
                    (defineWindow.DataContext as InboundDefineWindowViewModel).ParaRow = Row;
                    defineWindow.ShowDialog();
                    if (defineWindow.DialogResult == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            if (aOperType.Equals("detail"))
            {
                // Each IsSelected value is parsed from its text, so it must read True or False.
                // This runs outside the try block.
                var items = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                // The detail window needs exactly one checked row. No row, or two or more rows,
                // shows a prompt and returns.
                if (items == null || items.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }

                try
                {
                    InboundDetailWindow defineWindow = new InboundDetailWindow();
                    (defineWindow.DataContext as InboundDetailWindowViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().First(v => v["ID"].ToString() == items[0]);
                    defineWindow.ShowDialog();
                    if (defineWindow.DialogResult == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }

            if (aOperType.Equals("del"))
            {
                // Collects the IDs of checked rows as strings. They are used both for the request
                // body and for the local Select filter.
                var items = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (items != null && items.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"),
                            MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        try
                        {
                            // The "del" body is a single object such as {"ID":7}, sent once for
                            // each checked row.
                            foreach (var it in items)
                            {
                                var parameters = new
                                {
                                    ID = Converter.Convert<int?>(it)
                                };
                                var mstr = JsonConvert.SerializeObject(parameters);
                                var result = DataRequest.Post<int?>("/inbound/delete", mstr, 300000, true);
                                // On success, each local row matching the filter (for example
                                // "[ID] = 7") is removed from DataList.
                                if (result.Status == "success")
                                {
                                    foreach (var r in DataList.Select(string.Format("[ID] = {0}", it)))
                                    {
                                        DataList.Rows.Remove(r);
                                    }
                                }
                                else
                                {
                                    // Processing stops at the first failure. Rows deleted before
                                    // it have already been removed locally, and no success message
                                    // is shown.
                                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                                    return;
                                }
                            }
                            // Shown only after every checked row was deleted successfully.
                            MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Exception:" + e.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            if (aOperType.Equals("delMany"))
            {
                // Unlike "del", this path keeps the DataRow objects themselves, so they can be
                // removed from the table directly after the server call.
                var items = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                    .ToList();
                // This path continues only when at least one row is checked.
                if (items != null && items.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"),
                            MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        try
                        {
                            var args = new List<object>();
                            foreach (var it in items)
                            {
                                // Worked example: checked rows with IDs 3 and 5 serialize to
                                // [{"id":3},{"id":5}] and are sent in a single POST. The key here
                                // is lowercase "id", unlike the "ID" key in the "del" body.
                                Dictionary<string, int> pms = new Dictionary<string, int>();
                                pms.Add("id", int.Parse(it["ID"].ToString()));
                                args.Add(pms);
                            }

                            var mstr = JsonConvert.SerializeObject(args);
                            var result = DataRequest.Post<int?>("/inbound/delete", mstr, 300000, true);
                            if (result.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var it in items)
                                {
                                    // Rows are removed only after the server reports success. On
                                    // failure or exception, the local table stays unchanged.
                                    DataList.Rows.Remove(it);
                                }
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Exception:" + e.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
        }
        private void UnLoaded()
        {
        }
        /// <summary>
        /// 刷新方法
        /// </summary>
        private void Refresh()
        {
            // Queries again from the first page using the filters currently bound.
            Query("1");
        }
        /// <summary>
        /// 搜索方法
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {
        }

        private void RowDoubleClick()
        {
            // The double-clicked row is not used here. The detail path still requires exactly one
            // checked row.
            Menu("detail");
        }

        #endregion
        #region 私有方法
        /// <summary>
        /// 刷新编辑行
        /// </summary>
        /// <param name="id"></param>
        private void RefreshRow(int? id)
        {
            //只查询当前编辑行
            if (!id.HasValue) return;
            // Reloads one row synchronously. The regex removes the {0} {1} slots from the
            // template, since "." does not cross the newline and both slots sit on one line. The
            // result is wrapped with a constant RN column of 0 and filtered by ID. A null id
            // returns before any query.
            var dataTable = DataRequest.Query(
                string.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", Regex.Replace(BaseSql,
                @"\{.*\}", ""), id), DataColumnUtils.IsSelectedDefaultTrue, true);
            // Takes the first returned row. An empty result table makes Rows[0] throw.
            var newRow = dataTable?.Rows[0];
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach((r) =>
            {
                // Copies values by position into every local row with the same ID, so the reloaded
                // row must have the same column order as DataList.
                r.ItemArray = newRow.ItemArray;
            });
        }

        private void MenuInit()
        {
        }
        #endregion
    }
}
