/*
 * Backs a WPF page that searches outbound order records, shows them one page at a time and runs
 * batch actions on the rows a user ticks. Query turns the filter properties into an Oracle WHERE
 * fragment plus a positional parameter list, fills BaseSql, and hands the result to a
 * BackgroundWorker. On that worker GetPageSql first counts the full result to set TotalPage and
 * TotalCount, then wraps it in a rownum window for CurrentPage and PageNum. The paging commands
 * move CurrentPage and re-run Query, and Menu reads the IsSelected column of DataList to forward,
 * edit or recalculate the chosen orders. QuerySql and the parameters field are shared state: each
 * Query rebuilds both, and the paging helpers read them later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.FinanceManage;
using Primary.Views.WarehouseManage;
using Primary.Views.WIN;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// Derives from Prism's NotificationObject, so each setter's RaisePropertyChanged call updates
    /// the bound controls.
    /// </summary>
    class OutBoundRecordAnalysisPageViewModel: NotificationObject
    {
        /// <summary>
        /// Template for the full query. Slot {0} takes the delivery-status filter, {1} the
        /// remaining filters and {2} the ORDER BY clause. Query fills it with string.Format, so any
        /// literal brace added to the SQL text would break that call.
        /// </summary>
        string BaseSql;
        /// <summary>
        /// Appended last so that the rownum paging in GetPageSql cuts its pages from a result
        /// already sorted newest ID first.
        /// </summary>
        string BaseSqlOrder;
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand ClientCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        /// <summary>
        /// Holds one visibility flag per context-menu action. Every flag starts Collapsed and only
        /// MenuInit switches them on, so an action the user lacks permission for stays hidden.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _cancelVisible = Visibility.Collapsed;
            public Visibility CancelVisible
            {
                get { return _cancelVisible; }
                set
                {
                    _cancelVisible = value;
                    RaisePropertyChanged("CancelVisible");
                }
            }
            private Visibility _reCalVisible = Visibility.Collapsed;
            public Visibility ReCalVisible
            {
                get { return _reCalVisible; }
                set
                {
                    _reCalVisible = value;
                    RaisePropertyChanged("ReCalVisible");
                }
            }
            private Visibility _forwardToVisible = Visibility.Collapsed;
            public Visibility ForwardToVisible
            {
                get { return _forwardToVisible; }
                set
                {
                    _forwardToVisible = value;
                    RaisePropertyChanged("ForwardToVisible");
                }
            }
            private Visibility _modVisibleVisibility = Visibility.Collapsed;
            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set
                {
                    _modVisibleVisibility = value;
                    RaisePropertyChanged("ModVisible");
                }
            }

        }

        #region Query Data
        /// <summary>
        /// Delivery filter. Null ignores forwarding status, 1 keeps orders whose latest forwarding
        /// record has status SUCCESS, and any other value keeps orders with no such record or a
        /// different status.
        /// </summary>
        private int? _isDelivered;
        public int? IsDelivered
        {
            get { return _isDelivered; }
            set
            {
                _isDelivered = value;
                RaisePropertyChanged("IsDelivered");
            }
        }

        /// <summary>
        /// Current page of results. Query clears it, then replaces it with the table returned by
        /// the worker, which is null when the query threw. Menu reads its IsSelected column to find
        /// the ticked rows.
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

        private int? _selectedIndex;

        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Query sets this true on the worker thread and false in the completion handler. ForwardTo
        /// sets it around its post and also resets it when the post throws.
        /// </summary>
        private bool? _isLoading = false;

        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// MenuInit runs in the constructor and sets its flags on this instance before any binding
        /// reads them.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();

        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                RaisePropertyChanged("Permition");
            }
        }


        #endregion

        #region Query
        private string _ClientName;
        public string ClientName
        {
            get
            {
                return _ClientName;
            }
            set
            {
                _ClientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        private string _SKU;
        public string SKU
        {
            get
            {
                return _SKU;
            }
            set
            {
                _SKU = value;
                RaisePropertyChanged("SKU");
            }
        }
        private string _WaybillNumber;
        public string WaybillNumber
        {
            get
            {
                return _WaybillNumber;
            }
            set
            {
                _WaybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }
        private string _Depot;
        public string Depot
        {
            get
            {
                return _Depot;
            }
            set
            {
                _Depot = value;
                RaisePropertyChanged("Depot");
            }
        }
        private string _Channel;
        public string Channel
        {
            get
            {
                return _Channel;
            }
            set
            {
                _Channel = value;
                RaisePropertyChanged("Channel");
            }
        }
        /// <summary>
        /// Compared for equality with t.STATUS as a bound parameter; null skips the filter.
        /// </summary>
        private int? _status;
        public int? Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }
        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }
        /// <summary>
        /// Values for the positional ? markers, in the order those markers appear in the final SQL.
        /// Query recreates it and BuildInCondition appends to it. GetTotalPage and the page query
        /// read it later on the worker, so it has to stay unchanged until that query finishes.
        /// </summary>
        List<object> parameters;
        #endregion


        public OutBoundRecordAnalysisPageViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            ClientCommand = new DelegateCommand(Client);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand(() => { CurrentPage = 1; Query(); });
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);
            PagerCtor();
            MenuInit();

            #region SQL
            // Each order is joined to its client, to its express model, and to only the newest
            // T_ORDER_FORWARD row per client_number (row_number ordered by id descending, rn = 1).
            // An order with several forwarding attempts therefore yields one row, and
            // forwardstatus is the latest one. all_weight sums weight times quantity over the
            // order's items. SKUINFO concatenates the items as SKU=QUANTITY pieces sorted by SKU,
            // for example A1=2,B7=1, into a CLOB.
            BaseSql = @"
                        SELECT t.ID,
       t.WAYBILL_NUM,
       t.CLIENT_ID,
       t.DEPOT_CODE,
       t.SKU,
       t.QUANTITY,
       t.AMOUNT,
       t.SHIP_FEE,
       t.INSURANCE,
       t.OTHER_FEE,
       t.REFER_NO,
       t.MEMO,
       t.OPER_MEMO,
       t.CREATE_USER,
       t.CREATE_DATE,
       t.OUT_DATE,
       t.SIGN_DATE,
       t.MODIFY_USER,
       t.MODIFY_DATE,
       t.STATUS,
       t.memo1,
       t.memo2,
       t.memo3,
       t.memo4,
       t.memo5,
       --t.STATUS_SHIP,
       --t.STATUS_FAIL,
       t.RECEIVER_NAME,
       t.RECEIVER_ADDR,
       t.RECEIVER_CITY,
       t.RECEIVER_POSTCODE,
       t.RECEIVER_PROVINCE,
       t.RECEIVER_COUNTRY,
       t.RECEIVER_PHONE,
       t.RECEIVER_SMS,
       t.RECEIVER_IDNUMBER,
       t.RECEIVER_TAXNUMBER,
       t.INSURANED,
       t.MODEL_CODE,
       t.SOURCE,
       --t.ORDER_ID,
       t.TRANSFER_NUM,
       t.STATUS_PAYMENT,
       cli.name             CLI_NAME,
       cli.id               CLI_ID,
       m.ID                 M_ID,
       m.CODE,
       m.NAME,
       m.DEPOT_CODE         M_DEPOT_CODE,
       m.SERVICE_TYPE_ID,
       m.TRACKING_NETWORK,
       m.PRICE_LIST_ID,
       m.PUBLISHED,
       m.POSITION,
       m.STATUS      M_STATUS,
       m.MEMO        M_MEMO,
       m.CREATE_USER M_CREATE_USER,
       m.CREATE_DATE M_CREATE_DATE,
       m.MODIFY_USER M_MODIFY_USER,
       m.MODIFY_DATE M_MODIFY_DATE,
       --m.PRICE_RULE,
       f.status forwardstatus,
       f.memo forwardmemo,
       (select sum(s.weight * s.quantity)
          from t_sendout_item s where  s.sendout_order_id = t.id)all_weight,
       (SELECT xmlagg(xmlparse(content SKU || '=' || QUANTITY || ',' wellformed) order by SKU)
                     .getclobval() SKUQ
                FROM t_sendout_item where sendout_order_id = t.id ) SKUINFO
  from T_SENDOUT_ORDER t
  LEFT JOIN t_client cli
    on cli.id = t.client_id
  left join T_EXPRESS_MODEL m
    on t.model_code = m.code
  left join (SELECT *
  FROM (select t.*,
               row_number() over(partition by T.client_number order by T.id desc) rn
          from T_ORDER_FORWARD t
         where 1 = 1)
 where rn = '1') f 
  on f.CLIENT_NUMBER = t.WAYBILL_NUM 
 WHERE 1 = 1  {0}  {1} {2} ";
            BaseSqlOrder = " ORDER BY T.ID DESC";
            #endregion
        }

        
        /// <summary>
        /// Opens the client picker modally and copies the name only when the dialog returns true.
        /// No query runs here; the name is used at the next search.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow selectWindow = new ClientSelectWindow();
            if (selectWindow.ShowDialog() == true)
            {
                ClientName = selectWindow.ClientName;
            }
        }
        private void Loaded()
        {

        }

        /// <summary>
        /// Builds the filter, stores the full SQL in QuerySql and loads the page for CurrentPage on
        /// a BackgroundWorker. Callers set CurrentPage first: QueryCommand resets it to 1, while
        /// Refresh and the paging commands keep it or move it.
        /// </summary>
        private void Query()
        {
            try
            {
                
               

                string strWhere = "";
                string strStatus = "";
                // Each clause below that uses a ? marker must add its value in the same order that
                // the clause is appended. The date clauses embed literal text and add nothing to
                // this list.
                parameters = new List<object>();
                
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // Oracle || concatenation keeps the name a bound value while still matching it
                    // anywhere inside cli.name.
                    strWhere += " and cli.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }

                if (IsDelivered != null)
                {
                    if (IsDelivered.Equals(1))
                    {
                        // This goes into strStatus, which fills slot {0} ahead of strWhere. It
                        // binds no parameters, so the parameter order is unaffected.
                        strStatus += " and nvl(f.STATUS,'') = 'SUCCESS'";
                    }
                    else
                    {
                        strStatus += " and (f.STATUS is null or f.STATUS <> 'SUCCESS')";
                    }
                }

                // The date is written as invariant yyyy-MM-dd text, for example "2023-05-04".
                if (StartTime != null)
                {
                    string startDate = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string toDate = $"{ "TO_DATE('"}{ startDate}{ "','yyyy-MM-dd')"}";
                    // trunc drops the time of day from CREATE_DATE, so both bounds are inclusive
                    // whole days. A start of 4 May keeps orders created at any time on 4 May.
                    strWhere += string.Format(" AND trunc(t.create_date)>={0}", toDate);
                }
                if (EndTime != null)
                {
                    string endDate = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string toDate = $"{ "TO_DATE('"}{ endDate}{ "','yyyy-MM-dd')"}";
                    strWhere += string.Format(" AND trunc(t.create_date)<={0}", toDate);
                }

                List<string> skl = new List<string>();
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // Splits on \r\n or a lone \r only. Text typed one value per line becomes one
                    // list entry per non-blank line, with surrounding spaces trimmed.
                    foreach (string s in Regex.Split(SKU, "\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!s.ToString().ToString().Trim().Equals(""))
                        {
                            string sKU = s.ToString().Trim();
                            skl.Add(sKU);
                        }
                    }

                    // The EXISTS test keeps an order when any of its items carries one of the
                    // listed SKUs. An order is returned once even if several of its items match.
                    strWhere += string.Format(" and exists(select null from t_sendout_item i where i.sendout_order_id = t.id and ({0}) ) ", BuildInCondition(skl, " i.sku "));
                }
                List<string> wbl = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    foreach (string s in Regex.Split(WaybillNumber, "\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!s.ToString().ToString().Trim().Equals(""))
                        {
                            string wBSc = s.ToString().Trim();
                            wbl.Add(wBSc);
                        }
                    }

                    // Matches any listed waybill number exactly; the values are bound through
                    // BuildInCondition rather than inlined.
                    strWhere += string.Format("and ({0})", BuildInCondition(wbl, " t.WAYBILL_NUM "));
                }
                
                if (!string.IsNullOrEmpty(Depot))
                {
                    strWhere += " and m.DEPOT_CODE = ? ";
                    parameters.Add(Depot);
                }
                if (!string.IsNullOrEmpty(Channel))
                {
                    strWhere += " and m.code= ? ";
                    parameters.Add(Channel);
                }
                if (Status != null)
                {
                    strWhere += " and t.STATUS= ? ";
                    parameters.Add(Status);
                }

                // Slots {0}, {1} and {2} receive the status filter, the other filters and the
                // ORDER BY, in that order.
                QuerySql = string.Format(BaseSql, strStatus, strWhere, BaseSqlOrder);

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The bound DataTable is cleared through the dispatcher. The ?. covers
                            // the first search, when DataList is still null.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            
                            IsLoading = true;
                            // GetPageSql runs the count query before returning the paged SQL. This
                            // one call therefore sets TotalPage and TotalCount and then fetches
                            // only the current window of rows.
                            DataTable accept = DataRequest.Query(GetPageSql(), parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                          
                            e.Result = accept;
                        }
                        catch (Exception ex)
                        {

                            // After an exception e.Result stays null. The completion handler then
                            // sets DataList to null and shows the empty-result toast in addition
                            // to this message.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // BackgroundWorker raises RunWorkerCompleted on the context that started
                        // it, here the UI thread, so the grid source is replaced directly.
                        DataList = (DataTable)e.Result;
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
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
        /// Turns a value list into one or more IN lists of ? markers, at most 1000 each, which is
        /// the cap Oracle places on an IN list, joined with OR. It adds the values to parameters in
        /// the same order. For example, 2500 SKUs give col in (1000 markers) or col in (1000) or
        /// col in (500), and parameters grows by 2500. Because it writes to the shared list, it
        /// must be called at the point where its text is appended.
        /// </summary>
        private string BuildInCondition(List<string> values, string column)
        {
            List<string> groups = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                parameters.AddRange(chunk);
            }
            return string.Join(" or ", groups);
        }

        /// <summary>
        /// Dispatches a context-menu action by name. The names are compared exactly and are
        /// distinct, so at most one branch runs per call.
        /// </summary>
        void Menu(string aOperType)
        {
            if (aOperType.Equals("ForwardTo"))
            {
                try
                {
                    // Ticked rows are found by parsing the IsSelected column with bool.Parse, so
                    // every row must hold True or False there. An empty selection makes ForwardTo
                    // do nothing.
                    List<string> waybillNoList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();

                    if (waybillNoList.Count > 0)
                    {
                        List<object> arg = new List<object>();
                        

                        try
                        {
                            IsLoading = true;
                            foreach (string in_item in waybillNoList)
                            {
                                // Each waybill becomes an object with a single in_item property,
                                // so the JSON body is an array such as
                                // [{"in_item":"W1"},{"in_item":"W2"}].
                                object temp_item = new
                                {
                                    in_item = in_item.ToString()
                                };
                                arg.Add(temp_item);
                            }

                            string jsonArg = JsonConvert.SerializeObject(arg);
                            // The post runs on the calling thread, with 300000 passed as its
                            // timeout argument.
                            Result<BatchResult> result = DataRequest.Post<BatchResult>(string.Format("/wlms/sendout/transit"), jsonArg, 300000, true);

                            if (result.Status != "success")
                            {
                                string msg = "";
                                // On failure each error entry becomes a line target:message, and
                                // all lines are shown together in one dialog.
                                foreach (ErrorList errorList in result.Data.errorList)
                                {
                                    msg += errorList.target?.ToString() + ":" + errorList.message + "\r\n";
                                }
                                MessageUtils.ShowText(Language.Get("Lang.SendToDepotFailed"), msg);
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.SendSuccess"));
                            }
                            IsLoading = false;


                        }
                        catch (Exception ex)
                        {
                            // The busy flag is reset here because the exception skips the reset
                            // that follows the result handling.
                            IsLoading = false;
                            MessageBox.Show("Exception:" + ex.Message);
                            return;

                        }
                    }
                }
                catch (Exception ex)
                {

                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("Mod"))
            {
                try
                {
                    List<string> waybillNoList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                    // Editing needs exactly one ticked row. None or several show the same message,
                    // and a null DataList counts as none.
                    if (waybillNoList == null || waybillNoList.Count != 1)
                    {
                        MessageBox.Show(Language.Get("Lang.OnlyOneCanBeSelected"));
                        return;
                    }
                    // The editor's Row is taken from DefaultView, so it receives a DataRowView of
                    // the ticked row, the same row object the grid shows.
                    OutBoundRecordEditWindow editWindow = new OutBoundRecordEditWindow();
                    (editWindow.DataContext as OutboundRecordEditViewModel).Row = DataList.DefaultView.Cast<DataRowView>().First(v => bool.Parse(v["IsSelected"].ToString()));
                    editWindow.ShowDialog();
                    if (editWindow.DialogResult == true)
                    {
                        // Re-runs the current page so that edited values appear; CurrentPage is
                        // not reset.
                        Query();
                    }
                }
                catch (Exception ex)
                {

                    MessageBox.Show("Exception:" + ex.Message);

                }

            }
            if (aOperType.Equals("ReCal"))
            {
                try
                {

                    System.Text.StringBuilder ids = new System.Text.StringBuilder();
                    if (DataList != null)
                    {
                        // IDs that do not convert to int? are skipped. The rest are joined with
                        // commas and the trailing comma is removed, so rows with ID 12 and 15 give
                        // "12,15".
                        foreach (object value in DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"]).ToList())
                        {
                            int? id = Converter.Convert<int?>(value);
                            if (id != null)
                            {
                                ids.Append(id.ToString() + ",");
                            }
                        }
                        if (ids.Length > 0)
                        {
                            ids.Remove(ids.Length - 1, 1);
                        }
                    }
                    if (ids.Length == 0)
                    {
                        // Shown both when nothing is ticked and when DataList has not been loaded
                        // yet.
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    }
                    else
                    {
                        OrderFeeBatchWindow window = new OrderFeeBatchWindow();
                        (window.DataContext as OrderFeeBatchViewModel).Ids = ids.ToString();
                        // Opened with Show rather than ShowDialog, so the batch window is modeless
                        // and the list is not refreshed when it closes.
                        window.Show();
                    }

                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message);
                }

            }
            if (aOperType.Equals("BatchMod"))
            {
                try
                {
                    OrderUpdateWindow orderUpdateWindow = new OrderUpdateWindow();
                    // Modal, but its result is not read, so the list keeps its current rows until
                    // the user refreshes.
                    orderUpdateWindow.ShowDialog();
                }
                catch (Exception ex)
                {

                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("Cancel"))
            {
                MessageUtils.IsDoing();
            }
        }

        private void UnLoaded()
        {

        }
        private void Refresh()
        {
            Query();
        }
        public void Search(string str)
        {
           
        }
        /// <summary>
        /// A double-click goes through the Mod path, so it edits the single ticked row, not the
        /// clicked one, and still requires exactly one tick.
        /// </summary>
        private void RowDoubleClick()
        {
            Menu("Mod");
        }

        /// <summary>
        /// Re-reads one order by wrapping BaseSql in an outer query filtered on id. It then copies
        /// the first returned row's values into every DataList row with that ID, updating them in
        /// place instead of reloading the page.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            string sql = $@"select * from
                                            ( {BaseSql} ) where id={id} ";
            var table = DataList.Clone();
            table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue,true);
            var dRow = table?.Rows[0];
            DataList.Select($"[ID] = {id}").ToList().ForEach((r) =>
            {
                r.ItemArray = dRow.ItemArray;
            });
        }
        /// <summary>
        /// ForwardTo and Mod become visible only with the SendoutSend and SendoutMod permissions;
        /// ReCal and Cancel are shown to everyone.
        /// </summary>
        private void MenuInit()
        {

            if (UserPermition.HasPermition("SendoutSend"))
            {
                Permition.ForwardToVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("SendoutMod"))
            {
                Permition.ModVisible = Visibility.Visible;
            }
            Permition.ReCalVisible = Visibility.Visible;
            Permition.CancelVisible = Visibility.Visible;
        }

        #region Pager
        /// <summary>
        /// Wires the four paging commands. It runs from the constructor, before any query, while
        /// TotalPage is still 0.
        /// </summary>
        private void PagerCtor()
        {
            FirstPageCommand = new DelegateCommand(First);
            LastPageCommand = new DelegateCommand(Last);
            PreviousPageCommand = new DelegateCommand(Previous);
            NextPageCommand = new DelegateCommand(Next);
        }

        public DelegateCommand FirstPageCommand { get; set; }
        public DelegateCommand LastPageCommand { get; set; }
        public DelegateCommand PreviousPageCommand { get; set; }
        public DelegateCommand NextPageCommand { get; set; }
        private int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }
        private int _totalPage;
        public int TotalPage
        {
            get { return _totalPage; }
            set
            {
                _totalPage = value;
                RaisePropertyChanged("TotalPage");
            }
        }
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
        /// Rows per page, 1000 by default. The setter caps the value at the number read from the
        /// Lang.CountPerPage resource and shows a toast when it caps. It also resets CurrentPage to
        /// 1, but it does not run a query itself.
        /// </summary>
        private int _pageNum = 1000;
        public int PageNum
        {
            get { return _pageNum; }
            set
            {
                int maxValue = Convert.ToInt32(Language.Get("Lang.CountPerPage"));
                if (value > maxValue)
                {
                    _pageNum = maxValue;
                    Toast.Show(Language.Get("Lang.MaxPerPageNum", "Lang.CountPerPage"));
                }
                else
                {
                    _pageNum = value;
                }

                CurrentPage = 1;
                RaisePropertyChanged("PageNum");
            }
        }
        /// <summary>
        /// Full filtered and ordered SQL from the last Query. GetTotalPage and GetPageSql wrap it,
        /// and it runs only together with the matching parameters list.
        /// </summary>
        private string _querySql;
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }
        /// <summary>
        /// While TotalPage is 0, as before the first search or after an empty one, CurrentPage 1 is
        /// not below it. Next and Last then only show the last-page toast.
        /// </summary>
        private void Next()
        {
            if (CurrentPage < TotalPage)
            {
                CurrentPage++;
                Query();
            }
            else
            {
                Toast.Show(Language.Get("Lang.AlreadyTheLastPage"));
            }

        }
        private void Previous()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                Query();
            }
            else
            {
                Toast.Show(Language.Get("Lang.AlreadyTheFirstPage"));
            }
        }
        private void Last()
        {
            if (CurrentPage < TotalPage)
            {
                CurrentPage = TotalPage;
                Query();
            }
            else
            {
                Toast.Show(Language.Get("Lang.AlreadyTheLastPage"));
            }
        }
        private void First()
        {
            if (CurrentPage != 1)
            {
                CurrentPage = 1;
                Query();
            }
            else
            {
                Toast.Show(Language.Get("Lang.AlreadyTheFirstPage"));
            }
        }

        /// <summary>
        /// Calls GetTotalPage first, so every page load also runs the count query. The inner query
        /// numbers rows up to PageNum*CurrentPage, and the outer query keeps those above
        /// PageNum*(CurrentPage-1). With PageNum 1000 and CurrentPage 3 this keeps rows 2001 to
        /// 3000 of the ordered result.
        /// </summary>
        private string GetPageSql()
        {
            List<int> pageInfos = GetTotalPage();
            TotalPage = pageInfos[0];
            TotalCount = pageInfos[1];
            return "SELECT * FROM ( select rownum rn, mt.* from (" + QuerySql + ") mt where rownum <= " + (Convert.ToInt32(PageNum) * Convert.ToInt32(CurrentPage)).ToString() + " ) where rn > " + (Convert.ToInt32(PageNum) * (Convert.ToInt32(CurrentPage) - 1)).ToString();
        }
        /// <summary>
        /// Returns [page count, row count], with the page count rounded up: 2500 rows at 1000 per
        /// page give 2.5, so 3 pages. Any failure yields [0, 0], which leaves the pager showing no
        /// pages while the page query still runs.
        /// </summary>
        private List<int> GetTotalPage()
        {
            string totalPageSql = "select count(1) CNT from (" + QuerySql + ")";
            DataTable table = null;
            try
            {
                table = DataRequest.Query(totalPageSql, parameters.ToArray(),DataColumnUtils.IsSelectedDefaultFalse);
                List<int> pageInfos = new List<int>();
                double page = Convert.ToDouble(table.Rows[0]["CNT"]) / Convert.ToDouble(PageNum);
                pageInfos.Add(Convert.ToInt32(Math.Ceiling(page)));
                pageInfos.Add(Convert.ToInt32(table.Rows[0]["CNT"]));
                return pageInfos;
            }
            catch (Exception)
            {
                return new List<int>() { 0, 0 };
            }

        }
        #endregion
    }
}
