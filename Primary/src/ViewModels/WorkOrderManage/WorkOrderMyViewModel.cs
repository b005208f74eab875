/*
 * Backs a WPF screen that lists work orders. It keeps filter values bound from the view, turns
 * them into extra WHERE conditions with positional ? parameters, and runs them with one large
 * Oracle query on a BackgroundWorker, loading the result into the DataTable Data. A
 * DispatcherTimer re-runs the first-window query every five minutes, and a second query mode
 * appends the next block of rows to the same table. Rows ticked through an IsSelected column drive
 * local removal, keep-only, snapshot and restore through SaveData, and the menu actions. Those
 * actions open dialogs and re-query when a dialog returns true. The placeholders in the built
 * clause and the entries in the parameter list must stay in the same order, because values bind by
 * position.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.WIN;
using Primary.Views.WorkOrderManage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.WorkOrderManage
{
    /// <summary>
    /// View model for the work order list. Filter properties feed Query, Data holds the grid rows,
    /// and SaveData holds a snapshot that Return can restore.
    /// </summary>
    public class WorkOrderMyViewModel : NotificationObject
    {
        /// <summary>
        /// Query text with a {0} slot after "where 1 = 1", so every appended condition can begin
        /// with "and". Because it goes through string.Format, any literal brace added to it must be
        /// doubled. Besides the client, user and type, each order gets an unread count (messages
        /// with no user_id and status 0), its newest message by send_time and newest remark by
        /// CREATE_DATE via row_number() = 1, and order data matched by waybill number from three
        /// unioned sources. Each source maps its own numeric status codes to labels.
        /// </summary>
        private string BaseSql;


        /// <summary>
        /// Wires every command to its handler, loads the type and status choice lists used as
        /// filters, starts the refresh timer and builds BaseSql. No query runs here. Rows appear
        /// only after Query or LoadWorkOrder is called, at the latest on the first timer tick five
        /// minutes later.
        /// </summary>
        public WorkOrderMyViewModel()
        {
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            QueryCommand = new DelegateCommand<string>(Query);
            NoTextCommand = new DelegateCommand(NoTextClick);
            TimeClickCommand = new DelegateCommand(TimeClick);
            UpdateBatchCommand = new DelegateCommand(UpdateBatch);
            ClientCommand = new DelegateCommand(Client);
            ReturnCommand = new DelegateCommand(Return);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            MenuCommand = new DelegateCommand<string>(Menu);
            // Both choice lists carry IsSelected flags, and Query reads the ticked entries' Value
            // to build IN filters on type_id and status.
            WorkOrderTypeData = new DynamicDataProvider().WorkOrderType;
            WorkOrderStatusNotIn0 = new EnumProvider().WorkOrderStatusNotIn0;
            // A DispatcherTimer raises Tick on the dispatcher thread that created it, so the
            // reload in timer_Tick starts from the UI thread.
            DispatcherTimer timer = new DispatcherTimer();
            // TimeSpan(0, 5, 0) is zero hours, five minutes, zero seconds.
            timer.Interval = new TimeSpan(0, 5, 0);
            timer.Tick += timer_Tick;
            timer.Start();
            timer.IsEnabled = true;
            // processing_time is whole hours from dispatch to completion for status 30, otherwise
            // from dispatch to now. For example, dispatch at 10:00 and completion at 14:00 the
            // next day gives 1.1667 days * 24 = 28. ColorCode is 1 for status 10 whose last
            // message is over 8 hours old, 2 for status 20 whose last message is over 48 hours
            // old, 3 for status 30, and 0 otherwise. An order with no messages has a null
            // send_time, so the first two tests fail. A waybill matched by several source or item
            // rows yields one row per match. Unlisted source status codes give a null label.
            BaseSql = @"SELECT w.*
                                FROM (SELECT t.id,
                               Unreadtb.Unread,
                               t.user_id,
                               t.waybill_num,
                               o.transfer_num,
                               o.customs_num,
                               o.refer_num,
                               o.status orderstatus,
                               o.ordertime,
                               o.name expresname,
                               o.package_num,
                               t.work_order_num,
                               (case
                                 when t.status = 30 then
                                  round((cast(t.complete_time AS DATE) -
                                        cast(t.dispatch_time AS DATE)) * 24)
                                 else
                                  round((cast(SYSDATE AS DATE) -
                                        cast(t.dispatch_time AS DATE)) * 24)
                               end) as processing_time,
                               (case
                                 when (sysdate - msg.send_time) * 24 > 8 and t.status = 10 then
                                  1
                                 when (sysdate - msg.send_time) * 24 > 48 and t.status = 20 then
                                  2
                                 when t.status = 30 then
                                  3
                                 else
                                  0
                               end) ColorCode,
                               msg.content lastmsg,
                               remark.content lastcontent,
                               t.complete_time,
                               t.create_user,
                               t.client_id,
                               t.urgency,
                               t.modify_user,
                               t.modify_date,
                               t.content,
                               t.Importance,
                               t.type_id,
                               t.title,
                               t.result,
                               t.status,
                               t.create_date,
                               t.dispatch_time,
                               c.name clientName,
                               c.manager_name,
                               u.name CustomerService1,
                               worktype.name typename,
                               t.satisfaction
                          FROM t_work_order t
                          left join t_client c
                            on t.client_id = c.auth_id
                          left join t_user u
                            on t.user_id = u.id
                          left join t_work_order_type worktype
                            on t.type_id = worktype.id
                          left join (SELECT count(m.id) Unread, t.id
                                      FROM t_work_order t
                                      left join t_work_order_msg m
                                        on t.id = m.work_order_id
                                     where m.user_id is null
                                       and m.status = 0
                                     group by t.id) Unreadtb
                            on t.id = Unreadtb.id
                          left join (SELECT o.waybill_num,
                                            o.create_date ordertime,
                                            o.transfer_num,
                                            o.customs_num,
                                            o.refer_num,
                                           (case o.status
                                             when 10 then
                                              '未发送'
                                             when 11 then
                                              '已发送'
                                             when 12 then
                                              '待发送'
                                             when 21 then
                                              '派送中'
                                             when 22 then
                                              '待取'
                                             when 20 then
                                              '转运中'
                                             when 30 then
                                              '已送达'
                                             when 41 then
                                              '包裹异常'
                                             when 42 then
                                              '操作异常'
                                             when 43 then
                                              '转运异常'
                                             when 44 then
                                              '清关异常'
                                             when 45 then
                                              '派送异常'
                                             when 46 then
                                              '入库截单'
                                             when 47 then
                                              '出库截单'
                                             when 50 then
                                              '退件'
                                             when 60 then
                                              '销毁'
                                             when 70 then
                                              '丢件'
                                             else
                                              null
                                           end) status,
                                           m.name,
                                           mi.package_num
                                      FROM jnettms.t_order o
                                      left join jnettms.t_express_model m
                                        on o.express_model_code = m.code
                                      left join jnettms.t_main_waybill_item mi
                                        on o.waybill_num=mi.waybill_num
                                    union all
                                    SELECT o.waybill_num as waybill_num,
                                           o.create_date ordertime,
                                           o.transfer_num,
                                           null customs_num,
                                           o.refer_no refer_num,
                                           (case o.status
                                             when 1 then
                                              '预录'
                                             when 2 then
                                              '拣货中'
                                             when 3 then
                                              '已出库'
                                             when 4 then
                                              '取消'
                                             when 21 then
                                              '派送中'
                                             when 22 then
                                              '待取'
                                             when 30 then
                                              '已送达'
                                             when 43 then
                                              '转运异常'
                                             when 45 then
                                              '派送异常'
                                             when 50 then
                                              '退件'
                                             when 60 then
                                              '销毁'
                                             when 70 then
                                              '丢件'
                                           end) status,
                                           e.name,
                                           null package_no
                                      FROM jnetwlms.t_sendout_order o
                                      left join jnetwlms.t_express_model e
                                        on o.MODEL_CODE = e.code
                                    union all
                                    SELECT o.waybill_num,
                                           o.create_date ordertime,
                                           null transfer_num,
                                           o.customs_num,
                                           o.refer_num,
                                           (case o.status
                                             when 10 then
                                              '待确认'
                                             when 20 then
                                              '转运换单'
                                             when 12 then
                                              '已入库'
                                             when 21 then
                                              '已计费'
                                             when 22 then
                                              '待确认'
                                             when 23 then
                                              '已订舱'
                                             when 24 then
                                              '已出库'
                                             when 30 then
                                              '起运港清关'
                                             when 33 then
                                              '转运中'
                                             when 40 then
                                              '目的地港清关'
                                             when 45 then
                                              '达到国外仓库'
                                             when 50 then
                                              '已签收'
                                             when 55 then
                                              '上架完成'
                                             when 60 then
                                              '退回'
                                             when 70 then
                                              '取消'
                                             when 80 then
                                              '其他异常'
                                           end) status,
                                           e.name,
                                           null package_no
                                      FROM jnetfba.t_order o
                                      left join jnetfba.t_product_channel e
                                        on o.express_model_code = e.code) o
                            on t.waybill_num = o.waybill_num
                          left join (SELECT t1.work_order_id,t1.content,t1.send_time
                                      FROM (select t.work_order_id,t.content,t.send_time,
                                                   row_number() over(partition by T.work_order_id order by T.send_time desc) rn
                                              from t_work_order_msg t) t1
                                     where rn = 1) Msg
                                on Msg.work_order_id = t.id
                              left join (SELECT t2.work_order_id,t2.content
                                       FROM (select t.work_order_id,t.content,
                                                    row_number() over(partition by T.work_order_id order by T.CREATE_DATE desc) rn
                                               from t_work_order_remark t
                                             ) t2 where rn = 1) remark
                                                     on remark.work_order_id = t.id
                             order by t.modify_date desc) w
                             where 1 = 1  {0}";

        }

        /// <summary>
        /// Reloads in mode "1" every five minutes with whatever filters are set at that moment.
        /// This resets the row window to PageCount and replaces Data, so rows appended with mode
        /// "2" and local removals are discarded.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            Query("1");
        }



        /// <summary>
        /// Opens ExportWindow for the current rows. The columns come from the saved column layout
        /// of the grid passed as the command parameter, or from a fixed default set when no layout
        /// is found. It stops with a message when Data is null or empty.
        /// </summary>
        private void Export(DataGrid grid)
        {
            if (this.Data == null || this.Data.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The grid's ColumnManager id is the key into the saved layouts. A grid without an id
            // leaves the list empty and so gets the default columns.
            string viewname = grid.GetValue(ColumnManager.IdProperty) as string;
            // A null settings object also leaves _columns empty, which leads to the default set
            // below.
            ColumnSettingModel settingModel = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> _columns = new List<Column>();
            if (settingModel != null && viewname != null)
            {
                if (settingModel.Setting.ContainsKey(viewname))
                {
                    _columns = settingModel.Setting[viewname];
                }
            }
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn> { };
            foreach (var column in _columns)
            {
                // Status, importance and urgency columns are recognised by their localized header
                // text and get formatters that turn the stored number into a display label. A
                // saved header must equal the current Language.Get result for one of these columns
                // to get its formatter.
                if (column.Header.Equals(Language.Get("Lang.WorkOrderState")))
                {
                    columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WorkOrderState"), "STATUS", (value) => ResourceUtils.Status("WorkOrderStatus", value)));
                }
                else if (column.Header.Equals(Language.Get("Lang.Importance")))
                {
                    columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Importance"), "IMPORTANCE", (value) => ResourceUtils.Enum("Importance", value)));
                }
                else if (column.Header.Equals(Language.Get("Lang.EmergencyLevel")))
                {
                    columns.Add(new ExcelGridTextColumn(Language.Get("Lang.EmergencyLevel"), "URGENCY", (value) => ResourceUtils.Enum("Urgency", value)));
                }
                else
                {
                    // Any other saved column is exported with its saved header and binding path,
                    // and no formatter.
                    columns.Add(new ExcelGridTextColumn(column.Header, column.Path));
                }
            }
            // Seventeen default columns follow, bound to the upper-case names Oracle returns for
            // the unquoted aliases in BaseSql.
            if (columns.Count.Equals(0))
            {
                if (this.Data == null || this.Data.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WorkOrderNumber"), "WORK_ORDER_NUM"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WayBillNum"), "WAYBILL_NUM"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENTNAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WorkOrderType"), "TYPENAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WorkOrderState"), "STATUS", (value) => ResourceUtils.Status("WorkOrderStatus", value)));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.EmergencyLevel"), "URGENCY", (value) => ResourceUtils.Enum("Urgency", value)));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Importance"), "IMPORTANCE", (value) => ResourceUtils.Enum("Importance", value)));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationTime"), "CREATE_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.DistributionTime"), "DISPATCH_TIME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.DealWithTime"), "COMPLETE_TIME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Description"), "CONTENT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "CUSTOMERSERVICE1"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BusinessDate"), "ORDERTIME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Satisfaction"), "SATISFACTION"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.PackingNum"), "PACKAGE_NUM"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESNAME"));

            }
            // The export window's view model receives this.Data, the column list and a localized
            // name, and the window is shown non-modally.
            var win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = this.Data;
            (win.DataContext as ExportViewModel).Columns = columns;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.MyWorkOderTotal");
            win.Show();
        }

        /// <summary>
        /// All commands are assigned in the constructor. MenuCommand takes a string naming the menu
        /// action, and QueryCommand takes the query mode passed to Query.
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand TimeClickCommand { get; private set; }
        public DelegateCommand UpdateBatchCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand NoTextCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }

        /// <summary>
        /// Set true inside each worker's DoWork and false in its RunWorkerCompleted, so it covers
        /// the database call of Query and LoadWorkOrder.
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
                this.RaisePropertyChanged("IsLoading");
            }

        }

        /// <summary>
        /// Selects which number column the No text filters in Query: null or "0" is the work order
        /// number, "1" the waybill, "2" any of four number columns, "3" the transfer number and "4"
        /// the customs number. Any other value adds no number filter.
        /// </summary>
        private string _noText;
        public string NoText
        {
            get { return _noText; }
            set
            {
                _noText = value;
                RaisePropertyChanged("NoText");
            }
        }

        /// <summary>
        /// Non-blank text limits results to orders that have at least one remark containing that
        /// text.
        /// </summary>
        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Query checks this against null, not empty, so an empty string still adds an exact
        /// CustomerService1 condition.
        /// </summary>
        private string _customerService;
        public string CustomerService
        {
            get { return _customerService; }
            set
            {
                _customerService = value;
                RaisePropertyChanged("CustomerService");
            }
        }

        /// <summary>
        /// Non-empty text is matched as a substring of create_user.
        /// </summary>
        private string _created;
        public string Created
        {
            get { return _created; }
            set
            {
                _created = value;
                RaisePropertyChanged("Created");
            }
        }

        /// <summary>
        /// Free text holding one number per line. Query splits it, trims each line and drops blank
        /// lines before building the IN lists.
        /// </summary>
        private string _no;
        public string No
        {
            get { return _no; }
            set
            {
                _no = value;
                RaisePropertyChanged("No");
            }
        }

        /// <summary>
        /// Holds one of five localized labels. It chooses the date column that BeginDate and
        /// EndDate filter, and TimeClick cycles through it. It starts on the creation time label.
        /// </summary>
        private string _time = Language.Get("Lang.CreationTime");
        public string Time
        {
            get { return _time; }
            set
            {
                _time = value;
                RaisePropertyChanged("Time");
            }
        }


        /// <summary>
        /// Only entries whose IsSelected is true take part in the status filter.
        /// </summary>
        List<IntEntry> _workOrderStatusNotIn0;
        /// <summary>
        /// 工单状态不为0.查询条件所用
        /// </summary>
        public List<IntEntry> WorkOrderStatusNotIn0
        {
            get { return _workOrderStatusNotIn0; }
            set
            {
                _workOrderStatusNotIn0 = value;
                RaisePropertyChanged("WorkOrderStatusNotIn0");
            }
        }

        /// <summary>
        /// Inclusive lower bound, by calendar day, on the date column chosen by Time. The time of
        /// day is dropped by formatting to yyyy-MM-dd.
        /// </summary>
        public DateTime? _beginDate;
        public DateTime? BeginDate
        {
            get
            {
                return _beginDate;
            }
            set
            {
                _beginDate = value;
                this.RaisePropertyChanged("BeginDate");
            }
        }

        /// <summary>
        /// Becomes PageArgument.RowsStart whenever Query runs in mode "1". Mode "2" then moves the
        /// window forward by 1000 from there.
        /// </summary>
        private int _pageCount;
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
            set
            {
                _pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// Inclusive upper bound, by calendar day, on the date column chosen by Time.
        /// </summary>
        public DateTime? _endDate;
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                this.RaisePropertyChanged("EndDate");
            }
        }

        /// <summary>
        /// Set only by LoadWorkOrder, to the number of rows it loaded. Query leaves it as it is.
        /// </summary>
        private int _workOrderCount = 0;
        public int WorkOrderCount
        {
            get { return _workOrderCount; }
            set
            {
                _workOrderCount = value;
                RaisePropertyChanged("WorkOrderCount");
            }
        }

        private int _workOrderProcessedForMe = 0;
        public int WorkOrderProcessedForMe
        {
            get { return _workOrderProcessedForMe; }
            set
            {
                _workOrderProcessedForMe = value;
                RaisePropertyChanged("WorkOrderProcessedForMe");
            }
        }



        private int _workOrderFedBackForMe = 0;
        public int WorkOrderFedBackForMe
        {
            get { return _workOrderFedBackForMe; }
            set
            {
                _workOrderFedBackForMe = value;
                RaisePropertyChanged("WorkOrderFedBackForMe");
            }
        }

        private int? _finishTodayToMe = 0;
        public int? FinishTodayToMe
        {
            get { return _finishTodayToMe; }
            set
            {
                _finishTodayToMe = value;
                RaisePropertyChanged("FinishTodayToMe");
            }
        }


        /// <summary>
        /// Substring filter on the client name. The picker in Client also fills it.
        /// </summary>
        public string _clientName;
        public string ClientName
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
        /// Importance, Urgency and Satisfaction each add an exact-match condition when non-null. A
        /// null value means no filter on that field.
        /// </summary>
        public int? _priority;
        public int? Importance
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
                RaisePropertyChanged("Importance");
            }
        }


        public int? _urgency;
        public int? Urgency
        {
            get
            {
                return _urgency;
            }
            set
            {
                _urgency = value;
                RaisePropertyChanged("Urgency");
            }
        }


        public int? _satisfaction;
        public int? Satisfaction
        {
            get { return _satisfaction; }
            set
            {
                _satisfaction = value;
                RaisePropertyChanged("Satisfaction");
            }
        }

        /// <summary>
        /// Filled together with ClientName by Client. Query filters on the name, not on this id.
        /// </summary>
        public int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// Table bound to the grid. Its rows use the upper-case column names from BaseSql plus an
        /// IsSelected column, which the selection methods read with bool.Parse. Any text other than
        /// True or False there makes bool.Parse throw.
        /// </summary>
        private System.Data.DataTable _data;
        public System.Data.DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }


        /// <summary>
        /// The grid's current row. Details reads its IDs, and Reply and Distribution refuse to run
        /// while it is null.
        /// </summary>
        private System.Data.DataRowView _row;
        public System.Data.DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }


        private System.Data.DataTable _workOrderStateData;
        public System.Data.DataTable WorkOrderStateData
        {
            get { return _workOrderStateData; }
            set
            {
                _workOrderStateData = value; RaisePropertyChanged("WorkOrderStateData");

            }
        }


        private List<IntEntry> _workOrderTypeData;
        public List<IntEntry> WorkOrderTypeData
        {
            get { return _workOrderTypeData; }
            set
            {
                _workOrderTypeData = value; RaisePropertyChanged("WorkOrderTypeData");

            }
        }
        /// <summary>
        /// Snapshot of ticked rows written by SaveSelected and copied back into Data by Return.
        /// </summary>
        private System.Data.DataTable _saveData;

        public System.Data.DataTable SaveData
        {
            get
            {
                return _saveData;
            }
            set
            {
                _saveData = value;
                // Only a non-empty table shows the restore control. Setting null or an empty table
                // leaves Visible as it was, and only Return collapses it again.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData");
            }
        }


        /// <summary>
        /// Holds a Visibility member name as text, "Visible" or "Collapsed", and starts collapsed.
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }
        /// <summary>
        /// Row count shown to the user, refreshed after each load and after each local removal or
        /// keep.
        /// </summary>
        private int _totalCount = 0;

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
        /// Builds the WHERE text and parameter list from the filter properties and loads rows in
        /// the background. Type "1" starts from the first window and replaces Data. Type "2"
        /// fetches the next 1000-row window and appends it to Data. Any other type reuses the
        /// current window and neither replaces nor appends.
        /// </summary>
        public void Query(string type)
        {
            try
            {
                // Each ? added to where needs exactly one entry here, added in the same order,
                // because the parameters bind by position.
                List<object> parameters = new List<object>();
                string where = "";
                // The value is bound and joined to % signs in SQL with ||, so text such as "abc"
                // matches any client name containing "abc".
                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameters.Add(ClientName);
                    where += " and w.clientName like '%'||?||'%'";

                }
                // When a user name is known, results are narrowed to that user: by manager_name
                // when both Permi checks return true, otherwise by CustomerService1. One account
                // name written in the code is exempt and sees all rows. An empty name adds no
                // restriction either.
                if (!string.IsNullOrEmpty(Core.Proxy.Environmental.Name))
                {
                    if (Environmental.Name != "张三")
                    {
                        if (Permi.IsHasQ_WorkOrder() && Permi.IsHasR_WorkOrder())
                        {
                            parameters.Add(Core.Proxy.Environmental.Name);
                            where += " and w.manager_name= ?";
                        }
                        else
                        {
                            parameters.Add(Core.Proxy.Environmental.Name);
                            where += " and w.CustomerService1 = ?";

                        }
                    }
                }

                // The nullable int values are added as they are, so the bound type follows the
                // property type.
                if (Importance != null)
                {
                    parameters.Add(Importance);
                    where += " and w.Importance = ?";
                }
                if (Urgency != null)
                {
                    parameters.Add(Urgency);
                    where += " and w.URGENCY = ?";
                }
                if (Satisfaction != null)
                {
                    parameters.Add(Satisfaction);
                    where += " and w.Satisfaction = ?";
                }

                // This can stack with the CustomerService1 condition added above, and then both
                // must hold.
                if (CustomerService != null)
                {
                    parameters.Add(CustomerService);
                    where += " and w.CustomerService1 = ?";
                }



                // The value is bound and joined to % signs in SQL, so it matches anywhere in
                // create_user.
                if (!string.IsNullOrEmpty(Created))
                {
                    parameters.Add(Created);
                    where += " and w.create_user like '%'||?||'%'";

                }

                #region workorder

                // Collects the trimmed, non-blank lines of No, which are then fed to
                // BuildInClause.
                List<String> NoList = new List<string>();
                //工单号文本框
                if (!string.IsNullOrWhiteSpace(No))
                {
                    // Splits on CRLF, CR or LF. For example "A1\r\n\r\n B2 " gives "A1", "" and "
                    // B2 ", which the loop turns into A1 and B2.
                    string[] ArrStr = Regex.Split(No, "\r\n|\r|\n", RegexOptions.IgnoreCase);
                    foreach (var ch in ArrStr)
                    {
                        if (ch.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string aa = ch.ToString().Trim();
                        NoList.Add(aa);
                    }
                    // Null and "0" both choose the work order number, so the plain search works
                    // before the view has set NoText.
                    if (NoText == "0" || NoText == null)
                    {
                        where += string.Format(("and {0}"), BuildInClause(NoList, (" w.work_order_num"), parameters));
                    }
                    //运单号查询
                    if (NoText == "1")
                    {
                        where += string.Format(("and {0}"), BuildInClause(NoList, (" w.waybill_num"), parameters));
                    }
                    // Each of the four BuildInClause calls adds the whole list to parameters
                    // again. With 3 numbers this mode adds 12 parameters, in the order of the four
                    // OR parts.
                    if (NoText == "2")
                    {
                        where += string.Format((" and ({0}"), BuildInClause(NoList, ("w.work_order_num"), parameters));
                        where += string.Format((" or {0}"), BuildInClause(NoList, ("w.waybill_num"), parameters));
                        where += string.Format((" or {0}"), BuildInClause(NoList, (" w.transfer_num"), parameters));
                        where += string.Format((" or {0})"), BuildInClause(NoList, (" w.customs_num"), parameters));
                    }
                    // Transfer numbers only. Rows with a null transfer_num never match.
                    if (NoText == "3")
                    {
                        where += string.Format((" and {0}"), BuildInClause(NoList, (" w.transfer_num"), parameters));
                    }
                    // Customs numbers only. The second union source has no customs number, so its
                    // rows never match here.
                    if (NoText == "4")
                    {
                        where += string.Format((" and {0}"), BuildInClause(NoList, (" w.customs_num"), parameters));
                    }
                }
                // The placeholder and its value are added back to back, so parameter order still
                // matches the clause order.
                if (!string.IsNullOrWhiteSpace(Memo))
                {
                    where += @"and w.id in (SELECT r.work_order_id
                                      FROM t_work_order_remark r
                                     where r.content like '%'||?||'%')";

                    parameters.Add(this.Memo);
                }
                // Only ticked entries count. With none ticked, or with any ticked entry whose
                // Value is null, no status filter is added. Each value adds one ?, and
                // Substring(1) drops the leading comma, so three values give "?,?,?".
                if (WorkOrderStatusNotIn0 != null)
                {
                    var StateList = WorkOrderStatusNotIn0.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                    if (StateList.Count > 0)
                    {
                        if (!StateList.Contains(null))
                        {
                            string status = "";
                            foreach (var id in StateList)
                            {
                                parameters.Add(id);
                                status += ",?";
                            }
                            if (!status.Contains(Language.Get("Lang.None")))
                            {
                                where += string.Format((" and w.status in ({0}) "), status.Substring(1));
                            }
                        }
                    }
                }
                // Same rule as the status filter, applied to type_id: no ticked entry, or a ticked
                // entry with a null Value, means no type filter.
                if (WorkOrderTypeData != null)
                {
                    var TypeList = WorkOrderTypeData.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                    if (TypeList.Count > 0)
                    {
                        if (!TypeList.Contains(null))
                        {
                            string typeid = "";
                            foreach (var id in TypeList)
                            {
                                parameters.Add(id);
                                typeid += ",?";
                            }
                            if (!typeid.Contains(Language.Get("Lang.None")))
                            {
                                where += string.Format("and w.type_id in ({0}) ", typeid.Substring(1));
                            }
                        }
                    }
                }

                // Both sides are compared as yyyy-MM-dd text. Its fixed width and zero padding
                // make text order equal date order, so the bound includes its whole day.
                if (BeginDate != null)
                {
                    string beginTime = BeginDate?.ToString("yyyy-MM-dd");
                    parameters.Add(beginTime);
                    // The parameter has already been added, so the chosen branch must append
                    // exactly one ? to keep positions aligned.
                    if (Time == Language.Get("Lang.CreationTime"))
                    {
                        where += " and to_char(w.create_date,'yyyy-MM-dd')>= ?";
                    }
                    else if (Time == Language.Get("Lang.DistributionTime"))
                    {
                        where += " and to_char(w.DISPATCH_TIME,'yyyy-MM-dd')>= ?";
                    }
                    else if (Time == Language.Get("Lang.CompleteTime"))
                    {
                        where += " and to_char(w.COMPLETE_TIME,'yyyy-MM-dd')>= ?";
                    }
                    else if (Time == Language.Get("Lang.BusinessDate"))
                    {
                        where += " and to_char(w.ordertime,'yyyy-MM-dd')>= ?";
                    }
                    else if (Time == Language.Get("Lang.ModifyDate"))
                    {
                        where += " and to_char(w.modify_date,'yyyy-MM-dd')>= ?";
                    }
                }
                // Mirrors the BeginDate block with <=. Setting both dates to the same day keeps
                // only that day's rows.
                if (EndDate != null)
                {
                    string endTime = EndDate?.ToString("yyyy-MM-dd");

                    parameters.Add(endTime);
                    if (Time == Language.Get("Lang.CreationTime"))
                    {
                        where += " and to_char(w.create_date,'yyyy-MM-dd')<= ?";
                    }
                    else if (Time == Language.Get("Lang.DistributionTime"))
                    {
                        where += " and to_char(w.DISPATCH_TIME,'yyyy-MM-dd')<= ?";
                    }
                    else if (Time == Language.Get("Lang.CompleteTime"))
                    {
                        where += " and to_char(w.COMPLETE_TIME,'yyyy-MM-dd')<= ?";
                    }
                    else if (Time == Language.Get("Lang.BusinessDate"))
                    {
                        where += " and to_char(w.ordertime,'yyyy-MM-dd')<= ?";
                    }
                    else if (Time == Language.Get("Lang.ModifyDate"))
                    {
                        where += " and to_char(w.modify_date,'yyyy-MM-dd')<= ?";
                    }

                }

                #endregion
                // Type "1" sets the window to RowsStart = PageCount and RowsEnd = 0. Type "2"
                // moves it forward by 1000: with PageCount 1000 the first load uses (1000, 0) and
                // the next "2" uses (2000, 1000). PageArgument is used through its type name, so
                // the window carries over between calls.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 1000;
                }
                // SqlUtils.ConvertSql receives the filled query and the two window bounds. The
                // query runs only when the result is non-empty.
                string sql = SqlUtils.ConvertSql(string.Format(BaseSql, where), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sql))
                {
                    if (type == "1")
                        this.Data?.Clear();
                    BackgroundWorker bw = new BackgroundWorker();
                    // DoWork runs off the UI thread. The database call happens here so the screen
                    // stays responsive. Data is cleared for type "1" on the UI thread before the
                    // worker starts.
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // The parameter list is not changed after RunWorkerAsync starts, so
                            // the array taken here has its final order.
                            System.Data.DataTable dt = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse,true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // After a failure e.Result stays unset. The completed handler then
                            // sees null, leaves Data untouched and only clears IsLoading.
                            MessageBox.Show(ex.Message);
                        }
                    };

                    // BackgroundWorker raises RunWorkerCompleted on the synchronization context
                    // captured when it started, here the UI thread. Data can therefore be replaced
                    // or extended here.
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        System.Data.DataTable dt = e.Result as System.Data.DataTable;
                        if (dt != null)
                        {
                            if (type == "1")
                                this.Data = dt;
                            if (type == "2")
                            {
                                foreach (System.Data.DataRow dr in dt.Rows)
                                {
                                    // Rows are copied by ItemArray, which is positional. The
                                    // appended table must have Data's column order, as it does
                                    // when both come from the same query text and column setup.
                                    this.Data.Rows.Add(dr.ItemArray);
                                }
                            }
                            TotalCount = this.Data.Rows.Count;
                        }
                        IsLoading = false;
                    };

                    bw.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Turns a list into a parenthesized OR of IN lists with at most 1000 placeholders each,
        /// and adds the values to parameters in placeholder order. This keeps each list within
        /// Oracle's limit of 1000 expressions per IN list. For example, 2500 values give three
        /// groups of 1000, 1000 and 500 joined by or.
        /// </summary>
        private static string BuildInClause(List<string> values, string column, List<object> parameters)
        {
            if (values.Count == 0)
            {
                // An empty list yields a condition that matches nothing and adds no parameters, so
                // the ? count and the parameter count still agree.
                return " 1 = 0 ";
            }
            List<string> groups = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                foreach (var value in chunk)
                {
                    parameters.Add(value);
                }
                // Column text is used as passed, including any leading space, followed by as many
                // ? as the chunk has values.
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
            }
            return " (" + string.Join(" or ", groups) + ") ";
        }

        /// <summary>
        /// Drops ticked rows from Data in memory only. Nothing is deleted in the database, and the
        /// next reload brings the rows back.
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (this.Data == null)
                {
                    MessageBox.Show((Language.Get("Lang.PleaseCheckTheData")));
                    return;
                }
                // ToList materializes the matches first, so removing rows in the loop does not
                // change a collection being enumerated.
                var datarows = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                foreach (var dr in datarows)
                {
                    Data.Rows.Remove(dr);
                }
                TotalCount = this.Data.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces Data with a new table that holds only the ticked rows. Assigning a new table
        /// raises the Data change for the grid.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (this.Data == null)
                {
                    MessageBox.Show((Language.Get("Lang.PleaseCheckTheData")));
                    return;
                }
                var datarows = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                DataTable dt = new DataTable();
                // Clone copies the schema without rows. The new DataTable created on the line
                // above is discarded.
                dt = Data.Clone();
                foreach (var dr in datarows)
                {
                    dt.Rows.Add(dr.ItemArray);
                }
                this.Data = dt;
                TotalCount = this.Data.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores a copy of the ticked rows in SaveData, which also shows the restore control when
        /// at least one row is ticked. Data itself is left as it is.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (this.Data == null)
                {
                    MessageBox.Show((Language.Get("Lang.PleaseCheckTheData")));
                    return;
                }
                var datarows = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                DataTable dt = new DataTable();
                dt = Data.Clone();
                foreach (var dr in datarows)
                {
                    dt.Rows.Add(dr.ItemArray);
                }
                this.SaveData = dt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the client picker modally and copies its id and name only when the dialog returns
        /// true. Cancelling keeps the previous client filter.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            bool? result = win.ShowDialog();
            if (result == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// Refused with a message when Permi.IsHasQ_WorkOrder() returns true. Otherwise it opens
        /// the batch update dialog and reloads from the first window when the dialog returns true.
        /// </summary>
        public void UpdateBatch()
        {
            if (Permi.IsHasQ_WorkOrder())
            {
                MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                return;
            }
            WorkOrdeUpdateBatchWindow win = new WorkOrdeUpdateBatchWindow();
            bool? result = win.ShowDialog();
            if (result == true)
            {
                Query("1");
            }
        }

        /// <summary>
        /// Steps Time through creation, distribution, completion, business and modify date, then
        /// back to creation. A Time value outside these five labels is left unchanged.
        /// </summary>
        public void TimeClick()
        {
            if (Time == Language.Get("Lang.CreationTime"))
            {
                Time = Language.Get("Lang.DistributionTime");
            }
            else if (Time == Language.Get("Lang.DistributionTime"))
            {
                Time = Language.Get("Lang.CompleteTime");
            }
            else if (Time == Language.Get("Lang.CompleteTime"))
            {
                Time = Language.Get("Lang.BusinessDate");
            }
            else if (Time == Language.Get("Lang.BusinessDate"))
            {
                Time = Language.Get("Lang.ModifyDate");
            }
            else if (Time == Language.Get("Lang.ModifyDate"))
            {
                Time = Language.Get("Lang.CreationTime");
            }
        }
        /// <summary>
        /// Toggles NoText between the localized waybill and work order labels. Any other value,
        /// including null, is left unchanged.
        /// </summary>
        public void NoTextClick()
        {
            if (NoText == Language.Get("Lang.WayBillNum"))
            {
                NoText = Language.Get("Lang.WorkOrderNumber");
            }
            else if (NoText == Language.Get("Lang.WorkOrderNumber"))
            {
                NoText = Language.Get("Lang.WayBillNum");
            }
        }


        /// <summary>
        /// Puts a copy of the snapshot back into Data and hides the restore control. Because Copy
        /// is used, later edits to Data do not alter SaveData, and Return can be used again. If
        /// SaveData is null, Data becomes null and reading Rows throws, which the catch reports in
        /// a message box.
        /// </summary>
        public void Return()
        {
            try
            {
                this.Data = SaveData?.Copy();
                Visible = "Collapsed";
                TotalCount = this.Data.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Dispatches on the action name. The checks are separate ifs, but the names differ, so at
        /// most one branch runs. Each modal dialog that returns true triggers a mode "1" reload.
        /// </summary>
        public void Menu(string type)
        {
            if (type == "Add")
            {

                // Same permission rule as UpdateBatch: a true result from IsHasQ_WorkOrder blocks
                // adding.
                if (Permi.IsHasQ_WorkOrder())
                {
                    MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                    return;
                }
                WorkOrderAddWindow win = new WorkOrderAddWindow();
                bool? result = win.ShowDialog();
                if (result == true)
                {
                    Query("1");
                }
            }

            // Batch add also requires IsHasQ_WorkOrder to be false.
            if (type == "BatchAdd")
            {

                if (Permi.IsHasQ_WorkOrder())
                {
                    MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                    return;
                }
                WorkOrderBatchAddWindow win = new WorkOrderBatchAddWindow();
                try
                {

                    // Shown non-modally, so no reload follows, and any exception from Show is
                    // ignored.
                    win.Show();
                }
                catch (System.Exception)
                {
                }
            }

            if (type == "Details")
            {
                WorkOrderReplyWindow win = new WorkOrderReplyWindow();
                // The window is created before this check, so with no current row it is simply
                // never shown.
                if (Row == null)
                {
                    return;
                }

                (win.DataContext as WorkOrderReplyViewModel).WorkOrderID = Core.Proxy.Converter.Convert<int?>(Row["ID"]);
                (win.DataContext as WorkOrderReplyViewModel).UserId = Core.Proxy.Converter.Convert<int?>(Row["USER_ID"]);
                (win.DataContext as WorkOrderReplyViewModel).ClientID = Core.Proxy.Converter.Convert<int?>(Row["CLIENT_ID"]);
                (win.DataContext as WorkOrderReplyViewModel).WorkOrderNumber = Core.Proxy.Converter.Convert<string>(Row["WORK_ORDER_NUM"]);


                // The reply window gets the current row's ID, USER_ID, CLIENT_ID and
                // WORK_ORDER_NUM, converted through Core.Proxy.Converter.
                bool? result = win.ShowDialog();
                if (result == true)
                {
                    Query("1");
                }
            }
            if (type == "Reply")
            {
                // Replying is refused only when IsHasQ_WorkOrder returns true and IsHasR_WorkOrder
                // returns false. A false first check lets the user through.
                if (Permi.IsHasQ_WorkOrder())
                {
                    if (!Permi.IsHasR_WorkOrder())
                    {
                        Toast.Show(Language.Get("Lang.NoHasPermin"));
                        return;
                    }
                }
                WorkOrderBatchReplyWindow win = new WorkOrderBatchReplyWindow();
                if (Row == null)
                {
                    return;
                }
                // The dialog receives the ID values of all ticked rows, not the current Row. Row
                // only has to be non-null, and the ticked list may be empty.
                var workOrderIdList = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                                .Select(i => i["ID"])?.ToList();
                (win.DataContext as WorkOrderBatchReplyViewModel).WorkOrderIdList = workOrderIdList;

                bool? result = win.ShowDialog();
                if (result == true)
                {
                    Query("1");
                }
            }
            if (type == "Distribution")
            {
                // Transfer follows the same blocking rule as Add.
                if (Permi.IsHasQ_WorkOrder())
                {
                    MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                    return;
                }

                // Without a current row nothing happens and no message is shown.
                if (Row != null)
                {
                    try
                    {

                        WorkOrdersAssignmentWindow win = new WorkOrdersAssignmentWindow();
                        (win.DataContext as WorkOrdersAssignmentViewModel).Title = Language.Get("Lang.WorkOrderTransfer");
                        if (this.Data == null)
                        {
                            return;
                        }


                        // At least one ticked row is required, otherwise the user is asked to
                        // select one.
                        var rows = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                        if (rows == null || rows.Count == 0)
                        {
                            MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                            return;
                        }
                        // Clone gives the same schema, but only nine identifying columns are
                        // filled. A row whose copy throws is skipped instead of aborting the
                        // transfer.
                        DataTable dt = this.Data.Clone();
                        foreach (var row in rows)
                        {
                            try
                            {
                                DataRow dr = dt.NewRow();
                                dr["CLIENT_ID"] = row["CLIENT_ID"];
                                dr["ID"] = row["ID"];
                                dr["WORK_ORDER_NUM"] = row["WORK_ORDER_NUM"];
                                dr["CLIENTNAME"] = row["CLIENTNAME"];
                                dr["CUSTOMERSERVICE1"] = row["CUSTOMERSERVICE1"];
                                dr["MANAGER_NAME"] = row["MANAGER_NAME"];
                                dr["WAYBILL_NUM"] = row["WAYBILL_NUM"];
                                dr["TYPENAME"] = row["TYPENAME"];
                                dr["CONTENT"] = row["CONTENT"];
                                dt.Rows.Add(dr);
                            }
                            catch (Exception)
                            {

                                continue;
                            }
                        }

                        (win.DataContext as WorkOrdersAssignmentViewModel).DataSouse = dt;


                        // A true dialog result reloads from the first window. Any exception in
                        // this branch is shown in full with ex.ToString().
                        bool? result = win.ShowDialog();
                        if (result == true)
                        {
                            Query("1");
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }

            // Deletes ticked rows on the server after an OK/Cancel confirmation, then removes them
            // locally. Add blocks this when IsHasQ_WorkOrder returns true.
            if (type == "Delete")
            {
                if (Permi.IsHasQ_WorkOrder())
                {
                    MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                    return;
                }
                try
                {
                    var datarows = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();

                    // An empty selection shows a check-the-data message instead of the
                    // confirmation.
                    if (datarows.Count > 0)
                    {
                        MessageBoxResult messageBoxResult = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Data"),
                                   Language.Get("Lang.Title.Alert"),
                                   MessageBoxButton.OKCancel,
                                   MessageBoxImage.Question);
                        if (messageBoxResult == MessageBoxResult.OK)
                        {
                            // Inside this block the local list named Data hides the Data property,
                            // so the table is reached through this.Data.
                            List<Object> Data = new List<object>();
                            List<DataRow> RemoveData = new List<DataRow>();
                            foreach (var row in datarows)
                            {
                                // Each row becomes a one-key dictionary, so IDs 7 and 9 serialize
                                // as [{"id":7},{"id":9}]. An ID that is not a whole number makes
                                // long.Parse throw, which the outer catch reports.
                                Dictionary<string, long> dict = new Dictionary<string, long>();
                                dict.Add("id", long.Parse(row["ID"].ToString()));
                                Data.Add(dict);
                                RemoveData.Add(row);
                            }
                            try
                            {
                                string json = JsonConvert.SerializeObject(Data);
                                // Only Status "success" counts as success. The rows are then
                                // removed locally instead of re-querying, and any other status
                                // shows the server message and keeps the rows.
                                Result<int?> result = DataRequest.Post<int?>("/workorder/delete", json, 300000, true);
                                if (result.Status == "success")
                                {
                                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                    foreach (var row in RemoveData)
                                    {
                                        this.Data.Rows.Remove(row);
                                    }
                                    // DefaultView.ToTable builds a fresh table from the remaining
                                    // rows, so this assignment raises Data's change notification
                                    // with a new instance.
                                    this.Data = this.Data.DefaultView.ToTable();
                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                                    return;
                                }
                            }
                            catch (System.Exception ex)
                            {

                                MessageBox.Show(ex.Message);
                                return;

                            };


                        }

                    }
                    else
                    {
                        MessageBox.Show((Language.Get("Lang.PleaseCheckTheData")));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }


        }



        /// <summary>
        /// Loads every work order whose CustomerService1 is the current user, with no paging
        /// window, no other filters and no SqlUtils conversion. It then sets both WorkOrderCount
        /// and TotalCount. Exceptions raised while setting up are swallowed without a message.
        /// </summary>
        public void LoadWorkOrder()
        {
            try
            {
                string where = "";
                List<Object> parameterlist = new List<Object>();
                // With an empty user name the where text stays empty and every work order is
                // loaded.
                if (!string.IsNullOrEmpty(Environmental.Name))
                {

                    where += string.Format("and w.CustomerService1 =? ");
                    parameterlist.Add(Environmental.Name);
                }

                // BaseSql is filled directly, so unlike Query the text never passes through
                // SqlUtils.ConvertSql.
                string sql = string.Format(BaseSql, where);

                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // The worker flow mirrors Query. A failure shows a message and leaves
                            // e.Result unset, so the completed handler keeps the old Data.
                            System.Data.DataTable dt = Core.Proxy.DataRequest.Query(sql, parameterlist.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };

                    // Runs on the UI thread. It always replaces Data, never appends, and then
                    // clears IsLoading.
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        System.Data.DataTable dt = e.Result as System.Data.DataTable;
                        if (dt != null)
                        {
                            this.Data = dt;
                            WorkOrderCount = this.Data.Rows.Count;
                            TotalCount = this.Data.Rows.Count;
                        }
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();

                }
            }
            catch (Exception)
            {

            }

        }

    }
}
