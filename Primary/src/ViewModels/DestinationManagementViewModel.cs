/*
 * Backs a destination management screen by loading destinations, with their postcode counts and
 * aliases, into a DataTable bound to a grid, and letting staff search, add, edit, delete,
 * batch-save, export and import them. BaseSql is a shared template whose placeholder is filled
 * three ways: empty by Query, with a search clause by Search, and with an id filter by UpdateRow.
 * Query runs on a BackgroundWorker, while Search and UpdateRow run on the calling thread. Save and
 * Delete read the IsSelected column that the loads add to find ticked rows. Construction starts a
 * load at once.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.LC;
using Primary.ViewModels.WIN;
using Primary.Views.LC;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    public class DestinationManagementViewModel : NotificationObject
    {
        #region 属性

        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        /// <summary>
        /// A plain Action instead of a command so the view can pass its search text; the
        /// constructor points it at Search.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        /// <summary>
        /// Must keep exactly one {0} placeholder before "order by", because Query, Search and
        /// UpdateRow each fill it by string.Format with either nothing or a complete where clause.
        /// </summary>
        public string BaseSql { get; set; }

        private bool _isDisplayM;

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }

        private string _desAuth;

        public string DesAuth
        {
            get { return _desAuth; }
            set { _desAuth = value; RaisePropertyChanged("DesAuth"); }
        }

        private bool _isLoading = false;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        private DataTable _dataTable;

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        #endregion 属性

        public DestinationManagementViewModel()
        {
            // Read once at construction; DesAuth is the matching Visibility text and must be
            // "Visible" or "Collapsed" exactly.
            IsDisplayM = UserPermition.HasPermition("W_Des");
            if (IsDisplayM)
            {
                DesAuth = "Visible";
            }
            else
            {
                DesAuth = "Collapsed";
            }
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand(Update);
            SaveCommand = new DelegateCommand(Save);
            SearchAction = Search;
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);

            // postcode_count counts matching rows in t_des_postcode, and alias joins the alias
            // rows with commas in sorted order, so aliases "B" and "A" show as "A,B".
            BaseSql = @"select t.id,
                       t.name,
                       t.code,
                       t.postcode_expression,
                       t.phone_expression,
                       t.memo,
                       t.create_user,
                       t.create_date,
                       t.modify_user,
                       t.modify_date,
                       t.status,
                       t.region,
                       (select count(t3.postcode) from t_des_postcode t3 where t3.des_id = t.id)  postcode_count,
                       (SELECT listagg(alias, ',') within group(order by alias)
                                                      FROM t_des_alias oc
                                                     where oc.des_id = t.id
                                                     ) alias
                  from t_des t {0} order by t.code";

            // Loads the list in the background as soon as the view model exists.
            QueryCommand.Execute();
        }

        public void Query()
        {
            try
            {
                if (!string.IsNullOrEmpty(BaseSql))
                {
                    BackgroundWorker worker = new BackgroundWorker()
                    {
                    };
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The bound table is cleared through the Dispatcher because the grid
                            // owns it; IsLoading is set from the worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // An empty placeholder means no where clause, so every destination is
                            // returned, ordered by code.
                            string sql = string.Format(BaseSql, "");
                            DataTable dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            // After a failure e.Result stays null, so the completed handler sets
                            // DataTable to null and the grid empties.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // RunWorkerCompleted runs on the thread that started the worker, the UI
                        // thread when Query is called from a command.
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        public void Add()
        {
            try
            {
                // Passes a null Id, unlike Update which passes the row's id, and reloads the whole
                // list only when the dialog returns true.
                var desWindow = new DesEditWindow();
                (desWindow.DataContext as DesEditViewModel).Id = null;
                bool? dialogResult = desWindow.ShowDialog();
                if (dialogResult == true)
                {
                    Query();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        public void Save()
        {
            try
            {
                // Sends every ticked row, not rows detected as edited; bool.Parse throws on a null
                // or non-boolean IsSelected value and the outer catch shows the message.
                List<DataRow> changedRows = DataTable?.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString()))?.ToList();
                if (changedRows != null && changedRows.Count > 0)
                {
                    List<object> datas = new List<object>();
                    foreach (DataRow row in changedRows)
                    {
                        // The row's ID is not included, and postcodeCount is sent as a string.
                        var obj = new
                        {
                            code = Converter.Convert<string>(row["CODE"]),
                            name = Converter.Convert<string>(row["NAME"]),
                            postcodeExpression = Converter.Convert<string>(row["POSTCODE_EXPRESSION"]),
                            phoneExpression = Converter.Convert<string>(row["PHONE_EXPRESSION"]),
                            alias = Converter.Convert<string>(row["ALIAS"]),
                            postcodeCount = Converter.Convert<string>(row["POSTCODE_COUNT"])
                        };
                        datas.Add(obj);
                    };
                    try
                    {
                        string jsonData = JsonConvert.SerializeObject(datas);
                        // All ticked rows go in one request with a 5*60*1000 = 300000 ms timeout;
                        // on success the list is reloaded in the background.
                        Result<int?> result = DataRequest.Post<int?>("/des/addBatch", jsonData, 5 * 60 * 1000, true);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                        }
                    }
                    catch (Exception exp)
                    {
                        MessageBox.Show(exp.Message);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        public void Delete()
        {
            try
            {
                // Ticked rows are found the same way as in Save, through the IsSelected column.
                List<DataRow> selectedRows = DataTable.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString()))?.ToList();
                if (selectedRows.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Des"),
                                                                Language.Get("Lang.Title.Alert"),
                                                                MessageBoxButton.OKCancel,
                                                                MessageBoxImage.Question);

                    if (result == MessageBoxResult.OK)
                    {
                        List<object> ids = new List<object>();
                        // The selected DataRow objects are kept so the same rows can be removed
                        // locally after the server confirms, without another query.
                        List<DataRow> rows = new List<DataRow>();
                        foreach (DataRow row in selectedRows)
                        {
                            // Every ID must parse as a long, otherwise the whole delete is
                            // abandoned before any request is sent; the payload looks like
                            // [{"id":5},{"id":9}].
                            var obj = new Dictionary<string, long>
                            {
                                { "id", long.Parse(row["ID"].ToString()) }
                            };
                            ids.Add(obj);
                            rows.Add(row);
                        };
                        try
                        {
                            string jsonData = JsonConvert.SerializeObject(ids);
                            Result<int?> delResult = DataRequest.Post<int?>("/des/delete", jsonData, 5 * 60 * 1000, true);
                            if (delResult.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (DataRow row in rows)
                                {
                                    // Rows are removed only after a successful response, so a
                                    // failed delete leaves the grid unchanged.
                                    DataTable.Rows.Remove(row);
                                }
                                // ToTable copies the rows visible in the default view into a new
                                // table; assigning it through the property raises DataTable so the
                                // grid rebinds.
                                DataTable = DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + delResult.Message);
                            }
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show(exp.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        public void Update()
        {
            int? id = null;
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["ID"]);
                // The id is null when the ID cell is empty or not convertible, and then the
                // save-first message is shown instead of the dialog.
                if (!id.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSaveFirst"));
                }
                else
                {
                    var mailFormatWindow = new DesEditWindow();
                    (mailFormatWindow.DataContext as DesEditViewModel).Id = id;
                    bool? dialogResult = mailFormatWindow.ShowDialog();
                    if (dialogResult == true)
                    {
                        // Refreshes only the edited row instead of reloading the whole list.
                        UpdateRow(id);
                    }
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        private void UpdateRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            // The id is formatted straight into the filter, so id 42 becomes "where t.id=42",
            // placed before the order by.
            var clauses = string.Format("where t.id={0}", id);
            var sql = string.Format(BaseSql, clauses);
            var table = DataTable.Clone();
            table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            var row = table?.Rows[0];

            foreach (DataRow r in DataTable.Rows)
            {
                // Finds the loaded row with the same ID and overwrites all of its values in place;
                // assigning ItemArray needs the fresh row to have the same column count and order
                // as the loaded table.
                var rid = Converter.Convert<int>(r["ID"].ToString());
                if (rid == id)
                {
                    r.ItemArray = row.ItemArray;
                    break;
                }
            }
        }

        public void Search(string str)
        {
            string clauses = "";
            if (string.IsNullOrEmpty(str))
            {
                // "where 1=1" fills the placeholder with a condition that keeps every row.
                clauses = "where 1=1";
            }
            else
            {
                // Both sides are upper-cased so the match ignores case, and single quotes are
                // doubled to stay inside the SQL literal, so "ab" gives "where upper(t.name) like
                // '%AB%' or upper(t.code) like '%AB%'".
                string keyword = str.ToUpper().Replace("'", "''");
                clauses = string.Format("where upper(t.name) like '%{0}%' or upper(t.code) like '%{1}%'", keyword, keyword);
            }
            try
            {
                string sql = string.Format(BaseSql, clauses);
                // Runs synchronously on the calling thread and leaves IsLoading unchanged, unlike
                // Query.
                DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        public void Export()
        {
            // Checks columns, not rows, so a loaded but empty table still opens the export window.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each column pairs a localized header with the DataTable column it reads; the export
            // covers whatever rows are currently loaded.
            List<Export.ExcelGridTextColumn> columns = new List<Export.ExcelGridTextColumn>();
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Name"), "NAME"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Code"), "CODE"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Alias"), "ALIAS"));

            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.PostcodeRule"), "POSTCODE_EXPRESSION"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.PhoneRules"), "PHONE_EXPRESSION"));

            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.NumberOfPostcode"), "POSTCODE_COUNT"));

            var exportWindow = new ExportWindow();
            (exportWindow.DataContext as ExportViewModel).DataSouce = DataTable;
            (exportWindow.DataContext as ExportViewModel).Columns = columns;
            (exportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.Des");
            exportWindow.Show();
        }

        public void Import()
        {
            // Maps localized Excel headers to column names; dictionary keys must be unique, so two
            // translations that come out the same make the initializer throw. The column with an
            // empty header maps to ID.
            Dictionary<string, string> dictionary = new Dictionary<string, string>
            {

                { Language.Get("Lang.Name"), "NAME" },
                { Language.Get("Lang.Code"), "CODE" },
                {Language.Get("Lang.Alias"), "ALIAS" },
                { Language.Get("Lang.PostcodeRule"), "POSTCODE_EXPRESSION" },
                {  Language.Get("Lang.PhoneRules"), "PHONE_EXPRESSION" },

                { Language.Get("Lang.NumberOfPostcode"), "POSTCODE_COUNT" },
                {"IsSelected","IsSelected" },
                { "","ID"}
            };
            // Replaces the loaded list with the imported rows, which Save can then post as a
            // batch.
            this.DataTable = ExportUtils.ImportExcel(dictionary);
        }

        public void DownloadTemplate()
        {
            string fileName = Language.Get("Lang.DesTemplate");
            // The path is built from the process's current directory plus "\ExcelTemplate\" and
            // the localized template name, so it depends on the working directory, not on where
            // the program is installed.
            string filePath = System.IO.Directory.GetCurrentDirectory() + string.Format("\\{0}{1}", "ExcelTemplate\\", Language.Get("Lang.DesTemplate"));
            ExportUtils.DownloadTemplate(fileName, filePath);
        }
    }
}
