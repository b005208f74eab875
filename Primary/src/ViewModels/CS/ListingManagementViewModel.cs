/*
 * Backs an inbound listing screen. Query turns the filter properties into an SQL condition with
 * positional ? parameters, fills a fixed template and runs it on a BackgroundWorker. A fresh
 * search (type "1") replaces the grid table, and loading more (type "2") appends copied rows. The
 * paging window lives in the shared Utils.PageArgument, so its RowsStart and RowsEnd carry over
 * from one call to the next. Remove and Keep trim the loaded DataList by its IsSelected column,
 * and each load, remove or keep resets TotalCount to the grid's row count. Details and Add open
 * ListingEditWindow modally, and Export hands the current rows to an export window.
 */
using Controls;
using Core.Proxy;
using Export;
using LineSetting;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Views.CS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// Lists inbound listings with their item count and filters by SKU, waybill, type, status,
    /// dates and numbers. Paging and trimming work as in the return screen.
    /// </summary>
    class ListingManagementViewModel : NotificationObject
    {
        /// <summary>
        /// The count subquery in this template has no ? placeholders, so the positional parameter
        /// list only has to match the filter conditions inserted into it.
        /// </summary>
        private string BaseSql;

        #region 属性
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand LoadedCommand { get; private set; }
        public DelegateCommand DetailsCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        /// <summary>
        /// Details reads the ID column of this row; while it is null, Details does nothing.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Set from DataList.Rows.Count after each load, remove or keep, so it counts the rows in
        /// the grid, not every match in the database.
        /// </summary>
        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        /// <summary>
        /// Turned on inside the worker and off in the completion handler, which runs whether or not
        /// the fetch succeeded.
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

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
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

        private string _waybillNumber;
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }

        private int? _status;
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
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

        /// <summary>
        /// A fresh search uses this as RowsStart and resets RowsEnd to 0.
        /// </summary>
        private int _pageCount;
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

        public ListingManagementViewModel()
        {
            QueryCommand = new DelegateCommand<string>(Query);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            AddCommand = new DelegateCommand(Add);
            DetailsCommand = new DelegateCommand(Details);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);

            // {0} takes the built conditions; quantity is the number of item rows for each
            // listing.
            BaseSql = @"SELECT t.*,
                                           (SELECT count(1)
                                              FROM t_inbound_list_item i
                                             where i.inbound_list_id = t.id) quantity
                                      FROM t_inbound_list t where 1=1 {0} order by t.create_date";
        }

        /// <summary>
        /// Opens the edit window in Details mode for the selected row and blocks until it closes;
        /// the ID goes through Converter.Convert to int?.
        /// </summary>
        public void Details()
        {
            if (Row == null)
            {
                return;
            }

            ListingEditWindow view = new ListingEditWindow();
            (view.DataContext as ListingEditViewModel).ID = Converter.Convert<int?>(Row["ID"]);
            (view.DataContext as ListingEditViewModel).Types = "Details";
            view.ShowDialog();
        }

        /// <summary>
        /// Opens the same window in Add mode with no ID set.
        /// </summary>
        public void Add()
        {
            ListingEditWindow view = new ListingEditWindow();
            (view.DataContext as ListingEditViewModel).Types = "Add";
            view.ShowDialog();
        }

        /// <summary>
        /// 查找按钮，具体逻辑
        /// </summary>
        public void Query(string type)
        {
            // This catch reports exceptions raised while the conditions and SQL are built; errors
            // inside the worker are caught separately in DoWork.
            try
            {
                // Values are added in the same order as their ? marks appear in condithion: SKU,
                // waybill, type, status, begin, end, then numbers. Moving a block means moving
                // both its text and its Add.
                List<object> sqlParameters = new List<object>();
                string condithion = "";

                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // SKUs and waybill numbers can be separated by any whitespace; these lists are
                    // not split into groups of 1000 the way Number is.
                    string[] sku = Regex.Split(SKU.Trim(), "[\\s]+");
                    string str = "";
                    foreach (var item in sku)
                    {
                        // Matches listings that have at least one item with any of the SKUs; for
                        // example "A1  B2" gives i.sku in (?,?) with the parameters A1 and B2.
                        sqlParameters.Add(item);
                        str += ",?";
                    };
                    // Substring(1) removes the leading comma; the outer check ensures there is at
                    // least one token.
                    condithion += string.Format("and t.id in (SELECT i.inbound_list_id FROM t_inbound_list_item i where i.sku  in ({0})) ", str.Substring(1));
                }

                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    string[] waybillNumber = Regex.Split(WaybillNumber.Trim(), "[\\s]+");
                    string str = "";
                    foreach (var item in waybillNumber)
                    {
                        sqlParameters.Add(item);
                        str += ",?";
                    };
                    // No trailing space follows this clause, so the filters appended after it
                    // begin with their own space.
                    condithion += string.Format("and t.inbound_number in ({0})", str.Substring(1));
                }


                // Type is compared as text, with no trimming.
                if (!string.IsNullOrWhiteSpace(Type))
                {
                    sqlParameters.Add(Type);
                    condithion += " and t.type = ?";
                }

                if (Status.HasValue)
                {
                    sqlParameters.Add(Status);
                    condithion += " and t.Status = ?";
                }

                if (BeginDate.HasValue)
                {
                    string beginTime = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(beginTime);
                    // Both bounds are inclusive whole days because create_date is truncated before
                    // comparing; BeginDate and EndDate on the same day select every listing
                    // created that day.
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
                    // For example "ab\n\n cd \r\n" splits into "ab", "", " cd \r" and "", which
                    // leaves ab and cd after trimming and skipping blanks. The whitespace check
                    // above ensures at least one entry, so the IN condition is never empty.
                    string[] numberstring = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);

                    foreach (string key in numberstring)
                    {
                        if (!key.ToString().Trim().Equals(""))
                        {
                            string number = key.ToString().Trim();
                            ordernumber.Add(number);

                        }
                    }
                    // Number filters on the waybill column here, not on the tracking number.
                    condithion += string.Format("and ({0}) ", BuildInCondition(ordernumber, "t.WAYBILL_NUMBER", sqlParameters));
                }


                // type "1" restarts the window from PageCount. A type other than "1" or "2" leaves
                // the window exactly as the previous query set it.
                if (type == "1")
                {
                    Utils.PageArgument.RowsStart = PageCount;
                    Utils.PageArgument.RowsEnd = 0;
                }
                // For example RowsStart 5000 and RowsEnd 0 become RowsStart 10000 and RowsEnd
                // 5000.
                if (type == "2")
                {
                    Utils.PageArgument.RowsEnd = Utils.PageArgument.RowsStart;
                    Utils.PageArgument.RowsStart += 5000;
                }

                // The class keeps the template unchanged; each query formats a new string from it.
                string querySql = string.Format(BaseSql, condithion);
                // The query runs only if ConvertSql returns non-empty text; otherwise Query ends
                // without a message.
                string sql = Utils.SqlUtils.ConvertSql(querySql, Utils.PageArgument.RowsStart, Utils.PageArgument.RowsEnd);


                //异步执行
                if (!string.IsNullOrEmpty(sql))
                {
                    // The database call runs off the UI thread; the completion handler, which
                    // updates DataList, is raised after the work finishes.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // Dispatcher.Invoke waits for the clear on the UI thread, so the
                                // old rows are gone before the query starts. Clear keeps the
                                // columns of the table the grid is bound to.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // If this throws, the catch shows the message and e.Result stays null.
                            // The completion handler then leaves DataList as it is (already
                            // cleared on a fresh search) and only resets IsLoading.
                            DataTable dataList = Core.Proxy.DataRequest.Query(sql, sqlParameters.ToArray(), Utils.DataColumnUtils.IsSelectedDefaultFalse);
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
                            if (type == "1")
                            {
                                DataList = dataList;
                            }
                            if (type == "2")
                            {
                                // When no table exists yet, a column-only Clone is made so the
                                // rows below can still be added by value, because a DataRow cannot
                                // belong to two tables.
                                DataList = DataList ?? dataList.Clone();
                                foreach (DataRow dr in dataList.Rows)
                                {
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
        /// Same 1000-item split for Oracle IN lists, keeping the parameter order matched to the
        /// placeholders.
        /// </summary>
        private static string BuildInCondition(List<string> values, string column, List<object> parameters)
        {
            List<string> parts = new List<string>();
            // For 2500 values i takes 0, 1000 and 2000, and the last chunk holds 500; an empty
            // list gives an empty string.
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                parameters.AddRange(chunk);
                // Each chunk's values are appended just before the next chunk's, so across the
                // OR-joined groups the n-th ? still lines up with the n-th parameter.
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
            }
            return string.Join(" or ", parts);
        }

        /// <summary>
        /// Changes only the loaded rows; nothing is written to the database. With no rows selected
        /// nothing is removed and TotalCount keeps its value.
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The selection is copied first so rows can be removed without breaking the
                // enumeration; a missing or non-boolean IsSelected throws, which is caught below.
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
            // TYPE and STATUS are turned into display text through the OrderInSortingTypes and
            // OrderInSortingStatus resources; the other columns are exported as stored.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUMBER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Types"), "TYPE", (object value) => { return Utils.ResourceUtils.Enum("OrderInSortingTypes", value); }));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", (object value) => { return Utils.ResourceUtils.Status("OrderInSortingStatus", value); }));
            Controls.ExportWindow view = new Controls.ExportWindow();
            (view.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (view.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (view.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.SignInOrder");
            // Show is non-modal, so the method returns as soon as the export window opens.
            view.Show();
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

                // The selection is read before the table is replaced. A missing or non-boolean
                // IsSelected value throws here, and the catch reports it with DataList unchanged.
                List<DataRow> dlist = (
                   from i in DataList.AsEnumerable()
                   where bool.Parse(i["IsSelected"].ToString())
                   select i).ToList();

                DataTable dt = new DataTable("Table1");
                // Clone copies the columns only; the selected values are copied in and then
                // replace the grid's table.
                dt = DataList.Clone();

                foreach (DataRow dataRow in dlist)
                {
                    dt.Rows.Add(dataRow.ItemArray);
                }
                // Assigning a new table raises the DataList change notice. With nothing selected
                // the grid ends up empty but keeps its columns.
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
