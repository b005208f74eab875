/*
 * Backs a WPF window that lists the change records of one storage item in one storage block,
 * taking both ids from ParaRow when the window loads. Loaded builds a SQL template with the ids
 * written into it and two empty slots, one for a filter and one for the order clause, then calls
 * Query. Query fills the slots, passes the text and the paging bounds kept in PageArgument to
 * SqlUtils.ConvertSql, and runs the request on a BackgroundWorker, replacing DataList when the
 * worker finishes. The bounds carry over between calls, so a "2" query continues from an earlier
 * one. RefreshRow reuses BaseSql, so Loaded must run first.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using Export;
using Primary.Utils;
using System.Text.RegularExpressions;

namespace Primary.Views.WH
{
    class StorageInventoryChangesWindowViewModel : NotificationObject
    {
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand{get;set;}
        public DelegateCommand DetailCommand{get;set;}
        
        /// <summary>
        /// Composite format string set in Loaded, where {0} takes the filter text in parameter and
        /// {1} takes BaseSqlOrder; it is null until Loaded runs.
        /// </summary>
        private string BaseSql;

        private string   BaseSqlOrder;
        
        private DataTable _dataList;
        public DataTable DataList { get { return _dataList; } set { _dataList = value; RaisePropertyChanged("DataList"); } }
        
        private DataRowView _row;
        public DataRowView Row { get { return _row; } set { _row = value; RaisePropertyChanged("Row"); } }
        
        private int? _selectedIndex;
        public int? SelectedIndex { get { return _selectedIndex; } set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }
        private bool? _isLoading = false;
        public bool? IsLoading { get { return _isLoading; } set { _isLoading = value; RaisePropertyChanged("IsLoading"); } }
        
        /// <summary>
        /// First-page size: Query("1") uses it as the opening upper bound, while each "2" step adds
        /// a fixed 5000 instead.
        /// </summary>
        private int _pageCount = 5000;
        public int PageCount { get { return _pageCount; } set { _pageCount = value; RaisePropertyChanged("PageCount"); } }
        
        /// <summary>
        /// Rows in the page just loaded, not a count of every matching record.
        /// </summary>
        private int _totalCount = 0;
        public int TotalCount { get { return _totalCount; } set { _totalCount = value; RaisePropertyChanged("TotalCount"); } }
        
        private string _querySql;
        public string QuerySql { get { return _querySql; } set { _querySql = value; RaisePropertyChanged("QuerySql"); } }

        //将上层的数据传过来
        private DataRowView _paraRow;
        public DataRowView ParaRow { get { return _paraRow; } set { _paraRow = value; RaisePropertyChanged("ParaRow"); } }

        /// <summary>
        /// Extra WHERE text placed at {0}; Query resets it to empty, so no filter is added.
        /// </summary>
        private string parameter;
        /// <summary>
        /// Values sent with QuerySql to DataRequest.Query; created empty on every query.
        /// </summary>
        List<object> Parameters;


        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition { get { return _permition; } set { _permition = value; RaisePropertyChanged("Permition"); } }

        /// <summary>
        /// Visibility flags for add, modify and delete actions, each raising change notification;
        /// MenuInit sets none of them, so they stay at Visible, the enum default.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            Visibility _addVisibleVisibility;
            public Visibility AddVisible { get { return _addVisibleVisibility; } set { _addVisibleVisibility = value; RaisePropertyChanged("AddVisible"); } }

            Visibility _modVisibleVisibility;
            public Visibility ModVisible { get { return _modVisibleVisibility; } set { _modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); } }
         
            Visibility _delVisibleVisibility;
            public Visibility DelVisible { get { return _delVisibleVisibility; } set { _delVisibleVisibility = value; RaisePropertyChanged("DelVisible"); } }
          
        }
        
        public StorageInventoryChangesWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);
        }

        private void Loaded()
        {
            MenuInit();

            // ParaRow must be set before the window loads and must hold both id columns, because
            // their values are written straight into the SQL text here.
            BaseSql=string.Format(@"
                        SELECT t.* from T_STORAGE_CHANGE t
                         WHERE 1 = 1 and t.STORAGE_ITEM_ID = {0}  and t.STORAGE_BLOCK_ID = {1}
                            ",ParaRow["STORAGE_ITEM_ID"],ParaRow["STORAGE_BLOCK_ID"]);
            // Added after the first Format call so these placeholders survive it; had they been in
            // that string, it would have consumed them.
            BaseSql += @" {0} {1} ";
            BaseSqlOrder = " ORDER BY t.id";

            Query("1");
        }

        private void Query(string type)
        {
            try
            {
                parameter = "";
                Parameters = new List<object>();
                // Type "1" starts over: with PageCount 5000 the bounds become RowsStart 5000 and
                // RowsEnd 0.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                // Type "2" moves one page on, so 5000/0 becomes 10000/5000 and then 15000/10000;
                // any other type leaves the bounds as they are and repeats the same page.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                // With the empty filter, the template ends in "... STORAGE_BLOCK_ID = 7 ORDER BY
                // t.id", which goes to ConvertSql with the current bounds.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // DoWork runs off the UI thread, so the bound table is cleared through
                            // the dispatcher.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            IsLoading = true;
                            DataTable dt = Core.Proxy.DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // On a failed request e.Result stays null, so the completion handler
                            // sets DataList to null and also shows the empty-result toast.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // RunWorkerCompleted is raised on the thread that called RunWorkerAsync, here
                    // the UI thread, so DataList is replaced directly.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataList = (DataTable)e.Result;
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Core.Proxy.Language.Get("Lang.QueryEmpty"));
                        }
                        if (DataList != null)
                        {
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
        private void Menu(string aOperType)
        {
            if(aOperType.Equals("print")) {
                List<string> selectIds = DataList?.AsEnumerable().Where(i=> bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                // Only "print" is checked: it needs exactly one row whose IsSelected parses as
                // true, and no table, no selection or several selected rows show the prompt and
                // return.
                if (selectIds == null || selectIds.Count != 1)
                {
                    MessageBox.Show(Core.Proxy.Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
            }
        }

        private void UnLoaded() { }
        private void Refresh() { Query("1"); }
        public void Search(string str) { }
        private void RowDoubleClick() { }

        private void RefreshRow(int? id)
        {
            if (!id.HasValue) { return; }
            // Reruns the base query for one ID. The greedy regex drops everything from the first
            // to the last brace on a line, removing the " {0} {1} " slots, and the result is
            // wrapped with a constant RN column and an ID filter.
            DataTable dt = Core.Proxy.DataRequest.Query($@"select 0 RN,t.* from
                                            ( {Regex.Replace(BaseSql, @"\{.*\}", "")} ) t where t.ID={id} ", DataColumnUtils.IsSelectedDefaultTrue, true);
            // Uses the first returned row, so the record must still exist.
            DataRow dRow = dt?.Rows[0];
            // Copies the new values into every loaded row with that ID rather than swapping rows,
            // so the rows bound to the grid stay the same objects.
            DataList.Select($"[ID] = {id}").ToList().ForEach(r => { r.ItemArray = dRow.ItemArray; });
        }

       
        private void MenuInit()
        {
        }


    }
}
