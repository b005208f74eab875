/*
 * Searches T_IN_ORDER_SORTING rows, holds the result in a DataTable for a WPF view, and lets the
 * user trim, page through and export it. Query builds a filtered SQL string with positional "?"
 * parameters from the filter properties, runs it on a BackgroundWorker, then either replaces
 * DataList or appends to it. RemoveSelectedItem and KeepSelectedItem filter the loaded rows by
 * their "IsSelected" column, and Export hands DataList to an export window. Paging state lives on
 * PageArgument and persists between calls, so a "2" query continues from the window set by the
 * previous query.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Controls;
using Controls.ViewModels;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// Each filter property raises PropertyChanged so the view can bind to it; DataList, TotalCount
    /// and IsLoading are the outputs the view reads.
    /// </summary>
    class SignInOrderViewModel : NotificationObject
    {
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        private Int32 _totalCount;
        public Int32 TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }
        private Boolean _isLoading;
        public Boolean IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Either replaced wholesale or appended to by Query; when the setter runs, the view is
        /// told to rebind to the new table.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }
        /// <summary>
        /// Filters on the t.type column; this is separate from the type argument of Query, which
        /// only controls paging.
        /// </summary>
        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                this.RaisePropertyChanged("Type");
            }
        }

        private Int32? _status;  //运单状态
        public Int32? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }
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

        private string _number;  //运单号
        /// <summary>
        /// Holds any number of waybill numbers, one per line; Query splits on line feeds and trims
        /// each, so blank lines and trailing carriage returns are ignored.
        /// </summary>
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.RaisePropertyChanged("Number");
            }
        }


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
        /// Becomes PageArgument.RowsStart on a "1" query, so it sets the size of the first batch.
        /// </summary>
        private int _pageCount;
        /// <summary>
        /// 页数
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }
        /// <summary>
        /// QueryCommand passes its command parameter straight to Query, where "1" starts a new
        /// search and "2" loads the next 5000 rows.
        /// </summary>
        public SignInOrderViewModel()
        {
            QueryCommand = new DelegateCommand<string>(Query);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            ExportCommand = new DelegateCommand(Export);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
        }

        /// <summary>
        /// A type other than "1" or "2" reuses the current PageArgument window unchanged and, if
        /// DataList already exists, leaves it as it is.
        /// </summary>
        public void Query(String type)
        {
            try
            {
                // Placeholders are positional, so values must be added in exactly the order their
                // "?" appears in sql1.
                var sqlParameters = new List<Object>();
                string sql1 = "";
                if (!string.IsNullOrWhiteSpace(Type))
                {
                    sqlParameters.Add(Type);
                    sql1 += " and t.type = ?";
                }
                if (Status.HasValue)
                {
                    sqlParameters.Add(Status);
                    sql1 += " and t.Status = ?";
                }
                // An empty Type, a null Status or a null date adds no clause, so with every filter
                // empty the query returns all rows in the window.
                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date's
                    // 'yyyy-MM-dd' mask.
                    var value = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(value);
                    sql1 += " and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    var value1 = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(value1);

                    sql1 += " and trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
                }

                // For example, "A1\r\n\r\nB2" yields ["A1", "B2"]: the empty middle line is
                // dropped, and Trim removes the "\r".
                var numbers = new List<string>();
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    foreach (var item in Regex.Split(Number, "\n", RegexOptions.IgnoreCase))
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            var modifiyOddNumbers = item.ToString().Trim();
                            numbers.Add(modifiyOddNumbers);
                        }

                    }
                    var inClauses = new List<string>();
                    // Splits the numbers into IN lists of at most 1000 items, the cap Oracle puts
                    // on a single list, joined with OR. For example, 2500 numbers give lists of
                    // 1000, 1000 and 500 with 2500 parameters added in the same order.
                    for (int i = 0; i < numbers.Count; i += 1000)
                    {
                        var chunk = numbers.Skip(i).Take(1000).ToList();
                        sqlParameters.AddRange(chunk);
                        inClauses.Add("t.WAYBILL_NUMBER in (" + String.Join(",", chunk.Select(n => "?")) + ")");
                    }
                    sql1 += String.Format("and ({0}) ", String.Join(" or ", inClauses));
                }
                // For example, with PageCount 5000, a "1" query sets RowsStart 5000 and RowsEnd 0.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                // Shifts the window forward by 5000 from wherever the last query left it: after
                // the example above, RowsEnd becomes 5000 and RowsStart 10000.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // If the converted SQL is null or empty, nothing runs and IsLoading is left
                // unchanged.
                var sql = SqlUtils.ConvertSql(
                        $@"
                                         select * from T_IN_ORDER_SORTING t
                                              where 1=1 {sql1} order by t.create_date desc"
                    , PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!String.IsNullOrEmpty(sql))
                {
                    // Runs the query off the UI thread. The completed handler runs after DoWork,
                    // so DataList is only replaced or extended there.
                    var backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // The clear is marshalled to the UI thread because DataList is
                                // bound to the view; a new search empties the grid before the
                                // fresh rows arrive.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }                            
                            IsLoading = true;
                            DataTable dataList = DataRequest.Query(sql, sqlParameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataList;
                        }
                        catch (Exception ex)
                        {
                            // On failure e.Result is never set, so the completed handler sees
                            // null, leaves DataList as it was and only clears IsLoading.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        var result = (DataTable)e.Result;
                        if (result != null)
                        {
                            // A "2" query with no table loaded yet falls back to replacing, so the
                            // append branch always has a table to add to.
                            if (type == "1" || DataList == null)
                            {
                                DataList = result;                
                            }
                            else if (type == "2")
                            {
                                // Rows are copied by ItemArray because a DataRow cannot belong to
                                // two tables; this relies on both tables having the same column
                                // order.
                                foreach (DataRow dr in result.Rows)
                                {
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }
                            // TotalCount counts the rows held in memory, not the matching rows in
                            // the database.
                            TotalCount = DataList.Rows.Count;
                        }
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Removes the rows flagged in "IsSelected" in place. A value that Boolean.Parse rejects,
        /// such as an empty cell, throws, and the message box shows the error.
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
                // ToList materialises the selection before any removal, because removing rows
                // while enumerating the table would break the enumeration.
                foreach (var dataRow in DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList())
                {
                    DataList.Rows.Remove(dataRow);
                }
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Each column pairs a localized header with a DataList column name. DataList is passed as
        /// it stands, including any rows trimmed by the selection commands.
        /// </summary>
        public void Export()
        {
            var cols = new List<ExcelGridTextColumn>();
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUMBER"));
            // TYPE and STATUS cells go through converters so the export shows resource text
            // instead of the raw stored codes.
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.Types"), "TYPE", (value) =>
            {
                return ResourceUtils.Enum("OrderInSortingTypes", value);
            }));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", (value) =>
            {
                return ResourceUtils.Status("OrderInSortingStatus", value);
            }));
            // The export view model is configured after construction, before Show, so the window
            // has its source, columns and name once it appears.
            ExportWindow window = new ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = DataList;
            (window.DataContext as ExportViewModel).Columns = cols;
            (window.DataContext as ExportViewModel).Name = Language.Get("Lang.SignInOrder");
            window.Show();
        }
        /// <summary>
        /// Builds a new table holding only the selected rows instead of deleting the others.
        /// Replacing DataList through its setter makes the view rebind.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var dataRows = DataList.AsEnumerable().Where(o => Boolean.Parse(o["IsSelected"].ToString())).ToList();
                var ds = new DataTable();
                // Clone copies the schema, including the IsSelected column, but no rows, so only
                // the selected rows end up in the new table.
                ds = DataList.Clone();
                foreach (var dataRow in dataRows)
                {
                    ds.Rows.Add(dataRow.ItemArray);
                }
                DataList = ds;
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
