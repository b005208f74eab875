/*
 * Backs the user list. It loads up to 5000 users with their organization and role names into
 * DataTable on a background worker, optionally filtered by a text search, and lets the user add,
 * edit, reset the password of, or delete users through dialogs and server posts. Users holding
 * Q_User see only the row whose account equals Environmental.Name, in both Query and Search. Row
 * is the current row used by edit and password, while Delete works on the rows whose IsSelected
 * column is true. After an edit only the changed row is refetched and patched in place; after an
 * add the whole list is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using SYS.Utils;
using SYS.Views.CF;
using System.Reflection;
using System.Diagnostics;
using Core.Proxy;
using Newtonsoft.Json;
using SYS.Views;
using System.Windows;

namespace SYS.ViewModels
{
    public class UserManagementListViewModel : NotificationObject
    {
        /// <summary>
        /// True when the current user has W_User; UserAuth carries the same answer as the
        /// Visibility name "Visible" or "Collapsed" for binding.
        /// </summary>
        private bool _isDisplayM;

        private string _userAuth;

        private bool _isLoading;

        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand UpdateCommand { get; private set; }

        public DelegateCommand SetPasswordCommand { get; private set; }

        /// <summary>
        /// Search as a delegate taking the search text.
        /// </summary>
        public Action<string> SearchAction { get; private set; }

        private DataTable _dataTable;

        private DataRowView _row;

        public string BaseSql { get; set; }

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        public string UserAuth
        {
            get { return _userAuth; }
            set
            {
                _userAuth = value;
                this.RaisePropertyChanged("UserAuth");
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

        /// <summary>
        /// Replaced by each completed query and by Delete; UpdateRow changes rows inside it without
        /// replacing the table.
        /// </summary>
        public DataTable DataTable
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// Current row bound from the view; update and SetPassword read its ID column.
        /// </summary>
        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// IsDisplayM and UserAuth are set only here, while Q_User is checked again on every Query
        /// and Search. The constructor ends by running Query, so the list starts loading as soon as
        /// the view model exists.
        /// </summary>
        public UserManagementListViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_User");
            if (IsDisplayM)
            {
                UserAuth = "Visible";
            }
            else
            {
                UserAuth = "Collapsed";
            }
            this.AddCommand = new DelegateCommand(this.Add);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.UpdateCommand = new DelegateCommand(this.update);
            this.SetPasswordCommand = new DelegateCommand(this.SetPassword);
            this.SearchAction = this.Search;
            // The {0} slot takes extra conditions that start with "and", which "where 1 = 1" keeps
            // valid even when the slot is empty. The inner select sorts by the name's pinyin
            // order, and the outer rownum filter then keeps the first 5000, since Oracle applies
            // rownum before the ORDER BY of the same select. wm_concat joins each user's role
            // names into one column, and the (+) outer joins keep users with no roles.
            this.BaseSql = @"select * from
                                              (                                
                                                 select    s.         id,
                                                           s.         name,
                                                           s.         account,
                                                           o.         name as organizationname,
                                                           t.         role_name as rolename,
                                                           s.kind,
                                                           s.status,
                                                           s.gender,
                                                           s.birthday,
                                                           s.phone,
                                                           s.email,
                                                           s.qq,
                                                           s.wechat,
                                                           s.skype,
                                                           s.msn
                                                      from t_user s
                                                      left join (select u.id, wmsys.wm_concat(r.name) role_name
                                                                   from t_user u, t_user_role ur, t_role r
                                                                  where u.id = ur.user_id(+)
                                                                    and ur.role_id = r.id(+)
                                                                    group by u.id) t
                                                        on s.id = t.id
                                                      left join t_organization o
                                                        on o. id = s.organization_id
                                                     where 1 = 1 {0}  order by nlssort(s.name,'NLS_SORT=SCHINESE_PINYIN_M')) where rownum<=5000";
            this.Query();
        }

        /// <summary>
        /// 搜索
        /// </summary>
        public void Search(string str)
        {
            try
            {
                string sqlwhere = "";
                // The name and account conditions are grouped so that any further filter applies
                // to both of them.
                sqlwhere += @" and (s. name  like ?   
                 or s. account  like ?) ";
                // Both LIKE placeholders get the text wrapped in %, so "li" becomes "%li%" and
                // matches any name or account containing it; an empty search becomes "%%" and
                // keeps every row with a non-null name or account.
                object[] parameters = new object[] { "%" + str + "%", "%" + str + "%" };
                // The account value goes after the two LIKE values because placeholders are bound
                // by position.
                if (UserPermition.HasPermition("Q_User"))
                {
                    sqlwhere += " and s. account =?";
                    parameters = parameters.Concat(new object[] { Environmental.Name }).ToArray();
                }
                // The same query text as BaseSql, with the search conditions in the {0} slot.
                string sql = string.Format(@"
                             select * from
                              (                                
                                 select
                                  s. id,
                                  s. name,
                                  s. account,
                                  o. name as organizationname,
                                  t. role_name as rolename,
                                  s.kind,
                                  s.status,
                                  s.gender,
                                  s.birthday,
                                  s.phone,
                                  s.email,
                                  s.qq,
                                  s.wechat,
                                  s.skype,
                                  s.msn
                                   from t_user s
                                      left join (select u.id, wmsys.wm_concat(r.name) role_name
                                                   from t_user u, t_user_role ur, t_role r
                                                  where u.id = ur.user_id(+)
                                                    and ur.role_id = r.id(+)
                                                    group by u.id) t
                                        on s.id = t.id
                                left join t_organization o on o. id = s.organization_id 
                                where 1 = 1 {0} order by nlssort(s.name,'NLS_SORT=SCHINESE_PINYIN_M') 
                                            ) where rownum<=5000",sqlwhere);
                if (!string.IsNullOrEmpty(sql))
                {
                    this.DataTable?.Clear();
                    this.IsLoading = true;
                    BackgroundWorker worker = new BackgroundWorker();
                    // DoWork runs on a worker thread. The bound table is cleared and IsLoading set
                    // before it starts; a query error is shown from that thread.
                    worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            DataTable dt = Core.Proxy.DataRequest.Query(sql, parameters, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // RunWorkerCompleted runs on the UI thread when the worker was started from
                    // it, so the bound properties are set there. If the query threw, e.Result is
                    // still null and DataTable becomes null.
                    worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        this.DataTable = (DataTable)e.Result;
                        this.IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Query()
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            string version = fileVersion.ProductVersion;

            try
            {
                string sqlwhere = "";
                List<object> parameters = new List<object>();
                // Unlike Search, Query adds no text filter; the Q_User limit is its only
                // condition.
                if (UserPermition.HasPermition("Q_User"))
                {
                    sqlwhere += " and s. account =?";
                    parameters.Add(Environmental.Name);
                }
                // With no condition the slot is empty and the query returns the first 5000 users.
                string sql = string.Format(BaseSql, sqlwhere);
                if (!string.IsNullOrEmpty(sql))
                {
                    this.DataTable?.Clear();
                    this.IsLoading = true;
                    BackgroundWorker worker = new BackgroundWorker();
                    // Same pattern as in Search: the query runs on the worker thread, an error is
                    // shown from there, and the result is assigned and IsLoading cleared on
                    // completion.
                    worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            DataTable dt = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        this.DataTable = (DataTable)e.Result;
                        this.IsLoading = false;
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
        /// The add dialog's view model gets Id 0 before the dialog is shown. A true result from
        /// ShowDialog, which the add dialog gives after a successful save, reloads the whole list
        /// instead of inserting the new row.
        /// </summary>
        public void Add()
        {
            try
            {
                UserManagementAddWindow userManagementAddWindow = new UserManagementAddWindow();
                (userManagementAddWindow.DataContext as UserManagementAddViewModel).Id = 0;
                bool? flag = userManagementAddWindow.ShowDialog();
                if (flag == true)
                {
                    this.Query();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Editing needs a current Row. Its ID is converted to a nullable int and handed to the
        /// edit dialog's view model, and on a true dialog result only that row is refetched by
        /// UpdateRow.
        /// </summary>
        public void update()
        {
            int? id = null;
            if (Row != null)
            {
                id = Row["ID"].Convert<int?>();
                UserManagementEditWindow userManagementEditWindow = new UserManagementEditWindow();
                (userManagementEditWindow.DataContext as UserManagementEditViewModel).Id = id;
                bool? flag = userManagementEditWindow.ShowDialog();
                if (flag == true)
                {
                    this.UpdateRow(id);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
        }

        /// <summary>
        /// Same Row check as update, but the dialog result is not used; the list has no password
        /// column, so nothing needs refreshing.
        /// </summary>
        public void SetPassword()
        {
            int? id = null;
            if (Row != null)
            {
                id = Row["ID"].Convert<int?>();
                UserSettingPpasswordWindow userSettingPpasswordWindow = new UserSettingPpasswordWindow();
                (userSettingPpasswordWindow.DataContext as UserSettingPpasswordViewModel).Id = id;
                userSettingPpasswordWindow.ShowDialog();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
        }

        public void Delete()
        {
            try
            {
                // Every row's IsSelected must hold text that bool.Parse accepts; any other value
                // throws, and the outer catch shows the message. If DataTable is null, this line
                // also throws into that catch.
                var rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.User"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        var dataList = new List<object>();
                        List<DataRow> deleteRow = new List<DataRow>();
                        foreach (var item in rows)
                        {
                            // Each selected row becomes an object with one id, so two rows with
                            // IDs 3 and 7 are posted as [{"id":3},{"id":7}].
                            var entityData = new Dictionary<string, long>();
                            entityData.Add("id", long.Parse(item["ID"].ToString()));
                            dataList.Add(entityData);
                            deleteRow.Add(item);
                        }
                        try
                        {
                            string sendData = JsonConvert.SerializeObject(dataList);
                            Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/user/delete", sendData, 300000, true);
                            if (result.Status == "success")
                            {
                                Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Rows are removed locally only after the server reports
                                // "success", so a failed post leaves the list as it was. ToTable
                                // then copies the remaining rows into a new DataTable instance,
                                // and assigning it raises the DataTable change so the view
                                // rebinds.
                                foreach (var item in deleteRow)
                                {
                                    this.DataTable.Rows.Remove(item);
                                }
                                this.DataTable = this.DataTable.DefaultView.ToTable();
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

        /// <summary>
        /// Refetches one user after an edit and copies its values into the matching row of the
        /// current table. For id 5 the slot gets "and s.id=5", so the query returns at most that
        /// user; a null id, a failed query or an empty result ends without any change.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            string sqlwhere = string.Format("and s.id={0}", id);
            var sql = string.Format(BaseSql, sqlwhere);
            var dt = this.DataTable.Clone();
            // The refetched row gets IsSelected defaulting to true; the row's own IsSelected is
            // put back below.
            try
            {
                // This overload takes no parameter array, since the id is already written into the
                // SQL text.
                dt = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            var dRow = dt.Rows[0];
            // Select with "[ID] = 5" finds the matching row in the current table. ItemArray copies
            // values by column position, so the refetched table must have its columns in the same
            // order as DataTable.
            this.DataTable.Select(string.Format("[ID] = {0}", id))
                .ToList()
                .ForEach(r =>
                {
                    object selected = r["IsSelected"];
                    r.ItemArray = dRow.ItemArray;
                    r["IsSelected"] = selected;
                });
        }
    }
}
