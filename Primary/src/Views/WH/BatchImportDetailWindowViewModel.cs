/*
 * Backs a window that shows query results in a DataTable, imports container names and memos from
 * an Excel workbook, and offers a blank template for that import. Query fills BaseSql with a
 * filter and an order clause, narrows it to a row range, runs it on a BackgroundWorker, and
 * assigns the returned table to DataList, whose setter also updates TotalCount. Menu routes string
 * keys from the view to the import and download actions. RefreshRow re-reads one record by ID and
 * copies its values into the matching rows already in DataList.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.WH
{
    internal class BatchImportDetailWindowViewModel : NotificationObject
    {
        private string _windowName;
        public DelegateCommand<DataGrid> LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }
        public string WindowName
        {
            get { return _windowName; }
            set { _windowName = value; RaisePropertyChanged("WindowName"); }
        }

        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            // Assigning a new table also refreshes TotalCount from its row count, so anything
            // bound to TotalCount follows each result set.
            set { _dataList = value; TotalCount = value.Rows.Count; RaisePropertyChanged("DataList"); }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }

        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Page size used when paging restarts with type "1"; later pages advance by a fixed 5000
        /// instead.
        /// </summary>
        private int _pageCount = 5000;
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }


        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }

        private string _querySql;
        private string BaseSql;
        private string BaseSqlOrder;


        public string QuerySql
        {
            get { return _querySql; }
            set { _querySql = value; RaisePropertyChanged("QuerySql"); }
        }

        private DataRowView _paraRow;

        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set { _paraRow = value; RaisePropertyChanged("ParaRow"); }
        }

        /// <summary>
        /// parameter fills the {0} slot of BaseSql and Parameters holds the values sent with the
        /// query; both are reset at the start of every Query call.
        /// </summary>
        private string parameter = "";
        private List<object> Parameters;

        private MenuPermition _permition = new MenuPermition();




        /// <summary>
        /// Holds the Visibility of the add, modify and delete menu entries, each raising change
        /// notification so bound items show or hide when it is set.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _addVisibleVisibility;
            private Visibility _modVisibleVisibility;
            private Visibility _delVisibleVisibility;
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
        #region ＃构造函数及初始化＃
        public BatchImportDetailWindowViewModel()
        {
            LoadedCommand = new DelegateCommand<DataGrid>(Loaded);
            MenuCommand = new DelegateCommand<string>(Menu);
        }

        private void Loaded(DataGrid win)
        {
            WindowName = "hahahaha";
        }
        #endregion
        #region ＃数据查询及相关函数＃

        /// <summary>
        /// Type "1" restarts paging and type "2" moves to the next range; any other value reuses
        /// the current range. Example: "1" with PageCount 5000 gives RowsStart 5000 and RowsEnd 0,
        /// then each "2" gives 10000 and 5000, then 15000 and 10000.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                parameter = "";
                Parameters = new List<object>();
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {

                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // string.Format puts the filter (empty here, since it was just cleared) into {0}
                // and BaseSqlOrder into {1} before ConvertSql applies the row range.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // Clearing first empties the grid while the new rows load.
                    DataList?.Clear();
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // Runs on the worker thread, so the window stays responsive during the
                            // query.
                            var result = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = result;
                        }
                        catch (Exception err)
                        {
                            // A failed query is reported here and leaves e.Result unset.
                            MessageBox.Show(err.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // RunWorkerCompleted runs on the thread that started the worker, so the
                        // bound DataList is replaced there.
                        DataList = e.Result as DataTable;
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        #endregion

        #region ＃菜单相关函数＃
        /// <summary>
        /// Dispatches on the key string sent by the view; "add", "mod", "del" and unknown keys do
        /// nothing.
        /// </summary>
        private void Menu(string aOperType)
        {
            switch (aOperType)
            {
                case "add": break;
                case "mod": break;
                case "del": break;
                case "import":
                    {
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.Filter = "Excel文件|*.xls;*.xlsx"; //设置可读取文件的类型
                        // The import runs only if a file is chosen and the user then confirms with
                        // OK.
                        if (dialog.ShowDialog() == true && MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.ImportData"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            // Maps the localized sheet headers to the NAME and MEMO columns read
                            // below; Dictionary.Add throws if both localized texts are the same.
                            var mappings = new Dictionary<string, string>();
                            mappings.Add(Language.Get("Lang.ContainerName"), "NAME");
                            mappings.Add(Language.Get("Lang.Memo"), "MEMO");
                            DataTable table = new DataTable();
                            table = ExcelHelper.ExcelToTable(dialog.FileName, mappings, "");
                            var msg = "";
                            var containers = new List<object>();
                            // Rows without a name are left out and add one required-field line
                            // each; the rest become name/memo objects. Example: three rows, one
                            // with a blank name, post two objects and leave one message line.
                            foreach (DataRow row in table.Rows)
                            {
                                var container = new { name = row["NAME"], memo = row["MEMO"] };
                                if (container.name == null || container.name is DBNull)
                                { msg += Language.Get("Lang.Alert.Required", "Lang.ContainerName"); msg += "\r\n"; continue; }
                                containers.Add(container);
                            }
                            var str = JsonConvert.SerializeObject(containers);
                            // The remaining rows are posted even when some were skipped, so the
                            // message below can follow a successful save.
                            var updResult = DataRequest.Post<int?>("/storage/add", str, 300000);
                            if (updResult.Status != "success")
                            {
                                msg += Language.Get("Lang.SaveFailed") + updResult.Message;
                            }
                            // Any collected message, from skipped rows or a failed save, is shown
                            // instead of the success toast.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                var win = new Controls.TextWindow() { Text = msg };
                                win.ShowDialog(); return;
                            }
                            Primary.Utils.Toast.Show(Language.Get("Lang.ImportSuccess"));
                        }
                        break;
                    }
                case "download":
                    {
                        // The template carries the same two localized headers that the import
                        // maps, so a filled-in template reads back through those mappings.
                        ExportUtils.DownloadTemplate(new List<Export.ExcelGridTextColumn>() {
                            new Export.ExcelGridTextColumn(Language.Get("Lang.ContainerName"), "NAME"),
                            new Export.ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO") }
                        , Language.Get("Lang.Template"));
                        break;
                    }
                default: break;
            }
        }
        #endregion
        private void UnLoaded()
        {

        }
        /// <summary>
        /// Restarts paging from the first range.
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
        /// The regex is greedy and removes everything from the first { to the last } in BaseSql;
        /// for "select ... {0} order by x {1}" it strips "{0} order by x {1}". The stripped query
        /// is wrapped with a leading RN column of 0 and filtered to the one ID.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue) return;
            var rmsql = Regex.Replace(BaseSql, @"\{.*\}", "");
            var result = DataRequest.Query(string.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", rmsql, id), DataColumnUtils.IsSelectedDefaultTrue);

            // Only the first returned row is used, and its ItemArray is copied whole, so its
            // columns must line up with those of DataList.
            var rows = result?.Rows[0];
            // DataTable.Select with a filter such as "[ID] = 42" finds every row holding that ID,
            // and each one receives the fresh values.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => r.ItemArray = rows.ItemArray);
        }

        private void MenuInit()
        {
        }
    }
}
