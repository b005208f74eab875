/*
 * Drives a customer list screen. Query turns the filter values in Data and the four date
 * properties into an Oracle SQL WHERE fragment with positional parameters, runs it on a
 * BackgroundWorker and publishes the result through the DataTable property for binding. Row
 * checkboxes live in an IsSelected column of that table, which IsSelectAll writes and Delete,
 * RemoveSelectedItem and KeepSelectedItem read. Add and update open a modal input window and run
 * Query again when it returns true, while batch update and export open non-modal windows. The
 * constructor creates every command once and binds each to one of these methods.
 */
using Controls;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.CM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels
{
    public class CustomerDataManagementListViewModel : NotificationObject
    {
        /// <summary>
        /// Seeds every filter key that Query reads, because Query indexes Data directly and a
        /// missing key would throw KeyNotFoundException. Text filters start as an empty string,
        /// which Query treats as unset. STATUS, AUTO_PAY and BUSINESS_RECORD start null, which also
        /// means no filter, except that a null STATUS adds the STATUS!=1 condition.
        /// </summary>
        public CustomerDataManagementListViewModel()
        {
            this.Data.Add("PAY_ACCOUNT", "");
            this.Data.Add("MOBILE_PHONE", "");
            this.Data.Add("EMAIL", "");
            this.Data.Add("MANAGENAME", "");
            this.Data.Add("SETTLER_NAME", "");
            this.Data.Add("CLIENT_NAME", "");
            this.Data.Add("NAME", "");
            this.Data.Add("ID", "");
            this.Data.Add("BUSINESS_RECORD", null);
            this.Data.Add("SERVICE_USER_NAME", "");
            this.Data.Add("STATUS", null);
            this.Data.Add("AUTO_PAY", null);
            // The W_ClientManage permission is read once here and is not checked again while this
            // view model lives.
            IsDisplayM = Utils.UserPermition.HasPermition("W_ClientManage");
            if (IsDisplayM)
            {
                // The two strings match Visibility member names, so XAML can bind this value to a
                // Visibility property.
                ClientManageAuth = "Visible";
            }
            else
            {
                ClientManageAuth = "Collapsed";
            }
            // None of the commands has a CanExecute delegate, so checks such as "no row selected"
            // live inside the methods themselves.
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(update);
            DeleteCommand = new DelegateCommand(Delete);
            UpdateBatchMultipleCommand = new DelegateCommand(UpdateBatchMultiple);
            ExportCommand = new DelegateCommand(Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
        }

        /// <summary>
        /// 删除所选项
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        /// <summary>
        /// 保留所选项
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }


        public DelegateCommand UpdateBatchMultipleCommand { get; private set; }

        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand UpdateCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// IsLoading is set true inside the worker's DoWork and back to false in the completion
        /// handler.
        /// </summary>
        private bool _isLoading = false;

        private bool _isDisplayM;

        private string _clientManageAuth;

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }
        public string ClientManageAuth
        {
            get { return _clientManageAuth; }
            set
            {
                _clientManageAuth = value;
                this.RaisePropertyChanged("ClientManageAuth");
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
        /// Holds the current result set. Query, Delete and KeepSelectedItem replace it wholesale,
        /// and each replacement raises change so bound grids rebind. RemoveSelectedItem instead
        /// edits rows in place.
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
        /// The grid's current row. update reads ID and PAY_ACCOUNT from it, independent of the
        /// IsSelected checkboxes.
        /// </summary>
        private DataRowView row;
        public DataRowView Row
        {
            get { return row; }
            set
            {
                row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Null stands for the indeterminate state: it is stored and raised but leaves the rows
        /// untouched. True or false is written into every row's IsSelected column, so that column
        /// must exist in the table.
        /// </summary>
        private bool? _IsSelectAll = false;
        public bool? IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                if (_IsSelectAll != null && DataTable != null)
                {
                    foreach (DataRow dr1 in DataTable.Rows)
                    {
                        dr1["IsSelected"] = value;
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
        }
        /// <summary>
        /// Replacing the whole dictionary must keep every key the constructor seeds, since Query
        /// reads each one unconditionally.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// The business range filters customers by the creation date of their orders in t_order,
        /// not by the customer record's own date.
        /// </summary>
        private DateTime? _businessStartTime;
        public DateTime? BusinessStartTime
        {
            get { return _businessStartTime; }
            set
            {
                _businessStartTime = value;
                RaisePropertyChanged("BusinessStartTime");
            }
        }
        private DateTime? _businessEndTime;
        public DateTime? BusinessEndTime
        {
            get { return _businessEndTime; }
            set
            {
                _businessEndTime = value;
                RaisePropertyChanged("BusinessEndTime");
            }
        }

        /// <summary>
        /// StartTime and EndTime filter on the customer's CREATE_DATE. It is compared after trunc,
        /// so the time of day is ignored and both bounds are inclusive.
        /// </summary>
        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }
        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// Builds the WHERE fragment on the calling thread, then runs the SQL off the UI thread.
        /// Every condition begins with AND and is appended after rownum &lt;= 5000 in the outer
        /// query, so the filters apply to the pinyin-sorted inner set and the result is capped at
        /// 5000 rows. Example: with STATUS null and NAME "abc", the fragment is " AND i .STATUS!=1
        /// AND upper(i .NAME) like upper('%'||?||'%')" and the parameters are ["abc"].
        /// </summary>
        public void Query()
        {
            try
            {
                string whereSql = "";
                // Placeholders are positional. Each parameters.Add must come in the same order as
                // its ? is appended to whereSql.
                List<object> parameters = new List<object>();
                // When no status is chosen, every status except 1 is shown. Choosing one replaces
                // that default with an exact match.
                if (Data["STATUS"] == null)
                {
                    whereSql = whereSql + String.Format(" AND i .STATUS!=1");
                }
                if (Data["STATUS"] != null)
                {
                    whereSql = whereSql + String.Format(" AND i .STATUS=? ");
                    parameters.Add(Data["STATUS"].ToString());
                }
                // AUTO_PAY 1 or 0 is mapped to the same text that the auto_pay subquery's decode
                // yields. It is matched as a substring because that column joins one value per
                // payment record of the customer.
                if (Data["AUTO_PAY"] != null)
                {
                    switch (Data["AUTO_PAY"].ToString())
                    {
                        case "1":
                            parameters.Add("是");
                            break;
                        case "0":
                            parameters.Add("否");
                            break;
                    }
                    whereSql += "  and upper(i.auto_pay) like upper('%'||?||'%')";
                }
                // ID is written into the SQL rather than bound, and only after the signed-digits
                // pattern matches. Any other input shows a message and the query goes on without
                // an ID filter.
                if (!String.IsNullOrEmpty(Data["ID"].ToString()))
                {
                    if (Regex.IsMatch(Data["ID"].ToString(), "^[+-]?\\d*$"))
                    {
                        whereSql = whereSql + String.Format(" AND i .ID={0}", Data["ID"]);
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.InpuEntertCorrectCustomer"));
                    }
                }
                // Phone, email, manager and service user are exact, case-sensitive matches, each
                // added only when its text is non-empty.
                if (!String.IsNullOrEmpty(Data["MOBILE_PHONE"].ToString())) {

                    whereSql = whereSql + String.Format(" AND i.MOBILE_PHONE=? ");
                    parameters.Add(Data["MOBILE_PHONE"].ToString());
                }
                if (!String.IsNullOrEmpty(Data["EMAIL"].ToString()))
                {
                    whereSql = whereSql + String.Format(" AND i.EMAIL=? ");
                    parameters.Add(Data["EMAIL"].ToString());
                }
                if (!String.IsNullOrEmpty(Data["MANAGENAME"].ToString()))
                {
                    whereSql = whereSql + String.Format(" AND i .MANAGER_NAME=? ");
                    parameters.Add(Data["MANAGENAME"].ToString());
                }
                if (!String.IsNullOrEmpty(Data["SERVICE_USER_NAME"].ToString()))
                {
                    whereSql = whereSql + String.Format(" AND i .SERVICE_USER_NAME=? ");
                    parameters.Add(Data["SERVICE_USER_NAME"].ToString());
                }
                // NAME is a case-insensitive substring match, built in SQL by wrapping the bound
                // value in % on both sides.
                if (!String.IsNullOrEmpty(Data["NAME"].ToString()))
                {
                    whereSql = whereSql + String.Format(" AND upper(i .NAME) like upper('%'||?||'%')");
                    parameters.Add(Data["NAME"].ToString());
                }
                // The nullable DateTime's value is formatted with the invariant culture as
                // yyyy-MM-dd, so the result fits the yyyy-mm-dd mask.
                if (StartTime.HasValue)
                {
                    string SDate = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string TO_DATESStart = "TO_DATE('" + SDate + "','yyyy-mm-dd')";
                    whereSql += string.Format(" AND trunc(i .CREATE_DATE)>={0}", TO_DATESStart);
                }
                if (EndTime.HasValue)
                {
                    string EDate = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string TO_DATESEnd = "TO_DATE('" + EDate + "','yyyy-mm-dd')";
                    whereSql += string.Format(" AND trunc(i .CREATE_DATE)<={0}", TO_DATESEnd);
                }
                //业务记录查询
                if (BusinessStartTime.HasValue)
                {
                    string BDateSatrt = BusinessStartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string TO_DATESBStart = "TO_DATE('" + BDateSatrt + "','yyyy-mm-dd')";
                    whereSql += string.Format(" and i.id in (select distinct(o.client_id)  from t_order o where trunc(o .CREATE_DATE)>={0})", TO_DATESBStart);
                }
                if (BusinessEndTime.HasValue)
                {
                    string BDateEnd = BusinessEndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string TO_DATESBEnd = "TO_DATE('" + BDateEnd + "','yyyy-mm-dd')";
                    whereSql += string.Format(" and i.id in (select distinct(o.client_id)  from t_order o where trunc(o.CREATE_DATE)<={0})", TO_DATESBEnd);
                }
                // Record and NoRecord keep customers with or without any order. Any other value,
                // including null, adds nothing.
                if (Equals(Data["BUSINESS_RECORD"], "Record"))
                {
                    whereSql += string.Format(" and  EXISTS (select 1 from t_order o where o.client_id=i.id)");
                }
                if (Equals(Data["BUSINESS_RECORD"], "NoRecord"))
                {
                    whereSql += string.Format(" and  NOT EXISTS (select 1 from t_order o where o.client_id=i.id)");
                }
                // Users with Q_Client see only customers whose manager name equals the logged-in
                // name. This is added on top of any MANAGENAME filter, and its parameter comes
                // last to match its placeholder.
                bool isDisplayManagement = UserPermition.HasPermition("Q_Client");
                if (isDisplayManagement)
                {
                    whereSql = whereSql + String.Format(" AND i .MANAGER_NAME=? ");
                    parameters.Add(Environmental.Name);
                }
                // The inner query sorts by pinyin and joins each customer's payment accounts and
                // auto-pay flags into single columns with wm_concat. Every filter refers to the
                // outer alias i.
                string sql = string.Format(@"
                                            select * from
                                            (
                                                select
                                                    t.id,
                                                    t.telephone,
                                                    t.mobile_phone,
                                                    t.email,
                                                    t.name,
                                                    Concat(t.feature,t.name) client_name,
                                                    t.service_user_name,
                                                    t.manager_name,
                                                    t.SETTLER_NAME,
                                                    t.modify_user,
                                                    t.modify_date,
                                                    t.create_user,
                                                    t.create_date,
                                                    t.status,
                                                    t.memo,
												   (select wm_concat(p.pay_account) from t_client_payment p where p.client_id=t.id) pay_account,
												   (select wm_concat(decode( p.auto_pay,0,'否',1,'是')) from t_client_payment p where p.client_id=t.id) auto_pay
                                                from
                                                    t_client t
                                              where 1 = 1  order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')
                                            )i  where rownum <= 5000 {0}", whereSql);
                // sql is always non-empty here, so the worker is always started.
                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker sw = new BackgroundWorker();
                    sw.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The clear must go through the dispatcher because the table is bound
                            // to the UI while DoWork runs on a pool thread. The null-conditional
                            // covers the first query, when no table exists yet.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            var workDataTable = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = workDataTable;
                        }
                        catch (Exception ex)
                        {
                            // If the query throws, e.Result stays null, so the completion handler
                            // sets DataTable to null and the grid empties.
                            MessageBox.Show(ex.Message);
                        }
                    });
                    // BackgroundWorker raises RunWorkerCompleted on the starting thread's
                    // synchronization context, which is the UI thread when Query runs from a
                    // command. The table is therefore published and loading cleared there.
                    sw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    });
                    sw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("查询失败\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Hands Id 0 to the input view model before the dialog opens. Only a true dialog result
        /// runs Query again, so cancelling or closing leaves the grid as it was.
        /// </summary>
        public void Add()
        {
            try
            {
                CustomerDataManagementInputWindow customerInputWindow = new CustomerDataManagementInputWindow();
                (customerInputWindow.DataContext as CustomerDataManagementInputViewModel).Id = 0;
                bool? result = customerInputWindow.ShowDialog();
                if (result == true)
                {
                    Query();
                }
            }
            catch (Exception outerr)
            {
                MessageBox.Show(outerr.Message);
            }
        }

        /// <summary>
        /// Edits the grid's current row, not the checked rows. PAY_ACCOUNT is the joined string
        /// from the query's wm_concat column and is passed on as is. Without a current row, a
        /// message is shown and no window opens.
        /// </summary>
        public void update()
        {
            int? Id;
            string Payaccount = null;
            if (null != this.Row)
            {
                Id = Converter.Convert<int?>(this.Row["ID"]);
                Payaccount = Converter.Convert<string>(this.Row["PAY_ACCOUNT"]);
                CustomerDataManagementInputWindow customerInputWindow = new CustomerDataManagementInputWindow();
                (customerInputWindow.DataContext as CustomerDataManagementInputViewModel).Id = Id;
                (customerInputWindow.DataContext as CustomerDataManagementInputViewModel).Payaccount = Payaccount;
                var result = customerInputWindow.ShowDialog();
                if (result == true)
                {
                    Query();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
        }

        /// <summary>
        /// Opens the batch window non-modally and does not run Query, so changes made there show
        /// only after the next query.
        /// </summary>
        public void UpdateBatchMultiple()
        {
            CustomerUpdateBatchWindow updateBatchWindow = new CustomerUpdateBatchWindow();
            updateBatchWindow.Show();
        }

        /// <summary>
        /// Deletes the checked rows on the server, then removes the same rows locally instead of
        /// running Query. Every row's IsSelected value must parse as a bool; anything else throws,
        /// and the outer catch shows the message.
        /// </summary>
        public void Delete()
        {
            try
            {
                List<DataRow> dataRows = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (dataRows != null && dataRows.Count > 0)
                {
                    var dialogResult = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.CustomerData"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (dialogResult == MessageBoxResult.OK)
                    {
                        List<object> data = new List<object>();
                        List<DataRow> selectedRow = new List<DataRow>();
                        // Example: checked rows with ID 12 and 15 serialize to
                        // [{"id":12},{"id":15}]. selectedRow keeps the same DataRow objects so
                        // they can be removed after the server confirms.
                        foreach (DataRow item in dataRows)
                        {
                            Dictionary<string, long> map = new Dictionary<string, long>();
                            map.Add("id", long.Parse(item["ID"].ToString()));
                            data.Add(map);
                            selectedRow.Add(item);
                        }
                        try
                        {
                            string postData = JsonConvert.SerializeObject(data);
                            var result = DataRequest.Post<int?>("/client/delete", postData,300000,true);
                            // Only a Status of exactly "success" counts. Otherwise the server's
                            // message is appended to the failure text and the local rows stay.
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (DataRow row in selectedRow)
                                {
                                    DataTable.Rows.Remove(row);
                                }
                                // ToTable builds a new table from the default view. Assigning it
                                // raises DataTable change, so bound controls pick up the new
                                // instance.
                                DataTable = DataTable.DefaultView.ToTable();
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
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Export()
        {
            // Export needs at least one row, whether it came from Query or survived the
            // row-removal commands.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> excelGridColumns = new List<ExcelGridTextColumn>();
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Name"), "CLIENT_NAME"));
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.PayAccount"), "PAY_ACCOUNT"));
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.MobliePhone"), "TELEPHONE"));
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Email"), "EMAIL"));
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
            // Each STATUS value is passed through ResourceUtils.Status under the "Client" category
            // before it is written to the export.
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new ExcelGridConverter(
                             (value) =>
                             {
                                 return ResourceUtils.Status("Client", value);
                             }
                             )));
            excelGridColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            // The window is shown non-modally and gets the current DataTable reference, a fixed
            // column list and the localized client name as its name.
            ExportWindow exportWindow = new ExportWindow();
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = excelGridColumns;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.Client");
            exportWindow.Show();
        }
        /// <summary>
        /// 删除选中行
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The checked rows are copied to a list first, because removing from Rows while
                // enumerating it would throw. Rows are removed in place, so DataTable is not
                // reassigned and no DataTable change is raised; only the table's own row events
                // reach bound views.
                List<DataRow> dataRows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow dataRow in dataRows)
                {
                    DataTable.Rows.Remove(dataRow);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 保留选中行
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Clone copies only the schema, and ItemArray copies each checked row's values
                // into a new row. The result holds just the checked rows, still marked selected.
                // Example: 10 rows with 3 checked become a new 3-row table, and assigning it
                // raises DataTable change.
                List<DataRow> dataRows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                dt = DataTable.Clone();
                foreach (DataRow dataRow in dataRows)
                {
                    dt.Rows.Add(dataRow.ItemArray);
                }
                DataTable = dt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
