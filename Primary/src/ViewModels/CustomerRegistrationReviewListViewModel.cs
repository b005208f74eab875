/*
 * Backs a list screen of active client registrations. Query builds an optional filter from the
 * bound search fields, runs it on a BackgroundWorker and replaces DataTable with up to 5000 rows,
 * newest first. Delete and Activate read the rows whose IsSelected column is true, post them to
 * the client endpoints and call Query again after a success, so the grid shows the server's state.
 * Update opens the input window for the single Row and reloads when that dialog returns true,
 * while Export hands the loaded DataTable to an export window. The W_ClientAuditing permission is
 * read once, in the constructor, to set IsDisplayM and ClientAuditingAuth.
 */
using Controls;
using Controls.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.CM;
using Primary.Views.WIN;

namespace Primary.ViewModels
{
    public class CustomerRegistrationReviewListViewModel : NotificationObject
    {
        private bool _isDisplayM;
        private string _clientAuditingAuth;
        /// <summary>
        /// Holds the last query result; Query replaces it as a whole, and Delete, Activate and
        /// Export read it.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// The single row that Update edits, separate from the IsSelected checkboxes that Delete
        /// and Activate use.
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// MobilePhone, Email and ManageName filter by exact equality, while Name matches as a
        /// substring; an empty or null value adds no filter.
        /// </summary>
        private string _mobilePhone;
        private string email;
        private string manageName;
        private string name;
        /// <summary>
        /// Inclusive creation-date bounds. Only the date part of CREATE_DATE is compared, so an
        /// Edate of 5 Feb still matches a row created at 23:59 that day.
        /// </summary>
        private DateTime? sdate;
        private DateTime? edate;
        /// <summary>
        /// Set to true inside the worker and back to false when the worker completes.
        /// </summary>
        private bool _isLoading = false;

        public DelegateCommand ActivateCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// Holds "Visible" or "Collapsed", the names of WPF Visibility values, so a binding can
        /// convert it to a Visibility.
        /// </summary>
        public string ClientAuditingAuth
        {
            get { return _clientAuditingAuth; }
            set
            {
                _clientAuditingAuth = value;
                RaisePropertyChanged("ClientAuditingAuth");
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

        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        public string MobilePhone
        {
            get { return _mobilePhone; }
            set
            {
                _mobilePhone = value;
                RaisePropertyChanged("MobilePhone");
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                RaisePropertyChanged("Email");
            }
        }

        public string ManageName
        {
            get { return manageName; }
            set
            {
                manageName = value;
                RaisePropertyChanged("ManageName");
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public DateTime? Sdate
        {
            get { return sdate; }
            set
            {
                sdate = value;
                RaisePropertyChanged("Sdate");
            }
        }

        public DateTime? Edate
        {
            get { return edate; }
            set
            {
                edate = value;
                RaisePropertyChanged("Edate");
            }
        }

        public CustomerRegistrationReviewListViewModel()
        {
            // The permission is checked only here, so a change to the user's rights does not
            // affect a view model that already exists.
            IsDisplayM = UserPermition.HasPermition("W_ClientAuditing");
            if (IsDisplayM)
            {
                ClientAuditingAuth = "Visible";
            }
            else
            {
                ClientAuditingAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            DeleteCommand = new DelegateCommand(Delete);
            ActivateCommand = new DelegateCommand(Activate);
            UpdateCommand = new DelegateCommand(Update);
            ExportCommand = new DelegateCommand(this.Export);
        }

        /// <summary>
        /// Each filter appends an SQL fragment with a ? placeholder and adds its value to
        /// parameters in the same order, which keeps the positional values aligned. For example,
        /// MobilePhone "138" and Name "Li" give "AND T .MOBILE_PHONE=? AND (T .NAME like
        /// '%'||?||'%')" with parameters ["138","Li"].
        /// </summary>
        public void Query()
        {
            try
            {
                string condition = "";
                List<object> parameters = new List<object>();
                if (!string.IsNullOrEmpty(MobilePhone))
                {
                    condition += "AND T .MOBILE_PHONE=? ";
                    parameters.Add(MobilePhone);
                }
                if (!string.IsNullOrEmpty(Email))
                {
                    condition += "AND T .EMAIL=? ";
                    parameters.Add(Email);
                }
                if (!string.IsNullOrEmpty(ManageName))
                {
                    condition += "AND T .MANAGER_NAME=? ";
                    parameters.Add(ManageName);
                }
                if (!string.IsNullOrEmpty(Name))
                {
                    // The value is concatenated between % wildcards inside the SQL, so it matches
                    // anywhere in the name while still being passed as a parameter.
                    condition += "AND (T .NAME like '%'||?||'%')";
                    parameters.Add(Name);
                }
                if (Sdate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd, e.g. "2024-02-05",
                    // to match TO_DATE's 'yyyy-MM-dd'.
                    string startDate = Sdate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    condition += " AND trunc(T .CREATE_DATE)>=TO_DATE(?,'yyyy-MM-dd')";
                    parameters.Add(startDate);
                }
                if (Edate.HasValue)
                {
                    string endDate = Edate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    condition += "AND trunc(T .CREATE_DATE)<=TO_DATE(?,'yyyy-MM-dd')";
                    parameters.Add(endDate);
                }
                // A user with Q_Client sees only the clients they manage: Environmental.Name is
                // added as a second MANAGER_NAME filter, so if ManageName holds a different name
                // the query returns no rows.
                bool ownClientsOnly = UserPermition.HasPermition("Q_Client");
                if (ownClientsOnly)
                {
                    condition += "AND T .MANAGER_NAME=? ";
                    parameters.Add(Environmental.Name);
                }
                // The filter follows fixed conditions. Only clients with status 1 are kept, and
                // the left join plus p.bill_type is null keeps clients that have no payment row or
                // whose payment row has a null bill type. Ordering is done inside the subquery, so
                // rownum then keeps the newest 5000.
                string sql = string.Format(@"
                                    select * from
                                            (
                                            select t.id,
                                                   t.mobile_phone,
                                                   t.email,
                                                   t.name,
                                                   t.manager_name,
                                                   t.create_date,
                                                   p.pay_account
                                              from t_client t
                                              left join t_client_payment p
                                                        on t.id = p.client_id 
                                             where 1 = 1 and t.status = 1 and p.bill_type is null {0}
                                                   order by t.create_date desc
                                            ) where rownum <= 5000 ", condition);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs off the UI thread. RunWorkerCompleted is raised on the thread
                    // that started the worker, so DataTable is assigned there.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The bound table is cleared on the UI thread; IsLoading is set from
                            // the worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            DataTable result = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // e.Result is null when DoWork caught an exception. DataTable then becomes
                        // null, and Delete, Activate and Export all answer with the
                        // please-check-data message.
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Only errors raised while building the query reach this handler; errors during
                // the database call are handled inside DoWork.
                MessageBox.Show("查询失败\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// bool.Parse needs each IsSelected value to read "True" or "False"; any other text throws
        /// and the outer catch shows the message. Nothing is sent until the user confirms with OK.
        /// </summary>
        public void Delete()
        {
            try
            {
                List<string> ids = DataTable?.AsEnumerable()
                    .Where(i => bool.Parse(i["IsSelected"].ToString()))
                    .Select(i => i["ID"].ToString())
                    .ToList();
                if (ids != null && ids.Count > 0)
                {
                    MessageBoxResult answer = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Client"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (answer == MessageBoxResult.OK)
                    {
                        // Builds a JSON array of single-key objects: IDs "12" and "15" become
                        // [{"id":12},{"id":15}]. A non-numeric ID makes long.Parse throw before
                        // anything is posted.
                        List<object> items = new List<object>();
                        foreach (string id in ids)
                        {
                            Dictionary<string, long> item = new Dictionary<string, long>();
                            item.Add("id", long.Parse(id.ToString()));
                            items.Add(item);
                        }
                        try
                        {
                            string json = JsonConvert.SerializeObject(items);
                            Result<int?> result = DataRequest.Post<int?>("/client/delete", json, 300000, true);
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Reloads the list so the deleted clients drop out. The reload
                                // runs in the background, so this method returns before the grid
                                // changes.
                                Query();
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
        /// Posts status 2 for each selected row, one request per row. A row that lacks a name,
        /// phone or email ends the loop: rows before it are already posted and rows after it are
        /// never sent. For example, with three selected rows where the second has no email, only
        /// the first is activated.
        /// </summary>
        public void Activate()
        {
            if (DataTable == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            List<DataRow> rows = DataTable.AsEnumerable()
                .Where(i => bool.Parse(i["IsSelected"].ToString()))
                .ToList();
            if (!(rows.Count > 0))
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            bool activated = false;
            foreach (DataRow row in rows)
            {
                if (string.IsNullOrEmpty(row["NAME"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    break;
                }
                if (string.IsNullOrEmpty(row["mobile_phone"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.MobliePhone"));
                    break;
                }
                if (string.IsNullOrEmpty(row["email"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Email"));
                    break;
                }
                var client = new
                {
                    id = row["ID"] == null ? "" : row["ID"].ToString(),
                    status = 2
                };
                string json = JsonConvert.SerializeObject(client);
                Result<int?> result = DataRequest.Post<int?>("/client/update", json, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // The list is reloaded once after the loop when any row succeeded.
                    activated = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + result.Message);
                }
            }
            if (activated)
            {
                Query();
            }
        }

        /// <summary>
        /// Edits only Row, not the IsSelected rows. The Id is set on the input window's view model
        /// before ShowDialog, and the list reloads only when the dialog result is true, so
        /// cancelling leaves the grid as it was.
        /// </summary>
        public void Update()
        {
            if (Row != null)
            {
                int? id = Converter.Convert<int?>(Row["ID"]);
                CustomerRegistrationInputWindow window = new CustomerRegistrationInputWindow();
                (window.DataContext as CustomerRegistrationInputViewModel).Id = id;
                if (window.ShowDialog() == true)
                {
                    Query();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// Headers come from Language.Get and map to the column names of the query result; ID and
        /// PAY_ACCOUNT are loaded but not exported. The window is shown modelessly, so this method
        /// returns at once.
        /// </summary>
        public void Export()
        {
            if (DataTable == null || DataTable.Rows.Count.Equals(0))
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MobliePhone"), "MOBILE_PHONE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Email"), "EMAIL"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Time"), "CREATE_DATE"));
            ExportWindow window = new ExportWindow();
            ExportViewModel exportViewModel = window.DataContext as ExportViewModel;
            exportViewModel.DataSouce = DataTable;
            exportViewModel.Columns = columns;
            exportViewModel.Name = Language.Get("Lang.CustomerRegistrationReview");
            window.Show();
        }
    }
}
