/*
 * Drives a SKU search screen whose commands call Query, RemoveSelectedItem and KeepSelectedItem.
 * Query builds a parameterised select over t_sku, runs it on a BackgroundWorker, and either
 * replaces DataList or appends the next batch to it. The two selection methods trim DataList to
 * the unselected or the selected rows. A type "2" query builds on the row window left by the
 * previous query, so it expects a type "1" query to have run first. TotalCount is recomputed after
 * every change to DataList, and IsLoading brackets each background query.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Core.Proxy;
using Controls;
using Primary.Utils;

namespace Primary.ViewModels.OB
{
    /// <summary>
    /// Backs the SKU screen: searches t_sku joined to its storage item and client, loads results in
    /// batches of 5000, and lets the user keep or drop selected rows.
    /// </summary>
    class SkuManagementViewModel : NotificationObject
    {
        /// <summary>
        /// The command parameter becomes Query's type, so the view chooses between a fresh search
        /// ("1") and the next batch ("2").
        /// </summary>
        public DelegateCommand<String> QueryCommand { get; private set; }
        /// <summary>
        /// Both selection commands take no parameter and act on the IsSelected column of the rows
        /// already held in DataList.
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }


        private Int32? _status;
        public Int32? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// Only a type "1" query reads this value, and it becomes the first RowsStart.
        /// </summary>
        private Int32 _pageCount;

        public Int32 PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }
        /// <summary>
        /// Holds the row count of DataList after each load, remove or keep.
        /// </summary>
        private Int32 _totalCount;
        public Int32 TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        /// <summary>
        /// Set true inside the worker and false in the completed handler, so it is cleared even
        /// when the query fails.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private String _sku;
        public String SKU
        {
            get { return _sku; }
            set
            {
                _sku = value;
                RaisePropertyChanged("SKU");
            }
        }
        /// <summary>
        /// Starts as the localized waybill-number label.
        /// </summary>
        private String _waybillNumberOrBatch = Language.Get("Lang.WaybillNumber");
        private String _waybillNumberOrBatchText;
        public String WaybillNumberOrBatch
        {
            get { return _waybillNumberOrBatch; }
            set
            {
                _waybillNumberOrBatch = value;
                RaisePropertyChanged("WaybillNumberOrBatch");
            }
        }
        public String WaybillNumberOrBatchText
        {
            get { return _waybillNumberOrBatchText; }
            set
            {
                _waybillNumberOrBatchText = value;
                RaisePropertyChanged("WaybillNumberOrBatchText");
            }
        }
        private String _clientName;
        /// <summary>
        /// Replaced by a fresh search or by KeepSelectedItem, appended to by a next-batch query,
        /// and edited in place by RemoveSelectedItem.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }
        private DateTime? _beginDate;

        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }
        private DateTime? _endDate;

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }
        public SkuManagementViewModel()
        {
            // Each command calls the matching public method, so the view and code-behind share the
            // same behaviour.
            QueryCommand = new DelegateCommand<string>(Query);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
        }
        public void Query(String type)
        {
           
            try {
                List<object> parameters = new List<object>();
                // Each clause starts with "and" so that it can follow the fixed "where 1=1". When
                // SKU is blank, sqlWhere stays empty and every SKU in the row window is returned.
                String sqlWhere = "";
                // Codes are separated by any run of whitespace, including line breaks. Trimming
                // first stops Regex.Split from yielding empty codes at either end, so each code
                // gets exactly one placeholder. For example, "A1  B2\nC3" gives "i.code in
                // (?,?,?)" with three parameters. Substring(1) drops the leading comma.
                if (!String.IsNullOrWhiteSpace(SKU))
                {
                    String[] code = Regex.Split(SKU.Trim(), @"[\s]+");
                    string codeList = "";
                    foreach (String item in code)
                    {
                        // Parameters are bound by position, so values must be added in the same
                        // order as their placeholders.
                        parameters.Add(item);
                        codeList += ",?";
                    }
                    sqlWhere += String.Format("and i.code in ({0})", codeList.Substring(1));
                }
                // "1" restarts from PageCount with RowsEnd 0. "2" moves forward by 5000, and the
                // old RowsStart becomes RowsEnd.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    // With PageCount 5000, the first query passes 5000 and 0, the next passes
                    // 10000 and 5000, and the one after passes 15000 and 10000. A "2" before any
                    // "1" starts from whatever RowsStart already holds.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                // The left joins keep SKUs that have no storage item or client. Those columns come
                // back null.
                string sql = SqlUtils.ConvertSql(String.Format(@"
                                             
select t.id,
       t.storage_item_id,
       t.name,
       t.alias,
       t.cost,
       t.image1,
       t.image2,
       t.sale_url,
       t.style,
       t.pre_weight,
       t.pre_length,
       t.pre_width,
       t.pre_height,
       i.code,
       i.image,
       i.weight,
       i.length,
       i.width,
       i.height,
       i.summary,
       i.client_id,
       i.create_user,
       i.create_date,
       i.modify_user,
       i.modify_date,
       c.name cname,
       c.manager_name
  from t_sku t
  left join t_storage_item i
    on t.storage_item_id = i.id
  left join t_client c
    on i.client_id = c.id where 1=1 {0}", sqlWhere), PageArgument.RowsStart, PageArgument.RowsEnd);
                // If ConvertSql returns an empty string, no worker starts, and DataList and
                // IsLoading are left as they were.
                if (!String.IsNullOrEmpty(sql))
                {
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.DoWork +=
                    delegate (object sender, DoWorkEventArgs e)
                    {
                        // On failure e.Result stays null, so the completed handler adds no rows
                        // and only clears IsLoading.
                        try {
                            if (type == "1")
                            {
                                // DoWork runs off the UI thread, so the clear is sent to the
                                // dispatcher. Invoke waits for it, so the grid is emptied before
                                // the new query starts.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // The table goes back through e.Result, so DataList itself is only
                            // replaced or appended to in the completed handler.
                            DataTable dataTable = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show(exp.Message);
                        }
                    };
                    bgWorker.RunWorkerCompleted +=
                    delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        // RunWorkerCompleted runs on the thread that started the worker when that
                        // thread has a synchronization context, which here is the UI thread.
                        DataTable datatable = (DataTable)e.Result;
                        if (datatable != null)
                        {
                            // A "2" with no earlier results takes the batch as the whole list. Any
                            // type other than "1" or "2", when DataList already exists, adds
                            // nothing but still recounts.
                            if (type == "1" || DataList == null)
                            {
                                DataList = datatable;
                            }
                            else if (type == "2")
                            {
                                // Rows are copied through ItemArray because a row owned by the
                                // batch table cannot be added to DataList.
                                foreach (DataRow dr in datatable.Rows)
                                {
                                    // The values line up with DataList's columns because both
                                    // tables come from the same select list.
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }
                            // Counts loaded rows, not matches on the server.
                            TotalCount = DataList.Rows.Count;
                        }
                        IsLoading = false;
                    };
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (Exception exp)
            {
                // Catches failures raised before the worker starts, such as from
                // SqlUtils.ConvertSql. Failures inside the worker are caught in DoWork.
                MessageBox.Show(exp.Message);
            }
        }
        public void RemoveSelectedItem()
        {
            try
            {
                // DataList is null until the first query returns a table.
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Selected rows are snapshotted before removal so Rows is not changed while
                // enumerated. A non-boolean IsSelected makes bool.Parse throw before anything is
                // removed.
                var rowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow row in rowList)
                {
                    // Rows are removed from the same table, so no DataList change is raised; only
                    // TotalCount notifies.
                    DataList.Rows.Remove(row);
                }
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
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
                // IsSelected is parsed the same way as in RemoveSelectedItem. A null value turns
                // into an empty string and throws, which leaves DataList unchanged.
                var rowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable table = new DataTable();
                // Clone copies columns and constraints but no rows. Replacing DataList notifies
                // the bound view.
                table = DataList.Clone();
                foreach (DataRow row in rowList)
                {
                    // When no rows are selected, DataList becomes an empty table with the same
                    // columns, and TotalCount drops to 0.
                    table.Rows.Add(row.ItemArray);

                }
                DataList = table;
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

    }
}
