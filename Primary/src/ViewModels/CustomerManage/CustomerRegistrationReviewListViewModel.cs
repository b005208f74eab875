/*
 * Backs a searchable list of client registrations that users can select, review, edit, delete and
 * export. Query builds a filtered Oracle-style SQL string from the bound filter properties and
 * runs it on a BackgroundWorker; the resulting DataTable is the shared state that every other
 * command reads. Delete and Review act on the rows whose IsSelected column is true and re-run
 * Query once something succeeds. Update opens the input window for the current Row and re-queries
 * when that dialog returns true. Export hands the loaded table to an export window.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.CM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.CustomerManage
{
    /// <summary>
    /// Filter properties are bound from the view and read only when Query runs; changing them does
    /// not reload the list.
    /// </summary>
    public class CustomerRegistrationReviewListViewModel : NotificationObject
    { /// <summary>
      /// 单选多选
      /// </summary>
        private string _selectionFormat;
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set { _selectionFormat = value; RaisePropertyChanged("SelectionFormat"); }
        }
        /// <summary>
        /// Holds the visibility flags for the menu. MenuInit writes through it, so it must be
        /// assigned before MenuInit runs.
        /// </summary>
        private MenuPermition _permition;

        private bool _isDisplayM;
        private string _clientAuditingAuth;
        /// <summary>
        /// Set once in the constructor from the CustomerManagementCheck permission, together with
        /// the matching visibility string.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }
        public string ClientAuditingAuth
        {
            get { return _clientAuditingAuth; }
            set { _clientAuditingAuth = value; RaisePropertyChanged("ClientAuditingAuth"); }
        }
        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        private DataTable _dataTable;
        private DataRowView _row;

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        /// <summary>
        /// Starts as false. The select-all box can also be null, which means an indeterminate
        /// state.
        /// </summary>
        private bool? _IsSelectAll = false;


        public bool? IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                // A null value means a mixed selection, so the rows are left alone. True or false
                // is written into the IsSelected column of every loaded row, and the grid then
                // shows the change.
                if (_IsSelectAll.HasValue)
                {
                    if (DataTable != null)
                    {
                        foreach (DataRow row in DataTable.Rows)
                        {
                            row["IsSelected"] = value;
                        }
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
        }
        //电话
        string account;
        public string Accoount
        {
            get { return account; }
            set
            {
                account = value;
                RaisePropertyChanged("Accoount");
            }
        }
        string _mobilePhone;
        public string MobilePhone
        {
            get { return _mobilePhone; }
            set
            {
                _mobilePhone = value;
                RaisePropertyChanged("MobilePhone");
            }
        }

        //邮箱
        string email;
        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                RaisePropertyChanged("Email");
            }
        }

        //处理人
        string manageName;
        public string ManageName
        {
            get { return manageName; }
            set
            {
                manageName = value;
                RaisePropertyChanged("ManageName");
            }
        }

        //客户名
        string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// Lower bound on the creation day. Query compares only the date part, so the whole start
        /// day is included.
        /// </summary>
        DateTime? sdate;
        public DateTime? Sdate
        {
            get { return sdate; }
            set { sdate = value; RaisePropertyChanged("Sdate"); }
        }

        //申请人时间
        DateTime? edate;
        /// <summary>
        /// Upper bound on the creation day, also compared by date only, so records from any time on
        /// that day match.
        /// </summary>
        public DateTime? Edate
        {
            get { return edate; }
            set { edate = value; RaisePropertyChanged("Edate"); }
        }

        /// <summary>
        /// 查看申请
        /// </summary>
        public DelegateCommand ReviewCommand { get; private set; }
        /// <summary>
        /// 选择
        /// </summary>
        public DelegateCommand SelectCommand { get; private set; }
        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }
        /// <summary>
        /// 修改
        /// </summary>
        public DelegateCommand UpdateCommand { get; private set; }
        /// <summary>
        /// 导出
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// The string form of the check permission uses Visible and Collapsed, which are names of
        /// WPF Visibility values, so a view can bind it straight to a Visibility property.
        /// </summary>
        public CustomerRegistrationReviewListViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("CustomerManagementCheck");
            if (IsDisplayM)
            {
                ClientAuditingAuth = "Visible";

            }
            else
            {
                ClientAuditingAuth = "Collapsed";
            }
            // The select command runs Query, so searching from the view and the refreshes after
            // delete, review and update all take the same path.
            SelectCommand = new DelegateCommand(Query);
            DeleteCommand = new DelegateCommand(Delete);
            ReviewCommand = new DelegateCommand(Review);
            UpdateCommand = new DelegateCommand(Update);
            ExportCommand = new DelegateCommand(Export);

        }

        /// <summary>
        /// Builds the WHERE fragment as text containing ? placeholders and collects the values in a
        /// list in the same order. The two must stay aligned, because the values are bound by
        /// position. For example, with only Email set, the fragment is "AND T .EMAIL=? " and the
        /// parameter list is [Email].
        /// </summary>
        public void Query()
        {
            try
            {
                string sql_by = "";
                var parameters = new List<object>();
                // Users with this permission only see clients whose manager name is their own
                // login name. If ManageName is also filled in, both conditions must hold.
                if (UserPermition.HasPermition("CustomerDataManagementData"))
                {
                    sql_by += string.Format("AND T .MANAGER_NAME=? ");
                    parameters.Add(Environmental.Name);
                }
                if (!string.IsNullOrEmpty(MobilePhone))
                {
                    sql_by += string.Format("AND T .MOBILE_PHONE=? ");
                    parameters.Add(MobilePhone);
                }
                if (!string.IsNullOrEmpty(Email))
                {
                    sql_by += string.Format("AND T .EMAIL=? ");
                    parameters.Add(Email);
                }
                if (!string.IsNullOrEmpty(ManageName))
                {
                    sql_by += string.Format("AND T .MANAGER_NAME=? ");
                    parameters.Add(ManageName);
                }
                if (!string.IsNullOrEmpty(Name))
                {
                    // One search box matches either the client name or the payment account as a
                    // substring. The fragment has two placeholders, so Name is added twice;
                    // dropping either Add would shift every later parameter.
                    sql_by += string.Format("AND (T .NAME like '%'||?||'%' or p.Pay_Account like '%'||?||'%')");
                    parameters.Add(Name);
                    parameters.Add(Name);
                }
                if (Sdate.HasValue)
                {
                    // The date is passed as a yyyy-MM-dd string and parsed back by TO_DATE with
                    // the same mask, so the two formats must match.
                    string sdate = Sdate.Value.ToString("yyyy-MM-dd");
                    string Sdate1 = "TO_DATE(?,'yyyy-MM-dd')";
                    // trunc drops the time of day from CREATE_DATE, so the comparison against the
                    // start day is by whole days and includes that day.
                    sql_by += string.Format(" AND trunc(T .CREATE_DATE)>={0}", Sdate1);
                    parameters.Add(sdate);
                }
                if (Edate.HasValue)
                {
                    string edate = Edate.Value.ToString("yyyy-MM-dd");
                    string Sdate1 = "TO_DATE(?,'yyyy-MM-dd')";
                    sql_by += string.Format("AND trunc(T .CREATE_DATE)<={0}", Sdate1);
                    parameters.Add(edate);
                }


                // "where 1 = 1" lets every fragment start with AND. The inner join keeps only
                // clients that have a payment row, and a client with several payment rows appears
                // once per row. Only status 1 rows are listed. Sorting happens inside the
                // subquery, so the rownum limit keeps the 5000 newest rows.
                string sql = string.Format(@"
                                    select *
                                  from (select t.id,
                                               t.mobile_phone,
                                               t.email,
                                               t.name,
                                               t.manager_name,
                                               t.create_date,
                                               p.Pay_Account
                                          from t_client t
                                         inner join t_client_payment p
                                            on t.id = p.client_id
                                         where 1 = 1 {0}
                                           and t.status = 1
                                         order by t.create_date desc)
                                     where rownum <= 5000 ", sql_by);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs off the UI thread. DoWork places the table in e.Result, and
                    // RunWorkerCompleted, which runs on the UI thread when Query starts from it,
                    // publishes that table to the binding.
                    var bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // This clears the bound table on the UI thread and sets IsLoading
                            // from the worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // The IsSelectedDefaultFalse argument is passed along with the SQL and
                            // parameters. The select-all, Delete and Review code all rely on every
                            // row having an IsSelected value.
                            var dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {

                            // After a caught error e.Result stays null, so the completed handler
                            // sets DataTable to null and shows the empty-result toast.
                            MessageBox.Show(ex.Message);
                        }

                    };
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = (DataTable)e.Result;
                        // Both a null result and a table with no rows count as empty, so the user
                        // always gets feedback when nothing loads.
                        if (DataTable == null || DataTable.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show("查询失败\r\n" + ex.Message);
            }

        }
        /// <summary>
        /// Deletes every checked row in a single request, after a confirmation prompt.
        /// </summary>
        public void Delete()
        {
            try
            {
                // bool.Parse needs each IsSelected value to be text of True or False. The IDs are
                // collected as strings, and if no table is loaded, datas is null and the "please
                // select" message is shown.
                List<string> datas = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (datas != null && datas.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Client"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {

                        // Each selected ID becomes its own object in a JSON array. For example,
                        // selected IDs 7 and 12 produce [{"id":7},{"id":12}]. long.Parse throws if
                        // an ID is not numeric, and the outer catch reports it.
                        List<object> listObj = new List<object>();
                        foreach (string id in datas)
                        {
                            Dictionary<string, long> pair = new Dictionary<string, long>();
                            pair.Add("id", long.Parse(id.ToString()));
                            listObj.Add(pair);
                        }
                        try
                        {
                            var json = JsonConvert.SerializeObject(listObj);
                            var res = Core.Proxy.DataRequest.Post<int?>("/client/delete", json);

                            if (res.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                // The list reloads only after a successful delete, so the removed
                                // rows disappear. On failure the server's message is appended so
                                // the user can see why.
                                Query();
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
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }




        }
        /// <summary>
        /// Posts a review update with Sign 2 for each checked row, one request per row.
        /// </summary>
        public void Review()
        {
            List<DataRow> datas = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (datas == null || datas.Count <= 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            bool reviewed = false;
            foreach (DataRow data in datas)
            {
                // A missing name, mobile phone or email on a row uses break, which ends the whole
                // loop. Rows after it are not posted, but rows already posted stay updated.
                if (string.IsNullOrEmpty(data["NAME"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name")); break;
                }
                if (string.IsNullOrEmpty(data["mobile_phone"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.MobliePhone")); break;
                }
                if (string.IsNullOrEmpty(data["email"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Email")); break;
                }

                // Only the id and Sign 2 are sent, not the other fields. Here the id is serialised
                // as a string, while the input window sends it as a nullable int.
                string json = JsonConvert.SerializeObject(new
                {
                    id = data["ID"] == null ? "" : data["ID"].ToString(),
                    Sign = 2
                });
                var res = DataRequest.Post<int?>("/client/update", json);
                // A message is shown after every row; the list is re-queried once after the
                // loop when any row succeeded.
                if (res.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    reviewed = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                }


            }
            // When at least one row succeeded, the list reloads once, so rows that now fall
            // outside the status filter drop out.
            if (reviewed)
            {
                Query();
            }


        }

        /// <summary>
        /// Works on the current Row from the grid, not on the IsSelected checkboxes, so exactly one
        /// client is edited.
        /// </summary>
        public void Update()
        {

            int? id = null;
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["ID"]);
                // Id is set on the window's view model after the window is constructed, so that
                // view model's Query must run after this point, not from its own constructor.
                CustomerRegistrationInputWindow win = new CustomerRegistrationInputWindow();
                (win.DataContext as CustomerRegistrationInputViewModel).Id = id;
                // ShowDialog blocks until the input window closes. It returns true only when a
                // save succeeded, and only then does the list reload.
                bool? r = win.ShowDialog();
                if(r == true)
                {
                    Query();
                }
                
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
            }

        }
        /// <summary>
        /// Exports the rows currently loaded, so the active filters and the 5000-row limit apply to
        /// the file as well.
        /// </summary>
        public void Export()
        {
            if (DataTable == null || DataTable.Rows.Count.Equals(0))
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata")); return;
            }
            // Each column pairs a localised header with a DataTable column name. ID and
            // PAY_ACCOUNT are loaded but left out of the export.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MobliePhone"), "MOBILE_PHONE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Email"), "EMAIL"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Time"), "CREATE_DATE"));
            var win = new Controls.ExportWindow();
            (win.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.CustomerRegistrationReview");
            // Show is modeless, so the export window shares the same DataTable instance while the
            // list stays usable.
            win.Show();
        }

        /// <summary>
        /// 菜单显示
        /// </summary>
        public MenuPermition Permition
        {
            get { return _permition; }
            set { _permition = value; RaisePropertyChanged("Permition"); }
        }
        /// <summary>
        /// Holds one Visibility per menu action (activate, modify, delete) for the view to bind to.
        /// Each setter raises its own change notification.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _activeVisibleVisibility;
            private Visibility _modVisibleVisibility;
            private Visibility _delVisibleVisibility;
            public Visibility Active
            {
                get { return _activeVisibleVisibility; }
                set { _activeVisibleVisibility = value; RaisePropertyChanged("Active"); }
            }
            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set { _modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); }
            }
            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set { _delVisibleVisibility = value; RaisePropertyChanged("DelVisible"); }
            }
        }
        /// <summary>
        /// Each permission the user holds sets the matching action to Visible. A permission the
        /// user lacks leaves that property at its current value.
        /// </summary>
        private void MenuInit()
        {
            if (UserPermition.HasPermition("CustomerManagementActive"))
            {
                Permition.Active = Visibility.Visible;
            }
            if (UserPermition.HasPermition("CustomerManagementUpdate"))
            {
                Permition.ModVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("CustomerManagementDelete"))
            {
                Permition.DelVisible = Visibility.Visible;
            }
        }
    }
}
