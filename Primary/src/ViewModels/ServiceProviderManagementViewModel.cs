/*
 * Backs a WPF screen for maintaining service providers. It loads rows from t_service_provider into
 * a DataTable, copies the selected row into editable properties, and sends adds, updates and
 * deletes as JSON posts to the /serviceProvider endpoints. Query and Search both format BaseSql,
 * replace Data, set the selection to index 0 and call SelectionChange, which copies Row into Id,
 * Name and the other field properties. Save chooses between add and update by looking at Id.
 * Import and BalanceDetail open modal windows.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.LC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    public class ServiceProviderManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Each command is wired in the constructor to the public method with the matching role.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand BalanceDetailCommand { get; private set; }

        /// <summary>
        /// Lets the view ask for the current Row to be copied into the edit properties whenever the
        /// grid selection moves.
        /// </summary>
        public DelegateCommand SelectionChangeCommand { get; private set; }

        private Action<string> _searchAction;
        /// <summary>
        /// Set to Search in the constructor, so the view can run a name filter by passing its text.
        /// </summary>
        public Action<string> SearchAction
        {
            get { return _searchAction; }
            set { _searchAction = value; }
        }
        private string _baseSql;
        /// <summary>
        /// Holds a query with a {0} slot for the where clause. Query and Search fill that slot with
        /// string.Format, so the text passed in must start with "where".
        /// </summary>
        public string BaseSql
        {
            get { return _baseSql; }
            set { _baseSql = value; }
        }

        private Visibility _isVisi;
        /// <summary>
        /// Set once in the constructor from the configured server address and never changed
        /// afterwards.
        /// </summary>
        public Visibility IsVisi
        {
            get { return this._isVisi; }
            set { this._isVisi = value; this.RaisePropertyChanged("IsVisi"); }
        }


        private string _serviceProviderAuth;
        /// <summary>
        /// Holds the name of a visibility value as a string, unlike IsVisi, which holds the
        /// Visibility enum itself.
        /// </summary>
        public string ServiceProviderAuth
        {
            get { return this._serviceProviderAuth; }
            set { this._serviceProviderAuth = value; this.RaisePropertyChanged("ServiceProviderAuth"); }
        }

        private DataTable _data;
        /// <summary>
        /// Query, Search and Delete replace this table as a whole. Each assignment raises the
        /// change notification so bound controls pick up the new table.
        /// </summary>
        public DataTable Data
        {
            get { return this._data; }
            set { this._data = value; this.RaisePropertyChanged("Data"); }
        }

        private DataRowView _row;
        /// <summary>
        /// The row being edited. SelectionChange reads from it, Save writes back into it after an
        /// update, and BalanceDetail reads its ID and NAME.
        /// </summary>
        public DataRowView Row
        {
            get { return this._row; }
            set { this._row = value; this.RaisePropertyChanged("Row"); }
        }

        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return this._selectedIndex; }
            set { this._selectedIndex = value; this.RaisePropertyChanged("SelectedIndex"); }
        }

        private int? _id;
        /// <summary>
        /// A null or 0 value sends Save down the add path. Any other value sends it down the update
        /// path.
        /// </summary>
        public int? Id
        {
            get { return this._id; }
            set { this._id = value; this.RaisePropertyChanged("Id"); }
        }

        private string _name;
        public string Name
        {
            get { return this._name; }
            set { this._name = value; this.RaisePropertyChanged("Name"); }
        }

        private string _address;
        public string Address
        {
            get { return this._address; }
            set { this._address = value; this.RaisePropertyChanged("Address"); }
        }
        private string _contact;
        public string Contact
        {
            get { return this._contact; }
            set { this._contact = value; this.RaisePropertyChanged("Contact"); }
        }

        private string _phone;
        public string Phone
        {
            get { return this._phone; }
            set { this._phone = value; this.RaisePropertyChanged("Phone"); }
        }

        private string _account;
        public string Account
        {
            get { return this._account; }
            set { this._account = value; this.RaisePropertyChanged("Account"); }
        }
        private string _password;
        public string Password
        {
            get { return this._password; }
            set { this._password = value; this.RaisePropertyChanged("Password"); }
        }


        private string _website;
        public string WebSite
        {
            get { return this._website; }
            set { this._website = value; this.RaisePropertyChanged("WebSite"); }
        }

        public string _cooperationstate;
        public string CooperationState
        {
            get { return this._cooperationstate; }
            set { this._cooperationstate = value; this.RaisePropertyChanged("CooperationState"); }
        }

        private decimal? _discount;
        public decimal? Discount
        {
            get { return this._discount; }
            set { this._discount = value; this.RaisePropertyChanged("Discount"); }
        }

        private string _memo;
        public string Memo
        {
            get { return this._memo; }
            set { this._memo = value; this.RaisePropertyChanged("Memo"); }
        }

        public ServiceProviderManagementViewModel()
        {
            // When server.url equals this one fixed address, IsVisi is Collapsed. For any other
            // value, including a missing key, it is Visible.
            if (Language.Get("server.url") == ("http://203.0.113.10:8011"))

            {
                IsVisi = Visibility.Collapsed;
            }
            else
            {
                IsVisi = Visibility.Visible;
            }

            // The outcome of the W_ServiceProvider permission check is stored as the text
            // "Visible" or "Collapsed".
            if (UserPermition.HasPermition("W_ServiceProvider"))
            {
                ServiceProviderAuth = "Visible";
            }
            else
            {
                ServiceProviderAuth = "Collapsed";
            }



            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand(Save);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);

            ImportCommand = new DelegateCommand(Import);
            BalanceDetailCommand = new DelegateCommand(BalanceDetail);

            SelectionChangeCommand = new DelegateCommand(SelectionChange);

            SearchAction = new Action<string>(Search);

            // Rows come back sorted by the Oracle pinyin collation of the name, not by binary
            // order.
            BaseSql = @"select * from t_service_provider t {0} order by nlssort(t.name,'nls_sort=schinese_pinyin_m')";

        }


        public void Query()
        {
            try
            {
                // "where 1=1" fills the slot without filtering, so every provider is loaded.
                string sql = string.Format(BaseSql, "where 1=1");
                Data = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                // Selecting index 0 and then calling SelectionChange refreshes the edit fields
                // right after the reload. If the table is empty and Row is null, every field is
                // cleared.
                SelectedIndex = 0;
                SelectionChange();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void Add()
        {
            // The new row is built from the current Data, so Query or Search must already have
            // filled it.
            DataRow row = Data.NewRow();
            row["Name"] = Language.Get("Lang.NewItem");
            // ID "0" marks the row as unsaved: once it is selected and copied into Id, Save takes
            // the add path.
            row["ID"] = "0";
            row["COOPERATION_STATUS"] = 1;
            Data.Rows.InsertAt(row, 0);
            // This only moves the selection. The edit properties change only when SelectionChange
            // runs.
            SelectedIndex = 0;
        }

        public void Delete()
        {
            try
            {
                // Collects the checked rows. bool.Parse throws if an IsSelected value is not
                // "True" or "False", and the outer catch then shows that message.
                List<DataRow> rows = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
                if (rows.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.ServiceProvider"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        // Each row becomes an {"id": n} object, so two checked rows with IDs 5 and
                        // 9 serialize as [{"id":5},{"id":9}].
                        List<object> param = new List<object>();
                        List<DataRow> fails = new List<DataRow>();
                        foreach (DataRow r in rows)
                        {
                            Dictionary<string, long> data = new Dictionary<string, long>();
                            data.Add("id", long.Parse(r["ID"].ToString()));
                            param.Add(data);
                            // Every row posted is kept here so it can be removed locally once the
                            // server reports success.
                            fails.Add(r);
                        }

                        try
                        {
                            string data = JsonConvert.SerializeObject(param);
                            // The whole list is sent in one request with a limit argument of
                            // 300000 (5 * 60 * 1000), so the server accepts or rejects the batch
                            // as one.
                            Result<int?> r = DataRequest.Post<int?>("/serviceProvider/delete", data, 5 * 60 * 1000);
                            if (r.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (DataRow row in fails)
                                {
                                    Data.Rows.Remove(row);
                                }
                                // Rebuilding the table from its default view and assigning it
                                // raises the Data change, so the grid rebinds without the removed
                                // rows.
                                Data = Data.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + r.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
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
        public void Save()
        {
            try
            {
            // Id null or 0 selects the add branch. Any other Id updates the existing record.
            if (Id == null || Id == 0)
            {
                var param = new
                {
                    name = Converter.Convert<string>(Name),
                    address = Converter.Convert<string>(Address),
                    contact = Converter.Convert<string>(Contact),
                    phone = Converter.Convert<string>(Phone),
                    account = Converter.Convert<string>(Account),
                    webSite = Converter.Convert<string>(WebSite),
                    password = Converter.Convert<string>(Password),
                    cooperationState = Converter.Convert<string>(CooperationState),
                    discount = Converter.Convert<Decimal?>(Discount),
                    memo = Converter.Convert<string>(Memo)
                };
                // Name is the only field checked before adding. A blank or whitespace-only name
                // stops the request.
                if (string.IsNullOrWhiteSpace(param.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ServiceProvider"));
                }
                else
                {
                    string json = JsonConvert.SerializeObject(param);
                    Result<int?> r = DataRequest.Post<int?>("/serviceProvider/add", json, 5 * 60 * 1000);
                    if (r.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        // After an add, the list is reloaded from the database so the new row
                        // shows its server-assigned ID instead of 0.
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + r.Message);
                    }
                }
            }
            else
            {
                // The update body carries the same fields as the add body, plus id and a fixed
                // state of 1.
                var param = new
                {
                    id = Converter.Convert<int?>(Id),
                    state = 1,
                    name = Converter.Convert<string>(Name),
                    address = Converter.Convert<string>(Address),
                    contact = Converter.Convert<string>(Contact),
                    phone = Converter.Convert<string>(Phone),
                    account = Converter.Convert<string>(Account),
                    webSite = Converter.Convert<string>(WebSite),
                    password = Converter.Convert<string>(Password),
                    cooperationState = Converter.Convert<string>(CooperationState),
                    discount = Converter.Convert<Decimal?>(Discount),
                    memo = Converter.Convert<string>(Memo)
                };
                if (param.id == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.ServiceProvider"));
                    return;
                }


                string json = JsonConvert.SerializeObject(param);
                Result<int?> r = DataRequest.Post<int?>("/serviceProvider/update", json, 5 * 60 * 1000);
                if (r.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // After a successful update the visible row is patched in place from the
                    // properties rather than reloaded, so the selection and sort position stay as
                    // they were.
                    Row["NAME"] = Name;
                    Row["ACCOUNT"] = Account;
                    Row["PASSWORD"] = Password;
                    Row["WEBSITE"] = WebSite;
                    Row["ADDRESS"] = Address;
                    Row["COOPERATION_STATUS"] = CooperationState;
                    Row["CONTACT"] = Contact;
                    Row["PHONE"] = Phone;
                    Row["MEMO"] = Memo;
                    Row["DISCOUNT"] = Discount;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + r.Message);
                }
            }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        public void BalanceDetail()
        {
            // Without a selected row there is no provider ID to pass to the detail window.
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            try
            {
                // The window's DataContext is cast to its view model to hand over the provider's
                // ID and name before the modal dialog opens.
                ServiceProviderPayDetail diag = new ServiceProviderPayDetail();
                (diag.DataContext as ServiceProviderPayDetailViewModel).ServiceId = Converter.Convert<int?>(Row["ID"]);
                (diag.DataContext as ServiceProviderPayDetailViewModel).ServiceName = Converter.Convert<string>(Row["NAME"]);
                diag.ShowDialog();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void SelectionChange()
        {
            // Converter.Convert turns each cell into the property's type. The upper-case column
            // names must match the columns the query returns.
            if (Row != null)
            {
                Id = Converter.Convert<int?>(Row["ID"]);
                Name = Converter.Convert<string>(Row["NAME"]);
                Address = Converter.Convert<string>(Row["ADDRESS"]);
                Contact = Converter.Convert<string>(Row["CONTACT"]);
                Phone = Converter.Convert<string>(Row["PHONE"]);
                Account = Converter.Convert<string>(Row["ACCOUNT"]);
                WebSite = Converter.Convert<string>(Row["WEBSITE"]);
                Password = Converter.Convert<string>(Row["PASSWORD"]);
                CooperationState = Converter.Convert<string>(Row["COOPERATION_STATUS"]);
                Discount = Converter.Convert<Decimal?>(Row["DISCOUNT"]);
                Memo = Converter.Convert<string>(Row["MEMO"]);
            }
            else
            {
                // With no row selected, every edit property is cleared, so Save then takes the add
                // path because Id is null.
                Id = null;
                Name = null;
                Address = null;
                Contact = null;
                Phone = null;
                Account = null;
                WebSite = null;
                Password = null;
                CooperationState = null;
                Discount = null;
                Memo = null;
            }
        }

        public void Search(string str)
        {
            string where = "";
            // A null or empty filter returns all rows. Otherwise single quotes are doubled so the
            // text stays inside the SQL literal, e.g. a'b becomes like '%a''b%'.
            if (string.IsNullOrEmpty(str))
            {
                where = "where 1=1";
            }
            else
            {
                where = string.Format(@"where t.name like '%{0}%'", str.Replace("'", "''"));
            }
            try
            {
                string sql = string.Format(BaseSql, where);
                Data = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                // As in Query, the first row of the result is selected and copied into the edit
                // properties.
                SelectedIndex = 0;
                SelectionChange();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void Import()
        {
            ServiceProviderImportWindow diag = new ServiceProviderImportWindow();
            diag.ShowDialog();
            // The list is reloaded after the import window closes so that imported providers
            // appear, whether or not anything was imported.
            Query();
        }



    }
}
