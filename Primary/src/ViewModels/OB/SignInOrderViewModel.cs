/*
 * Drives a sign-in order screen that queries T_IN_ORDER_SORTING, lets the user prune the result
 * and exports it. Query builds a WHERE clause from the filter properties and runs the database
 * call on a BackgroundWorker, then either replaces DataList or appends to it, depending on its
 * type argument. RemoveSelectedItem and KeepSelectedItem filter DataList by its IsSelected column
 * and refresh TotalCount. Export passes the current DataList to an export window together with
 * column converters. Each bound property raises change notification, so the view follows every
 * update.
 */
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Controls;
using Primary.Utils;
using Core.Proxy;
namespace Primary.ViewModels.OB
{
    class SignInOrderViewModel : NotificationObject
    {
        /// <summary>
        /// The string parameter is Query's type: "1" starts a fresh query and "2" fetches the next
        /// block of rows.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        /// <summary>
        /// Holds DataList.Rows.Count after each load, append or pruning step.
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
        private String _type;
        public String Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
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
        private String _number;
        public String Number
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
        /// Supplies RowsStart for a type "1" query; see Query.
        /// </summary>
        private int _pageCount;
        public Int32 PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }
        public SignInOrderViewModel()
        {
            QueryCommand = new DelegateCommand<string>(Query);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            ExportCommand = new DelegateCommand(Export);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
        }
        /// <summary>
        /// Each filter that has a value appends one "?" clause and one parameter in the same order,
        /// so the positions in sqlParameters line up with the placeholders. Errors while building
        /// the SQL are shown in a message box.
        /// </summary>
        public void Query(string type)
        {
            try
            {
                List<object> sqlParameters = new List<object>();
                String sqlWhere = "";
                if (!String.IsNullOrWhiteSpace(Type))
                {
                    sqlParameters.Add(Type);
                    sqlWhere += " and t.type = ?";
                }
                if (Status.HasValue)
                {
                    sqlParameters.Add(Status);
                    sqlWhere += " and t.Status = ?";
                }
                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date below.
                    // EndDate follows the same rule.
                    String date = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(date);
                    sqlWhere += " and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    String date = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(date);
                    sqlWhere += " and trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
                }
                List<String> stringLists = new List<String>();
                if (!String.IsNullOrWhiteSpace(Number))
                {
                    // Number is split on newlines and each piece is trimmed, with blank lines
                    // dropped, so pasting one waybill per line gives one entry each; Trim also
                    // removes the carriage return left by CRLF line endings.
                    foreach (string stringList in Regex.Split(Number, "\n", RegexOptions.IgnoreCase))
                    {

                        if (!stringList.ToString().Trim().Equals(""))
                        {
                            String skus = stringList.ToString().Trim();
                            stringLists.Add(skus);
                        }
                    }
                    sqlWhere += String.Format("and ({0}) ", SqlUtils.getOracleSQLIn(stringLists, "t.WAYBILL_NUMBER"));
                }
                // PageArgument keeps RowsStart and RowsEnd between calls. With PageCount 5000,
                // type "1" sets RowsStart 5000 and RowsEnd 0; a following type "2" sets RowsEnd
                // 5000 and RowsStart 10000, and the next gives 10000 and 15000.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                // The filters are inserted after "where 1=1", so every clause can begin with
                // "and".
                String sql = SqlUtils.ConvertSql(String.Format(@"
                                         select * from T_IN_ORDER_SORTING t
                                              where 1=1 {0} order by t.create_date desc", sqlWhere), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!String.IsNullOrEmpty(sql))
                {
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.DoWork +=
                    delegate (object sender, DoWorkEventArgs e)
                    {
                        try {
                            // DoWork runs off the UI thread, so clearing the bound DataList for a
                            // fresh query goes through the dispatcher, and the null-conditional
                            // skips it before the first load.
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            DataTable dataTable = DataRequest.Query(sql, sqlParameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch(Exception exp)
                        {
                            // After a failure, e.Result stays null, so the completed handler keeps
                            // the current DataList and only resets IsLoading.
                            MessageBox.Show(exp.Message);
                        }
                    };
                    bgWorker.RunWorkerCompleted +=
                    delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        // When RunWorkerAsync is called on the WPF UI thread, RunWorkerCompleted
                        // is raised on that thread, so DataList can be changed here directly.
                        DataTable datatable = (DataTable)e.Result;
                        if (datatable != null)
                        {
                            // Type "2" copies rows through ItemArray because a DataRow cannot
                            // belong to two tables; it replaces DataList only when there is
                            // nothing to append to.
                            if (type == "1" || (type == "2" && DataList == null))
                            {
                                DataList = datatable;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow dr in datatable.Rows)
                                {
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }
                            // Counts every loaded row, not just the latest block.
                            TotalCount = DataList.Rows.Count;
                        }
                        IsLoading = false;
                    };
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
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
                // ToList takes a snapshot first, because removing rows while enumerating DataList
                // would break the enumeration. A DBNull or non-boolean IsSelected value makes
                // bool.Parse throw, and the catch reports it.
                var rowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow row in rowList)
                {
                    DataList.Rows.Remove(row);
                }
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Only TYPE and STATUS get converters, which turn stored codes into display text through
        /// ResourceUtils; the other three columns export raw values.
        /// </summary>
        public void Export()
        {

            List<Export.ExcelGridTextColumn> columns = new List<Export.ExcelGridTextColumn>();

            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUMBER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Types"), "TYPE"
                            , new ExcelGridConverter(delegate (Object value)
                            {
                                return ResourceUtils.Enum("OrderInSortingTypes", value);
                            })));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS"
            , new ExcelGridConverter(delegate (Object value)
            {
                return ResourceUtils.Status("OrderInSortingStatus", value);
            })));

            ExportWindow window = new ExportWindow();
            (window.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (window.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (window.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.SignInOrder");
            window.Show();

        }


        /// <summary>
        /// Builds a new table instead of removing rows. Clone copies the columns without rows, the
        /// selected rows are copied in through ItemArray, and the new table replaces DataList so
        /// the view is notified once.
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
                // Follows the same IsSelected rule as RemoveSelectedItem: a value that cannot be
                // parsed throws, and the catch reports it.
                var rowList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable table = new DataTable();
                table = DataList.Clone();
                foreach (DataRow row in rowList)
                {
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
