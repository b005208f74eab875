/*
 * Shows one service provider's transactions and its running totals. Loaded calls Query, which
 * first runs CalPrice on the calling thread to fill the five totals and Balance from one aggregate
 * row, then loads the transaction rows into DataList on a BackgroundWorker. Add and Update open
 * ServiceAddWindow, seeded with ServiceId, the current Balance as BeforeAmount and a mode string,
 * and re-run Query only when that dialog returns true. Delete posts the checked rows' ids, removes
 * those rows locally once the server reports success, and recomputes the totals. Export hands
 * DataList and a fixed column list to ExportWindow. Both SQL strings embed ServiceId directly
 * through String.Format.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.ViewModels.LC;
using Primary.ViewModels.WIN;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Primary.Views.FM;
using System.Windows.Controls;
using Export;
using Primary.Views.WIN;

namespace Primary.Views.LC
{
    /// <summary>
    /// Lists one service provider's transactions and derives its outstanding balance; ServiceId
    /// must be set before the view loads or nothing is queried.
    /// </summary>
    class ServiceProviderPayDetailViewModel : NotificationObject        
    {

        /// <summary>
        /// The constructor assigns UpdateCommand, LoadedCommand, UnLoadedCommand, DeleteCommand,
        /// ExportsCommand and AddCommand, each to the method of the matching name in this class.
        /// </summary>
        public DelegateCommand UpdateCommand { get; set; }
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }

        public DelegateCommand AddCommand { get; set; }

        public DelegateCommand DeleteCommand { get; private set; }
        /// <summary>
        /// The DataGrid bound as the command parameter is handed straight to Export.
        /// </summary>
        public DelegateCommand<DataGrid> ExportsCommand { get; private set; }

        private string _type;
        public String Type {
            get
            {
                return _type;
            }
            set
            { 
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        private string _aymentAccountName;
        public String PaymentAccountName
        {
            get
            {
                return _aymentAccountName;
            }
            set
            {
                _aymentAccountName = value;
                RaisePropertyChanged("PaymentAccountName");
            }
        }

        /// <summary>
        /// Within this class Balance is written only by CalPrice, and Add and Update pass it to the
        /// edit dialog as BeforeAmount.
        /// </summary>
        private double? _balance = 0;
        public double? Balance
        {
            get
            {
                return _balance;
            }
            set
            {
                _balance = value;
                RaisePropertyChanged("Balance");

            }
        }
        /// <summary>
        /// CalPrice fills this with the summed AMOUNT of the provider's rows in the same
        /// transaction table that Query lists, and Balance subtracts it.
        /// </summary>
        private double? _preChage = 0.0;
        public double? PreChage
        {
            get { return _preChage; }
            set { _preChage = value; 
            RaisePropertyChanged("PreChage");
            }
        } 

        /// <summary>
        /// CalPrice fills this with the summed refund_amount of the provider's refunds, and Balance
        /// subtracts it.
        /// </summary>
        private double? _toRefund = 0.0;


        public double? ToRefund
        {
            get { return _toRefund; }
            set { _toRefund = value;
            RaisePropertyChanged("ToRefund");
            }
        }

        private double? _writtenOff = 0.0;


        public double? WrittenOff
        {
            get { return _writtenOff; }
            set { _writtenOff = value; 
            RaisePropertyChanged("WrittenOff");
            
            }
        }

        /// <summary>
        /// CalPrice fills this with the provider's payment items, and Balance subtracts it.
        /// </summary>
        private double? _transferAmount = 0.0;


        public double? TransferAmount
        {
            get { return  _transferAmount; }
            set { _transferAmount = value; 
            RaisePropertyChanged("TransferAmount");
            }
        }

        /// <summary>
        /// CalPrice fills this with the summed bill amounts, and it is the starting figure in
        /// Balance.
        /// </summary>
        private double? _billAmount = 0.0;


        public double? BillAmount
        {
            get { return  _billAmount; }
            set { _billAmount = value;
            RaisePropertyChanged("BillAmount");
            }
        }


        private double? _shouldPay = 0.0;
       
        public double? ShouldPay
        {
        
            get { return _shouldPay; }
            set {
                _shouldPay = value;
                   // Negative values are clamped to zero, so ShouldPay never shows an overpayment.
                   if (_shouldPay < 0) _shouldPay = 0;
            RaisePropertyChanged("ShouldPay");
            }
        }



        /// <summary>
        /// The list SQL does not select IsSelected, yet Delete and Update parse that column on
        /// every row. The query call is passed DataColumnUtils.IsSelectedDefaultFalse for this
        /// reason.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value;
            RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// The highlighted grid row. Update falls back to its ID only when no row is checked, and
        /// Delete never reads it.
        /// </summary>
        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set { _row = value;
            RaisePropertyChanged("Row");
            }
        }

        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value;
            RaisePropertyChanged("SelectedIndex");
            }
        }


        /// <summary>
        /// Set to true before the list worker starts and back to false in its completion handler,
        /// which also runs when the query failed.
        /// </summary>
        private bool? _isLoading;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set {
                _isLoading = value;
            RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// Loaded skips querying while this is null. Otherwise both SQL strings and both edit
        /// dialogs use it as the provider id.
        /// </summary>
        private int? _serviceId;
        public int? ServiceId {
            get
            {
                return _serviceId;
            }
            set
            {
                _serviceId = value;
                RaisePropertyChanged("ServiceId");
            }
        }

        private string _serviceName;
        public string ServiceName
        {
            get { return _serviceName; }
            set { 
                
                _serviceName = value;
                RaisePropertyChanged("ServiceName");
            }
        }


        public ServiceProviderPayDetailViewModel()
        {
            UpdateCommand = new DelegateCommand(Update);
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);                      
            DeleteCommand = new DelegateCommand(Delete);
            ExportsCommand = new DelegateCommand<DataGrid>(Export);
            AddCommand = new DelegateCommand(Add);
        }

        /// <summary>
        /// Opens the edit dialog in Add mode with both IsEnabled flags on. The as-casts assume the
        /// window's DataContext is a ServiceAddWindowViewModel, and without a try block any
        /// exception here reaches the command caller.
        /// </summary>
        private void Add()
        {
            ServiceAddWindow win = new ServiceAddWindow();
            (win.DataContext as ServiceAddWindowViewModel).ServiceProviderId = ServiceId;
            (win.DataContext as ServiceAddWindowViewModel).Type = "Add";
            (win.DataContext as ServiceAddWindowViewModel).BeforeAmount = Balance;
            (win.DataContext as ServiceAddWindowViewModel).IsEnabled1 = true;
            (win.DataContext as ServiceAddWindowViewModel).IsEnabled2 = true;
            
           
            win.ShowDialog();
            // Cancelling or closing the dialog leaves DialogResult false or null, so nothing
            // reloads.
            if (win.DialogResult == true)
            {
                Query();
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            // Delete collects the checked rows, asks for confirmation, sends their ids, and only
            // then changes local data. The outer catch covers the IsSelected and ID parsing. The
            // inner catch covers serialization, the request and the refresh that follows success.
            try
            {
                // A null DataList gives the same prompt as having nothing checked. That happens
                // before the first query completes or after a failed one.
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Every row needs a parseable IsSelected value; a missing or non-boolean value
                // throws and is caught by the outer handler.
                var list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

                // Only checked rows count here. Unlike Update, the highlighted Row is not used as
                // a fallback.
                if (list.Count > 0)
                {
                    // text stays empty, so a successful delete always shows the toast rather than
                    // the text window.
                    string text = "";

                    // dics holds the id payloads and PList the matching DataRow objects, filled in
                    // the same loop, so the exact rows that were sent can be removed after
                    // success.
                    List<Object> dics = new List<object>();
                    List<DataRow> PList = new List<DataRow>();
                    // Cancelling the confirmation exits with no message and no request.
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.ServiceTransaction"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        foreach (var row in list)
                        {                                                       
                            // Each id is sent as an object {"id": n}, giving the server a JSON
                            // array of such objects.
                            var dic = new Dictionary<string, long> { { "id", long.Parse(row["ID"].ToString()) } };
                            dics.Add(dic);
                            PList.Add(row);
                        }
                        try
                        {
                            // For checked rows with IDs 5 and 7, this yields [{"id":5},{"id":7}].
                            string json = JsonConvert.SerializeObject(dics);
                            // The timeout is 5 minutes written in milliseconds: 5 * 1000 * 60 =
                            // 300000.
                            var result = DataRequest.Post<int?>("/serviceProvider/transactionDelete", json, 5 * 1000 * 60, true);

                            // Any other status leaves the grid and totals unchanged and appends
                            // the server's message to the failure text.
                            if (result.Status == "success")
                            {
                                if (String.IsNullOrEmpty(text))
                                {
                                    Primary.Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                }
                                else
                                {
                                    TextWindow window = new TextWindow();

                                    window.Text = text;
                                    window.ShowDialog();
                                }
                                foreach (var row in PList)
                                {
                                        // Rows are removed only after the server reports success,
                                        // so the grid never drops rows that still exist.
                                        DataList.Rows.Remove(row);
                                }
                                // The totals are re-read from the database, so the balance
                                // reflects the deletion just made.
                                CalPrice();
                              
                                // Copying the view into a new table assigns a new DataList
                                // instance, which raises the change notification and refreshes the
                                // grid.
                                DataList = DataList.DefaultView.ToTable();

                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Export(DataGrid grid)
        {

            // A table with no columns means no query result has arrived yet, so there is nothing
            // to export.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            // Each column pairs a localized header with a column name that Query selects. The
            // order of this list sets the order of the export.
            var columns = new List<ExcelGridTextColumn>();

            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransactionDate"), "TRANSFER_DATE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransactionAmount"), "AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Transferor"), "CREATE_USER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFERENCE_NO"));
            // The same SYSTEM_ACCOUNT field feeds two columns: this one maps the value to a bank
            // name, the next one shows it raw.
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BankName"), "SYSTEM_ACCOUNT", (value) =>
            {
                // This lambda constructs a new DynamicDataProvider on every call.
                return  ResourceUtils.DataSource(new DynamicDataProvider(), value);

            }));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.SystemAccount"), "SYSTEM_ACCOUNT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OtherAccounts"), "OTHER_ACCOUNT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));


            // The as-casts assume the export window's DataContext is an ExportViewModel, and
            // DataSouce receives the DataList reference itself.
            var exportWindow = new ExportWindow();
            (exportWindow.DataContext as ExportViewModel).DataSouce = DataList;
            (exportWindow.DataContext as ExportViewModel).Columns = columns;
            (exportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.ServiceBalance");
            // Show rather than ShowDialog, so the export window does not block this view.
            exportWindow.Show();
        }


        private void Loaded()
        {
            // Without a provider id the queries would be built with an empty value, so loading is
            // skipped.
            if (ServiceId == null)
            {
                return;
            }
            // Every Loaded event re-runs both the totals and the list, so showing the view again
            // refreshes it.
            Query();
        }
        private void UnLoaded()
        {

        }
        private void Query()
        {
            // This catch covers CalPrice and the worker setup. Failures of the background list
            // query are caught inside DoWork instead.
            try
            {
                // The totals are computed synchronously on the calling thread before the list
                // query starts in the background.
                CalPrice();

                // Rows come back ordered by TRANSFER_DATE. Both dates are converted to text by
                // TO_CHAR, so the table holds strings rather than date values.
                string sql = String.Format(@" 
                               SELECT T.ID,T.AMOUNT,
                                       T.CREATE_USER,
                                       TO_CHAR(T.CREATE_DATE,'YYYY-MM-DD HH24:MI:SS')CREATE_DATE,
                                       T.MEMO,
                                       T.REFERENCE_NO,
                                       T.SYSTEM_ACCOUNT,
                                       T.OTHER_ACCOUNT, 
                                TO_CHAR(T.TRANSFER_DATE,'YYYY-MM-DD')TRANSFER_DATE
                                  FROM T_SERVICE_PROVIDER_TRANSACTION T WHERE T.SERVICE_PROVIDER_ID ={0} ORDER BY T.TRANSFER_DATE", ServiceId);

                if (!string.IsNullOrEmpty(sql))
                {
                    // BackgroundWorker raises RunWorkerCompleted on the thread that called
                    // RunWorkerAsync when that thread has a synchronization context. When started
                    // from a command on the UI thread, DataList and IsLoading are therefore set on
                    // the UI thread.
                    var worker = new BackgroundWorker();
                    // Clearing and setting IsLoading happen on the calling thread before the
                    // worker starts.
                    DataList?.Clear();
                    IsLoading = true;
                    worker.DoWork += new DoWorkEventHandler((sender, e) =>
                    {
                        try
                        {
                            // This runs on the worker thread, so nothing here may touch bound
                            // properties directly. The result travels back through e.Result.
                            var list = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = list;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    });
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
                    {
                        // If the query threw, e.Result is null, so DataList becomes null and the
                        // grid empties.
                        DataList = e.Result as DataTable;
                        IsLoading = false;
                    });
                    worker.RunWorkerAsync();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// CalPrice has no handler of its own. Failures surface in Query's catch, or in Delete's
        /// inner catch after the local rows were removed but before DataList is reassigned.
        /// </summary>
        private void CalPrice()
        {

            // Each sum is wrapped in nvl(...,0), so a provider with no rows in a table contributes
            // 0 rather than null. Payments with payment_method 8 count as WrittenOff and all other
            // methods count as TransferAmount.
            string sql = String.Format(@"
                                                select (select nvl(sum(t.amount), 0) 
                                                           from t_service_provider_transaction t
                                                          where t.service_provider_id = c.id) PreChage,
                                                        (select nvl(sum(r.refund_amount), 0) 
                                                           from t_service_provider_refund r
                                                          where r.service_provider_id = c.id) ToRefund,
                                                        (SELECT nvl(SUM(J.PAYMENT_AMOUNT), 0) 
                                                           FROM T_SERVICE_PROVIDER_PAY_ITEM J, T_SERVICE_PROVIDER_PAYMENT P
                                                          WHERE J.PAYMENT_ID = P.ID
                                                            and p.payment_method = 8
                                                            and p.service_provider_id = c.id) WrittenOff,
                                                        (SELECT nvl(SUM(J.PAYMENT_AMOUNT), 0) 
                                                           FROM T_SERVICE_PROVIDER_PAY_ITEM J, T_SERVICE_PROVIDER_PAYMENT P
                                                          WHERE J.PAYMENT_ID = P.ID
                                                            and p.payment_method != 8
                                                            and p.service_provider_id = c.id) TransferAmount,
                                                        (select nvl(sum(sb.amount), 0) 
                                                           from t_service_provider_bill sb
                                                          where sb.service_provider_id = c.id) BillAmount
                                                   from t_service_provider c
                                                  where c.Id ={0}", ServiceId);


            // The call returns synchronously, so the caller's thread waits for it. The aliases are
            // unquoted, so Oracle reports them upper-case, and the lookups below rely on that in
            // keys such as PRECHAGE and TOREFUND.
            var dic = DataRequest.QueryDictionary(sql, true);
            // An empty result means no provider row matched, and the previous totals are left
            // unchanged.
            if (dic.Count > 0)
            {
                PreChage = Converter.Convert<double?>(dic["PRECHAGE"]);
                ToRefund = Converter.Convert<double?>(dic["TOREFUND"]);
                WrittenOff = Converter.Convert<double?>(dic["WRITTENOFF"]);
                TransferAmount = Converter.Convert<double?>(dic["TRANSFERAMOUNT"]);
                BillAmount = Converter.Convert<double?>(dic["BILLAMOUNT"]);

                // Balance = bills - transfers - prepayments - refunds, rounded to 2 places; e.g.
                // 1000 - 300 - 200 - 50 = 450. WrittenOff is queried but not subtracted.
                Balance = Math.Round(Converter.Convert<double>((BillAmount - TransferAmount - PreChage - ToRefund)),2);
            }
        }

        private void Update()
        {
            try
            {
                ServiceAddWindow win = new ServiceAddWindow();
                // ids is null only when DataList is null. With no checked row the highlighted row
                // is edited; with neither, the same check rejects.
                var ids = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"]);
                if (ids == null || (!ids.Any() && Row == null))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Data"));
                    return;
                }

                // ids is a deferred LINQ query, so Any, Count and First each re-run the IsSelected
                // parse over DataList. Exactly one checked row is edited. Two or more are refused
                // even when Row is set.
                if (ids.Count() > 1)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseSelectOneData"));
                    return;
                }
                (win.DataContext as ServiceAddWindowViewModel).ServiceProviderId = ServiceId;
                (win.DataContext as ServiceAddWindowViewModel).ServiceProviderTransactionId = Converter.Convert<int>(ids.Any() ? ids.First() : Row.Row["ID"]);
                (win.DataContext as ServiceAddWindowViewModel).Type = "Update";
                (win.DataContext as ServiceAddWindowViewModel).BeforeAmount = Balance;
                (win.DataContext as ServiceAddWindowViewModel).IsEnabled1 = false;
                (win.DataContext as ServiceAddWindowViewModel).IsEnabled2 = true;


                // Update mode differs from Add by passing the transaction id and turning
                // IsEnabled1 off. A true DialogResult reloads the totals and the list.
                win.ShowDialog();
                if (win.DialogResult == true)
                {
                    Query();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
