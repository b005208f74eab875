/*
 * Loads organization rows from t_organization into a DataTable, and exposes add, edit and delete
 * commands and a name search to the view. The constructor sets the menu visibility, wires the
 * commands and sets BaseSql, then calls Query, so BaseSql is in place before any query runs.
 * Search and Query share one pattern: clear the current table, set IsLoading, run
 * DataRequest.Query on a BackgroundWorker, then assign the result when the worker completes. After
 * the dialog confirms, Add reloads the whole list and Update refreshes only the edited row through
 * UpdateRow. Delete posts the checked ids and removes those rows locally only if the server
 * reports success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

using Core.Proxy;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

using Newtonsoft.Json;

using Primary.Utils;
using Primary.Views;
using Primary.Views.CF;

namespace Primary.ViewModels
{
    public class OrganizationListViewModel : NotificationObject
    {
        /// <summary>
        /// Set to Search in the constructor, so the view can start a name search by passing the
        /// text it has.
        /// </summary>
        public Action<string> SearchAction { get; private set; }
        /// <summary>
        /// These commands have no can-execute check, so they are always enabled. MenuVisible is the
        /// only thing that keeps them out of reach.
        /// </summary>
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }


        /// <summary>
        /// 机构管理权限控制
        /// </summary>
        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set
            {
                _menuVisible = value;
                this.RaisePropertyChanged("MenuVisible");
            }
        }

        /// <summary>
        /// 基本的查询SQL，其他查询及延伸查询都在此SQL基础上进行
        /// </summary>
        public string BaseSql { get; set; }

        /// <summary>
        /// True from the moment a query worker starts until its completion handler has assigned the
        /// result.
        /// </summary>
        private bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Each query result replaces the whole table rather than being merged into it. Every
        /// assignment raises a change notification for the grid.
        /// </summary>
        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// The grid's current row. Update reads its ID column and does nothing but show a message
        /// when it is null.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        private Visibility _menuVisible;

        public OrganizationListViewModel()
        {
            // Whether the add, edit and delete menus are shown depends on the W_Organization
            // permission, checked once when the view model is built.
            if (UserPermition.HasPermition("W_Organization"))
            {
                MenuVisible = Visibility.Visible;
            }
            else
            {
                MenuVisible = Visibility.Collapsed;
            }

            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            UpdateCommand = new DelegateCommand(Update);
            SearchAction = Search;
            // {0} receives a WHERE clause, and the column order here is the order UpdateRow copies
            // into the grid row.
            BaseSql = "select o.id,\n\t                                                o.name,\n\t                                                o.alias,\n\t                                                o.type,\n\t                                                o.address,\n\t                                                o.contact,\n\t                                                o.phone,\n                                                    o.status,\n\t                                                o.memo\n                                                from\n\t                                                t_organization o {0}";
            
            // 进行初始化查询
            Query();
        }

        /// <summary>
        ///     通过名字查询组织
        /// </summary>
        /// <param name="name"></param>
        public void Search(string name)
        {
            // A null name still yields like '%%', which lists every row. Unlike the label search,
            // this one is case-sensitive.
            var where = $"  where o.name like '%{name?.Replace("'", "''")}%'";
            // A quote in the name is doubled. For example, O'Neil gives "where o.name like
            // '%O''Neil%'".
            var sql = string.Format(BaseSql, where);
            if (!String.IsNullOrEmpty(sql))
            {
                // Runs on the UI thread, before the worker starts.
                DataTable?.Clear();
                IsLoading = true;
                BackgroundWorker worker = new BackgroundWorker();
                // DoWork runs on a pool thread, so the query does not block the UI.
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        var dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                        e.Result = dataTable;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                };
                // If the query threw, e.Result was never set, so DataTable becomes null and the
                // grid shows nothing.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    DataTable = e.Result as DataTable;
                    IsLoading = false;
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reloads the full list. It is called by the constructor and after a successful Add.
        /// </summary>
        public void Query()
        {
            try
            {
                // "where 1=1" fills the placeholder so the query returns every row.
                string sql = string.Format(this.BaseSql, "where 1=1");
                if (!String.IsNullOrEmpty(BaseSql))
                {
                    DataTable?.Clear();
                    IsLoading = true;
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            var dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = e.Result as DataTable;
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        ///     添加机构
        /// </summary>
        public void Add()
        {
            try
            {
                // No Id is set on the dialog's view model here, unlike in Update.
                var view = new OrganizationInputWindow();

                var result = view.ShowDialog();
                // ShowDialog returns bool?. Only an explicit true reloads the list; false or null
                // leaves it unchanged.
                if (result == true)
                {
                    this.Query();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        ///     修改机构基本信息
        /// </summary>
        public void Update()
        {
            // The dialog gets the Id before ShowDialog, so its Query can load that organization.
            int? id = null;
            // 取得查询条件
            if (Row != null)
            {
                // The query returns the column as "id", and DataRowView finds it as "ID" because
                // DataTable column lookup falls back to case-insensitive matching.
                id = Converter.Convert<int?>(Row["ID"]);
                try
                {
                    var view = new OrganizationInputWindow();
                    (view.DataContext as OrganizationInputViewModel).Id = id;

                    var result = view.ShowDialog();
                    if (result == true)
                    {
                        // 更新数据行数据
                        this.UpdateRow(id);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }


        /// <summary>
        ///     删除机构
        /// </summary>
        public void Delete()
        {
            try
            {
                // Depends on the IsSelected column that IsSelectedDefaultFalse adds to the query
                // result. A missing or non-boolean value throws, and the outer catch reports it.
                var selectedRows = this.DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // With no checked rows, no request is sent and the user is asked to select data.
                if (selectedRows.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show(
                      Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Organization"),
                      Language.Get("Lang.Title.Alert"),
                      MessageBoxButton.OKCancel,
                       MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        // 发起请求
                        var lstOrganization = new List<object>();
                        // The DataRow references are kept so that the rows can be removed locally
                        // once the server confirms the delete.
                        List<DataRow> rowToDel = new List<DataRow>();
                        foreach (var item in selectedRows)
                        {
                            Dictionary<string, long> dicOrgId = new Dictionary<string, long>();
                            // The body is a JSON array of {"id": n} objects, one for each selected
                            // row, all sent in one request.
                            dicOrgId.Add("id", long.Parse(item["ID"].ToString().ToString()));
                            lstOrganization.Add(dicOrgId);
                            rowToDel.Add(item);
                        }

                        try
                        {
                            // 删除选择的items
                            var str = JsonConvert.SerializeObject(lstOrganization);
                            // The request body is the JSON string. Only a Status of "success"
                            // changes the local table.
                            var res = DataRequest.Post<int?>("/organization/delete", str);
                            if (res.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var rows in rowToDel)
                                {
                                    // Rows.Remove takes the row out of the collection at once
                                    // instead of marking it deleted.
                                    this.DataTable.Rows.Remove(rows);
                                }
                                // Rebuilding from DefaultView gives a fresh table instance, so
                                // setting the property raises a change and the grid rebinds.
                                this.DataTable = DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                            // A failed request leaves every row in place.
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
        ///     更新行数据
        /// </summary>
        /// <param name="id"></param>
        private void UpdateRow(int? id)
        {
            // A null id means the dialog had no row to refresh, so nothing is queried.
            if (id == null)
            {
                return;
            }
            // 重新查询行
            var strWhere = $"where o.id={id}";
            var sql = string.Format(this.BaseSql, strWhere);
            DataTable tb = DataTable.Clone();
            // The clone from the line before is discarded and replaced by the query result. If the
            // row no longer exists, Rows[0] throws.
            tb = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            // If the query result is null, dRow is null and copying its ItemArray below throws.
            // Exceptions here reach the catch in Update.
            DataRow dRow = tb?.Rows[0];

            // 更新行
            this.DataTable.Select($"[ID] = {id}")
                .ToList()
                .ForEach(r => r.ItemArray = dRow.ItemArray);
        }
    }
}
