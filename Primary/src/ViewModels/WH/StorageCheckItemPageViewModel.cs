/*
 * Lists stock-check records from T_STORAGE_CHECK in a grid, filtered by item code, block name,
 * status, checking user and a creation-date range, and opens dialogs to add, edit, view or resolve
 * a check. Loaded stores the base SELECT with two format slots and runs Query. Query rebuilds the
 * filter text and its positional values, fills the slots, hands the page bounds kept in
 * PageArgument to SqlUtils.ConvertSql and fetches the rows on a BackgroundWorker. The finished
 * table replaces DataList, which also resets TotalCount. Each dialog that closes with a true
 * result triggers a fresh first-window query.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.WH;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;


namespace Primary.ViewModels.WH
{
    class StorageCheckItemPageViewModel : NotificationObject
    {
        /// <summary>
        /// True while a worker fetch is running; it starts false and is set false again when the
        /// worker completes.
        /// </summary>
        private bool? _isLoading = false;
        /// <summary>
        /// Holds the SELECT with {0} for the filter text and {1} for the ORDER BY. It stays null
        /// until Loaded runs, so a Query call before that makes string.Format throw, and Query's
        /// catch shows the message.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;
        private DataTable _dataList;
        private DataRowView _row;
        private int? _selectedIndex;
        private int _totalCount;
        private string _querySql;
        private DataRowView _paraRow;
        private string _shift;
        private string _status;
        private string _operator;
        private DateTime? _endTime;
        private DateTime? _startTime;
        private string _goods;
        /// <summary>
        /// This is the size of the first page window: a type "1" query sets PageArgument.RowsStart
        /// to this value and RowsEnd to 0.
        /// </summary>
        private int _pageCount = 5000;
        private MenuPermition _permition = new MenuPermition();
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }
        /// <summary>
        /// The grid's rows; replaced wholesale by each finished query.
        /// </summary>
        public DataTable DataList
        {
            get { return this._dataList; }
            set
            {
                _dataList = value;
                // TotalCount follows the loaded table's row count, or 0 when the table is null, as
                // after a failed fetch.
                this.TotalCount = value?.Rows.Count ?? 0;
                this.RaisePropertyChanged("DataList");
            }
        }
        public DataRowView Row
        {
            get { return this._row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        public int? SelectedIndex
        {
            get { return this._selectedIndex; }
            set
            {
                this._selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
        }
        public bool? IsLoading
        {
            get { return this._isLoading; }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        public int PageCount
        {
            get { return this._pageCount; }
            set
            {
                this._pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }
        public int TotalCount
        {
            set { this._totalCount = value; this.RaisePropertyChanged("TotalCount"); }
            get { return this._totalCount; }
        }
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                this._querySql = value;
                this.RaisePropertyChanged("QuerySql");
            }
        }
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                this._paraRow = value;
                this.RaisePropertyChanged("ParaRow");
            }
        }
        public string Shift
        {
            get { return _shift; }
            set
            {
                this._shift = value;
                this.RaisePropertyChanged("Shift");
            }
        }
        public string Status
        {
            get { return _status; }
            set
            {
                this._status = value;
                this.RaisePropertyChanged("Status");
            }
        }
        public string Operator
        {
            get { return _operator; }
            set
            {
                this._operator = value;
                this.RaisePropertyChanged("Operator");
            }
        }
        public DateTime? StartTime
        {
            get => this._startTime;
            set
            {
                this._startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }
        public DateTime? EndTime
        {
            get => this._endTime;
            set
            {
                this._endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }
        public string Goods
        {
            get { return _goods; }
            set
            {
                _goods = value;
                this.RaisePropertyChanged("Goods");
            }
        }
        /// <summary>
        /// Both are rebuilt at the start of each Query: the SQL fragment text and the values for
        /// its ? placeholders, in order. The worker reads Parameters when it runs.
        /// </summary>
        string parameter;
        List<object> Parameters;
        public StorageCheckItemPageViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Loaded);
            this.UnLoadedCommand = new DelegateCommand(UnLoaded);
            this.RefreshCommand = new DelegateCommand(Refresh);
            this.QueryCommand = new DelegateCommand<string>(Query);
            this.RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            this.SearchAction = new Action<string>(Search);
            this.MenuCommand = new DelegateCommand<string>(Menu);
        } 
        private void Loaded()
        {
            this.MenuInit();

            // The text holds only the literal {0} and {1} braces. Any other brace would break
            // string.Format in Query and the brace-stripping regex in RefreshRow. WHERE 1 = 1 lets
            // every filter fragment begin with "and".
            BaseSql = @"
                         SELECT t.id,
                              t.inner_number,
                              t.snapshot_time,
                              t.check_date,
                              t.check_user,
                              t.modify_date,
                              t.modify_user,
                              t.status,
                              t.memo1,
                              t.memo2,
                              t.create_date,
                              t.create_user
                         FROM T_STORAGE_CHECK t
                         WHERE 1 = 1 {0} {1}
                            ";
            BaseSqlOrder = " ORDER BY t.id";
            // BaseSql must be assigned before this call, since Query formats it.
            this.Query("1");
        }
        /// <summary>
        /// Type "1" restarts at the first window and type "2" moves the window forward by 5000
        /// rows. Any other value keeps the current PageArgument bounds.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                parameter = "";
                Parameters = new List<object>();
                // The ? placeholders are positional, so each value is added to Parameters in the
                // same order its fragment is appended. The Goods and Shift filters keep a check
                // when at least one of its items matches the item code or block name.
                if (!string.IsNullOrEmpty(Goods))
                {
                    parameter += " and exists (SELECT  null   FROM t_Storage_Check_Item i left join t_storage_item si  on i.storage_item_id = si.id  where i.storage_check_id = t.id  and si.code = ?) ";
                    Parameters.Add(Goods);
                }
                if (!string.IsNullOrEmpty(Shift))
                {
                    parameter += " and exists (SELECT null FROM t_Storage_Check_Item i left join t_storage_block sb on i.storage_block_id = sb.id where i.storage_check_id = t.id and sb.name = ?) ";
                    Parameters.Add(Shift);
                }
                if (!string.IsNullOrEmpty(Status))
                {
                    parameter += " and  t.status = ?";
                    Parameters.Add(Status);
                }
                if (!string.IsNullOrEmpty(Operator))
                {
                    parameter += " and  t.check_user = ?";
                    Parameters.Add(Operator);
                }
                if (this.StartTime.HasValue)
                {
                    // Writes only the date part, in invariant yyyy-MM-dd text, to fit the
                    // 'yyyy-MM-dd' mask below. trunc on create_date makes both bounds whole days and inclusive.
                    string startTime = StartTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string parameterStart = "TO_DATE('" + startTime + "','yyyy-MM-dd')";
                    parameter += string.Format(" AND trunc(t.create_date)>={0}", parameterStart);
                }
                if (this.EndTime.HasValue)
                {
                    string endTime = EndTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string parameterEnd = "TO_DATE('" + endTime + "','yyyy-MM-dd')";
                    parameter += string.Format(" AND trunc(t.create_date)<={0}", parameterEnd);
                }
                // With the default PageCount of 5000, a type "1" call sets RowsStart 5000 and
                // RowsEnd 0. A following type "2" call gives RowsEnd 5000 and RowsStart 10000, and
                // another gives 10000 and 15000.
                if (type == "1")//查询
                {
                    PageArgument.RowsStart = this.PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")//刷新
                {
                    // RowsEnd must take the old RowsStart before RowsStart is raised; swapping
                    // these two lines would make both bounds equal.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // {0} receives the accumulated filter text and {1} the ORDER BY clause. The page
                // bounds go to ConvertSql together with the formatted statement.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(this.QuerySql))
                {
                    BackgroundWorker bgw = new BackgroundWorker();
                    // The table is cleared on the UI thread before the worker starts, so the grid
                    // shows no stale rows while loading.
                    DataList?.Clear();
                    IsLoading = true;
                    bgw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // This runs off the UI thread. Its ? placeholders are matched by the
                            // Parameters array, and the added IsSelected column defaults to false.
                            DataTable dtTemp = DataRequest.Query(this.QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dtTemp;
                        }
                        catch (Exception ex)
                        {
                            // On failure the message is shown and e.Result stays null. The
                            // completed handler then sets DataList to null and TotalCount to 0.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bgw.RunWorkerCompleted += (sender, e) =>
                    {
                        // RunWorkerCompleted runs back on the thread that started the worker, so
                        // the bound table and IsLoading change on the UI thread.
                        this.DataList = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    bgw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Dispatches on the menu key. addByDiff, add and view pass the grid's current Row to their
        /// dialog, while edit and solve use the single row whose IsSelected cell is checked.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("addByDiff"))
            {
                try
                {
                    StorageCheckItemAddByDiffWindow win = new StorageCheckItemAddByDiffWindow();
                    (win.DataContext as StorageCheckItemAddByDiffWindowViewModel).ParaRow = this.Row;
                    win.ShowDialog();
                    if (win.DialogResult == true)
                    {
                        this.Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("add"))
            {
                try
                {
                    StorageCheckItemAddByResultWindow win = new StorageCheckItemAddByResultWindow();
                    (win.DataContext as StorageCheckItemAddByResultWindowViewModel).ParaRow = this.Row;
                    win.ShowDialog();
                    if (win.DialogResult == true)
                    {
                        this.Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            else if (aOperType.Equals("edit"))
            {
                // Each IsSelected cell is read through bool.Parse on its text. A null DataList
                // yields a null list, which shows the select-one prompt, just as zero or several
                // checked rows do.
                List<string> idList = DataList?.AsEnumerable().Where(i => bool.Parse((i["IsSelected"].ToString()))).Select(i => i["ID"].ToString()).ToList();
                if (idList == null || idList.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    // The checked ID is looked up again in DefaultView so the dialog receives a
                    // DataRowView, not a DataRow.
                    StorageCheckItemEditWindow win = new StorageCheckItemEditWindow();
                    (win.DataContext as StorageCheckItemEditWindowViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().First(r => r["ID"].ToString() == idList[0]);
                    win.ShowDialog();
                    if (win.DialogResult == true)
                    {
                        // Query("1") resets paging, so after a save the grid returns to the first
                        // window.
                        this.Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            else if (aOperType.Equals("view"))
            {
                try
                {
                    StorageCheckItemDetailWindow win = new StorageCheckItemDetailWindow();
                    (win.DataContext as StorageCheckItemDetailWindowViewModel).ParaRow = this.Row;
                    win.ShowDialog();
                    if (win.DialogResult == true)
                    {
                        this.Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            else if (aOperType.Equals("solve"))
            {
                // The same exactly-one-checked-row rule as edit applies before the resolve dialog
                // opens.
                List<string> idList = DataList?.AsEnumerable().Where(i => bool.Parse((i["IsSelected"].ToString()))).Select(i => i["ID"].ToString()).ToList();
                if (idList == null || idList.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    StorageCheckItemSolveWindow win = new StorageCheckItemSolveWindow();
                    (win.DataContext as StorageCheckItemSolveWindowViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().First(r => r["ID"].ToString() == idList[0]);
                    win.ShowDialog();
                    if (win.DialogResult == true)
                    {
                        this.Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
        }
        private void UnLoaded()
        {

        }
        /// <summary>
        /// Refresh also restarts from the first window instead of moving to the next one.
        /// </summary>
        private void Refresh()
        {
            Query("1");
        }
        public void Search(string str)
        {

        }
        private void RowDoubleClick()
        {

        }
        /// <summary>
        /// Re-reads one record by ID and copies its values into the matching rows of DataList in
        /// place; a null id does nothing. The regex removes the {0} {1} slots, which sit on one
        /// line as "." requires, so the inner query runs unfiltered and needs no ? values. The
        /// outer select puts a constant RN column of 0 before the base columns.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue) return;
            string tempSql = @"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ";
            string SqlStr = string.Format(tempSql, Regex.Replace(BaseSql, @"\{.*\}", ""), id);
            DataTable dtTemp = DataRequest.Query(SqlStr, DataColumnUtils.IsSelectedDefaultTrue); ;
            DataRow dRow = dtTemp?.Rows[0];
            // Assigning ItemArray overwrites each matching row's values, so the fetched row must
            // line up with DataList's column layout.
            this.DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => { r.ItemArray = dRow.ItemArray; });
        }
        private void MenuInit()
        {

        }
        /// <summary>
        /// Bound by the view to show or hide menu entries.
        /// </summary>
        public MenuPermition Permition
        {
            get { return this._permition; }
            set
            {
                this._permition = value;
                this.RaisePropertyChanged("Permition");
            }
        }
        /// <summary>
        /// Visibility flags for the add, modify and delete entries. Each starts as
        /// Visibility.Visible, the enum's default value, until it is set.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private System.Windows.Visibility _addVisibleVisibility;
            private System.Windows.Visibility _modVisibleVisibility;
            private System.Windows.Visibility _delVisibleVisibility;
            public System.Windows.Visibility AddVisible
            {
                get { return this._addVisibleVisibility; }
                set
                {
                    this._addVisibleVisibility = value;
                    this.RaisePropertyChanged("AddVisible");
                }
            }
            public System.Windows.Visibility ModVisible
            {
                get { return this._modVisibleVisibility; }
                set
                {
                    this._modVisibleVisibility = value;
                    this.RaisePropertyChanged("ModVisible");
                }
            }
            public System.Windows.Visibility DelVisible
            {
                get { return this._delVisibleVisibility; }
                set
                {
                    this._delVisibleVisibility = value;
                    this.RaisePropertyChanged("DelVisible");
                }
            }
        }
    }
}
