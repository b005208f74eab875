/*
 * Backs a dialog that lists service provider refund records and lets the user pick some of them.
 * Query builds a parameterized SQL filter from whichever criteria are set, runs it on a
 * BackgroundWorker and swaps the result into DataTable, which the grid binds to. Confirm walks the
 * rows whose IsSelected column reads true and adds their refund amounts, batch numbers and ids
 * onto RefoundMoney, RefoundBatchNumber and RefoundId. It then closes the window with a true
 * dialog result, so a caller should read those three properties only after Confirm succeeds.
 * Cancel closes the window without touching them.
 */
using System;
using System.Windows;

namespace Primary.ViewModels.FM {
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Primary.Data;
    using Primary.Models;
    using Primary.Views.FM;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    

    /// <summary>
    /// Each settable property raises PropertyChanged under its own name on every assignment, even
    /// when the new value equals the old one, so bound controls always refresh.
    /// </summary>
    class ServiceProviderChooseViewModel : NotificationObject {
        #region Commond

        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand<Window> ConfirmCommand { get; private set; }

        public DelegateCommand<Window> CancelCommand { get; private set; }

        #endregion

        #region Property
        public string _server;
        public string Server {
            get {
                return _server;
            }
            set {
                _server = value;
                RaisePropertyChanged("Server");
            }
        }
        /// <summary>
        /// _dataService is the list shown to the user and _saveService the full list it is filtered
        /// from; SelectSeriveProvide reads the second and writes the first.
        /// </summary>
        private List<ServiceProvider> _dataService;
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
        private bool _isLoading =false;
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
        private int? _refundState;

        public int? RefundState {
            get {
                return _refundState;
            }
            set {
                _refundState = value;
                RaisePropertyChanged("RefundState");
            }
        }

        private string _waybillNumber;

        public string WaybillNumber {
            get {
                return _waybillNumber;
            }
            set {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }

        private string _transportNumber;

        public string TransportNumber {
            get {
                return _transportNumber;
            }
            set {
                _transportNumber = value;
                RaisePropertyChanged("TransportNumber");
            }
        }
        private string _batchNumber;

        public string BatchNumber {
            get {
                return _batchNumber;
            }
            set {
                _batchNumber = value;
                RaisePropertyChanged("BatchNumber");
            }
        }

        private decimal? _moneyStart;

        public decimal? MoneyStart {
            get {
                return _moneyStart;
            }
            set {
                _moneyStart = value;
                RaisePropertyChanged("MoneyStart");
            }
        }

        private decimal? _moneyEnd;

        public decimal? MoneyEnd {
            get {
                return _moneyEnd;
            }
            set {
                _moneyEnd = value;
                RaisePropertyChanged("MoneyEnd");
            }
        }

        private decimal? _refoundMoney;

        public decimal? RefoundMoney {
            get {
                return _refoundMoney;
            }
            set {
                _refoundMoney = value;
                RaisePropertyChanged("RefoundMoney");
            }
        }

        private string _refoundBatchNumber;

        public string RefoundBatchNumber {
            get {
                return _refoundBatchNumber;
            }
            set {
                _refoundBatchNumber = value;
                RaisePropertyChanged("RefoundBatchNumber");
            }
        }
        private string _refoundId;

        public string RefoundId {
            get {
                return _refoundId;
            }
            set {
                _refoundId = value;
                RaisePropertyChanged("RefoundId");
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
        #endregion

        /// <summary>
        /// _refoundMoney starts at 0 because Confirm adds to it with nullable decimal arithmetic,
        /// where starting from null would keep the total null.
        /// </summary>
        public ServiceProviderChooseViewModel() {
            _server = "";
            _isLoading = false;
            _refoundMoney = 0;
            //绑定命令
            QueryCommand = new DelegateCommand(Query);
            ConfirmCommand = new DelegateCommand<Window>(Confirm);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        
        }

        #region Methods

        /// <summary>
        /// Each optional criterion appends one ? placeholder to condition and its value to
        /// parameters in the same order, so positional binding stays aligned; unset criteria add
        /// neither. For example, MoneyStart 100 and RefundState 1 give parameters [100, 1] and the
        /// condition "AND t.REFUND_AMOUNT &gt;= ? AND t.status = ? order by t.service_provider_id
        /// desc".
        /// </summary>
        public void Query() {
            try {
                List<object> parameters = new List<object>();
                string condition = "";
                if (MoneyStart.HasValue) {
                    parameters.Add(MoneyStart);
                    condition += string.Format("AND t.REFUND_AMOUNT >= ? ");
                }
                if (MoneyEnd.HasValue) {
                    parameters.Add(MoneyEnd);
                    condition += string.Format("AND t.REFUND_AMOUNT <= ? ");
                }
                if (RefundState.HasValue) {
                    parameters.Add(RefundState);
                    condition += string.Format("AND t.status = ? ");
                }
                // An empty string counts as unset, like null, so a cleared text box drops the
                // batch filter.
                if (!string.IsNullOrEmpty(BatchNumber)) {
                    parameters.Add(BatchNumber);
                    condition += string.Format("AND t.batch_num = ? ");
                }
                if (ServiceProviderId.HasValue) {
                    parameters.Add(ServiceProviderId);
                    condition += " and t.service_provider_id = ?";
                }
                // Ordering is appended after every filter clause because it must come after the
                // where part of the statement.
                condition += "order by t.service_provider_id desc";
                // decode turns each status code into a display label, and the where clause always
                // drops rows with status 2, so only the other states are ever offered;
                // remainamount is amount minus refund_amount for each row. The condition lands
                // after "where 1=1", which lets every clause start with AND.
                string sql = string.Format(@"
                       select t.id,
                       sp.name provider_name,
                       t.service_provider_id,
                       t.batch_num, 
                       to_char(t.refund_date, 'yyyy-mm-dd hh24:mi') as refund_date,
                       t.amount,
                       t.refund_amount,
                       t.create_user, 
                        to_char(t.create_date, 'yyyy-mm-dd hh24:mi') as create_date,
                       t.modify_user, 
                       to_char(t.modify_date, 'yyyy-mm-dd hh24:mi') as modify_date,
                       decode(t.status,0,'未完成',1,'未冲销',2,'已冲销') status,
                       t.memo,
                      (t.amount - t.refund_amount) remainamount
                  from T_SERVICE_PROVIDER_REFUND t left join t_service_provider sp
                       on t.service_provider_id = sp.id
                        where 1=1 and t.status<>2 {0}  ", condition);
                if (!string.IsNullOrEmpty(sql)) {
                    // Empties the current table before the background load starts, so the grid
                    // shows no stale rows while IsLoading is true.
                    DataTable?.Clear ( ) ;
                    BackgroundWorker backgroundWorker = new BackgroundWorker ( ) ;
                    // DoWork runs on a thread-pool thread and uses the sql and parameters captured
                    // by this closure; an exception is shown in a message box and leaves e.Result
                    // null.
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
                    // This handler runs back on the thread that started the worker. If DoWork
                    // caught an exception, e.Result is null and DataTable keeps its current table.
                    backgroundWorker.RunWorkerCompleted += delegate (object sender , RunWorkerCompletedEventArgs e )
                    {
                        if (e.Result != null) DataTable = (DataTable)e.Result;                     
                        IsLoading=false;
                    }    ;                                                                                                                                                                                                                                                                                                                                                                        
                    // Returns at once, so Query ends before any data arrives and IsLoading is the
                    // only sign that a load is still running.
                    backgroundWorker.RunWorkerAsync ( ) ;

                }
            }
            catch (Exception exception) {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Filters the full provider list with a case-sensitive substring match on Name; an empty
        /// Server restores the whole list. Exceptions are reported in a message box rather than
        /// thrown.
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
        /// <summary>
        /// Selection comes from each row's IsSelected column, whose text bool.Parse must read as
        /// True or False. Values are appended to whatever the properties already hold. With
        /// selected rows of id 7 and 9 and refund amounts 10 and 5, RefoundId ends as "7,9," and
        /// RefoundMoney as 15, and both strings keep a trailing comma.
        /// </summary>
        public void Confirm(Window window) {
            List<DataRow> rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (rows.Count > 0) {
                List<object> parameters = new List<object>();
                foreach(DataRow row in rows) {
                    RefoundMoney = RefoundMoney + Core.Proxy.Converter.Convert<decimal?>(row["REFUND_AMOUNT"]);
                    RefoundBatchNumber = RefoundBatchNumber + Core.Proxy.Converter.Convert<string>(row["BATCH_NUM"]) + ",";
                    RefoundId = RefoundId + Core.Proxy.Converter.Convert<string>(row["ID"]) + ",";     
                }
                // Setting DialogResult on a window opened with ShowDialog closes it and makes
                // ShowDialog return true, which tells the caller that the Refound properties are
                // filled.
                window.DialogResult = true;
            } else {
                // With nothing selected the window stays open and the accumulated properties are
                // left unchanged.
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
            }

        }
        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, so a caller checking
        /// the result sees that nothing was chosen.
        /// </summary>
        public void Cancel(Window window) {
            window.Close ( ) ;
        }
        #endregion

    }
}
