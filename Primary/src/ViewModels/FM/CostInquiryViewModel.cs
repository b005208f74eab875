/*
 * Searches orders with their revenue, summed cost and profit, and keeps the result in DataList.
 * Query turns the filter properties into one bound parameter per "?" placeholder in a WHERE
 * fragment, asks SqlUtils.ConvertSql to bound the rows by the shared PageArgument window, and runs
 * the query on a BackgroundWorker. The results either replace DataList or are appended to it, and
 * the count, fee, weight and profit totals are then recomputed. The cost-sharing, bulk-add and
 * cost-info dialogs each run a fresh search when they return true. Other commands filter the
 * express model picker, pick a client, trim DataList to the selected rows and export it.
 */
using Controls;
using Controls.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Data;
using Primary.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Data;
using Primary.Views.FM;
using Primary.Views.WIN;
using Core.Proxy;
using Primary.Utils;
using Export;
using Primary.ViewModels.WIN;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// View model for the cost inquiry screen: it searches orders with their revenue, summed cost
    /// and profit, pages through the results, trims the result set in place and opens the cost
    /// dialogs.
    /// </summary>
    internal class CostInquiryViewModel : NotificationObject
    {
        #region Commands
        /// <summary>
        /// The string argument picks the paging mode: "1" starts a new search and "2" fetches the
        /// next window. Any other value runs the search with the window unchanged. Its result is
        /// then used only if DataList is still null, although the totals are still recomputed.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        /// <summary>
        /// The argument is the text typed into the express model picker, and it is used to filter
        /// DataLine.
        /// </summary>
        public DelegateCommand<string> SelectLineCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand CostAllocationCommand { get; private set; }
        public DelegateCommand BulkAddCostCommand { get; private set; }
        public DelegateCommand CostInfoCommand { get; private set; }
        /// <summary>
        /// Remove and Keep both act on the rows of DataList whose IsSelected cell parses as true.
        /// One deletes those rows and the other deletes everything else.
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        #endregion

        #region Bindding properties

        /// <summary>
        /// SaveUser and DataUser are filled by two separate provider calls in the constructor, and
        /// nothing else in this class reassigns them.
        /// </summary>
        private List<User> _saveUser;
        public List<User> SaveUser
        {
            get
            {
                return _saveUser;
            }
            set
            {
                _saveUser = value;
                RaisePropertyChanged("SaveUser");
            }
        }

        private List<User> _dataUser;
        public List<User> DataUser
        {
            get
            {
                return _dataUser;
            }
            set
            {
                _dataUser = value;
                RaisePropertyChanged("DataUser");
            }
        }

        /// <summary>
        /// SaveLine holds the unfiltered express model list, which SelectLine reads as its source
        /// and never changes.
        /// </summary>
        private List<ExpressModel> _saveLine;
        public List<ExpressModel> SaveLine
        {
            get
            {
                return _saveLine;
            }
            set
            {
                _saveLine = value;
                RaisePropertyChanged("SaveLine");
            }
        }

        /// <summary>
        /// DataLine is replaced by SelectLine, either with the SaveLine list itself or with a
        /// filtered copy of it.
        /// </summary>
        private List<ExpressModel> _dataLine;
        public List<ExpressModel> DataLine
        {
            get
            {
                return _dataLine;
            }
            set
            {
                _dataLine = value;
                RaisePropertyChanged("DataLine");
            }
        }

        /// <summary>
        /// IsVisibity starts out Collapsed, and only Query changes it, and only when
        /// ExpressModelCode is non-empty. Clearing the code therefore leaves the column as the last
        /// search set it.
        /// </summary>
        private Visibility _isVisibity;
        public Visibility IsVisibity
        {
            get
            {
                return _isVisibity;
            }
            set
            {
                _isVisibity = value;
                RaisePropertyChanged("IsVisibity");
            }
        }

        /// <summary>
        /// ClientId is filled by Client together with ClientName. The search itself filters on
        /// ClientName only.
        /// </summary>
        private int? _clientId = null;
        public int? ClientId
        {
            get
            {
                return _clientId;
            }

            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// ClientName is matched exactly but without regard to case, since both sides are
        /// upper-cased before they are compared.
        /// </summary>
        private String _clientName = null;
        public String ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// Both dates are inclusive whole-day bounds, because the query truncates create_date to
        /// the day before comparing.
        /// </summary>
        private DateTime? _beginDate = null;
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

        private DateTime? _endDate = null;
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
        /// ModelId is compared with the express model id column, express_id, of the joined order
        /// rows.
        /// </summary>
        private int? _modelId = null;
        public int? ModelId
        {
            get
            {
                return _modelId;
            }
            set
            {
                _modelId = value;
                RaisePropertyChanged("ModelId");
            }
        }

        private String _waybillNum = null;
        public String WaybillNum
        {
            get
            {
                return _waybillNum;
            }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }

        private String _transferNum = null;
        public String TransferNum
        {
            get
            {
                return _transferNum;
            }
            set
            {
                _transferNum = value;
                RaisePropertyChanged("TransferNum");
            }
        }

        /// <summary>
        /// Des is matched as a substring of the order description. A null or empty Des adds no
        /// condition.
        /// </summary>
        private String _des = null;
        public String Des
        {
            get
            {
                return _des;
            }
            set
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }

        /// <summary>
        /// The manager is given by user id, but orders store the manager name, so the id is
        /// resolved to a name in SQL.
        /// </summary>
        private int? _managerNameId = null;
        public int? ManagerNameId
        {
            get
            {
                return _managerNameId;
            }
            set
            {
                _managerNameId = value;
                RaisePropertyChanged("ManagerNameId");
            }
        }

        /// <summary>
        /// These four totals are recomputed from DataList after every load, removal or keep.
        /// </summary>
        private int _totalCount = 0;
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

        /// <summary>
        /// TotalFee, TotalWeight and TotalProfit hold the text of DataTable.Compute results, not
        /// numbers. An empty list gives an empty string here instead of "0".
        /// </summary>
        private string _totalFee = "0";
        public string TotalFee
        {
            get
            {
                return _totalFee;
            }
            set
            {
                _totalFee = value;
                RaisePropertyChanged("TotalFee");
            }
        }

        private string _totalWeight = "0";
        public string TotalWeight
        {
            get
            {
                return _totalWeight;
            }
            set
            {
                _totalWeight = value;
                RaisePropertyChanged("TotalWeight");
            }
        }

        private string _totolProfit = "0";
        public string TotalProfit
        {
            get
            {
                return _totolProfit;
            }
            set
            {
                _totolProfit = value;
                RaisePropertyChanged("TotalProfit");
            }
        }

        /// <summary>
        /// IsLoading is set to true from inside the worker and back to false in the completed
        /// handler. It returns to false even when the query failed.
        /// </summary>
        private bool _isLoading = false;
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
        /// DataList is replaced on a new search and on KeepSelectedItem, appended to when paging,
        /// and shrunk in place by RemoveSelectedItem.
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

        /// <summary>
        /// Row is the row view that CostInfo reads ORDER_ID from. A null Row stops CostInfo with a
        /// message.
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

        public string _expressModelCode;

        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set
            {
                _expressModelCode = value;
                RaisePropertyChanged("ExpressModelCode");
            }
        }
        private Visibility _menuVisible;
        public Visibility MenuVisible
        {
            get
            {
                return _menuVisible;
            }
            set
            {
                _menuVisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }
        /// <summary>
        /// PageCount seeds PageArgument.RowsStart on every new search, so changing it changes the
        /// size of the first window, while paging still steps by 5000.
        /// </summary>
        private int _pageCount = 5000;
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
        #endregion

        #region Initialize constructor instance
        /// <summary>
        /// Permission checks, both picker lists and all nine command handlers are set up here. No
        /// query runs until QueryCommand is invoked.
        /// </summary>
        public CostInquiryViewModel()
        {
            // The cost-editing menu is shown only to users who hold the W_Cost permission.
            if (Core.Proxy.UserPermition.HasPermition("W_Cost"))
            {
                MenuVisible = Visibility.Visible;
            }
            else
            {
                MenuVisible = Visibility.Collapsed;
            }
            // DataLine and SaveLine are loaded as two separate lists: SaveLine keeps the full list
            // and DataLine is the filtered view that SelectLine sets.
            DataLine = new DynamicDataProvider(true).ExpressModel;
            // Each provider call builds its own list, so SaveLine and DataLine start out as
            // distinct instances with the same contents.
            SaveLine = new DynamicDataProvider(true).ExpressModel;
            SaveUser = new DynamicDataProvider().User;
            DataUser = new DynamicDataProvider().User;

            // Initialize Commands
            this.QueryCommand = new DelegateCommand<string>(Query);
            this.ClientCommand = new DelegateCommand(Client);
            this.SelectLineCommand = new DelegateCommand<string>(SelectLine);
            this.ExportCommand = new DelegateCommand(Export);
            this.CostAllocationCommand = new DelegateCommand(CostAllocation);
            this.BulkAddCostCommand = new DelegateCommand(BulkAddCost);
            this.CostInfoCommand = new DelegateCommand(CostInfo);
            this.RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            this.KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            // The RU-DD-only column starts hidden until a search is made with that express model
            // code.
            this.IsVisibity = Visibility.Collapsed;
        }
        #endregion

        #region Methods  
        /// <summary>
        /// Query method
        /// </summary>
        public void Query(string type)
        {
            string searchOwnerSql = "";

            try
            {
                //Generating dynamic sql
                List<object> parameters = new List<object>();
                // Each fragment starts with "and" and is appended after the base query's own WHERE
                // clause. The order of parameters must follow the order of the "?" marks, so any
                // new filter has to add its value and its placeholder together.
                String sqlWhere = "";
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The value is upper-cased here so that it matches the upper() applied to the
                    // column in SQL.
                    parameters.Add(ClientName.ToUpper());
                    sqlWhere += " and upper(ot.client_name) = ?";
                }
                if (BeginDate.HasValue)
                {
                    // The date is formatted with the invariant culture as yyyy-MM-dd, so 5 January
                    // 2020 becomes "2020-01-05", which the 'yyyy-MM-dd' mask accepts.
                    string beginDate = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDate);
                    // With BeginDate set to 5 January, orders created at any time on that day
                    // pass, because trunc drops the time of day.
                    sqlWhere += " and trunc(ot.create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    string endDate = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDate);
                    // EndDate is inclusive, so an order created late on the end day still matches.
                    sqlWhere += " and trunc(ot.create_date)<=to_date(?,'yyyy-MM-dd')";
                }
                if (!string.IsNullOrWhiteSpace(WaybillNum))
                {
                    // Waybill numbers may be pasted separated by any whitespace, and each one
                    // becomes its own bound placeholder. For example, "A1  B2\nC3" produces "in
                    // (?,?,?)" with three parameters.
                    String[] waybillNums = Regex.Split(WaybillNum.Trim(), @"[\s]+");
                    String inPlaceholder = "";
                    foreach (string waybillNum in waybillNums)
                    {
                        parameters.Add(waybillNum);
                        inPlaceholder += ",?";
                    }
                    // Substring(1) strips the leading comma; it is safe because the trimmed,
                    // non-blank input always yields at least one token.
                    sqlWhere += string.Format(" and ot.waybill_num in ({0}) ", inPlaceholder.Substring(1));
                }
                // Transfer numbers are split and bound in the same way as waybill numbers, one
                // placeholder per token.
                if (!string.IsNullOrWhiteSpace(TransferNum))
                {
                    String[] transferNums = Regex.Split(TransferNum.Trim(), @"[\s]+");
                    String inPlaceholder = "";
                    foreach (string transferNum in transferNums)
                    {
                        parameters.Add(transferNum);
                        inPlaceholder += ",?";
                    }
                    // This fragment has no leading space, so it relies on the previous fragment
                    // ending in a space or on the base query ending in ")".
                    sqlWhere += string.Format("and ot.transfer_num in ({0}) ", inPlaceholder.Substring(1));
                }
                if (ModelId.HasValue)
                {
                    // The nullable int is added as is, so the data layer receives the boxed value
                    // and not a string.
                    parameters.Add(ModelId);
                    sqlWhere += " and ot.express_id  = ?";
                }
                if (!string.IsNullOrEmpty(Des))
                {
                    parameters.Add(Des);
                    // The value is bound and wrapped in '%' on the SQL side, so a substring match
                    // needs no escaping in C#. Any % or _ inside Des still acts as a wildcard.
                    sqlWhere += string.Format(" and ot.des like '%'||?||'%'");
                }
                if (ManagerNameId.HasValue)
                {
                    parameters.Add(ManagerNameId);
                    // The subquery returns every user name with that id, so orders are matched by
                    // the manager name as stored on the order.
                    sqlWhere += " and ot.manager_name in (select u.name from t_user u where u.id =? )";
                }
                if (!string.IsNullOrEmpty(ExpressModelCode))
                {
                    // The extra column toggled here appears only when filtering by the RU-DD
                    // express model.
                    if (ExpressModelCode == "RU-DD")
                    {
                        IsVisibity = Visibility.Visible;
                    }
                    else
                    {
                        IsVisibity = Visibility.Collapsed;
                    }
                    parameters.Add(ExpressModelCode);
                    // express_code has no alias here and relies on the inner select exposing it as
                    // a column of ot.
                    sqlWhere += " and express_code = ?";
                }
                // Type "1" starts a new search from PageCount, while type "2" moves the window
                // 5000 rows further, with the old start becoming the new end. What these bounds
                // mean depends on SqlUtils.ConvertSql.
                if (type == "1")
                {/* 新查询 */
                    // The window is reset here. PageArgument is static state, so every screen that
                    // uses it shares these bounds.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {/* 向上翻页 */
                    // For example, after a new search with PageCount 5000 the bounds are 5000 and
                    // 0. The first "2" makes them 10000 and 5000, and the next makes them 15000
                    // and 10000.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                //Sql
                searchOwnerSql = (@"
                                            select ot.*,
                                                   nvl(ct.total_cost, 0) total_cost,
                                                   --decode(ot.express_code,'ru-dd',(nvl(total_amount, 0) - nvl(total_cost, 0))) profit
                                                   nvl(total_amount, 0) - nvl(total_cost, 0) profit
                                              from (select o.id           order_id,
                                                           c.name         client_name,
                                                           o.manager_name,
                                                           o.create_date,
                                                           e.name         express_name,
                                                           e.id           express_id,
                                                           e.code         express_code,
                                                           o.waybill_num,
                                                           o.transfer_num,
                                                           o.weight,
                                                           o.total_amount,
                                                           o.des
                                                      from t_order o,
                                                           (select *
                                                              from t_client c
                                                             where upper(c.feature) != upper('test')
                                                                or c.feature is null) c,
                                                           t_express_model e
                                                     where o.client_id = c.id
                                                       and o.express_model_code = e.code) ot,
                                                   (select sum(t.amount) total_cost, t.waybill_num
                                                      from (select i.waybill_num, i.service_provider_amount amount
                                                              from t_service_provider_bill_item i,
                                                                   t_service_provider_bill      b
                                                             where b.id = i.bill_id
                                                            union all
                                                            select o.waybill_num, co.amount
                                                              from t_order o, t_cost co
                                                             where o.id = co.order_id) t
                                                     group by t.waybill_num) ct
                                             where ot.waybill_num = ct.waybill_num(+)") + sqlWhere;
                // ConvertSql receives the complete statement with its WHERE fragments, so the
                // paging bounds apply after every filter.
                String sql = SqlUtils.ConvertSql(searchOwnerSql,PageArgument.RowsStart, PageArgument.RowsEnd);
                // An empty converted statement means no worker starts, and the screen keeps its
                // current list and totals.
                if (!string.IsNullOrEmpty(sql))
                {
                    // The lambdas capture type, sql and parameters, so the worker uses the values
                    // from this call even if the filters change while it runs.
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Clearing happens on the UI thread, since the grid may still be
                            // bound to DataList.
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // The parameter list is turned into an array in the same order the
                            // placeholders were appended to sqlWhere.
                            DataTable table = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = table;
                        }
                        catch (Exception ex)
                        {
                            // Errors in the background query are shown from the worker thread.
                            // e.Result then stays null, so the completed handler leaves the list
                            // as it was.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // The as cast leaves result null whenever DoWork caught an error, which
                        // skips every update except clearing IsLoading.
                        DataTable result = e.Result as DataTable;
                        if (result != null)
                        {
                            // A "2" page with no earlier list is treated like a new search, and
                            // the page becomes the whole list.
                            if (type == "1" || DataList == null)
                            {
                                DataList = result;
                            }
                            else if (type == "2")
                            {
                                // Appending by ItemArray relies on each page having the same
                                // column order as DataList, which holds because every page comes
                                // from the same statement.
                                foreach(DataRow dr in result.Rows)
                                {
                                    // Rows are copied by ItemArray, because a DataRow belongs to
                                    // its own table and cannot be added to another one directly.
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }

                            // Totals are recomputed over the whole accumulated list, not only the
                            // latest page. Compute returns DBNull on an empty table, which prints
                            // as an empty string.
                            TotalCount = DataList.Rows.Count;
                            // The filter "true" selects every row, so the sums cover the whole
                            // table.
                            TotalFee = DataList.Compute("sum(total_amount)", "true").ToString();
                            TotalWeight = DataList.Compute("sum(weight)", "true").ToString();
                            TotalProfit = DataList.Compute("sum(profit)", "true").ToString();
                        }
                        IsLoading = false;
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
        /// An empty text restores the full list, while any other text keeps the models whose Name
        /// contains it, with case taken into account.
        /// </summary>
        private void SelectLine(string text)
        {
            try
            {
                // text.ToString() throws on null; the catch shows the message rather than
                // resetting the list.
                if (string.IsNullOrEmpty(text.ToString()))
                {
                    DataLine = SaveLine;
                }
                else
                {
                    // Where runs over SaveLine every time, so filters do not build on one another.
                    // "ab" after "a" still searches the full list.
                    DataLine = SaveLine.Where(p => p.Name.Contains(text)).ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The sharing dialog is modal, and any true result starts a new search from the first
        /// window, which drops pages appended earlier.
        /// </summary>
        public void CostAllocation()
        {
            CostSharingWindow win = new CostSharingWindow();
            var result = win.ShowDialog();
            if (result == true)
            {
                Query("1");
            }
        }

        /// <summary>
        /// Bulk adding also refreshes with a new search only when the dialog returns true.
        /// </summary>
        public void BulkAddCost()
        {
            BulkAddCostWindow win = new BulkAddCostWindow();
            var result = win.ShowDialog();
            if (result == true) {
                Query("1");
            }
        }

        /// <summary>
        /// A single order is opened from the current Row, and its dialog's own Query must run
        /// before it loads anything.
        /// </summary>
        public void CostInfo()
        {
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            CostInfoWindow win = new CostInfoWindow();
            // The dialog's view model is taken from the window's DataContext, and the order id is
            // converted from the row's ORDER_ID cell.
            var vm = win.DataContext as CostInfoViewModel;
            // OrderId must be set before ShowDialog, because the dialog loads only when its Query
            // command runs.
            vm.OrderId = Converter.Convert<int?>(Row["ORDER_ID"]);
            // A true result from the dialog starts a new search, and the changed cost then shows
            // up in total_cost and profit.
            var result = win.ShowDialog();
            if (result == true) {
                Query("1");
            }
        }

        /// <summary>
        /// Remove selected items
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
                // bool.Parse throws if an IsSelected cell is DBNull or not "True"/"False", and the
                // catch then reports it.
                List<DataRow> rows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // Removal works on a list collected beforehand, so the Rows collection is not
                // changed while it is being enumerated.
                foreach (DataRow item in rows)
                {
                    DataList.Rows.Remove(item);
                }
                // The table is changed in place and not replaced, so no DataList change
                // notification is raised. Only the totals are announced.
                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataList.Compute("sum(weight)", "true").ToString();
                TotalProfit = DataList.Compute("sum(profit)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keep selected items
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
                // With nothing selected, the list is empty and DataList becomes an empty table
                // with the same columns.
                List<DataRow> rows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                // Clone copies the schema without rows, so the kept rows can be added by value and
                // DataList is replaced with a new table that raises a change notification.
                dt = DataList.Clone();
                foreach (DataRow item in rows)
                {
                    dt.Rows.Add(item.ItemArray);
                }
                // Assigning the new table raises the DataList notification, so views bound to
                // DataList receive the new table.
                DataList = dt;

                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(total_amount)", "true").ToString();
                TotalWeight = DataList.Compute("sum(weight)", "true").ToString();
                TotalProfit = DataList.Compute("sum(profit)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The client is taken only when the picker returns true. Cancelling keeps the earlier
        /// client and name.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            var result = win.ShowDialog();
            if (result == true)
            {
                this.ClientId = win.ClientId;
                this.ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// Export method
        /// </summary>
        public void Export()
        {
            // A table with no columns is treated like no data, and only the tip is shown.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Nine columns are exported, each heading taken from Language and paired with a result
            // column name. Profit is not among them.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>()
            {
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.CreateTime"),"CREATE_DATE"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ClientName"),"CLIENT_NAME"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.WaybillNumber"),"WAYBILL_NUM"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.TransportNumber"),"TRANSFER_NUM"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Weight"),"WEIGHT"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Price"),"TOTAL_AMOUNT"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Des"),"DES"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Cost"),"TOTAL_COST"),
                new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ExpressModel"),"EXPRESS_NAME")//快递模式
            };
            // The export view model receives DataList, the column list and a title before the
            // window is shown.
            ExportWindow win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = DataList;
            (win.DataContext as ExportViewModel).Columns = columns;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.CostInquiry");
            // Show is non-modal, so the export window works on the live DataList table that this
            // screen keeps using.
            win.Show();
        }
        #endregion
    }
}
