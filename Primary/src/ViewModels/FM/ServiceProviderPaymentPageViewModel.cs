/*
 * Drives the service provider payment list page, covering filtering, batch loading, add, edit,
 * delete and export. Query turns the filter properties into a parameterized SQL condition and runs
 * it on a BackgroundWorker. A type "1" load replaces DataTable and a type "2" load appends to it,
 * and TotalCount tracks the rows loaded. Add and Detail open the payment window modally and reload
 * from the start when it returns true, while Delete posts the selected id and reloads on success.
 * Export hands the loaded table to an export window, using the saved column layout or a default
 * one.
 */
using Controls;
using System;
using System.Windows;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.FM {
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Primary.Data;
    using Primary.Models;
    using Primary.Utils;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Windows.Controls;
    using Primary.Views.FM;
    using Core.Proxy;

    using Newtonsoft.Json;

    using Export;
    using Primary.Models.Settings;
    using ColumnSettingModel = BRIVABEX.Models.Settings.ColumnSettingModel;
    using Primary.Views.WIN;
    using Primary.Ext;

    /// <summary>
    /// Each property setter raises PropertyChanged under its own name. Row is the grid's selected
    /// row and is the row that Delete and Detail act on.
    /// </summary>
    class ServiceProviderPaymentPageViewModel : NotificationObject {
        #region Command
        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand<string> QueryCommand {
            get;
            private set;
        }

        /// <summary>
        /// 新增命令
        /// </summary>
        public DelegateCommand AddCommand { get; private set; }

        /// <summary>
        /// 修改命令
        /// </summary>
        public DelegateCommand DetailCommand { get; private set; }

        /// <summary>
        /// 删除命令
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// 导出命令
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand SelectSerCommand { get; private set; }
        #endregion

        #region Property
        private int _totalCount = 0;
        public int TotalCount {
            get {
                return _totalCount;
            }
            set {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        /// <summary>
        /// MoneyStart and MoneyEnd are kept as text and are converted to decimal only inside Query,
        /// where an empty string means that bound is not applied.
        /// </summary>
        public string _moneyStart = "";

        public string MoneyStart {
            get {
                return _moneyStart;
            }
            set {
                _moneyStart = value;
                RaisePropertyChanged("MoneyStart");
            }
        }

       
        public string _moneyEnd = "";

        public string MoneyEnd {
            get {
                return _moneyEnd;
            }
            set {
                _moneyEnd = value;
                RaisePropertyChanged("MoneyEnd");
            }
        }
        public string _server = "";
        public string Server {
            get {
                return _server;
            }
            set {
                _server = value;
                RaisePropertyChanged("Server");
            }
        }
        // 供应商名称列表 
        private List<ServiceProvider> _dataService;
        /// <summary>
        /// _saveService holds the full provider list, and DataService is the possibly narrowed list
        /// shown in the drop-down.
        /// </summary>
        private List<ServiceProvider> _saveService;
        public List<ServiceProvider> SaveService {
            get {
                return _saveService;
            }
            set {
                _saveService = value;
                RaisePropertyChanged("SaveService");
            }
        }
        public List<ServiceProvider> DataService {
            get {
                return _dataService;
            }
            set {
                _dataService = value;
                RaisePropertyChanged("DataService");
            }
        }
        private bool _isLoading = false;
        public bool IsLoading {
            get {
                return _isLoading;
            }
            set {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        private DataTable _dataTable;
        public DataTable DataTable {
            get {
                return _dataTable;
            }
            set {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private DateTime? _beginDate;

        public DateTime? BeginDate {
            get {
                return _beginDate;
            }
            set {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }

        private DateTime? _endDate;

        public DateTime? EndDate {
            get {
                return _endDate;
            }
            set {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public int? _serviceProviderId;

        public int? ServiceProviderId {
            get {
                return _serviceProviderId;
            }
            set {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }


        private int? _payMethod;

        public int? PayMethod {
            get {
                return _payMethod;
            }
            set {
                _payMethod = value;
                RaisePropertyChanged("PayMethod");
            }
        }

        private string _paymentNumber;

        public string PaymentNumber {
            get {
                return _paymentNumber;
            }
            set {
                _paymentNumber = value;
                RaisePropertyChanged("PaymentNumber");
            }
        }

        private string _paymentAccountName;

        public string PaymentAccountName {
            get {
                return _paymentAccountName;
            }
            set {
                _paymentAccountName = value;
                RaisePropertyChanged("PaymentAccountName");
            }
        }

        private string _payer;

        public string Payer {
            get {
                return _payer;
            }
            set {
                _payer = value;
                RaisePropertyChanged("Payer");
            }
        }

        /// <summary>
        /// A fresh load copies this value into PageArgument.RowsStart.
        /// </summary>
        private int _pageCount;

        public int PageCount {
            get {
                return _pageCount;
            }
            set {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        private DataRowView _row;
        public DataRowView Row {
            get {
                return _row;
            }
            set {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        private Visibility _menuVisible;

        public Visibility MenuVisible {
            get {
                return _menuVisible;
            }
            set {
                _menuVisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Two separate DynamicDataProvider instances fill DataService and SaveService, so
        /// narrowing DataService by name leaves the list in SaveService as it was. The page runs a
        /// fresh load as soon as it is constructed.
        /// </summary>
        public ServiceProviderPaymentPageViewModel() {

            QueryCommand = new DelegateCommand<string>(Query);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            DetailCommand = new DelegateCommand(Detail);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            SelectSerCommand = new DelegateCommand(SelectSeriveProvide);
            DynamicDataProvider _getServiceSupplier = new DynamicDataProvider();
            DataService = _getServiceSupplier.ServiceProvider;
            SaveService = new DynamicDataProvider().ServiceProvider;
        
            Query("1");

        }
        #endregion

        #region Methods
        /// <summary>
        /// type "1" starts a fresh load that replaces the table, and type "2" fetches the next
        /// batch and appends it. Any other value still runs the query, but RunWorkerCompleted then
        /// only updates TotalCount. Each set filter adds one placeholder and one parameter in
        /// matching order.
        /// </summary>
        public void Query(string type) {
            try {
                List<object> parameters = new List<object>();
                string condition = "";
                if (BeginDate.HasValue) {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date.
                    string start = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(start );
                    // trunc drops the time of day from payment_date, so both date bounds cover
                    // whole days: a payment at any hour on EndDate's day still passes the <= test.
                    condition += " and trunc(t.payment_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue) {
                    string end = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(end);
                    condition += " and trunc(t.payment_date)<=to_date(?,'yyyy-MM-dd')";
                }
                // The amount bounds compare against the outer query's amount, which is the sum of
                // the payment's item amounts (0 when it has none), not a column stored on the
                // payment row.
                if (!string.IsNullOrEmpty(MoneyStart)) {
                    decimal moneyStart = Core.Proxy.Converter.Convert<decimal>(MoneyStart);
                    parameters.Add(moneyStart);
                    condition += string.Format("AND t.amount>=? ");
                }
                if (!string.IsNullOrEmpty(MoneyEnd)) {
                    decimal moneyEnd = Core.Proxy.Converter.Convert<decimal>(MoneyEnd);
                    parameters.Add(moneyEnd);
                    condition += string.Format("AND t.amount<=? ");
                }

                if (PayMethod.HasValue) {
                    parameters.Add(PayMethod);
                    condition += string.Format("AND t.PAYMENT_METHOD = ? ");
                }
                if (!string.IsNullOrEmpty(PaymentNumber)) {
                    parameters.Add(PaymentNumber);
                    condition += string.Format("AND t.PAYMENT_NUM = ? ");
                }
                if (!string.IsNullOrEmpty(PaymentAccountName)) {
                    parameters.Add(PaymentAccountName);
                    condition += string.Format("AND t.PAYMENT_ACCOUNT = ? ");
                }
                if (!string.IsNullOrEmpty(Payer)) {
                    parameters.Add(Payer);
                    condition += string.Format("AND t.PAYMENT_USER = ? ");
                }
                // Fresh load: the window restarts with RowsStart at PageCount and RowsEnd at 0.
                if (type == "1") {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                // Next batch: the old start becomes the end and the start moves 5000 further, so
                // RowsStart 5000 turns into RowsEnd 5000 and RowsStart 10000.
                if (type == "2") {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }

                // Added after the paging step, yet still last among both the parameters and the
                // placeholders, so their positions stay matched.
                if (ServiceProviderId.HasValue) {
                    parameters.Add(ServiceProviderId);
                    condition += " and t.service_provider_id = ?";
                } 
                // Ordering is appended last because it has to follow every filter clause.
                condition += " order by t.service_provider_id desc";
                // The filters apply to the wrapping select, so names in the condition refer to the
                // inner query's output columns, including the computed amount. nvl makes the
                // per-payment sub-select return 0 rather than null when a payment has no items.
                string sql = string.Format(@"
                                select * from (
                                select t.id,
                                t.service_provider_id,
                                sp.name provider_name,
                                t.payment_num,
                                t.payment_date,
                                (SELECT nvl(sum(payment_amount),0) FROM T_SERVICE_PROVIDER_PAY_ITEM i where i.payment_id = t.id)  amount,
                                t.description,
                                t.create_user, 
                                t.create_date,
                                t.modify_user,
                                t.modify_date,
                                t.status,
                                t.memo,
                                t.payment_method, 
                                t.payment_user,
                                t.payment_account
                           from T_SERVICE_PROVIDER_PAYMENT t
                           left join t_service_provider sp
                             on t.service_provider_id = sp.id order by t.service_provider_id desc) t where 1=1 {0}", condition);
                if (!string.IsNullOrEmpty(sql)) {
                    BackgroundWorker backgroundWorker = new BackgroundWorker ( ) ;
                    // The worker thread runs the query with the captured sql and parameters; an
                    // exception is shown in a message box and leaves e.Result null.
                    backgroundWorker.DoWork += delegate (object sender , DoWorkEventArgs e )
                    {
                        try {
                            IsLoading=true;
                            DataTable dataTable = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch(Exception exception ) {
                            MessageBox.Show ( exception.Message ) ;
                        }
                    }  ;
                    backgroundWorker.RunWorkerCompleted += delegate (object sender , RunWorkerCompletedEventArgs e )
                    {
                        // A null result means the query failed. A fresh load cleared the table
                        // before the query started, so the grid shows it empty.
                        DataTable dataTable = (DataTable)e.Result;
                        if(dataTable != null ) {
                            
                            if (type == "1") {
                                DataTable = dataTable;
                            }
                            if (type == "2") {

                                // Rows are copied by ItemArray, so the new batch has to share the
                                // loaded table's column order, and DataTable must already exist
                                // from an earlier type "1" load.
                                foreach (DataRow row in dataTable.Rows) {
                                    DataTable.Rows.Add(row.ItemArray);
                                }
                            }
                             // TotalCount counts the rows loaded so far, not a total from the
                             // server: after a batch of 5000 followed by one of 1200 it reads
                             // 6200.
                             TotalCount = this._dataTable.Rows.Count;

                        }
                        IsLoading=false;
                    }    ;                                                                                                                                                                                                                                                                                                                                                                        
                    // Only a fresh load clears the grid; a batch load keeps the existing rows so
                    // the completion handler can append to them.
                    if (type == "1") {
                        DataTable?.Clear ( ) ;
                    }
                    backgroundWorker.RunWorkerAsync ( ) ;

                }
            }
            catch (Exception exception) {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Reloads from the first batch only when the add window returns true; cancelling leaves
        /// the list as it is.
        /// </summary>
        public void Add() {
            try {
                ServiceProviderBillAddPaymentWindow addPaymentWindow = new ServiceProviderBillAddPaymentWindow();
                if (addPaymentWindow.ShowDialog() == true) {
                    Query("1");
                }

            }
            catch (Exception exception) {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Sends the selected id as a one-element JSON array, such as [{"id":42}], and judges the
        /// outcome only by result.Status. Any status other than "success" shows the failure message
        /// and leaves the list unchanged.
        /// </summary>
        private void Delete() {
            if (Row == null) {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
            } else {
                if (Row["id"] != null) {
                    List<object> datas = new List<object>();
                    datas.Add(new { id = Converter.Convert<int?>(Row["id"]) });
                    string json = JsonConvert.SerializeObject(datas);
                    var result = DataRequest.Post<int?>("/serviceProviderBill/payment/delete", json, 300000, true);
                    if (result.Status == "success") {
                        Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                        Query("1");
                    } else {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed"));
                    }
                }

            }

        }

        /// <summary>
        /// Reuses the add window for editing by giving its view model the selected row before the
        /// window is shown; the cast expects that window's DataContext to be a
        /// ServiceProviderBillAddPaymentWindowViewModel.
        /// </summary>
        private void Detail() {
            if (Row == null) {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
            } else {
                try {
                    var window = new ServiceProviderBillAddPaymentWindow();
                    (window.DataContext as ServiceProviderBillAddPaymentWindowViewModel).PaymentRow = Row;
                    if (window.ShowDialog() == true) {
                        Query("1");
                    }
                }
                catch (Exception exception) {
                    MessageBox.Show(exception.Message);
                }
            }
        }
        /// <summary>
        /// Bound to SelectSerCommand. Narrows the drop-down to providers whose Name contains Server
        /// as a case-sensitive substring; an empty Server brings back the full list.
        /// </summary>
        private void SelectSeriveProvide() {
            try {
                if (string.IsNullOrEmpty(Server.ToString())) {
                    DataService = _saveService;

                } else {
                    DataService = SaveService.Where(p => p.Name.Contains(Server)).ToList();
                }
            }
            catch (Exception exception) {
                MessageBox.Show(exception.Message);
            }

        }
        private void Export(DataGrid grid) {
            // The guard rejects a missing table and one with no columns, so a queried table with
            // columns but no rows still goes on to export.
            if (this.DataTable == null || this.DataTable.Columns.Count == 0) {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            // 获取配置的列
            string id = (string)grid.GetValue(Ext.ColumnManager.IdProperty);
            // Saved column settings are keyed by the grid's ColumnManager id. With no settings, no
            // id or no entry for that id, setColumns stays empty and the default layout below is
            // used.
            ColumnSettingModel res = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> setColumns = new List<Column>();
            if (res != null && id != null && res.Setting.ContainsKey(id)) {
                setColumns = res.Setting[id];
            }
            List<ExcelGridTextColumn> cols = new List<ExcelGridTextColumn>();
            foreach (var col in setColumns) {
                // The pay method column is found by its localized header text and gets a
                // converter, so the export shows the ResourceUtils label instead of the stored
                // code; every other saved column is exported by its header and path unchanged.
                if (col.Header.Equals(Core.Proxy.Language.Get("Lang.PayMethod"))) {
                    cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.PayMethod"), "PAYMENT_METHOD", new ExcelGridConverter(value => {
                        return ResourceUtils.Enum("PayMethod", value);
                    })));
                } else {
                    cols.Add(new ExcelGridTextColumn(col.Header, col.Path));
                }
            }
            // Default layout of seven columns, used when nothing is configured, with the same pay
            // method conversion.
            if (cols.Count.Equals(0)) {
                cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ServiceProvider"), "PROVIDER_NAME"));
                cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.DateOfPayment"), "PAYMENT_DATE"));
                cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.AmountOfPayment"), "AMOUNT"));
                cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.PayMethod"), "PAYMENT_METHOD", new ExcelGridConverter(value => {
                    return ResourceUtils.Enum("PayMethod", value);
                })));
                cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.PaymentAccountName"), "PAYMENT_ACCOUNT"));
                cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Payer"), "PAYMENT_USER"));
                cols.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo"), "MEMO"));
            }
            // The export window receives the whole loaded DataTable rather than the grid's items,
            // and Show opens it modelessly so the page stays usable while it is open.
            ExportWindow export = new ExportWindow();
            (export.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = this.DataTable;
            ((export.DataContext) as Controls.ViewModels.ExportViewModel).Columns = cols;
            (export.DataContext as Controls.ViewModels.ExportViewModel).Name = Core.Proxy.Language.Get("Lang.ServiceProviderPayment");

            export.Show();
        }

        #endregion
    }
}
