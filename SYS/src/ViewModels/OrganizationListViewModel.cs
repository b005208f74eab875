/*
 * Lists organizations in a grid and drives editing through OrganizationInputWindow. The
 * constructor starts loading all rows on a BackgroundWorker. Search reloads with a name filter,
 * Add reloads the whole list after a saved dialog, and Update refreshes only the edited row in
 * place. Delete posts the ids of rows whose IsSelected column is true and removes those rows
 * locally on success. IsLoading is true from the start of a background load until its completed
 * handler runs.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using SYS.Utils;
using SYS.Views.CF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SYS.ViewModels
{
    public class OrganizationListViewModel : NotificationObject
    {
        private bool _isLoading;
        /// <summary>
        /// _menuVisible starts Collapsed, and the constructor only ever switches it to Visible, for
        /// users holding W_Organization.
        /// </summary>
        private Visibility _menuVisible = Visibility.Collapsed;
        public Action<string> SearchAction { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        /// <summary>
        /// {0} takes the where clause. The query has no order by, so rows come back in whatever
        /// order the database returns them.
        /// </summary>
        public string BaseSql { get; set; }
        

        private DataTable _dataTable;
        public DataTable DataTable
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }


        private DataRowView _row;
        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public Visibility MenuVisible
        {
            get => _menuVisible;
            set
            {
                _menuVisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }


        public OrganizationListViewModel()
        {
            if (UserPermition.HasPermition("W_Organization"))
            {
                MenuVisible = Visibility.Visible;
            }
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            UpdateCommand = new DelegateCommand(Update);
            SearchAction = Search;
            BaseSql = @"select o.id,
	                                                o.name,
	                                                o.alias,
	                                                o.type,
	                                                o.address,
	                                                o.contact,
	                                                o.phone,
                                                    o.status,
	                                                o.memo
                                                from
	                                                t_organization o {0}";
            // Loading starts as soon as the view model is constructed.
            Query();
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Search(string name)
        {
            // A where clause is built even for null or empty input. Null formats as nothing,
            // giving like '%%', which matches every non-null name. No upper() is applied here,
            // unlike in the label search.
            string andSql = string.Format("  where o.name like '%{0}%'", name?.Replace("'", "''"));
            string progress = string.Format(BaseSql, andSql);
            if (!string.IsNullOrEmpty(progress))
            {
                // The current rows are cleared on the calling thread before the worker starts, so
                // the grid empties while loading.
                DataTable?.Clear();
                IsLoading = true;
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    try
                    {
                        // On failure e.Result is null, so the completed handler sets DataTable
                        // to null.
                        //以下代码是执行后台操作的地方
                        DataTable tableTemp = DataRequest.Query(progress, SYS.Utils.DataColumnUtils.IsSelectedDefaultFalse);
                        e.Result = tableTemp;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    //任务完成执行的操作
                    DataTable = (DataTable)e.Result;
                    // IsLoading is reset in the completed handler whether or not the query
                    // succeeded.
                    IsLoading = false;
                };
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // "where 1=1" keeps the statement valid when no filter is wanted.
                string progress = string.Format(BaseSql, "where 1=1");
                if (!String.IsNullOrEmpty(BaseSql))
                {
                    DataTable?.Clear();
                    IsLoading = true;
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            //以下代码是执行后台操作的地方
                            DataTable tableTemp = DataRequest.Query(progress, SYS.Utils.DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = tableTemp;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        //任务完成执行的操作
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 添加组织
        /// </summary>
        public void Add()
        {
            try
            {
                OrganizationInputWindow inputWindow = new OrganizationInputWindow();
                // ShowDialog returns true only after the dialog's Save succeeds, so a cancelled
                // dialog triggers no reload.
                if (inputWindow.ShowDialog() == true)
                {
                    Query();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           
        }
        /// <summary>
        /// 修改组织信息
        /// </summary>
        public void Update()
        {
            if (Row != null)
            {
                var id = Converter.Convert<int?>(Row["ID"]);//主键id
                try
                {
                    // The dialog's DataContext must be an OrganizationInputViewModel, because Id
                    // is set on it through a cast before ShowDialog.
                    OrganizationInputWindow inputWindow = new OrganizationInputWindow();
                    (inputWindow.DataContext as OrganizationInputViewModel).Id = id;
                    if (inputWindow.ShowDialog() == true)
                    {
                        // After a successful edit only this row is reloaded, and the other rows
                        // keep their values and ticks.
                        UpdateRow(id);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }

           
        }
        /// <summary>
        /// 删除选中项
        /// </summary>
        public void Delete()
        {
            try
            {
                // Rows to delete come from each row's IsSelected column, not from the grid's
                // current Row.
                var selectedRow = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if(selectedRow.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Organization"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        List<object> ids = new List<object>();
                        List<DataRow> rows = new List<DataRow>();
                        foreach (DataRow row in selectedRow)
                        {
                            // Each id is wrapped in an object, so the request body is a JSON array
                            // such as [{"id":3},{"id":7}].
                            var o = new
                            {
                                id = long.Parse(row["ID"].ToString().ToString())//主键id
                            };
                            ids.Add(o);
                            rows.Add(row);
                        }

                        try
                        {
                            var postData = JsonConvert.SerializeObject(ids);
                            var result = DataRequest.Post<int?>("/organization/delete", postData);
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var row in rows)
                                {
                                    DataTable.Rows.Remove(row);
                                }
                                // DefaultView.ToTable returns a new table. Assigning it raises the
                                // DataTable change so the grid rebinds to the table without the
                                // deleted rows.
                                DataTable = DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + ' ' + result.Message);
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

        #region 私有逻辑代码区域
        /// <summary>
        /// 更新单行数据
        /// </summary>
        /// <param name="id"></param>
        private void UpdateRow(int? id)
        {
            // Reloads a single record by id and overwrites, in place, the values of every grid row
            // with that ID. For example, id 5 queries where o.id=5, then DataTable.Select("[ID] =
            // 5") finds the grid row and its ItemArray is replaced. This works only because both
            // tables come from BaseSql with the same column option, so their column order matches.
            if (id == null)
                return;
            string andSql = string.Format("where o.id={0}",id);
            string sql = string.Format(BaseSql, andSql);
            DataTable rowTable = DataTable.Clone();
            // Reloads the edited record with IsSelectedDefaultFalse, so it comes back unticked. The
            // Clone result on the line above is replaced and never used.
            rowTable = Core.Proxy.DataRequest.Query(sql, SYS.Utils.DataColumnUtils.IsSelectedDefaultFalse);
            // Rows[0] assumes the reload returned at least one row for this id.
            var rowItem = rowTable?.Rows[0];
            var rows = DataTable.Select(string.Format("[ID] = {0}", id)).ToList();
            rows.ForEach(r =>
            {
                r.ItemArray = rowItem.ItemArray;
            });
        }

        #endregion

    }
}
