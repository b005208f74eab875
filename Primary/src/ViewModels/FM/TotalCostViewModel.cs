/*
 * Backs a WPF screen that lists merged cost records and lets the user search, add, edit, delete,
 * import and export them. Every list load builds SQL from the BaseSql template, runs it on a
 * BackgroundWorker and assigns the result to DataTable, which the view binds to. DataTable and the
 * selected Row are the shared state: Update and Distribution act on Row, Delete and IsExistNum
 * read DataTable, and UpdateRow rewrites one row of it in place. Add and Import reload the whole
 * list through Query, while Update refreshes only the edited row.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Primary.Utils;
using Primary.Views.FM;
using Primary.Views.WIN;
using Primary.ViewModels.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Property bag with no logic; apart from the bool IsSelected, the numeric fields are nullable,
    /// so a missing value stays null instead of becoming zero.
    /// </summary>
    public class TotalCostData
    {
        public Boolean IsSelected { get; set; }
        public String WAYBILLNUM { get; set; }
        public decimal? NUMBEROFPIECES { get; set; }
        public decimal? WEIGHT { get; set; }
        public decimal? VOLUME { get; set; }
        public decimal? MONEY { get; set; }
        public String MEMO { get; set; }
        public string HINT_INFORMATION { get; set; }
        public int? COMPARISON_RESULT { get; set; }
        public decimal? FORECAST_COST { get; set; }
        public decimal? SERVICEPROVIDER_FORECAST_COST { get; set; }
        public decimal? DIFF_AMOUNT { get; set; }
        public decimal? DIFF_WEIGHT { get; set; }
    }

    /// <summary>
    /// Inherits Prism's NotificationObject, whose RaisePropertyChanged is what the bindable
    /// property setters below call so the view updates.
    /// </summary>
    class TotalCostViewModel : NotificationObject
    {
        #region Properties
        /// <summary>
        /// Exposed as a plain Action so the view can hand over the search text directly; it just
        /// forwards to Search.
        /// </summary>
        public Action<String> SearchAction { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand DistributionCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        /// <summary>
        /// Template with one {0} slot: Query fills it with an empty string, Search with a name
        /// filter and UpdateRow with an id filter. "where 1=1" lets each filter start with "and"
        /// whether or not other conditions exist, and the provider name comes back as the extra
        /// column sname.
        /// </summary>
        public string BaseSql { get; set; } = @"select t.*,s.name sname
                              from t_merged_cost t
                              left join t_service_provider s
                                on t.service_provider_id = s.id where 1=1 {0}";

        private DataTable _dataTable;
        /// <summary>
        /// The grid binds here; only assigning a new table raises the change, which is why Delete
        /// replaces the instance after removing rows.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                this._dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        private bool _isLoading = false;
        /// <summary>
        /// Set to true from inside DoWork on the worker thread and back to false in
        /// RunWorkerCompleted, so it spans the whole query.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        private DataRowView _row;
        /// <summary>
        /// Row currently selected in the grid; null means nothing is selected, which Update reports
        /// and Distribution silently ignores.
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return this._row;
            }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        #endregion Properties
        /// <summary>
        /// Commands are wired first, then Query runs, so creating the view model already starts a
        /// background load.
        /// </summary>
        public TotalCostViewModel()
        {
            this.SearchAction = new Action<String>(this.Search);
            this.AddCommand = new DelegateCommand(this.Add);
            this.UpdateCommand = new DelegateCommand(this.Update);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.DistributionCommand = new DelegateCommand(this.Distribution);
            this.ExportCommand = new DelegateCommand<DataGrid>(Export);
            this.ImportCommand = new DelegateCommand(this.Import);
            this.DownloadTemplateCommand = new DelegateCommand(DownLoadTemplate);
            Query();
        }

        /// <summary>
        /// Loads the unfiltered list without blocking the UI. The old rows are cleared through the
        /// dispatcher because the bound table belongs to the UI thread. The query runs in DoWork,
        /// and its table is passed via e.Result to RunWorkerCompleted, which assigns it. If DoWork
        /// throws, a message is shown and e.Result stays null, so DataTable is set to null.
        /// </summary>
        public void Query()
        {
            try
            {
                string sql = string.Format(BaseSql, "");
                if (!String.IsNullOrEmpty(BaseSql))
                {
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e) {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => this.DataTable?.Clear()));
                            this.IsLoading = true;
                            DataTable dataTable = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e) {
                        this.DataTable = (DataTable)e.Result;
                        this.IsLoading = false;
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
        /// Same background pattern as Query, but with a name filter. Single quotes are doubled
        /// first, so O'Neil becomes "and t.name like '%O''Neil%'". A null name formats as an empty
        /// string, giving '%%', which matches every non-null name.
        /// </summary>
        public void Search(String name)
        {
            try
            {
                string search = string.Format(@"and t.name like '%{0}%'", name?.Replace("'", "''"));
                string sql = String.Format(BaseSql, search);
                if (!String.IsNullOrEmpty(sql))
                {
                    System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
                    backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e) {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => this.DataTable?.Clear()));
                            this.IsLoading = true;
                            DataTable dataTable = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e) {
                        this.DataTable = (DataTable)e.Result;
                        this.IsLoading = false;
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
        /// Reloads the full list only when the dialog reports success (ShowDialog returns true);
        /// cancelling leaves the grid untouched.
        /// </summary>
        public void Add()
        {
            var addView = new TotalCostAddWindow();
            if (addView.ShowDialog() == true)
            {
                Query();
            }
        }

        /// <summary>
        /// Passes the selected row's ID to the dialog's view model before showing it. On success,
        /// only that row is re-read through UpdateRow instead of reloading everything, so the rest
        /// of the grid is left as it is.
        /// </summary>
        public void Update()
        {
            if (Row != null)
            {
                var addView = new TotalCostAddWindow();
                (addView.DataContext as TotalCostAddViewModel).Id = Converter.Convert<int>(Row["ID"].ToString());
                if (addView.ShowDialog() == true)
                {
                    UpdateRow(Converter.Convert<int>(Row["ID"].ToString()));
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// Deletes every row whose IsSelected column parses as true, in one server call.
        /// Boolean.Parse throws on any other text, and the outer catch shows that message. Rows are
        /// removed locally only after a "success" status; on failure the table is left unchanged.
        /// </summary>
        public void Delete()
        {
            try
            {
                List<DataRow> selectedDataRows = (from i in DataTable.AsEnumerable()
                                                  where Boolean.Parse(i["IsSelected"].ToString()) == true
                                                  select i).ToList();
                if (selectedDataRows.Count > 0)
                {
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Data"),
                                                 Language.Get("Lang.Title.Alert"),
                                                 MessageBoxButton.OKCancel,
                                                 MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        List<object> delArr = new List<object>();
                        List<DataRow> constRow = new List<DataRow>();
                        foreach (DataRow row in selectedDataRows)
                        {
                            // Each row becomes an object with the single key "id", so two rows
                            // serialize to something like [{"id":5},{"id":9}].
                            Dictionary<string, long> args = new Dictionary<string, long>();
                            args.Add("id", Int64.Parse(row["ID"].ToString()));
                            delArr.Add(args);
                            constRow.Add(row);
                        }
                        try
                        {
                            var json1 = JsonConvert.SerializeObject(delArr);
                            var res = DataRequest.Post<int?>("/fm/cost/deleteMergedCost", json1, 300000, true);
                            if (res.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var row in constRow)
                                {
                                    DataTable.Rows.Remove(row);
                                }
                                // DefaultView.ToTable returns a new table, so the DataTable setter
                                // raises its change and the grid rebinds to the trimmed rows.
                                DataTable = DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }
                        }
                        catch (Exception e)
                        {

                            MessageBox.Show(e.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Opens the cost-sharing dialog for the selected row's NUM; with no selection it does
        /// nothing and shows no message.
        /// </summary>
        public void Distribution()
        {
            if (Row != null)
            {
                var addView = new CostSharingWindow();
                (addView.DataContext as CostSharingViewModel).CostNo = Row["NUM"].ToString();
                addView.ShowDialog();
            }
        }

        /// <summary>
        /// Checks on the server whether the number exists as a batch_num in t_site_forwarding,
        /// doubling quotes as Search does. It returns true for one or more matches.
        /// </summary>
        public Boolean QueryNum(string num)
        {
            string sql = string.Format(@"select t.batch_num from t_site_forwarding t where t.batch_num='{0}'", num?.Replace("'", "''"));
            var result = DataRequest.Query(sql);
            if (result.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks only at rows already loaded in DataTable, comparing NUM as an exact string. After
        /// a Search only the filtered rows are checked, and rows posted earlier in the same import
        /// are not present until Query runs at the end.
        /// </summary>
        public Boolean IsExistNum(String num)
        {
            var res = from p in DataTable.AsEnumerable()
                      where p["NUM"].ToString() == num
                      select p;
            if (res.Count() > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Re-reads one record and copies it over the matching local rows. For id 42 the SQL gets
        /// "and t.id=42" and the local filter is "[ID] = 42". ItemArray is assigned by position,
        /// which works because the same BaseSql and column option give the same column layout. With
        /// no returned rows, Rows[0] throws.
        /// </summary>
        public void UpdateRow(int? id)
        {
            if (id == null) return;
            string search = string.Format("and t.id={0}", id);
            string sql = string.Format(BaseSql, search);
            DataTable dt = DataTable.Clone();
            dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            var returnData = dt?.Rows[0];
            DataTable.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                r.ItemArray = returnData.ItemArray;
            });
        }

        /// <summary>
        /// The template headers are the localized labels. Import maps these same six labels back to
        /// NAME through MEMO, so the two lists must change together.
        /// </summary>
        public void DownLoadTemplate()
        {
            List<ExcelGridTextColumn> exportColumns = new List<ExcelGridTextColumn>();
            exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CostName"), "NAME"));
            exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "AMOUNT"));
            exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.AmountTypes"), "TYPE"));
            exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CostNo"), "NUM"));
            exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Permission.R_LabelConfig"), "MARK"));
            exportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            ExportUtils.DownloadTemplate(exportColumns, Language.Get("Lang.TotalCostTemplate"));
        }

        /// <summary>
        /// Picks an Excel file, confirms, reads it into a table and posts each valid row
        /// separately. All problems are collected into one message shown at the end.
        /// </summary>
        public void Import()
        {
            // 选择文件
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                var result1 = MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.ImportData"),
                                                 Language.Get("Lang.Title.Alert"),
                                                 MessageBoxButton.OKCancel,
                                                 MessageBoxImage.Question);
                if (result1 == MessageBoxResult.OK)
                {
                    // 转为datatable
                    Dictionary<String, String> keyPairs = new Dictionary<string, string>();
                    keyPairs.Add(Language.Get("Lang.CostName"), "NAME");
                    keyPairs.Add(Language.Get("Lang.Money"), "AMOUNT");
                    keyPairs.Add(Language.Get("Lang.AmountTypes"), "TYPE");
                    keyPairs.Add(Language.Get("Lang.CostNo"), "NUM");
                    keyPairs.Add(Language.Get("Lang.Permission.R_LabelConfig"), "MARK");
                    keyPairs.Add(Language.Get("Lang.Memo"), "MEMO");
                    DataTable data = new DataTable();
                    data = ExcelHelper.ExcelToTable(openFileDialog.FileName, keyPairs, "");
                    //提交数据请求导入操作
                    String message = "";
                    // Checks run in order, and the first failing check adds its text and skips to
                    // the next row. Rows are saved one at a time, so rows saved before a later
                    // failure stay saved.
                    foreach (DataRow row in data.Rows)
                    {
                        // Amount is converted to decimal here, before any check runs.
                        var args = new
                        {
                            name = row["NAME"].ToString(),
                            amount = Converter.Convert<decimal>(row["AMOUNT"].ToString()),
                            type = row["TYPE"].ToString(),
                            num = row["NUM"].ToString(),
                            mark = row["MARK"].ToString(),
                            memo = row["MEMO"].ToString()
                        };
                        if (string.IsNullOrWhiteSpace(Converter.Convert<string>(args.name)))
                        {
                            message += Language.Get("Lang.Alert.Required", "Lang.CostName");
                            message += "\r\n";
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(Converter.Convert<string>(args.amount)))
                        {
                            message += Language.Get("Lang.Alert.Required", "Lang.Money");
                            message += "\r\n";
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(Converter.Convert<string>(args.type)))
                        {
                            message += Language.Get("Lang.Alert.Required", "Lang.AmountTypes");
                            message += "\r\n";
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(Converter.Convert<string>(args.num)))
                        {
                            message += Language.Get("Lang.Alert.Required", "Lang.CostNo");
                            continue;
                        }
                        // A row whose amount converts to integer zero is rejected with the amount
                        // message.
                        if (Converter.Convert<int>(args.amount) == 0)
                        {
                            message += Language.Get("Lang.TheAmountCannotBeLessThan0");
                            message += "\r\n";
                            continue;
                        }
                        if (IsExistNum(args.num))
                        {
                            message += Language.Get("Lang.Alert.Existed", "Lang.CostNo");
                            message += "\r\n";
                            continue;
                        }
                        // Only for this one type value must the number also exist as a forwarding
                        // batch, checked on the server through QueryNum.
                        if (Converter.Convert<string>(args.type) == "站点转发")
                        {
                            if (!QueryNum(args.num))
                            {
                                message += Language.Get("Lang.Alert.NotExist", "Lang.CostNumber");
                                message += "\r\n";
                                continue;
                            }
                        }
                        var json1 = JsonConvert.SerializeObject(args);
                        var res = DataRequest.Post<int?>("/fm/cost/addMergedCost", json1, 300000, true);
                        if (res.Status == "success")
                        {
                        }
                        else
                        {
                            // A failed save adds the server message and stops the loop, so the
                            // remaining rows are not processed.
                            message = message + Language.Get("Lang.SaveFailed") + res.Message;
                            break;
                        }
                    }
                    // Query runs whether or not there were messages, so rows saved before any
                    // failure show up in the grid.
                    if (!String.IsNullOrEmpty(message))
                    {
                        TextWindow window = new TextWindow();
                        window.Text = message;
                        window.ShowDialog();
                    }
                    else
                    {
                        Toast.Show(Language.Get("Lang.ImportSuccess"));
                    }
                    Query();
                }
            }
        }

        /// <summary>
        /// Exports the currently loaded table, which is already filtered after a Search, with ten
        /// columns including the audit fields. ExportWindow receives this same DataTable instance
        /// and is opened non-modally. A null table or one with no columns stops with a message.
        /// </summary>
        public void Export(DataGrid dg)
        {
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> ExportColumns = new List<ExcelGridTextColumn>();
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CostName"), "NAME"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "AMOUNT"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.AmountTypes"), "TYPE"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CostNo"), "NUM"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Permission.R_LabelConfig"), "MARK"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));
            ExportColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedTime"), "MODIFY_DATE"));
            var exportWindow = new ExportWindow();
            (exportWindow.DataContext as ExportViewModel).DataSouce = DataTable;
            (exportWindow.DataContext as ExportViewModel).Columns = ExportColumns;
            (exportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.TotalCost");
            exportWindow.Show();
        }
    }
}
