/*
 * Backs a WPF list page of records from T_INBOUND_ACCEPT_EXT, each joined to up to two inbound
 * records, with date and number filters, paging, add and detail dialogs, and batch delete. Loaded
 * stores the SQL template and runs the first query. Query fills the template with filter text and
 * positional parameters, then loads the rows on a BackgroundWorker into DataList. Menu opens
 * dialogs that reload the list when they return true, or posts the checked IDs for deletion and
 * removes those rows locally. Rows count as selected by their IsSelected column, not by Row.
 */
namespace Primary.Views.WH
{
    using Controls;
    using Core.Proxy;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Newtonsoft.Json;
    using Primary.Utils;
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows.Controls;

    class TemporaryStoragePageViewModel : NotificationObject
    {
        /// <summary>
        /// Only the commands and the action built here are ever assigned in this class, so
        /// DeleteCommand and DetailCommand stay null unless set from outside.
        /// </summary>
        public TemporaryStoragePageViewModel()
        {

            this.LoadedCommand = new DelegateCommand(Loaded);
            this.UnLoadedCommand = new DelegateCommand(UnLoaded);
            this.RefreshCommand = new DelegateCommand(Refresh);
            this.QueryCommand = new DelegateCommand<string>(Query);
            this.RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            this.SearchAction = new Action<string>(Search);
            this.MenuCommand = new DelegateCommand<string>(Menu);
        }



        #region property


        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        /// <summary>
        /// 搜索框文字
        /// </summary>
        public Action<string> SearchAction { get; set; }
        /// <summary>
        /// 右键菜单
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }
        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }
        /// <summary>
        /// 查看详情
        /// </summary>
        public DelegateCommand DetailCommand { get; set; }
        #endregion

        #region field
        private string _number;
        public string Number
        {
            get { return this._number; }
            set { this._number = value; RaisePropertyChanged("Number"); }
        }
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return this._dataList; }
            set { this._dataList = value; RaisePropertyChanged("DataList"); }
        }

        private System.Data.DataRowView _row;
        public System.Data.DataRowView Row
        {
            get { return this._row; }
            set { this._row = value; RaisePropertyChanged("Row"); }
        }
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return this._selectedIndex; }
            set { this._selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }

        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return this._isLoading; }
            set { this._isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Row count of the first page. Query("1") uses it as PageArgument.RowsStart, so the
        /// default window passes 5000 and 0 to SqlUtils.ConvertSql.
        /// </summary>
        private int _pageCount = 5000;

        public int PageCount
        {
            get { return this._pageCount; }
            set { this._pageCount = value; RaisePropertyChanged("PageCount"); }
        }
        private int _totalCount;
        public int TotalCount
        {
            get { return this._totalCount; }
            set { this._totalCount = value; RaisePropertyChanged("TotalCount"); }
        }

        private string _querySql;
        public string QuerySql
        {
            get { return this._querySql; }
            set { this._querySql = value; RaisePropertyChanged("QuerySql"); }
        }
        /// <summary>
        /// Template with two slots: {0} takes the AND conditions built by Query and {1} takes
        /// BaseSqlOrder. It is set only in Loaded, so Query and RefreshRow rely on Loaded having
        /// run first.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;
        private DataRowView _paraRow;

        public DataRowView ParaRow
        {
            get { return this._paraRow; }
            set { this._paraRow = value; RaisePropertyChanged("ParaRow"); }
        }
        private DateTime? _startTime;

        public DateTime? StartTime
        {
            get { return this._startTime; }
            set { this._startTime = value; RaisePropertyChanged("StartTime"); }
        }//生成日期
        private DateTime? _endTime;

        public DateTime? EndTime
        {
            get { return this._endTime; }
            set { this._endTime = value; RaisePropertyChanged("EndTime"); }
        }//生成日期



        #endregion

        /// <summary>
        /// Filter text rebuilt on each Query call and inserted into slot {0} of BaseSql.
        /// </summary>
        private string parameter;
        /// <summary>
        /// Values for the ? placeholders in parameter, in the same order. Query rebuilds the list
        /// on each call, and the background worker reads it later.
        /// </summary>
        List<object> Parameters;
        #region event
        private void Loaded()
        {
            // MenuInit has an empty body, so Permition keeps its default values.
            MenuInit();
            BaseSql = @"
                        select t.id,
                                t.inner_number,
                                t.inbound_id_1,
                                t.inbound_id_2,
                                o1.inner_number inner_number_1,
                                o2.inner_number inner_number_2,
                                t.status,
                                t.create_user,
                                t.create_date,
                                t.memo
                           from T_INBOUND_ACCEPT_EXT t
                           left join t_inbound o1
                             on t.inbound_id_1 = o1.id
                           left join t_inbound o2
                             on t.inbound_id_2 = o2.id
                         WHERE 1 = 1  {0} {1}
                            ";
            BaseSqlOrder = " ORDER BY t.id desc";
            // Query("1") starts from the first page and resets the row window.
            Query("1");
            

        }


        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type"></param>
        private void Query(string type)
        {

            try
            {
                // Both the filter text and its parameter list start empty, so filters from an
                // earlier call don't carry over.
                parameter = "";
                Parameters = new List<object>();
                if (this.StartTime.HasValue)
                {
                    // The date is written as invariant yyyy-MM-dd text, matching the
                    // 'yyyy-MM-dd' mask of TO_DATE.
                    var strTime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    var sbarValue = string.Format("{0}{1}{2}", "TO_DATE('", strTime, "','yyyy-MM-dd')");
                    parameter = parameter + string.Format(" AND trunc(t.create_date)>={0}", sbarValue);

                }
                if (this.EndTime.HasValue)
                {
                    // Same format as the start date. Because the comparison uses trunc, the
                    // whole end day is included.
                    var strTime = this.EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    var sbarValue = string.Format("{0}{1}{2}", "TO_DATE('", strTime, "','yyyy-MM-dd')");
                    parameter = parameter + string.Format(" AND trunc(t.create_date)<={0}", sbarValue);

                }
                // The number is bound as a parameter, not inserted as text. Each of the three ?
                // gets the same value, so a match on the record's own number or on either linked
                // inbound number keeps the row.
                if (!string.IsNullOrEmpty(Number))
                {
                    parameter = parameter + " and (t.inner_number =? or  o1.inner_number = ? or  o2.inner_number = ?)";
                    Parameters.Add(Number);
                    Parameters.Add(Number);
                    Parameters.Add(Number);
                }
                
                // Type "1" resets to the first window: RowsStart = PageCount and RowsEnd = 0. Any
                // type other than "1" or "2" keeps the window left by the last call.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;

                }
                // Type "2" moves to the next window. The old RowsStart becomes RowsEnd and
                // RowsStart grows by a fixed 5000. Example: after (5000, 0) the window becomes
                // (10000, 5000).
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // string.Format puts the filter into {0} and the ORDER BY into {1}. With no
                // filters the text reads "WHERE 1 = 1" followed by the order clause.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // The rows of the current table are cleared at once, so the grid empties while
                    // the new query runs.
                    DataList?.Clear();
                    BackgroundWorker bk = new BackgroundWorker();
                    // Runs off the UI thread. A thrown query error is shown and swallowed, which
                    // leaves e.Result null.
                    bk.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            IsLoading = true;

                            var dt = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);


                        }
                    };

                    // Runs back on the thread that called RunWorkerAsync. A null result, for
                    // example after a failed query, sets DataList to null. The empty-result toast
                    // still shows, but TotalCount keeps its old value.
                    bk.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        DataList = (DataTable)e.Result;
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        if (DataList != null)
                        {
                            TotalCount = DataList.Rows.Count;
                        }
                        // IsLoading goes back to false on both success and failure, because the
                        // DoWork handler catches its own errors.
                        IsLoading = false;


                    };
                    bk.RunWorkerAsync();

                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 页面操作
        /// </summary>
        /// <param name="aOperType"></param>
        private void Menu(string aOperType)
        {
            //新增
            if (aOperType.Equals("add"))
            {

                try
                {

                    // The new-record dialog gets the current Row, which may be null. The list
                    // reloads only when the dialog reports DialogResult true.
                    var win = new TemporaryStorageDefineWindow();
                    (win.DataContext as TemporaryStorageDefineWindowViewModel).ParaRow = Row;

                    win.ShowDialog();
                    bool? b = win.DialogResult;
                    if (b.HasValue && b.Value == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception ex)
                {

                    MessageBox.Show("Exception:" + ex.Message);
                }

            }
            //查看详情

            if (aOperType.Equals("detail"))
            {


                // Selection is taken from rows whose IsSelected column parses as true. A value
                // that bool.Parse can't read throws here, outside the try block.
                var list = this.DataList?.AsEnumerable()
                                         .Where(i => bool.Parse(i["IsSelected"].ToString()))
                                         .Select(i => i["ID"].ToString())
                                         .ToList();

                // A null DataList gives a null count, which also fails this check. So the dialog
                // opens only when exactly one row is checked.
                if (list?.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                else
                {
                    try
                    {

                        var win = new TemporaryStorageDetailWindow();
                        (win.DataContext as TemporaryStorageDetailWindowViewModel).ParaRow = this.DataList.DefaultView.Cast<DataRowView>().First(r => bool.Parse(r["IsSelected"].ToString()));
                        win.ShowDialog();
                        bool? b = win.DialogResult;
                        if (b.HasValue && b.Value == true)
                        {
                            Query("1");
                        }
                    }
                    catch (Exception ex)
                    {

                        MessageBox.Show("Exception:" + ex.Message);
                    }

                }
            }

            //删除
            if (aOperType.Equals("del"))
            {
                // All checked rows are gathered before confirming, so the same rows are both sent
                // to the server and removed afterwards.
                var selectedData = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (selectedData != null && selectedData.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) ==
                         MessageBoxResult.OK)
                    {


                        try
                        {

                            List<object> list = new List<object>();
                            foreach (var item in selectedData)
                            {
                                // Each checked row becomes one object holding only its id. For IDs
                                // 12 and 15 the body is [{"id":12},{"id":15}].
                                Dictionary<string, int> dic = new Dictionary<string, int>();

                                // An ID that Int32.Parse can't read throws, which is caught below.
                                // In that case nothing is posted.
                                dic.Add("id", Int32.Parse(item["ID"].ToString()));




                                list.Add(dic);

                            }
                            var jarray = JsonConvert.SerializeObject(list);
                            // A non-"success" status shows the failure text together with the
                            // server message, and every row stays in the table.
                            var res = DataRequest.Post<int?>("/XX/XX/XX", jarray, 300000, true);
                            if (res.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                // On success the rows are removed from DataList in place rather
                                // than reloaded. TotalCount is not changed.
                                foreach (var dr in selectedData)
                                {

                                    DataList.Rows.Remove(dr);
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
                    // Shown when DataList is null or no row is checked.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }


            }




        }


        private void UnLoaded()
        {

        }
        /// <summary>
        /// Reloads from the first window, with the current filter values.
        /// </summary>
        private void Refresh()
        {
            Query("1");
        }

        /// <summary>
        /// 值改变时
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {

        }

        //双击行
        private void RowDoubleClick()
        {

        }

        /// <summary>
        /// Reloads a single record by ID and copies its values into every DataList row with that
        /// ID. A null id does nothing.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (id == null) return;
            // The greedy pattern \{.*\} removes everything from "{0}" to "{1}" on that template
            // line, so the inner query has no filters and no ORDER BY. A fixed 0 RN column is put
            // in front of t.*. Unlike Query, the ID is written straight into the SQL text.
            var dt = DataRequest.Query($@"select 0 RN,t.* from
                                            ( {Regex.Replace(BaseSql, @"\{.*\}", "")} ) t where t.ID={id} ", DataColumnUtils.IsSelectedDefaultTrue, true);
            // This expects at least one returned row. Rows[0] on an empty table throws.
            var dRow = dt?.Rows[0];
            // ItemArray copies values by position, so the result's columns must line up with
            // DataList's columns.
            DataList.Select($"[ID] = {id}").ToList().ForEach((r) => { r.ItemArray = dRow.ItemArray; });
        }
        #endregion

        #region Menu
        /// <summary>
        /// Holds the visibility of the add, modify and delete actions. Each field starts at the
        /// enum default, Visibility.Visible, until something sets it.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            Visibility _addVisibleVisibility;

            Visibility _modVisibleVisibility;
            Visibility _delVisibleVisibility;

            public Visibility AddVisible
            {
                get { return this._addVisibleVisibility; }
                set { this._addVisibleVisibility = value; RaisePropertyChanged("AddVisible"); }
            }

            public Visibility ModVisible
            {
                get { return this._modVisibleVisibility; }
                set { this._modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); }
            }
            public Visibility DelVisible
            {
                get { return this._delVisibleVisibility; }
                set { this._delVisibleVisibility = value; RaisePropertyChanged("DelVisible"); }
            }
        }
        /// <summary>
        /// 权限
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        /// <summary>
        /// Replacing the whole object raises its own change notice. Changing a single visibility
        /// raises a notice inside MenuPermition.
        /// </summary>
        public MenuPermition Permition
        {
            get { return this._permition; }
            set { this._permition = value; RaisePropertyChanged("Permition"); }
        }
        private void MenuInit()
        {

        }
        #endregion

    }
}
