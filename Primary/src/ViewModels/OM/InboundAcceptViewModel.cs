/*
 * Runs the search screen for inbound acceptance records, and opens the add and detail dialogs or
 * deletes the selected rows. Query builds a parameterized WHERE clause from the number, barcode
 * and date inputs. It fetches the rows on a BackgroundWorker and then replaces or extends the
 * bound Data table. Each "?" placeholder is paired with a value added to one shared parameter
 * list. Values are appended in the same order the conditions are appended, so the two stay
 * aligned. InnerNumberOrBatchNumber picks the column the Number lines are matched against, and the
 * command bound to its click cycles through the three modes.
 */
using Core.Proxy;
using Controls;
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
    public class InboundAcceptViewModel : NotificationObject
    {
        /// <summary>
        /// The SQL template set in the constructor. Its {0} receives the WHERE fragments built by
        /// Query.
        /// </summary>
        public string BaseSql;
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DetailCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand InnerNumberOrBatchNumberCommand { get; private set; }

        /// <summary>
        /// The search starts in inner-number mode. Query and InnerNumberOrBatchNumberClick compare
        /// this value against the localized labels, so it must equal one of them exactly.
        /// </summary>
        private string _innerNumberOrBatchNumber = Language.Get("Lang.InnerNumber");
        public string InnerNumberOrBatchNumber
        {
            get
            {
                return _innerNumberOrBatchNumber;
            }
            set
            {
                _innerNumberOrBatchNumber = value;
                RaisePropertyChanged("InnerNumberOrBatchNumber");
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
        private string _barCode;
        public string BarCode
        {
            get
            {
                return _barCode;
            }
            set
            {
                _barCode = value;
                RaisePropertyChanged("BarCode");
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
        /// Set to true on the worker thread while a query runs and back to false when the worker
        /// completes, including after a failed query.
        /// </summary>
        public bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// Read by Query as the starting RowsStart of a fresh search (type "1").
        /// </summary>
        public int _pageCount = 0;
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
            set
            {
                this._pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }
        /// <summary>
        /// Holds the number of rows currently loaded into Data after each query, not a count
        /// reported by the server.
        /// </summary>
        public int _totalCount = 0;
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                this._totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        public DataTable _data;
        public DataTable Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// The row selected in the grid; Detail reads its ID and INBOUND_ID columns.
        /// </summary>
        public DataRowView _row;
        public DataRowView Row
        {
            get
            {
                return this._row;
            }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        public InboundAcceptViewModel()
        {
            QueryCommand = new DelegateCommand<string>(Query);
            AddCommand = new DelegateCommand(Add);
            DetailCommand = new DelegateCommand(Detail);
            DeleteCommand = new DelegateCommand(Delete);
            InnerNumberOrBatchNumberCommand = new DelegateCommand(new Action(this.InnerNumberOrBatchNumberClick));
            // "where 1 = 1" lets every optional condition be appended as "and ...". The decode
            // maps the two picking_type codes to display labels, and any other code yields null.
            // Rows come back newest first.
            BaseSql = @"select t.id,
                                       t.inner_number,
                                       i.barcode, 
                                       i.batch_number,
                                       t.inbound_id,
                                       t.create_user,
                                       t.create_date,
                                       t.duration,
                                       t.memo,
                                       b.name as storage_block_name,
                                       decode(b.picking_type, 'Picking', '拣货', 'Storage', '存储') as storage_block_type
                                  from t_inbound_accept t
                                  left join t_storage_block b
                                    on t.storage_block_id = b.id
                                    left join t_inbound i on t.inbound_id=i.id
                                 where 1 = 1 {0} order by t.create_date desc";
        }
        /// <summary>
        /// Type "1" starts a new search and replaces Data; type "2" fetches the next 5000-row
        /// window and appends to Data. Placeholders are added in a fixed order: numbers, then
        /// barcodes, then begin date, then end date. The parameter list is filled in that same
        /// order, which the positional "?" binding depends on.
        /// </summary>
        public void Query(string type)
        {
            List<object> sqlParameters = new List<object>();
            var where = "";

            List<string> barcodeList = new List<string>();
            //需要查询的单号列表
            if (!string.IsNullOrWhiteSpace(Number))
            {
                // Each line of the multi-line input is trimmed, and blank lines are dropped. For
                // example, "A1\r\n\r\n B2 " yields ["A1", "B2"].
                string[] tempArray = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                foreach (string item in tempArray)
                {
                    if (!(item.ToString().Trim()).Equals(""))
                    {
                        string temp = item.ToString().Trim();       //去空格
                        barcodeList.Add(temp);
                    }
                }
                // Any label other than the inner-number or batch-number label falls through to
                // mixed mode.
                if (InnerNumberOrBatchNumber == Language.Get("Lang.InnerNumber"))
                {
                    where += $"and ({BuildInCondition(barcodeList, "t.inner_number", sqlParameters)}) ";
                }
                else if (InnerNumberOrBatchNumber == Language.Get("Lang.BatchNumber"))
                {
                    where += $"and ({BuildInCondition(barcodeList, "i.batch_number", sqlParameters)}) ";
                }
                else
                {
                    // In mixed mode the same values are added to the parameter list twice, once
                    // per column. This matches the two sets of placeholders emitted in that order.
                    string innerCondition = BuildInCondition(barcodeList, "t.inner_number", sqlParameters);
                    string batchCondition = BuildInCondition(barcodeList, "i.batch_number", sqlParameters);
                    where += $"and (({innerCondition})" + $"  or  ({batchCondition})) ";
                }
            }


            List<string> innerNumberList = new List<string>();
            //需要查询的条码列表
            if (!string.IsNullOrWhiteSpace(BarCode))
            {
                // The barcode input is split and trimmed the same way as Number. The result is
                // matched against i.barcode.
                string[] tempArray = Regex.Split(BarCode, "\n", RegexOptions.IgnoreCase);
                foreach (string item in tempArray)
                {
                    if (!(item.ToString().Trim()).Equals(""))
                    {
                        string temp = item.ToString().Trim();       //去空格
                        innerNumberList.Add(temp);
                    }
                }
                where += $"and ({BuildInCondition(innerNumberList, "i.barcode", sqlParameters)}) ";
            }
            // trunc drops the time part of create_date, so both date bounds are inclusive whole
            // days.
            if (BeginDate.HasValue)
            {
                // The date is formatted with the invariant culture as yyyy-MM-dd for to_date.
                string beginDate = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                sqlParameters.Add(beginDate);
                where += $" and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
            }
            if (EndDate.HasValue)
            {
                string endDate = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                sqlParameters.Add(endDate);
                where += $" and trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
            }

            if (type == "1")
            {
                // A new search starts at RowsStart = PageCount and RowsEnd = 0.
                PageArgument.RowsStart = PageCount;
                PageArgument.RowsEnd = 0;
            }
            if (type == "2")
            {
                // Each "load more" moves the window forward by 5000. With PageCount 5000, the
                // first call gives (5000, 0), the next gives (10000, 5000), then (15000, 10000).
                PageArgument.RowsEnd = PageArgument.RowsStart;
                PageArgument.RowsStart += 5000;
            }
            // The WHERE text is merged into the template first. The combined SQL and the window
            // bounds are then passed to SqlUtils.ConvertSql, and nothing runs if that returns an
            // empty string.
            string wholeSql = SqlUtils.ConvertSql(string.Format(BaseSql, where), PageArgument.RowsStart, PageArgument.RowsEnd);
            if (!string.IsNullOrEmpty(wholeSql))
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += delegate (object sender, DoWorkEventArgs e)
                {
                    try
                    {
                        if (type == "1")
                        {
                            // Clearing the bound table happens through the dispatcher because
                            // DoWork runs off the UI thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => Data?.Clear()));
                        }
                        IsLoading = true;
                        DataTable data = DataRequest.Query(wholeSql, sqlParameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                        e.Result = data;
                    }
                    catch (Exception ex)
                    {
                        // On failure e.Result stays null, so the completed handler skips the data
                        // update and only resets IsLoading.
                        MessageBox.Show(ex.Message);
                    }
                };
                bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                    DataTable dt = (DataTable)e.Result;
                    if (dt != null)
                    {
                        if (type == "1")
                        {
                            // A fresh search swaps in the new table, and the Data setter notifies
                            // the view.
                            Data = dt;
                        }
                        if (type == "2")
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Rows are re-added from their value arrays because a DataRow
                                // cannot belong to two tables.
                                Data.Rows.Add(dr.ItemArray);
                            }
                        }
                        TotalCount = Data.Rows.Count;
                    }
                    IsLoading = false;
                };
                bw.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Splits the values into groups of at most 1000 and ORs one IN list per group. For
        /// example, 2500 values produce three groups of 1000, 1000 and 500: "col in (?,…) or col in
        /// (?,…) or col in (?,…)". Each group's values are appended to parameters in the same order
        /// as its placeholders. An empty list yields an empty string.
        /// </summary>
        private static string BuildInCondition(List<string> values, string column, List<object> parameters)
        {
            List<string> groups = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                parameters.AddRange(chunk);
                groups.Add($"{column} in ({string.Join(",", chunk.Select(v => "?"))})");
            }
            return string.Join(" or ", groups);
        }
        /// <summary>
        /// Cycles inner number, then batch number, then mixed, then back to inner number. If the
        /// current text matches none of the three labels, it is left unchanged.
        /// </summary>
        public void InnerNumberOrBatchNumberClick()
        {
            if (InnerNumberOrBatchNumber == Language.Get("Lang.InnerNumber"))
            {
                InnerNumberOrBatchNumber = Language.Get("Lang.BatchNumber");
            }
            else if (InnerNumberOrBatchNumber == Language.Get("Lang.BatchNumber"))
            {
                InnerNumberOrBatchNumber = Language.Get("Lang.MixedNumber");
            }
            else if (InnerNumberOrBatchNumber == Language.Get("Lang.MixedNumber"))
            {
                InnerNumberOrBatchNumber = Language.Get("Lang.InnerNumber");
            }
        }
        public void Add()
        {
            InboundAcceptAddWindown inboundAcceptAddWindown = new InboundAcceptAddWindown();
            // The add window is modal. The list is not refreshed here after it closes.
            inboundAcceptAddWindown.ShowDialog();
        }
        public void Detail()
        {
            if (null == Row)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // ID and OrderId are set on the window's view model before ShowDialog, so the detail
            // view has them when it opens. Empty or non-numeric cells are handed to
            // Converter.Convert as strings.
            InboundAcceptDetailWindown inboundAcceptDetailWindown = new InboundAcceptDetailWindown();
            (inboundAcceptDetailWindown.DataContext as InboundAcceptDetailViewModel).ID = Converter.Convert<int?>(Row["ID"].ToString());
            (inboundAcceptDetailWindown.DataContext as InboundAcceptDetailViewModel).OrderId = Converter.Convert<int?>(Row["INBOUND_ID"].ToString());
            inboundAcceptDetailWindown.ShowDialog();
        }
        public void Delete()
        {
            try
            {
                if (null == Data)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Only rows whose IsSelected column parses as true are taken. A value that
                // bool.Parse rejects is reported by the outer catch.
                List<DataRow> dataRows = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (dataRows.Count > 0)
                {
                    string errorMessage = "";
                    List<object> id = new List<object>();
                    List<DataRow> selectRow = new List<DataRow>();
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        foreach (DataRow dataRow in dataRows)
                        {
                            // The selected rows become a list of single-key objects. IDs 7 and 9
                            // serialize to [{"id":7},{"id":9}].
                            id.Add(new Dictionary<string, long> { { "id", long.Parse(dataRow["ID"].ToString()) } });
                            selectRow.Add(dataRow);
                        }
                        try
                        {
                            if (id.Count == 0)
                            {
                                new TextWindow { Text = errorMessage }.ShowDialog();
                                return;
                            }
                            else
                            {
                                string param = JsonConvert.SerializeObject(id);
                                Result<int?> result = DataRequest.Post<int?>("/order/delete", param, 300000, true);
                                // The grid is changed only when the server reports "success".
                                // Otherwise the grid is left unchanged and the server message is
                                // shown.
                                if (result.Status == "success")
                                {
                                    if (String.IsNullOrEmpty(errorMessage))
                                    {
                                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                    }
                                    else
                                    {
                                        new TextWindow { Text = errorMessage }.ShowDialog();
                                    }
                                    foreach (DataRow dataRow in selectRow)
                                    {
                                        // The deleted rows are removed locally rather than by
                                        // running the query again.
                                        Data.Rows.Remove(dataRow);
                                    }
                                    // The remaining rows are copied into a new table, and
                                    // assigning it raises the Data change notification for the
                                    // view.
                                    Data = Data.DefaultView.ToTable();
                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                // Catches errors raised before the confirmation dialog, such as a bad IsSelected
                // value or a non-numeric ID.
                MessageBox.Show(ex.Message);
            }
        }

    }
}
