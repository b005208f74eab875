/*
 * Drives the storage block (container) list page. Loaded builds a SELECT over T_STORAGE_BLOCK
 * joined to its type table, and Query loads the first page. Query adds an optional name filter,
 * sets the row window in PageArgument and fills DataList on a BackgroundWorker. Menu dispatches
 * toolbar actions by string key: add through ContainerDefineWindow, print labels for checked rows,
 * delete the current row or all checked rows, import an Excel sheet, or download an empty
 * template. Add and import reload the first page, while deletes remove the affected rows from
 * DataList locally. BaseSql is assigned only in Loaded, so Query and RefreshRow need Loaded to
 * have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models;
using Primary.Utils;
using System.Diagnostics;
using Primary.Views.WH;
using System.Text.RegularExpressions;
using Export;
using System.ComponentModel;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using Controls;
using Core.Proxy;
using LineSetting.ViewModels;
using Microsoft.Win32;
using Primary.Data;

namespace Primary.ViewModels.WH
{
    class ContainerPageViewModel : NotificationObject
    {
        /// <summary>
        /// Format template with two slots: {0} takes the WHERE fragment built in Query and {1}
        /// takes the ORDER BY clause held in BaseSqlOrder.
        /// </summary>
        string BaseSql;
        string BaseSqlOrder;

        /// <summary>
        /// Type names and ids that GetTypeIdByType matches against during import; it fills this
        /// list on first use.
        /// </summary>
        private List<IntEntry> _containerTypes;
        public List<IntEntry> ContainerTypes
        {
            get { return this._containerTypes; }
            set
            {
                this._containerTypes = value;
                this.RaisePropertyChanged("ContainerTypes");
            }
        }




        /// <summary>
        /// Name filter. When it is non-empty, Query adds a contains match on b.name.
        /// </summary>
        private string _container;
        public string Container
        {
            get { return this._container; }
            set
            {
                this._container = value;
                this.RaisePropertyChanged("Container");
            }
        }




        /// <summary>
        /// Rows from the last query. Print and delMany read each row's IsSelected column with
        /// bool.Parse, so that column must hold True or False text.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return this._dataList; }
            set
            {
                this._dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }




        /// <summary>
        /// Current grid row. The single delete sends its ID and removes its underlying DataRow from
        /// DataList.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return this._row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }




        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return this._selectedIndex; }
            set
            {
                this._selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
        }




        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return this._isLoading; }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }



        /// <summary>
        /// Size of the first page window: Query with type "1" sets PageArgument.RowsStart to this
        /// value.
        /// </summary>
        private int _pageCount = 5000;
        public int PageCount
        {
            get { return this._pageCount; }
            set
            {
                this._pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }




        private int _totalCount;
        public int TotalCount
        {
            get { return this._totalCount; }
            set
            {
                this._totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }




        /// <summary>
        /// SQL text that Query builds and then sends to DataRequest.Query from the worker thread.
        /// </summary>
        private string _querySql;
        public string QuerySql
        {
            get { return this._querySql; }
            set
            {
                this._querySql = value;
                this.RaisePropertyChanged("QuerySql");
            }
        }




        private DataRowView _paraRow;
        public DataRowView ParaRow
        {
            get { return this._paraRow; }
            set
            {
                this._paraRow = value;
                this.RaisePropertyChanged("ParaRow");
            }
        }

        /// <summary>
        /// Visibility flags for the add, modify and delete menu items. MenuInit sets none of them,
        /// so each keeps default(Visibility), which is Visible.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                this.RaisePropertyChanged("Permition");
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
                    this.RaisePropertyChanged("AddVisible");
                }
            }


            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set
                {
                    _modVisibleVisibility = value;
                    this.RaisePropertyChanged("ModVisible");
                }
            }

            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set
                {
                    _delVisibleVisibility = value;
                    this.RaisePropertyChanged("DelVisible");
                }
            }

        }


        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<String> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<String> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }

        public ContainerPageViewModel()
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
            // WHERE 1 = 1 lets Query append each filter as an " and ..." fragment without tracking
            // whether it is the first condition.
            BaseSql =
            @"
                        SELECT b.*, t.name type, t.memo typememo
                      FROM T_STORAGE_BLOCK b
                      left join T_STORAGE_BLOCK_TYPE t
                        on b.type_id = t.id
                     WHERE 1 = 1  {0} {1}
                            ";
            BaseSqlOrder = @" ORDER BY t.NAME";
            // Type "1" resets paging to the first window before the initial load.
            Query("1");




        }

        /// <summary>
        /// Rebuilt on every Query call. Parameters must hold one value per ? in parameter, in the
        /// same order.
        /// </summary>
        private string parameter;
        private List<object> Parameters;
        private void Query(string type)
        {
            try
            {
                parameter = "";
                Parameters = new List<object>();
                // The name goes in as a bound parameter and is wrapped in % wildcards by the SQL
                // || concatenation, so Container "A1" matches any name containing A1.
                if (!string.IsNullOrEmpty(Container))
                {
                    parameter += " and b.name like '%'||?||'%'";
                    Parameters.Add(Container);
                }
                // Type "1" sets RowsStart = PageCount and RowsEnd = 0, which is 5000 and 0 by
                // default. Type "2" moves the window forward, so the bounds go 5000/0, then
                // 10000/5000, then 15000/10000. Any other type keeps the previous bounds, and
                // SqlUtils.ConvertSql turns the two bounds into the final SQL.
                if (type == "1")
                {
                    Utils.PageArgument.RowsStart = PageCount;

                    Utils.PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    Utils.PageArgument.RowsEnd = Utils.PageArgument.RowsStart;
                    Utils.PageArgument.RowsStart += 5000;
                }
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), Utils.PageArgument.RowsStart, Utils.PageArgument.RowsEnd);
                if (!String.IsNullOrEmpty(QuerySql))
                {
                    // Old rows are cleared before the fetch, so the grid is empty while loading
                    // and stays empty if the query fails.
                    DataList?.Clear();
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    // DoWork runs on a pool thread. An exception is shown here and leaves e.Result
                    // null, so the completed handler keeps the cleared table.
                    bgWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            var result = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse,true);
                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // RunWorkerCompleted runs on the thread that started the worker, here the UI
                    // thread, which is where DataList is replaced and IsLoading is reset.
                    bgWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        if (e.Result != null)
                        {
                            DataList = (DataTable)e.Result;
                        }
                        IsLoading = false;
                    };
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each key is tested by its own if, so a call runs only the branch whose text matches, and
        /// an unknown key does nothing.
        /// </summary>
        private void Menu(String aOperType)
        {
            if (aOperType.Equals("add"))
            {
                try
                {

                    // The dialog gets a detached row from DataList.NewRow, so it has the grid's
                    // columns but is not added to the table. The first page is reloaded only when
                    // the dialog returns true.
                    ContainerDefineWindow win = new ContainerDefineWindow();
                    (win.DataContext as ContainerDefineWindowViewModel).ParaRow = DataList.NewRow();

                    win.ShowDialog();
                    if (win.DialogResult == true)
                    {
                        Query("1");

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("print"))
            {
                // Collects the ID of every row whose IsSelected text parses as true. A null
                // DataList gives null, which the check below treats like an empty selection.
                var selectData = DataList?.AsEnumerable().Where(i =>
          bool.Parse(i["IsSelected"].ToString())).Select(i => Converter.Convert<int?>(i["ID"]))?.ToList() ;
                if (selectData == null||selectData.Count<1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                
                try
                {
                    var query = JsonConvert.SerializeObject(selectData);
                    // On success, Message is appended to the localized server.url text, and the
                    // result is opened through Process.Start with the system's default handler.
                    Result<string> result = DataRequest.Post<string>("/storageBlock/label", query, 300000, true);
                    if (result.Status is "success")
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(Language.Get("server.url") + result.Message);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            // Rethrown so the outer catch reports the failure in a message box.
                            throw;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            if (aOperType.Equals("del"))
            {
                if (Row != null)
                {
                        if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            try
                            {
                                // Single delete sends {"id": n}, while delMany sends
                                // {"blocksList": [{"id": n}, ...]} to the same endpoint.
                                var param = new
                                {
                                    id = Converter.Convert<int?>(Row["ID"].ToString()),
                                };
                                var query = JsonConvert.SerializeObject(param);
                                Result<int?> result = DataRequest.Post<int?>("/storageBlock/delete", query, 300000, true);
                                if (result.Status == "success")
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                    // The deleted row is removed locally instead of re-querying
                                    // the page.
                                    DataList.Rows.Remove(Row.Row);

                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Exception:" + ex.Message); return;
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
                // The checked rows are copied into a separate list, so removing them from
                // DataList.Rows later does not disturb this enumeration.
                List<DataRow> rows = (from r in DataList.AsEnumerable().Where(i =>
            bool.Parse(i["IsSelected"].ToString())) select r).ToList();
                if (rows != null && rows.Count > 0)
                {
                        if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            try
                            {
                                var ids = new List<object>();
                                foreach (DataRow item in rows)
                                {
                                    Dictionary<string, int> id = new Dictionary<string, int>();
                                    // Each ID becomes its own {"id": n} object. int.Parse throws
                                    // for an empty or non-numeric ID before anything is posted,
                                    // and the catch below shows the message.
                                    id.Add("id", int.Parse(item["ID"].ToString()));
                                    ids.Add(id);
                                }
                                var param = new
                                {
                                    blocksList = ids,
                                };
                                var query = JsonConvert.SerializeObject(param);
                                Result<int?> result = DataRequest.Post<int?>("/storageBlock/delete", query, 300000, true);
                                if (result.Status == "success")
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                    foreach (var DataRow in rows)
                                    {
                                        DataList.Rows.Remove(DataRow);
                                    }

                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Exception:" + ex.Message); return;
                            }
                        }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));

                }
            }

            if (aOperType.Equals("import"))
            {

                OpenFileDialog opDig = new OpenFileDialog();
                opDig.Filter = "Excel文件|*.xls;*.xlsx";

                if (opDig.ShowDialog() == true)
                {
                    if (MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.ImportData"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Keys are the localized header texts expected in the sheet, and values
                        // are the column names the loop below reads from the resulting table.
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        dict.Add(Language.Get("Lang.ContainerName"), "NAME");
                        dict.Add(Language.Get("Lang.Section"), "SECTION");
                        dict.Add(Language.Get("Lang.Length"), "HEIGHT");
                        dict.Add(Language.Get("Lang.Width"), "WIDTH");
                        dict.Add(Language.Get("Lang.Height"), "LENGTH");
                        dict.Add(Language.Get("Lang.Types"), "TYPE");
                        dict.Add(Language.Get("Lang.PickingType"), "PICKINGTYPE");
                        dict.Add(Language.Get("Lang.PickingOrder"), "SORTNUMBER");
                        dict.Add(Language.Get("Lang.Memo"), "MEMO");
                        
                        
                        DataTable dt = new DataTable();

                        dt = ExcelHelper.ExcelToTable(opDig.FileName, dict, "");
                        string Error = "";
                        List<object> param = new List<Object>();

                        foreach (DataRow x in dt.Rows)
                        {
                            string PICKINGTYPE = "";
                            // The sheet holds the localized picking type label. It is mapped back
                            // to the stored value Picking or Storage, and any other text leaves it
                            // empty.
                            if (x["PICKINGTYPE"].ToString() == Language.TryGet("Lang.StorageBlcokPickingTypes.Picking"))
                            {
                                PICKINGTYPE = "Picking";
                            }
                            if (x["PICKINGTYPE"].ToString() == Language.TryGet("Lang.StorageBlcokPickingTypes.Storage"))
                            {
                                PICKINGTYPE = "Storage";
                            }
                            // Unlike the dialog's Save, the numeric fields are sent as raw strings
                            // and status is fixed to Usable. type_id is the id whose type name
                            // equals the TYPE cell, or null.
                            var lineInfo = new
                            {
                                name = x["NAME"].ToString(),
                                section = x["SECTION"].ToString(),
                                height = x["HEIGHT"].ToString(),
                                width = x["WIDTH"].ToString(),
                                length = x["LENGTH"].ToString(),
                                status = "Usable",
                                memo = x["MEMO"].ToString(),
                                type_id = GetTypeIdByType(x["TYPE"].ToString()),
                                picking_type = PICKINGTYPE,
                                sort_number = x["SORTNUMBER"].ToString()
                            };
                            // A row without a name adds one line to Error and is skipped, while
                            // the other rows are still collected.
                            if (string.IsNullOrEmpty(lineInfo.name))
                            {


                                Error += Language.Get("Lang.Alert.Required", "Lang.ContainerName");
                                Error += "\r\n";
                                continue;
                            }
                            else
                            {
                                param.Add(lineInfo);
                            }
                        }
                        // All valid rows go in one request, which is sent even when every row was
                        // skipped and the list is empty.
                        string query = JsonConvert.SerializeObject(param);
                        Result<BatchResult> upRes = DataRequest.Post<BatchResult>("/storageBlock/add", query, 300000, true);
                        if (upRes.Status != "success")
                        {
                            Error += Language.Get("Lang.SaveFailed") + upRes.Message;
                        }
                        // Any error, from skipped rows or from the server, shows the collected
                        // text and skips the reload, even though the valid rows may already have
                        // been saved.
                        if (!string.IsNullOrEmpty(Error))
                        {
                            TextWindow win = new TextWindow() { Text = Error };

                            win.ShowDialog();
                            return;
                        }
                        else
                        {
                            Primary.Utils.Toast.Show(Language.Get("Lang.ImportSuccess"));
                            Query("1");
                        }
                    }
                }

            }
            if (aOperType.Equals("download"))
            {
                // The template headers are the same localized labels, in the same order, that the
                // import dictionary keys on, so a filled template maps back onto the import
                // columns.
                ExportUtils.DownloadTemplate(new List<ExcelGridTextColumn>
                {
                    new ExcelGridTextColumn(Language.Get("Lang.ContainerName"), "NAME"),
                    new ExcelGridTextColumn(Language.Get("Lang.Section"), ""),
                    new ExcelGridTextColumn(Language.Get("Lang.Length"), "HEIGHT"),
                    new ExcelGridTextColumn(Language.Get("Lang.Width"), "WIDTH"),
                    new ExcelGridTextColumn(Language.Get("Lang.Height"), "LENGTH"),
                    new ExcelGridTextColumn(Language.Get("Lang.Types"), "STATUS"),
                    new ExcelGridTextColumn(Language.Get("Lang.PickingType"), ""),
                    new ExcelGridTextColumn(Language.Get("Lang.PickingOrder"), ""),
                    new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"),
                }, Language.Get("Lang.Template"));

            }
        }
        /// <summary>
        /// Resolves an imported type name to its id by exact, case-sensitive comparison with each
        /// entry's Name. It loads ContainerTypes from DynamicDataProvider on the first call and
        /// reuses the list after that. With no match it returns null, which import sends as
        /// type_id.
        /// </summary>
        private int? GetTypeIdByType(string TypeId)
        {
            if (ContainerTypes == null)
            {
                DynamicDataProvider d = new DynamicDataProvider();
                ContainerTypes = d.ContainerTypes;
            }

            foreach (IntEntry item in ContainerTypes)
            {
                if (item.Name == TypeId)
                {
                    return item.Value;
                }
            }

            return null;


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
        /// Re-reads one block by id and copies its values over every DataList row with that ID. The
        /// regex strips the {0} {1} placeholders from BaseSql; both sit on one line, so the greedy
        /// match removes both. The resulting unfiltered query is wrapped with a constant RN column
        /// of 0 and filtered by ID, so for id 42 the filter reads t.ID=42.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue) { return; }
            string sql = string.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", Regex.Replace(BaseSql, @"\{.*\}", ""), id);
            DataTable dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            DataRow dRow = dt?.Rows[0];
            DataList.Select($"[ID] = {id}").ToList().ForEach(r => r.ItemArray = dRow.ItemArray);
        }

        private void MenuInit()
        {

        }
    }

}
