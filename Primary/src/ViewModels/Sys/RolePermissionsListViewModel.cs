/*
 * Lists the roles in T_ROLE and shows the add, update, delete and permission-setting buttons only
 * to users who hold the matching permission. The constructor sets those visibility flags, starts
 * Query and wires the commands. Query and Search load rows on a BackgroundWorker into DataTable,
 * and the view binds to it. Add and update open RolePermissionsAddWindow, SettingPerm opens
 * PermissionsSettingWindow for the one checked row, and Delete posts the checked IDs to
 * /role/delete; each reloads the grid after it succeeds. SettingPerm and Delete work from the
 * IsSelected column of the rows, while update works from the current Row.
 */
using Primary.Models;
using Microsoft.Practices.Prism.ViewModel;
using System;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using Core.Proxy;
using System.Windows;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Primary.Utils;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// 角色权限设置
    /// </summary>
    public class RolePermissionsListViewModel : NotificationObject
    {
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand SettingCommand { get; private set; }

        public DelegateCommand MouseDoubleClickModifyCommand { get; private set; }
        /// <summary>
        /// Set to Search in the constructor so the view can pass its search text without binding a
        /// command.
        /// </summary>
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// Each of the four IsHidden strings holds a VisibilityModel value for the view to bind to
        /// a button's visibility; all start as COLLAPSED.
        /// </summary>
        private string _isHiddenAddCommand;
        public string IsHiddenAddCommand
        {
            get { return _isHiddenAddCommand; }
            set
            {
                _isHiddenAddCommand = value;
                RaisePropertyChanged("IsHiddenAddCommand");
            }
        }

        private string _isHiddenUpdateCommand;
        public string IsHiddenUpdateCommand
        {
            get { return _isHiddenUpdateCommand; }
            set
            {
                _isHiddenUpdateCommand = value;
                RaisePropertyChanged("IsHiddenUpdateCommand");
            }
        }

        private string _isHiddenDeleteCommand;
        public string IsHiddenDeleteCommand
        {
            get { return _isHiddenDeleteCommand; }
            set
            {
                _isHiddenDeleteCommand = value;
                RaisePropertyChanged("IsHiddenDeleteCommand");
            }
        }

        private string _isHiddenSettingCommand;
        public string IsHiddenSettingCommand
        {
            get { return _isHiddenSettingCommand; }
            set
            {
                _isHiddenSettingCommand = value;
                RaisePropertyChanged("IsHiddenSettingCommand");
            }
        }

        /// <summary>
        /// True from the start of a background load until its completed handler runs.
        /// </summary>
        private bool _isLoading;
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

        /// <summary>
        /// Rows from the latest Query or Search. Both pass DataColumnUtils.IsSelectedDefaultFalse
        /// to DataRequest.Query, and SettingPerm and Delete read an IsSelected column from these
        /// rows. It is null while a load is running.
        /// </summary>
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

        /// <summary>
        /// The grid's current row, which only update reads; it is separate from the IsSelected
        /// check marks.
        /// </summary>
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

        /// <summary>
        /// 权限类型设置
        /// </summary>
        public RolePermissionsListViewModel()
        {
            // Every button starts hidden and is shown only if its permission is held; the
            // permission names come from Language.TryGet keys.
            IsHiddenAddCommand = VisibilityModel.COLLAPSED;
            IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
            IsHiddenDeleteCommand = VisibilityModel.COLLAPSED;
            IsHiddenSettingCommand = VisibilityModel.COLLAPSED;

            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddRole")))
            {
                IsHiddenAddCommand = VisibilityModel.VISIBLE;
            }

            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateRole")))
            {
                IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
            }

            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.DeleteRole")))
            {
                IsHiddenDeleteCommand = VisibilityModel.VISIBLE;
            }

            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateRolePer")))
            {
                IsHiddenSettingCommand = VisibilityModel.VISIBLE;
            }

            // Returns at once because the rows load on a worker, so the grid fills after
            // construction finishes.
            Query();

            this.AddCommand = new DelegateCommand(Add);
            this.DeleteCommand = new DelegateCommand(Delete);
            this.UpdateCommand = new DelegateCommand(update);
            this.SettingCommand = new DelegateCommand(SettingPerm);
            // A double-click goes down the same path as the update button.
            this.MouseDoubleClickModifyCommand = new DelegateCommand(update);
            SearchAction = this.Search;
        }

        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {
            #region Search

            // With no text, "where 1=1" keeps the formatted SQL valid and returns every role.
            string name = "";
            if (String.IsNullOrEmpty(str))
            {
                name = "where 1=1";
            }
            else
            {
                // The text is upper-cased and its quotes are doubled before it goes into the three
                // LIKE patterns. For example, o'b becomes O''B, which gives NAME LIKE '%O''B%',
                // and the same value is used for DESCRIPTION and CREATE_USER.
                name = string.Format("WHERE T.NAME LIKE '%{0}%' OR T.DESCRIPTION LIKE '%{1}%' OR  T.CREATE_USER LIKE '%{2}%' ", str.ToUpper().Replace("'", "''"), str.ToUpper().Replace("'", "''"), str.ToUpper().Replace("'", "''"));
            }

            #endregion Search

            try
            {
                // Same columns and order as Query, with the filter put in before ORDER BY; keep
                // the two column lists the same so the grid's columns match.
                string sql = String.Format(@"
                                SELECT
	                                T .ID,
	                                T .NAME,
	                                T .DESCRIPTION,
	                                T .CREATE_USER,
	                                 TO_CHAR(T.CREATE_DATE,'YYYY-MM-DD HH24:MI') AS CREATE_DATE,
	                                T .MODIFY_USER,
	                                TO_CHAR(T.MODIFY_DATE,'YYYY-MM-DD HH24:MI') AS MODIFY_DATE
                                FROM
	                                T_ROLE T  {0} ORDER BY T.ID  DESC
                             ", name);

                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The grid is cleared and the loading flag is raised before the
                            // request, so old rows are gone while the new ones load.
                            this.DataTable = null;
                            this.IsLoading = true;
                            DataTable dt = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // After an error e.Result is never set, so the completed handler sets
                            // DataTable to null and the grid stays empty.
                            MessageBox.Show(ex.Message);
                        }
                    };

                    worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // Runs after DoWork; a null result from a failed request casts to null,
                        // and IsLoading is still cleared.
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
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // The unfiltered load, used at construction and after every successful add, edit,
                // permission change or delete.
                string sql = @"
                                SELECT
	                                T .ID,
	                                T .NAME,
	                                T .DESCRIPTION,
	                                T .CREATE_USER,
	                                 TO_CHAR(T.CREATE_DATE,'YYYY-MM-DD HH24:MI') AS CREATE_DATE,
	                                T .MODIFY_USER,
	                                TO_CHAR(T.MODIFY_DATE,'YYYY-MM-DD HH24:MI') AS MODIFY_DATE
                                FROM
	                                T_ROLE T ORDER BY T.ID  DESC
                            ";
                // Each call builds a new worker, so calling again while a load is running starts a
                // second load, and whichever finishes last sets DataTable.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    try
                    {
                        this.DataTable = null;
                        this.IsLoading = true;
                        DataTable dt = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                        e.Result = dt;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };

                worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    this.DataTable = (DataTable)e.Result;
                    this.IsLoading = false;
                };

                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        public void Add()
        {
            try
            {
                RolePermissionsAddWindow window = new RolePermissionsAddWindow();
                (window.DataContext as RolePermissionsAddViewModel).Id = null;
                // ShowDialog blocks until the window closes. The grid reloads only on true, so a
                // false or null result leaves it as it was.
                bool? result = window.ShowDialog();
                if (result.HasValue && result == true)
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
        /// 修改
        /// </summary>
        public void update()
        {
            int? id = null;
            if (this.Row != null)
            {
                // Reads the ID of the current row as int?; Add sets the dialog's Id to null
                // instead.
                id = Converter.Convert<int?>(this.Row["ID"]);
                RolePermissionsAddWindow window = new RolePermissionsAddWindow();
                (window.DataContext as RolePermissionsAddViewModel).Id = id;
                bool? result = window.ShowDialog();
                if (result.HasValue && result == true)
                {
                    this.Query();
                }
            }
            else
            {
                // Reached when no current row is set.
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
            }
        }

        /// <summary>
        /// 权限设置
        /// </summary>
        public void SettingPerm()
        {
            // Keys are 1-based row numbers and values are the role IDs. For example, if rows 0 and
            // 3 are checked, the keys are "1" and "4", the count is 2, and the user is asked to
            // select only one.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // If DataTable is null, the loop does not run, so the dictionary is empty and the
            // please-select message is shown.
            for (int i = 0; DataTable != null && i < DataTable.Rows.Count; i++)
            {
                //如果IsSelected列为选中状态true
                if (System.Boolean.Parse(DataTable.Rows[i]["IsSelected"].ToString()))
                {
                    //将选中数据的第一列ID存在字典key为行号
                    dic.Add((i + 1).ToString(), DataTable.Rows[i]["id"].ToString());
                }
            }

            if (dic.Count > 1)
            {
                MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                return;
            }
            else if (dic.Count == 1)
            {
                // The count is 1 here, so the loop body runs once.
                foreach (var item in dic)
                {
                    // Converts the ID to long? here, while update converts it to int?.
                    long? id = Converter.Convert<long?>(item.Value);
                    PermissionsSettingWindow window = new PermissionsSettingWindow();
                    (window.DataContext as SettingPermissionsViewModel).Id = id;
                    bool? result = window.ShowDialog();
                    if (result.HasValue && result == true)
                    {
                        this.Query();
                    }
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                // Gathers the IDs of every checked row. If DataTable is null, for example during a
                // load, this throws and the outer catch shows the error.
                List<string> list = DataTable.AsEnumerable().Where(i => System.Boolean.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();

                if (list.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.ConfirmDeleteSelected", "Lang.Role"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Builds one object per ID. For example, IDs 5 and 7 serialize to
                        // [{"id":5},{"id":7}].
                        List<object> list2 = new List<object>();
                        foreach (var item in list)
                        {
                            Dictionary<string, long> dic = new Dictionary<string, long>();
                            dic.Add("id", long.Parse(item.ToString()));
                            list2.Add(dic);
                        }
                        try
                        {
                            string json = JsonConvert.SerializeObject(list2);
                            // The call passes 300000 and true along with the JSON. Only a Status
                            // of "success" counts as a deletion and reloads the grid.
                            var result1 = Core.Proxy.DataRequest.Post<int?>("/role/delete", json, 300000, true);
                            if (result1.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                this.Query();
                            }
                            else
                            {
                                // Any other status shows the failure text followed by the server's
                                // Message.
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result1.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
