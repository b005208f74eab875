/*
 * Backs a dialog that edits all discount rows of one client as a single editable table. A client
 * is picked through ClientSelectWindow, after which Query loads that client's rows into DataTable
 * with the stored discount fractions shown as percentages. AddLine, DeleteLine and Detail change
 * only the local table, and Detail edits one row's special discount text through a second dialog.
 * Save checks every row, turns the percentages back into fractions and posts the client id with
 * all rows in one request. On success it sets the window's DialogResult so the opening screen
 * knows to reload.
 */
namespace Primary.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using Core.Proxy;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Newtonsoft.Json;
    using Primary.Utils;
    using Primary.Views.CM;
    using Primary.Views.WIN;

    public class CustomerDiscountDetailViewModel : NotificationObject {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand DetailCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }

        /// <summary>
        /// True when the current user holds the W_ClientDiscount permission; it is set once in the
        /// constructor and not checked again.
        /// </summary>
        private bool _isDisplayM;
        public bool IsDisplayM {
            get => _isDisplayM;
            set {
                _isDisplayM = value;
                RaisePropertyChanged(() => IsDisplayM);
            }
        }

        /// <summary>
        /// Holds "Visible" or "Collapsed", the names of WPF Visibility values, chosen from the same
        /// permission check as IsDisplayM.
        /// </summary>
        private string _clientDiscountAuth;
        public string ClientDiscountAuth {
            get => _clientDiscountAuth;
            set {
                _clientDiscountAuth = value;
                RaisePropertyChanged(() => ClientDiscountAuth);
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

        private DataTable _dataTable;
        public DataTable DataTable {
            get => _dataTable;
            set {
                _dataTable = value;
                RaisePropertyChanged(() => DataTable);
            }
        }

        public string _clientName;
        public string ClientName {
            get => _clientName;
            set {
                _clientName = value;
                RaisePropertyChanged(() => ClientName);
            }
        }

        /// <summary>
        /// The client whose rows Query loads and Save posts; Save refuses to post while it is null.
        /// </summary>
        public int? _clientId;
        public int? ClientId {
            get => _clientId;
            set {
                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }


        public CustomerDiscountDetailViewModel() {
            IsDisplayM = UserPermition.HasPermition("W_ClientDiscount");
            if (IsDisplayM) {
                ClientDiscountAuth = "Visible";
            }
            else {
                ClientDiscountAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            DetailCommand = new DelegateCommand(Detail);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            ClientCommand = new DelegateCommand(Client);
        }

        /// <summary>
        /// Only a confirmed selection replaces the client and reloads the table; cancelling keeps
        /// the current client and rows.
        /// </summary>
        public void Client() {
            var cs = new ClientSelectWindow();
            if (cs.ShowDialog() == true) {
                ClientId = cs.ClientId;
                ClientName = cs.ClientName;
                Query();
            }

        }

        /// <summary>
        /// Discounts are stored as fractions and multiplied by 100 here, so 0.85 shows as 85, and
        /// Save divides by 100 again. The special column is a cross when special_discount is null
        /// or has length 0, and a tick otherwise.
        /// </summary>
        public void Query() {
            var sql = @"
                select t.id,
                       t.client_id,
                       t.discount0 * 100 as discount0,
                       t.discount1 * 100 as discount1,
                       t.discount2 * 100 as discount2,
                       t.create_user,
                       t.create_date,
                       t.modify_user,
                       t.modify_date,
                       t.status,
                       t.memo,
                       m.id                 express_model_id,
                       m.name               express_model_name,
                       c.name               client_name,
                       c.manager_name,
                       t.special_discount,
                       decode(nvl(length(to_char(t.special_discount)),0),0,'✘','✔') special 
                  from t_client_discount t
                  left join t_express_model m
                    on t.express_model_id = m.id
                  left join t_client c
                    on t.client_id = c.id
                 where t.client_id = ?
                ";
            try {
                // The old table is emptied before the request, so if the query throws, the bound
                // table stays empty and only the error message is shown.
                DataTable?.Clear();
                DataTable = DataRequest.Query(sql, new object[] { ClientId }, DataColumnUtils.IsSelectedDefaultFalse, false);
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Does nothing without a selected row. The dialog receives the row's id and its current
        /// special discount text.
        /// </summary>
        public void Detail() {
            if (Row != null) {
                CustomerDiscountSpecialWindow hifs = new CustomerDiscountSpecialWindow();
                (hifs.DataContext as CustomerDiscountSpecialViewModel).Id = Converter.Convert<Int32?>(Row["ID"]);
                (hifs.DataContext as CustomerDiscountSpecialViewModel).Special = Converter.Convert<string>(Row["SPECIAL_DISCOUNT"]);
                if (hifs.ShowDialog() == true) {
                    Row["SPECIAL_DISCOUNT"] = (hifs.DataContext as CustomerDiscountSpecialViewModel).Special;
                    // Mirrors the query's marker rule: DBNull or empty text gives a cross, and any
                    // other text gives a tick.
                    if (string.IsNullOrEmpty(Row["SPECIAL_DISCOUNT"].ToString())) {
                        Row["SPECIAL"] = "✘";
                    }
                    else {
                        Row["SPECIAL"] = "✔";
                    }
                }
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog in the caller returns false and no
        /// reload happens.
        /// </summary>
        public void Close(Window win) {
            win.Close();
        }

        /// <summary>
        /// Nothing is added before a client has been queried. The new row has every column DBNull,
        /// so Save rejects it until an express model is set.
        /// </summary>
        public void AddLine() {
            if (DataTable == null) {
                return;
            }
            var row = DataTable.NewRow();
            DataTable.Rows.Add(row);
            // Replacing DataTable with a copy of its default view gives the property a new
            // instance, so the change notification reaches the bound grid.
            DataTable = DataTable.DefaultView.ToTable();
        }
        /// <summary>
        /// Removes rows whose IsSelected value prints as "True"; DBNull or false rows stay. Nothing
        /// is posted here, so the removal reaches the server only through Save.
        /// </summary>
        public void DeleteLine() {
            if (DataTable == null) {
                return;
            }
            // Rows are gathered first and removed afterwards, because removing from Rows inside
            // the foreach would break its enumeration.
            var selected = new List<DataRow>();
            foreach (DataRow row in DataTable.Rows) {
                if (row["IsSelected"].ToString().Equals("True")) {
                    selected.Add(row);
                }
            }
            foreach (DataRow row in selected) {
                DataTable.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Discounts are entered as percentages, so 100 is both the upper bound and the divisor.
        /// </summary>
        public void Save(Window win) {
            const int _maxDiscount = 100;
            if (DataTable == null || DataTable.Rows.Count.Equals(0)) {
                MessageBox.Show(Language.Get("Lang.NoData"));
                return;
            }

            List<object> datas = new List<object>();
            DataRowCollection rows = DataTable.Rows;

            // Without a client only a message is shown, and the else branch keeps anything from
            // being posted.
            if (!ClientId.HasValue) {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Client"));
            }
            else {
                // Records each express model id already accepted in this save; a second row with
                // the same model stops the save.
                Dictionary<int?, bool> repeat = new Dictionary<int?, bool>();
                foreach (DataRow row in rows) {
                    int? expressModelId = Converter.Convert<Int32?>(row["EXPRESS_MODEL_ID"]);
                    decimal? discount0 = Converter.Convert<Decimal?>(row["DISCOUNT0"]);
                    decimal? discount1 = Converter.Convert<Decimal?>(row["DISCOUNT1"]);
                    decimal? discount2 = Converter.Convert<Decimal?>(row["DISCOUNT2"]);
                    string special = Converter.Convert<string>(row["SPECIAL_DISCOUNT"]);



                    // The checks run row by row and the first failure returns, so nothing is
                    // posted unless every row passes. The conversions work on locals, so a failed
                    // save leaves the table as it was.
                    if (!expressModelId.HasValue) {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ExpressModel"));
                        return;
                    }
                    // At least one of the three discounts is required.
                    if (!discount0.HasValue && !discount1.HasValue && !discount2.HasValue) {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Discount"));
                        return;
                    }
                    // Each given discount must lie between 0 and 100 inclusive. A null discount
                    // makes both lifted comparisons false, so it passes.
                    if (discount0 < 0 || discount0 > _maxDiscount) {
                        MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", "Lang.Discount"));
                        return;
                    }
                    if (discount1 < 0 || discount1 > _maxDiscount) {
                        MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", "Lang.Discount"));
                        return;
                    }
                    if (discount2 < 0 || discount2 > _maxDiscount) {
                        MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", "Lang.Discount"));
                        return;
                    }

                    if (repeat.ContainsKey(expressModelId)) {
                        MessageBox.Show(Language.Get("Lang.Validate.Repeat", "Lang.ExpressModel"));
                        return;
                    }



                    // Converts back to fractions, so 85 becomes 0.85; a null discount stays null.
                    if (discount0 != null) discount0 /= _maxDiscount;
                    if (discount1 != null) discount1 /= _maxDiscount;
                    if (discount2 != null) discount2 /= _maxDiscount;

                    // The anonymous members become the JSON keys of each row: expressModelId,
                    // discount0, discount1, discount2 and special.
                    var data = new {
                        expressModelId = Converter.Convert<Int32?>(row["EXPRESS_MODEL_ID"]),
                        discount0,
                        discount1,
                        discount2,
                        special,
                    };

                    repeat[data.expressModelId] = true;

                    datas.Add(data);
                }

                // The request body holds the client id and the array of rows, in table order.
                var form = new {
                    clientId = ClientId,
                    datas
                };

                var postjsondata = JsonConvert.SerializeObject(form);
                Result<int?> result = DataRequest.Post<int?>("/client/discount", postjsondata, 300000, true);
                // Only the exact status string "success" counts as saved.
                if (result.Status == "success") {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window shown with ShowDialog closes it and makes
                    // that call return true.
                    win.DialogResult = true;
                }
                else {
                    // On failure the window stays open with the edits intact, so the user can
                    // retry.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
        }
    }
}
