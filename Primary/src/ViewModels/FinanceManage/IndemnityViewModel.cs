/*
 * Loads compensation records into a finance grid, filtered by client name, waybill numbers and a
 * creation date range, and lets the user trim the loaded rows. Query turns the filled-in criteria
 * into a parameterized SQL filter and adds paging bounds from the static PageArgument. It runs the
 * query on a BackgroundWorker, then replaces or extends DataList and recomputes the row count and
 * the amount total. A confirmed Add dialog reloads from the first page, and a confirmed client
 * pick fills ClientId and ClientName for the next query. RemoveSelectedItem and KeepSelectedItem
 * filter DataList by its IsSelected column and refresh the totals.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.Commands;
using Primary.Views.WIN;
using Export;
using Primary.Utils;
using Microsoft.Win32;
using System.Windows.Threading;
using Primary.Views;
using Newtonsoft.Json;

namespace Primary.ViewModels.FinanceManage
{
    class IndemnityViewModel : NotificationObject
    {
        /// <summary>
        /// Takes "1" for a fresh load or "2" for the next block, as read by Query.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand AddDataCommand { get; private set; }
        private int _pageCount;
        public int PageCount
        {
            get { return this._pageCount; }
            set { this._pageCount = value; this.RaisePropertyChanged("PageCount"); }
        }
        private int _totalCount;
        public int TotalCount
        {
            get { return this._totalCount; }
            set { this._totalCount = value; this.RaisePropertyChanged("TotalCount"); }
        }
        private string _totalFee = "0";
        public string TotalFee
        {
            get { return this._totalFee; }
            set { this._totalFee = value; this.RaisePropertyChanged("TotalFee"); }
        }
        private string _totalWeight = "0";
        public string TotalWeight
        {
            get { return this._totalWeight; }
            set { this._totalWeight = value; this.RaisePropertyChanged("totalWeight"); }
        }
        private bool _isLoading;
        public bool IsLoading
        {
            get { return this._isLoading; }
            set { this._isLoading = value; this.RaisePropertyChanged("IsLoading"); }
        }
        private string _waybillNumber;
        public string WaybillNumber
        {
            get { return this._waybillNumber; }
            set { this._waybillNumber = value; this.RaisePropertyChanged("WaybillNumber"); }
        }
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return this._dataList; }
            set { this._dataList = value; this.RaisePropertyChanged("DataList"); }
        }
        private int? _clientId;
        public int? ClientId
        {
            get { return this._clientId; }
            set { this._clientId = value; this.RaisePropertyChanged("ClientId"); }
        }
        private int? _billNumber;
        public int? BillNumber
        {
            get { return this._billNumber; }
            set { this._billNumber = value; this.RaisePropertyChanged("BillNumber"); }
        }
        private string _clientName;
        public string ClientName
        {
            get { return this._clientName; }
            set { this._clientName = value; this.RaisePropertyChanged("ClientName"); }
        }
        private DateTime? _beginDate;
        public DateTime? BeginDate
        {
            get { return this._beginDate; }
            set { this._beginDate = value; this.RaisePropertyChanged("BeginDate"); }
        }
        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get { return this._endDate; }
            set { this._endDate = value; this.RaisePropertyChanged("EndDate"); }
        }
        private Visibility _menuVisible;
        public Visibility MenuVisible
        {
            get { return this._menuVisible; }
            set { this._menuVisible = value; this.RaisePropertyChanged("MenuVisible"); }
        }

        public IndemnityViewModel()
        {
            AddCommand = new DelegateCommand(Add);
            QueryCommand = new DelegateCommand<string>(Query);
            ClientCommand = new DelegateCommand(Client);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            AddDataCommand = new DelegateCommand(AddData);
        }

        /// <summary>
        /// For type "1", Query clears DataList and replaces it with the result. For "2", it appends
        /// the result to the existing rows. Any other value reuses the current bounds and, when
        /// DataList already exists, only recomputes the totals from it.
        /// </summary>
        public void Query(string type)
        {
            try
            {
                // Placeholders are positional, so every clause below must add its value to
                // parameters in the same order that its ? appears in filter. Both grow together,
                // clause by clause.
                List<object> parameters = new List<object>();
                string filter = "";
                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameters.Add(ClientName.ToString());
                    filter += @" and c.name = ?";
                }
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // Trim runs first so Split yields no empty leading or trailing piece. For "A1
                    // B2\nC3", the pieces are A1, B2 and C3, so filterNum is ",?,?,?" and
                    // Substring(1) drops the leading comma to give "in (?,?,?)". The whitespace
                    // check above ensures at least one piece.
                    string[] sNum = Regex.Split(WaybillNumber.Trim(), @"[\s]+");
                    string filterNum = "";
                    foreach (string num in sNum)
                    {
                        parameters.Add(num);
                        filterNum += ",?";
                    }
                    filter += string.Format("and t.waybill_num in ({0})", filterNum.Substring(1));
                }
                if (BeginDate != null)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date
                    // 'yyyy-MM-dd'.
                    string beginDate = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDate);
                    filter += @" and trunc(t .create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate != null)
                {
                    // Both bounds compare against create_date truncated to the day, so records
                    // created at any time on EndDate still match.
                    string endDate = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDate);
                    filter += @" and trunc(t .create_date)<=to_date(?,'yyyy-MM-dd')";
                }
                // PageCount seeds the first bound, and each "2" call shifts the window by 5000.
                // For example, PageCount 5000 gives (5000, 0), then (10000, 5000), then (15000,
                // 10000). Because the bounds are static, every instance of this view model shares
                // and moves the same window.
                if (type == "1")
                {
                    PageArgument.RowsStart = this.PageCount;
                    PageArgument.RowsEnd = 0;

                }
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;

                }
                string sql = SqlUtils.ConvertSql(string.Format(@"
                                               select c.name,
                                               t.waybill_num,
                                               t.amount,
                                               t.create_user,
                                               t.create_date,
                                               t.modify_user,
                                               t.modify_date,
                                               t.memo,
                                               t.type,
                                               o.insurance,
                                               m.name        expressname,
                                               o.create_date ordertime
                                          from T_COMPENSATION t, t_sendout_order o, t_client c, t_express_model m
                                         where t.waybill_num = o.waybill_num(+)
                                           and t.client_id = c.id
                                           and o.model_code = m.code(+) {0}
                                         order by t.create_date desc", filter), PageArgument.RowsStart, PageArgument.RowsEnd);
                // If ConvertSql returns an empty string, the load is skipped and IsLoading is left
                // as it was.
                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // This clear runs on the UI thread, since the table is bound to the
                            // view.
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            this.IsLoading = true;
                            // This call blocks on the worker thread. The closure captures the
                            // parameter list, which becomes an array in placeholder order.
                            DataTable data = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            // On failure, the message box is shown from the worker thread and
                            // e.Result stays null. The completion handler then skips the table
                            // update and only clears IsLoading.
                            MessageBox.Show(ex.Message);
                        }

                    };
                    // RunWorkerCompleted is raised on the synchronization context of the thread
                    // that called RunWorkerAsync, which is the UI thread when a command starts it.
                    // This is why DataList can be replaced or extended here without the
                    // dispatcher.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // 获取结果
                        DataTable dt = (DataTable)e.Result;
                        if (dt != null)
                        {
                            if (type=="1" || DataList == null)
                            {
                                DataList = dt;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    // ItemArray copies values by position, so appending relies on
                                    // dt having DataList's columns in the same order. That holds
                                    // because both tables come from the same SELECT.
                                    DataList.Rows.Add(row.ItemArray);
                                }
                            }
                          
                            TotalCount = DataList.Rows.Count;
                            // The filter "true" matches every row. On an empty table, Compute
                            // returns DBNull, so TotalFee becomes an empty string rather than 0.
                            TotalFee = DataList.Compute("sum(amount)", "true").ToString();
                        }
                        this.IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only a dialog closed with a true result triggers a reload. The reload uses type "1", so
        /// it resets paging and replaces DataList.
        /// </summary>
        public void Add()
        {
            IndemnityWindow indemnityWindow = new IndemnityWindow(); 
            if (indemnityWindow.ShowDialog() == true)
            {
                Query("1");
            }


        }
        /// <summary>
        /// The picked values are stored only when the dialog returns true. Query filters by
        /// ClientName, not ClientId.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            if (clientSelectWindow.ShowDialog() == true)
            {
                this.ClientId = clientSelectWindow.ClientId;
                this.ClientName = clientSelectWindow.ClientName;
            }
        }
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                // ToList collects the selected rows before any removal, because removing rows from
                // the live table during enumeration would break the loop. bool.Parse needs each
                // IsSelected value to read as True or False; a DBNull cell throws and ends up in
                // the catch below.
                foreach (DataRow row in DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList())
                {
                    DataList.Rows.Remove(row);
                }
                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(amount)", "true").ToString();
                // scale_weight is not among the selected columns, so the weight total is only
                // computed when the column is present.
                if (DataList.Columns.Contains("scale_weight"))
                    TotalWeight = DataList.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                List<DataRow> rowsToKeep = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

                // Clone copies only the schema, so the new table starts empty with DataList's
                // columns and then receives copies of the selected rows. Assigning it to DataList
                // raises the change notification, whereas RemoveSelectedItem edits the bound table
                // in place.
                DataTable newTable = new DataTable();
                newTable = DataList.Clone();
                foreach (var row in rowsToKeep)
                {
                    newTable.Rows.Add(row.ItemArray);
                }
                DataList = newTable;
                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(amount)", "true").ToString();
                if (DataList.Columns.Contains("scale_weight"))
                    TotalWeight = DataList.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void AddData()
        {
         
        }



    }
    /// <summary>
    /// Holds static bounds shared by every Query call in the process. Query writes them and passes
    /// them to SqlUtils.ConvertSql.
    /// </summary>
    public class PageArgument
    {
        public static int RowsStart { get; set; }
        public static int RowsEnd { get; set; }
    }
}
