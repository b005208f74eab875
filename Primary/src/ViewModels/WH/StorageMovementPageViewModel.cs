/*
 * Shows storage movement records, each joined to the names of its origin and target storage
 * blocks, filtered by an inclusive create-date range. Loaded must run before any query, because
 * that is where BaseSql and BaseSqlOrder are set. Query, reached through Loaded, Refresh, the view
 * menu or QueryCommand, fills the SQL placeholders, stores the statement in QuerySql and loads it
 * on a BackgroundWorker into DataList. Paging uses PageArgument windows of 5000 rows, but each
 * load replaces DataList instead of appending to it. The "view" menu entry opens a detail window
 * for exactly one checked row and reloads when that window returns true.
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
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.WH
{
    class StorageMovementPageViewModel : NotificationObject
    {
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<String> QueryCommand { get; set; }

        public DelegateCommand RowDoubleClickCommand { get; set; }

        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }

        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }

        private bool? _isLoading = false;
        /// <summary>
        /// Starts at 5000, so a type "1" query asks for the window RowsStart = 5000, RowsEnd = 0.
        /// </summary>
        private int _pageCount = 5000;
        private string BaseSql;
        private string BaseSqlOrder;

        private System.Data.DataTable _dataList;
        public System.Data.DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        private System.Data.DataRowView _row;
        public System.Data.DataRowView Row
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


        public bool? IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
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

        private string _querySql;
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }

        private System.Data.DataRowView _paraRow;
        public System.Data.DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }

        private DateTime? _Starttime;
        public DateTime? Starttime
        {
            get { return _Starttime; }
            set
            {
                _Starttime = value;
                RaisePropertyChanged("Starttime");
            }
        }
        private DateTime? _Endtime;
        public DateTime? Endtime
        {
            get { return _Endtime; }
            set
            {
                _Endtime = value;
                RaisePropertyChanged("Endtime");
            }
        }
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
        private string _types;
        public string Types
        {
            get { return _types; }
            set
            {
                _types = value;
                RaisePropertyChanged("Types");
            }
        }
        private string _state;
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        private string parameter;
        /// <summary>
        /// Rebuilt by each Query call; the values must stay in the same order as the ? placeholders
        /// appended to parameter.
        /// </summary>
        private List<object> Parameters;


        public StorageMovementPageViewModel()
        {
            // The SQL these commands depend on is set in Loaded, not here, so Query must not run
            // before the view has loaded.
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = new Action<string>(Search);
            MenuCommand = new DelegateCommand<string>(Menu);
        }

        private void Loaded()
        {
            MenuInit();
            // {0} receives the date filters and {1} the ORDER BY clause; "WHERE 1 = 1" lets each
            // filter begin with AND.
            BaseSql = " SELECT t.*, origin_block.name o_name, target_block.name t_name\r\n    FROM T_STORAGE_MOVEMENT t\r\n    left join t_storage_block origin_block\r\n      on t.origin_block_id = origin_block.id\r\n    left join t_storage_block target_block\r\n      on t.target_block_id = target_block.id" + "  WHERE 1 = 1 {0} {1}";
            BaseSqlOrder = " ORDER BY t.id desc";
            Query("1");
        }

        private void Query(string type)
        {

            try
            {
                parameter = "";

                Parameters = new List<object>();

                if (Starttime != null)
                {
                    // Writes only the date part, in invariant yyyy-MM-dd text, which is the
                    // 'yyyy-MM-dd' that to_date expects.
                    string startt = Starttime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    Parameters.Add(startt);
                    parameter += " AND trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
                }

                if (Endtime != null)
                {
                    string endt = Endtime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    Parameters.Add(endt);
                    // As with the start filter, trunc compares by calendar day, so records created
                    // at any time on the end date are included.
                    parameter += " AND trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
                }




                // Type "1" returns to the first window; type "2" advances by 5000, e.g. from
                // (5000, 0) to (10000, 5000). The type "2" step is a fixed 5000, so changing
                // PageCount alters only the first window.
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
                // BaseSqlOrder fills {1}, after the filters, so ORDER BY always comes last; the
                // bounds are then passed to SqlUtils.ConvertSql.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // The list is cleared before the worker starts, and the completed handler
                    // replaces it rather than appending, so a type "2" query shows only the next
                    // window, not the rows loaded earlier.
                    DataList?.Clear();
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            e.Result = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                        }
                        catch (Exception ex)
                        {
                            // On failure e.Result is never set, so the completed handler assigns
                            // null to DataList. Menu's null-conditional access then treats this as
                            // no selection.
                            MessageBox.Show(ex.Message);
                        }
                    };

                    bg.RunWorkerCompleted += (sender, e) =>
                    {
                        DataList = (System.Data.DataTable)e.Result;
                        IsLoading = false;
                    };
                    bg.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only "view" is acted on; any other aOperType does nothing.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("view"))
            {
                // Collects the IDs of rows whose IsSelected text parses as true. A null list, or
                // any count other than one, stops with a prompt, so the detail window always gets
                // a single row.
                List<string> ids = this.DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();

                if (ids == null || ids.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    StorageMovementDetailWindow sw = new StorageMovementDetailWindow();
                    (sw.DataContext as StorageMovementDetailWindowViewModel).ParaRow = this.DataList.DefaultView.Cast<DataRowView>().First(v => v["ID"].ToString() == ids[0]);
                    sw.ShowDialog();
                    // Only a true DialogResult reloads, restarting from the first window.
                    if (sw.DialogResult == true)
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

        private void UnLoaded()
        {
        }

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
        /// Re-reads one record and writes its values over the matching rows of DataList, leaving
        /// the rest of the list untouched; a null id does nothing.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            // The regex \{.*\} is greedy, so it removes everything from the first { to the last },
            // here both "{0} {1}", leaving the unfiltered, unordered base query. That query is
            // wrapped as a subquery, filtered by ID and given a leading constant RN column of 0;
            // for id 42 the outer condition is t.ID=42.
            System.Data.DataTable dtDetail = DataRequest.Query(string.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", System.Text.RegularExpressions.Regex.Replace(BaseSql, @"\{.*\}", ""), id), DataColumnUtils.IsSelectedDefaultTrue, true);
            // If no record has that ID, the table is empty and Rows[0] throws.
            System.Data.DataRow dRow = dtDetail?.Rows[0];
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                // ItemArray copies values by position, so the fetched columns must line up with
                // DataList's columns.
                r.ItemArray = dRow.ItemArray;
            });
        }

        #region 菜单权限
        private void MenuInit()
        {

        }

        /// <summary>
        /// The Visibility fields start at their default, Visibility.Visible, so add, modify and
        /// delete all show unless something assigns otherwise.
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

        #endregion
    }
}
