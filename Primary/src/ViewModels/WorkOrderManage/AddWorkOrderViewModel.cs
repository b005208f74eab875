/*
 * Backs a dialog that creates a work order. The user picks a client in a selection window, or
 * enters a waybill number and looks it up. The lookup fills the client, the memo fields and the
 * tracking, log and activity tables from order tables in several schemas. QueryInfo resolves the
 * client and then calls QueryTrackInfo, QueryLogInfo, QueryZhaiYao and QueryOpration in turn. Each
 * of these reads LogisticsNumber itself, so that property must be set before any of them run. Save
 * checks that a client and a type are chosen and rejects a waybill already used under the same
 * type. It then posts the order as JSON and closes the window with a true DialogResult on success.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.WorkOrderManage
{
    /// <summary>
    /// Each public property raises a change notification in its setter, so bound controls refresh
    /// as soon as a query assigns a new value.
    /// </summary>
    public class AddWorkOrderViewModel : NotificationObject
    {
        #region 定义属性

        /// <summary>
        /// 工单类型ID
        /// </summary>
        public int? _workOrderType;

        /// <summary>
        /// 物流公司摘要
        /// </summary>
        public string _senderMemo;

        /// <summary>
        /// 我司工作摘要
        /// </summary>
        public string _operationMemo;

        /// <summary>
        /// 附加信息1
        /// </summary>
        public string _memo1;

        /// <summary>
        /// 附加信息2
        /// </summary>
        public string _memo2;

        /// <summary>
        /// 附加信息3
        /// </summary>
        public string _memo3;

        /// <summary>
        /// 附加信息4
        /// </summary>
        public string _memo4;

        /// <summary>
        /// 附加信息5
        /// </summary>
        public string _memo5;

        /// <summary>
        /// 拦截原因
        /// </summary>
        public string _interceptReason;

        /// <summary>
        /// 验货备注
        /// </summary>
        public string _checkMemo;

        /// <summary>
        /// 问题描述
        /// </summary>
        public string _problemDescription;

        /// <summary>
        /// 重要度
        /// </summary>
        private int? _importance;

        /// <summary>
        /// 紧急度
        /// </summary>
        private int? _urgency;

        /// <summary>
        /// 问题描述
        /// </summary>
        public string _questionD;

        /// <summary>
        /// 物流单号
        /// </summary>
        public string _logisticsNumber;

        /// <summary>
        /// 客户名称
        /// </summary>
        public string _clientName;

        /// <summary>
        /// 客户ID
        /// </summary>
        public int? _clientId;

        /// <summary>
        /// 关闭窗口 DialogResult.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> _dic;

        /// <summary>
        /// 工单类型下面的数据
        /// </summary>
        private System.Collections.Generic.List<IntEntry> _workOrderTypeData;

        /// <summary>
        /// 物流追踪
        /// </summary>
        private DataTable _dataTrack;

        /// <summary>
        /// 作业执行记录
        /// </summary>
        private DataTable _dataOperationLog;

        /// <summary>
        /// 操作记录
        /// </summary>
        private DataTable _dataLog;
        #endregion

        #region 定义命令

        /// <summary>
        /// 选择客户
        /// </summary>
        public DelegateCommand ClientCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 查询物流单号
        /// </summary>
        public DelegateCommand QueryInfoCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 无单号录入
        /// </summary>
        public DelegateCommand NoInputCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<System.Windows.Window> SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<System.Windows.Window> CancelCommand
        {
            get;
            private set;
        }
        #endregion

        #region 定义对象属性
        /// <summary>
        /// 工单类型ID
        /// </summary>
        public int? WorkOrderType
        {
            get { return _workOrderType; }

            set
            {
                _workOrderType = value;
                // The string passed here must match the property name exactly, or bindings to
                // WorkOrderType will not refresh; the same holds for every setter below.
                this.RaisePropertyChanged("WorkOrderType");
            }
        }

        /// <summary>
        /// 物流公司摘要
        /// </summary>
        public string SenderMemo
        {
            get { return _senderMemo; }

            set
            {
                _senderMemo = value;
                this.RaisePropertyChanged("SenderMemo");
            }
        }

        /// <summary>
        /// 我司工作摘要
        /// </summary>
        public string OperationMemo
        {
            get { return _operationMemo; }

            set
            {
                _operationMemo = value;
                this.RaisePropertyChanged("OperationMemo");
            }
        }

        /// <summary>
        /// 附加信息1
        /// </summary>
        public string Memo1
        {
            get { return _memo1; }

            set
            {
                _memo1 = value;
                this.RaisePropertyChanged("Memo1");
            }
        }

        /// <summary>
        /// 附加信息2
        /// </summary>
        public string Memo2
        {
            get { return _memo2; }

            set
            {
                _memo2 = value;
                this.RaisePropertyChanged("Memo2");
            }
        }

        /// <summary>
        /// 附加信息3
        /// </summary>
        public string Memo3
        {
            get { return _memo3; }

            set
            {
                _memo3 = value;
                this.RaisePropertyChanged("Memo3");
            }
        }

        /// <summary>
        /// 附加信息4
        /// </summary>
        public string Memo4
        {
            get { return _memo4; }

            set
            {
                _memo4 = value;
                this.RaisePropertyChanged("Memo4");
            }
        }

        /// <summary>
        /// 附加信息5
        /// </summary>
        public string Memo5
        {
            get { return _memo5; }

            set
            {
                _memo5 = value;
                this.RaisePropertyChanged("Memo5");
            }
        }

        /// <summary>
        /// 拦截原因
        /// </summary>
        public string InterceptReason
        {
            get { return _interceptReason; }

            set
            {
                _interceptReason = value;
                this.RaisePropertyChanged("InterceptReason");
            }
        }

        /// <summary>
        /// 验货备注
        /// </summary>
        public string CheckMemo
        {
            get { return _checkMemo; }

            set
            {
                _checkMemo = value;
                this.RaisePropertyChanged("CheckMemo");
            }
        }

        /// <summary>
        /// 问题描述
        /// </summary>
        public string ProblemDescription
        {
            get { return _problemDescription; }

            set
            {
                _problemDescription = value;
                this.RaisePropertyChanged("ProblemDescription");
            }
        }

        /// <summary>
        /// 重要度
        /// </summary>
        public int? Importance
        {
            get { return _importance; }

            set
            {
                _importance = value;
                this.RaisePropertyChanged("Importance");
            }
        }
        /// <summary>
        /// 紧急度
        /// </summary>
        public int? Urgency
        {
            get { return _urgency; }

            set
            {
                _urgency = value;
                this.RaisePropertyChanged("Urgency");
            }
        }

        /// <summary>
        /// 问题描述
        /// </summary>
        public string QuestionD
        {
            get { return _questionD; }

            set
            {
                _questionD = value;
                this.RaisePropertyChanged("QuestionD");
            }
        }
        /// <summary>
        /// 物流单号
        /// </summary>
        public string LogisticsNumber
        {
            get { return _logisticsNumber; }

            set
            {
                _logisticsNumber = value;
                this.RaisePropertyChanged("LogisticsNumber");
            }
        }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }

            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// 客户ID
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }

            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// 关闭窗口 DialogResult.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Dic
        {
            get { return _dic; }

            set
            {
                _dic = value;
                this.RaisePropertyChanged("Dic");
            }
        }

        /// <summary>
        /// 工单类型下面的数据
        /// </summary>
        public System.Collections.Generic.List<IntEntry> WorkOrderTypeData
        {
            get { return _workOrderTypeData; }

            set
            {
                _workOrderTypeData = value;
                this.RaisePropertyChanged("WorkOrderTypeData");
            }
        }

        /// <summary>
        /// 物流追踪
        /// </summary>
        public DataTable DataTrack
        {
            get { return _dataTrack; }

            set
            {
                _dataTrack = value;
                this.RaisePropertyChanged("DataTrack");
            }
        }

        /// <summary>
        /// 作业执行记录
        /// </summary>
        public DataTable DataOperationLog
        {
            get { return _dataOperationLog; }

            set
            {
                _dataOperationLog = value;
                this.RaisePropertyChanged("DataOperationLog");
            }
        }

        /// <summary>
        /// 操作记录
        /// </summary>
        public DataTable DataLog
        {
            get { return _dataLog; }

            set
            {
                _dataLog = value;
                this.RaisePropertyChanged("DataLog");
            }
        }
        #endregion

        #region 构造函数
        public AddWorkOrderViewModel()
        {
            QueryInfoCommand = new DelegateCommand(QueryInfo);
            ClientCommand = new DelegateCommand(Client);
            // Save and Cancel take the hosting window as their command parameter so they can set
            // its DialogResult or close it.
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            NoInputCommand = new DelegateCommand(NoInput);
            // The list of work order types is read once, when the view model is built, so types
            // added later appear only in a newly opened dialog.
            WorkOrderTypeData = new DynamicDataProvider().WorkOrderType;
        }
        #endregion 构造函数


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            // Every step below, including the duplicate query and the HTTP post, is inside this
            // try, so any exception ends the save and is shown to the user as its full text.
            try
            {
                
                //获取当前时间
                string creater_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                //封装对象属性值
                var workorder = new {clientId=ClientId,createUserId=Environmental.Id,waybillNum = LogisticsNumber,typeId= WorkOrderType, urgency = Urgency, status = 10,
                    importance=Importance,createdTime = creater_time, questionDescription = QuestionD, createUser = Environmental.Account };

                //判断是否选择客户
                if (!workorder.clientId.HasValue)
                {
                    // The anonymous object is built before validation so its nullable clientId and
                    // typeId can be tested here. No database call happens until both are set.
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                    return;
                }

                //判断是否选择工单类型
                if (!workorder.typeId.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Types"));
                    return;
                }

                //判断物流单号是否存在，并在相同类型工单下判断
                if (CheckingWorkOrderIsRepeat(LogisticsNumber ?? "", WorkOrderType))
                {
                    // Duplicates are matched on waybill and type together, so the same waybill may
                    // still be saved under a different type. A null waybill is passed to the check
                    // as an empty string.
                    MessageBox.Show(Language.Get("Lang.Alert.Repeat", Language.Get("Lang.WorkOrder")));
                    return;
                }

                //调用接口
                string objParams = JsonConvert.SerializeObject(workorder);
                // The same anonymous object that was validated is serialized and posted to the add
                // endpoint. The result is typed as a nullable int, but only its Status is read
                // below.
                Result<int?> result = DataRequest.Post<int?>("/workorder/add",objParams,300000,true);

                //判断是否返回成功的状态信息
                if (result.Status == "success")
                {
                    //保存成功
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Only a Status of exactly "success" reaches here. Setting DialogResult on a
                    // window opened with ShowDialog closes it and makes ShowDialog return true to
                    // the caller.
                    win.DialogResult = true;
                }
                else
                {
                    // Any other status leaves the window open with every field intact, so the user
                    // can correct the input and save again.
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                }
            }
            catch (Exception e)
            {
                // This also covers a failure inside CheckingWorkOrderIsRepeat, so a failed
                // duplicate query blocks the save.
                MessageBox.Show(e.ToString());
            }

        }

        /// <summary>
        ///判断物流单号是否存在，并在相同类型工单下判断
        /// </summary>
        /// <param name="waybillNum"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool CheckingWorkOrderIsRepeat(string waybillNum, int? typeId)
        {
            // COUNT returns exactly one row, so Rows[0] exists whenever the query succeeds. The
            // alias num is read back below as NUM, and both values are bound to the placeholders
            // in order.
            var sql = "SELECT count(1) num FROM t_work_order t where t.waybill_num=? and t.type_id=?";
            var dt = DataRequest.Query(sql, new object[] { waybillNum, typeId });

            //判断是否有重复的工单      
            if (Converter.Convert<int>(dt.Rows[0]["NUM"])>0)
            {
                // Example: with two work orders for waybill A under type 3, NUM is 2 and this
                // returns true. Under type 4 it is 0 and the method returns false.
                return true;
            }

            return false;
        }


        /// <summary>
        /// 无单号录入
        /// </summary>
        public void NoInput()
        {
            // QueryInfo already calls the four query methods after a successful lookup, so with a
            // non-blank waybill each of them runs twice. With a blank waybill QueryInfo returns
            // early and they run once. An exception in any of them stops the rest without a
            // message.
            try
            {
                //调用查询物流单信息方法
                QueryInfo();

                //调用物流追踪方法
                QueryTrackInfo();

                //调用操作日志方法
                QueryLogInfo();

                //调用摘要，验货备注，附加信息,拦截原因，问题描述
                QueryZhaiYao();

                //操作日志
                QueryOpration();

            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        public void Cancel(Window win)
        {
            try
            {
                // Closing without setting DialogResult makes ShowDialog return false to the
                // caller, so nothing is saved.
                win.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }

        }

        /// <summary>
        /// 查询物流单号
        /// </summary>
        public void QueryInfo()
        {

            try
            {
                // A blank waybill returns before any query runs, and the client, memos and tables
                // keep whatever they showed before.
                if (string.IsNullOrWhiteSpace(LogisticsNumber))
                {
                    return;
                }

                string where = "";                
                var param = new System.Collections.Generic.List<object>();


                // The value is trimmed only for this lookup. The follow-up queries use
                // LogisticsNumber as typed, so a waybill with surrounding spaces can find its
                // client but no tracking, log or memo rows.
                if (!string.IsNullOrWhiteSpace(LogisticsNumber))
                {
                    where += "and p.waybill_num =?";
                    param.Add(LogisticsNumber.Trim());

                }

                // The fragment is inserted after "where 1 = 1", so a condition can always begin
                // with "and". The union covers regular orders, pre-orders, send-out orders and FBA
                // orders across three schemas. auth_id, not the client id column, is taken as
                // ClientId.
                var sql = string.Format(@"SELECT *
                                              FROM (select c.auth_id, c.name, o.waybill_num
                                                      from jnettms.t_order o, jnettms.t_client c
                                                     where o.client_id = c.id
                                                     union all 
                                                     select c.auth_id, c.name, o.waybill_num
                                                      from jnettms.t_order_pre o, jnettms.t_client c
                                                     where o.client_id = c.id
                                                    union all
                                                    select c.auth_id, c.name, o.waybill_num
                                                      from jnetwlms.t_sendout_order o, jnetwlms.t_client c
                                                     where o.client_id = c.id
                                                    union all
                                                    select c.auth_id, c.name, o.waybill_num
                                                      from jnetfba.t_order o, jnetfba.t_client c
                                                     where o.client_id = c.id) p
                                             where 1 = 1  {0}", where);


                if (!string.IsNullOrEmpty(sql))
                {
                    try
                    {
                        //查询物流单号
                        var dt = DataRequest.Query(sql,param.ToArray());

                        // When the waybill appears in several branches, each row overwrites the
                        // client, so the last row returned wins. With no rows the client fields
                        // keep their previous values, and the follow-up queries still run.
                        foreach (DataRow dr in dt.Rows)
                        {
                            #region 赋值
                            ClientId = Converter.Convert<int?>(dr["AUTH_ID"].ToString());
                            ClientName = dr["NAME"].ToString();
                            #endregion
                        }

                        //调用物流追踪方法
                        QueryTrackInfo();

                        //调用操作日志方法
                        QueryLogInfo();

                        //调用摘要，验货备注，附加信息,拦截原因，问题描述
                        QueryZhaiYao();

                        //操作日志
                        QueryOpration();

                    }
                    catch (Exception ex)
                    {
                        //如果触发异常操作，弹出警告提示
                        MessageBox.Show(ex.Message);
                    }
                }

            }
            catch (Exception e)
            {

            }

        }


        /// <summary>
        /// 选择客户
        /// </summary>
        public void Client()
        {
            // ClientSelectWindow supplies ClientId and ClientName. They are copied only when the
            // dialog returns true, so cancelling it keeps the client already chosen or looked up.
            var win = new ClientSelectWindow();
            bool? b = win.ShowDialog();
            if (b == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// 查询物流追踪方法
        /// </summary>
        public void QueryTrackInfo()
        {
            // Tracking items from three schemas are left-joined to their orders, so an order with
            // no tracking still yields one row whose item columns are empty. Rows are sorted
            // newest first by item time. The waybill is written into the SQL text with single
            // quotes doubled; for example, O'1 becomes 'O''1'.
            var sql = string.Format(@"select * from(SELECT i.source,
                           i.time,
                           i.location,
                           i.STANDARD_INFO,
                           i.local_info,
                           i.memo,
                           i.create_user,
                           i.create_date,
                           i.modify_user,
                           i.modify_date,
                           i.tracking_status,
                           o.waybill_num
                      FROM jnettms.t_order o
                      left join jnettms.t_tracking_item i
                        on o.id = i.order_id
                    union all
                    SELECT i.source,
                           i.time,
                           i.location,
                           i.STANDARD_INFO,
                           i.local_info,
                           i.memo,
                           i.create_user,
                           i.create_date,
                           i.modify_user,
                           i.modify_date,
                           i.tracking_status,
                            o.waybill_num
                      FROM jnetwlms.t_sendout_order o
                      left join jnetwlms.t_tracking_item i
                        on o.id = i.order_id
                    union all
                    SELECT i.source,
                           i.time,
                           i.location,
                           i.STANDARD_INFO,
                           i.local_info,
                           i.memo,
                           i.create_user,
                           i.create_date,
                           i.modify_user,
                           i.modify_date,
                           i.tracking_status,
                           o.waybill_num
                      FROM jnetfba.t_order o
                      left join jnetfba.t_tracking_item i
                        on o.id = i.order_id) p where  p.waybill_num='{0}' order by p.time desc", (LogisticsNumber ?? "").Replace("'", "''"));
            // DataTrack is replaced on every call, even with an empty table, so stale tracking
            // from an earlier waybill is cleared.
            DataTrack = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }


        /// <summary>
        /// 查询操作日志
        /// </summary>
        public void QueryLogInfo()
        {
            //通过物流单号查询id
            var sql1 = @" SELECT *
                                 FROM (SELECT o.waybill_num,o.id
                                         FROM jnettms.t_order o 
                                       union all 
                                       SELECT o.waybill_num,o.id
                                         FROM jnetwlms.t_sendout_order o 
                                       union all 
                                       SELECT o.waybill_num,o.id
                                         FROM jnetfba.t_order o) p 
                                where 1 = 1
                                  and p.waybill_num = ?";

            // This first query only decides whether any order holds the waybill. The loop keeps
            // the last id, and that id is then used only as a presence test.
            var dt = Core.Proxy.DataRequest.Query(sql1, new object[] { LogisticsNumber ?? "" });

            //定义id对象
            int? Id=null;

            //循环遍历id
            foreach (DataRow dr in dt.Rows)
            {
                Id = Converter.Convert<int?>(dr["ID"].ToString());
            }

            if (Id.HasValue)
            {
                // Each log is joined by waybill to the order of its own schema, so an id that
                // also exists in another schema brings in no unrelated log. Only tms and FBA logs
                // are read.
                var sql = @"  
                                      select p.*
                                        from (SELECT L.REF_ID, l.param, l.modify_user, l.modify_date
                                                FROM jnettms.t_log l, jnettms.t_order o
                                               where l.ref_id = o.id and l.source = 'order' and o.waybill_num = ?
                                              union all 
                                              SELECT L.REF_ID, l.param, l.modify_user, l.modify_date
                                                FROM jnetfba.t_log l, jnetfba.t_order o
                                               where l.ref_id = o.id and o.waybill_num = ?) p 
                                       where 1 = 1
                                       order by p.modify_date desc
                                    ";

                // The waybill is bound twice because each branch of the union has its own
                // placeholder, filled in order. When no order matched above, DataLog is not
                // assigned and keeps the previous waybill's log.
                DataLog = Core.Proxy.DataRequest.Query(sql, new object[] { LogisticsNumber ?? "", LogisticsNumber ?? "" }, DataColumnUtils.IsSelectedDefaultFalse);
            }

        }


        /// <summary>
        /// 摘要，验货备注，附加信息
        /// </summary>
        public void QueryZhaiYao()
        {
            // Union columns are matched by position. In the send-in branch, transfer_num serves as
            // the waybill and its memo also fills the oper_memo slot. Send-in orders are matched
            // by transfer number here, while the other queries use send-out orders.
            var sql = @"SELECT *
                                          FROM (SELECT o.waybill_num,
                                                       o.oper_memo,
                                                        o.memo,
                                                        o.memo1,
                                                        o.memo2,
                                                        o.memo3,
                                                        o.memo4,
                                                        o.memo5 
                                                  FROM jnettms.t_order o 
                                                union all 
                                                SELECT o.transfer_num as waybill_num,
                                                       o.memo,
                                                        o.memo,
                                                        o.memo1,
                                                        o.memo2,
                                                        o.memo3,
                                                        o.memo4,
                                                        o.memo5 
                                                  FROM jnetwlms.t_sendin_order o 
                                                union all 
                                                SELECT o.waybill_num,
                                                       o.oper_memo,
                                                        o.memo,
                                                        o.memo1,
                                                        o.memo2,
                                                        o.memo3,
                                                        o.memo4,
                                                        o.memo5 
                                                  FROM jnetfba.t_order o) p
                                         where 1 = 1
                                           and p.waybill_num = ?";


            var dt1 = Core.Proxy.DataRequest.Query(sql, new object[] { LogisticsNumber ?? "" });


            // The last matching row wins. With no row, SenderMemo and Memo1 to Memo5 keep their
            // previous values rather than being cleared.
            foreach (DataRow dr1 in dt1.Rows)
            {
                SenderMemo = dr1["MEMO"].ToString();
                Memo1 = dr1["MEMO1"].ToString();
                Memo2 = dr1["MEMO2"].ToString();
                Memo3 = dr1["MEMO3"].ToString();
                Memo4 = dr1["MEMO4"].ToString();
                Memo5 = dr1["MEMO5"].ToString();
            }


            // listagg joins all abnormal descriptions of a waybill into one comma-separated
            // string, so the abnormal join adds at most one row per order. The intercept and check
            // joins can still yield several rows.
            var sql2 = @"SELECT *
                                      FROM (SELECT o.waybill_num, ch.memo check_memo, oa.DESCRIPTION, i.reason
                                              FROM jnettms.t_order o
                                              left join (SELECT oc.waybill_num,
                                                               listagg(oc.description, ',') within group(order by oc.waybill_num) description
                                                          FROM jnettms.t_order_abnormal oc
                                                         group by oc.waybill_num) oa
                                                on o.waybill_num = oa.waybill_num
                                              left join jnettms.t_order_intercept i
                                                on o.waybill_num = i.waybill_num
                                              left join jnettms.t_order_check ch
                                                on o.waybill_num = ch.waybill_num) p
                                     where 1 = 1
                                       and p.waybill_num = ?
                                    ";

            var dt2 = Core.Proxy.DataRequest.Query(sql2, new object[] { LogisticsNumber ?? "" });

            // With several intercept or check rows, the last one fills the three fields. A DBNull
            // column becomes an empty string through ToString.
            foreach (DataRow dr2 in dt2.Rows)
            {
                CheckMemo = dr2["CHECK_MEMO"].ToString() == null ? "" : dr2["CHECK_MEMO"].ToString();
                InterceptReason = dr2["REASON"].ToString();
                ProblemDescription = dr2["DESCRIPTION"].ToString();
            }
        }

        /// <summary>
        /// 定义操作日志方法
        /// </summary>
        public void QueryOpration()
        {
            // Only the tms activity table is read, newest first. The waybill is quoted the same
            // way as in QueryTrackInfo, and the table is replaced even when empty.
            var sql = string.Format(@"SELECT t.id,
                                            t.waybill_num,
                                            t.activity_type,
                                            t.place,
                                            t.memo,
                                            t.modify_date,
                                            t.modify_user
                                      FROM jnettms.t_order_activity t
                                     where 1 = 1
                                       and t.waybill_num = '{0}'
                                     order by t.modify_date desc", (LogisticsNumber ?? "").Replace("'", "''"));
            DataOperationLog = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }

    }
}
