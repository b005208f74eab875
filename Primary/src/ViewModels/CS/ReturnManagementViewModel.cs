/*
 * Backs a return-list search screen. Query turns the optional filters (status, callback flag, date
 * range and tracking numbers) into a parameterized SQL query over t_return_list joined to
 * t_out_order. It loads the result into DataList on a BackgroundWorker, while IsLoading and
 * TotalCount track the load and the row count. Loads use a row window held in Utils.PageArgument,
 * so a type "2" call appends the next rows to what a type "1" call loaded. RemoveSelectedItem and
 * KeepSelectedItem trim DataList by each row's IsSelected value. Export hands the rows left over,
 * with labelled columns, to an export window.
 */
using Controls;
using Core.Proxy;
using Export;
using LineSetting;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels.CS
{
    class ReturnManagementViewModel : NotificationObject
    {
        #region 属性
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        

        private int _totalCount;
        /// <summary>
        /// Counts the rows now in DataList after each load, append or removal; it is not a total
        /// from the server.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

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

        private DataTable _dataList;
        /// <summary>
        /// Rows bound to the grid; Query replaces or extends it and the selection commands trim or
        /// rebuild it. Each row needs an IsSelected value that bool.Parse accepts.
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        private int? _status;
        /// <summary>
        /// Optional filters: a null value leaves that criterion out of the WHERE clause.
        /// </summary>
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public int? _isCallBack;
        public int? IsCallBack
        {
            get { return _isCallBack; }
            set
            {
                _isCallBack = value;
                RaisePropertyChanged("IsCallBack");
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

        private string _number;
        /// <summary>
        /// Holds one tracking number per line; blank lines are ignored.
        /// </summary>
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                RaisePropertyChanged("Number");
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

        private int _pageCount;
        /// <summary>
        /// Window size for a fresh query; a type "1" call copies it into
        /// Utils.PageArgument.RowsStart.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }


        #endregion 属性

        public ReturnManagementViewModel()
        {
            QueryCommand = new DelegateCommand<string>(Query);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            ExportCommand = new DelegateCommand(Export);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
        }

        /// <summary>
        /// 查找按钮，具体逻辑
        /// </summary>
        public void Query(string type)
        {
            try
            {
                // Parameters are positional: each is added in the same order as its ? placeholder
                // in condithion, so moving a block without its Add would mismatch every later
                // value.
                List<object> sqlParameters = new List<object>();
                string condithion = "";
                if (Status.HasValue)
                {
                    sqlParameters.Add(Status);
                    condithion += " and t.Status = ?";
                }


                if (IsCallBack.HasValue)
                {
                    sqlParameters.Add(IsCallBack);
                    condithion += " and t.IS_CALLBACK = ?";
                }

                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date's
                    // 'yyyy-MM-dd' mask.
                    string beginTime = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(beginTime);
                    // trunc drops the time of day, so both bounds compare whole days and are
                    // inclusive; a row created late on the EndDate day still matches.
                    condithion += " and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    string endTime = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(endTime);
                    condithion += " and trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
                }

                //多运单号
                List<string> ordernumber = new List<string>();
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Splits only on "\n"; the Trim below removes the "\r" left by Windows line
                    // endings.
                    string[] numberstring = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);

                    foreach (string key in numberstring)
                    {
                        if (!key.ToString().Trim().Equals(""))
                        {
                            string number = key.ToString().Trim();
                            ordernumber.Add(number);
                        }
                    }
                    // Tracking numbers go in as parameters, and only ? placeholders enter the SQL
                    // text.
                    condithion += string.Format("and ({0}) ", BuildInCondition(ordernumber, "t.TRACKING_NUMBER", sqlParameters));
                }


                if (type == "1")
                {
                    // A fresh query restarts the window; with PageCount 5000, RowsStart becomes
                    // 5000 and RowsEnd becomes 0.
                    Utils.PageArgument.RowsStart = PageCount;
                    Utils.PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    // Continuing moves the window by 5000 rows: RowsStart 5000 gives RowsEnd 5000
                    // and RowsStart 10000. Utils.PageArgument is shared, so this builds on the
                    // previous call's values.
                    Utils.PageArgument.RowsEnd = Utils.PageArgument.RowsStart;
                    Utils.PageArgument.RowsStart += 5000;
                }

                string BaseSql = string.Format(@"
                                        SELECT t.*, o.status orderstatus
                                                  FROM t_return_list t
                                                  left join t_out_order o
                                                    on t.tracking_number = o.tracking_number
                                              where 1=1 {0} order by t.create_date desc", condithion);
                // The window bounds go to Utils.SqlUtils.ConvertSql with the base query, which
                // sorts newest first; an empty result string skips the load.
                string sql = Utils.SqlUtils.ConvertSql(BaseSql, Utils.PageArgument.RowsStart, Utils.PageArgument.RowsEnd);


                //异步执行
                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // DataList is bound to the UI, so it is cleared through the
                                // dispatcher instead of from the worker thread.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            DataTable dataList = Core.Proxy.DataRequest.Query(sql, sqlParameters.ToArray(), Utils.DataColumnUtils.IsSelectedDefaultFalse);
                            // A query failure is shown by the catch and leaves e.Result null, so
                            // the completed handler skips the update but still clears IsLoading.
                            e.Result = dataList;
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };

                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable dataList = (DataTable)e.Result;

                        if (dataList != null)
                        {
                            // Type "1" replaces the grid, while type "2" appends, or adopts the
                            // rows when nothing is loaded yet; other type values run the query but
                            // keep none of its rows.
                            if (type == "1")
                            {
                                DataList = dataList;
                            }
                            if (type == "2" && DataList == null)
                            {
                                DataList = dataList;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow dr in dataList.Rows)
                                {
                                    // ItemArray copies the values into a new row of DataList,
                                    // because a DataRow can belong to only one table.
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }
                            TotalCount = DataList.Rows.Count;
                        }
                        IsLoading = false;
                    };

                    worker.RunWorkerAsync();
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds an OR of IN lists with at most 1000 placeholders each, Oracle's list limit, and
        /// adds the values to parameters in matching order. For example, 2500 values give lists of
        /// 1000, 1000 and 500 joined by or. The caller wraps the result in parentheses so the or
        /// stays inside its and.
        /// </summary>
        private static string BuildInCondition(List<string> values, string column, List<object> parameters)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                parameters.AddRange(chunk);
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
            }
            return string.Join(" or ", parts);
        }

        public void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // ToList takes a snapshot of the selected rows first, because removing rows while
                // enumerating the table would break the loop. A missing or non-boolean IsSelected
                // value throws, and the catch reports it.
                foreach (DataRow dataRow in (
                    from i in DataList.AsEnumerable()
                    where bool.Parse(i["IsSelected"].ToString())
                    select i).ToList())
                {
                    DataList.Rows.Remove(dataRow);
                }
                TotalCount = DataList.Rows.Count;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void Export()
        {
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "TRACKING_NUMBER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.position"), "LOCATION"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OPERATOR"), "OPERATOR"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "Memo"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WMS_ORDER_SN"), "WMS_ORDER_SN"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            // The last three columns turn stored codes into display text through
            // Utils.ResourceUtils lookups.
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value => Utils.ResourceUtils.Status("OrderInSortingStatus", value)));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OrderStatus"), "ORDERSTATUS", value => Utils.ResourceUtils.Status("OutOrderStatus", value)));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IS_CALLBACK"), "IS_CALLBACK", value => Utils.ResourceUtils.Enum("IsCallBack", value)));
            // The export window gets the current DataList, including earlier remove or keep
            // actions, and Show opens it without blocking this screen.
            Controls.ExportWindow obj = new Controls.ExportWindow();
            (obj.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (obj.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (obj.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.ReturnManagement");
            obj.Show();
        }

        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                List<DataRow> dlist = (
                   from i in DataList.AsEnumerable()
                   where bool.Parse(i["IsSelected"].ToString())
                   select i).ToList();

                DataTable dt = new DataTable("Table1");
                // Clone copies the columns but no rows, which gives an empty table of the same
                // shape for the kept rows.
                dt = DataList.Clone();

                foreach (DataRow dataRow in dlist)
                {
                    dt.Rows.Add(dataRow.ItemArray);
                }
                // Assigning a new table raises DataList's change notice, so the grid rebinds to
                // the kept rows.
                DataList = dt;

                TotalCount = DataList.Rows.Count;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
