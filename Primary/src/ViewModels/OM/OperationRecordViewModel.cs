/*
 * Backs an operation-record screen. It builds a filtered query over t_order_activity from the
 * bound waybill numbers, operation type and date range, runs it on a BackgroundWorker, and binds
 * the resulting DataTable to the view. The other commands act on the rows whose IsSelected column
 * is true: they delete them on the server, keep or remove them locally, or copy them into
 * SaveData, which Return later puts back. Edits open a dialog and then reload either the whole
 * list or only the edited row through UpdateRow. DataTable is the state all commands share, and
 * most of them show a message and stop when it is null.
 */
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.OM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels.OM
{
    public class OperationRecordViewModel : NotificationObject
    {
        /// <summary>
        /// Query template with a single {0} placeholder that receives the extra conditions; "where
        /// 1=1" lets each appended condition start with "and".
        /// </summary>
        private string BaseSql { get; set; }
        private DataTable _dataTable;
        /// <summary>
        /// Holds a WPF visibility name as text, "Visible" or "Collapsed", for binding the delete
        /// button.
        /// </summary>
        private string _deleteVisi;
        private DataRowView _row;
        private string _operationType;
        /// <summary>
        /// Raw text of the waybill box; Query reads it as one number per line.
        /// </summary>
        public string _number;
        private bool _isLoading;
        private int _totalCount;
        public DateTime? _startTime;
        public DateTime? _endTime;

        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand<string> UpdateCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        public string DeleteVisi
        {
            get { return _deleteVisi; }
            set
            {
                _deleteVisi = value;
                this.RaisePropertyChanged("DeleteVisi");
            }
        }
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        public string OperationType
        {
            get { return _operationType; }
            set
            {
                _operationType = value;
                this.RaisePropertyChanged("OperationType");
            }
        }

        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.RaisePropertyChanged("Number");
            }
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }
        private DataTable _saveData;

        /// <summary>
        /// Assigning a table with at least one row also switches Visible to "Visible"; assigning
        /// null or an empty table leaves Visible as it was.
        /// </summary>
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    this.RaisePropertyChanged("Visible");
                }
                this.RaisePropertyChanged("SaveData");
            }
        }
        /// <summary>
        /// Starts as "Collapsed" and is set back to "Collapsed" by Return.
        /// </summary>
        private string _visible = "Collapsed";

        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }
        public OperationRecordViewModel()
        {
            // The permission is checked once, at construction, so the delete button's visibility
            // is fixed for the life of this instance.
            if (UserPermition.HasPermition("W_OperationRecordDelete"))
            {
                DeleteVisi = "Visible";
            }
            else
            {
                DeleteVisi = "Collapsed";
            }
            QueryCommand = new DelegateCommand<string>(Query);
            UpdateCommand = new DelegateCommand<string>(Update);
            DeleteCommand = new DelegateCommand(Delete);
            ExportCommand = new DelegateCommand(Export);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);

            // Results come back newest first by modify_date; UpdateRow reuses this same template
            // with an id condition.
            BaseSql = @"SELECT t.id,
                               t.waybill_num,
                               t.activity_type,
                               t.place,
                               t.memo,
                               t.modify_date,
                               t.modify_user
                          FROM t_order_activity t
                          where 1=1 {0} order by t.modify_date desc";
        }

        #region 按钮命令
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type">1,Query，2，LoadingMore</param>
        public void Query(string type)
        {
            // Type "1" clears and replaces the table, while type "2" appends the new rows to it;
            // the filter text is built on the calling thread before the worker starts.
            try
            {
                string where = "";
                var parameterlist = new List<dynamic> { };
                #region 筛选
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    var items = new List<string>();
                    // Only "\n" splits the text, so a trailing "\r" from pasted lines is removed
                    // by Trim; for example "A1\r\n\r\nB2" yields "A1" and "B2", and the blank
                    // middle line is skipped.
                    string[] strings = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);

                    foreach (string s in strings)
                    {
                        if (!s.ToString().Trim().Equals(""))
                        {
                            var item = s.ToString().Trim();
                            // When ReturnNo gives a non-empty value it replaces the typed number;
                            // otherwise the trimmed text is used as typed.
                            string num = WaybillNumberRule.ReturnNo(item);
                            if (!string.IsNullOrEmpty(num))
                            { item = num; }

                            items.Add(item);
                        }
                    }
                    where += string.Format("and {0}", SqlUtils.getOracleSQLIn(items, " t.waybill_num"));
                }
                // Only null skips this filter; the value is bound to the "?" placeholder through
                // parameterlist.
                if (OperationType != null)
                {
                    where += "and t.activity_type=?";
                    parameterlist.Add(OperationType);
                }
               
                // Both bounds are formatted with the invariant culture and compared against the
                // truncated date, so each bound includes its whole day; an end date covers every
                // time on that day.
                if (StartTime.HasValue)
                {
                    var StartTimeStr = StartTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var data2 = "TO_DATE('" + StartTimeStr + "','yyyy-MM-dd')";
                    where += $" AND trunc(t .CREATE_DATE)>={data2}";
                }
                if (EndTime.HasValue)
                {
                    var EndTimeStr = EndTime.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var data1 = "TO_DATE('" + EndTimeStr + "','yyyy-MM-dd')";
                    where += $" AND trunc(t .CREATE_DATE)<={data1}";
                }
                #endregion
                // With no filters set, {0} is filled with an empty string and the query returns
                // every record.
                string sql = string.Format(BaseSql, where);
                if (!string.IsNullOrEmpty(sql))
                {
                    // DoWork runs off the UI thread; RunWorkerCompleted runs back on the thread
                    // that started the worker when that thread has a synchronization context, as
                    // the UI thread does.
                    BackgroundWorker workBW = new BackgroundWorker();
                    workBW.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // Clearing on the UI thread empties the table the grid is bound to
                            // before the new result arrives.
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            }
                            IsLoading = true;
                            // Same IsSelectedDefaultFalse option as UpdateRow, so the
                            // selection-based commands can read the IsSelected column of every
                            // loaded row.
                            var dt = DataRequest.Query(sql, parameterlist.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            // The table reaches the completion handler only through e.Result; if
                            // the query throws, its message is shown and Result stays null.
                            e.Result = dt;
                        }
                        catch (Exception e1)
                        {
                            MessageBox.Show(e1.Message);
                        }
                    };
                    workBW.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {

                        // Null here means DoWork failed, and the current table is then left
                        // untouched.
                        var dt = (DataTable)e.Result;

                        if (dt != null)
                        {
                            // Type "2" with no table loaded yet behaves like "1"; any other type
                            // value with a table present adds nothing but still recalculates
                            // TotalCount.
                            if (type == "1" || DataTable == null)
                            {
                                DataTable = dt;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow item in dt.Rows)
                                {
                                    // Rows are copied by ItemArray because a DataRow belongs to
                                    // one table, and adding a row owned by dt to another table
                                    // throws.
                                    DataTable.Rows.Add(item.ItemArray);
                                }
                            }
                            // Counts the rows loaded so far, including pages appended by type "2".
                            TotalCount = DataTable.Rows.Count;
                        }

                        // Reset on every completion, whether or not a result arrived.
                        IsLoading = false;
                    };
                    workBW.RunWorkerAsync();

                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 修改
        /// </summary>
        public void Update(string type)
        {
            // "Add" opens the add window and reloads the whole list on OK; any other value edits
            // the row currently held in Row.
            if (type == "Add")
            {
                OperationRecordAddWindow win = new OperationRecordAddWindow();
                var dialogResult = win.ShowDialog();
                // GetValueOrDefault is true only when the dialog returned true, so Cancel or
                // closing the window does nothing.
                if (dialogResult.GetValueOrDefault() == true && dialogResult != null)
                {
                    Query("1");
                }
            }
            else
            {
                if (Row != null)
                {
                    // The edit window's view model is given the record ID before the window is
                    // shown.
                    OperationRecordUpdateWindow win = new OperationRecordUpdateWindow();
                    (win.DataContext as OperationRecordAddViewModel).ID = Row["ID"].Convert<int?>();
                    var dialogResult = win.ShowDialog();

                    if (dialogResult.GetValueOrDefault() == true && dialogResult != null)
                    {
                        // Only the edited row is refreshed, so the other loaded rows and their
                        // selections stay as they are.
                        UpdateRow(Row["ID"].Convert<int?>());
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Selection is read from the IsSelected column with bool.Parse; a value other than
                // "True" or "False" throws and ends in the outer catch.
                var items = DataTable
                   .AsEnumerable()
                   .Where(i => bool.Parse(i["IsSelected"].ToString()))
                   .ToList();

                if (items.Count > 0)
                {
                    var jsonItems = new List<dynamic> { };
                    var DeleteItems = new List<DataRow> { };
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        foreach (var row in items)
                        {
                            // Each selected row becomes an {"id": n} entry, so the request body
                            // looks like [{"id":5},{"id":9}]; a non-numeric ID makes Int64.Parse
                            // throw.
                            var item = new Dictionary<string, Int64>
                            {
                                { "id", Int64.Parse(row["ID"].ToString()) },
                            };
                            jsonItems.Add(item);

                        }
                        try
                        {
                            string jsonStr = JsonConvert.SerializeObject(jsonItems);
                            var res = DataRequest.Post<int?>("/orderActivity/delete", jsonStr, 300000, true);
                            // Only a status of exactly "success" counts; anything else shows the
                            // server's message next to the failure text.
                            if (res.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var item in DeleteItems)
                                {
                                    DataTable.Rows.Remove(item);
                                }
                                // The table is rebuilt from its default view and then reloaded
                                // with Query("1"), so the grid ends up showing the server's
                                // current records.
                                DataTable = DataTable.DefaultView.ToTable();
                                Query("1");
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }

                        }
                        catch (Exception e)
                        {
                            // The message is shown here and the method returns, so the outer catch
                            // does not show it a second time.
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
        /// Refetches one record synchronously on the calling thread and copies its values over
        /// every loaded row with the same ID; for id 42 the condition is "and t.id=42" and the
        /// filter is "[ID] = 42".
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            var where = string.Format("and t.id={0}", id);
            var sql = string.Format(BaseSql, where);
            var dt = DataTable.Clone();
            // Assigning the query result replaces the clone. The refetched row comes back with
            // IsSelected set to false.
            dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            // When the record no longer exists on the server, the loaded table is left unchanged.
            if (dt.Rows.Count > 0)
            {
                var dRow = dt?.Rows[0];
                // Assigning ItemArray overwrites every column, IsSelected included, so the
                // refreshed row ends up unselected.
                DataTable.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => r.ItemArray = dRow.ItemArray);
            }
        }
        /// <summary>
        /// 保存选中记录
        /// </summary>
        public void SaveSelected()
        {
            // Copies the selected rows into a new table with the same columns and hands it to
            // SaveData; with nothing selected SaveData becomes an empty table and Visible stays as
            // it was.
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var items = DataTable
                  .AsEnumerable()
                  .Where(i => bool.Parse(i["IsSelected"].ToString()))
                  .ToList();

                var dataTable = new DataTable();
                dataTable = DataTable.Clone();
                foreach (var item in items)
                {
                    dataTable.Rows.Add(item.ItemArray);
                }
                SaveData = dataTable;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 返回
        /// </summary>
        public void Return()
        {
            try
            {
                // After this, DataTable and SaveData refer to the same table object. If
                // SaveSelected has not run, SaveData is null, so reading the row count throws and
                // the catch shows the message.
                DataTable = SaveData;
                Visible = "Collapsed";
                TotalCount = DataTable.Rows.Count;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // Exports the rows currently in DataTable, whatever filtering or removal has been
            // applied locally; the columns are matched by their upper-case names.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> gridColumns = new List<ExcelGridTextColumn>();
            gridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            // The converter turns the stored activity code into its display text from the
            // "ActivityType" resource set.
            gridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperationType"), "ACTIVITY_TYPE", (value) => ResourceUtils.Enum("ActivityType", value)));
            gridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Location"), "PLACE"));
            gridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            gridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperationTime"), "MODIFY_DATE"));
            gridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Operator"), "MODIFY_USER"));

            var win = new Controls.ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = DataTable;
            (win.DataContext as ExportViewModel).Columns = gridColumns;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.OrderCheck");
            // Show does not wait for the window, so this method returns while the export window
            // stays open.
            win.Show();
        }
        /// <summary>
        /// 去除选中记录
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The selected rows are collected into a list first, then removed, because
                // removing rows while enumerating the table itself would break the enumeration;
                // nothing is deleted on the server.
                var items = DataTable
                   .AsEnumerable()
                   .Where(i => bool.Parse(i["IsSelected"].ToString()))
                   .ToList();


                foreach (var item in items)
                {
                    DataTable.Rows.Remove(item);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 保留选中记录
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Replaces the bound table with copies of the selected rows only; with nothing
                // selected the grid becomes empty but keeps its columns.
                var items = DataTable
                  .AsEnumerable()
                  .Where(i => bool.Parse(i["IsSelected"].ToString()))
                  .ToList();
                var dataTable = new DataTable();
                // Clone copies the schema without any rows, so the copied rows are the only
                // content.
                dataTable = DataTable.Clone();
                foreach (var item in items)
                {
                    dataTable.Rows.Add(item.ItemArray);
                }
                DataTable = dataTable;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #endregion
    }
}
