/*
 * Drives the user list screen. It loads up to 5000 users, with organization and role names, into
 * DataTable on a background worker, filters the list by keyword, and opens the add, edit and
 * set-password dialogs for the selected Row. BaseSql is a template with one {0} slot for extra
 * filters; Query and UpdateRow both fill it, while Search builds an equivalent statement of its
 * own. After a dialog succeeds, adding reloads the whole list, editing refreshes just that row in
 * place, and deleting removes the checked rows locally once the server confirms.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.CF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Primary.ViewModels
{
    public class UserManagementListViewModel : NotificationObject
    {
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand SetPasswordCommand { get; private set; }


        /// <summary>
        /// Search exposed as a plain delegate, for callers that take an Action&lt;string&gt; rather
        /// than a command.
        /// </summary>
        public Action<string> SearchAction { get; private set; }

        /// <summary>
        /// Query template. {0} receives filter text that begins with "and", which the "where 1 = 1"
        /// prefix keeps valid even when no filter is given. Sorting sits in the inner select so
        /// that the outer rownum&lt;=5000 keeps the first 5000 rows by pinyin name, because Oracle
        /// numbers rows before an ORDER BY at the same level is applied.
        /// </summary>
        public string BaseSql { get; set; }

        private Boolean _isDisplayM;
        public Boolean IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }

            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        private string _userAuth;
        public string UserAuth
        {
            get
            {
                return _userAuth;
            }

            set
            {
                _userAuth = value;
                RaisePropertyChanged("UserAuth");
            }
        }

        /// <summary>
        /// True from the start of a background load until its completion handler has stored the
        /// result.
        /// </summary>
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
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Rows bound to the grid. Besides the query columns, each row carries an IsSelected column
        /// that Delete reads to find the checked users.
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
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// The currently selected grid row; the edit and set-password actions use its ID column.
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
                this.RaisePropertyChanged("Row");
            }
        }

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

            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            UpdateCommand = new DelegateCommand(update);
            SetPasswordCommand = new DelegateCommand(SetPassword);
            SearchAction = new Action<string>(Search);

            BaseSql = @"select * from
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

            // Loads the list right away, so the screen shows data as soon as it is built.
            Query();
        }

        /// <summary>
        /// Lists users whose name or account contains the keyword; for example, "li" gives "and s.
        /// name like '%li%' or s. account like '%li%'". Single quotes are doubled so that a keyword
        /// such as ab'c stays inside the SQL string literal. A null keyword becomes empty and so
        /// matches every name.
        /// </summary>
        public void Search(string str)
        {
            try
            {
                string extend = "";
                string keyword = (str ?? "").Replace("'", "''");
                extend += string.Format(@" and s. name  like '%{0}%'   
                 or s. account  like '%{0}%' ", keyword, keyword);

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
                                            ) where rownum<=5000", extend);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The old rows are cleared at once, so the grid empties while the new load
                    // runs.
                    this.DataTable?.Clear();
                    IsLoading = true;
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    // Runs on a worker thread and hands the table out through e.Result. If the
                    // query throws, the message is shown and e.Result stays null, so the
                    // completion handler then sets DataTable to null.
                    backgroundWorker.DoWork += delegate (Object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            DataTable dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception ex) { MessageBox.Show(ex.Message); }
                    };
                    // BackgroundWorker raises this event on the thread that started it when that
                    // thread is the UI thread, so the bound DataTable and IsLoading are updated
                    // there.
                    backgroundWorker.RunWorkerCompleted += delegate (Object sender, RunWorkerCompletedEventArgs e)
                    {
                        this.DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Loads the list through BaseSql. A user holding Q_User sees only the row whose account
        /// equals the signed-in name from Environmental.Name, with quotes doubled; every other user
        /// gets the unfiltered list. The load runs on a background worker in the same way as in
        /// Search.
        /// </summary>
        public void Query()
        {
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion;
            try
            {
                string extend = "";
                if (UserPermition.HasPermition("Q_User"))
                {
                    extend += string.Format(" and s. account ='{0}'", (Environmental.Name ?? "").Replace("'", "''"));
                }
                string sql = string.Format(BaseSql, extend);
                if (!string.IsNullOrEmpty(sql))
                {
                    this.DataTable?.Clear();
                    IsLoading = true;
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += delegate (Object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            DataTable dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception ex) { MessageBox.Show(ex.Message); }
                    };
                    backgroundWorker.RunWorkerCompleted += delegate (Object sender, RunWorkerCompletedEventArgs e)
                    {
                        this.DataTable = (DataTable)e.Result;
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
        /// Opens the add dialog with Id 0 and reloads the whole list only when the dialog returns
        /// true, since the new user's place in the sorted list is not known locally.
        /// </summary>
        public void Add()
        {
            try
            {
                UserManagementAddWindow w = new UserManagementAddWindow();
                (w.DataContext as UserManagementAddViewModel).Id = 0;
                if (w.ShowDialog() == true)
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
        /// Opens the edit dialog for the selected row's ID. On a true result only that row is
        /// re-read through UpdateRow, which leaves the rest of the grid and its checks as they are.
        /// </summary>
        public void update()
        {
            int? id = null;
            if (this.Row != null)
            {
                // Converter turns the cell into a nullable int, and the dialog receives it before
                // it is shown so that its own Query can load that user.
                id = Converter.Convert<int?>(Row["ID"]);
                UserManagementEditWindow w = new UserManagementEditWindow();
                (w.DataContext as UserManagementEditViewModel).Id = id;
                if (w.ShowDialog() == true)
                {
                    UpdateRow(id);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// Opens the password dialog for the selected row. Its result is not used because a
        /// password change alters none of the listed columns.
        /// </summary>
        public void SetPassword()
        {
            int? id = null;
            if (this.Row != null)
            {
                id = Converter.Convert<int?>(Row["ID"]);
                UserSettingPpasswordWindow w = new UserSettingPpasswordWindow();
                (w.DataContext as UserSettingPpasswordViewModel).Id = id;
                w.ShowDialog();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// Deletes every row whose IsSelected is true, after an OK/Cancel confirmation. bool.Parse
        /// accepts only text such as "True" or "False", so any other value throws and the outer
        /// handler catches it. With no rows checked, the user is asked to select data.
        /// </summary>
        public void Delete()
        {
            try
            {
                List<DataRow> rows = DataTable.AsEnumerable().Where((i) => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows.Count > 0)
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.User"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        List<object> lst = new List<object>();
                        List<DataRow> rows2 = new List<DataRow>();
                        
                        // Collects the ids as strings, so checked users 3 and 7 are posted as the
                        // JSON array ["3","7"]. rows2 keeps the same rows for local removal after
                        // the server agrees.
                        foreach (DataRow row in rows)
                        {
                            var dic = new Dictionary<string, long>() { { "id", long.Parse(row["ID"].ToString()) } };
                            lst.Add(dic["id"].ToString());
                            rows2.Add(row);
                        }
                        try
                        {
                            string postData = JsonConvert.SerializeObject(lst);
                            Result<int?> result = DataRequest.Post<int?>("/user/delete", postData);
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (DataRow row in rows2)
                                {
                                    this.DataTable.Rows.Remove(row);
                                }
                                // Copying the view into a new table and assigning it raises the
                                // DataTable change notification, so the bound grid rebinds to the
                                // reduced rows.
                                this.DataTable = this.DataTable.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed request leaves every row in the grid.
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
        /// Re-reads one user with BaseSql filtered by id; for example, id 5 gives "and s.id=5". It
        /// passes the statement through SqlUtils.ConvertSql with 10 and 0, then copies the first
        /// returned row over every local row whose ID matches. A null id does nothing.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue) return;
            string extend = string.Format("and s.id={0}", id);
            string sql = SqlUtils.ConvertSql(string.Format(this.BaseSql, extend), 10, 0);
            DataTable dataTable = this.DataTable.Clone();
            dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            DataRow dRow = dataTable?.Rows[0];
            this.DataTable.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                // Overwriting ItemArray copies every column, including IsSelected, which this
                // query fills with the default-true setting; the row's own IsSelected is put back.
                object selected = r["IsSelected"];
                r.ItemArray = dRow.ItemArray;
                r["IsSelected"] = selected;
            });
        }
    }
}
