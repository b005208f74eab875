/*
 * Searches accept records joined to their inbound, pages through the results and deletes selected
 * ones. Query builds a WHERE fragment from pasted numbers, read according to the MultiDocument
 * label, plus an optional day range. It collects the positional parameters in the same order as
 * their placeholders and runs the paged SQL on a BackgroundWorker. MultiDocumentClick cycles the
 * label that picks the column, Add opens the entry dialog, and Delete posts the IDs of ticked rows
 * before removing them locally.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.OM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels.OM
{
    public class InboundAcceptExtViewModel : NotificationObject
    {
        /// <summary>
        /// Takes "1" for a fresh search that replaces Data, or "2" to append the next 5000-row
        /// window; any other value runs with the current window unchanged.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand MultiDocumentCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// Template whose {0} follows "where 1=1", so each added condition starts with and; the
        /// newest records come first.
        /// </summary>
        public string BaseSql;

        /// <summary>
        /// The filter mode is held as the localized label text and compared against Language.Get
        /// results, so it only matches while Language.Get returns the same text each time.
        /// </summary>
        private string _multiDocument = Core.Proxy.Language.Get("Lang.InnerNumber");
        public string MultiDocument
        {
            get
            {
                return _multiDocument;
            }

            set
            {
                _multiDocument = value;
                RaisePropertyChanged("MultiDocument");
            }
        }


        private string _number;
        public string Number
        {
            get
            {
                return _number;
            }

            set
            {
                _number = value;
                RaisePropertyChanged("Number");
            }
        }

        private DateTime? _beginDate;
        public DateTime? BeginDate
        {
            get
            {
                return _beginDate;
            }

            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }

        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }

            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        /// <summary>
        /// Set true from the worker thread during a query and back to false when the worker
        /// completes.
        /// </summary>
        public bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Becomes PageArgument.RowsStart when a fresh search starts.
        /// </summary>
        public int _pageCount;
        public int PageCount
        {
            get
            {
                return _pageCount;
            }

            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        public int _totalCount;
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }

            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        public DataTable _data;
        public DataTable Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public InboundAcceptExtViewModel()
        {
            this.QueryCommand = new DelegateCommand<string>(this.Query);
            this.AddCommand = new DelegateCommand(this.Add);
            this.MultiDocumentCommand = new DelegateCommand(this.MultiDocumentClick);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.BaseSql = @"select t.*, i.inner_number, i.barcode, i.batch_number
                                      from t_inbound_accept_ext t
                                      left join t_inbound i
                                        on t.inbound_id = i.id where 1=1 {0} order by t.create_date desc";
        }
        /// <summary>
        /// 收获验收查询
        /// </summary>
        /// <param name="type"></param>
        public void Query(string type)
        {
            List<object> sqlParameters = new List<object>();
            string where = "";

            List<string> number = new List<string>();

            if (!String.IsNullOrWhiteSpace(Number))
            {
                // Splits the pasted text into lines. Trimming removes spaces and any trailing
                // carriage return, and blank lines are dropped, so at least one number remains
                // whenever the text is not blank.
                string[] arrNumbers = Regex.Split(Number, "\n",  RegexOptions.IgnoreCase);
                foreach (var tr in arrNumbers)
                {
                    if (!tr.ToString().Trim().Equals(""))
                    {
                        string orderNo = tr.ToString().Trim();
                        number.Add(orderNo);
                    }
                }
                // Each mode filters one column; any other label, such as the mixed one, matches a
                // number in any of the three columns. Interpolated parts are evaluated left to
                // right, so the inner number, batch number and barcode parameters are added in the
                // same order as their placeholders.
                if (MultiDocument == Core.Proxy.Language.Get("Lang.InnerNumber"))
                {
                    where += $"and ({BuildParameterIn(number, "i.inner_number", sqlParameters)}) ";
                }
                else if (MultiDocument == Core.Proxy.Language.Get("Lang.BatchNumber"))
                {
                    where += $"and ({BuildParameterIn(number, "i.batch_number", sqlParameters)}) ";
                }
                else if (MultiDocument == Core.Proxy.Language.Get("Lang.InboundBarcode"))
                {
                    where += $"and ({BuildParameterIn(number, "i.barcode", sqlParameters)}) ";
                }
                else
                {
                    where += $"and (({BuildParameterIn(number, "i.inner_number", sqlParameters)})  or  ({BuildParameterIn(number, "i.batch_number", sqlParameters)}) or  ({BuildParameterIn(number, "i.barcode", sqlParameters)})) ";
                }
            }
            // Dates are compared by day through trunc, so both bounds include their whole day.
            // Their parameters are added after the number parameters, matching the order of the
            // placeholders.
            if (BeginDate != null)
            {
                // Formats the date with the invariant culture as yyyy-MM-dd to fit 'yyyy-MM-dd'.
                string createDateFrom = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                sqlParameters.Add(createDateFrom);
                where += " and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
            }
            if (this.EndDate != null)
            {
                string createDateTo = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                sqlParameters.Add(createDateTo);
                where += " and trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
            }

            // A fresh search takes its window start from PageCount and sets RowsEnd to 0.
            if (type == "1")
            {
                PageArgument.RowsStart = this.PageCount;
                PageArgument.RowsEnd = 0;
            }

            // The next page moves the window by 5000. For example, with RowsStart at 5000, RowsEnd
            // becomes 5000 and RowsStart becomes 10000.
            if (type == "2")
            {
                PageArgument.RowsEnd = PageArgument.RowsStart;
                PageArgument.RowsStart = PageArgument.RowsStart + 5000;
            }

            // SqlUtils.ConvertSql receives the filtered SQL and the two window bounds; a null or
            // empty result skips the query entirely.
            var SqlString = SqlUtils.ConvertSql(string.Format(this.BaseSql, where), PageArgument.RowsStart, PageArgument.RowsEnd);

            if (!string.IsNullOrEmpty(SqlString))
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        if (type == "1")
                        {
                            // Clearing goes through the dispatcher because DoWork runs off the UI
                            // thread while Data is bound to the view.
                            Application.Current.Dispatcher.Invoke(new Action(() => this.Data?.Clear()));
                        }

                        IsLoading = true;
                        // The table reaches RunWorkerCompleted through e.Result. If the query
                        // throws, the error is shown and e.Result stays null, so Data is left
                        // alone.
                        var table = Core.Proxy.DataRequest.Query(SqlString, sqlParameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                        e.Result = table;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    var a = (DataTable)e.Result;
                    if (a != null)
                    {
                        // A fresh search, or the first result when Data is still null, replaces
                        // Data. A next-page result is appended value by value, because a DataRow
                        // owned by another table cannot be added directly.
                        if (type == "1" || this.Data == null)
                        {
                            this.Data = a;
                        }
                        else if (type == "2")
                        {
                            foreach (DataRow row in a.Rows)
                            {
                                this.Data.Rows.Add(row.ItemArray);
                            }
                        }

                        // TotalCount counts the rows loaded so far, not a total on the server.
                        this.TotalCount = this.Data.Rows.Count;
                    }
                    // IsLoading is reset whether or not any data arrived.
                    this.IsLoading = false;
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Builds an OR of IN lists with at most 1000 placeholders each and appends the values to
        /// parameters in the same order. For example, 2500 numbers give three groups of 1000, 1000
        /// and 500 joined by or.
        /// </summary>
        private static string BuildParameterIn(List<string> values, string column, List<object> parameters)
        {
            var parts = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                parameters.AddRange(chunk);
            }
            return string.Join(" or ", parts);
        }

        /// <summary>
        /// Opens the entry dialog modally; Data is not reloaded afterwards, so a new Query is
        /// needed to see added records.
        /// </summary>
        public void Add()
        {
            var window = new InboundAcceptExtAddWindown();
            window.ShowDialog();
        }

        /// <summary>
        /// Cycles inner number, batch number, inbound barcode, mixed, then back to inner number; a
        /// label matching none of these is left unchanged.
        /// </summary>
        public void MultiDocumentClick()
        {
            if (MultiDocument == Core.Proxy.Language.Get("Lang.InnerNumber"))
            {
                MultiDocument = Core.Proxy.Language.Get("Lang.BatchNumber");
            }
            else if (MultiDocument == Core.Proxy.Language.Get("Lang.BatchNumber"))
            {
                MultiDocument =Core.Proxy.Language.Get("Lang.InboundBarcode");
            }
            else if (MultiDocument == Core.Proxy.Language.Get("Lang.InboundBarcode"))
            {
                MultiDocument = Core.Proxy.Language.Get("Lang.MixedNumber");
            }
            else if (MultiDocument == Core.Proxy.Language.Get("Lang.MixedNumber"))
            {
                MultiDocument = Core.Proxy.Language.Get("Lang.InnerNumber");
            }
        }

        public void Delete()
        {
            try
            {
                if (this.Data == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // Ticked rows are those whose IsSelected text parses as True; the list is copied
                // so the rows can be removed later without disturbing it.
                var DataRows = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (DataRows.Count > 0)
                {
                    string result = "";
                    var goodIds=new List<object>();
                    var goodIdsstr = new List<DataRow>();
                    // Nothing is posted unless the user confirms with OK.
                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        foreach (DataRow dataRow in DataRows)
                        {
                            // Each selected row becomes an object with one id key; for example,
                            // IDs 7 and 9 serialize to [{"id":7},{"id":9}].
                            var dictionary = new Dictionary<string, long>
                            {
                                { "id", long.Parse(dataRow["ID"].ToString()) }
                            };
                            goodIds.Add(dictionary);
                            goodIdsstr.Add(dataRow);
                        }

                        try
                        {
                            if (goodIds.Count == 0)
                            {
                                var window = new Controls.TextWindow
                                {
                                    Text = result
                                };
                                window.ShowDialog();
                                return;
                            }
                            string list = JsonConvert.SerializeObject(goodIds);
                            // Posts the ID list as JSON to /order/delete.
                            var a = Core.Proxy.DataRequest.Post<int?>("/order/delete", list, 300000, true);
                            if (a.Status == "success")
                            {
                                if (String.IsNullOrEmpty(result))
                                {
                                    Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                }
                                else
                                {
                                    var window = new Controls.TextWindow
                                    {
                                        Text = result
                                    };
                                    window.ShowDialog();
                                }

                                // Rows are removed locally only after the server reports success;
                                // on failure the table stays as it was and the server's message is
                                // shown.
                                foreach (DataRow dataRow in goodIdsstr)
                                {
                                    this.Data.Rows.Remove(dataRow);
                                }

                                // Rebuilding from the view gives Data a new reference, so the grid
                                // refreshes.
                                this.Data = this.Data.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + ' ' + a.Message);
                            }
                        }
                        catch (Exception eu)
                        {
                            MessageBox.Show(eu.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the post, such as an ID that does not parse as a long
                // or IsSelected text that is not a boolean.
                MessageBox.Show(ex.Message);
            }

        }
    }
}
