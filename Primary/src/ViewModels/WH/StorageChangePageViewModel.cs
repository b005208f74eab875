/*
 * A WPF view model for a stock-quantity page. Loaded builds an SQL template over
 * v_storage_quantity joined to item, client and SKU tables, then runs Query. Query turns the
 * filter properties into a clause plus positional parameters, picks a row window, and loads
 * DataList on a BackgroundWorker. Menu acts on rows ticked through their IsSelected column: it
 * prints labels, downloads a PDF, or opens the inventory-change or detail dialog, and re-queries
 * after a confirmed dialog. Export passes DataList to an export window, using the grid's saved
 * columns or a default list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;
using Primary.Utils;
using Primary.Views.WH;

namespace Primary.ViewModels.WH
{
    class StorageChangePageViewModel : NotificationObject
    {
        #region sql基础变量
        /// <summary>
        /// Composite format template: {0} receives the filter clause built by Query and {1} the
        /// ORDER BY text. It stays null until Loaded runs, so a Query before Loaded fails inside
        /// its try and only shows a message box.
        /// </summary>
        string BaseSql;
        /// <summary>
        /// Passed as {1} of BaseSql, so the ordering always follows every filter condition.
        /// </summary>
        string BaseSqlOrder;
        #endregion sql基础变量

        #region property

        /// <summary>
        /// Starts with a fresh instance so bindings to the visibility flags have an object before
        /// anything replaces it.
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

        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        /// <summary>
        /// A plain delegate rather than a command; it points at Search.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }
        public DelegateCommand ClientCommand { get; set; }

        /// <summary>
        /// Replaced as a whole by each completed query. Its rows carry the IsSelected column that
        /// Menu and Export parse as a bool to find ticked rows.
        /// </summary>
        private DataTable _dataList;

        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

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

        private int? _selectedIndex = null;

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
        /// Nullable busy flag. The query worker and the PDF download set it to true, and their
        /// completion handlers set it back to false.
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
        /// Read only by a type "1" query, where it becomes the first window's RowsStart. With the
        /// default of 5000, the first load asks for rows up to 5000.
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
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        /// <summary>
        /// Holds the final paged statement built by Query. The background worker reads this
        /// property when it runs, instead of a local copy.
        /// </summary>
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

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Free text of item codes, one per line, that Query turns into an IN filter on si.code.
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

        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        #endregion


        public StorageChangePageViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            ClientCommand = new DelegateCommand(Client);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = new Action<string>(Search);
            MenuCommand = new DelegateCommand<string>(Menu);
        }
        #region 执行方法

        /// <summary>
        /// Sets both SQL templates before the first query, because Query formats BaseSql and
        /// BaseSqlOrder and cannot run without them.
        /// </summary>
        private void Loaded()
        {
            MenuInit();

            BaseSql=@"SELECT c.name cname,
                              c.manager_name,
                              t.storage_block_id,
                              t.storage_block_name,
                              t.storage_item_id,
                              t.storage_item_code,
                              t.quantity, 
                              si.image,
                              si.weight,
                              si.length,
                              si.width,
                              si.height,
                              s.name,
                              s.alias
                         FROM v_storage_quantity t
                         left join t_storage_item si
                           on t.storage_item_id = si.id
                         left join t_client c
                           on si.client_id = c.id
                         left join t_sku s
                           on t.storage_item_id = s.storage_item_id where  1=1  {0} {1}";

            BaseSqlOrder = " ORDER BY t.storage_item_code ";

            Query("1");
        }

        /// <summary>
        /// Both are rebuilt at the start of every Query. Each '?' in parameter is bound by
        /// position, so a value must be added to Parameters in the same order its placeholder is
        /// appended to the clause.
        /// </summary>
        string parameter;
        List<object> Parameters;
        /// <summary>
        /// Builds the filter clause, moves the row window and starts a background load. A type of
        /// "1" resets to the first window and "2" advances one window. Any other value keeps the
        /// previous window and only re-applies the filters.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                parameter = "";
                Parameters = new List<object>();

                #region 客户
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The name is bound, not inlined, and wrapped in '%' with Oracle's ||
                    // operator. A name of "ab" therefore matches every client whose name contains
                    // "ab".
                    parameter = parameter + " and c.name like '%'||?||'%'";
                    Parameters.Add(ClientName);
                }
                #endregion 客户
                #region 类型
                // "SKU" keeps rows that found a SKU name through the left join. Any other
                // non-empty Type keeps rows without one, and an empty Type applies no filter.
                if (!string.IsNullOrEmpty(Type))
                {
                    if(Type.Equals("SKU")){
                        parameter += " and s.name is not null ";
                    }else{
                        parameter += " and  s.name is null";
                    }
                }
                #endregion 类型
                #region 编号
                List<string> codeList = new List<string>();
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Splitting on "\n" and trimming each piece also strips a trailing "\r". Text
                    // "A1\r\n\r\nB2" yields the pieces "A1\r", "\r" and "B2", which become the
                    // codes A1 and B2.
                    string[] codes = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                    foreach (var item in codes)
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string code = item.ToString().Trim();
                            codeList.Add(code);
                        }
                    }
                    // The client value was added to Parameters first, so the code values come
                    // after it, matching placeholder order. The OR of chunks sits inside
                    // parentheses so it acts as one condition among the ANDs.
                    parameter += String.Format("and ({0}) ", BuildInCondition(codeList, "si.code"));

                }
                #endregion 编号
                #region 时间
                if (StartTime.HasValue)
                {
                    // Writes only the date part, in invariant yyyy-MM-dd text, to fit the
                    // 'yyyy-MM-dd' mask.
                    string startTime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // The date goes into the SQL as a TO_DATE literal rather than as a bound
                    // parameter. The invariant format on both sides keeps the text and the mask in
                    // agreement.
                    string timeFrom = "TO_DATE('" + startTime + "','yyyy-MM-dd')";
                    // trunc drops the time of create_date so whole days are compared. An item
                    // created late on the end day still passes the <= check below.
                    parameter = parameter + string.Format(" AND trunc(si.create_date)>={0}", timeFrom);
                }

                if (EndTime.HasValue)
                {
                    string endTime = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string timeTo = "TO_DATE('" + endTime + "','yyyy-MM-dd')";
                    parameter = parameter + string.Format(" AND trunc(si.create_date)<={0}", timeTo);
                }
                #endregion 时间

                #region 分页条件
                // With PageCount 5000, the bounds become RowsStart 5000 and RowsEnd 0.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                // The step is a fixed 5000 regardless of PageCount. From start 5000 and end 0 the
                // bounds become start 10000 and end 5000, and another "2" gives 15000 and 10000.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }

                // The filter clause fills {0} and the ordering fills {1}. The formatted statement
                // is then handed to ConvertSql with the two row bounds.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                #endregion 分页条件

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // Empties the current grid at once so stale rows are not shown while loading.
                    // The null check covers the first load, when no table exists yet.
                    DataList?.Clear();
                    var bwData = new BackgroundWorker();
                    bwData.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;

                            // The parameter list is copied to an array when the worker runs, with
                            // one value per '?' in the clause.
                            var data = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = data;
                        }
                        catch (Exception error)
                        {
                            // On failure e.Result is never set, so the completion handler below
                            // assigns null to DataList.
                            MessageBox.Show(error.Message);
                        }
                    };
                    bwData.RunWorkerCompleted += (sender, e) =>
                    {
                        DataList = (DataTable)e.Result;
                        IsLoading = false;
                    };

                    bwData.RunWorkerAsync();
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// Each operation string is checked by its own if. The names differ, so at most one branch
        /// runs per call.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("print"))
            {
                // The query is lazy and is evaluated again at each use. bool.Parse throws if an
                // IsSelected value is not "True" or "False".
                var models = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
              .Select(i => Converter.Convert<int?>(i["STORAGE_ITEM_ID"]));
                if (models == null || models.ToList().Count < 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }

                try
                {
                    var data = new Dictionary<string, object>();


                    // The ticked ids go as a JSON array, for example [12,40].
                    var m = JsonConvert.SerializeObject(models);

                    // This request runs on the calling UI thread, unlike the printOld download.
                    var printresult = DataRequest.Post<String>("/storageItem/label", m, 300000);

                    if (printresult.Status == "success") 
                    {
                        try
                        {
                            // The returned message is appended to the configured server address
                            // and handed to the shell to open.
                            System.Diagnostics.Process.Start(Language.Get("server.url") + printresult.Message);
                        }
                        catch (Exception c)
                        {
                            Console.WriteLine(c);
                            MessageBox.Show(c.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + printresult.Message);
                    }


                    
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    MessageBox.Show(e.Message);
                }
            }
            if (aOperType.Equals("printOld"))
            {
                // Takes the SKU NAME column of each ticked row and joins the values with commas,
                // so two ticked rows give "A,B" in the URL's codes argument.
                var codes = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                .Select(i => i["NAME"].ToString()).ToList();
                if (codes == null || codes.Count < 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                string codeS = string.Join(",", codes);

                try
                {
                    var data = new Dictionary<string, object>();

                    var bwPrint = new BackgroundWorker();
                    bwPrint.DoWork += (sender, e) =>
                    {
                        IsLoading = true;

                        // The body is an empty JSON object; the codes travel only in the query
                        // string.
                        var m = JsonConvert.SerializeObject(data);

                        var printresult = DataRequest.Post<String>("/XXX/XXX/print?type=PDF_4x3&codes=" + codeS, m, 300000);

                        if (printresult.Status == "success" && !string.IsNullOrEmpty(printresult.Data))
                        {
                            string basePath = Environment.CurrentDirectory+ "\\DownloadTemplate";
                            string newFilePath = basePath + "\\SKU-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                            // Base64 uses '+', and a space is not valid Base64. Turning spaces
                            // back into '+' lets FromBase64String accept data whose plus signs
                            // arrived as spaces.
                            printresult.Data = printresult.Data.Replace(' ', '+');
                            // Malformed Base64 throws here, outside the inner try. The
                            // BackgroundWorker then reports the exception through e.Error in the
                            // completion handler.
                            byte[] fileBytes = new MemoryStream(Convert.FromBase64String(printresult.Data)).ToArray();
                            try
                            {
                                if (!Directory.Exists(basePath))
                                {
                                    Directory.CreateDirectory(basePath);
                                }
                                // Creates and closes an empty file first. The FileStream opened
                                // with FileMode.Create then truncates that file and writes the PDF
                                // bytes.
                                File.Create(newFilePath).Close();
                                using (var fileStream = new FileStream(newFilePath, FileMode.Create, FileAccess.Write))
                                {
                                    fileStream.Write(fileBytes, 0, fileBytes.Length);
                                    fileStream.Flush();
                                    fileStream.Close();
                                }
                                // Result is set only after a successful write. Otherwise it stays
                                // null and the completion handler only clears the busy flag.
                                e.Result = newFilePath;
                            }
                            catch (Exception eror)
                            {
                                MessageBox.Show(eror.Message);
                            }
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.PrintFail") + printresult.Message);
                            }
                        };
                    bwPrint.RunWorkerCompleted += (sender, e) =>
                    {
                        if (e.Error != null)
                        {
                            MessageBox.Show(e.Error.Message);
                        }
                        else if (e.Result != null)
                        {
                            // Starting a process on a file path opens the saved PDF with the
                            // program the shell associates with it.
                            System.Diagnostics.Process.Start((string)e.Result);
                        }
                        IsLoading = false;
                    };

                    bwPrint.RunWorkerAsync();
                }
                catch (Exception b)
                {
                    Console.WriteLine(b);
                    // Only exceptions thrown while setting up the worker reach this catch, and
                    // they are rethrown to the caller.
                    throw;
                }
            }

            #region 盘点变更
            if (aOperType.Equals("inventoryChanges"))
            {
                // Exactly one row must be ticked. The window receives the ticked row.
                var models = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (models == null || models.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }

                try
                {
                    // The dialog receives the DataRowView that wraps the ticked DataRow, found by
                    // comparing each view row's Row with it.
                    var win = new StorageInventoryChangesWindow();
                    (win.DataContext as StorageInventoryChangesWindowViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().First(v => v.Row == models[0]);
                    win.ShowDialog();
                    var d = win.DialogResult;
                    if (d == true)
                    {
                        // A confirmed dialog triggers a type "1" query, which reloads from the
                        // first row window.
                        Query("1");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            #endregion 盘点变更
            #region 明细
            if (aOperType.Equals("detail"))
            {
                // Exactly one ticked row is required. The detail window is given the ticked row.
                var ids = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["STORAGE_ITEM_ID"].ToString()).ToList();
                if (ids == null || ids.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }

                try
                {
                    var win = new StorageChangeDetailWindow();
                    (win.DataContext as StorageChangeDetailWindowViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().First(v => bool.Parse(v["IsSelected"].ToString()));
                    win.ShowDialog();
                    var d = win.DialogResult;
                    if (d == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            #endregion 明细

        }
        /// <summary>
        /// Opens the client picker modally. It copies the chosen name into ClientName only when the
        /// dialog returns true, and does not run a query itself.
        /// </summary>
        public void Client()
        {
            var win = new Views.WIN.ClientSelectWindow();
            var d = win.ShowDialog();
            if (d == true)
            {
                ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// Builds the export column list, then opens the export window with the whole DataList. An
        /// empty or missing table stops with a message.
        /// </summary>
        public void Export(DataGrid grid)
        {
            if (DataList == null || DataList.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The grid's ColumnManager id is the key into the saved column settings.
            var key = (string)grid.GetValue(ColumnManager.IdProperty);

            var setting = SerializeUtils.Deserialize<ColumnSettingModel>();
            var cols = new List<Column>();
            // Saved columns for this grid, when present, take precedence over the defaults below.
            // A null key or missing settings falls back to the defaults.
            if (setting != null && key != null && setting.Setting.ContainsKey(key))
            {
                cols = setting.Setting[key];
            }
            var column = new List<Export.ExcelGridTextColumn>();
            foreach (var item in cols)
            {
                column.Add(new Export.ExcelGridTextColumn(item.Header, item.Path));
            }
            if (column.Count.Equals(0))
            {
                // In the default-column path at least one row must be ticked. The tick only gates
                // the export; the window still receives every row of DataList.
                var exportCodes = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (exportCodes == null || exportCodes.Count() == 0)
                {
                    MessageBox.Show(Language.Get("Lang.SelectExportData"));
                    return;
                }

                // Paths are upper case because Oracle reports unquoted aliases such as cname as
                // CNAME.
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Client"), "CNAME"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Id"), "STORAGE_ITEM_ID"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SKU"), "STORAGE_ITEM_CODE"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Image"), "IMAGE"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Length"), "LENGTH"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Width"), "WIDTH"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Height"), "HEIGHT"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Description"), "SUMMARY"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ModifiedTime"), "MODIFY_DATE"));
                column.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
            }


            // Shown without blocking, so the page stays usable while the export window is open.
            var win = new Controls.ExportWindow();
            (win.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Columns = column;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Name = "";
            win.Show();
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


        #endregion 执行方法

        #region method
        /// <summary>
        /// Re-reads one row by id and copies it over the matching DataList rows. A null id returns
        /// without querying.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue)
                return;

            //刷新修改行数据
            var model = DataRequest.Query(string.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", Regex.Replace(BaseSql, "\\{.*\\}", ""), id),
                                            DataColumnUtils.IsSelectedDefaultTrue);
            // Only the first returned row is used.
            var data = model?.Rows[0];

            // DataTable.Select finds rows by their ID column. ItemArray is copied by position, so
            // the re-queried table must match DataList's columns in count and order.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                r.ItemArray = data.ItemArray;
            });
        }

        /// <summary>
        /// Builds one or more "column in (?,?,...)" groups joined by " or ", and appends the values
        /// to Parameters as a side effect. For 2500 codes it returns three groups of 1000, 1000 and
        /// 500 placeholders and adds 2500 values in their original order.
        /// </summary>
        private string BuildInCondition(List<string> values, string column)
        {
            var parts = new List<string>();
            // Chunks of 1000 respect Oracle's limit on the number of items in a single IN list.
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                Parameters.AddRange(chunk);
            }
            // An empty list gives an empty string. Query only calls this when Number is not all
            // whitespace, so at least one code is passed.
            return string.Join(" or ", parts);
        }

        private void MenuInit()
        {
        }

        #endregion method

        #region class

        /// <summary>
        /// Notifying holder of three Visibility flags for add, modify and delete. All three start
        /// as Visible, which is the enum's zero value.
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

        #endregion class
    }
}
