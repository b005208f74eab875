/*
 * Backs the receipt list page. The filter properties bound to the view feed Query, which builds a
 * SQL string from whichever filters are set, runs it on a BackgroundWorker and publishes the rows
 * through DataTable. Client fills ClientName from a picker dialog, and that name then filters by
 * client name or manager name on the next query. Add and Update open ReceiptEditingWindow as a
 * modal dialog and rerun Query only when it returns true. Update takes the receipt Id from the
 * selected Row.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using Core.Proxy;
using System.Windows;
using System.ComponentModel;
using Primary.Utils;
using Primary.Views.WIN;
using Primary.Views.FM;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// List page for receipts. It runs a query as soon as it is constructed and again after any add
    /// or edit that returns true.
    /// </summary>
    public class ReceiptPageViewModel : NotificationObject
    {
        #region 命令
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        #endregion

        #region 属性
        /// <summary>
        /// 表格
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// Holds at most 100 rows, highest Id first, with the columns selected in Query. Each
        /// completed query replaces the whole table, and Update reads its ID column through Row.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        
        /// <summary>
        /// 客户id
        /// </summary>
        private int? _clientId;
        /// <summary>
        /// Client sets this together with ClientName. Query builds its filter from ClientName and
        /// does not read this value.
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }
        /// <summary>
        /// 客户名
        /// </summary>
        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        private DateTime? _beginDate;
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                this.RaisePropertyChanged("BeginDate");
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                this.RaisePropertyChanged("EndDate");
            }
        }
        /// <summary>
        /// 文档编号
        /// </summary>
        private string _docNum;
        public string DocNum
        {
            get { return _docNum; }
            set
            {
                _docNum = value;
                this.RaisePropertyChanged("DocNum");
            }
        }
        /// <summary>
        /// 参考编号
        /// </summary>
        private string _refNum;
        public string RefNum
        {
            get { return _refNum; }
            set
            {
                _refNum = value;
                this.RaisePropertyChanged("RefNum");
            }
        }
        /// <summary>
        /// 发票编号
        /// </summary>
        private string _invoiceNum;
        public string InvoiceNum
        {
            get { return _invoiceNum; }
            set
            {
                _invoiceNum = value;
                this.RaisePropertyChanged("InvoiceNum");
            }
        }
        /// <summary>
        /// 经理名称
        /// </summary>
        private string _managerName;
        /// <summary>
        /// Matched exactly and case-sensitively in Query, unlike the document, reference and
        /// invoice numbers, which match as substrings.
        /// </summary>
        public string ManagerName
        {
            get { return _managerName; }
            set
            {
                _managerName = value;
                this.RaisePropertyChanged("ManagerName");
            }
        }
        /// <summary>
        /// 加载状态   
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Set to true on the worker thread just before the query runs, and set back to false by
        /// the completed handler.
        /// </summary>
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
        /// 当前选择项
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// The grid's current selection. Update needs it to be non-null and reads its ID column.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        #endregion
        /// <summary>
        /// Query runs here with every filter empty, so the page opens on the unfiltered list.
        /// </summary>
        public ReceiptPageViewModel()
        {
            AddCommand = new DelegateCommand(Add);
            QueryCommand = new DelegateCommand(Query);
            ClientCommand = new DelegateCommand(Client);
            UpdateCommand = new DelegateCommand(Update);
            Query();
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Each filter that is set appends an AND clause. The base query ends in WHERE 1=1, so
            // every clause can start with AND.
            string where = "";
            try
            {
                // Name matching ignores case because both sides are upper-cased. A quote in the
                // text is doubled so it stays inside the SQL literal; for example, input A'b
                // becomes '%A''B%', and the same text is also matched against the manager name.
                if (!string.IsNullOrEmpty(this.ClientName))
                {
                    where += $"AND (upper(C.NAME) LIKE '%{this.ClientName.ToUpper().Replace("'", "''")}%' OR upper(C.MANAGER_NAME) LIKE '%{this.ClientName.ToUpper().Replace("'", "''")}%')";
                }

                // Compares the day part of CREATE_DATE with BeginDate, keeping BeginDate's time.
                // The invariant culture keeps the text in the same shape as the to_date mask.
                if (this.BeginDate != null)
                {
                    where += $"AND trunc(T.CREATE_DATE) >= to_date('{this.BeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}','YYYY-MM-DD HH24:MI:SS') ";
                }

                if (this.EndDate != null)
                {
                    // The value is formatted and parsed back with the current culture before the
                    // day is added. With EndDate at midnight of day D, the bound becomes midnight
                    // of D+1, and trunc drops the time of CREATE_DATE, so receipts from any hour
                    // of D still pass the strict less-than.
                    string date = EndDate.ToString();
                    var endDate = DateTime.Parse(date).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    where += $"AND trunc(T.CREATE_DATE) < to_date('{endDate}','YYYY-MM-DD HH24:MI:SS') ";
                }

                // Document, reference and invoice numbers match anywhere in the column and keep
                // case. Quotes are doubled as for the name.
                if (!string.IsNullOrEmpty(this.DocNum))
                {
                    where += $"AND T.DOC_NUM like '%{this.DocNum.Replace("'", "''")}%'";
                }

                if (!string.IsNullOrEmpty(this.RefNum))
                {
                    where += $"AND T.REF_NUM like '%{this.RefNum.Replace("'", "''")}%'";
                }

                if (!string.IsNullOrEmpty(this.InvoiceNum))
                {
                    where += $"AND T.INVOICE_NUM like '%{this.InvoiceNum.Replace("'", "''")}%'";
                }

                if (!string.IsNullOrEmpty(this.ManagerName))
                {
                    where += $"AND  C.MANAGER_NAME = '{this.ManagerName.Replace("'", "''")}'";
                }

                where += " ORDER BY T.ID DESC";
                // The {0} slot receives the filters and then the ORDER BY clause appended just
                // above, so the inner query is already sorted by Id descending. Because the client
                // join is a LEFT JOIN, receipts of clients marked as test are still listed, with
                // CLIENT_NAME null. CREATE_DATE comes back as text to the minute.
                var sql = string.Format(@"
                                SELECT
	                                T.ID,
	                                C.NAME AS CLIENT_NAME,
	                                T.AMOUNT,
	                                T.ORIGINAL_AMOUNT,
	                                T.CURRENCY,
                                    T.INVOICE_NUM,
	                                T.DOC_NUM,
	                                T.REF_NUM,
	                                T.ACCOUNT,
	                                T.DESCRIPTION,
	                                T.CREATE_USER,
                                    TO_CHAR(T.CREATE_DATE,'yyyy-MM-dd hh24:mi') AS CREATE_DATE,
	                                T.MODIFY_USER,
	                                T.MODIFY_DATE,

	                                T.MEMO,
	                                T.IMAGE_ID
                                FROM
	                                T_RECEIPT T
                                    LEFT JOIN (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                    ON  C.ID =  T .CLIENT_ID
                                    WHERE 1=1 {0}
                                    ", where);
                // ROWNUM is applied to the already sorted inner query, so the 100 rows kept are
                // the ones with the highest Ids rather than an arbitrary 100 that are sorted
                // afterwards.
                sql = $"SELECT * FROM ({sql}) WHERE ROWNUM<=100";

                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs on a worker thread so the UI stays responsive.
                    // RunWorkerCompleted runs back on the UI thread, where the table is assigned.
                    var bw = new BackgroundWorker();
                    bw.DoWork += (object sender, DoWorkEventArgs e) =>
                    {

                        try
                        {
                            // DataTable is bound to the view, so it is cleared through the UI
                            // dispatcher instead of on this worker thread. The null check covers
                            // the first query, when no table exists yet.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            this.IsLoading = true;
                            // The returned table goes through e.Result to the completed handler,
                            // which assigns it on the UI thread.
                            var result = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = result;
                        }
                        catch (Exception exp)
                        {
                            // If the query throws, e.Result is never set, so DataTable becomes
                            // null when the worker completes.
                            MessageBox.Show(exp.Message);
                        }
                    };
                    bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // The completed handler always clears IsLoading, whether the query
                        // succeeded or failed.
                        this.DataTable = (DataTable)e.Result;
                        this.IsLoading = false;
                    };
                    // Query returns as soon as the worker starts, before any rows arrive, so
                    // callers cannot rely on DataTable being filled on return.
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Fills only the filter fields. The list is not queried again until Query runs.
        /// </summary>
        public void Client()
        {
            var dialog = new ClientSelectWindow();
            var result = dialog.ShowDialog();
            if (true == result)
            {
                this.ClientId = dialog.ClientId;
                this.ClientName = dialog.ClientName;
            }
        }

        /// <summary>
        /// The editing view model's constructor has already run by the time Id is set, so the
        /// dialog opens as an empty form.
        /// </summary>
        public void Add()
        {
            try
            {
                var editWindon = new ReceiptEditingWindow();
                (editWindon.DataContext as ReceiptEditingViewModel).Id = null;
                // ShowDialog blocks until the editing window closes. It returns true only when a
                // save succeeded, because the editing view model sets DialogResult to true on
                // success; closing the window any other way gives false.
                var result = editWindon.ShowDialog();
                if (result == true)
                {
                    // Runs again with the current filters, so the new receipt appears if it
                    // matches them and is among the 100 highest Ids.
                    this.Query();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Editing needs a selected row. Without one, the user is asked to pick a row, and no
        /// window opens.
        /// </summary>
        public void Update()
        {
            int? id = null;
            // Row is null when nothing is selected in the grid, and then no window opens.
            if (this.Row != null)
            {
                 // The Id is assigned after the window and its view model are constructed, so
                 // the receipt is loaded by calling query() once the Id is set.
                 id = Converter.Convert<int?>(this.Row["ID"]);
                var editWindon = new ReceiptEditingWindow();
                (editWindon.DataContext as ReceiptEditingViewModel).Id = id;
                (editWindon.DataContext as ReceiptEditingViewModel).query();
                // The form already holds the loaded receipt when the window is shown, because
                // query() ran synchronously just above.
                var result = editWindon.ShowDialog();
                if (result == true)
                {
                    // The list is refreshed only after a successful save. A failed or cancelled
                    // edit leaves the current rows as they are.
                    this.Query();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
            

        }
    }
}
