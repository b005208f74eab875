/*
 * Drives a WPF list page of accepted package records, joined to their inbound record and that
 * record's client. Loaded stores a SELECT template and runs Query, which fills the template's
 * placeholders with a filter clause and an ORDER BY, wraps the result for the current row window
 * and runs it on a BackgroundWorker whose completion handler publishes the DataTable to DataList.
 * Menu opens the add or detail dialog and re-queries from the first window when the dialog returns
 * true, or posts the IDs of checked rows for deletion and removes those rows locally on success.
 * Query needs BaseSql, so Loaded must run before Refresh or the query command.
 */
using Core.Proxy;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.Views.WH
{
    class PackageManagePageViewModel : NotificationObject
    {
        /// <summary>
        /// Command properties bound by the view; the constructor assigns the ones it wires, and the
        /// rest stay null.
        /// </summary>
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }
        #region "变量"



        /// <summary>
        /// Barcode filter text; null or empty adds no barcode condition to the query.
        /// </summary>
        private string _number;
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                RaisePropertyChanged("Number");
            }
        }
        /// <summary>
        /// Template with {0} for the filter clause and {1} for the ordering, filled by Query
        /// through string.Format; a null template makes string.Format throw, which Query's catch
        /// shows as a message.
        /// </summary>
        private string BaseSql; //基准语句（没有分页）
        private string BaseSqlOrder; //基准语句（排序）
        private DataTable _dataList; //基本信息列表

        /// <summary>
        /// Replaced as a whole by each completed query; Menu reads its IsSelected and ID columns,
        /// so rows without them make those branches throw.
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

        private DataRowView _row; //选中记录

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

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
        /// Set to true on the worker thread when the query starts and back to false in the
        /// completion handler, including when the query fails.
        /// </summary>
        private bool? _isLoading = false;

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
        /// Used only as the upper bound of the first window when Query runs with type "1"; moving
        /// to the next window with type "2" adds a fixed 5000 instead.
        /// </summary>
        private int _pageCount = 5000; //分页大小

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
        /// Number of rows in the currently loaded window, not of all matching records.
        /// </summary>
        private int _totalCount;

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
        /// Final paged SQL; the worker reads this property when it runs rather than capturing it.
        /// </summary>
        private string _querySql; //当前查询语句（分页）

        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }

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

        #endregion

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

        /// <summary>
        /// Inclusive lower date bound, compared against the record's creation date with its time of
        /// day dropped.
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }
        /// <summary>
        /// Inclusive upper date bound; because the creation date is truncated, records from any
        /// time on the end day still match.
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }



        public PackageManagePageViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);
        }
        //加载时默认执行的动作
        private void Loaded()
        {
            MenuInit();
            // WHERE 1 = 1 lets every filter condition be appended as its own AND clause, and an
            // empty filter leaves a valid statement.
            BaseSql = @"
                         SELECT t.*, i.inner_number, c.name
                            from T_ACCEPT_PACKAGE t
                            left join t_inbound i
                              on t.reference_id = i.id
                            left join t_client c
                              on i.client_id = c.id
                         WHERE 1 = 1 {0} {1}
                            ";
            BaseSqlOrder = " ORDER BY t.id desc";
            // Type "1" resets the row window, so every load starts from the first page.
            Query("1");
        }
        private string parameter;
        /// <summary>
        /// Both are rebuilt from scratch on each Query call; Parameters holds the bound values in
        /// the order their placeholders appear in the filter clause.
        /// </summary>
        private List<object> Parameters;
        //查询
        private void Query(string type)
        {

            try
            {
                parameter = "";
                Parameters = new List<object>();
                if (!string.IsNullOrEmpty(Number))
                {
                    // The ? is paired with the Number value added to Parameters next, and the ||
                    // concatenation wraps it in wildcards, so "AB1" matches any barcode containing
                    // AB1.
                    parameter += " and t.barcode like '%'||?||'%'";
                    Parameters.Add(Number);
                }
                if (StartTime != null)
                {
                    // Formats the date part as yyyy-MM-dd, independent of the machine culture.
                    // The date goes into the SQL text, not into Parameters.
                    string str = StartTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string strstartTime = "TO_DATE('" + str + "','yyyy-MM-dd')";
                    parameter += string.Format(" AND trunc(t.create_date)>={0}", strstartTime);
                }
                if (EndTime != null)
                {
                    string str = EndTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string strEndTime = "TO_DATE('" + str + "','yyyy-MM-dd')";
                    parameter += string.Format(" AND trunc(t.create_date)<={0}", strEndTime);
                }

                // Type "1" sets the window bounds to PageCount and 0, for example 5000 and 0.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                // Type "2" slides the window forward by 5000: bounds of 5000 and 0 become 10000
                // and 5000; any other type leaves the window unchanged and re-runs it.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                // ConvertSql receives the filled template and both window bounds; an empty result
                // skips the query entirely.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // Empties the grid right away so stale rows are not shown while the new query
                    // runs.
                    DataList?.Clear();
                    BackgroundWorker processWorker = new BackgroundWorker();
                    processWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // If this throws, the message is shown and e.Result stays null, so the
                            // completion handler sets DataList to null.
                            var res = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = res;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    processWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // When the worker is started from the UI thread, this handler runs back on
                        // that thread, so assigning bound properties here is done on the
                        // dispatcher.
                        DataList = (DataTable)e.Result;
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            // Shown for both a failed query (null) and a query with no rows.
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        if (DataList != null)
                        {
                            TotalCount = DataList.Rows.Count;
                        }
                        IsLoading = false;
                    };
                    processWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        //菜单
        private void Menu(string aOperType)
        {
            // Each operation is checked by its own if, so an unknown value does nothing; a null
            // value throws at this Equals call.
            if (aOperType.Equals("add"))
            {
                try
                {
                    PackageManageDefineWindow wnd = new PackageManageDefineWindow();
                    (wnd.DataContext as PackageManageDefineWindowViewModel).ParaRow = Row;
                    wnd.ShowDialog();
                    if (wnd.DialogResult == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("detail"))
            {
                // Detail needs exactly one checked row; IDs are compared as strings, and a checked
                // value that bool.Parse cannot read throws here, outside the try.
                var ids = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                    .Select(i => i["ID"].ToString()).ToList();
                if (ids == null || ids.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    PackageManageDetailWindow wnd = new PackageManageDetailWindow();
                    (wnd.DataContext as PackageManageDetailWindowViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().FirstOrDefault(v => v["ID"].ToString() == ids[0]);
                    wnd.ShowDialog();
                    if (wnd.DialogResult == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("del"))
            {
                // ToList copies the checked rows first, so they can later be removed from
                // DataList.Rows without changing a collection that is being enumerated.
                var data = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (data != null && data.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        try
                        {
                            var list = new List<object>();
                            foreach (var item in data)
                            {
                                // Each checked row becomes an object with one id entry, so IDs 3
                                // and 8 are posted as [{"id":3},{"id":8}]; a non-integer ID makes
                                // int.Parse throw into the catch below.
                                var dict = new Dictionary<string, int>
                                {
                                    { "id", int.Parse(item["ID"].ToString()) }
                                };
                                list.Add(dict);
                            }

                            var postdata = JsonConvert.SerializeObject(list);
                            var res = DataRequest.Post<int?>("/XX/XX/XX", postdata, 5 * 60 * 1000, true);
                            if (res.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                // On success the rows are removed locally instead of re-querying,
                                // so other rows keep their current state and order.
                                foreach (var item in data)
                                {
                                    DataList.Rows.Remove(item);
                                }

                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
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
        //刷新
        private void Refresh()
        {
            Query("1");
        }
        //搜索
        public void Search(string str)
        {

        }
        private DateTime? _startTime;

        private DateTime? _endTime;
        private void RowDoubleClick()
        {
        }
        //刷新指定记录
        private void RefreshRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            var data = DataRequest.Query(string.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", Regex.Replace(BaseSql, @"\{.*\}", ""), id), DataColumnUtils.IsSelectedDefaultTrue, true);
            var dRow = data?.Rows[0];
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => r.ItemArray = dRow.ItemArray);
        }
        private void MenuInit()
        {

        }

        //菜单权限类
        public class MenuPermition : NotificationObject
        {
            private Visibility _addVisibleVisibility;

            public Visibility AddVisible
            {
                get { return _addVisibleVisibility; }
                set
                {
                    _addVisibleVisibility = value;
                    RaisePropertyChanged("AddVisible");
                }
            }

            private Visibility _modVisibleVisibility;

            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set
                {
                    _modVisibleVisibility = value;
                    RaisePropertyChanged("ModVisible");
                }
            }

            private Visibility _delVisibleVisibility;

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
    }
}
