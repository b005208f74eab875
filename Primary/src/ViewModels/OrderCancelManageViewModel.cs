/*
 * Backs a WPF screen for managing order-intercept (cancel) records. The constructor sets a
 * permission flag and runs the first query. Query builds a parameterised SQL filter from the bound
 * search fields and loads up to 5000 rows on a BackgroundWorker. The add, update and feedback
 * actions each open a modal window and re-run Query only when that window returns true. Delete
 * marks each checked row with status 0, which the query's t.status != 0 clause then hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Core.Proxy;
using System.Data;
using Primary.Views.CS;
using Primary.Utils;
using Primary.Views.WIN;
using System.Windows;
using System.ComponentModel;

namespace Primary.ViewModels
{

    /// <summary>
    /// Every property setter raises PropertyChanged, even when the value is unchanged, so bound
    /// controls refresh on each assignment.
    /// </summary>
    public class OrderCancelManageViewModel : NotificationObject
    {
       
        //切换单号类型
        public DelegateCommand<string> NumCommand { get; private set; }
        //查询
        public DelegateCommand QueryCommand { get; private set; }

        //添加
        public DelegateCommand AddCommand { get; private set; }

        //删除
        public DelegateCommand DeleteCommand { get; private set; }

        //修改
        public DelegateCommand UpdateCommand { get; private set; }

        //反馈
        public DelegateCommand FeedBackCommand { get; private set; }

        //选择客户
        public DelegateCommand ClientCommand { get; private set; }

        /// <summary>
        /// 号码类型
        /// </summary>
        private string _numberType = Core.Proxy.Language.Get("Lang.Number");
        /// <summary>
        /// Query compares this value with the two localized labels "Lang.Number" and
        /// "Lang.MixedNumber". Any other value makes Query ignore WaybillNum altogether. It starts
        /// as the plain-number label, so the first search matches waybill numbers only.
        /// </summary>
        public string NumberType
        {
            get { return _numberType; }
            set { _numberType = value; RaisePropertyChanged("NumberType"); }
        }

        /// <summary>
        /// 修改操作按钮的显示
        /// </summary>
        private bool _isDisplayM;
        /// <summary>
        /// Set once in the constructor from the W_OrderIntercept permission, and mirrored as a
        /// visibility string in OrderInterceptAuth.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }


        /// <summary>
        /// 修改操作按钮的显示
        /// </summary>
        private string _orderInterceptAuth;
        /// <summary>
        /// Holds "Visible" or "Collapsed", the names of WPF Visibility values, so a view can bind
        /// to it as text instead of converting IsDisplayM.
        /// </summary>
        public string OrderInterceptAuth
        {
            get { return _orderInterceptAuth; }
            set { _orderInterceptAuth = value; RaisePropertyChanged("OrderInterceptAuth"); }
        }

        /// <summary>
        /// 客户Id
        /// </summary>
        private int? _clientId;
        /// <summary>
        /// Filled only by Client() from the selection dialog. Query filters on ClientName, not on
        /// this id.
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }

        /// <summary>
        /// 客户名称
        /// </summary>
        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }

        /// <summary>
        /// 是否正在加载查询
        /// </summary>
        private bool _isLoading=false;
        /// <summary>
        /// True from the start of a query until RunWorkerCompleted has run, whether the query
        /// succeeded or failed.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        private DataTable _dataTable;
        /// <summary>
        /// Replaced as a whole when each query completes. It becomes null if the worker threw,
        /// because e.Result is then never set.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        private DataRowView _row;
        /// <summary>
        /// 表格行
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        private string _WaybillNum;
        /// <summary>
        /// 运单或转单
        /// </summary>
        public string WaybillNum
        {
            // Query may overwrite this with the normalized number from WaybillNumberRule.ReturnNo,
            // and the bound text box then shows the rewritten value.
            get { return _WaybillNum; }
            set { _WaybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }

        private DateTime? _beginDate;
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set { _beginDate = value; RaisePropertyChanged("BeginDate"); }
        }

        private DateTime? _endDate;
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; RaisePropertyChanged("EndDate"); }
        }

        private string _source;
        /// <summary>
        /// 来源
        /// </summary>
        public string Source
        {
            get { return _source; }
            set { _source = value; RaisePropertyChanged("Source"); }
        }

        private int? _status;
        /// <summary>
        /// 状态
        /// </summary>
        public int? Status
        {
            // Null means no status filter. Rows with status 0 are still excluded, because the base
            // query always adds t.status != 0.
            get { return _status; }
            set { _status = value; RaisePropertyChanged("Status"); }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public OrderCancelManageViewModel()
        {
            // The permission check runs before the commands are created and before the first
            // query, so the buttons' visibility is set before any data appears.
            this.IsDisplayM = UserPermition.HasPermition("W_OrderIntercept");
            if (this.IsDisplayM)
            {
                OrderInterceptAuth = "Visible";
            }
            else
            {
                OrderInterceptAuth = "Collapsed";
            }

            NumCommand = new DelegateCommand<string>(NumChange);//切换单号类型
            QueryCommand = new DelegateCommand(Query);//查询
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);//删除
            UpdateCommand = new DelegateCommand(update);//修改
            FeedBackCommand = new DelegateCommand(FeedBack);//反馈
            ClientCommand = new DelegateCommand(Client);//选择客户
            // Runs the initial search with every filter empty. That returns the 5000 newest
            // intercept records that are not deleted.
            QueryCommand.Execute();

           
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // Each fragment appended below contains "?" placeholders, and the matching values
                // are added to parameters in the same order. Adding or reordering a filter must
                // keep the two lists in step.
                string orderCondition = "";
                List<Object> parameters = new List<object>();
                if (!string.IsNullOrEmpty(WaybillNum))
                {
                    if (NumberType == Core.Proxy.Language.Get("Lang.Number"))
                    {
                        // In plain-number mode the input goes through ReturnNo first. A non-empty
                        // result replaces WaybillNum, and an empty or null result leaves the typed
                        // text unchanged.
                        var no = WaybillNumberRule.ReturnNo(WaybillNum);
                        if (!string.IsNullOrEmpty(no))
                            WaybillNum = no;

                        orderCondition += string.Format(@"AND t.waybill_num = ? ");
                        parameters.Add(WaybillNum);
                    }
                    if (NumberType == Core.Proxy.Language.Get("Lang.MixedNumber"))
                    {
                        // The fragment has two placeholders, so the same number is added twice. A
                        // row matches when the text equals either its waybill number or the
                        // order's transfer number.
                        orderCondition += string.Format(@"and (t.waybill_num = ? or  o.transfer_num = ? ) ");
                        parameters.Add(WaybillNum);
                        parameters.Add(WaybillNum);
                    }
                }
                if (BeginDate.HasValue)
                {
                    // BeginDate is formatted in the YYYY-MM-DD HH24:MI:SS layout that to_date
                    // expects, whatever the current culture is.
                    orderCondition += string.Format(@"and trunc(t.create_date) >= to_date(?,'YYYY-MM-DD HH24:MI:SS') ");
                    parameters.Add(BeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                }
                if (EndDate.HasValue)
                {
                    // One day is added so the end date is inclusive. For example, an EndDate of
                    // 2020-03-05 becomes 2020-03-06 00:00:00. Because create_date is truncated,
                    // only rows up to 03-05 pass the < test.
                    string endDate = EndDate.ToString();
                    var temDate = DateTime.Parse(endDate);
                    temDate = temDate.AddDays(1);
                    var queryEndDate = temDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    orderCondition += string.Format(@"and trunc(t.create_date) < to_date(?,'YYYY-MM-DD HH24:MI:SS') ");
                    parameters.Add(queryEndDate);
                }

                // An empty or null Source adds no filter, so all sources are returned.
                if (!string.IsNullOrEmpty(Source))
                {
                    orderCondition += string.Format(@"AND t.source = ? ");
                    parameters.Add(Source);
                }

                if (Status.HasValue)
                {
                    orderCondition += string.Format(@"AND t.status = ? ");
                    parameters.Add(Status);
                }

                // Both sides are upper-cased and the value is wrapped in '%' wildcards, giving a
                // case-insensitive "contains" match. For example, "abc" matches a client named
                // "ABC Trading".
                if (!string.IsNullOrEmpty(ClientName))
                {
                    orderCondition += string.Format(@"and upper(c. name) like '%'||?||'%'");
                    parameters.Add(ClientName.ToUpper());
                }

                // The subquery sorts by create_date descending, and the outer rownum <= 5000 keeps
                // the newest 5000 matches. The intercept is linked to a pre-order by either its
                // waybill or its transfer number. The (+) outer join keeps pre-orders that have no
                // order (nvl maps a null order_id to 0). Clients whose feature is 'test' in any
                // case are dropped, while clients with a null feature are kept.
                string sql = $@"select * from
                                            (
                                             select t.id,
                                                     t.source,
                                                     t.reason,
                                                     t.description,
                                                     t.create_user,
                                                     t.create_date,
                                                     t.modify_user,
                                                     t.modify_date,
                                                     o.transfer_num,
                                                     t.status,
                                                     t.waybill_num,
                                                     o.client_id,
                                                     o.express_model_code,
                                                     c.name
                                                from t_order_intercept t,
                                                     t_order_pre p,
                                                     t_order o,
                                                     (select *
                                                        from t_client c
                                                       where upper(c.feature) != upper('test')
                                                          or c.feature is null) c
                                               where (t.waybill_num = p.waybill_num or t.waybill_num = p.transfer_num)
                                                 and nvl(p.order_id, 0) = o.id(+)
                                                 and p.client_id = c.id
                                                 and t.status != 0 {orderCondition} order by t.create_date desc) where rownum <= 5000 ";

                if (!string.IsNullOrEmpty(sql))
                {
                    // These run on the calling thread, before the worker starts, so UI-bound
                    // state is touched on the dispatcher.
                    DataTable?.Clear();
                    IsLoading = true;
                    BackgroundWorker bw = new BackgroundWorker();
                    // DoWork runs on a thread-pool thread. If the request throws, the message is
                    // shown and e.Result stays null.
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The call receives the placeholder values as an array in the order
                            // they were added. Delete later reads an "IsSelected" column from the
                            // table this returns.
                            var result = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(),DataColumnUtils.IsSelectedDefaultFalse, true);

                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // The completion handler is raised on the thread that called RunWorkerAsync.
                    // When Query starts from a UI command that is the dispatcher, so the bound
                    // DataTable and IsLoading are assigned there.
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void update()
        {
           
            // Reads the selected row's ID as a nullable int and hands it to the edit window's view
            // model before the dialog opens. The window must expose an
            // OrderCancelManageDetailEditViewModel as its DataContext.
            int? id = null;
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["ID"]);
                OrderCancelManageDetailEditWindow win = new OrderCancelManageDetailEditWindow();
                (win.DataContext as OrderCancelManageDetailEditViewModel).Id = id;
               bool? result = win.ShowDialog();
                // ShowDialog returns null or false when the window is closed without confirming.
                // Only an explicit true reloads the grid.
                if (result == true)
                {
                    Query();
                }
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 创建
        /// </summary>
        void Add()
        {
                       
            // Unlike update, no id is passed, so the detail window starts without an existing
            // record.
            OrderCancelManageDetailWindow win = new OrderCancelManageDetailWindow();
            bool? result = win.ShowDialog();
            if (result == true)
            {
                Query();
            }
        }


        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                // Collects the IDs of the rows whose IsSelected value parses as true. This is
                // independent of Row: only checked rows count, not the highlighted one. A null
                // DataTable gives a null list, which leads to the "please check" prompt.
                var deleteRowKeys = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (deleteRowKeys != null && deleteRowKeys.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected",
                        "Lang.Data"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        // Counts successful updates. Each id is posted on its own, and a failure
                        // shows a message for that id while the loop carries on. For example, with
                        // three checked rows and one failure, one error message appears, i ends at
                        // 2 and the grid reloads.
                        int i = 0;
                        foreach (var id in deleteRowKeys)
                        {
                            // Deleting sends status 0 through the update endpoint rather than
                            // removing the record. The re-query then hides the row through
                            // t.status != 0.
                            var m = new { Id = id.ToString(), Status = 0 };
                            string json = Newtonsoft.Json.JsonConvert.SerializeObject(m);
                            var response = DataRequest.Post<int?>("/orderIntercept/update", json, 300000, true);

                            if (response.Status == "success")
                            {
                                i++;
                            }
                            else
                            {
                                MessageBox.Show( "[" + id + "]" + Core.Proxy.Language.Get("Lang.DeleteFailed"));
                            }
                        }

                        // The grid reloads only if at least one post succeeded. When every post
                        // fails, the stale rows and their checkboxes stay as they were.
                        if (i > 0)
                        {
                            this.Query();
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
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 客户
        /// </summary>
        public void Client()
        {
            // On confirm both the id and the display name are copied from the dialog. Query uses
            // the name for its "contains" filter.
            ClientSelectWindow win = new ClientSelectWindow();
            bool? result = win.ShowDialog();
            if (result == true)
            {
                this.ClientId = win.ClientId;
                this.ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// 反馈
        /// </summary>
        void FeedBack()
        {
            int? id = null;
            if (Row != null)
            {
                // Mirrors update: the row's ID goes to the feedback window's view model before
                // ShowDialog, and the grid reloads only on a true result.
                id = Converter.Convert<int?>(Row["ID"]);
                

                OrderCancelManageFeedBackWindow win = new OrderCancelManageFeedBackWindow();
                (win.DataContext as OrderCancelManageFeedBackViewModel).Id = id;
                bool? result = win.ShowDialog();
                if (result == true)
                {
                    Query();
                }
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 切换号码类型
        /// </summary>
        void NumChange(string content)
        {
            // Flips between the two labels. When the argument equals the plain-number label, mixed
            // mode is chosen, and any other argument, null included, selects plain-number mode.
            // The view is expected to pass the current NumberType so that each click toggles the
            // mode.
            if (content == Core.Proxy.Language.Get("Lang.Number"))
            {
                NumberType = Core.Proxy.Language.Get("Lang.MixedNumber");
            }
            else
            {
                NumberType = Core.Proxy.Language.Get("Lang.Number");
            }
        }

    }
}
