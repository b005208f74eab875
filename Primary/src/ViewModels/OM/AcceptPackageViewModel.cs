/*
 * Lists accepted packages from t_accept_package, filtered by a multi-line barcode list and an
 * inclusive create-date range, and lets the user add or delete records. Query builds the WHERE
 * fragment and its ? parameters together, pages through results in windows of 5000 rows via
 * PageArgument, and runs the database read on a BackgroundWorker. Type "1" starts a fresh result
 * set and type "2" appends the next window. Add opens the scanning window and reloads from the
 * first window when it closes with true; Delete posts the IDs of checked rows and removes them
 * from Data once the server reports success.
 */
using Core.Proxy;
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
    public class AcceptPackageViewModel : NotificationObject
    {
        public string BaseSql;
        private string _number;
        private DateTime? _beginDate;
        private DateTime? _endDate;
        public bool _isLoading = false;
        public int _pageCount;
        public int _totalCount = 0;
        public DataTable _data;
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }

        public string Number
        {
            get { return _number; }
            set { _number = value; RaisePropertyChanged("Number"); }
        }

        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }
        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public AcceptPackageViewModel()
        {
            QueryCommand = new DelegateCommand<string>(Query);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            // The {0} slot receives Query's filter fragment; "where 1=1" lets every filter start
            // with "and" whether or not another filter comes before it.
            BaseSql = @"select t.id,
                                       t.barcode,
                                       t.create_user,
                                       t.create_date,
                                       t.reference_type from t_accept_package t where 1=1 {0} order by t.create_date desc";
      }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type"></param>
        public void Query(string type)
        {
            // Values go into sqlParameters in the same order as their ? placeholders are appended
            // to the fragment: barcodes first, then the begin date, then the end date. Reordering
            // the blocks below without keeping both in step would bind values to the wrong
            // placeholders.
            List<object> sqlParameters = new List<object>();
            string parameter = "";

            List<string> noList = new List<string>();
            if (!string.IsNullOrWhiteSpace(Number))
            {
                // Each line of Number is one barcode. Trim also removes the \r left by Windows
                // line breaks, and blank lines are skipped; for "A1\r\n\r\nB2" the list is A1, B2.
                foreach (object i in Regex.Split(Number, "\n", RegexOptions.IgnoreCase))
                {
                    if (!i.ToString().Trim().Equals(""))
                    {
                        string tmpstr = i.ToString().Trim();
                        noList.Add(tmpstr);
                    }
                }
                // Number is not all whitespace here, so at least one line survives and the IN
                // clause always has at least one value.
                parameter += string.Format("and ({0}) ", BuildInClause(noList, "t.barcode", sqlParameters));
            }
            if (BeginDate.HasValue)
            {
                string startt = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                sqlParameters.Add(startt);


                // trunc drops the time part of create_date, so the comparison is by calendar day
                // and both ends are inclusive; a begin and end on the same day return that whole
                // day.
                parameter += " and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
            }

            if (EndDate.HasValue)
            {
                string endt = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                sqlParameters.Add(endt);

                parameter += " and trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
            }


            // Type "1" resets the row window to RowsStart = PageCount, RowsEnd = 0. Type "2"
            // slides it forward by 5000, e.g. from (5000, 0) to (10000, 5000). Any other type
            // reuses the current window unchanged.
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

            // SqlUtils.ConvertSql receives the filled-in query together with the window bounds; an
            // empty result skips the load entirely.
            string sql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter), PageArgument.RowsStart, PageArgument.RowsEnd);
            if (!string.IsNullOrEmpty(sql))
            {


                BackgroundWorker bg = new BackgroundWorker();
                bg.DoWork += (sender, e) =>
                {
                    try
                    {
                        if (type == "1")
                        {
                            // Data is bound to the view, so a fresh query clears it on the UI
                            // thread through the dispatcher rather than from the worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => Data?.Clear()));
                        }

                        IsLoading = true;
                        DataTable result = DataRequest.Query(sql, sqlParameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                        e.Result = result;
                    }
                    catch (Exception ex)
                    {
                        // The error is shown and e.Result is never set, so RunWorkerCompleted
                        // receives null, leaves Data as it is and only clears IsLoading.
                        MessageBox.Show(ex.Message);
                    }
                };
                bg.RunWorkerCompleted += (sender, e) =>
                {
                    var result = (DataTable)e.Result;
                    if (result != null)
                    {
                        if (type == "1" || Data == null)
                        {
                            Data = result;
                        }
                        else if (type == "2")
                        {
                            // A row that belongs to one DataTable cannot be added to another, so
                            // each row's values are copied in through ItemArray. This relies on
                            // both tables having the same column layout.
                            foreach (DataRow row in result.Rows)
                            {
                                Data.Rows.Add(row.ItemArray);
                            }
                        }
                        // TotalCount is the number of rows loaded so far, not a server-side total.
                        TotalCount = Data.Rows.Count;
                    }
                    IsLoading = false;
                };
                bg.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Splits values into chunks of at most 1000, renders each as "column in (?,?,...)",
        /// appends its values to sqlParameters and joins the chunks with " or ". The caller wraps
        /// the result in parentheses, so the OR stays inside one AND term. For 2500 barcodes this
        /// yields three lists of 1000, 1000 and 500 placeholders. 1000 is the most Oracle accepts
        /// in one IN list, and the same query uses Oracle's trunc and to_date.
        /// </summary>
        private static string BuildInClause(List<string> values, string column, List<object> sqlParameters)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                sqlParameters.AddRange(chunk);
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
            }
            return string.Join(" or ", parts);
        }

        public void Add()
        {
            AcceptPackageAddWindown acceptPackageAddWindown = new AcceptPackageAddWindown();
            // Only a true DialogResult reloads, and it reloads with type "1", so paging restarts
            // from the first window.
            if (acceptPackageAddWindown.ShowDialog() == true)
            {
                Query("1");
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                if (Data == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // IsSelected is read as text and parsed with bool.Parse, so a value other than
                // True or False throws, and the outer catch reports it.
                List<DataRow> selected = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (selected.Count > 0)
                {
                    string output = "";
                    List<object> objects = new List<object>();
                    List<DataRow> deleteds = new List<DataRow>();
                    // Nothing is sent unless the user confirms with OK; Cancel leaves Data
                    // untouched.
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        selected.ForEach(row =>
                        {
                            Dictionary<string, long> dic = new Dictionary<string, long>();
                            // Each ID is parsed to long and wrapped as a one-entry dictionary, so
                            // the body serializes as an array such as [{"id":12},{"id":15}].
                            dic.Add("id", long.Parse(row["ID"].ToString()));
                            objects.Add(dic);
                            deleteds.Add(row);
                        });
                        try
                        {
                            if (objects.Count == 0)
                            {
                                Controls.TextWindow window = new Controls.TextWindow
                                {
                                    Text = output
                                };
                                window.ShowDialog();
                            }
                            else
                            {
                                string data = JsonConvert.SerializeObject(objects);
                                // The server is asked to delete first. Rows are removed from Data
                                // only after Status is "success", so a failed request leaves every
                                // row on screen.
                                Result<int?> result = DataRequest.Post<int?>("/order/delete", data, 5 * 60 * 1000, true);
                                if (result.Status == "success")
                                {
                                    if (string.IsNullOrEmpty(output))
                                    {
                                        Primary.Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                    }
                                    else
                                    {
                                        Controls.TextWindow window = new Controls.TextWindow
                                        {
                                            Text = output
                                        };
                                        window.ShowDialog();
                                    }
                                    foreach (DataRow delete in deleteds)
                                    {
                                        // Removal uses the rows collected before the request.
                                        // ToTable then produces a new instance, so the Data setter
                                        // raises PropertyChanged.
                                        Data.Rows.Remove(delete);
                                    }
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
                            return;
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
                MessageBox.Show(ex.Message);
            }
        }
    }
}
