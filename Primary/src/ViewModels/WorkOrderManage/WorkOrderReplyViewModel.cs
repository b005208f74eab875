/*
 * Backs a work-order reply window. It loads one work order by WorkOrderID, shows its message
 * thread with attachments fetched from the file server, and lets the user send text or a file,
 * withdraw a message, and open files or the attachment folder. OnLoaded runs first and reads the
 * order row, which sets WorkOrderNumber and WaybillNum; every later loader depends on one of those
 * two values. Attachments go into a folder named after the order number under the application base
 * directory, and LoadBaseMessage, QueryMemoInfo, OnOpenAttch and OpenFolder all build that folder
 * path. Reads run SQL text through DataRequest, while sends and withdrawals post JSON to server
 * endpoints and then reload the thread.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.WorkOrderManage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using Convert = Core.Proxy.Converter;
namespace Primary.ViewModels.WorkOrderManage
{
    /// <summary>
    /// Most property setters raise a change notification under the property's own name, so a
    /// loader's assignment refreshes the view. ArrFileId, ArrType, LocalTemplateFile and FilePath
    /// are the exceptions and change silently. CanSendMessage is get-only and is never announced.
    /// </summary>
    public class WorkOrderReplyViewModel : NotificationObject
    {
        /// <summary>
        /// 服务端网站地址
        /// </summary>
        private static string FileServerURL = Core.Proxy.Language.Get("server.file.url");
        /// <summary>
        /// 通讯消息发送命令
        /// </summary>
        public DelegateCommand SendMessageCommand { get; private set; }
        /// <summary>
        /// 窗口载入命令
        /// </summary>
        public DelegateCommand LoadedCommand { get; private set; }
        /// <summary>
        /// 撤回消息命令
        /// </summary>
        public DelegateCommand<string> DeleteMsgCommand { get; private set; }
        /// <summary>
        /// 打开文件命令
        /// </summary>
        public DelegateCommand<string> OpenFileCommand { get; private set; }
        /// <summary>
        /// 发送附件命令
        /// </summary>

        public DelegateCommand SendAttchCommand { get; private set; }
        /// <summary>
        /// 打开附件命令
        /// </summary>
        public DelegateCommand OpenAttchCommand { get; private set; }
        /// <summary>
        /// 联系会员命令
        /// </summary>
        public DelegateCommand CheckChatCommand { get; private set; }
        /// <summary>
        /// 打开目录
        /// </summary>
        public DelegateCommand OpenFolderCommand { get; private set; }
        /// <summary>
        /// 聊天消息集合
        /// </summary>
        public ObservableCollection<ChatMessage> Messages
        {
            // Replacing the collection, as LoadBaseMessage does on every non-empty reload, raises
            // the notification so the view switches to the new list; single additions are reported
            // by the ObservableCollection itself.
            get => m_Messages;
            set
            {
                m_Messages = value;
                RaisePropertyChanged("Messages");
            }
        }
        /// <summary>
        /// 工单ID
        /// </summary>
        public int? WorkOrderID
        {
            // WorkOrderID must be set before OnLoaded runs, because the order, message and memo
            // queries use it. The send, update and history queries also use it.
            get => _workOrderID;
            set
            {
                _workOrderID = value;
                RaisePropertyChanged("WorkOrderID");
            }
        }
        /// <summary>
        /// 交单单号
        /// </summary>
        public string WorkOrderNumber
        {
            get => _workOrderNumber;
            set
            {
                _workOrderNumber = value;
                RaisePropertyChanged("WorkOrderNumber");
            }
        }
        /// <summary>
        /// 会员ID
        /// </summary>
        public int? ClientID
        {
            get => _clientId;
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientID");
            }
        }
        /// <summary>
        /// 会员名
        /// </summary>
        public string ClientName
        {
            get => _clientName;
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// 客服
        /// </summary>
        public int? UserId
        {
            get => _userId;
            set
            {
                _userId = value;
                RaisePropertyChanged("UserId");
            }
        }
        /// <summary>
        /// 窗口标题
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }
        /// <summary>
        /// 工单类型
        /// </summary>
        public List<IntEntry> WorkOrderTypeData
        {
            get => _workOrderTypeData;
            set
            {
                _workOrderTypeData = value;
                RaisePropertyChanged("WorkOrderTypeData");
            }
        }
        /// <summary>
        /// 接单客服
        /// </summary>
        public string CustomerService1
        {
            get => _customerService1;
            set
            {
                _customerService1 = value;
                RaisePropertyChanged("CustomerService1");
            }
        }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNum
        {
            // Set from the order row in OnLoaded. The track, log, summary, operation and history
            // loaders all filter by this value.
            get => _waybillNum;
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }
        /// <summary>
        /// 提交时间
        /// </summary>
        public DateTime? CreateTime
        {
            get => _createTime;
            set
            {
                _createTime = value;
                RaisePropertyChanged("CreateTime");
            }
        }
        /// <summary>
        /// 问题描述
        /// </summary>
        public string QuestionD
        {
            get => _QuestionD;
            set
            {
                _QuestionD = value;
                RaisePropertyChanged("QuestionD");
            }
        }
        /// <summary>
        /// 工单类型
        /// </summary>
        public int? WorkOrderType
        {
            get => _workOrderType;
            set
            {
                _workOrderType = value;
                RaisePropertyChanged("WorkOrderType");
            }
        }
        /// <summary>
        /// 重要性
        /// </summary>
        public int? Importance
        {
            get => _importance;
            set
            {
                _importance = value;
                RaisePropertyChanged("Importance");
            }
        }
        /// <summary>
        /// 紧急性
        /// </summary>
        public int? Urgency
        {
            get => _urgency;
            set
            {
                _urgency = value;
                RaisePropertyChanged("Urgency");
            }
        }
        /// <summary>
        /// 处理结果
        /// </summary>
        public string DealWithResult
        {
            get { return _dealWithResult; }
            set
            {
                _dealWithResult = value;
                RaisePropertyChanged("DealWithResult");
            }
        }
        /// <summary>
        /// 满意度
        /// </summary>
        public int? Satisfaction
        {
            get { return _satisfaction; }
            set
            {
                _satisfaction = value; RaisePropertyChanged("Satisfaction");
            }
        }
        /// <summary>
        /// 跟踪信息
        /// </summary>
        public DataTable DataTrack
        {
            get { return _dataTrack; }
            set
            {
                _dataTrack = value; RaisePropertyChanged("DataTrack");
            }
        }
        /// <summary>
        /// 操作日志
        /// </summary>
        public DataTable DataOperationLog
        {
            get { return _dataOperationLog; }
            set
            {
                _dataOperationLog = value; RaisePropertyChanged("DataOperationLog");
            }
        }
        /// <summary>
        /// 成本日志
        /// </summary>
        public DataTable DataLog
        {
            get { return _dataLog; }
            set
            {
                _dataLog = value; RaisePropertyChanged("DataLog");
            }
        }
        /// <summary>
        /// 工单历史
        /// </summary>
        public DataTable DataWorkOrderHistory
        {
            get => _dataWorkOrderHistory;
            set
            {
                _dataWorkOrderHistory = value;
                RaisePropertyChanged("DataWorkOrderHistory");
            }
        }
        /// <summary>
        /// 工单历史行
        /// </summary>
        public DataRowView WorkOrderHistoryRow
        {
            get => _workOrderHistoryRow;
            set
            {
                _workOrderHistoryRow = value;
                RaisePropertyChanged("WorkOrderHistoryRow");
            }
        }

        /// <summary>
        /// 发件人备注
        /// </summary>
        public string SenderMemo
        {
            get => _senderMemo;
            set { _senderMemo = value; RaisePropertyChanged("SenderMemo"); }
        }

        /// <summary>
        /// 操作说明
        /// </summary>
        public string OperationMemo
        {
            get => _operationMemo;
            set { _operationMemo = value; RaisePropertyChanged("OperationMemo"); }
        }
        /// <summary>
        /// 备注1
        /// </summary>
        public string Memo1
        {
            get => _memo1;
            set { _memo1 = value; RaisePropertyChanged("Memo1"); }
        }

        /// <summary>
        /// 产品渠道
        /// </summary>
        public string ExpressModelName
        {
            get => _expressModelName;
            set { _expressModelName = value; RaisePropertyChanged("ExpressModelName"); }
        }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string OrderState
        {
            get => _orderState;
            set { _orderState = value; RaisePropertyChanged("OrderState"); }
        }
        /// <summary>
        /// 备注2
        /// </summary>
        public string Memo2
        {
            get => _memo2;
            set { _memo2 = value; RaisePropertyChanged("Memo2"); }
        }
        /// <summary>
        /// 备注3
        /// </summary>
        public string Memo3
        {
            get => _memo3;
            set { _memo3 = value; RaisePropertyChanged("Memo3"); }
        }
        /// <summary>
        /// 备注4
        /// </summary>
        public string Memo4
        {
            get => _memo4;
            set { _memo4 = value; RaisePropertyChanged("Memo4"); }
        }
        /// <summary>
        /// 备注5
        /// </summary>
        public string Memo5
        {
            get => _memo5;
            set { _memo5 = value; RaisePropertyChanged("Memo5"); }
        }
        /// <summary>
        /// 转单号
        /// </summary>
        public string TranceferNum
        {
            get => _tranceferNum;
            set { _tranceferNum = value; RaisePropertyChanged("TranceferNum"); }
        }
        /// <summary>
        /// 清关号
        /// </summary>
        public string CustomsNum
        {
            get => _customsNum;
            set { _customsNum = value; RaisePropertyChanged("CustomsNum"); }
        }
        /// <summary>
        /// 派送单号
        /// </summary>
        public string DistributeNum
        {
            get => _distributeNum;
            set { _distributeNum = value; RaisePropertyChanged("DistributeNum"); }
        }
        /// <summary>
        /// 拦截原因
        /// </summary>
        public string InterceptReason
        {
            get => _interceptReason;
            set { _interceptReason = value; RaisePropertyChanged("InterceptReason"); }
        }
        /// <summary>
        /// 查验备注
        /// </summary>
        public string CheckMemo
        {
            get => _checkMemo;
            set { _checkMemo = value; RaisePropertyChanged("CheckMemo"); }
        }
        /// <summary>
        /// 异常情况
        /// </summary>
        public string ProblemDescription
        {
            get => _problemDescription;
            set { _problemDescription = value; RaisePropertyChanged("ProblemDescription"); }
        }
        /// <summary>
        /// 指标所有历史回复消息
        /// </summary>
        public int SelectedMessage
        {
            // An index into Messages. LoadBaseMessage moves it to the newest entry after each
            // addition.
            get => _selectedMessage;
            set
            {
                _selectedMessage = value;
                RaisePropertyChanged("SelectedMessage");
            }
        }
        /// <summary>
        /// 工单状态
        /// </summary>
        public int? WorkOrderState
        {
            // Read from the order row in OnLoaded. After each successful send, whatever value it
            // then holds is posted to /workorder/update.
            get => _workOrderState;
            set
            {
                _workOrderState = value;
                RaisePropertyChanged("WorkOrderState");
            }
        }
        /// <summary>
        /// 工单备忘
        /// </summary>
        public DataTable MemoData
        {
            get => _memoData;
            set
            {
                _memoData = value;
                RaisePropertyChanged("MemoData");
            }
        }
        /// <summary>
        /// Written only by QueryMemoInfo, once per attachment row, and without a change
        /// notification.
        /// </summary>
        public string ArrFileId
        {
            get => _arrFileId;
            set
            {
                _arrFileId = value;
            }
        }
        /// <summary>
        /// Holds the name of the last attachment read by QueryMemoInfo. OnOpenAttch joins it with
        /// ArrType to find the local copy.
        /// </summary>
        public string ArrName
        {
            get => _arrName;
            set
            {
                _arrName = value;
                RaisePropertyChanged("ArrName");
            }
        }
        /// <summary>
        /// The extension that goes with ArrName, for example .pdf. OnOpenAttch appends it directly
        /// to the name.
        /// </summary>
        public string ArrType
        {
            get => _arrType;
            set
            {
                _arrType = value;
            }
        }
        /// <summary>
        /// 发送回复消息
        /// </summary>
        #region 发送消息
        /// <summary>
        /// 发送消息
        /// </summary>
        public string MessageInput
        {
            // The bound message text. CanSendMessage tests it, and OnSendAttch overwrites it with
            // the chosen file's name.
            get => _mMessage;
            set
            {
                _mMessage = value;
                RaisePropertyChanged("MessageInput");
            }
        }
        /// <summary>
        /// 发送者
        /// </summary>
        public string RecverNameAndTime
        {
            get => _mRecverNameAndTime;
            set
            {
                _mRecverNameAndTime = value;
                RaisePropertyChanged("RecverNameAndTime");
            }
        }
        /// <summary>
        /// 本地待上传图片
        /// </summary>
        public byte[] LocalTemplateFile
        {
            // Raw bytes of the file chosen in OnSendAttch. They are kept until a successful send
            // clears them, and any file type is stored here, not only images.
            get => _localTemplateFile;
            set
            {
                _localTemplateFile = value;
            }
        }

        /// <summary>
        /// Full path of the chosen file. OnSendMessage takes the attachment name and type from it,
        /// and only a successful send resets it to null.
        /// </summary>
        public string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
            }
        }
        #endregion
        #region  字段
        /// <summary>
        /// Starts as a localized text looked up when the instance is created. Within this class
        /// only the Title setter changes it afterwards.
        /// </summary>
        private string _title = Language.Get("Lang.WorkOrderAssignment");
        /// <summary>
        /// 执行SQL
        /// </summary>
        string BaseSql;

        /// <summary>
        /// Stays null until LoadBaseMessage finds at least one message row. A reload that finds no
        /// rows leaves the previous list in place.
        /// </summary>
        ObservableCollection<ChatMessage> m_Messages;
        /// <summary>
        /// 工单ID
        /// </summary>
        private int? _workOrderID;
        /// <summary>
        /// 工单单号
        /// </summary>
        private string _workOrderNumber;
        /// <summary>
        /// 会员ID
        /// </summary>
        private int? _clientId;
        /// <summary>
        /// 会员名
        /// </summary>
        private string _clientName;
        /// <summary>
        /// 接单客服
        /// </summary>
        private int? _userId;
        /// <summary>
        /// 工单类型
        /// </summary>
        private List<IntEntry> _workOrderTypeData;
        /// <summary>
        /// 接单客服
        /// </summary>
        private string _customerService1;
        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNum;
        /// <summary>
        /// 提交时间
        /// </summary>
        private DateTime? _createTime;
        /// <summary>
        /// 问题描述
        /// </summary>
        private string _QuestionD;
        /// <summary>
        /// 工单类型
        /// </summary>
        private int? _workOrderType;
        /// <summary>
        /// 重要性
        /// </summary>
        private int? _importance;
        /// <summary>
        /// 紧急性
        /// </summary>
        private int? _urgency;
        /// <summary>
        /// 处理结果
        /// </summary>
        private string _dealWithResult;
        /// <summary>
        /// 满意度
        /// </summary>
        public int? _satisfaction;
        /// <summary>
        /// 跟踪信息
        /// </summary>
        private DataTable _dataTrack;
        /// <summary>
        /// 操作日志
        /// </summary>
        private DataTable _dataOperationLog;
        /// <summary>
        /// 成本日志
        /// </summary>
        private DataTable _dataLog;
        /// <summary>
        /// 工单信息名
        /// </summary>
        private DataTable _dataWorkOrderHistory;
        /// <summary>
        /// 工单信息数据行
        /// </summary>
        private DataRowView _workOrderHistoryRow;
        #region 摘要
        /// <summary>
        /// 发件人备注
        /// </summary>
        public string _senderMemo;
        /// <summary>
        /// 操作说明
        /// </summary>
        public string _operationMemo;
        /// <summary>
        /// 备注1
        /// </summary>
        public string _memo1;
        /// <summary>
        /// 产品渠道
        /// </summary>
        public string _expressModelName;
        /// <summary>
        /// 订单状态
        /// </summary>
        public string _orderState;
        /// <summary>
        /// 备注2
        /// </summary>
        public string _memo2;
        /// <summary>
        /// 备注3
        /// </summary>
        public string _memo3;
        /// <summary>
        /// 备注4
        /// </summary>
        public string _memo4;
        /// <summary>
        /// 备注5
        /// </summary>
        public string _memo5;
        /// <summary>
        /// 转单号
        /// </summary>
        public string _tranceferNum;
        /// <summary>
        /// 清关号
        /// </summary>
        public string _customsNum;
        /// <summary>
        /// 派送单号
        /// </summary>
        public string _distributeNum;
        /// <summary>
        /// 拦截原因
        /// </summary>
        public string _interceptReason;
        /// <summary>
        /// 查验备注
        /// </summary>
        public string _checkMemo;
        /// <summary>
        /// 异常情况
        /// </summary>
        public string _problemDescription;
        #endregion
        /// <summary>
        /// 选择的聊天消息
        /// </summary>
        int _selectedMessage;
        /// <summary>
        /// 工单状态
        /// </summary>
        private int? _workOrderState;
        /// <summary>
        /// 工单备忘录
        /// </summary>
        private DataTable _memoData;


        #endregion
        #region 从服务器接收消息
        /// <summary>
        /// Fetches fileName, which callers pass as a full server URL, and saves it to localPath,
        /// creating directory first when it is missing. On success it returns the URL it was given,
        /// not the local path. Any exception, from the folder creation or the download, becomes an
        /// empty return; LoadBaseMessage relies on this to tell a failed download apart.
        /// </summary>
        public static string DownloadFile(string fileName, string directory, string localPath)
        {
            try
            {
                // The folder is created first so the download can write into an order folder that
                // does not exist yet.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                WebClient webClient = new WebClient();
                webClient.DownloadFile(fileName, localPath);
                // Callers only compare this return value with empty text, so returning the URL
                // rather than the saved path is enough to signal success.
                return fileName;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Public backing fields for ArrFileId, ArrName and ArrType. QueryMemoInfo fills them
        /// through the properties, so they describe the last attachment it processed.
        /// </summary>
        public string _arrFileId;
        public string _arrName;
        public string _arrType;
        #endregion
        /// <summary>
        /// 默认构造器
        /// </summary>
        public WorkOrderReplyViewModel()
        {
            // Each command is wired to its handler with no can-execute delegate. OnSendMessage,
            // OnDeleteMsg and CheckChat therefore make their own checks when they run.
            SendMessageCommand = new DelegateCommand(OnSendMessage);
            LoadedCommand = new DelegateCommand(OnLoaded);
            DeleteMsgCommand = new DelegateCommand<string>(OnDeleteMsg);
            OpenFileCommand = new DelegateCommand<string>(OnOpenFile);
            SendAttchCommand = new DelegateCommand(OnSendAttch);
            OpenAttchCommand = new DelegateCommand(OnOpenAttch);
            CheckChatCommand = new DelegateCommand(CheckChat);
            OpenFolderCommand = new DelegateCommand(OpenFolder);
            // The work-order type list is fetched once here, so it is already filled before
            // OnLoaded reads the order.
            WorkOrderTypeData = new DynamicDataProvider().WorkOrderType;
        }
        private string _mMessage;
        private string _mRecverNameAndTime;
        private byte[] _localTemplateFile;
        private string _filePath;

        /// <summary>
        /// 窗体载入
        /// </summary>
        private void OnLoaded()
        {
            // Reads the order row first because the loaders below depend on what it sets.
            // LoadBaseMessage and QueryMemoInfo build the attachment folder from WorkOrderNumber,
            // and the track, log, summary, operation and history queries filter by WaybillNum. An
            // exception from any step is shown in a message box and stops the steps after it, so
            // later panels keep their previous data.
            try
            {
                //查询基本信息
                BaseSql = @"SELECT 
                                t.id,
                                t.work_order_num,
                                t.waybill_num,
                                t.title,
                                t.type_id,
                                t.content,
                                t.status,
                                t.Urgency,
                                t.Importance,
                                t.create_date,
                                t.result,
                                c.name clientName,
                                c.manager_name,
                                u.name CustomerService1,
                                worktype.name typename,
                                t.Satisfaction
                                FROM t_work_order t
                                left join t_client c on t.client_id = c.auth_id
                                left join t_user u on t.user_id = u.id
                                left join t_work_order_type worktype on t.type_id = worktype.id
                                where 1=1 and t.id ={0}";

                // WorkOrderID is an int?, so it is formatted as plain digits. A null value is
                // formatted as nothing, which leaves the comparison after t.id = without a value.
                string sql = SqlUtils.ConvertSql(string.Format(BaseSql, WorkOrderID), 1, 0);
                // The reads below use upper-case keys such as CLIENTNAME for the alias clientName
                // and CUSTOMERSERVICE1 for the alias CustomerService1. This matches how the
                // query's aliases come back.
                var dic = DataRequest.QueryDictionary(sql);
                // When no row matches, none of the fields below change, and the loaders still run
                // with whatever WorkOrderNumber and WaybillNum held before.
                if (dic.Count > 0)
                {
                    ClientName = dic["CLIENTNAME"].ToString();
                    WorkOrderNumber = dic["WORK_ORDER_NUM"].ToString();
                    CustomerService1 = dic["CUSTOMERSERVICE1"].ToString();
                    // The column is first turned to text and then converted back. Convert here is
                    // the Core.Proxy.Converter alias from the using list, not System.Convert.
                    CreateTime = Convert.Convert<DateTime?>(dic["CREATE_DATE"].ToString());
                    QuestionD = Convert.Convert<string>(dic["CONTENT"].ToString());
                    WaybillNum = dic["WAYBILL_NUM"].ToString();
                    WorkOrderType = Convert.Convert<int?>(dic["TYPE_ID"].ToString());
                    WorkOrderState = Convert.Convert<int?>(dic["STATUS"].ToString());
                    Importance = Convert.Convert<int?>(dic["IMPORTANCE"].ToString());
                    Urgency = Convert.Convert<int?>(dic["URGENCY"].ToString());
                    DealWithResult = Convert.Convert<string>(dic["RESULT"].ToString());
                    // An empty satisfaction column defaults to 3; otherwise the text is parsed, so
                    // "5" gives 5. Text that is not a number makes int.Parse throw, which lands in
                    // the catch below and skips every loader.
                    Satisfaction = dic["SATISFACTION"].ToString() == "" ? 3 : int.Parse(dic["SATISFACTION"].ToString());
                }
                //加载回复消息
                LoadBaseMessage();
                // The loaders below depend only on the fields set above and not on each other's
                // results. Their order only decides which panels are already filled if an
                // exception stops the rest.
                QueryMemoInfo();
                QueryTrackInfo();
                QueryLogInfo();
                QueryZhaiYao();
                QueryOpration();
                QueryHistory();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #region 加载回复消息
        /// <summary>
        /// Rebuilds the chat list from the message table joined to attachments, sender names and
        /// read state, oldest first. Because of the left join, a message with several attachment
        /// rows appears once per attachment, each copy with the same MsgId. Every attachment is
        /// downloaded again on each call, so each send or withdrawal repeats all the downloads.
        /// </summary>
        void LoadBaseMessage()
        {
            // The name column takes the user's name when client_id is null and the client's name
            // otherwise. That name is compared with Environmental.Account below to decide which
            // side a message goes on. decode maps status 0 to one label and every other value,
            // null included, to the other.
            var sql = string.Format(@"SELECT 
                m.id MSGID,
                a.file_id,
                m.content MESSAGE,
                (case when m.client_id is null then u.name else c.name end) name,
                --(case when a.msg_id is null then 'Collapsed' else 'Visible' end) Visibility,
                --(case when m.content is null then 'Collapsed' else 'Visible' end) MsgIsVisbility,
                a.name INFO,
                a.type INFOTYPE,
                to_char(m.send_time,'yyyy-MM-dd hh24:mi:ss') TIME,
                decode(m.status,0,'未读','已读') MSGSTATUS
                FROM t_work_order_msg m
                left join t_work_order_msg_att a on m.id = a.msg_id
                left join t_client c on m.client_id = c.auth_id
                left join t_user u on m.user_id = u.id
                where 1=1 and  m.work_order_id ={0} order by m.send_time ",WorkOrderID);
            var dt = DataRequest.Query(sql);
            // An empty result returns without touching Messages, so the previous list stays on
            // screen.
            if (dt.Rows.Count > 0)
            {
                // Plain concatenation of the base directory, the order number and a backslash. For
                // number W1 the folder is the base directory followed by W1 and a backslash.
                string dir = AppDomain.CurrentDomain.BaseDirectory + this.WorkOrderNumber + "\\";
                Messages = new ObservableCollection<ChatMessage>();
                foreach (DataRow dataRow in dt.Rows)
                {
                    //判断是否有文件id--找路径
                    if (!dataRow.IsNull("FILE_ID"))
                    {
                        // AttachmentPath keeps only the file-name part of name plus type. A stored
                        // name sub\x with type .png therefore lands at dir + x.png.
                        string filename = AttachmentPath(dir, dataRow["INFO"].ToString() + dataRow["INFOTYPE"].ToString());
                        // DownloadFile swallows every failure and returns "". In that case the
                        // attachment is listed as a plain file instead of being read as an image.
                        bool downloaded = DownloadFile(FileServerURL + "/" + dataRow["FILE_ID"].ToString(), dir, filename) != "";
                        // A row is decoded as an image only when its download succeeded and its
                        // type is exactly .jpg, .jpeg or .png; the comparison is case-sensitive. A
                        // .PNG or .gif file, or a failed download, goes to the file branch, which
                        // shows the name and keeps the local path.
                        if (downloaded && (".jpg".Equals(dataRow["INFOTYPE"].ToString()) || ".jpeg".Equals(dataRow["INFOTYPE"].ToString()) || ".png".Equals(dataRow["INFOTYPE"].ToString())))
                        {
                            // A message counts as sent by this user when the resolved sender name
                            // equals Environmental.Account exactly. Every other message goes on
                            // the receiving side.
                            if (Environmental.Account.Equals(dataRow["NAME"].ToString()))
                            {
                                // Own messages show the stored send time.
                                string a = string.Format("{0} {1}", Environmental.Account, dataRow["TIME"]);
                                Messages.Add(new ChatMessage
                                {
                                    MsgId = dataRow["MSGID"].ToString(),
                                    IsSend = true,
                                    Message = dataRow["MESSAGE"].ToString(),
                                    SenderNameAndTime = a,
                                    MessageStatus = dataRow["MSGSTATUS"].ToString(),
                                    SenderImageVis = Visibility.Visible,
                                    SendImageSource = ImageConvert.ChangeBitmapToImageSource(new System.Drawing.Bitmap(filename))
                                }); ;
                            }
                            else
                            {
                                // RecverNameAndTime is a property of this view model, not only of
                                // the message, and it is overwritten for each received row. After
                                // the loop it holds the label of the last received message.
                                RecverNameAndTime = string.Format("{0} {1}", dataRow["NAME"].ToString(), dataRow["TIME"]);
                                Messages.Add(new ChatMessage
                                {
                                    MsgId = dataRow["MSGID"].ToString(),
                                    IsSend = false,
                                    Message = dataRow["MESSAGE"].ToString(),
                                    RecverNameAndTime = RecverNameAndTime,
                                    MessageStatus = dataRow["MSGSTATUS"].ToString(),
                                    RecverImageVis = Visibility.Visible,
                                    RecvImageSource = ImageConvert.ChangeBitmapToImageSource(new System.Drawing.Bitmap(filename))
                                });
                            }
                            // The selection moves to the newest entry after every addition, so it
                            // ends on the last message. For example, five rows leave
                            // SelectedMessage at 4.
                            SelectedMessage = m_Messages.Count - 1;
                        }
                        else
                        {
                            if (Environmental.Account.Equals(dataRow["NAME"].ToString()))
                            {
                                string a = string.Format("{0} {1}", Environmental.Account, dataRow["TIME"]);
                                // The display name joins the stored name and type, so report and
                                // .pdf give report.pdf. SendFileName holds the full local path
                                // built by AttachmentPath, used when the file is opened.
                                string fileeName = string.Format("{0}{1}", dataRow["INFO"].ToString(), dataRow["INFOTYPE"]);
                                Messages.Add(new ChatMessage
                                {
                                    MsgId = dataRow["MSGID"].ToString(),
                                    IsSend = true,
                                    Message = dataRow["MESSAGE"].ToString(),
                                    SenderNameAndTime = a,
                                    MessageStatus = dataRow["MSGSTATUS"].ToString(),
                                    SenderFileVis = Visibility.Visible,
                                    FileNames = fileeName,
                                    SendFileName = filename
                                }); ;
                            }
                            else
                            {
                                RecverNameAndTime = string.Format("{0} {1}", dataRow["NAME"].ToString(), dataRow["TIME"]);
                                string fileeName = string.Format("{0}{1}", dataRow["INFO"].ToString(), dataRow["INFOTYPE"]);
                                Messages.Add(new ChatMessage
                                {
                                    MsgId = dataRow["MSGID"].ToString(),
                                    IsSend = false,
                                    Message = dataRow["MESSAGE"].ToString(),
                                    RecverNameAndTime = RecverNameAndTime,
                                    MessageStatus = dataRow["MSGSTATUS"].ToString(),
                                    RecverFileVis = Visibility.Visible,
                                    FileNames = fileeName,
                                    RecvFileName = filename
                                });
                            }
                            // Same selection step as in the image branch; the view ends on the
                            // newest message.
                            SelectedMessage = m_Messages.Count - 1;
                        }
                    }
                    else
                    {
                        // A message without an attachment gets only its text and the name-time
                        // label. Its image and file parts keep their default visibility.
                        if (Environmental.Account.Equals(dataRow["NAME"].ToString()))
                        {
                            string a = string.Format("{0} {1}", Environmental.Account, dataRow["TIME"]);
                            Messages.Add(new ChatMessage
                            {
                                MsgId = dataRow["MSGID"].ToString(),
                                IsSend = true,
                                Message = dataRow["MESSAGE"].ToString(),
                                SenderNameAndTime = a,
                                MessageStatus = dataRow["MSGSTATUS"].ToString()
                            }); ;
                        }
                        else
                        {
                            RecverNameAndTime = string.Format("{0} {1}", dataRow["NAME"].ToString(), dataRow["TIME"]);
                            Messages.Add(new ChatMessage
                            {
                                MsgId = dataRow["MSGID"].ToString(),
                                IsSend = false,
                                Message = dataRow["MESSAGE"].ToString(),
                                RecverNameAndTime = RecverNameAndTime,
                                MessageStatus = dataRow["MSGSTATUS"].ToString()
                            });
                        }
                        // Same selection step for text-only messages, so a thread that mixes
                        // message kinds still ends on its last row.
                        SelectedMessage = m_Messages.Count - 1;
                    }
                }
            }
        }
        #endregion
        #region 发送消息
        /// <summary>
        /// 确认发送消息
        /// </summary>
        void OnSendMessage()
        {
            //判断是否是服务人员
            if (Permi.IsHasQ_WorkOrder() && !Permi.IsHasR_WorkOrder())
            {
                // A user for whom IsHasQ_WorkOrder is true and IsHasR_WorkOrder is false is
                // stopped before anything is sent. OnDeleteMsg applies the same test, while
                // CheckChat blocks on the first check alone.
                Toast.Show(Language.Get("Lang.NoHasPermin"));
                return;
            }
            // CanSendMessage needs non-empty MessageInput, so a chosen file with empty text is
            // refused. OnSendAttch fills MessageInput with the file name, which satisfies this
            // check.
            if (!CanSendMessage)
            {
                Toast.Show(Language.Get("Lang.Alert.Required", "Lang.ReplyMsg"));
                return;
            }
            else
            {
                // One dictionary always goes into the attachment list, and its image entry is null
                // when no file was chosen. A text-only message therefore still sends a one-element
                // attachmentFile list.
                object file = null;
                List<object> lst = new List<object>();
                Dictionary<string, object> att = new Dictionary<string, object>();
                if (LocalTemplateFile != null)
                {
                    // The whole chosen file, of any type, goes as base64 text under the image key.
                    // For example, the three bytes 1, 2 and 3 encode as AQID.
                    file = System.Convert.ToBase64String(LocalTemplateFile);
                }
                att.Add("image", file);
                if (this.FilePath != null)
                {
                    // The file name is taken after the last backslash. The part from the last dot
                    // becomes the type, and the part before it the name. For example "a.b.txt"
                    // sends name "a.b" and type ".txt". A name with no dot sends an empty type.
                    string[] sArray = FilePath.Split('\\');
                    int length = sArray.Length;
                    string file1name = sArray[length - 1];
                    // Path.GetExtension keeps the leading dot, and GetFileNameWithoutExtension
                    // drops only the last extension.
                    att.Add("type", Path.GetExtension(file1name));
                    att.Add("name", Path.GetFileNameWithoutExtension(file1name));
                }
                lst.Add(att);
                // The body has the shape workOrderId, userId, content and attachmentFile, where
                // attachmentFile is a list holding image and, when a file was chosen, type and
                // name. userId comes from Environmental.Id, not from this view model's UserId
                // property.
                var message = new { workOrderId = WorkOrderID, userId = Environmental.Id, content = MessageInput, attachmentFile = lst };
                var jsonMessage = JsonConvert.SerializeObject(message);
                // Only a status of exactly success continues. Any other result ends the method
                // without a message, and the typed text and chosen file stay in place for another
                // try.
                var rs = DataRequest.Post<int?>("/workorder/msg/add", jsonMessage, 300000);
                if (rs.Status == "success")
                {
                    // Once the message is stored, the order's current WorkOrderState is posted to
                    // /workorder/update. That call's result is not checked, and the thread reloads
                    // either way.
                    var order = new { workOrderId = WorkOrderID, workOrderState = WorkOrderState };
                    var json_order = JsonConvert.SerializeObject(order);
                    DataRequest.Post<int?>("/workorder/update", json_order, 300000);
                    // The inputs are cleared only after a successful send, so the next send does
                    // not carry the previous file. Clearing MessageInput also makes CanSendMessage
                    // false again.
                    LocalTemplateFile = null;
                    FilePath = null;
                    MessageInput = null;
                    LoadBaseMessage();
                }
            }
        }
        #endregion
        /// <summary>
        /// 撤回消息
        /// </summary>
        /// <param name="msgId"></param>
        void OnDeleteMsg(string msgId)
        {
            // Withdraws one message by id. The body is a JSON array holding one object, so msgId
            // "42" sends [{"msgId":"42"}]. A null id does nothing. Success shows a toast and
            // reloads the thread, and failure shows the server's message. Any exception, including
            // one from the reload, ends in a message box.
            try
            {
                //判断是否是客服人员
                if (Permi.IsHasQ_WorkOrder() && !Permi.IsHasR_WorkOrder())
                {
                    Toast.Show(Language.Get("Lang.NoHasPermin"));
                    return;
                }
                if (msgId != null)
                {
                    List<object> lst = new List<object>();
                    var delObj = new { msgId = msgId };
                    lst.Add(delObj);

                    var jsonMessage = JsonConvert.SerializeObject(lst);
                    var rs = DataRequest.Post<int?>("/workorder/msg/delete", jsonMessage, 300000);
                    if (rs.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.WithdRawSucess"));
                        LoadBaseMessage();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.WithdRawFail") + rs.Message);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        void OnOpenFile(string recvFileName)
        {
            // The path goes to Process.Start as given, so the system's handling of that file type
            // decides what opens it. An exception from Process.Start is not caught in this method.
            Process.Start(recvFileName);
        }
        /// <summary>
        /// 发送附件
        /// </summary>
        void OnSendAttch()
        {
            // A cancelled dialog changes nothing, so an earlier selection keeps its FilePath and
            // bytes.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            if (openFileDialog1.ShowDialog() == true)
            {
                // The existence check comes before any state changes, so a path that vanished
                // between the dialog and this line leaves the previous selection intact.
                if (File.Exists(openFileDialog1.FileName))
                {
                    FilePath = openFileDialog1.FileName;
                    if (FilePath != null)
                    {
                        // The part after the last backslash replaces any text typed so far, so
                        // D:\docs\a.txt sets MessageInput to a.txt.
                        string[] sArray = FilePath.Split('\\');
                        int length = sArray.Length;
                        string fileeName = sArray[length - 1];
                        MessageInput = fileeName;
                    }
                    // The file is read whole into memory now. OnSendMessage encodes these bytes,
                    // so changes made to the file on disk after this point are not sent.
                    LocalTemplateFile = File.ReadAllBytes(openFileDialog1.FileName);
                }
            }
        }
        /// <summary>
        /// 打开附件
        /// </summary>
        void OnOpenAttch()
        {
            // Opens the attachment named by ArrName and ArrType, which after QueryMemoInfo
            // describe the last row of the order's attachment list. The path is built the same way
            // as the download path there, so both point at the same file.
            string dir = AppDomain.CurrentDomain.BaseDirectory + this.WorkOrderNumber + "\\";
            string filename = AttachmentPath(dir, this.ArrName + this.ArrType);
            Process.Start(filename);
        }

        /// <summary>
        /// 附件在本地目录中的路径
        /// </summary>
        private static string AttachmentPath(string dir, string fileName)
        {
            // Path.GetFileName drops every directory part of fileName, so only its last segment is
            // joined to dir: dir X\ and a\b.txt give X\b.txt. Each caller passes a dir that
            // already ends with a backslash.
            return dir + Path.GetFileName(fileName);
        }

        void OpenFolder()
        {
            // Opens the order's attachment folder. DownloadFile creates that folder the first time
            // it runs for this order.
            string dir = AppDomain.CurrentDomain.BaseDirectory + this.WorkOrderNumber + "\\";
            Process.Start(dir);
        }
        #region 查询备忘
        /// <summary>
        /// Loads the order's remark rows into MemoData, then fetches every order-level attachment
        /// into the order folder. The Arr properties are overwritten row by row, so afterwards they
        /// describe the last attachment, which OnOpenAttch opens.
        /// </summary>
        public void QueryMemoInfo()
        {
            var sql = string.Format(@"
                    select 
                    t.work_order_id, 
                    t.user_id,u.name,
                    t.create_date, 
                    t.content 
                    from T_WORK_ORDER_REMARK t
                    left join t_user u on t.user_id = u.id where 1=1 and t.work_order_id={0}",WorkOrderID);
            MemoData = DataRequest.Query(sql);
            var sql1 = string.Format(@"
                    SELECT 
                    a.file_id,
                    a.name,
                    a.type 
                    FROM t_work_order_att a 
                    where a.work_order_id={0}", WorkOrderID);
            // Order-level attachments come from their own table, separate from the per-message
            // attachments that LoadBaseMessage reads.
            var dt1 = DataRequest.Query(sql1);
            if (dt1.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dt1.Rows)
                {
                    this.ArrFileId = dataRow["FILE_ID"].ToString();
                    // DataTable column lookup ignores case, so "Name" finds the NAME column.
                    this.ArrName = dataRow["Name"].ToString();
                    this.ArrType = dataRow["TYPE"].ToString();
                    if (ArrFileId != null)
                    {
                        string dir = AppDomain.CurrentDomain.BaseDirectory + this.WorkOrderNumber + "\\";
                        string filename = AttachmentPath(dir, this.ArrName + this.ArrType);
                        // The download's result is ignored here. A failed download leaves no local
                        // file for OnOpenAttch to open.
                        DownloadFile(FileServerURL + "/" + this.ArrFileId, dir, filename);
                    }
                } 
            }
            }
        #endregion
        #region 查询跟踪信息
        /// <summary>
        /// Fills DataTrack with tracking events for the waybill from three order schemas, newest
        /// event first. Because of the left join, an order with no tracking rows still gives one
        /// row with empty event columns. The waybill is quote-escaped before it is placed into the
        /// text.
        /// </summary>
        public void QueryTrackInfo()
        {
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
                        on o.id = i.order_id) p where  p.waybill_num='{0}' order by p.time desc",EscapeSql(WaybillNum));
            DataTrack = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }
        #endregion
        #region 查询日志
        /// <summary>
        /// Looks the waybill up in three order schemas and loads the change log only when a row is
        /// found. When none is, DataLog keeps its earlier value, which is null on the first load.
        /// </summary>
        public void QueryLogInfo()
        {
            var sqlReference = string.Format(@" SELECT *
                                 FROM (SELECT o.waybill_num,o.id
                                         FROM jnettms.t_order o 
                                       union all 
                                       SELECT o.waybill_num,o.id
                                         FROM jnetwlms.t_sendout_order o 
                                       union all 
                                       SELECT o.waybill_num,o.id
                                         FROM jnetfba.t_order o) p 
                                where 1 = 1
                                  and p.waybill_num = '{0}'",EscapeSql(WaybillNum));
            // The lookup uses the same three schemas as the log query below, so a waybill found
            // here can have log rows there.
            var dt1 = DataRequest.Query(sqlReference);
            int? reference_id = null;
            // The id only tells whether the waybill exists; each log below is joined to the order
            // of its own schema by waybill, so an id that also exists in another schema brings in
            // no unrelated log.
            foreach (DataRow r in dt1.Rows)
            {
                // Each row overwrites the id, so only the last one found remains; below it is only
                // tested for null.
                reference_id = Convert.Convert<int?>(r["ID"].ToString());
            }
            if (reference_id != null)
            {
                // The three branches take order logs, pre-order logs reached through their order,
                // and logs from the third schema, all sorted newest first. The waybill fills each
                // ? in turn, which is why it appears three times in the argument array.
                var sql = @"  
                                      select p.*
                                        from (select L.REF_ID, l.param, l.modify_user, l.modify_date
                                        from jnettms.t_log l
                                        where l.ref_id in (select o.id from jnettms.t_order o where o.waybill_num = ?)
                                        and l.source = 'order'
                                        union all
                                        select L.REF_ID, l.param, l.modify_user, l.modify_date
                                        from jnettms.t_log l
                                        where l.ref_id in
                                        (select p.id from jnettms.t_order_pre p where p.order_id in (select o.id from jnettms.t_order o where o.waybill_num = ?))
                                        and l.source = 'orderPre'
                                        union all 
                                        SELECT L.REF_ID, l.param, l.modify_user, l.modify_date
                                        FROM jnetfba.t_log l where l.ref_id in (select o.id from jnetfba.t_order o where o.waybill_num = ?)) p
                                        where 1=1 order by p.modify_date desc";
                DataLog = DataRequest.Query(sql, new object[] { WaybillNum, WaybillNum, WaybillNum }, DataColumnUtils.IsSelectedDefaultFalse);

            }
        }
        #endregion
        #region  查询摘要
        /// <summary>
        /// 摘要
        /// </summary>
        public void QueryZhaiYao()
        {
            // Combines the waybill's summary from three order schemas. Each branch maps its
            // numeric status to its own label list, so code 20 reads differently in the first and
            // third branches, and an unmapped code gives null. The union takes its column names
            // from the first branch: the second column is OPER_MEMO even where the second branch
            // selects memo, and MEMO is the fifth column in all three.
            var sql = string.Format(@"SELECT *
                 FROM (SELECT o.waybill_num,
               o.oper_memo,
               (case o.status
                when  10 then '未发送'
                when  11 then '已发送'
                when  12 then '待发送'
                when  21 then '派送中'
                when  22 then '待取'
                when  20 then '转运中'
                when  30 then '已送达'
                when  41 then '包裹异常'
                when  42 then '操作异常'
                when  43 then '转运异常'
                when  44 then '清关异常'
                when  45 then '派送异常'
                when  46 then '入库截单'
                when  47 then '出库截单'
                when  50 then '退件'
                when  60 then '销毁'
                when  70 then '丢件' else null end)status,
               m.name,
               o.memo,
               o.memo1,
               o.memo2,
               o.memo3,
               o.memo4,
               o.memo5,
               o.transfer_num,
               o.customs_num,
               null DISTRIBUTE_NUMBER
              FROM jnettms.t_order o
              left join jnettms.t_express_model m
            on o.express_model_code = m.code
            union all
            SELECT o.waybill_num as waybill_num,
               o.memo,
                (case o.status
               when  1 then '预录'
                when  2 then '拣货中'
                when  3 then '已出库'
                when  4 then '取消'
                when  21 then '派送中'
                when  22 then '待取'
                when  30 then '已送达'
                when  43 then '转运异常'
                when  45 then '派送异常'
                when  50 then '退件'
                when  60 then '销毁'
                when  70 then '丢件' end)status,
               e.name,
               o.memo,
               o.memo1,
               o.memo2,
               o.memo3,
               o.memo4,
               o.memo5,
               o.transfer_num,
               null customs_num,
               o.DISTRIBUTE_NUMBER
          FROM jnetwlms.t_sendout_order o
          left join jnetwlms.t_express_model e
            on o.MODEL_CODE = e.code
        union all
        SELECT o.waybill_num,
               o.oper_memo,
               (case o.status
               when  10 then '待确认'
                when  20 then '转运换单'
                when  12 then '已入库'
                when  21 then '已计费'
                when  22 then '待确认'
                when  23 then '已订舱'
                when  24 then '已出库'
                when  30 then '起运港清关'
                when  33 then '转运中'
                when  40 then '目的地港清关'
                when  45 then '达到国外仓库'
                when  50 then '已签收'
                when  55 then '上架完成'
                when  60 then '退回'
                when  70 then '取消'
                when  80 then '其他异常' end) status,
               e.name,
               o.memo,
               o.memo1,
               o.memo2,
               o.memo3,
               o.memo4,
               o.memo5,
               null transfer_num,
               o.customs_num,
               null DISTRIBUTE_NUMBER
          FROM jnetfba.t_order o
          left join jnetfba.t_product_channel e
            on o.express_model_code = e.code) p
            where 1 = 1 and p.waybill_num = '{0}'",EscapeSql(WaybillNum));
            var rs = DataRequest.Query(sql);
            // Each row overwrites the same properties, so when the waybill exists in more than one
            // schema, whichever row comes back last wins. No rows leave the previous values in
            // place.
            foreach (DataRow r in rs.Rows)
            {
                SenderMemo = r["MEMO"].ToString();
                Memo1 = r["MEMO1"].ToString();
                OrderState = r["STATUS"].ToString();
                ExpressModelName = r["NAME"].ToString();
                Memo2 = r["MEMO2"].ToString();
                Memo3 = r["MEMO3"].ToString();
                Memo4 = r["MEMO4"].ToString();
                Memo5 = r["MEMO5"].ToString();
                TranceferNum = r["TRANSFER_NUM"].ToString();
                CustomsNum = r["CUSTOMS_NUM"].ToString();
                DistributeNum = r["DISTRIBUTE_NUMBER"].ToString();
            }
            // The check query reads only the first schema. Abnormal descriptions are joined per
            // waybill with commas, so two abnormal rows give one text holding both, next to the
            // intercept reason and the check memo.
            var sqlCheck = string.Format(@"SELECT *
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
                                       and p.waybill_num = '{0}'
                                    ",EscapeSql(WaybillNum));
            var rsc = DataRequest.Query(sqlCheck);
            // Several intercept or check rows for one waybill give several result rows, and the
            // last one read sets all three properties.
            foreach (DataRow r in rsc.Rows)
            {
                CheckMemo = r["CHECK_MEMO"].ToString();
               InterceptReason = r["REASON"].ToString();
                ProblemDescription = r["DESCRIPTION"].ToString();
            }
        }
        #endregion
        #region 查询工单历史
        /// <summary>
        /// Lists the other work orders for the same waybill, leaving out this one, most recently
        /// modified first. CheckChat reads the chosen row through WorkOrderHistoryRow using the
        /// WORKORDERID, USER_ID, CLIENT_ID and WORK_ORDER_NUM columns selected here.
        /// </summary>
        public void QueryHistory()
        {
            var sql = string.Format(@"SELECT 
                                        o.id workOrderId,
                                        o.client_id,
                                        o.user_id,
                                        o.work_order_num,
                                        ot.name TYPENAME,
                                        o.status 
                                        from t_work_order o
                                        left join t_work_order_type ot
                                        on o.type_id=ot.id
                                        where o.waybill_num ='{0}'
                                        and o.id <> {1}
                                        order by o.modify_date desc", EscapeSql(WaybillNum), WorkOrderID);
            DataWorkOrderHistory = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse,true);
        }
        #endregion
        #region 查询运单操作历史
        /// <summary>
        /// Reads the waybill's operation activity from the first order schema only, newest first.
        /// </summary>
        public void QueryOpration()
        {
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
                                     order by t.modify_date desc", EscapeSql(WaybillNum));
            DataOperationLog = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);

        }
        #endregion
        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, so
            // O'Brien becomes O''Brien. Null stays null, and string.Format writes it as nothing,
            // which gives an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }
        #region 联系会员
        /// <summary>
        /// Opens a nested reply window for the chosen history row. A user for whom IsHasQ_WorkOrder
        /// is true is stopped with a message box, and with no row chosen nothing happens.
        /// </summary>
        public void CheckChat()
        {
            //判断是否是服务人员
            if (Permi.IsHasQ_WorkOrder())
            {
                MessageBox.Show(Language.Get("Lang.NoHasPermin"));
                return;
            }
            if (WorkOrderHistoryRow == null)
            {
                return;
            }
            // The new window's DataContext is cast to this view model type, and its fields are set
            // before ShowDialog, which blocks until that window closes. OnLoaded sets
            // WorkOrderNumber again from the order row when it finds one.
            var window = new WorkOrderReplyWindow();
            (window.DataContext as WorkOrderReplyViewModel).WorkOrderID = Convert.Convert<int?>(WorkOrderHistoryRow["WORKORDERID"]);
            (window.DataContext as WorkOrderReplyViewModel).UserId = Convert.Convert<int?>(WorkOrderHistoryRow["USER_ID"]);
            (window.DataContext as WorkOrderReplyViewModel).ClientID = Convert.Convert<int?>(WorkOrderHistoryRow["CLIENT_ID"]);
            (window.DataContext as WorkOrderReplyViewModel).WorkOrderNumber = Convert.Convert<string>(WorkOrderHistoryRow["WORK_ORDER_NUM"]);
            window.ShowDialog();
        }
        #endregion
        #region 发送消息是否可用
        /// <summary>
        /// 是否允许发送消息
        /// </summary>
        public bool CanSendMessage
        {
            // Recomputed on every read. OnSendMessage checks it directly instead of going through
            // command state.
            get { return !string.IsNullOrEmpty(MessageInput); }
        }
        #endregion
    }
}
