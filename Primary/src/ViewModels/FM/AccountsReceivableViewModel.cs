/*
 * Lists fund accounts from t_fund_account in a grid and runs the add, edit, delete, export and
 * name-search actions against it. Query and Search load rows on a BackgroundWorker and swap the
 * result into the bound DataTable property. IsLoading is true while a load runs. Add and Update
 * open AccountReceivableInputWindow modally. After a true dialog result, Add reloads everything,
 * while Update refreshes only the edited row in place. Delete and UpdateRow work on the current
 * DataTable, so they depend on a load having finished.
 */
using Controls;
using Controls.ViewModels;
using Export;
using Primary.Utils;
using Primary.Views;
using Primary.Views.FM;
using Primary.Views.WIN;
using Primary.ViewModels.WIN;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.FM
{
    class AccountsReceivableViewModel : NotificationObject
    {
        /// <summary>
        /// A delegate the view can bind to a search control; each invocation runs Search with the
        /// entered text.
        /// </summary>
        public Action<string> SearchAction { get; private set; }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                _isLoading = value;

                RaisePropertyChanged("IsLoading");
            }
        }

        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }

        /// <summary>
        /// The grid's source. Rows carry an IsSelected column added by the query option
        /// DataColumnUtils.IsSelectedDefaultFalse, and Delete reads that column to find checked
        /// rows.
        /// </summary>
        private DataTable _dataTable;
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }

            set
            {
                _dataTable = value;

                RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// The grid's current row. Update uses it to find which account to edit.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get
            {
                return _row;
            }

            set
            {
                _row = value;

                RaisePropertyChanged("Row");
            }
        }

        public AccountsReceivableViewModel()
        {
            SearchAction = (search) => Search(search);
            DeleteCommand = new DelegateCommand(Delete);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            UpdateCommand = new DelegateCommand(Update);
            AddCommand = new DelegateCommand(Add);

            // The first load starts from the constructor, so the grid begins filling as soon as
            // the view model is created.
            Query();
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                var sql = "select * from t_fund_account t";
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs on a worker thread so the window stays responsive. The result
                    // is handed back through e.Result and assigned in RunWorkerCompleted.
                    var bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (DataTable != null)
                            {
                                // The existing table is bound to the grid, so it is cleared
                                // through the UI dispatcher rather than from the worker thread.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataTable.Clear()));
                            }
                            IsLoading = true;
                            DataTable table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);

                            e.Result = table;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        // RunWorkerCompleted is raised on the thread that started the worker, so
                        // the new table is assigned and the grid is notified from there.
                        DataTable = (DataTable)e.Result;

                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        public void Search(string name)
        {
            try
            {
                // Single quotes in the search text are doubled so an apostrophe stays inside the
                // LIKE literal. For example, O'Brien becomes '%O''Brien%'. A null name gives '%%',
                // which matches every named row.
                var sql = string.Format(" select * from t_fund_account t where t.name like '%{0}%'", name?.Replace("'", "''"));
                if (!string.IsNullOrEmpty(sql))
                {
                    var bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (DataTable != null)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataTable.Clear()));
                            }
                            IsLoading = true;
                            DataTable table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);

                            e.Result = table;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = (DataTable)e.Result;

                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 编辑后的信息更新到数据表中
        /// </summary>
        /// <param name="id"></param>
        public void UpdateRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }

            var sql = string.Format("select * from t_fund_account t where t.id={0}", id);

            DataTable newTable = DataTable.Clone();
            // The re-read uses the same column option as Query, so the new row has the same column
            // layout, including IsSelected, and its ItemArray can be copied across directly.
            newTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            DataRow newRow = newTable?.Rows[0];
            // The match uses the ID column. Every row with that id receives the fresh values,
            // which also resets its IsSelected value to the query's default.
            DataTable.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                r.ItemArray = newRow.ItemArray;
            });
        }

        public void Export(DataGrid dg)
        {
            // Export needs at least one loaded row; with a null or empty table it only shows a
            // hint.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> cols = new List<ExcelGridTextColumn>();
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.AccountName"), "NAME"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.Account"), "ACCOUNT"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.Bank"), "BANK_NAME"));
            // Each column pairs a localized header with a DataTable column name. STATUS values
            // pass through ResourceUtils.Status with the "Default" set before they are written.
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new ExcelGridConverter((value) => ResourceUtils.Status("Default", value))));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));//创建人
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));//创建时间
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));//修改人
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedTime"), "MODIFY_DATE"));//修改时间

            // The export dialog receives the whole current table and the column list, and opens
            // modeless.
            ExportWindow win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = DataTable;
            (win.DataContext as ExportViewModel).Columns = cols;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.AccountReceivable");
            win.Show();
        }


        //修改
        public void Update()
        {
            // Editing needs a selected grid row. Its ID is passed to the dialog, and after a true
            // result the same ID is used to refresh that row.
            if (Row != null)
            {
                AccountReceivableInputWindow win = new AccountReceivableInputWindow();
                (win.DataContext as AccountReceivableInputViewModel).Id = Converter.Convert<int>(Row["ID"].ToString());
                var result = win.ShowDialog();
                if (result == true)
                {
                    UpdateRow(Converter.Convert<int>(Row["ID"].ToString()));
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        //添加
        public void Add()
        {
            // A new account has no known position in the grid, so after a successful add the whole
            // list is queried again.
            AccountReceivableInputWindow win = new AccountReceivableInputWindow();
            var result = win.ShowDialog();
            if (result == true)
            {

                Query();
            }
        }
        //delete
        public void Delete()
        {
            try
            {
                // Checked rows are those whose IsSelected value parses as true. A null table or a
                // non-boolean value throws, and the outer catch shows the message.
                var selected = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (selected.Count > 0)
                {
                    var op = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Data"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (op == MessageBoxResult.OK)
                    {
                        // Builds a JSON array with one {"id": n} object per checked row and keeps
                        // the DataRow objects so the same rows can be removed locally after the
                        // server confirms.
                        List<object> costList = new List<object>();
                        List<DataRow> finallyDeleteRow = new List<DataRow>();
                        foreach (var row in selected)
                        {
                            Dictionary<string, long> data = new Dictionary<string, long>();
                            data.Add("id", long.Parse(row["ID"].ToString()));
                            costList.Add(data);
                            finallyDeleteRow.Add(row);
                        }
                        try
                        {
                            var postData = JsonConvert.SerializeObject(costList);
                            // A single request carries all selected ids. Local rows are only
                            // removed when the response status is "success".
                            var result = DataRequest.Post<int?>("/fm/cost/deleteMergedCost", postData, 300000, true);

                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var row in finallyDeleteRow)
                                {
                                    DataTable.Rows.Remove(row);
                                }
                                // The remaining rows are copied into a new table and reassigned,
                                // which raises DataTable change notification so the grid rebinds
                                // to the reduced list.
                                DataTable = DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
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
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
