/*
 * Runs the work-order list screen: it filters work orders, loads them in pages, exports them,
 * deletes them and hands them on for assignment. Query fills the {0} slot of BaseSql with a WHERE
 * fragment and a matching ordered parameter list, then runs the request on a BackgroundWorker and
 * either replaces or extends the Data table. Export, Delete and Assignment each act on the rows
 * currently in Data, marked through their IsSelected column. Paging state lives in PageArgument
 * between calls, so a "2" load goes on from where the last query stopped. After the assignment
 * dialog succeeds, Assignment calls Query("1") to reload the list.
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
using System.Windows.Documents;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;
using DataColumns = Primary.Utils.DataColumnUtils;


namespace Primary.ViewModels.WorkOrderManage
{
    public class WorkOrderIndexViewModel : NotificationObject
    {
        #region 事件
        public Action<string> SearchAction { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand AssignmentCommand { get; private set; }
        /// <summary>
        /// The string argument picks the mode: "1" runs a fresh query and "2" appends the next page
        /// to the rows already loaded.
        /// </summary>
        public DelegateCommand<String> QueryCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand<String> ClickCommand { get; private set; }

        #endregion
        /// <summary>
        /// Holds the SQL template built in the constructor; its {0} slot receives the WHERE
        /// fragment from Query.
        /// </summary>
        private string BaseSql;

        #region 属性
        DataRowView _row;
        /// <summary>
        /// 
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }


        /// <summary>
        /// A non-empty ClientName is what turns on the client filter in Query, but the value bound
        /// to the placeholder is ClientId, so the two must be set together, as Client does.
        /// </summary>
        public string _clientName;
        /// <summary>
        /// 
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }

        public int? _clientId;
        /// <summary>
        /// 
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }


        /// <summary>
        /// Set to true on the worker thread before the request and back to false when the worker
        /// completes, including when the request failed.
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// 
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        //MailCode
        private String _noText = Language.Get("Lang.WayBillNum");

        /// <summary>
        /// 
        /// </summary>
        public string NoText
        {
            // Query compares this text with localized labels to decide which column the No box is
            // matched against: work order number, waybill number or both; it starts as the waybill
            // label.
            get { return _noText; }
            set { _noText = value; RaisePropertyChanged("NoText"); }
        }

        /// <summary>
        /// Holds one number per line; Query splits it on CR or CRLF and drops blank lines.
        /// </summary>
        private String _no;
        /// <summary>
        /// 
        /// </summary>
        public string No
        {
            get { return _no; }
            set { _no = value; RaisePropertyChanged("No"); }
        }

        // 类型
        private List<IntEntry> _workOrderTypeData;
        /// <summary>
        /// 
        /// </summary>
        public List<IntEntry> WorkOrderTypeData
        {
            // Query takes the Value of each entry whose IsSelected is true; if any selected entry
            // has a null Value, no type filter is applied.
            get { return _workOrderTypeData; }
            set { _workOrderTypeData = value; RaisePropertyChanged("WorkOrderTypeData"); }
        }

        private int? _workOrderType;
        /// <summary>
        /// 
        /// </summary>
        public int? WorkOrderType
        {
            get { return _workOrderType; }
            set { _workOrderType = value; RaisePropertyChanged("WorkOrderType"); }
        }

        public DateTime? _beginDate;
        /// <summary>
        /// 
        /// </summary>
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set { _beginDate = value; RaisePropertyChanged("BeginDate"); }
        }

        /// <summary>
        /// The first RowsStart used by a "1" query; "2" loads then advance from there in steps of
        /// 1000.
        /// </summary>
        private int _pageCount = 0;
        /// <summary>
        /// 起始条数
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }
        public DateTime? _endDate;
        /// <summary>
        /// 
        /// </summary>
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; RaisePropertyChanged("EndDate"); }
        }

        private string _workOrderCount = "0";
        /// <summary>
        /// 
        /// </summary>
        public string WorkOrderCount
        {
            get { return _workOrderCount; }
            set { _workOrderCount = value; RaisePropertyChanged("WorkOrderCount"); }
        }

        private String _work = Language.Get("Lang.WorkOderTotal");
        /// <summary>
        /// 
        /// </summary>
        public string Work
        {
            get { return _work; }
            set { _work = value; RaisePropertyChanged("Work"); }
        }

        private int _workOrderProcessedForMe = 0;
        /// <summary>
        /// 
        /// </summary>
        public int WorkOrderProcessedForMe
        {
            get { return _workOrderProcessedForMe; }
            set { _workOrderProcessedForMe = value; RaisePropertyChanged("WorkOrderProcessedForMe"); }
        }

        private int _workOrderFedBackForMe = 0;
        /// <summary>
        /// 
        /// </summary>
        public int WorkOrderFedBackForMe
        {
            get { return _workOrderFedBackForMe; }
            set { _workOrderFedBackForMe = value; RaisePropertyChanged("WorkOrderFedBackForMe"); }
        }

        private int _workOrderClosedForMe = 0;
        /// <summary>
        /// 
        /// </summary>
        public int WorkOrderClosedForMe
        {
            get { return _workOrderClosedForMe; }
            set { _workOrderClosedForMe = value; RaisePropertyChanged("WorkOrderClosedForMe"); }
        }


        private String _orkOrderAssignedToMeCount = "0";
        /// <summary>
        /// 
        /// </summary>
        public string WorkOrderAssignedToMeCount
        {
            get { return _orkOrderAssignedToMeCount; }
            set { _orkOrderAssignedToMeCount = value; RaisePropertyChanged("WorkOrderAssignedToMeCount"); }
        }

        private DataTable _data;
        /// <summary>
        /// 
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }

        /// <summary>
        /// Set to the number of rows now held in Data after each query or load, so it counts loaded
        /// rows and not every matching row.
        /// </summary>
        private int _totalCount = 0;
        /// <summary>
        /// 
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public WorkOrderIndexViewModel()
        {

            // ClickCommand and SearchAction are not assigned here, so they remain null after
            // construction.
            ClientCommand = new DelegateCommand(Client);
            AssignmentCommand = new DelegateCommand(Assignment);
            QueryCommand = new DelegateCommand<string>(Query);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            DeleteCommand = new DelegateCommand(Delete);
            // The type list comes from DynamicDataProvider and is created once per view model, so
            // the IsSelected flags persist between queries.
            WorkOrderTypeData = new DynamicDataProvider().WorkOrderType;

            // The inner query joins each work order to its client, user and type, and to a union
            // of order rows from three schemas matched on waybill_num. The left joins keep work
            // orders that have no match. waitTime is hours since creation, rounded, with "h"
            // appended: 1.5 days gives "36h". colorcode is 1 when the age in days times 28 is
            // above 2, so 0.1 day gives 2.8 and a 1. The outer filter keeps only rows with a null
            // user_id.
            BaseSql = @"SELECT w.*
                              FROM (SELECT t.id,--工单id
                                           c.id client_id,--客户id
                                            t.type_id,--工单类型id
                                           t.waybill_num,--运单号
                                           o.name ExpName,--渠道名称
                                           o.package_num,--袋号
                                           t.content,--描述
                                           C.NAME CLIENTNAME,
                                           t.user_id,--客服id
                                           t.work_order_num,--工单编号
                                           t.status,--状态
                                           round((cast(SYSDATE AS DATE) -
                                           cast(t.create_date AS DATE)) * 24)||'h' waitTime,
                                          (case when(sysdate-t.create_date)*28>2 then 1 else 0 end) colorcode,
                                           t.create_date,--创建时间
                                           t.create_user,--创建人
                                           c.manager_name,--经办人
                                           u.name           CustomerService1,--客服名称
                                           worktype.name    typename--工单类型
                                      FROM t_work_order t
                                      left join t_client c
                                        on t.client_id = c.auth_id
                                      left join t_user u
                                        on t.user_id = u.id
                                      left join t_work_order_type worktype
                                        on t.type_id = worktype.id
                                      left join 
                                      (SELECT 
                                           o.waybill_num,
                                           m.name,
                                           mi.package_num
                                      FROM jnettms.t_order o
                                      left join jnettms.t_express_model m
                                        on o.express_model_code = m.code
                                      left join jnettms.t_main_waybill_item mi
                                        on o.waybill_num=mi.waybill_num
                                    union all
                                    SELECT o.waybill_num as waybill_num,
                                           e.name,
                                           null package_no
                                      FROM jnetwlms.t_sendout_order o
                                      left join jnetwlms.t_express_model e
                                        on o.MODEL_CODE = e.code
                                    union all
                                      SELECT 
                                          o.waybill_num,
                                          e.name,
                                          null package_no
                                           FROM jnetfba.t_order o
                                           left join jnetfba.t_product_channel e
                                           on o.express_model_code = e.code) o
                                      on t.waybill_num = o.waybill_num
                                     order by t.create_user desc) w
                             where 1 = 1 and w.user_id is null {0}";

        }


        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="grid"></param>
        private void Export(DataGrid grid)
        {
            // Export needs loaded rows; an empty or missing table stops with a message before any
            // window is opened.
            if (Data == null || Data.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));

                return;
            }

            // The grid's ColumnManager id is the key under which its saved column layout is
            // stored; with no id, no saved layout is used.
            var id = (String)grid.GetValue(ColumnManager.IdProperty);

            //配置是否存在
            var setting = SerializeUtils.Deserialize<ColumnSettingModel>();
            var columns = new List<Column>();
            // If a layout is saved for this grid, its columns, with their headers and paths,
            // become the export columns in saved order.
            if (setting != null && id != null && setting.Setting.ContainsKey(id))
            {
                columns = setting.Setting[id];
            };
            //配置列表
            var exportEntitys = new List<ExcelGridTextColumn>();
            foreach (var col in columns)
            {
                exportEntitys.Add(new ExcelGridTextColumn(col.Header, col.Path));
            };

            // With no saved layout, a fixed set of nine columns is exported. Each path names a
            // DataTable column in the upper-case form the query returns.
            if (exportEntitys.Count.Equals(0))
            {
                if (Data == null || Data.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }

                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.WorkOrderNumber"), "WORK_ORDER_NUM"));

                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.WayBillNum"), "WAYBILL_NUM"));


                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.Description"), "CONTENT"));

                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.WorkOrderType"), "TYPENAME"));

                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.WorkOrderState"), "STATUS"));

                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationTime"), "CREATE_DATE"));

                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.Creator"), "CREATE_USER"));
                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPNAME"));
                exportEntitys.Add(new ExcelGridTextColumn(Language.Get("Lang.PackingNum"), "PACKAGE_NUM"));

            }
            // The export window receives the current Data table itself and the chosen columns,
            // then opens without blocking.
            var model = new ExportWindow();

            ((ExportViewModel)model.DataContext).DataSouce = Data;
            ((ExportViewModel)model.DataContext).Columns = exportEntitys;
            ((ExportViewModel)model.DataContext).Name = Language.Get("Lang.OrderIndex");

            model.Show();
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            // When this permission check returns true, deleting stops with the no-permission
            // message.
            if (Permi.IsHasQ_WorkOrder())
            {
                MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                return;
            }
            // The selection is read from the IsSelected column of each row, parsed from its string
            // form; a null Data gives an empty selection.
            var select = Data == null ? new List<DataRow>() : Data.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();

            if (select.Count > 0)
            {
                var mb = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Data"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (mb == MessageBoxResult.OK)
                {
                    var body = new List<object>();
                    var data = new List<DataRow>();
                    foreach (var row in select)
                    {
                        // Each selected row becomes an object with one "id" entry, so two rows
                        // with IDs 12 and 15 serialize to [{"id":12},{"id":15}]; the ID must parse
                        // as a long, or the whole loop throws before anything is sent.
                        var r = new Dictionary<string, long>();
                        r.Add("id", long.Parse(row["ID"].ToString()));
                        body.Add(r);
                        data.Add(row);
                    }
                    try
                    {
                        var json = JsonConvert.SerializeObject(body);
                        String url = "/workorder/delete";
                        // The request is posted with a timeout argument of 5 * 60 * 1000 = 300000;
                        // only a Status of exactly "success" counts as a successful delete.
                        Result<int?> result = DataRequest.Post<int?>(url, json, 5 * 60 * 1000, true);
                        if (result.Status == "success")
                        {
                            Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));

                            // Local rows are removed only after the server reports success, so a
                            // failed delete leaves the list unchanged.
                            foreach (var i in data)
                            {
                                Data.Rows.Remove(i);
                            }
                            // Assigning a new table copied from the default view makes Data raise
                            // its change notification, so bound views rebind to the reduced set.
                            Data = Data.DefaultView.ToTable();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                        }
                    }
                    catch (Exception e)
                    {

                        // Serialization and request errors are shown as their message, and the
                        // rows stay in place.
                        MessageBox.Show(e.Message);
                    }

                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query(string type)
        {

            // Each "?" added to the WHERE fragment must have its value appended to parameters in
            // the same order, because placeholders are bound by position.
            var parameters = new List<Object>();
            var where = "";

            if (!String.IsNullOrEmpty(ClientName))
            {
                parameters.Add(ClientId);
                where += " and w.client_id = ?";
            }
            //类型
            if (WorkOrderTypeData != null)
            {

                // Example: entries with Values 3 and 5 selected add two parameters and "w.type_id
                // in (?,?)"; adding a selected entry with a null Value drops the type filter.
                var types = WorkOrderTypeData.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                if (types.Count > 0)
                {
                    if (!types.Contains(null))
                    {

                        var param = "";
                        foreach (var i in types)
                        {
                            parameters.Add(i);
                            param += ",?";
                        }
                        if (!param.Contains(Language.Get("Lang.None")))
                        {
                            where += $"and w.type_id in ({param.Substring(1)}) ";
                        }
                    }
                }
            }
            //编号
            var ls = new List<string>();
            if (!string.IsNullOrWhiteSpace(No))
            {
                // Lines are split on CRLF or CR and trimmed, so "A1\r\n\r\n B2 " yields ["A1",
                // "B2"].
                var split = Regex.Split(No, "\r\n|\r", RegexOptions.IgnoreCase);
                foreach (var num in split)
                {
                    if (num.ToString().Trim().Equals(""))
                    {
                        continue;
                    }
                    var n = num.ToString().Trim();
                    ls.Add(n);
                }

                // The NoText label chooses the column; if it matches none of the three labels, the
                // numbers are collected but no number filter is added.
                if (NoText == Language.Get("Lang.WorkOrderNumber"))
                {
                    where += $"and ({BuildInClause(ls, " w.work_order_num", parameters)})";
                }
                if (NoText == Language.Get("Lang.WayBillNum"))
                {
                    where += $"and ({BuildInClause(ls, " w.waybill_num", parameters)})";
                }

                // The mixed case binds the list twice, waybill values first and then work-order
                // values, matching the order of the two clauses in the OR.
                if (NoText == Language.Get("Lang.MixedNumber"))
                {
                    var waybillIn = BuildInClause(ls, " w.waybill_num", parameters);
                    var workOrderIn = BuildInClause(ls, " w.work_order_num", parameters);
                    where += $"and ({waybillIn} or {workOrderIn})";
                }

            }
            //日期
            if (BeginDate != null)
            {
                // Dates are compared as yyyy-MM-dd strings on both sides, so the time of day is
                // ignored and both bounds include the whole day.
                var beginDate = BeginDate?.ToString("yyyy-MM-dd");
                parameters.Add(beginDate);
                where += " and to_char(w.create_date,'yyyy-MM-dd')>= ?";
            }
            if (EndDate != null)
            {
                var endDate = EndDate?.ToString("yyyy-MM-dd");
                parameters.Add(endDate);
                where += " and to_char(w.create_date,'yyyy-MM-dd')<= ?";
            }
            //type==1,表示查询
            //type==2,表示加载
            if (type == "1")
            {
                // A fresh query starts at PageCount with RowsEnd 0. With PageCount 1000, the first
                // query uses start 1000 and end 0.
                PageArgument.RowsStart = PageCount;
                PageArgument.RowsEnd = 0;
            }
            if (type == "2")
            {
                // Each load moves the window on by 1000: after the query above, a "2" load uses
                // end 1000 and start 2000, and the next one uses end 2000 and start 3000.
                PageArgument.RowsEnd = PageArgument.RowsStart;
                PageArgument.RowsStart += 1000;
            }
            //1000条后每1000条加载一次

            var sql = SqlUtils.ConvertSql(string.Format(BaseSql, where), PageArgument.RowsStart, PageArgument.RowsEnd);

            // The query only runs when ConvertSql returns a non-empty string.
            if (!String.IsNullOrEmpty(sql))
            {
                // DoWork runs off the UI thread, so the table clear below is marshalled to the
                // dispatcher, and RunWorkerCompleted, which is raised on the thread that started
                // the worker, touches Data directly.
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        //等于1，表示查询从新执行查询
                        if (type == "1")
                        {
                            // Clearing is sent to the UI thread because the grid may still be bound
                            // to this table.
                            Application.Current.Dispatcher.Invoke(new Action(() => Data?.Clear()));
                        }

                        // IsLoading is raised from the worker thread here, before the blocking
                        // request.
                        IsLoading = true;
                        // IsSelectedDefaultFalse is passed with the query, and the other methods
                        // here read each row's IsSelected value.
                        var result = DataRequest.Query(sql, parameters.ToArray(), DataColumns.IsSelectedDefaultFalse, true);
                        e.Result = result;
                    }
                    catch (Exception ex)
                    {
                        // On failure the message is shown from the worker thread and e.Result
                        // stays null, so the completion handler keeps the existing rows.
                        MessageBox.Show(ex.Message);
                    }
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // A null result means no request completed; only IsLoading is reset then.
                    var result = (DataTable)e.Result;
                    if (result != null)
                    {
                        // A fresh query, or a first load when nothing was loaded yet, replaces the
                        // table; this also replaces the instance that was cleared in DoWork.
                        if (type == "1" || Data == null)
                        {
                            Data = result;
                        }
                        else if (type == "2")
                        {
                            // Rows are copied by value through ItemArray, because a DataRow that
                            // belongs to the result table cannot be added to another table.
                            foreach (DataRow r in result.Rows)
                            {
                                Data.Rows.Add(r.ItemArray);
                            }
                        }
                        TotalCount = Data.Rows.Count;
                    }

                    IsLoading = false;

                };

                worker.RunWorkerAsync();
            }



        }

        /// <summary>
        /// 生成带占位符的 in 条件，每 1000 个一组
        /// </summary>
        private static string BuildInClause(List<string> values, string column, List<Object> parameters)
        {
            var parts = new List<string>();
            // Values are grouped 1000 at a time so that no single IN list is longer than 1000;
            // each group's values go into parameters in the same order as its placeholders.
            for (var i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                parameters.AddRange(chunk);
                parts.Add($"{column} in ({string.Join(",", chunk.Select(c => "?"))})");
            }
            // 2500 values give three groups of 1000, 1000 and 500, joined as "col in (...) or col
            // in (...) or col in (...)"; an empty list gives "1 = 0", which matches no row.
            return parts.Count == 0 ? "1 = 0" : string.Join(" or ", parts);
        }

        /// <summary>
        /// 
        /// </summary>
        public void Client()
        {
            // The client filter changes only when the dialog returns true; cancelling keeps the
            // previous client.
            var win = new ClientSelectWindow();


            if (win.ShowDialog() == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }

        public  void Assignment()
        {

            // Same permission gate as Delete: a true result blocks assignment.
            if (Permi.IsHasQ_WorkOrder())
            {
                MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                return;
            }
            // The window is created before the Data checks, so an early return leaves it created
            // but never shown.
            var Win = new WorkOrdersAssignmentWindow();
            (Win.DataContext as WorkOrdersAssignmentViewModel).Title = Language.Get("Lang.WorkOrderAssignment");

            if (Data == null)
            {
                return;
            }
            var select = Data.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
            if (select == null || select.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                return;
            }
            // Clone copies only the schema, so the assignment table starts empty and gets a new
            // row for each selected row, with just the listed columns filled.
            var data = Data.Clone();
            foreach (var i in select)
            {

                // A row that throws while it is copied is skipped silently, so the assignment
                // window may receive fewer rows than were selected.
                try
                {
                    var row = data.NewRow();
                    row["CLIENT_ID"] = i["CLIENT_ID"];
                    row["ID"] = i["ID"];
                    row["WORK_ORDER_NUM"] = i["WORK_ORDER_NUM"];
                    row["CLIENTNAME"] = i["CLIENTNAME"];
                    row["CUSTOMERSERVICE1"] = i["CUSTOMERSERVICE1"];
                    row["MANAGER_NAME"] = i["MANAGER_NAME"];
                    row["WAYBILL_NUM"] = i["WAYBILL_NUM"];
                    row["TYPENAME"] = i["TYPENAME"];
                    row["CONTENT"] = i["CONTENT"];

                    data.Rows.Add(row);
                }
                catch (Exception)
                {

                }

            }
            (Win.DataContext as WorkOrdersAssignmentViewModel).DataSouse = data;
            // After the dialog returns true, the list is queried again from the start so that
            // newly assigned orders, whose user_id is no longer null, drop out of it.
            if (Win.ShowDialog() == true)
            {
                Query("1");
            }
        }

    }
}
