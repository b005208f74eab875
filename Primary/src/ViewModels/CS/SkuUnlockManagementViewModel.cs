/*
 * Drives a screen that lists locked SKUs, filters them, and unlocks or prunes the selected rows.
 * Query builds a positional-parameter filter from SKU, waybill or batch numbers, a date range and
 * Status. It then loads rows on a BackgroundWorker, either as a fresh list or appended to DataList
 * as a further page. Unlock posts each selected row's ID with status 2 and reloads from the first
 * page, while RemoveSelectedItem and KeepSelectedItem change DataList only on the client.
 * Selection is always read from an IsSelected column on each row, and TotalCount follows the rows
 * currently held.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels.CS
{
    class SkuUnlockManagementViewModel : NotificationObject
    {

        #region 属性

        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand UnlockCommand { get; private set; }
        public DelegateCommand NumberClickCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        
        private int? _status;
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }        
       
        private int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; this.RaisePropertyChanged("PageCount"); }
        }

        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }        
        
        private string _sku;
        public string SKU
        {
            get { return _sku; }
            set
            {
                _sku = value;
                RaisePropertyChanged("SKU");
            }
        }
        /// <summary>
        /// Starts as the waybill label and NumberClick swaps it with the batch label. Query
        /// compares it against those same localized strings to choose which column the number text
        /// filters.
        /// </summary>
        private string _waybillNumberOrBatch = (Language.Get("Lang.WaybillNumber"));
        public string WaybillNumberOrBatch
        {
            get { return _waybillNumberOrBatch; }
            set
            {
                _waybillNumberOrBatch = value;
                RaisePropertyChanged("WaybillNumberOrBatch");
            }
        }
        private string _waybillNumberOrBatchText;
        public string WaybillNumberOrBatchText
        {
            get { return _waybillNumberOrBatchText; }
            set
            {
                _waybillNumberOrBatchText = value;
                RaisePropertyChanged("WaybillNumberOrBatchText");
            }
        }        
        private string _clientName;
        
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
        #endregion


        #region 构造函数
        public SkuUnlockManagementViewModel()
        {
            NumberClickCommand = new DelegateCommand(NumberClick);
            UnlockCommand = new DelegateCommand(Unlock);
            QueryCommand = new DelegateCommand<string>(Query);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
        }
        #endregion

        #region 方法

        /// <summary>
        /// 单号和批次点击之间切换
        /// </summary>
        public void NumberClick()
        {
            // Only the two known labels toggle; any other text leaves the value unchanged.
            if (WaybillNumberOrBatch == Language.Get("Lang.WaybillNumber"))
            {
                WaybillNumberOrBatch = Language.Get("Lang.BatchNumber");
            }
            else if (WaybillNumberOrBatch == Language.Get("Lang.BatchNumber"))
            {
                WaybillNumberOrBatch = Language.Get("Lang.WaybillNumber");
            }
        }

        public void Unlock()
        {
            if (DataList == null)
                return;
            // Each row's IsSelected must read as True or False, otherwise bool.Parse throws, and
            // this lookup sits outside any try.
            List<DataRow> dataRowViewList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
            if (dataRowViewList == null || dataRowViewList.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                return;
            }
            string hint_ = null;
            foreach (var item in dataRowViewList)
            {
                // The try wraps a single row, so a failed request or exception is added to hint_
                // and the remaining rows are still sent.
                try
                {
                    // Status 2 is the value sent for unlocking. The list query shows any status
                    // other than 1 as unlocked.
                    string data_ = JsonConvert.SerializeObject(new { id = item["ID"], status = 2 });
                    var result = DataRequest.Post<int?>("/locking/update", data_);
                    if (result.Status != "success")
                        hint_ += result.Message;
                }
                catch (Exception ex) { hint_ += ex.Message; }
            }
            if (hint_ == null)
            {
                Toast.Show(Language.Get("Lang.UnlockingSucceeded"));
                // Reloads from the first page so the list shows the current lock state.
                Query("1");
            }
            else
            {
                MessageBox.Show(hint_);
                // The reload also runs after a partial failure, so rows that did unlock show their
                // new state.
                Query("1");
            }


        }
        /// <summary>
        /// 查询 
        /// </summary>
        /// <param name="type"></param>
        public void Query(string type)
        {
            try
            {
                // Values are added in the same order as the ? marks appear in sqlAdd: SKUs,
                // waybill or batch numbers, begin date, end date, then status, because
                // placeholders are bound by position.
                List<object> parameters = new List<object>();
                string sqlAdd = "";

                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // Trimming first keeps leading or trailing blanks from making empty tokens,
                    // and any run of spaces, tabs or newlines separates values.
                    string[] waybillNumberArray = Regex.Split(SKU.Trim(), @"[\s]+");
                    string s = "";
                    //将单号转换成字符的形式
                    foreach (var waybillNumber in waybillNumberArray)
                    {
                        parameters.Add(waybillNumber);
                        s += ",?";
                    }
                    // For two tokens s is ",?,?", and dropping the first character gives "?,?", so
                    // the clause becomes in (?,?).
                    sqlAdd += string.Format("and l.sku in ({0})", s.Substring(1));
                }
                if (!string.IsNullOrWhiteSpace(WaybillNumberOrBatchText))
                {
                    string[] waybillNumberArray = Regex.Split(WaybillNumberOrBatchText.Trim(), @"[\s]+");
                    string s = "";
                    //将单号转换成字符的形式
                    foreach (var waybillNumber in waybillNumberArray)
                    {
                        parameters.Add(waybillNumber);
                        s += ",?";
                    }
                    // The filtered column follows the label set by NumberClick, and the values
                    // were already added to parameters above.
                    if (WaybillNumberOrBatch == Language.Get("Lang.WaybillNumber"))
                    {
                        sqlAdd += string.Format("and o.tracking_number in ({0})", s.Substring(1));
                    }
                    else if (WaybillNumberOrBatch == Language.Get("Lang.BatchNumber"))
                    {
                        sqlAdd += string.Format("and p.batch in ({0})", s.Substring(1));
                    }
                }

                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture, e.g. "2024-05-06", for to_date
                    // with yyyy-MM-dd.
                    string beginDateString = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDateString);
                    // trunc drops the time part of create_date, so the whole begin day matches.
                    // The end clause below does the same, which makes both bounds inclusive.
                    sqlAdd += " and trunc(l.create_date)>=to_date(?,'yyyy-MM-dd')";

                }
                if (EndDate.HasValue)
                {
                    string endDateString = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDateString);
                    sqlAdd += " and trunc(l.create_date)<=to_date(?,'yyyy-MM-dd')";
                }
                // Status is bound as a number against l.status, and rows with status 1 are the
                // ones shown as locked.
                if (Status.HasValue)
                {
                    sqlAdd += string.Format(" AND l.status=?");
                    parameters.Add(Status);
                }

                #region 加载列表数据
                // Type "1" starts over with RowsStart set to PageCount and RowsEnd to 0, while
                // type "2" moves the window by 5000. For example, PageCount 5000 gives 5000/0
                // first and then 10000/5000 on load more; both values are passed to
                // SqlUtils.ConvertSql.
                if (type == "1")
                {//初始加载
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {//加载更多
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                string sql = SqlUtils.ConvertSql(string.Format(@"
                                               SELECT l.id,
                                                l.sku,
                                                l.create_user,
                                                l.create_date,
                                                l.modify_user,
                                                l.modify_date,
                                                decode(l.status, 1, '锁定', '解锁') status
                                           FROM t_locking_sku l where 1=1 {0}
                                          order by l.create_date desc
                                        ", sqlAdd), (int)PageArgument.RowsStart, (int)PageArgument.RowsEnd);
                // sql_ is only tested for emptiness; the statement sent to DataRequest.Query is
                // sql.
                string sql_ = string.Format(sql, sqlAdd);
                if (!string.IsNullOrEmpty(sql_))
                {
                    // DoWork runs off the UI thread. RunWorkerCompleted runs on the
                    // synchronization context captured by RunWorkerAsync, which is where DataList
                    // is replaced or extended.
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Only a fresh load clears the current rows, and it does so before the
                            // query runs, so the grid is empty while loading.
                            if (type == "1")
                            {
                                // Clearing runs on the UI thread, since the grid may be bound to
                                // this table.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            DataTable data_ = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                            // If the query throws, e.Result stays null, so the completed handler
                            // leaves DataList as it is and only clears IsLoading.
                            e.Result = data_;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable data_ = (DataTable)e.Result;
                        if (data_ != null)
                        {
                            // A load-more request with no table yet is handled like a first load.
                            if (type == "1" || DataList == null)
                                DataList = data_;
                            else if (type == "2")
                            {
                                foreach (DataRow dr in data_.Rows)
                                {
                                    // Rows are copied through ItemArray because a DataRow belongs
                                    // to a single table. The new page must have the same column
                                    // order as DataList.
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }
                            // TotalCount counts the rows held locally, not the number of matching
                            // rows on the server.
                            TotalCount = DataList.Rows.Count;
                        }
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 移除选中数据
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // The selection is copied into a list first, because removing from Rows while
                // enumerating the table would throw.
                List<DataRow> dataRowViewList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
                foreach (var item in dataRowViewList)
                {
                    DataList.Rows.Remove(item);
                }
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保留选中数据
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                List<DataRow> dataRowViewList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
                DataTable newDataList = new DataTable();
                // Clone copies the columns and constraints but no rows, and the selected rows'
                // values are then added. Assigning DataList raises the change notification so
                // bindings pick up the new table.
                newDataList = DataList.Clone();
                foreach (var item in dataRowViewList)
                {
                    newDataList.Rows.Add(item.ItemArray);
                }
                DataList = newDataList;
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void AddData()
        {
        }

        #endregion




    }
}
