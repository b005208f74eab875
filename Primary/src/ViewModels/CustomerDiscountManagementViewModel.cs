/*
 * Backs the discount list screen. Query filters discount rows by client name and manager, and for
 * users holding Q_Client also by the current user as manager. It loads them on a BackgroundWorker
 * and assigns the result when the worker completes. Row holds the selected grid row, which Update
 * and AccountBalance read, while Delete works on rows whose IsSelected value is true. Add and
 * Update open CustomerDiscountDetailWindow and rerun Query only when that dialog returns true.
 * Delete posts the selected ids and, on success, removes those rows locally instead of querying
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.CM;
using Primary.Views.CM;
using Primary.Views.WIN;

namespace Primary.ViewModels {
    public class CustomerDiscountManagementViewModel : NotificationObject {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand AccountBalanceCommand { get; private set; }

        /// <summary>
        /// The {0} slot receives filter fragments that each start with "and", after the fixed
        /// "where 1 = 1". Discounts are multiplied by 100 to show as percentages. The client and
        /// payment tables are joined first, and that pair is then left joined, so a discount whose
        /// client has no payment row still appears with empty client columns. Sorting by the
        /// Chinese pinyin collation happens in the inner query and rownum &lt;= 5000 is applied
        /// outside it, so the rows kept are the first 5000 by client name.
        /// </summary>
        public string BaseSql { get; set; }

        private bool _isArrears = false;

        private bool _isLoading = false;

        private bool _isDisplayM;
        public bool IsDisplayM {
            get => _isDisplayM;
            set {
                _isDisplayM = value;
                RaisePropertyChanged(() => IsDisplayM);
            }
        }

        /// <summary>
        /// Holds "Visible" or "Collapsed", the names of WPF Visibility values, from the
        /// W_ClientDiscount permission check in the constructor.
        /// </summary>
        private string _clientDiscountAuth;
        public string ClientDiscountAuth {
            get => _clientDiscountAuth;
            set {
                _clientDiscountAuth = value;
                RaisePropertyChanged(() => ClientDiscountAuth);
            }
        }
        public bool IsArrears {
            get => _isArrears;
            set {
                _isArrears = value;
                RaisePropertyChanged(() => IsArrears);
            }
        }
        /// <summary>
        /// Set by Client. Query clears it when ClientName is empty, and the filter itself uses only
        /// the name.
        /// </summary>
        private int? _clientId;
        public int? ClientId {
            get => _clientId;
            set {
                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        private string _clientName;
        public string ClientName {
            get => _clientName;
            set {
                _clientName = value;
                RaisePropertyChanged(() => ClientName);
            }
        }

        /// <summary>
        /// Text for a case-sensitive substring match on the client's manager name.
        /// </summary>
        private string _managerMent;
        public string ManagerMent {
            get => _managerMent;
            set {
                _managerMent = value;
                RaisePropertyChanged(() => ManagerMent);
            }
        }

        /// <summary>
        /// Set true inside the worker and back to false when the worker completes.
        /// </summary>
        public bool IsLoading {
            get => _isLoading;
            set {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        private DataTable _dataTable;
        public DataTable DataTable {
            get => _dataTable;
            set {
                _dataTable = value;
                RaisePropertyChanged(() => DataTable);
            }
        }

        private DataRowView _row;
        public DataRowView Row {
            get => _row;
            set {
                _row = value;
                RaisePropertyChanged(() => Row);
            }
        }



        public CustomerDiscountManagementViewModel() {
            IsDisplayM = UserPermition.HasPermition("W_ClientDiscount");
            if (IsDisplayM) {
                ClientDiscountAuth = "Visible";
            }
            else {
                ClientDiscountAuth = "Collapsed";
            }

            QueryCommand = new DelegateCommand(Query);
            DeleteCommand = new DelegateCommand(Delete);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(Update);
            ClientCommand = new DelegateCommand(Client);
            AccountBalanceCommand = new DelegateCommand(AccountBalance);
            BaseSql = @" select *  from (select t.id,
                                                                       t.client_id,
                                                                       t.express_model_id,
                                                                       t.discount0 * 100 as discount0,
                                                                       t.discount1 * 100 as discount1,
                                                                       t.discount2 * 100 as discount2,
                                                                       t.create_user,
                                                                       t.create_date,
                                                                       t.modify_user,
                                                                       t.modify_date,
                                                                       t.status,
                                                                       t.memo,
                                                                       m.name express_model_name,
                                                                       c.name client_name,
                                                                       c.manager_name,
                                                                       c.address,
                                                                       p.pay_account
                                                                  from t_client_discount t
                                                                  left join t_express_model m
                                                                    on t.express_model_id = m.id
                                                                  left join t_client c
                                                                 inner join t_client_payment p
                                                                    on c.id = p.client_id
        
                                                                 on t.client_id = c.id
                                                                 where 1 = 1 {0}
                                                                 order by nlssort(c.name, 'NLS_SORT=SCHINESE_PINYIN_M'))
                                                         where rownum <= 5000
                                                        ";
        }

        /// <summary>
        /// Only fills ClientId and ClientName from a confirmed selection. Unlike the detail dialog,
        /// it does not query, so the filter applies on the next Query.
        /// </summary>
        public void Client() {
            var cs = new ClientSelectWindow();
            if (cs.ShowDialog() == true) {
                ClientId = cs.ClientId;
                ClientName = cs.ClientName;
            }
        }

        /// <summary>
        /// Needs a selected row. The client id, pay account and address come from BaseSql columns
        /// and are handed to the balance dialog, which is shown modally; its result is ignored.
        /// </summary>
        public void AccountBalance() {
            int? cId = null;

            if (Row != null) {
                cId = Converter.Convert<Int32?>(Row["client_id"]);
                AccountBalanceWindow aww = new AccountBalanceWindow();
                (aww.DataContext as AccountBalanceViewModel).ClientId = cId;
                (aww.DataContext as AccountBalanceViewModel).PaymentAccount = Converter.Convert<string>(Row["PAY_ACCOUNT"]);
                (aww.DataContext as AccountBalanceViewModel).ClientAddress = Converter.Convert<string>(Row["ADDRESS"]);
                aww.ShowDialog();
            }
            else {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        public void Query() {
            string versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion;
            // An empty name also drops the chosen client id, so clearing the name field removes
            // the client filter. After this, the name condition is true only when ClientName has
            // text, so ToUpper below never sees null.
            if (string.IsNullOrEmpty(ClientName)) {
                ClientId = null;
            }
            try {
                string _where = "";
                List<object> parameters = new List<object>();
                if (ClientId != null || !string.IsNullOrEmpty(ClientName)) {
                    // This is a case-insensitive substring match: a name of "abc" is sent as "ABC"
                    // and compared with upper(c.name) like '%ABC%'.
                    _where += string.Format(@"and upper(c.name)  like '%'||?||'%'");
                    parameters.Add(ClientName.ToUpper());
                }
                if (!string.IsNullOrEmpty(ManagerMent)) {
                    _where += string.Format(@"and c.manager_name like'%'||?||'%'");
                    parameters.Add(ManagerMent);
                }
                // Users with Q_Client see only rows whose manager name equals Environmental.Name
                // exactly, on top of the other filters.
                bool isSalesman = UserPermition.HasPermition("Q_Client");
                if (isSalesman) {
                    _where += string.Format(@"and c.manager_name=? ");
                    parameters.Add(Environmental.Name);
                }
                // The ? markers are bound by position, so parameters must be added in the same
                // order as their fragments.
                var sql = string.Format(BaseSql, _where);
                if (!string.IsNullOrEmpty(sql)) {
                    // The query runs off the UI thread. RunWorkerCompleted runs on the thread that
                    // called RunWorkerAsync, here the UI thread, so the table is assigned there.
                    BackgroundWorker backgroudWorker = new BackgroundWorker();
                    backgroudWorker.DoWork += (sender, e) => {
                        try {
                            // This work runs on a background thread. The bound table is cleared on
                            // the UI thread; the message box is shown from here.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // The table travels to the completed handler through e.Result.
                            var dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex) {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroudWorker.RunWorkerCompleted += (sender, e) => {
                        // After a failed query e.Result is null, so DataTable becomes null, which
                        // Delete treats as no selection.
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    backgroudWorker.RunWorkerAsync();
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Opens the detail dialog with no client set; the list reloads only when that dialog has
        /// saved.
        /// </summary>
        public void Add() {
            var cds = new CustomerDiscountDetailWindow();
            if (cds.ShowDialog() == true) {
                Query();
            }
        }

        public void Update() {
            if (Row == null) {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.PleaseCheckTheData"));
            }
            else {
                // The detail dialog works on a whole client, so the selected row supplies only its
                // client id and name.
                var cds = new CustomerDiscountDetailWindow();
                (cds.DataContext as CustomerDiscountDetailViewModel).ClientId = Converter.Convert<int?>(Row["CLIENT_ID"]);
                (cds.DataContext as CustomerDiscountDetailViewModel).ClientName = Converter.Convert<string>(Row["CLIENT_NAME"]);
                // Reloads only after a successful save, rerunning the full Query with the current
                // filters.
                if (cds.ShowDialog() == true) {
                    int id = (Converter.Convert<int>(Row["ID"]));
                    Query();
                }
            }
        }
        public void Delete() {
            // Rows with IsSelected blank or missing make bool.Parse throw here, outside the try
            // block. A null DataTable, before the first query, counts as no selection.
            var rows = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList() ?? new List<DataRow>();

            if (rows.Count > 0) {
                // Only OK goes on to post; Cancel leaves everything as it was.
                MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Discount"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK) {
                    try {
                        // The ids are read from the ID column, and the same rows are kept so they
                        // can be removed once the server accepts the delete.
                        var ids = new List<int>();
                        var tempRows = new List<DataRow>();
                        foreach (var row in rows) {
                            ids.Add(Converter.Convert<int>(row["ID"]));
                            tempRows.Add(row);
                        }
                        // Serializes as {"ids":[...]}.
                        var form = new {
                            ids
                        };

                        var postjsondata = JsonConvert.SerializeObject(form);
                        Result<int?> deleteResult = DataRequest.Post<int?>("/client/discount/delete", postjsondata, 300000, true);

                        // Only the exact status string "success" removes rows. On failure the
                        // table is left untouched and the server message is shown.
                        if (deleteResult.Status == "success") {
                            Toast.Show(Language.Get("Lang.DeleteSuccess"));
                            foreach (var row in tempRows) {
                                DataTable.Rows.Remove(row);
                            }
                            //A different way to trigger UI refreshing
                            DataTable = DataTable.DefaultView.ToTable();
                        }
                        else {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + deleteResult.Message);
                        }
                    }
                    catch (Exception e) {
                        // Errors from serializing, posting or removing rows are shown here as a
                        // message.
                        MessageBox.Show(e.Message);
                    }
                }
            }
            else {
                // Reached when no row is ticked, including when no query has run yet.
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
    }

}
