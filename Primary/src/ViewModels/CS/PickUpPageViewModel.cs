/*
 * Backs a pickup list page. The filter properties become SQL conditions spliced into a base query,
 * which runs on a background worker and fills a DataTable bound to the view. Add and Update open
 * the same edit window, told apart by a null or set Id on its view model. After an edit only the
 * changed row is re-read and copied into the table, while after an add the whole query reruns.
 * Delete posts the ids of rows whose IsSelected column is true and removes those rows locally once
 * the server reports success.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.CS;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.CS
{
    public class PickUpPageViewModel : NotificationObject
    {
        /// <summary>
        /// Set true while a background query runs and false when its result is assigned, raised
        /// through IsLoading.
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// Backing field for IsDisplayM, set in the constructor from the W_OrderPickup permission.
        /// </summary>
        private bool _isDisplayM;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// Runs the same Update method as UpdateCommand, so it edits the row currently held in Row.
        /// </summary>
        public DelegateCommand MouseDoubleClickModifyCommand { get; private set; }

        /// <summary>
        /// Query template whose {0} placeholder follows "where 1 = 1", so every fragment put there
        /// must begin with AND; Query and UpdateRow both fill it with string.Format.
        /// </summary>
        public string BaseSql
        {
            get;
            set;

        }

        public bool IsDisplayM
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
        private string _orderPickupAuth;

        /// <summary>
        /// Carries the same permission result as IsDisplayM as the strings "Visible" or
        /// "Collapsed", which are the names of WPF Visibility values.
        /// </summary>
        public string OrderPickupAuth
        {
            get
            {
                return _orderPickupAuth;
            }

            set
            {
                _orderPickupAuth = value;
                RaisePropertyChanged("OrderPickupAuth");
            }

        }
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
        /// Set from the client selection dialog together with ClientName; Query builds its client
        /// filter from ClientName text.
        /// </summary>
        private int? _clientId;

        public int? ClientId
        {
            get
            {
                return _clientId;
            }

            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }

        }
        private string _clientName;

        public string ClientName
        {
            get
            {
                return _clientName;
            }

            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }

        }
        private string _city;

        public string City
        {
            get
            {
                return _city;
            }

            set
            {
                _city = value;
                RaisePropertyChanged("City");
            }

        }
        private string _contactsUser;

        public string ContactsUser
        {
            get
            {
                return _contactsUser;
            }

            set
            {
                _contactsUser = value;
                RaisePropertyChanged("ContactsUser");
            }

        }
        private string _contactPhone;

        public string ContactPhone
        {
            get
            {
                return _contactPhone;
            }

            set
            {
                _contactPhone = value;
                RaisePropertyChanged("ContactPhone");
            }

        }
        private string _pickUpPerson;

        public string PickUpPerson
        {
            get
            {
                return _pickUpPerson;
            }

            set
            {
                _pickUpPerson = value;
                RaisePropertyChanged("PickUpPerson");
            }

        }
        private string _phoneOfPickUpPerson;

        public string PhoneOfPickUpPerson
        {
            get
            {
                return _phoneOfPickUpPerson;
            }

            set
            {
                _phoneOfPickUpPerson = value;
                RaisePropertyChanged("PhoneOfPickUpPerson");
            }

        }
        private string _plateNumber;

        public string PlateNumber
        {
            get
            {
                return _plateNumber;
            }

            set
            {
                _plateNumber = value;
                RaisePropertyChanged("PlateNumber");
            }

        }
        /// <summary>
        /// Null means no status was chosen, in which case Query limits rows to statuses 1 and 2.
        /// </summary>
        private int? _status;

        public int? Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }

        }
        private DateTime? _pickUpBeginDate;

        public DateTime? PickUpBeginDate
        {
            get
            {
                return _pickUpBeginDate;
            }

            set
            {
                _pickUpBeginDate = value;
                RaisePropertyChanged("PickUpBeginDate");
            }

        }
        /// <summary>
        /// Treated as a whole day: Query compares pickup dates against the start of the following
        /// day.
        /// </summary>
        private DateTime? _pickUpEndDate;

        public DateTime? PickUpEndDate
        {
            get
            {
                return _pickUpEndDate;
            }

            set
            {
                _pickUpEndDate = value;
                RaisePropertyChanged("PickUpEndDate");
            }

        }
        /// <summary>
        /// Rows shown in the grid; Query and Delete replace the whole table, UpdateRow edits rows
        /// in place, and Delete reads its IsSelected column.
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
        /// Currently selected grid row; Update reads its ID column and only shows a message when it
        /// is null.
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

        public PickUpPageViewModel()
        {
            // The permission is read only here, so a change of rights reaches only a newly created
            // view model.
            IsDisplayM = UserPermition.HasPermition("W_OrderPickup");
            if (IsDisplayM)
            {
                OrderPickupAuth = "Visible";

            }
            else
            {
                OrderPickupAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(Update);
            DeleteCommand = new DelegateCommand(Delete);

            ClientCommand = new DelegateCommand(Client);
            MouseDoubleClickModifyCommand = new DelegateCommand(Update);

            // The subquery drops clients whose feature is 'test' in any letter case but keeps
            // those with no feature; being a left join, pickups of dropped clients still appear
            // with a null client_name. Pickup and create dates come back as text to minute
            // precision.
            BaseSql = @"select p.id,
                                               to_char(p.pickup_date,'yyyy-mm-dd hh24:mi') as pickup_date,
                                               p.pieces,
                                               p.weight,
                                               p.volume,
                                               p.province,
                                               p.city,
                                               p.address,
                                               p.contact,
                                               p.phone,
                                               p.pickup_name,
                                               p.pickup_phone,
                                               p.license_plate,
                                               p.create_user,
                                                to_char(p.create_date,'yyyy-mm-dd hh24:mi') as create_date,
                                               p.modify_user,
                                               p.modify_date,
                                               p.status,
                                               p.memo,
                                               p.client_id,
                                               c.name as client_name
                                          from t_pickup p
                                          left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c on c.id = p.client_id
                                          where 1 = 1 {0}";

            // Must run after BaseSql is assigned, since Query formats it; this loads the list as
            // soon as the page is created.
            Query();
        }



        /// <summary>
        /// Opens the client picker modally; only a true dialog result copies its ClientId and
        /// ClientName, so cancelling keeps the previous values.
        /// </summary>
        public void Client()
        {
            try
            {

                ClientSelectWindow win = new ClientSelectWindow();
                if (win.ShowDialog() == true)
                {
                    ClientId = win.ClientId;
                    ClientName = win.ClientName;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds the condition fragment from the filter properties, then runs the query off the UI
        /// thread and assigns the result to DataTable.
        /// </summary>
        private void Query()
        {
            try
            {
                string strBuffer = "";
                // Each text filter is a case-insensitive contains match: both sides are
                // upper-cased and the value is wrapped in %. Single quotes are doubled so the
                // value stays inside the SQL literal, e.g. ab'c becomes '%ab''c%'.
                if (!string.IsNullOrEmpty(ClientName))
                {
                    strBuffer += string.Format("AND upper(C.NAME) like upper('%{0}%')", ClientName.Replace("'", "''"));

                }
                if (!string.IsNullOrEmpty(City))
                {
                    strBuffer += string.Format("AND upper(P.CITY) like upper('%{0}%')", City.Replace("'", "''"));

                }
                if (!string.IsNullOrEmpty(ContactsUser))
                {
                    strBuffer += string.Format("AND upper(P.CONTACT) like upper('%{0}%')", ContactsUser.Replace("'", "''"));

                }
                if (!string.IsNullOrEmpty(ContactPhone))
                {
                    strBuffer += string.Format("AND upper(P.PHONE) like upper('%{0}%')", ContactPhone.Replace("'", "''"));

                }
                if (!string.IsNullOrEmpty(PickUpPerson))
                {
                    strBuffer += string.Format("AND upper(P.PICKUP_NAME) like upper('%{0}%')", PickUpPerson.Replace("'", "''"));

                }
                if (!string.IsNullOrEmpty(PhoneOfPickUpPerson))
                {
                    strBuffer += string.Format("AND upper(P.PICKUP_PHONE) like upper('%{0}%')", PhoneOfPickUpPerson.Replace("'", "''"));

                }
                if (!string.IsNullOrEmpty(PlateNumber))
                {
                    strBuffer += string.Format("AND upper(P.LICENSE_PLATE) like upper('%{0}%')", PlateNumber.Replace("'", "''"));
                }
                if (PickUpBeginDate.HasValue)
                {
                    // Formatted with the invariant culture so the text matches the to_date mask
                    // whatever the user's regional settings.
                    strBuffer += string.Format("AND P.PICKUP_DATE >= to_date('{0}','YYYY-MM-DD HH24:MI:SS') ", PickUpBeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

                }
                if (PickUpEndDate.HasValue)
                {
                    // The end date is round-tripped through its string form and moved forward one
                    // day, so a date picked at midnight becomes the next midnight and pickups at
                    // any time on the chosen end day pass the <= test.
                    var beginDate = PickUpEndDate.ToString();
                    string endDate;
                    DateTime datetime = DateTime.Parse(beginDate);
                    datetime = datetime.AddDays(1);
                    endDate = datetime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    strBuffer += string.Format("AND P.PICKUP_DATE <= to_date('{0}','YYYY-MM-DD HH24:MI:SS') ", endDate);

                }
                // With a chosen status its number is placed after IN; without one the list
                // defaults to statuses 1 and 2.
                if (Status.HasValue)
                {
                    strBuffer += string.Format("AND P.STATUS IN {0} ", (int)Status);

                }
                else
                {
                    strBuffer += string.Format("AND P.STATUS IN (1,2) ");

                }
                // Appended after all filters so the ordering closes the statement; newest ids come
                // first.
                strBuffer += string.Format(" ORDER BY P.ID DESC");
                string sql = string.Format(BaseSql, strBuffer);

                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // Clearing goes through the dispatcher because the existing table is
                            // bound to the UI while DoWork runs on a worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            DataTable dataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                            // The table reaches RunWorkerCompleted through e.Result; if the query
                            // throws, the message is shown and Result stays null, so DataTable is
                            // then set to null.
                            e.Result = dataTable;

                        }
                        catch (Exception ee)
                        {
                            MessageBox.Show(ee.Message);
                        }
                    };

                    backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // RunWorkerCompleted runs on the thread that started the worker, here the
                        // UI thread, so the bound table is replaced there.
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }
        }

        /// <summary>
        /// Edits the selected row in the shared edit window, then refreshes only that row instead
        /// of rerunning the query.
        /// </summary>
        public void Update()
        {
            
            int? id = null;
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["ID"]);
                PickUpUpdateWindow win = new PickUpUpdateWindow();
                PickUpUpdateWindowViewModel pickUpPageViewModel = win.DataContext as PickUpUpdateWindowViewModel;
                // A non-null Id tells the edit window which pickup to load; Add passes null for a
                // new one.
                pickUpPageViewModel.Id =id==null?null:(long?)id;
                if (win.ShowDialog() == true)
                {
                    // Only a true dialog result refreshes, so a cancelled edit leaves the grid
                    // unchanged.
                    UpdateRow(id);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// After a successful add the whole query reruns with the current filters, so the new
        /// pickup appears only if it matches them.
        /// </summary>
        private void Add()
        {
            try
            {
                PickUpUpdateWindow win = new PickUpUpdateWindow();
                PickUpUpdateWindowViewModel pickUpPageViewModel = win.DataContext as PickUpUpdateWindowViewModel;
                pickUpPageViewModel.Id = null;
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
        public void Delete()
        {
            try
            {
                // Selection comes from each row's IsSelected column, parsed from its string form
                // as a boolean.
                var list = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (list.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        // Ids are collected for the server call and DataRow references kept so the
                        // same rows can be removed locally afterwards.
                        var deleteIds = new List<long>();
                        var deleteOrders = new List<DataRow>();
                        foreach (DataRow row in list)
                        {
                            deleteIds.Add(long.Parse(row["ID"].ToString()));
                            deleteOrders.Add(row);
                        }
                        // Ids go as a JSON array, e.g. selected rows with ID 5 and 7 are sent as
                        // [5,7].
                        var data = JsonConvert.SerializeObject(deleteIds);
                        Result<int?> post = DataRequest.Post<int?>("/pickup/batchDel", data, 300 * 1000,true);

                        // Rows are removed only when the server reports success; otherwise the
                        // grid keeps them and the server message is shown.
                        if (post.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.DeleteSuccess"));
                            foreach (DataRow dataRow in deleteOrders)
                            {
                                this.DataTable.Rows.Remove(dataRow);
                            }
                            // ToTable builds a new DataTable from the default view, and assigning
                            // it through the property raises change notification so bindings pick
                            // up the new object.
                            DataTable = DataTable.DefaultView.ToTable();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + post.Message);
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
        /// Re-reads one pickup by id through the same BaseSql and copies its values into the
        /// matching rows of the current table.
        /// </summary>
        private void UpdateRow(int? id)
        {
            // Nothing to refresh when the selected row had no ID.
            if (id == null) return;

            var condition = string.Format("and p.id={0}", id);
            string sql = String.Format(BaseSql, condition);

            string WithPagination = SqlUtils.ConvertSql(sql, 10, 0);

            DataTable dt = DataRequest.Query(WithPagination, DataColumnUtils.IsSelectedDefaultFalse, true);

            // Only the first returned row is used as the fresh copy of that pickup.
            DataRow dRow = dt?.Rows[0];
            // Rows are matched on the ID column; columns in the fresh result that the current
            // table lacks are skipped.
            var list = this.DataTable.Select(String.Format("[ID] = {0}", id)).ToList();
            list.ForEach(r => { foreach (DataColumn column in dt.Columns) if (this.DataTable.Columns.Contains(column.ColumnName)) r[column.ColumnName] = dRow[column]; });
        }
    }
}
