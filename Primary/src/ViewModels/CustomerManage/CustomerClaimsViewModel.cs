/*
 * Loads customer claim records (tt_compensation_agreement joined to t_client) into a bound
 * DataTable and offers commands to download, export, import, add, edit and delete them. Query and
 * Search run their SQL on a BackgroundWorker and replace DataTable when the worker completes,
 * while UpdateRow patches matching rows in place after an edit. Delete reads the IsSelected column
 * that the query call requests through DataColumnUtils.IsSelectedDefaultFalse, and Download and
 * Update act on the selected Row. Import checks each spreadsheet row, resolves client names to ids
 * through a client list cached on first use, and posts every accepted row in one batch before
 * reloading.
 */
using Controls;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.CustomerManage
{
    class CustomerClaimsViewModel : NotificationObject
    {

        #region ICommand
        /// <summary>
        /// Exposed as a plain Action rather than a command, so the view can pass the search text
        /// straight into Search.
        /// </summary>
        public Action<string> SearchAction { get; private set; }

        public DelegateCommand DownloadProtocol { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        #endregion

        /// <summary>
        /// Backing field for SelectionFormat; the setter raises a change notification on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        private string _selectionFormat;
        public string SelectionFormat
        {
            get => _selectionFormat;
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged(nameof(SelectionFormat));
            }
        }

        /// <summary>
        /// Holds the last query or search result. Query and Search replace it whole, which raises
        /// PropertyChanged; UpdateRow edits its rows in place without raising it.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// 解析之前的数据表格
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                RaisePropertyChanged(nameof(DataTable));
            }
        }
        /// <summary>
        /// 是否正在加载
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// 是否正在加载
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }
        /// <summary>
        /// The grid's selected row. Download and Update read CLIENT_ID and NAME from it and return
        /// or warn when it is null.
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// 选中的行
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged(nameof(Row));
            }
        }

        /// <summary>
        /// Each command is bound to its handler before Query runs, so the grid starts loading as
        /// soon as the view model is constructed.
        /// </summary>
        public CustomerClaimsViewModel()
        {
            SearchAction = Search;
            DownloadProtocol = new DelegateCommand(Download);
            DeleteCommand = new DelegateCommand(Delete);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownLoadTemplate);
            UpdateCommand = new DelegateCommand(Update);
            AddCommand = new DelegateCommand(Add);
            // Query returns at once and DataTable stays null until the background load completes.
            this.Query();
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        public void Download()
        {
            // The outer catch reports errors raised before the download starts, such as the
            // agreement lookup failing; errors raised inside the worker are caught per item.
            try
            {
                if (Row != null)
                {
                    // Base address of the file server; each agreement path is joined to it with a
                    // slash to form the download address.
                    string FileServerURL = ConfigurationManager.AppSettings["server.file.url"];

                    // 本地缓存文件夹
                    string dir = AppDomain.CurrentDomain.BaseDirectory + $"cache\\";
                    // The client id is formatted straight into the SQL text, so the lookup returns
                    // the agreement paths stored for that one client.
                    string strSql = string.Format(@" SELECT t.agreement FROM  tt_compensation_agreement t where t.client_id={0}", Row["CLIENT_ID"]);
                    var items = Core.Proxy.DataRequest.QueryList<string>(strSql);
                    // A null first value means the client's record has no agreement file, so the
                    // user is told and no save dialog opens.
                    if (items[0] == null)
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.CustomerNoUpload"));
                        return;
                    }
                    // The suggested file name is the client name followed by the localized
                    // agreement label, and only .pdf files are offered.
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.DefaultExt = "pdf";
                    sfd.Filter = "pdf files|*.pdf";
                    sfd.FileName = Row["NAME"].ToString() + Core.Proxy.Language.Get("Lang.Agreement");
                    sfd.AddExtension = true;
                    sfd.RestoreDirectory = true;
                    if (sfd.ShowDialog() == true)
                    {
                        // The download runs on a worker thread so the window stays responsive
                        // while the file transfers.
                        BackgroundWorker backgroundWorker = new BackgroundWorker();
                        backgroundWorker.DoWork += (ee, se) =>
                        {
                            foreach (var item in items)
                            {
                                // Each path has its own try block, so a failed download shows its
                                // message and the loop moves on to the next path.
                                try
                                {
                                    if (!System.IO.Directory.Exists(dir))
                                    {
                                        System.IO.Directory.CreateDirectory(dir);
                                    }

                                    System.Net.WebClient client = new System.Net.WebClient();
                                    // The file is written directly to the path chosen in the save
                                    // dialog.
                                    client.DownloadFile($@"{FileServerURL}/{item}", sfd.FileName);
                                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.DownloadCompletedOpenNow"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) ==
                                                    MessageBoxResult.Yes)
                                    {
                                        // If the user answers Yes, the saved file is opened with
                                        // the shell's default handler for its type.
                                        System.Diagnostics.Process.Start(sfd.FileName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }
                        };
                        backgroundWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 下载模板
        /// </summary>
        public void DownLoadTemplate()
        {
            // Each entry pairs a localized header with a field name. Import finds columns by these
            // same localized header texts, so a filled template is matched by its headers, not by
            // these field names.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>
            {
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ClientName"), "NAME"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.TotalCompensation"), "TOTALAMOUNT"),
                new ExcelGridTextColumn( Core.Proxy.Language.Get("Lang.Damages"),"PCAMOUNT"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Compensation"), "BCAMOUNT"),
                 new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.StartDateDebitNote"), "DEDUCTIONAMOUNT"),
                new ExcelGridTextColumn( Core.Proxy.Language.Get("Lang.EndDateDebitNote"),"DEDUCTIONBEGINDATE"),
                new ExcelGridTextColumn( Core.Proxy.Language.Get("Lang.DeductibleAmount"),"DEDUCTIONAMOUNT"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo"), "MEMO"),
                new ExcelGridTextColumn( Core.Proxy.Language.Get("Lang.State"),"STATE"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.AmountArrears"), "ARREARS_AMOUNT"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.IsCanShip"), "IS_CAN_SHIP")
            };
            // ExportUtils.DownloadTemplate receives the columns and a localized file name.
            ExportUtils.DownloadTemplate(columns,  Core.Proxy.Language.Get("Lang.SettlementClaimsTemplate"));
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="dg"></param>
        public void Export(DataGrid dg)
        {
            // A null table or one with no columns means nothing has loaded, for example when the
            // query's worker caught an error and left DataTable null.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Field names here must match DataTable's column names, which come from the aliases in
            // Query's SELECT, such as TOTAL_AMOUNT and STUTE.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ClientName"), "NAME"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.TotalCompensation"), "TOTAL_AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Damages"), "PC_AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Compensation"), "BC_AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.AmountArrears"), "ARREARS_AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.IsCanShip"), "IS_CAN_SHIP"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.StartDateDebitNote"), "DEDUCTION_BEGIN_DATE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.EndDateDebitNote"), "DEDUCTION_END_DATE"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.DeductibleAmount"), "DEDUCTION_AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo"), "MEMO"));
            columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.State"), "STUTE"));
            // The export window is opened without blocking and receives the live DataTable, not a
            // copy.
            ExportWindow window = new ExportWindow();
            (window.DataContext as global::Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
            (window.DataContext as global::Controls.ViewModels.ExportViewModel).Columns = columns;
            (window.DataContext as global::Controls.ViewModels.ExportViewModel).Name = Core.Proxy.Language.Get("Lang.SettlementClaims");
            window.Show();
        }

        /// <summary>
        /// 导入
        /// </summary>
        public void Import()
        {
            // Only .xls and .xlsx files can be picked, and the user must also confirm the import
            // before anything is read.
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Filter = "Excel文件|*.xls;*.xlsx"
            };
            if (ofd.ShowDialog() == true && MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.AreYouSure", "Lang.ImportData"),Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Maps each localized spreadsheet header to the column name
                // ExcelHelper.ExcelToTable gives that column. The row checks below read the table
                // by these names.
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.ClientName"), "NAME");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.TotalCompensation"), "TOTAL_AMOUNT");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.Damages"), "PC_AMOUNT");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.Compensation"), "BC_AMOUNT");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.AmountArrears"), "ARREARS_AMOUNT");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.IsCanShip"), "IS_CAN_SHIP");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.StartDateDebitNote"), "DEDUCTION_BEGIN_DATE");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.EndDateDebitNote"), "DEDUCTION_END_DATE");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.DeductibleAmount"), "DEDUCTION_AMOUNT");
                keyValuePairs.Add(Core.Proxy.Language.Get("Lang.Memo"), "MEMO");
                DataTable dataTable = new DataTable();
                dataTable = ExcelHelper.ExcelToTable(ofd.FileName, keyValuePairs);
                // Messages from every rejected row are collected here and shown together after the
                // batch post.
                string errors = "";
                List<dynamic> list = new List<dynamic>();
                int? canShip = null;
                string goodsJson;
                foreach (DataRow row in dataTable.Rows)
                {
                    // Reset for each row so a ship flag from the previous row cannot carry over
                    // into this one.
                    canShip = null;
                    // A name with no exact match in the cached client list is reported and the row
                    // is skipped before any other field is read.
                    if (SelectIdByName(row["NAME"].ToString()) == null)
                    {
                        errors += Core.Proxy.Language.Get("Lang.Alert.Required",
                                    "Lang.ClientName");
                        errors += "\r\n";
                        continue;
                    }
                    // Four labels are accepted: two set the flag to 1 and two set it to 0. Any
                    // other text, including the empty string or a non-string cell, leaves it null,
                    // and the row is rejected further down. The labels that set 1 or 0 include the
                    // ones Query returns for is_can_ship, so a table exported from this grid can
                    // be imported again.
                    switch (row["IS_CAN_SHIP"] as string)
                    {
                         case "可以":
                            canShip = 1;
                            break;
                        case "不可以":
                            canShip = 0;
                            break;
                        case "是":
                            canShip = 1;
                            break;
                        case "否":
                            canShip = 0;
                            break;
                    }
                    // The record's amounts and dates are converted before the required-field
                    // checks run. Status is always 1 for imported rows, which Query shows with its
                    // first status label.
                    var item = new
                    {
                        clientId = SelectIdByName(row["NAME"].ToString()),
                        totalAmount = row["TOTAL_AMOUNT"].ToString().Convert<decimal>(),
                        pcAmount = row["PC_AMOUNT"].ToString().Convert<decimal>(),
                        bcAmount = row["BC_AMOUNT"].ToString().Convert<decimal>(),
                        deductionAmount = row["DEDUCTION_AMOUNT"].ToString().Convert<decimal>(),
                        deductionBeginDate = row["DEDUCTION_BEGIN_DATE"].Convert<System.DateTime>(),
                        deductionEndDate = row["DEDUCTION_END_DATE"].Convert<System.DateTime>(),
                        memo = row["MEMO"].ToString(),
                        status = 1,
                        arrearsAmount = row["ARREARS_AMOUNT"].ToString().Convert<decimal?>(),
                        isCanShip = canShip
                    };
                    // Checks run in this order and the first empty field wins: for example, a row
                    // with both TOTAL_AMOUNT and PC_AMOUNT blank gets only the total-amount
                    // message and is skipped.
                    if (string.IsNullOrWhiteSpace(row["TOTAL_AMOUNT"].ToString()))
                    {
                        errors += Core.Proxy.Language.Get("Lang.Alert.Required",
                                    "Lang.TotalMoney");
                        errors += "\r\n";
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(row["PC_AMOUNT"].ToString()))
                    {
                        errors += Core.Proxy.Language.Get("Lang.Alert.Required",
                                    "Lang.Damages");
                        errors += "\r\n";
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(row["BC_AMOUNT"].ToString()))
                    {
                        errors += Core.Proxy.Language.Get("Lang.Alert.Required",
                                    "Lang.Compensation");
                        errors += "\r\n";
                        continue;
                    }
                    // Only an empty DEDUCTION_AMOUNT or DEDUCTION_BEGIN_DATE is rejected here;
                    // DEDUCTION_END_DATE and ARREARS_AMOUNT may be left blank.
                    if (string.IsNullOrWhiteSpace(row["DEDUCTION_AMOUNT"].ToString()))
                    {
                        errors += Core.Proxy.Language.Get("Lang.Alert.Required",
                                  "Lang.DeductibleAmount");
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(row["DEDUCTION_BEGIN_DATE"].ToString()))
                    {
                        errors += Core.Proxy.Language.Get("Lang.Alert.Required",
                                 "Lang.DateDebitNote");
                        continue;
                    }
                    // A null flag means the IS_CAN_SHIP text matched none of the accepted labels.
                    if (item.isCanShip == null)
                    {
                        errors += Core.Proxy.Language.Get("Lang.Alert.Required",
                                "Lang.IsCanShip");
                        continue;
                    }
                    // Only rows that pass every check reach the list that is posted.
                    list.Add(item);
                }
                // All accepted rows go out in one request, even when other rows were rejected. If
                // every row failed, an empty JSON array is posted.
                goodsJson = JsonConvert.SerializeObject(list);
                // 300000 and true are passed through to DataRequest.Post together with the JSON
                // body.
                var result = Core.Proxy.DataRequest.Post<int?>("/compensationAgreement/addBatch", goodsJson, 300000,true);
                // A failed post adds the server's message to the row errors, so the user sees both
                // in one window.
                if (result.Status != "success") errors += Core.Proxy.Language.Get("Lang.SaveFailed")+ result.Message;
                if (!string.IsNullOrEmpty(errors))
                {
                    // Any collected text, whether from row checks or from the post, is shown in a
                    // modal text window. The success toast appears only when there is none.
                    new TextWindow() { Text = errors }.ShowDialog();
                }
                else
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.ImportSuccess"));
                }
                // Reloads the grid after every import, whether or not it succeeded.
                Query();
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Update()
        {
            // Without a selected row the user is asked to select one and no window opens.
            if (Row != null)
            {
                // The edit window gets the client id and name before it opens.
                CustomerClaimsAddWindow window = new CustomerClaimsAddWindow();
                if (Row != null)
                {
                    (window.DataContext as CustomerClaimsAddViewModel).Id = Row["CLIENT_ID"].ToString().Convert<int>();
                    (window.DataContext as CustomerClaimsAddViewModel).ClientName = Row["NAME"].ToString();
                }
                if (window.ShowDialog() == true)
                {
                    // When the edit dialog returns true, only the edited client's rows are
                    // reloaded instead of running a full Query.
                    UpdateRow(Row["CLIENT_ID"].ToString().Convert<int>());
                }
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
            }
        }

        /// <summary>
        /// Reloads one client's rows in place. Its SELECT has the same columns in the same order as
        /// Query, so each fetched ItemArray lines up with DataTable's columns.
        /// </summary>
        public void UpdateRow(int? id)
        {
            // A null id returns without querying.
            if (!id.HasValue) return;
            string sql = string.Format(@"SELECT t.client_id,
                                           t.total_amount,
                                           t.pc_amount,
                                           t.bc_amount,
                                           t.deduction_amount,
                                           t.deduction_begin_date,
                                           t.deduction_end_date,
                                           t.agreement,
                                           t.memo,
                                           t.arrears_amount,
                                           c.name,
                                           (case t.status
                                             when 1 then
                                              '新建'
                                             when 2 then
                                              '同意'
                                             when 3 then
                                              '已处理'
                                           end) stute,
                                           (case t.is_can_ship when 0 then '不可以' when 1 then '可以' end) is_can_ship
                                      FROM tt_compensation_agreement t
                                     inner join t_client c
                                        on t.client_id = c.id where t.client_id={0}", id);
            var dt = DataTable.Clone();
            // The same DataRequest.Query call as Query is used, so the fetched row has the same
            // columns as DataTable.
            dt = Core.Proxy.DataRequest.Query(sql,
            DataColumnUtils.IsSelectedDefaultFalse, true);
            // Only the first fetched row is used. It is copied into every DataTable row whose
            // CLIENT_ID matches; for id 42 the filter is "[CLIENT_ID] = 42".
            var temp = dt?.Rows[0];
            DataTable.Select(string.Format("[CLIENT_ID] = {0}",id)).ToList().ForEach(r => r.ItemArray = temp.ItemArray);
        }

        /// <summary>
        /// 新增
        /// </summary>
        public void Add()
        {
            // A new record can change the grid in ways one row cannot show, so a confirmed add
            // reloads the whole table.
            CustomerClaimsAddWindow window = new CustomerClaimsAddWindow();
            if (window.ShowDialog() == true)
            {
                Query();
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                // bool.Parse reads each row's IsSelected value. A value other than true or false
                // throws and is reported by the outer catch.
                var list = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                        .Select(i => i["CLIENT_ID"].ToString()).ToList();
                // With no rows selected the user is asked to select data, and nothing is posted.
                if (list.Count > 0)
                {
                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected",
                        "Lang.Data"),Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {

                        // Each selected CLIENT_ID becomes one object with a single "id" key, so
                        // two selected clients 5 and 7 serialize as [{"id":5},{"id":7}].
                        List<object> query = new List<object>();
                        foreach (var id in list)
                        {
                            query.Add(new Dictionary<string, long>() { { "id", long.Parse(id.ToString()) } });
                        }
                        // Errors from serializing or posting are shown, and the method returns
                        // without reloading.
                        try
                        {
                            string data = JsonConvert.SerializeObject(query);
                            var result = Core.Proxy.DataRequest.Post<int?>("/compensationAgreement/delete", data);
                            // Only a "success" status shows the toast and reloads the grid.
                            // Otherwise the server's message is shown and the grid keeps its rows,
                            // including the selected ones.
                            if (result.Status == "success")
                            {
                                Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"    ));
                                Query();
                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
              // The status and is_can_ship codes are turned into display text in SQL. Column order
              // here must stay the same as in UpdateRow and Search, since UpdateRow copies whole
              // ItemArrays.
              string  sql = $@"SELECT t.client_id,
                               t.total_amount,
                               t.pc_amount,
                               t.bc_amount,
                               t.deduction_amount,
                               t.deduction_begin_date,
                               t.deduction_end_date,
                               t.agreement,
                               t.memo,
                               t.arrears_amount,
                               c.name,
                               (case t.status
                                 when 1 then
                                  '新建'
                                 when 2 then
                                  '同意'
                                 when 3 then
                                  '已处理'
                               end) stute,
                               (case t.is_can_ship when 0 then '不可以' when 1 then '可以' end) is_can_ship
                          FROM tt_compensation_agreement t
                         inner join t_client c
                            on t.client_id = c.id
                            ";
                if (!string.IsNullOrEmpty(sql))
                {
                    // The database call runs off the UI thread. RunWorkerCompleted is raised in
                    // the context that started the worker, which is where DataTable is replaced.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The bound table is cleared through the dispatcher because the grid
                            // reads it on the UI thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            var dt = Core.Proxy.DataRequest.Query(sql,
                                DataColumnUtils.IsSelectedDefaultFalse, true);
                            // The fetched table is passed through e.Result to RunWorkerCompleted.
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // After a caught error e.Result stays null, so the completion handler
                            // sets DataTable to null and the grid shows nothing.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // Replacing DataTable raises PropertyChanged, so the grid rebinds to the
                        // new table.
                        DataTable = e.Result as DataTable;
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 模糊查询
        /// </summary>
        public void Search(string name)
        {
            try
            {
                // Single quotes are doubled so the text stays inside the SQL string literal; for
                // example a'b becomes a''b. A null name interpolates as empty text, giving '%%',
                // which matches every name.
                string keyword = name?.Replace("'", "''");
                // Same columns and order as Query, filtered by a LIKE pattern that matches the
                // keyword anywhere in the client name.
                string sql = $@"SELECT t.client_id,
                                               t.total_amount,
                                               t.pc_amount,
                                               t.bc_amount,
                                               t.deduction_amount,
                                               t.deduction_begin_date,
                                               t.deduction_end_date,
                                               t.agreement,
                                               t.memo,
                                               t.arrears_amount,
                                               c.name,
                                               (case t.status
                                                 when 1 then
                                                  '新建'
                                                 when 2 then
                                                  '同意'
                                                 when 3 then
                                                  '已处理'
                                               end) stute,
                                               (case t.is_can_ship when 0 then '不可以' when 1 then '可以' end) is_can_ship
                                          FROM tt_compensation_agreement t
                                         inner join t_client c
                                on t.client_id = c.id where c.name like '%{keyword}%'
                            ";
                if (!string.IsNullOrEmpty(sql))
                {
                    // Uses the same background flow as Query: clear the table on the UI thread,
                    // fetch, then replace DataTable in the completion handler.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            var dt = Core.Proxy.DataRequest.Query(sql,
                                DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = e.Result as DataTable;
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Filled on the first SelectIdByName call and reused afterwards, so clients added later
        /// are not seen until a new view model is created.
        /// </summary>
        private List<Models.Customer> ClientData;

        /// <summary>
        /// Returns the Id of the first client whose name equals the text exactly, using
        /// case-sensitive comparison, converted to int?. It returns null when no client matches.
        /// Import calls it once to validate a row and again to fill clientId.
        /// </summary>
        public int? SelectIdByName(string name)
        {
            ClientData =ClientData ?? new DynamicDataProvider().Client;
            var client = ClientData.Where(i => i.Name == name).ToArray();
            if (client.Count() > 0) return client[0].Id.Convert<int?>();
            return null;
        }
    }
}
