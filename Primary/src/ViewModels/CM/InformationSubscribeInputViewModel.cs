/*
 * Backs a dialog that creates or edits a client's information subscription: a client,
 * semicolon-separated SMS numbers and e-mail addresses, and eight notification check boxes. When
 * SubscribeId is set, Query reads the stored record with a SQL query and splits its comma-joined
 * number and item lists back into the properties; Client fills the client from a selection window.
 * Update turns the properties into number entries (type 1 for SMS, 2 for e-mail) and item entries
 * holding the localized notification captions. It then posts to the add endpoint when SubscribeId
 * is null, or to the edit endpoint otherwise, and on success closes the window with DialogResult
 * true.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.CM
{
    /// <summary>
    /// 信息订阅新增 视图模型
    /// </summary>
    public class InformationSubscribeInputViewModel : NotificationObject
    {

        //主键ID
        private int? _subscribeId;
        //客户编号
        private int? _clientId;

        //客户名称
        private string _clientName;
        //短信移动电话
        private string _smsMobliePhone;
        //Emai
        private string _email;
        //扣款
        private bool _deductionIscheck;
        //超额货量
        private bool _excessiveGoodsIscheck;
        //修改账单/客户信息
        private bool _updateServiceIscheck;
        //欠费签单
        private bool _arrearsIscheck;
        //充值失败
        private bool _rechargeFailedIscheck;
        //账单已核销
        private bool _billWrittenOffIscheck;
        //账单逾期
        private bool _billOverdueIscheck;
        //订单拦截
        private bool _orderInterceptIscheck;


        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 添加客户
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }
        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// 主键id
        /// </summary>
        public int? SubscribeId { get { return _subscribeId; } set { _subscribeId = value; RaisePropertyChanged("SubscribeId"); } }
        /// <summary>
        /// Set by Client or Query; on the add path Update refuses to post while it is null.
        /// </summary>
        public int? ClientId { get { return _clientId; } set { _clientId = value; RaisePropertyChanged("ClientId"); } }
        /// <summary>
        /// Display name; the edit path checks this, not ClientId, for the required client.
        /// </summary>
        public string ClientName { get { return _clientName; } set { _clientName = value; RaisePropertyChanged("ClientName"); } }
        /// <summary>
        /// Semicolon-separated SMS numbers; Query turns the stored comma list into semicolons and
        /// Update splits on semicolons, so "a;b" becomes two type 1 entries.
        /// </summary>
        public string SmsMobliePhone { get { return _smsMobliePhone; } set { _smsMobliePhone = value; RaisePropertyChanged("SmsMobliePhone"); } }
        /// <summary>
        /// Semicolon-separated e-mail addresses, handled like the SMS list but stored as number
        /// type 2.
        /// </summary>
        public string Email { get { return _email; } set { _email = value; RaisePropertyChanged("Email"); } }
        /// <summary>
        /// Each Ischeck flag stands for one notification caption; Query only ever sets flags to
        /// true, and Update adds one item entry per true flag.
        /// </summary>
        public bool DeductionIscheck { get { return _deductionIscheck; } set { _deductionIscheck = value; RaisePropertyChanged("DeductionIscheck"); } }
        public bool ExcessiveGoodsIscheck { get { return _excessiveGoodsIscheck; } set { _excessiveGoodsIscheck = value; RaisePropertyChanged("ExcessiveGoodsIscheck"); } }
        public bool UpdateServiceIscheck { get { return _updateServiceIscheck; } set { _updateServiceIscheck = value; RaisePropertyChanged("UpdateServiceIscheck"); } }
        public bool ArrearsIscheck { get { return _arrearsIscheck; } set { _arrearsIscheck = value; RaisePropertyChanged("ArrearsIscheck"); } }
        public bool RechargeFailedIscheck { get { return _rechargeFailedIscheck; } set { _rechargeFailedIscheck = value; RaisePropertyChanged("RechargeFailedIscheck"); } }
        public bool BillWrittenOffIscheck { get { return _billWrittenOffIscheck; } set { _billWrittenOffIscheck = value; RaisePropertyChanged("BillWrittenOffIscheck"); } }
        public bool BillOverdueIscheck { get { return _billOverdueIscheck; } set { _billOverdueIscheck = value; RaisePropertyChanged("BillOverdueIscheck"); } }

        /// <summary>
        /// Last of the eight flags, paired with the OrderIntercept caption in both Query and
        /// Update.
        /// </summary>
        public bool OrderInterceptIscheck { get { return _orderInterceptIscheck; } set { _orderInterceptIscheck = value; RaisePropertyChanged("OrderInterceptIscheck"); } }

        /// <summary>
        /// Only wires the commands; loading an existing record needs SubscribeId set before Query
        /// runs.
        /// </summary>
        public InformationSubscribeInputViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(Update);
            ClientCommand = new DelegateCommand(Client);
            CloseCommand = new DelegateCommand<Window>(Close);
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // Without a SubscribeId there is nothing to load, and the properties keep their
                // current values.
                if (SubscribeId != null)
                {
                    // Joins the subscription to its client and uses wm_concat subqueries to gather
                    // type 1 numbers as SMS, type 2 numbers as EMAIL and the item values as
                    // NOTIFICATION, each as one comma-joined string; the id goes into the text as
                    // a quoted literal.
                    string queryStr = $@"
                                            select s.create_date,
                                                    c.name,
                                                    c.id,
                                                    (select wm_concat(t.number_value) as number_value
                                                       from T_CLIENT_SUBSCRIBE_NUMBER t
                                                      where t.number_type = 1
                                                        and t.subscribe_id = s.id
                                                      GROUP BY t.subscribe_id) sms,
                                                    (select wm_concat(t.number_value) as number_value
                                                       from T_CLIENT_SUBSCRIBE_NUMBER t
                                                      where t.number_type = 2
                                                        and t.subscribe_id = s.id
                                                      GROUP BY t.subscribe_id) email,
                                                    (select wm_concat(i.item_value) as item_value
                                                       from t_client_subscribe_item i
                                                      where i.subscribe_id = s.id
                                                      GROUP BY i.subscribe_id) Notification
                                               from t_client_subscribe s, t_client c
                                              where s.client_id = c.id and s.id='{SubscribeId}'
                                              order by s.create_date desc";
                    if (!string.IsNullOrEmpty(queryStr))
                    {
                        // The keys read below are the query's column aliases in upper case, as
                        // Oracle reports unquoted names.
                        var result = DataRequest.QueryDictionary(queryStr, true);

                        ClientId = Converter.Convert<int?>(result["ID"]);
                        ClientName = Converter.Convert<string>(result["NAME"]);
                        // Turns the stored comma separators into the semicolons that Update splits
                        // on, so "a,b" shows as "a;b".
                        SmsMobliePhone = Converter.Convert<string>(result["SMS"]).Replace(",", ";");
                        Email = Converter.Convert<string>(result["EMAIL"]).Replace(",", ";");
                        // Matching is exact text against the current language's captions, the same
                        // captions that Update stores as item values.
                        string[] strs = Converter.Convert<string>(result["NOTIFICATION"]).Split(',');
                        foreach (var item in strs)
                        {
                            if (item == Language.Get("Lang.Deduction"))
                                DeductionIscheck = true;
                            if (item == Language.Get("Lang.ExcessiveGoods"))
                                ExcessiveGoodsIscheck = true;
                            if (item == Language.Get("Lang.UpdateService"))
                                UpdateServiceIscheck = true;
                            if (item == Language.Get("Lang.Arrears"))
                                ArrearsIscheck = true;
                            if (item == Language.Get("Lang.RechargeFailed"))
                                RechargeFailedIscheck = true;
                            if (item == Language.Get("Lang.BillWrittenOff"))
                                BillWrittenOffIscheck = true;
                            if (item == Language.Get("Lang.BillOverdue"))
                                BillOverdueIscheck = true;
                            if (item == Language.Get("Lang.OrderIntercept"))
                                OrderInterceptIscheck = true;


                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Any failure shows its message; properties assigned before the failing step keep
                // their new values.
                MessageBox.Show("查询失败\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// 保存/修改
        /// </summary>
        /// <param name="win"></param>
        public void Update(Window win)
        {
            try
            {
                List<Dictionary<string, object>> msg = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> notification = new List<Dictionary<string, object>>();

                // Both SMS and e-mail are required before anything else is checked; the first
                // missing one shows a message and returns without posting.
                if (string.IsNullOrEmpty(SmsMobliePhone))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SmsMobliePhone"));
                    return;
                }
                if (string.IsNullOrEmpty(Email))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.E-mail"));
                    return;
                }
                // Splitting keeps empty pieces, so "a;;b" yields three SMS entries with an empty
                // middle one.
                string[] smsarr = SmsMobliePhone.Split(';');
                string[] emailarr = Email.Split(';');
                foreach (string item in smsarr)
                {
                    // Each number entry carries the subscription id, which is null when adding,
                    // plus numberType 1 for SMS.
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["subscribeId"] = SubscribeId;
                    obj["numberType"] = 1;
                    obj["numberValue"] = item.ToString();
                    msg.Add(obj);
                }
                foreach (string item in emailarr)
                {
                    // numberType 2 marks e-mail, the same value Query filters on for the EMAIL
                    // column.
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["subscribeId"] = SubscribeId;
                    obj["numberType"] = 2;
                    obj["numberValue"] = item.ToString();
                    msg.Add(obj);
                }
                // Each checked flag adds one item whose value is the localized caption, so the
                // stored text depends on the UI language at save time; with all eight checked, the
                // list holds eight entries.
                if (DeductionIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.Deduction");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                if (ExcessiveGoodsIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.ExcessiveGoods");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                if (UpdateServiceIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.UpdateService");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                if (ArrearsIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.Arrears");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                if (RechargeFailedIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.RechargeFailed");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                if (BillWrittenOffIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.BillWrittenOff");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                if (BillOverdueIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.BillOverdue");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                if (OrderInterceptIscheck)
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    obj["itemValue"] = Language.Get("Lang.OrderIntercept");
                    obj["subscribeId"] = SubscribeId;
                    notification.Add(obj);
                }
                // A null SubscribeId means a new subscription, posted without an id; otherwise the
                // id is sent with the same lists to the edit endpoint.
                if (SubscribeId == null)
                {
                    var data = new
                    {
                        clientId = ClientId,
                        creater = Core.Proxy.Environmental.Name,
                        clientSubscribeList = msg,
                        clientSubscribeItemList = notification
                    };
                    //1 非空验证
                    if (data.clientId == null)
                    {
                        // Validation runs after the lists are built; a missing client stops here
                        // without posting.
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Client"));
                        return;
                    }
                    // At least one notification item is required; numbers alone are not enough.
                    if (data.clientSubscribeItemList.Count == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Notification"));
                        return;
                    }
                    String str = JsonConvert.SerializeObject(data);
                    // On success the dialog closes with DialogResult true; on failure it stays
                    // open with a generic message rather than the server's reason.
                    Result<int?> result = DataRequest.Post<int?>("/message/add", str, 300000, true);
                    if (result.Status == "success")
                    {
                        Utils.Toast.Show(Language.Get("Lang.AddSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.AddFailed"));
                    }

                }
                else
                {
                    var data = new
                    {
                        id = SubscribeId,
                        clientId = ClientId,
                        creater = Core.Proxy.Environmental.Name,
                        clientSubscribeList = msg,
                        clientSubscribeItemList = notification
                    };
                    //1 非空验证

                    if (string.IsNullOrEmpty(ClientName))
                    {
                        // The edit path validates ClientName rather than ClientId, so a record
                        // loaded by Query passes once a name was read.
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Client"));
                        return;
                    }
                    if (data.clientSubscribeItemList.Count == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Notification"));
                        return;
                    }
                    String str = JsonConvert.SerializeObject(data);
                    // Same post and result handling as the add path, sent to the edit endpoint
                    // with the success and failure texts for updates.
                    Result<int?> result = DataRequest.Post<int?>("/message/edit", str, 300000, true);
                    if (result.Status == "success")
                    {
                        Utils.Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                    }
                }


            }
            catch (Exception ex)
            {

                // Unexpected errors are shown and the window stays open; these include a failed
                // post, or setting DialogResult on a window not opened with ShowDialog.
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="win"></param>
        public void Close(Window win)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return false.
            win.DialogResult = false;
        }

        /// <summary>
        /// 客户添加按钮
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            // Only a confirmed selection replaces the client; cancelling keeps the previous
            // ClientId and ClientName.
            if (clientSelectWindow.ShowDialog() == true)
            {
                ClientId = clientSelectWindow.ClientId;
                ClientName = clientSelectWindow.ClientName;
            }
        }
    }
}
