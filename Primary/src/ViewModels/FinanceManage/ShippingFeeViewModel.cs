/*
 * Lists unbilled shipping orders from T_SENDOUT_ORDER filtered by the client, waybill, SKU, depot,
 * express-model and creation-date fields bound here, and turns the rows the user ticks into one
 * bill. QueryCommand runs QueryData on a background delegate while Visible shows the wait state,
 * and the result lands in DataList. ClientCommand fills ClientId and ClientName from a selection
 * dialog. CreateBillCommand reads the IsSelected column of DataList, so a query has to run first.
 * After a successful post it re-runs the query so that the billed rows drop out of the list.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.FinanceManage
{
    class ShippingFeeViewModel : NotificationObject
    {
        private Visibility _isLoading = Visibility.Collapsed;
        /// <summary>
        /// 是否正在加载，控制等待动画显示状态
        /// </summary>
        public Visibility IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        private string _clientName;

        /// <summary>
        /// An empty string also clears ClientId, so blanking the client box removes the client
        /// filter. A null value leaves ClientId as it is.
        /// </summary>
        public string ClientName   //大陆客户
        {
            get => _clientName;
            set
            {
                if (value == "")
                {
                    ClientId = null;
                }
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        private int? _clientId;
        public int? ClientId
        {
            get => _clientId; set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }
        private DataTable _dataList;
        public DataTable DataList
        {
            get => _dataList; set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }
        private string _wayBillNum;
        public string WaybillNum
        {
            get => _wayBillNum; set
            {
                _wayBillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }
        private string _sku;
        public string SKU
        {
            get { return _sku; }
            set
            {
                _sku = value;
                RaisePropertyChanged("SKU");
            }
        }
        private DateTime? _beginDate;
        public DateTime? BeginDate
        {
            get => _beginDate; set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }
        private DateTime? _endDateData;
        public DateTime? EndDate
        {
            get => _endDateData; set
            {
                _endDateData = value;
                RaisePropertyChanged("EndDate");
            }
        }
        private string _depotCode;
        public string DepotCode
        {
            get => _depotCode; set
            {
                _depotCode = value;
                RaisePropertyChanged("DepotCode");
            }
        }
        private string _modelCode;
        public string ModelCode
        {
            get => _modelCode; set
            {
                _modelCode = value;
                RaisePropertyChanged("ModelCode");
            }
        }

        /// <summary>
        /// Each command takes no parameter and is built once in the constructor.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand CreateBillCommand { get; private set; }

        public ShippingFeeViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            ClientCommand = new DelegateCommand(Client);
            CreateBillCommand = new DelegateCommand(CreateBill);
        }
        /// <summary>
        /// Bound wait-state flag. Query sets it to Visible and the async callback sets it to
        /// Hidden.
        /// </summary>
        private Visibility visible;
        public Visibility Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        private void Query()
        {
            // The wait state is shown before the work starts, because QueryData runs on another
            // thread through BeginInvoke.
            Visible = Visibility.Visible;
            delegateQuery dq = new delegateQuery(QueryData);
            AsyncCallback asyncCallback = new AsyncCallback(CallBackMethod);
            // The delegate itself is passed as the state object. CallBackMethod runs when
            // QueryData finishes, even if QueryData has shown an error.
            dq.BeginInvoke(asyncCallback, dq);
        }
        private void CallBackMethod(IAsyncResult ar)
        {
            // Hidden is used rather than Collapsed, so the bound element keeps its layout space.
            Visible = Visibility.Hidden;
        }
        private delegate void delegateQuery();
        /// <summary>
        /// Builds the WHERE tail from whichever filters are set and appends each one with AND after
        /// the fixed status_payment&lt;&gt;1 condition. Unset filters add nothing, so with no
        /// filters every unpaid order is returned.
        /// </summary>
        private void QueryData()
        {
            string strWhere = "";
            try
            {
                if (ClientId.HasValue)
                {
                    // ClientId is an int, so it is written straight into the literal without quote
                    // doubling.
                    strWhere += $@"AND   ( t.client_id = '{ClientId}') ";
                }
                if (!string.IsNullOrEmpty(WaybillNum))
                {
                    // Single quotes are doubled so that a value such as O'B stays inside the SQL
                    // literal.
                    strWhere += $@"AND   ( t.waybill_num = '{WaybillNum.Replace("'", "''")}') ";
                }
                if (!string.IsNullOrEmpty(SKU))
                {
                    // SKU is a substring match. For example, SKU "AB" becomes like '%AB%'.
                    strWhere += $@"AND   ( t.sku like '%{SKU.Replace("'", "''")}%') ";
                }
                if (!string.IsNullOrEmpty(DepotCode))
                {
                    strWhere += $@"AND   ( t.depot_code = '{DepotCode.Replace("'", "''")}') ";
                }
                if (!string.IsNullOrEmpty(ModelCode))
                {
                    strWhere += $@"AND   ( t.model_code = '{ModelCode.Replace("'", "''")}') ";
                }
                if (BeginDate.HasValue)
                {
                    // The date is formatted with the invariant culture so that it matches the
                    // to_date mask whatever the machine locale is.
                    strWhere += $@"AND trunc(t.create_date) >= to_date('{BeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}','YYYY-MM-DD HH24:MI:SS') ";
                }
                if (EndDate.HasValue)
                {
                    // The end day is moved forward by one and compared with strict less-than, so
                    // the whole end day is included. An end day D becomes D+1 00:00:00, and
                    // trunc(create_date) on D still passes.
                    var endDatet = DateTime.Parse(EndDate.ToString());
                    endDatet = endDatet.AddDays(1);
                    var endDate = endDatet.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    strWhere += $@"AND trunc(t.create_date) < to_date('{endDate}','YYYY-MM-DD HH24:MI:SS') ";
                }
                // The ORDER BY is appended last, after all the AND clauses, so no filter can
                // follow it.
                strWhere += $@"  order by t.waybill_num ";
                string sql = $@" 
select t.waybill_num,
       t.client_id,
       t.depot_code,
       t.sku,
       t.quantity,
       t.amount,
       t.ship_fee,
       t.insurance,
       t.other_fee,
       t.refer_no,
       t.memo,
       t.oper_memo,
       t.create_user,
       t.create_date,
       t.out_date,
       t.sign_date,
       t.modify_user,
       t.modify_date,
       t.status,
       t.status_ship,
       t.status_fail,
       t.receiver_name,
       t.receiver_addr,
       t.receiver_city,
       t.receiver_postcode,
       t.receiver_province,
       t.receiver_country,
       t.receiver_phone,
       t.receiver_sms,
       t.receiver_idnumber,
       t.receiver_taxnumber,
       t.insuraned,
       t.model_code,
       t.source,
       t.order_id,
       t.dispatch_number,
       --d.name depot,
t.depot_code depot,
       e.name model
  from T_SENDOUT_ORDER t /*left join t_depot d on t.depot_code = d.code*/ left join t_express_model e on t.model_code = e.code
 where t.status_payment<>1  {strWhere}
                ";
                // This runs on the worker thread. Assigning DataList raises a change notification
                // for the grid.
                DataList = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                // A null result and a result with no rows both show the empty-result toast.
                if (DataList == null || DataList.Rows.Count == 0)
                {
                    Toast.Show(Language.Get("Lang.QueryEmpty"));
                }
                Console.WriteLine(DataList);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// A result of false or null from the dialog keeps the current client.
        /// </summary>
        private void Client()
        {
            ClientSelectWindow window = new ClientSelectWindow();
            var result = window.ShowDialog();

            if (result == true)
            {
                this.ClientId = window.ClientId;
                // ClientName is set after ClientId, so an empty name from the dialog clears the id
                // that was just assigned.
                this.ClientName = window.ClientName;

            }
        }
        /// <summary>
        /// 生成账单
        /// </summary>
        public void CreateBill()
        {
            try
            {
                // Every row needs an IsSelected value that bool.Parse accepts. Otherwise the outer
                // catch reports the exception. If no query has run yet, DataList is null and the
                // outer catch handles that too.
                var list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (list.Count() > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.ConfirmCreateBillsSelected", "Lang.WarehousingFee"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // The waybill numbers are joined with a trailing comma. Two rows give
                        // "A1,B2,".
                        string ids = "";
                        long? clientId = null;
                        foreach (var item in list)
                        {
                            ids += item["WAYBILL_NUM"].ToString() + ",";
                            var itemClientId = long.Parse(item["CLIENT_ID"].ToString());
                            // All selected rows must belong to one client. The first mismatch
                            // shows a message and returns before anything is posted.
                            if (clientId.HasValue && clientId.Value != itemClientId)
                            {
                                MessageBox.Show(Language.Get("Lang.PleaseCheckTheOneUser"));
                                return;
                            }
                            clientId = itemClientId;
                        }

                        // clientId is always set here, because the list has at least one row.
                        var json = new { ids = ids, clientId = clientId };
                        try
                        {
                            string _json = JsonConvert.SerializeObject(json);

                            // Sends the id string and the client to the delivery-bill endpoint.
                            // The result's Status decides between success and failure.
                            var result = DataRequest.Post<int?>("/pay/deliveryBill", _json, 300000);
                            if (result.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.CreateBillSuccess"));
                                // Re-querying refreshes DataList so the billed rows leave the
                                // list.
                                this.Query();
                            }
                            else
                            {
                                // The server message is passed through EH.Parse before it is
                                // shown.
                                MessageBox.Show(Language.Get("Lang.CreateBillFailed") + " " + EH.Parse(result.Message));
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
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

    }
}
