/*
 * Lists storage items joined with their SKU data in a grid, optionally filtered by a
 * whitespace-separated list of codes, and requests printable labels for rows the user marks.
 * Loaded sets the base SQL and order clause, then runs Query. Query builds a parameterized IN
 * filter from SKU, computes paging bounds on PageArgument and passes them through
 * SqlUtils.ConvertSql. It loads the result on a background worker and updates DataList, TotalCount
 * and IsLoading when the worker completes. MenuCommand with "print" posts the selected IDs and
 * opens the returned path under the server address. Loaded must run before Query, because Query
 * depends on BaseSql.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using W = Core.Proxy;

namespace Primary.Views.WH
{
    class SkuInfoPageViewModel : NotificationObject
    {
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }


        private string _sku;//sku


        /// <summary>
        /// Free text of item codes. Query splits it on whitespace, so "A1 B2" searches for two
        /// codes.
        /// </summary>
        public string SKU
        {
            get { return _sku; }
            set
            {
                _sku = value;
                RaisePropertyChanged("SKU");
            }
        }

        /// <summary>
        /// 作用:列表数据
        /// </summary>
        private DataTable _dataList;
        /// <summary>
        /// Replaced when a query completes and cleared when the next one starts. Menu and
        /// RefreshRow read its "ID" and "IsSelected" columns.
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// 作用:选中的行数据
        /// </summary>
        private DataRowView _row;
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
        /// 作用:行索引
        /// </summary>
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// 作用:进度条
        /// </summary>
        private bool? _isLoading = false;
        /// <summary>
        /// Starts false. Query sets it true on the worker thread and false in the completion
        /// handler.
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
        /// 作用:每次查询的数量(控制渐进查询)
        /// </summary>
        private int _pageCount = 5000;
        /// <summary>
        /// Upper bound of the first page when type is "1". Later pages step by a fixed 5000
        /// regardless of this value.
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
        /// 作用:查询的数据总数
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// Row count of the table just loaded. It is kept unchanged when the query yields no table.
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
        /// 操作权限
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                RaisePropertyChanged("Permition");
            }
        }

        /// <summary>
        /// Three Visibility values with change notification. The enum default is Visible, so all
        /// start visible until set.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _addVisibleVisibility;
            private Visibility _modVisibleVisibility;
            private Visibility _delVisibleVisibility;
            public Visibility AddVisible
            {
                get { return _addVisibleVisibility; }
                set
                {
                    _addVisibleVisibility = value;
                    RaisePropertyChanged("AddVisible");
                }
            }

            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set
                {
                    _modVisibleVisibility = value;
                    RaisePropertyChanged("ModVisible");
                }
            }

            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set
                {
                    _delVisibleVisibility = value;
                    RaisePropertyChanged("DelVisible");
                }
            }
        }

        public SkuInfoPageViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = new Action<string>(Search);
            MenuCommand = new DelegateCommand<string>(Menu);
        }

        string BaseSql;//查询sql
        string BaseSqlOrder;//排序

        private string _querySql;
        /// <summary>
        /// 作用:查询返回的sql数据
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }


        private DataRowView _paraRow;
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }

        private DateTime? _startTime;

        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        private DateTime? _endTime;

        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        private string parameter;//条件

        private List<object> Parameters;

        private void Loaded()
        {
            MenuInit();

            // {0} receives the code filter and {1} the order clause. "where 1=1" lets the filter
            // begin with "and". The left join keeps storage items that have no t_sku row, and
            // their s columns come back null.
            BaseSql = @"     SELECT t.id,
                           t.code,
                           t.image,
                           t.weight,
                           t.length,
                           t.width,
                           t.height,
                           t.summary,
                           t.client_id,
                           t.create_user,
                           t.create_date,
                           t.modify_user,
                           t.modify_date,
                          
                           s.name,
                           s.alias,
                           s.cost,
                           s.image1,
                           s.image2,
                           s.sale_url,
                           s.style,
                           s.pre_weight,
                           s.pre_length,
                           s.pre_width,
                           s.pre_height
                      FROM t_storage_item t
                      left join t_sku s
                        on t.id = s.storage_item_id where 1=1  {0} {1}";

            BaseSqlOrder = " ORDER BY s.name";

            Query("1");
        }

        private void Query(string type)
        {
            try
            {
                // Filter text and values are reset on every call. A blank or whitespace-only SKU
                // leaves {0} empty, so the query is unfiltered.
                parameter = "";

                Parameters = new List<object> { };

                //搜索
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // Example: " A1  B2\tC3 " is trimmed and split into A1, B2 and C3. The loop
                    // then builds ",?,?,?" and adds the three codes to Parameters in the same
                    // order.
                    var skus = Regex.Split(SKU.Trim(), @"[\s]+");
                    var sql = "";
                    foreach (var item in skus)
                    {
                        Parameters.Add(item);
                        sql += ",?";
                    }
                    // Substring(1) drops the leading comma, which gives "and t.code in (?,?,?)".
                    // The IsNullOrWhiteSpace check above guarantees at least one code, so the
                    // string is never empty here. A repeated code simply repeats a placeholder.
                    parameter += string.Format("and t.code in ({0})", sql.Substring(1));
                }

                //第一次查询取第0到pagebounds的数
                if (type == "1")
                {
                    // With the default PageCount, the bounds handed to ConvertSql become RowsStart
                    // 5000 and RowsEnd 0.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                //否则取RowStart到RowStart+PageBounds
                if (type == "2")
                {
                    // The old upper bound moves into RowsEnd and 5000 is added, so (5000, 0)
                    // becomes (10000, 5000), then (15000, 10000). Any other type reuses the
                    // current bounds.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                //没有新数据则停止查询
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder),
                                                        PageArgument.RowsStart, PageArgument.RowsEnd);
                // An empty string from ConvertSql ends Query before the worker starts, so DataList
                // and IsLoading stay as they were.
                if (string.IsNullOrEmpty(QuerySql)) return;
                //加载进度条圆圈
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        // DoWork runs off the UI thread, so clearing the bound table is sent
                        // through the dispatcher first.
                        Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                        IsLoading = true;//加载进度条开始
                        // The parameter array keeps the order of the ? marks in QuerySql.
                        DataTable dt = W.DataRequest.Query(QuerySql, Parameters.ToArray(),
                                                            DataColumnUtils.IsSelectedDefaultFalse);
                        e.Result = dt;
                    }
                    catch (Exception E)
                    {
                        // On failure, the message is shown from the worker thread and e.Result
                        // stays null.
                        MessageBox.Show(E.Message);
                    }
                    return;//void类型
                };
                //Query方法运行完后走下面的函数体
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // The completion handler runs on the UI thread that started the worker. A null
                    // result shows the empty-query toast and leaves TotalCount unchanged.
                    DataList = (DataTable)e.Result;
                    if (DataList == null || DataList.Rows.Count == 0)
                    {
                        Toast.Show(W.Language.Get("Lang.QueryEmpty"));
                    }
                    if (DataList != null)
                    {
                        TotalCount = DataList.Rows.Count;
                    }
                    IsLoading = false;//关闭加载进度条
                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // Catches only errors raised while building the SQL, such as a null BaseSql when
                // Query runs before Loaded.
                MessageBox.Show(ex.Message);
            }
        }

        private void Menu(string aOperType)
        {
            if (aOperType.Equals("print"))
            {
                // ids is a lazy sequence. ToList enumerates it for the check, and SerializeObject
                // enumerates it again, so IsSelected is parsed twice. bool.Parse throws on text
                // other than "True" or "False".
                var ids = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => Converter.Convert<int?>(i["ID"]));
                // One or more selected rows are accepted. No selection or a null DataList shows
                // the prompt.
                if (ids == null || ids.ToList().Count < 1)
                {
                    MessageBox.Show(W.Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    // IDs are serialized as a JSON array, so rows with ID 3 and 7 give [3,7]. An
                    // ID that converts to null is written as null.
                    string data = JsonConvert.SerializeObject(ids);
                    var rst = W.DataRequest.Post<string>("/storageItem/label", data);
                    if (rst.Status == "success")
                    {
                        try
                        {
                            // The address is the "server.url" text from Language followed by
                            // rst.Message, handed to Process.Start. If that fails, the error is
                            // written to the console and rethrown.
                            System.Diagnostics.Process.Start(Language.Get("server.url")+rst.Message);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            throw;
                        }
                    }
                    else
                    {
                        // The failure text is followed by the message returned with the response.
                        MessageBox.Show(Language.Get("Lang.PrintFail")+rst.Message);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    // Logs and rethrows, so request errors and the rethrown Process.Start error
                    // reach the command's caller. The Process.Start error is therefore logged
                    // twice.
                    throw;
                }

            }

        }

        private void UnLoaded() { }

        private void Refresh()
        {
            Query("1");
        }

        /// <summary>
        /// 作用:搜索
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {
        }


        private void RowDoubleClick()
        {
          
        }


        /// <summary>
        /// Reloads one row by ID and copies its values into the matching DataList rows. BaseSql
        /// spans many lines, and "." does not match a newline by default, but "{0} {1}" share its
        /// last line, so the greedy regex removes exactly that pair. The id is formatted straight
        /// into the SQL text.
        /// </summary>
        private void RefreshRow(int? id)
        {
            // A null id returns without querying.
            if (id == null) return;

            DataTable dt = W.DataRequest.Query(string.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ",
                    Regex.Replace(BaseSql, @"\{.*\}", ""), id),
                DataColumnUtils.IsSelectedDefaultTrue);

            // Expects at least one row back, because Rows[0] on an empty table throws.
            DataRow dRow = dt?.Rows[0];

            // Every DataList row whose ID equals id receives the whole ItemArray of the reloaded
            // row, including its leading RN value.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => r.ItemArray = dRow.ItemArray);
        }

        private void MenuInit()
        {
        }

    }
}
