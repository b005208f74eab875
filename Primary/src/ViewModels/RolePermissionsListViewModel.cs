/*
 * Loads roles from the t_role table into a DataTable for display, and offers name search, add,
 * edit, permission-setting and delete actions over that table. Query and Search both fill the {0}
 * slot of BaseSql with an extra WHERE fragment and run it on a BackgroundWorker. When the worker
 * finishes, the result replaces DataTable and IsLoading goes back to false. The IsSelected column
 * drives select-all, delete and permission setting, while Row (the current row) drives editing.
 * After an edit only the changed row is refetched; after a delete the rows are removed locally
 * without a reload.
 */
using Core.Proxy;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

using Newtonsoft.Json;

using Primary.Utils;
using Primary.Views;
using Primary.Views.CF;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels
{
    public class RolePermissionsListViewModel : NotificationObject
    {
        /// <summary>
        /// Exposes Search as a plain delegate so it can be invoked with the search text directly,
        /// without going through a command.
        /// </summary>
        public Action<string> SearchAction { get; private set; }

        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }

        public DelegateCommand SettingCommand { get; private set; }
       

        private int? _id;
        private bool _isLoading = false;
        /// <summary>
        /// Nullable so a third, indeterminate state exists; the setter leaves the rows untouched
        /// when the value is null.
        /// </summary>
        private bool? _IsSelectAll = false;

        /// <summary>
        /// The {0} slot sits right after "where 1 = 1", so any fragment put into it must begin with
        /// "and"; an empty string selects all roles.
        /// </summary>
        public String BaseSql { get; set; }
        public int? Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private DataTable _dataTable;

        public DataTable DataTable
        {
            get { return _dataTable; }

            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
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
        public bool? IsSelectAll
        {
            get { return _IsSelectAll; }

            set
            {
                _IsSelectAll = value;
                // True or false is written into every row's IsSelected column, so the table must
                // have been loaded with that column; a null only updates the flag.
                if (_IsSelectAll.HasValue && DataTable != null)
                {
                    foreach (DataRow data in DataTable.Rows)
                    {
                        data["IsSelected"] = value;
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
        }
        public RolePermissionsListViewModel()
        {
            // The constructor wires the commands and then calls Query, so loading starts as soon
            // as the view model is created.
            SearchAction = new Action<string>(Search);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            UpdateCommand = new DelegateCommand(update);
            SettingCommand = new DelegateCommand(SettingPerm);
            // The inner select sorts names with Oracle's NLSSORT pinyin ordering, and the outer
            // rownum filter keeps the first 5000 rows of that sorted set, so the cap applies after
            // sorting.
            BaseSql = @"select * from
                               (
                                select
	                                t . id,
	                                t . name,
	                                t .description,
	                                t .create_user,
	                                t .create_date,
	                                t .modify_user,
	                                t .modify_date
                                from
	                                t_role t   
                                    where 1 = 1 {0} order by nlssort( t . name,'NLS_SORT=SCHINESE_PINYIN_M')
                                            )  where rownum<=5000                          
                            ";
            Query();
        }
        public void Search(string name)
        {
            try
            {
                // The name is passed as a bound parameter wrapped in wildcards, so for example
                // "adm" becomes "%adm%" and matches anywhere in the name.
                string sqlWhere = "and t.name like ?";
                object[] sqlParams = new object[] { "%" + name + "%" };
                string sqlString = string.Format(BaseSql, sqlWhere);
                // Clearing right away empties the grid while the worker runs; the null check
                // covers the case where nothing has loaded yet.
                DataTable?.Clear();
                if (!string.IsNullOrEmpty(sqlString))
                {
                
                    BackgroundWorker bw = new BackgroundWorker();
                    //指定处理方法 处理完成后 也可以给一个方法 也可以不给方法
                    bw.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {

                            IsLoading = true;

                            DataTable dt = DataRequest.Query(sqlString, sqlParams, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                       


                        }
                        catch (Exception ex)
                        {
                            // If the query throws, e.Result is never set, so the completed handler
                            // below sets DataTable to null.
                            MessageBox.Show(ex.Message);
                        }
                       
                    };
                    bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        // The whole table is replaced rather than merged, which raises the
                        // DataTable change so bound views rebind.
                        DataTable = e.Result as DataTable;
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();

                }
            }
            catch (Exception)
            { 
            }
        }
        public void Query()
        {
            try
            {
                DataTable?.Clear();
                if (!string.IsNullOrEmpty(BaseSql))
                {
              
                    BackgroundWorker bw = new BackgroundWorker();
                    //指定处理方法 处理完成后 也可以给一个方法 也可以不给方法
                    bw.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {

                        try
                        {
                            // An empty fragment leaves only "where 1 = 1", giving the full, capped
                            // role list.
                            string sqlString = String.Format(BaseSql, "");
                            IsLoading = true;
                            DataTable dt = DataRequest.Query(sqlString, DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dt;


                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                     
                    };
                    bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        DataTable = e.Result as DataTable;
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Add()
        {
            try
            {
                // The add dialog is given Id 0, and the list is fully reloaded only when the
                // dialog returns true.
                RolePermissionsAddWindow win = new RolePermissionsAddWindow();
                ((win.DataContext) as ViewModels.RolePermissionsAddViewModel).Id = 0;
                if (win.ShowDialog() == true)
                {
                    Query();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        public void update()
        {
            int? winId = null;
            if (Row != null)
            {
                // Editing uses the current Row, not the IsSelected checkboxes. On a true dialog
                // result only that one row is refreshed, through UpdateRow.
                winId = Converter.Convert<int?>(Row["ID"]);

                RolePermissionsEditWindow win = new RolePermissionsEditWindow();
                (win.DataContext as ViewModels.RolePermissionsEditViewModel).Id = winId;
                if (win.ShowDialog() == true)
                {
                    UpdateRow(winId);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        public void SettingPerm()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (DataTable == null)
            {
                MessageBox.Show("请选择需要处理的数据");
                return;
            }
            // Checked rows are collected under their 1-based position, which keeps the keys
            // unique. For example, if rows 2 and 5 are checked, the count is 2 and the single-row
            // message is shown.
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                // Every row must hold a boolean in IsSelected, since bool.Parse accepts only
                // "True" or "False" text.
                if (bool.Parse(DataTable.Rows[i]["IsSelected"].ToString()))
                {
                    dic.Add((i + 1).ToString(), DataTable.Rows[i]["id"].ToString());
                }
            }
            if (dic.Count > 1)
            {
                MessageBox.Show("只能修改一条数据哟！");
            }
            else if (dic.Count == 1)
            {
                foreach (KeyValuePair<string, string> data in dic)
                {
                    long? id = Converter.Convert<long?>(data.Value);
                    PermiWindow win = new PermiWindow();
                    (win.DataContext as PerViewmodel).Id = id;
                    // The loop body runs once, because this branch is reached only when exactly
                    // one row is checked.
                    win.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show("请选择需要处理的数据");
            }
        }

        public void Delete()
        {
            try
            {
                // If DataTable is null, AsEnumerable throws and the outer catch shows the message.
                var selectedRows = DataTable.AsEnumerable()
                   .Where(i => bool.Parse(i["IsSelected"].ToString()))
                   .ToList();
                if (selectedRows.Count > 0)
                {
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Role"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        List<object> param = new List<object>() { };
                        List<DataRow> selectd = new List<DataRow>() { };

                        foreach (DataRow row in selectedRows)
                        {
                            // Each selected row becomes an object with a single id, so IDs 3 and 7
                            // serialize to [{"id":3},{"id":7}] for the delete request.
                            Dictionary <string,long> id = new Dictionary <string,long> { { "id", long.Parse(row["ID"].ToString().ToString()) } };
                            param.Add(id);
                            selectd.Add(row);
                        }
                        try
                        {
                            string par = JsonConvert.SerializeObject(param);
                            Result<int?> res = DataRequest.Post<int?>($"/role/delete",par);
                            // Only a "success" status removes rows locally; any other status shows
                            // the returned message and leaves the table as it was.
                            if (res.Status == "success")
                            {
                                Primary.Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));

                                foreach (DataRow row in selectd)
                                {
                                    DataTable.Rows.Remove(row);
                                }
                                // ToTable builds a new DataTable, so the setter raises its change
                                // and bound views pick up the removals.
                                DataTable = DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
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
        /// <summary>
        /// Refetches one role with the same BaseSql and copies its values into each local row with
        /// a matching ID. The existing row objects and their positions are kept. A null id does
        /// nothing.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            string sqlWhere = $"and t.id={id}";
            string sqlString = string.Format(BaseSql, sqlWhere);

            DataTable dtForUpdate = DataTable.Clone();
            dtForUpdate = DataRequest.Query(sqlString, DataColumnUtils.IsSelectedDefaultFalse, true);

            // The refetch is expected to return the edited role, because Rows[0] needs at least
            // one row to exist.
            DataRow dRow = dtForUpdate?.Rows[0];
            // Both tables come from the same select and the same IsSelected column option, so
            // their column order lines up. ItemArray therefore copies every column across,
            // including the fetched IsSelected value.
            DataTable.Select($"[ID] = {id}").ToList().ForEach(r => r.ItemArray = dRow.ItemArray);
        }


    }
}
