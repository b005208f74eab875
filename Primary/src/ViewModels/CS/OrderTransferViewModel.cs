/*
 * Backs an order-forwarding screen. It builds filter conditions from the bound fields, splices
 * them into the Oracle query held in BaseSql, and loads the result into DataTable, which the grid
 * and every later action share. The picker methods fill those filter fields from dialog windows,
 * and Search reloads the same query with one free-text condition. Send takes the rows whose
 * IsSelected cell is true and posts each waybill number with the chosen ServiceTypeId to the
 * transfer endpoint on thread-pool threads, writing progress and outcome back into RowStatus and
 * RowResult on the UI thread. Export, RemoveSelectedItem and KeepSelectedItem work on whatever
 * DataTable holds, so Query or Search must run before them.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.CS;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace Primary.ViewModels.CS
{
    using ServiceProvider = Primary.Models.ServiceProvider;
    /// <summary>
    /// State is kept in properties that raise change notices so the view can bind to them; the
    /// commands created in the constructor and SearchAction are the entry points the view calls.
    /// </summary>
    public class OrderTransferViewModel : NotificationObject
    {
        #region 属性 
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// 客户
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }

        /// <summary>
        /// 发送
        /// </summary>
        public DelegateCommand SendCommand { get; private set; }

        /// <summary>
        /// 导出
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }

        /// <summary>
        /// 详细
        /// </summary>
        public DelegateCommand DetailCommand { get; private set; }

        /// <summary>
        /// 搜索
        /// </summary>
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// 移除勾选
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        /// <summary>
        /// 保留勾选
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }


        /// <summary>
        /// 快递方式命令
        /// </summary>
        public DelegateCommand ExpressCommand { get; private set; }

        /// <summary>
        /// Opens the provider picker; the chosen names end up in ProvideName, which Query splits on
        /// commas.
        /// </summary>
        public DelegateCommand ServiceProviderCommand { get; private set; }

        /// <summary>
        /// 服务类型Name
        /// </summary>
        public DelegateCommand SelectServiceTypeNameCommand { get; private set; }
        /// <summary>
        /// 基础Sql
        /// </summary>
        public string BaseSql { get; set; }

        /// <summary>
        /// 入口Code
        /// </summary>
        private string _expressCode;

        /// <summary>
        /// Comma-separated codes from the express-model picker; Query binds each one as a separate
        /// parameter against t.expressCode, but only when ExpressName is non-empty.
        /// </summary>
        public string ExpressCode
        {
            get { return this._expressCode; }
            set
            {
                this._expressCode = value;
                this.RaisePropertyChanged("ExpressCode");
            }
        }

        /// <summary>
        /// 入口
        /// </summary>
        private string _expressName;

        /// <summary>
        /// Display text for the chosen express models; Query uses it only to decide whether to
        /// filter on ExpressCode.
        /// </summary>
        public string ExpressName
        {
            get { return this._expressName; }
            set
            {
                this._expressName = value;
                this.RaisePropertyChanged("ExpressName");
            }
        }

        /// <summary>
        /// 服务商Code
        /// </summary>
        private string _provideId;

        public string ProvideId
        {
            get { return this._provideId; }
            set
            {
                this._provideId = value;
                this.RaisePropertyChanged("ProvideId");
            }
        }

        /// <summary>
        /// 服务商
        /// </summary>
        private string _provideName;

        /// <summary>
        /// Comma-separated provider names; Query matches each piece exactly against
        /// serviceProvideName with no trimming, so "A, B" looks for "A" and " B".
        /// </summary>
        public string ProvideName
        {
            get { return this._provideName; }
            set
            {
                this._provideName = value;
                this.RaisePropertyChanged("ProvideName");
            }
        }

        /// <summary>
        /// Starts as false, which makes Query keep only rows with no transfer user; true or null
        /// add no condition, so transferred rows appear too.
        /// </summary>
        private bool? _showTransfered = false;
        /// <summary>
        /// 不显示已转单
        /// </summary>
        public bool? ShowTransfered
        {
            get { return this._showTransfered; }
            set
            {
                this._showTransfered = value;
                this.RaisePropertyChanged("ShowTransfered");
            }
        }

        private bool _isDisplayM;

        /// <summary>
        /// 系统设置权限
        /// </summary>
        public bool IsDisplayM
        {
            get { return this._isDisplayM; }
            set
            {
                this._isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// Holds "Visible" or "Collapsed", set once in the constructor from the same permission
        /// check as IsDisplayM, so a view can bind it as a visibility value.
        /// </summary>
        private string _orderForwardingAuth;

        public string OrderForwardingAuth
        {
            get { return _orderForwardingAuth; }
            set
            {
                _orderForwardingAuth = value;
                this.RaisePropertyChanged("OrderForwardingAuth");
            }
        }
        /// <summary>
        /// 加载中
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// Set true inside the Query worker and back to false when the worker completes.
        /// </summary>
        public bool IsLoading
        {
            get { return this._isLoading; }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// 服务类型Id
        /// </summary>
        private string _serviceTypeId;
        /// <summary>
        /// Id of the chosen service type, kept as text; Send refuses to start while it is null and
        /// sends it with every waybill, and SelectedServiceTypeChange converts it to an integer for
        /// its lookup.
        /// </summary>
        public string ServiceTypeId
        {
            get { return this._serviceTypeId; }
            set
            {
                this._serviceTypeId = value;
                this.RaisePropertyChanged("ServiceTypeId");
            }
        }

        /// <summary>
        /// 是否展开
        /// </summary>
        private bool _isDropDownOpensTwo = false;
        /// <summary>
        /// Set true by SelectServiceTypeName when a name filter is applied, so the drop-down opens
        /// on the matches.
        /// </summary>
        public bool IsDropDownOpensTwo
        {
            get { return this._isDropDownOpensTwo; }
            set
            {
                this._isDropDownOpensTwo = value;
                this.RaisePropertyChanged("IsDropDownOpensTwo");
            }
        }

        /// <summary>
        /// 服务类型Name
        /// </summary>
        private string _serviceTypeName;
        public string ServiceTypeName
        {
            get { return this._serviceTypeName; }
            set
            {
                this._serviceTypeName = value;
                // The provider lookup runs before the change notice and reads ServiceTypeId, not
                // this name, so it reflects the current selection only if the id was set first.
                SelectedServiceTypeChange();
                this.RaisePropertyChanged("ServiceTypeName");
            }
        }

        /// <summary>
        /// 服务类型
        /// </summary>
        private List<ServiceType> _serviceTypeData;
        /// <summary>
        /// The list the drop-down shows; SelectServiceTypeName replaces it with a filtered copy of
        /// SaveServiceTypeData, which keeps the full list.
        /// </summary>
        public List<ServiceType> ServiceTypeData
        {
            get { return this._serviceTypeData; }
            set
            {
                this._serviceTypeData = value;
                this.RaisePropertyChanged("ServiceTypeData");
            }
        }
        /// <summary>
        /// 缓存服务类型集合
        /// </summary>
        private List<ServiceType> _saveServiceTypeData;
        public List<ServiceType> SaveServiceTypeData
        {
            get { return this._saveServiceTypeData; }
            set
            {
                this._saveServiceTypeData = value;
                this.RaisePropertyChanged("SaveServiceTypeData");
            }
        }

        /// <summary>
        /// 服务商
        /// </summary>
        public int? _serviceProviderId;

        private List<ServiceProvider> _serviceProviderData;
        public List<ServiceProvider> ServiceProviderData
        {
            get { return this._serviceProviderData; }
            set
            {
                this._serviceProviderData = value;
                this.RaisePropertyChanged("ServiceProviderData");
            }
        }

        /// <summary>
        /// 快递方式
        /// </summary>
        private List<ExpressModel> _dataExpressModel;
        public List<ExpressModel> DataExpressModel
        {
            get { return this._dataExpressModel; }
            set
            {
                this._dataExpressModel = value;
                this.RaisePropertyChanged("DataExpressModel");
            }
        }
        /// <summary>
        /// 状态
        /// </summary>
        private List<IntEntry> _dataStatus;

        /// <summary>
        /// Status choices, each with its own IsSelected flag; Query reads the ticked ones.
        /// </summary>
        public List<IntEntry> DataStatus
        {
            get { return this._dataStatus; }
            set
            {
                this._dataStatus = value;
                this.RaisePropertyChanged("DataStatus");
            }
        }

        /// <summary>
        /// 数据
        /// </summary>
        private DataTable _dataTable;

        /// <summary>
        /// Result of the last Query, Search or KeepSelectedItem, with the added IsSelected,
        /// RowStatus and RowResult columns; assigning a new table raises a change so the grid
        /// rebinds, while Send and RemoveSelectedItem edit this same instance.
        /// </summary>
        public DataTable DataTable
        {
            get { return this._dataTable; }
            set
            {
                this._dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 选择Data Row
        /// </summary>
        private DataRowView _row;

        /// <summary>
        /// The grid's current row, read by Detail for the order id, waybill number and client id.
        /// </summary>
        public DataRowView Row
        {
            get { return this._row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Set by SelectedServiceTypeChange from the provider that owns the chosen service type.
        /// </summary>
        public int? ServiceProviderId
        {
            get { return this._serviceProviderId; }
            set
            {
                this._serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }




        /// <summary>
        /// 客户
        /// </summary>
        public string _clientName;
        /// <summary>
        /// 客户
        /// </summary>
        public string ClientName
        {
            // Query filters on this name with a case-insensitive contains match.
            get { return this._clientName; }
            set
            {
                this._clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// 客户Id
        /// </summary>
        public int? _clientId;
        /// <summary>
        /// 客户Id
        /// </summary>
        public int? ClientId
        {
            get { return this._clientId; }
            set
            {
                this._clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// 运单号码
        /// </summary>
        public string _waybillNumber;

        /// <summary>
        /// Free text with one waybill number per line; Query splits, trims and binds each line.
        /// </summary>
        public string WaybillNumber
        {
            get { return this._waybillNumber; }
            set
            {
                this._waybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? _startTime;

        /// <summary>
        /// Only the date part counts, because Query compares against the truncated creation date.
        /// </summary>
        public DateTime? StartTime
        {
            get { return this._startTime; }
            set
            {
                this._startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? _endTime;

        public DateTime? EndTime
        {
            get { return this._endTime; }
            set
            {
                this._endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public OrderTransferViewModel()
        {
            string orderForwardingAuth = "W_OrderForwarding";
            // The one permission check decides both the boolean and the visibility text below.
            IsDisplayM = UserPermition.HasPermition(orderForwardingAuth);
            if (IsDisplayM)
            {
                OrderForwardingAuth = "Visible";
            }
            else
            {
                OrderForwardingAuth = "Collapsed";
            }
            DynamicDataProvider dataProvider = new DynamicDataProvider();
            dataProvider.Optional = true;
            ServiceTypeData = dataProvider.ServiceType;
            // Both properties get the same list reference here, so SelectServiceTypeName can
            // restore the full list by assigning the saved one back.
            SaveServiceTypeData = dataProvider.ServiceType;
            EnumProvider provider = new EnumProvider();
            provider.Optional = true;
            DataStatus = provider.OrderStatus;

            // A second provider instance supplies the express models and service providers offered
            // as filters.
            DynamicDataProvider dataDynamicProvider = new DynamicDataProvider();
            dataDynamicProvider.Optional = true;
            DataExpressModel = dataDynamicProvider.ExpressModel;
            ServiceProviderData = dataDynamicProvider.ServiceProvider;

            // Each command calls the matching public method directly; no can-execute delegate is
            // given, so all commands stay enabled.
            QueryCommand = new DelegateCommand(Query);
            ClientCommand = new DelegateCommand(Client);
            SendCommand = new DelegateCommand(Send);
            ExportCommand = new DelegateCommand(this.Export);
            DetailCommand = new DelegateCommand(Detail);
            SearchAction = new Action<string>(Search);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            ExpressCommand = new DelegateCommand(Express);
            ServiceProviderCommand = new DelegateCommand(ServiceProvider);
            SelectServiceTypeNameCommand = new DelegateCommand(SelectServiceTypeName);
            // Oracle query with one {0} slot after "where 1 = 1", so every added condition must
            // begin with "and". Orders are joined to their express model, to their service type
            // and its provider (for the provider name), to clients whose feature is not 'test' in
            // any letter case, and to transfer records by waybill number. All joins are left
            // joins, so an order of a filtered-out client still appears with an empty client name,
            // and an order with several transfer rows appears once per row. The outer rownum
            // filter keeps at most 50000 rows after sorting by transfer date, newest first.
            BaseSql = @"select * from
                                            (
                                                select 
                                                       t.clientName,
                                                       t.expressName,
                                                       t.expressCode,
                                                       t.serviceProvideName,
                                                       t.waybill_num,
                                                       t.create_date,
                                                       t.client_id,
                                                       a.transfer_num,
                                                       a.service_provider next_provider,
                                                       a.transfer_date,
                                                       a.transfer_user,
                                                       t.id,
                                                       t.des,
                                                       t.weight,
                                                       t.status,
                                                       t.memo,
                                                       t.manager_name,
                                                       t.receiver_name,
                                                       t.receiver_addr,
                                                       t.receiver_city,
                                                       t.receiver_postcode,
                                                       t.receiver_province,
                                                       t.receiver_country,
                                                       t.receiver_phone,
                                                       t.receiver_sms
                                                  from （select            c.name clientName,
                                                       e.code expressCode,
                                                       e.name              expressName,
                                                       s.name              serviceProvideName,
                                                       o.client_id,
                                                       o.des,
                                                       o.weight,
                                                       o.waybill_num,
                                                       o.status,
                                                       o.memo,
                                                       o.create_date,
                                                       o.manager_name,
                                                       o.id,
                                                       o.receiver_name,
                                                       o.receiver_addr,
                                                       o.receiver_city,
                                                       o.receiver_postcode,
                                                       o.receiver_province,
                                                       o.receiver_country,
                                                       o.receiver_phone,
                                                       o.receiver_sms
                                                  from t_order o
                                                  left join t_express_model e
                                                    on o.express_model_code = e.code
                                                  left join (select s.name,t.id from t_service_provider s 
                                            left join t_service_type t 
                                            on s.id=t.service_provider_id) s
                                                    on o.service_type_id = s.id
                                                  left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                    on o.client_id = c.id）t
                                                  left join t_order_transfer a
                                                    on t.waybill_num = a.waybill_num 
                                              where 1 = 1 {0} order by a.transfer_date desc
                                            ) where rownum <= 50000";
        }



        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Conditions and their bind values are built in step: each ? placeholder needs one
            // entry in parameters, in the order the placeholders appear, because the values are
            // bound by position.
            try
            {
                List<object> parameters = new List<object>();
                string orderForwardingSQL = "";
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The name is upper-cased here and the column is upper-cased in SQL, so the
                    // match ignores letter case; Oracle's || builds the %name% pattern around the
                    // bound value.
                    parameters.Add(ClientName.ToUpper());
                    orderForwardingSQL += string.Format(@"and upper(t. clientName) like '%'||?||'%'");
                }
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    string waybillNumberStr = "";
                    // One waybill per line; each line is trimmed, which also drops a trailing
                    // carriage return, and is replaced by the result of WaybillNumberRule.ReturnNo
                    // whenever that result is non-empty.
                    string[] waybillNumberArr = Regex.Split(WaybillNumber, "\n", RegexOptions.IgnoreCase);


                    foreach (var waybillNumberItem in waybillNumberArr)
                    {
                        string waybillNumber = waybillNumberItem.ToString().Trim();
                        string convertNum = WaybillNumberRule.ReturnNo(waybillNumber);
                        if (!string.IsNullOrEmpty(convertNum))
                        {
                            waybillNumber = convertNum;
                        }
                        parameters.Add(waybillNumber);
                        // Example: lines "A1" and "B2" give "?,?," here; the Substring below cuts
                        // at the last comma, leaving "and t.waybill_num in (?,?)".
                        waybillNumberStr += "?,";

                    }
                    waybillNumberStr = waybillNumberStr.Substring(0, waybillNumberStr.LastIndexOf(","));
                    orderForwardingSQL += string.Format(@"and t.waybill_num in ({0})", waybillNumberStr);

                }
                if (!string.IsNullOrEmpty(ProvideName))
                {
                    // Example: "X,Y" adds two values and makes ss ",?,?"; Substring(1) drops the
                    // leading comma to give "in (?,?)".
                    string[] arr = ProvideName.Split(',');
                    string ss = "";
                    foreach (var item in arr)
                    {
                        parameters.Add(item);
                        ss += ",?";
                    }
                    orderForwardingSQL += string.Format(@"and t.serviceProvideName in ({0}) ", ss.Substring(1));
                }
                if (!string.IsNullOrEmpty(ExpressName))
                {
                    // The non-empty check is on ExpressName while the values come from
                    // ExpressCode; Express sets both together.
                    string[] arr = ExpressCode.Split(',');
                    string ss = "";
                    foreach (var item in arr)
                    {
                        parameters.Add(item);
                        ss += ",?";
                    }
                    orderForwardingSQL += string.Format(@"and t.expressCode in ({0}) ", ss.Substring(1));
                }
                if (DataStatus != null)
                {
                    // Values of the ticked status entries are collected. If any ticked entry has a
                    // null value, no status condition is added, so that entry means no status
                    // filter at all.
                    var result = DataStatus.Where(i => (bool)i.IsSelected != false).Select(i => i.Value).ToList();
                    if (result.Count > 0)
                    {
                        if (!result.Contains(null))
                        {
                            string resStr = "";
                            foreach (var m in result)
                            {
                                parameters.Add(m);
                                resStr += ",?";
                            }
                            if (!resStr.Contains(Language.Get("Lang.None")))
                            {
                                orderForwardingSQL += string.Format(@"and t.status in ({0}) ", resStr.Substring(1));
                            }
                        }
                    }
                }
                if (StartTime != null && StartTime.HasValue)
                {
                    // The date is formatted with the invariant culture as yyyy-MM-dd to fit the
                    // yyyy-MM-dd mask given to TO_DATE.
                    string stt = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    stt = stt.Replace("/", "-").Trim();
                    string stetMM = "TO_DATE('" + stt + "','yyyy-MM-dd')";
                    // trunc drops the time of day from create_date, so an order made at any time
                    // on the start day passes; the end bound below is inclusive in the same way.
                    // The date text is written into the SQL rather than bound, so it adds no entry
                    // to parameters.
                    orderForwardingSQL += string.Format(@" AND trunc(t .create_date)>={0}", stetMM);
                }
                if (EndTime != null && EndTime.HasValue)
                {
                    string stt = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    stt = stt.Replace("/", "-").Trim();
                    string stetMM = "TO_DATE('" + stt + "','yyyy-MM-dd')";
                    orderForwardingSQL += string.Format(@" AND trunc(t .create_date)<={0}", stetMM);
                }
                if (ShowTransfered == false)
                {
                    // Keeps orders that have no transfer row, or whose transfer row has no user.
                    orderForwardingSQL += " and a.transfer_user is   null ";
                }
                string sql = string.Format(BaseSql, orderForwardingSQL);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs on a BackgroundWorker so the window stays responsive; the old
                    // rows are cleared through the dispatcher because the bound table belongs to
                    // the UI thread.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // Three columns are appended to the result: an IsSelected column
                            // starting false, plus RowStatus and RowResult, which Send fills.
                            DataTable dataTable = DataRequest.Query(sql, parameters.ToArray(), new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.RowStatus, DataColumnUtils.RowResult }, true);
                            e.Result = dataTable;
                        }
                        catch (Exception error)
                        {
                            MessageBox.Show(error.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // RunWorkerCompleted runs back on the thread that started the worker, here
                        // the UI thread, so the table is assigned directly. If DoWork caught an
                        // error, e.Result was never set and DataTable becomes null, which makes
                        // Send return early and Export ask for data.
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                // Errors raised while building the SQL, before the worker starts, are shown in a
                // text window.
                TextWindow win = new TextWindow();
                win.Text = ex.Message;
                win.ShowDialog();
            }
        }

        /// <summary>
        /// 搜素
        /// </summary>
        public void Search(string str)
        {
            // Called through SearchAction. An empty string adds no condition, so the whole base
            // query runs. Otherwise the same upper-cased text is added three times, one per
            // placeholder, for client name, waybill number and transfer number. Unlike Query, this
            // runs on the calling thread.
            string search = string.Empty;
            List<object> parameters = new List<object>();
            if (!string.IsNullOrEmpty(str))
            {
                search = "and t.clientName like '%'||?||'%' or t.waybill_num like '%'||?||'%' or a.transfer_num like '%'||?||'%'";
                parameters.Add(str.ToUpper());
                parameters.Add(str.ToUpper());
                parameters.Add(str.ToUpper());
            }
            try
            {
                string sql = string.Format(BaseSql, search);
                // This reloads the table with the same RowStatus and RowResult columns that Query
                // adds.
                DataTable = DataRequest.Query(sql, parameters.ToArray(), new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.RowStatus, DataColumnUtils.RowResult }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 详细
        /// </summary>
        public void Detail()
        {
            // Column names are upper case because Oracle returns unquoted aliases in upper case.
            if (Row != null)
            {
                // The editing window's view model gets the id, waybill number and client id before
                // ShowDialog, which blocks until the window closes.
                var viewModel = new OrderEditingWindow();
                (viewModel.DataContext as OrderEditingViewModel).Id = Row["ID"].Convert<int?>();
                (viewModel.DataContext as OrderEditingViewModel).Num = Row["WAYBILL_NUM"].Convert<string>();
                (viewModel.DataContext as OrderEditingViewModel).ClientId = Row["CLIENT_ID"].Convert<int?>();
                viewModel.ShowDialog();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 客户
        /// </summary>
        public void Client()
        {
            // A cancelled or closed dialog leaves ClientId and ClientName as they were.
            var win = new ClientSelectWindow();
            bool? dialogResult = win.ShowDialog();
            if (dialogResult == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }
        /// <summary>
        /// 服务类型
        /// </summary>
        public void SelectServiceTypeName()
        {
            try
            {
                // A blank name restores the full saved list. Otherwise the list is narrowed to
                // names containing the text, compared case-sensitively, and the drop-down is
                // opened, even when nothing matches. Any exception here, such as one from a null
                // name in the list, is shown in a message box.
                if (string.IsNullOrWhiteSpace(ServiceTypeName))
                {
                    ServiceTypeData = SaveServiceTypeData;
                }
                else
                {
                    ServiceTypeData = SaveServiceTypeData.Where(p => p.Name.Contains(ServiceTypeName)).ToList();
                    IsDropDownOpensTwo = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 服务类型值修改
        /// </summary>
        public void SelectedServiceTypeChange()
        {
            // The id goes through Convert<int?> before it is formatted, so only a number reaches
            // the SQL text, and a value that does not convert skips the lookup. ServiceProviderId
            // changes only when the lookup gives a non-null SERVICE_PROVIDER_ID; otherwise the
            // previous value stays.
            if (ServiceTypeId.Convert<int?>() != null)
            {
                Dictionary<string, object> resultDictionary = new Dictionary<string, object>();
                string sql = string.Format(@"select t.service_provider_id from t_service_type t where t.id={0}", ServiceTypeId.Convert<int?>());
                resultDictionary = DataRequest.QueryDictionary(sql, true);
                if (resultDictionary["SERVICE_PROVIDER_ID"].Convert<int?>() != null)
                {
                    ServiceProviderId = resultDictionary["SERVICE_PROVIDER_ID"].Convert<int?>();
                }
            }
        }

        /// <summary>
        /// 入口
        /// </summary>
        public void Express()
        {
            // The results are read from the dialog's view model after it closes with true; if the
            // DataContext is not that view model, the resulting exception is shown in a message
            // box.
            var win = new ExpressModelSelectedWindow();
            bool? dialogResult = win.ShowDialog();
            if (dialogResult == true)
            {
                try
                {
                    ExpressCode = (win.DataContext as ExpressModelSelectedViewModel).ResultCode;
                    ExpressName = (win.DataContext as ExpressModelSelectedViewModel).ResultName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 服务商
        /// </summary>
        public void ServiceProvider()
        {
            // Same pattern as Express; ProvideName is the value Query later filters on.
            var win = new ServiceProviderSelectedWindow();
            bool? dialogResult = win.ShowDialog();
            if (dialogResult == true)
            {
                try
                {
                    ProvideId = (win.DataContext as ServiceProviderSelectedViewModel).ResultId;
                    ProvideName = (win.DataContext as ServiceProviderSelectedViewModel).ResultName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 发送
        /// </summary>
        public void Send()
        {
            // Without a loaded table there is nothing to send, and no message is shown.
            if (DataTable == null)
            {
                return;
            }
            // IsSelected is parsed from its text, so every row must hold true or false there;
            // ToList fixes the set of rows before any work starts.
            List<DataRow> Selected = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (Selected.Count == 0 || Selected == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            if (ServiceTypeId == null)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.ServiceType"));
                return;
            }
            try
            {
                // Sending runs on a dedicated thread so the UI thread stays free to run the
                // dispatcher calls that the work items make; this thread only queues the work and
                // then waits.
                new Thread(() =>
                {
                    // These calls set limits for the whole process's thread pool, not only for
                    // this send.
                    ThreadPool.SetMinThreads(1, 1);
                    ThreadPool.SetMaxThreads(3, 3);
                    // The countdown starts at the number of selected rows, and each work item
                    // signals it once in its finally block, so Wait returns only after every row
                    // has finished, whether it failed or not.
                    CountdownEvent handler = new CountdownEvent(Selected.Count);
                    foreach (var item in Selected)
                    {
                        // The waybill number is read on the sending thread and handed in as the
                        // work item's state.
                        string num = item["WAYBILL_NUM"].Convert<string>();
                        ThreadPool.QueueUserWorkItem((state) =>
                        {
                            try
                            {
                                // ServiceTypeId is read when the item runs, not when it was
                                // queued, so changing the selection during a send affects rows
                                // that have not started yet.
                                var request = new { waybillNum = state as string, serviceTypeId = ServiceTypeId };
                                // Worker threads write to rows of the bound table, so each write
                                // is handed to the UI thread, which owns the table and the grid.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Status 1 marks a row in progress; 2 and 3 below mark success
                                    // and failure.
                                    item["RowResult"] = Language.Get("Lang.IsSending");
                                    item["RowStatus"] = 1;
                                }));
                                string param = JsonConvert.SerializeObject(request);
                                // Each waybill is a separate POST to /orderTransfer with a body of
                                // the form {"waybillNum":...,"serviceTypeId":...}.
                                Result<TransferResult> result = DataRequest.Post<TransferResult>("/orderTransfer", param, 300000, true);
                                bool? succcess = null;
                                // Only the exact status text "success" counts as success; any
                                // other value is treated as failure.
                                if (result.Status == "success")
                                {
                                    succcess = true;
                                }
                                else
                                {
                                    succcess = false;
                                }
                                // The transfer number and next provider are written whenever data
                                // came back, even when the status is not success.
                                if (result.Data != null)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        item["TRANSFER_NUM"] = result.Data.transferNum;
                                        item["NEXT_PROVIDER"] = result.Data.providerCode;
                                    }));
                                }
                                // Example: a failed call with the message "timeout" shows the
                                // localized failed text followed by ":timeout".
                                string text = succcess.Value ? Language.Get("Lang.Success") : Language.Get("Lang.Failed");
                                if (!string.IsNullOrWhiteSpace(result.Message))
                                {
                                    text += ":" + result.Message;
                                }
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item["RowResult"] = text;
                                    item["RowStatus"] = succcess.Value ? 2 : 3;
                                }));
                            }
                            catch
                            {
                                // Any exception in the request or the row writes, including one
                                // from a null result, marks the row with the error text and status
                                // 3.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item["RowResult"] = Language.Get("Lang.Error");
                                    item["RowStatus"] = 3;
                                }));
                            }
                            finally
                            {
                                // Signalling in finally ensures each work item counts down exactly
                                // once, even after an error.
                                handler.Signal();
                            }
                        }, num);
                    }
                    handler.Wait();
                }).Start();
                Toast.Show(Language.Get("Lang.SendCompleted"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // Export needs at least one row.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each column pairs a localized header with a DataTable column name; the names must
            // match the upper-case names Oracle returns, except RowResult, which is one of the
            // added columns.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENTNAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceProvider"), "SERVICEPROVIDENAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ForwardDate"), "TRANSFER_DATE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Forwarder"), "TRANSFER_USER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESSNAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            // Status codes are turned into their display text through ResourceUtils.Status for the
            // Order group before export.
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new ExcelGridConverter(value =>
            {
                return ResourceUtils.Status("Order", value);
            })));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ForwardResult"), "RowResult"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.NextProvider"), "NEXT_PROVIDER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Recipient"), "RECEIVER_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientPostcode"), "RECEIVER_POSTCODE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientPhone"), "RECEIVER_PHONE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientSms"), "RECEIVER_SMS"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientCountry"), "RECEIVER_COUNTRY"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientProvince"), "RECEIVER_PROVINCE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientCity"), "RECEIVER_CITY"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientAddress"), "RECEIVER_ADDR"));
            // The window receives the DataTable itself, not a copy made here, and is shown without
            // blocking.
            var viewModel = new ExportWindow();
            (viewModel.DataContext as ExportViewModel).DataSouce = DataTable;
            (viewModel.DataContext as ExportViewModel).Columns = columns;
            (viewModel.DataContext as ExportViewModel).Name = Language.Get("Lang.OrderTransfer");
            viewModel.Show();
        }

        /// <summary>
        /// 移除已勾选的订单
        /// </summary>
        public void RemoveSelectedItem()
        {
            // Rows are removed from the bound table itself, so the grid updates without a new
            // assignment.
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The selected rows are gathered into a list first, because removing rows while
                // enumerating the table would throw.
                List<DataRow> Selected = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in Selected)
                {
                    DataTable.Rows.Remove(item);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 保留已勾选的订单
        /// </summary>
        public void KeepSelectedItem()
        {
            // Unlike RemoveSelectedItem, this builds a new table and assigns it, which raises a
            // change notice for DataTable.
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                List<DataRow> Selected = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dataTable = new DataTable();
                // Clone copies the columns, including IsSelected, RowStatus and RowResult, but
                // none of the rows.
                dataTable = DataTable.Clone();
                foreach (var item in Selected)
                {
                    // Copying ItemArray keeps every cell, so the kept rows stay ticked and keep
                    // their send status and result text.
                    dataTable.Rows.Add(item.ItemArray);
                }
                DataTable = dataTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


    }

    /// <summary>
    /// Shape of the Data part of the /orderTransfer reply; Send copies transferNum into
    /// TRANSFER_NUM and providerCode into NEXT_PROVIDER.
    /// </summary>
    public class TransferResult
    {
        public string providerCode { get; set; }

        public string transferNum { get; set; }
    }





}
