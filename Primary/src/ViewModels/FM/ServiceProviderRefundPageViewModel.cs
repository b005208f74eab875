/*
 * Backs the provider refund list screen. The filter properties bound from the view feed Query,
 * which builds a SQL statement with positional '?' placeholders, runs it on a BackgroundWorker and
 * publishes the rows through DataTable. Row holds the grid selection that Modify and Delete act
 * on. Add and Modify open the refund window and re-run Query when it closes with a true result,
 * while Delete removes the row locally once the server confirms. SelectSeriveProvide narrows
 * DataService from the full SaveService list by the Server text, and Export hands the loaded
 * DataTable and a column layout to a separate export window.
 */
namespace Primary.ViewModels.FM
{
    using ServiceProvider = Primary.Models.ServiceProvider;
    using Controls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using Core.Proxy;
    using Newtonsoft.Json;
    using Primary.Data;
    using Primary.Ext;
    using Primary.Models;
    using Primary.Models.Settings;
    using ColumnSettingModel = BRIVABEX.Models.Settings.ColumnSettingModel;
    using Column = BRIVABEX.Models.Column;
    using Primary.Utils;
    using Primary.Views.FM;
    using Primary.Views.WIN;
    using Export;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using System.Data;
    using BRIVABEX.Models.Settings;

    /// <summary>
    /// 服务商退款ViewModel
    /// </summary>
    class ServiceProviderRefundPageViewModel : NotificationObject
    {
        //条件搜索服务商软处理
        private List<ServiceProvider> _dataService;
        /// <summary>
        /// Complete provider list that every name search starts from; only DataService is ever
        /// replaced by filtered results.
        /// </summary>
        private List<ServiceProvider> _saveService;

        #region Private
        // 数据源
        DataTable _dataTable;

        //开始时间
        DateTime? _beginDate;

        //结束时间
        DateTime? _endDate;

        //服务商ID
        int? _serviceProviderId;

        //退款状态
        int? _refundState;

        //运单号码
        string _waybillNumber;

        //运输单号
        string _transportNumber;

        //批次号码
        string _batchNumber;

        //选择行
        DataRowView _row;

        //菜单的显示与隐藏
        private Visibility _menuVisible;
        #endregion

        #region  command

        /// <summary>
        /// Takes the grid itself so Export can read the grid's ColumnManager id and look up its
        /// saved column layout.
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand SelectSerCommand { get; private set; }

        /// <summary>
        /// Takes no parameter: every query starts from the current filter values and replaces the
        /// whole table.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand ModifyCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        #endregion

        //服务商
        public string _server = "";

        /// <summary>
        /// Starts false, so no busy state shows until the constructor's first Query sets it.
        /// </summary>
        bool _isLoading = false;

        public ServiceProviderRefundPageViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            ModifyCommand = new DelegateCommand(Modify);
            DeleteCommand = new DelegateCommand(Delete);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            // SelectSeriveProvide reads Server when it runs, so the view must push the typed text
            // into Server before invoking this command.
            SelectSerCommand = new DelegateCommand(SelectSeriveProvide);

            // DataService and SaveService are built from separate provider instances, so filtering
            // DataService never narrows the list that later searches start from.
            DataService = new DynamicDataProvider().ServiceProvider;
            SaveService = new DynamicDataProvider().ServiceProvider;
            // Loads the initial grid with no filters, so the first view lists all refunds.
            Query();
        }

        //获取或设置 服务商中的值
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
                // The name passed must match the property name exactly, or bound controls do not
                // refresh; every setter here raises the notification even when the value is
                // unchanged.
                this.RaisePropertyChanged("Server");
            }
        }

        /// <summary>
        /// 执行绑定 SaveService
        /// </summary>
        public List<ServiceProvider> SaveService
        {
            get
            {
                return _saveService;
            }
            set
            {
                _saveService = value;
                RaisePropertyChanged("SaveService");
            }
        }

        /// <summary>
        /// 执行绑定服务商数据
        /// </summary>
        public List<ServiceProvider> DataService
        {
            get
            {
                return _dataService;
            }
            set
            {
                _dataService = value;
                // The view sees a new list only through this notification, so filtering assigns a
                // whole new list rather than editing the current one in place.
                RaisePropertyChanged("DataService");
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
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
        /// 查询后得数据集
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                // Assigning a new table swaps the grid's source, while Query's Clear empties the
                // current table in place without raising this notification.
                RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }

        /// <summary>
        /// 结束是时间
        /// </summary>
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
        /// 服务商ＩＤ
        /// </summary>
        public int? ServiceProviderId
        {
            get
            {
                return _serviceProviderId;
            }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }

        /// <summary>
        /// 退款状态
        /// </summary>
        public int? RefundState
        {
            get
            {
                return _refundState;
            }
            set
            {
                _refundState = value;
                RaisePropertyChanged("RefundState");
            }
        }

        /// <summary>
        /// 运单编号
        /// </summary>
        public string WaybillNumber
        {
            get
            {
                return _waybillNumber;
            }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }

        /// <summary>
        /// 运输编号
        /// </summary>
        public string TransportNumber
        {
            get
            {
                return _transportNumber;
            }
            set
            {
                _transportNumber = value;
                RaisePropertyChanged("TransportNumber");
            }
        }

        /// <summary>
        /// 批次号码
        /// </summary>
        public string BatchNumber
        {
            get
            {
                return _batchNumber;
            }
            set
            {
                _batchNumber = value;
                RaisePropertyChanged("BatchNumber");
            }
        }

        /// <summary>
        /// 选中的行
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// 获取或设置菜单选项的显示与隐藏
        /// </summary>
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
         
        #region Action
        /// <summary>
        /// 查询数据
        /// </summary>
        public void Query()
        {
            try
            {
                
                // Each filter adds exactly one value per '?' it appends to condition, and in the
                // same order.
                var parameters = new List<object>();
                string condition = "";
                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date's
                    // 'yyyy-MM-dd' mask.
                    string beginDate = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDate);
                    // trunc drops the time of day, so the comparison is by whole day: a refund
                    // modified at 18:30 on the end date still matches. The date filter uses
                    // modify_date, not refund_date.
                    condition += " and trunc(t.modify_date)>=to_date(?,'yyyy-MM-dd')";
                }

                if (EndDate.HasValue)
                {
                    string endDate = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDate);
                    condition += " and trunc(t.modify_date)<=to_date(?,'yyyy-MM-dd')";
                }

                // The raw status code is compared with t.status here, before decode turns it into
                // display text in the select list.
                if (RefundState.HasValue)
                {
                    parameters.Add(RefundState);
                    // These fragments start with "AND" and end with a space, which relies on the
                    // text that comes before them already ending in whitespace.
                    condition += string.Format("AND t.status = ? ");
                }

                if (!string.IsNullOrEmpty(BatchNumber))
                {
                    parameters.Add(BatchNumber);
                    condition += string.Format("AND t.batch_num = ? ");
                }


                List<string> numbers = new List<string>();
                // IsNullOrWhiteSpace keeps text made only of spaces or newlines out, so any input
                // that passes holds at least one number for BuildInCondition.
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // Each entered line is one number. Blank lines are skipped, and a number is
                    // replaced by WaybillNumberRule.ReturnNo's result whenever that result is
                    // non-empty.
                    string[] lines = System.Text.RegularExpressions.Regex.Split(WaybillNumber, "\n", RegexOptions.IgnoreCase);
                    foreach (var line in lines)
                    {
                        // Trim also strips the "\r" left by splitting "\r\n" text on "\n" alone:
                        // "A1\r\nB2" splits into "A1\r" and "B2", and both become clean numbers.
                        if (line.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string number = line.ToString().Trim();
                        var strpost = WaybillNumberRule.ReturnNo(number);
                        if (!string.IsNullOrEmpty(strpost))
                        {
                            number = strpost;
                        }
                        numbers.Add(number);
                    }
                    // The placeholders are positional, so values must enter parameters in the same
                    // order as their '?' marks appear in the condition. BuildInCondition appends
                    // the numbers only after the earlier filters have added theirs.
                    condition += string.Format("and t.id in (select i.refund_id from t_service_provider_refund_item i where ({0})) ", BuildInCondition(numbers, "i.waybill_num ", parameters));
                }

                if (!string.IsNullOrWhiteSpace(TransportNumber))
                {
                    // Transport numbers go through the same per-line split, trim and ReturnNo
                    // substitution, then match refund items by transfer_num instead of
                    // waybill_num.
                    string[] lines = System.Text.RegularExpressions.Regex.Split(TransportNumber, "\n", RegexOptions.IgnoreCase);
                    foreach (var line in lines)
                    {
                        if (line.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string number = line.ToString().Trim();
                        var strpost = WaybillNumberRule.ReturnNo(number);
                        if (!string.IsNullOrEmpty(strpost))
                        {
                            number = strpost;
                        }
                        numbers.Add(number);
                    }
                    condition += string.Format("and t.id in (select i.refund_id from t_service_provider_refund_item i where ({0})) ", BuildInCondition(numbers, "i.transfer_num ", parameters));
                }

                if (ServiceProviderId.HasValue)
                {
                    // Added last among the filters, so its value sits in the final placeholder
                    // position, just before the ordering.
                    parameters.Add(ServiceProviderId);
                    condition += " and t.service_provider_id = ?";
                }

                // No separator comes before "order by", so every condition above must end in a
                // form that can be directly followed by it.
                condition += "order by t.service_provider_id desc";

                // decode maps status 0, 1 and 2 to display text and gives null for any other code.
                // Dates come back as 'yyyy-mm-dd hh24:mi' strings, so the grid and the export show
                // text, not DateTime values. remainamount is amount minus refund_amount: 500 and
                // 120 give 380.
                string command = string.Format(@"
                                               select t.id,
                                               sp.name provider_name,
                                               t.service_provider_id,
                                               t.batch_num, 
                                               to_char(t.refund_date, 'yyyy-mm-dd hh24:mi') as refund_date,
                                               t.amount,
                                               t.refund_amount,
                                               t.create_user, 
                                                to_char(t.create_date, 'yyyy-mm-dd hh24:mi') as create_date,
                                               t.modify_user, 
                                               to_char(t.modify_date, 'yyyy-mm-dd hh24:mi') as modify_date,
                                               decode(t.status,0,'未完成',1,'未冲销',2,'已冲销') status,
                                               t.memo,
                                              (t.amount - t.refund_amount) remainamount
                                          from T_SERVICE_PROVIDER_REFUND t left join t_service_provider sp
                                               on t.service_provider_id = sp.id
                                                where 1=1  {0}  ", condition);
                // The query runs on a BackgroundWorker. The result is assigned to DataTable in
                // RunWorkerCompleted, where IsLoading is also reset.
                if (!string.IsNullOrEmpty(command))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // DoWork runs on a pool thread, so clearing the bound table is sent to
                            // the UI thread with a blocking Invoke, and the grid empties before
                            // the request starts.
                            Application.Current.Dispatcher.Invoke(new System.Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // parameters is captured by the lambda and already complete before
                            // RunWorkerAsync, so its order matches the '?' marks in command.
                            var result = DataRequest.Query(command, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            // When the request throws, the message box is raised from the worker
                            // thread and e.Result is never set.
                            MessageBox.Show(ex.Message);
                        }
                    };

                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // When the query failed, e.Result is null, so DataTable becomes null
                        // instead of keeping the old rows, and Export then reports that data is
                        // required.
                        this.DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    // Query returns right after this call and the table arrives later, so Add and
                    // Modify do not have the new rows when their Query call returns.
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 生成带参数占位符的 IN 条件（每组最多1000项）
        /// </summary>
        private static string BuildInCondition(List<string> values, string column, List<object> parameters)
        {
            // An empty list gives a condition that matches nothing and adds no parameters.
            if (values.Count == 0)
            {
                return "1=0";
            }
            var groups = new List<string>();
            // Splits the values into runs of at most 1000 placeholders each, within Oracle's limit
            // for a single IN list. Example: 2500 numbers give three groups of 1000, 1000 and 500
            // placeholders, joined by "or".
            for (int start = 0; start < values.Count; start += 1000)
            {
                int count = Math.Min(1000, values.Count - start);
                groups.Add(column + " in (" + string.Join(",", Enumerable.Repeat("?", count)) + ")");
                // Appends to the caller's list in place, after the values the earlier filters
                // added, in the same order as the placeholders just written.
                parameters.AddRange(values.GetRange(start, count).Cast<object>());
            }
            // The caller wraps this result in parentheses, so the or-chain does not mix with the
            // surrounding "and" filters.
            return string.Join(" or ", groups);
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        public void Add()
        {
            try
            {
                var win = new ServiceProviderBillAddRefundWindow();
                var result = win.ShowDialog();
                // ShowDialog returns bool?, and only an explicit true reloads; closing or
                // cancelling leaves the current grid and filters as they are.
                if (result == true)
                {
                    this.Query();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 修改数据
        /// </summary>
        void Modify()
        {
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            try
            {
                // Same window as Add; setting RefundRow before ShowDialog opens it on the selected
                // refund instead of a blank one.
                var win = new ServiceProviderBillAddRefundWindow();
                (win.DataContext as ServiceProviderBillAddRefundWindowViewModel).RefundRow = Row;
                var result = win.ShowDialog();
                if (result == true)
                {
                    this.Query();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 删除选中的数据
        /// </summary>
        void Delete()
        {
            if (Row == null)
            {
                // With no row selected, the user is asked to pick one and nothing is posted.
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }

            // The endpoint takes a JSON array of id objects; here it always holds exactly one
            // element, the selected row's id.
            List<dynamic> list = new List<dynamic>();
            //获取到选中的数据
            list.Add(new { id = Row["id"] });
            string jsonStr = JsonConvert.SerializeObject(list);
            // The post runs synchronously on the UI thread with a 300000 ms (5 minute) timeout,
            // and sends the row's id value as it stands, with no conversion.
            Result<int?> result = DataRequest.Post<int?>("/serviceProviderBill/refund/delete", jsonStr, 300000, true);
            // Only the exact status "success" counts. On success the row is taken out of the
            // loaded table rather than re-running Query, so the other rows stay as they are; any
            // other status leaves the grid unchanged.
            if (result.Status == "success")
            {
                //添加成功信息提示
                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                //界面显示数据移除
                DataTable.Rows.Remove(Row.Row);
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.DeleteFailed"));
            }
        }

        /// <summary>
        /// 匹配选择服务商
        /// </summary>
        private void SelectSeriveProvide()
        {
            try
            {
                // An empty filter restores the full provider list. Otherwise the match is a
                // case-sensitive substring match on Name against the unfiltered SaveService copy.
                if (string.IsNullOrEmpty(Server.ToString()))
                {
                    // Assigns the SaveService instance itself, not a copy.
                    DataService = _saveService;
                }
                else
                {
                    // Builds a new list on each search, so SaveService is never changed; a
                    // provider whose Name is null throws here, and the error is shown in the
                    // message box below.
                    DataService = SaveService.Where(p => p.Name.Contains(Server)).ToList();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="grid">DataGrid</param>
        private void Export(DataGrid grid)
        {
            // Export needs a queried table with columns; a null table or one with no columns stops
            // here.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Saved column settings are keyed by the grid's ColumnManager id. When there is no
            // saved entry for this grid, the fixed default column list below is exported.
            string key = (string)grid.GetValue(ColumnManager.IdProperty);
            // Setting maps grid ids to saved column lists; a null model, a null grid id or a
            // missing entry each leave exportColumn empty.
            ColumnSettingModel columnSettingModel = Core.Proxy.SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> exportColumn = new List<Column>();
            if (columnSettingModel != null && key != null && columnSettingModel.Setting.ContainsKey(key))
            {
                exportColumn = columnSettingModel.Setting[key];
            }
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            foreach (var col in exportColumn)
            {
                // Saved columns are exported by header and path as stored, with no value
                // converter, so STATUS goes out as the text produced by decode.
                columns.Add(new ExcelGridTextColumn(col.Header, col.Path));
            }
            // The defaults also apply when a saved entry exists but holds no columns.
            if (columns.Count.Equals(0))
            {
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BatchNumber"), "BATCH_NUM"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceProvider"), "PROVIDER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RefundState"), "STATUS"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RefundAmount"), "REFUND_AMOUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RemainAmount"), "REMAINAMOUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifyDate"), "MODIFY_DATE"));
            }
            // The export window is given the loaded DataTable, not a fresh query, and opens
            // non-modal with Show, so the list screen stays usable while it is open.
            ExportWindow win = new ExportWindow();
            (win.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.ServiceProviderRefund");
            win.Show();
        }

        
        #endregion
    }
}
