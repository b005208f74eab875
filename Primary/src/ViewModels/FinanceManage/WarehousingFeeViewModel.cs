/*
 * Lists warehousing fee rows that have not yet been billed, filtered by client, warehousing date
 * range, status and depot, and turns the rows the user checks into a bill. Query builds the SQL
 * filter from the bound properties and fills DataList, whose IsSelected column drives IsSelectAll,
 * CreateBill, Delete and Detailed. CreateBill requires every checked row to belong to one client
 * before posting their ids. Each successful server action, and each closed child window, ends by
 * calling Query again so the grid is reloaded. Errors are reported in message boxes rather than
 * passed to the caller.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.FinanceManage
{
    class WarehousingFeeViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand DetailedCommand { get; private set; }
        public DelegateCommand CreateBillCommand { get; private set; }

        Visibility _isLoading = Visibility.Collapsed;

        public WarehousingFeeViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            ClientCommand = new DelegateCommand(Client);
            CreateBillCommand = new DelegateCommand(CreateBill);
        }

        public Visibility IsLoading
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
        bool? _IsSelectAll = false;
        public bool? IsSelectAll
        {
            get
            {
                return _IsSelectAll;
            }

            // Setting true or false writes that value into the IsSelected column of every row in
            // DataList. Null, the indeterminate state, leaves the rows as they are. The rows are
            // updated before PropertyChanged is raised.
            set
            {
                _IsSelectAll = value;
                if (_IsSelectAll.HasValue && DataList != null)
                {
                    foreach (DataRow i in DataList.Rows)
                    {
                        i["IsSelected"] = value;
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
        }
        DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; this.RaisePropertyChanged("DataList"); }
        }
        int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; this.RaisePropertyChanged("ClientId"); }
        }
        string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                // Clearing the name to an empty string also clears ClientId, so Query stops
                // filtering by client; setting null leaves ClientId unchanged.
                if(value == "")
                {
                    ClientId = null;
                }
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        DateTime? _beginDate;
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set { _beginDate = value; this.RaisePropertyChanged("BeginDate"); }
        }
        DateTime? _endDate;
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; this.RaisePropertyChanged("EndDate"); }
        }
        int? _paymentStatus;
        public int? PaymentStatus
        {
            get { return _paymentStatus; }
            set { _paymentStatus = value; this.RaisePropertyChanged("PaymentStatus"); }
        }
        string _depotCode;
        public string DepotCode
        {
            get { return _depotCode; }
            set { _depotCode = value; this.RaisePropertyChanged("DepotCode"); }
        }
        public void Query()
        {
            string sqlWhere = "";
            try
            {
                // Every fragment starts with AND so it chains onto the fixed 1=1 condition in the
                // base query. The ORDER BY is appended last so it follows all conditions.
                if (ClientId.HasValue)
                {
                    sqlWhere += string.Format("AND   ( b.client_id = '{0}') ", ClientId);
                }
                if (BeginDate.HasValue)
                {
                    // The date is written with the invariant culture so it matches the to_date
                    // format mask whatever the user's locale.
                    sqlWhere += string.Format("AND trunc(t.warehousing_date) >= to_date('{0}','YYYY-MM-DD HH24:MI:SS') ", BeginDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                }
                if (EndDate.HasValue)
                {
                    // The end date is moved one day later and compared with a strict less-than, so
                    // the whole end day is included: a midnight end date D becomes "before D plus
                    // one day".
                    var end = DateTime.Parse(EndDate.ToString());
                    end = end.AddDays(1);
                    string endTime = end.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    sqlWhere += string.Format("AND trunc(t.warehousing_date) < to_date('{0}','YYYY-MM-DD HH24:MI:SS') ", endTime);
                }
                if (PaymentStatus.HasValue)
                {
                    sqlWhere += string.Format("and t.status =  '{0}'", PaymentStatus);
                }
                if (DepotCode != null)
                {
                    // Single quotes in the depot code are doubled so the value stays inside its
                    // quoted literal.
                    sqlWhere += string.Format("and i.depot_code =  '{0}'", DepotCode.Replace("'", "''"));
                }
                sqlWhere += "  order by t.id desc";

                // Only fee rows with no BILL_WAREHOUSING_FEE_ID are listed. The client is reached
                // through left joins via goods, so a fee whose SKU has no goods row still appears
                // with empty client fields. The depot_name column repeats the depot code.
                var sql = string.Format(@"
                                 SELECT T.ID, 
         T.SKU,
         T.QUANTITY,
         T.VOLUME, 
         to_char(T.WAREHOUSING_DATE, ' yyyy-MM-dd HH24:mi:ss')WAREHOUSING_DATE,
         T.FEE,
         T.CREATE_USER,
         T.CREATE_DATE,
         T.MODIFY_USER,
         T.MODIFY_DATE,
         T.STATUS,
         T.MEMO,
         i.depot_code,
         --d.name depot_name,
i.depot_code depot_name,
         c.name client_name,
         b.client_id
         FROM T_WAREHOUSING_FEE T 
          left join t_goods b
          on t.sku = b.sku
          left join T_INVENTORY i
          on b.id = i.goods_id
          --LEFT JOIN t_Depot d
          --on i.depot_code = d.code
          left join t_client c
          on b.client_id = c.id
       where   1=1 and T.BILL_WAREHOUSING_FEE_ID is null {0} 
                ", sqlWhere);
                // The new table replaces DataList, so earlier row checks are lost while
                // IsSelectAll keeps its last value.
                DataList = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);

                // An empty result is only announced with a toast; the empty table still replaces
                // the previous one.
                if (DataList == null || DataList.Rows.Count == 0)
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.QueryEmpty"));
                }
                Console.WriteLine(DataList);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The chosen client is copied only when the selection dialog returns true.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();

            if (win.ShowDialog() == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }
        public void CreateBill()
        {
            try
            {
                // lists is a deferred query that runs again for Count and for the foreach. A null
                // DataList or non-boolean IsSelected text throws, and the outer catch shows the
                // message.
                var lists = from i in DataList.AsEnumerable() where bool.Parse(i["IsSelected"].ToString()) == true select i;
                if (lists.Count() > 0)
                {
                    //询问是否生成账单
                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.ConfirmCreateBillsSelected", "Lang.WarehousingFee"), Core.Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Ids are joined with a trailing comma; for example, rows 7 and 9 give
                        // "7,9,".
                        string wareList = "";
                        long? client_id = null;
                        foreach (var i in lists)
                        {
                            wareList += i["ID"].ToString() + ",";
                            // An empty CLIENT_ID cannot be parsed and ends in the outer catch. The
                            // first row whose client differs from the previous row's shows
                            // PleaseCheckTheOneUser, and nothing is posted.
                            var rowClientId = long.Parse(i["CLIENT_ID"].ToString());
                            if (client_id.HasValue && client_id.Value != rowClientId)
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheOneUser"));
                                return;
                            }
                            client_id = rowClientId;
                        }
                        var dt = new { wareList = wareList, client_id = client_id };
                        try
                        {

                            string SendDataJson = Newtonsoft.Json.JsonConvert.SerializeObject(dt);
                            // The payload is the id list plus the single client id. On success the
                            // grid is reloaded; on failure the server message, passed through
                            // EH.Parse, is shown.
                            Core.Proxy.Result<int?> result1 = Core.Proxy.DataRequest.Post<int?>("/pay/warehouseBill", SendDataJson, 300000, true);
                            if (result1.Status == "success")
                            {

                                MessageBox.Show(Core.Proxy.Language.Get("Lang.CreateBillSuccess"));
                                Query();
                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.CreateBillFailed") + " " + EH.Parse(result1.Message));
                            }
                        }
                        catch (Exception dd)
                        {
                            MessageBox.Show(dd.Message);
                            return;
                        }
                    }
                    
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception gg)
            {
                MessageBox.Show(gg.Message);
            }
        }  
        public void Add()
        {
            try
            {
                Views.FinanceManage.AddChargebackWindow win = new Views.FinanceManage.AddChargebackWindow();
                // Query runs whenever the window closes, whatever the outcome.
                win.Closed += (sender, e) =>
                {
                    Query();
                };
                win.ShowDialog();
            }
            catch (Exception dd)
            {
                MessageBox.Show(dd.Message);
            }
        }
        /// <summary>
        /// Deletes the checked rows after confirmation. Unlike CreateBill, it does not require them
        /// to share a client.
        /// </summary>
        public void Delete()
        {
            try
            {
                var lists = from i in DataList.AsEnumerable() where bool.Parse(i["IsSelected"].ToString()) == true select i;
                if (lists.Count() > 0)
                {
                    //询问是否删除
                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.ConfirmDeleteSelected", "Lang.Order"), Core.Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Each selected ID becomes its own object, so rows 7 and 9 are sent as
                        // [{"id":7},{"id":9}].
                        List<object> wareList = new List<object>();
                        foreach (var i in lists)
                        {
                            Dictionary<String, long> temp = new Dictionary<string, long>();
                            temp.Add("id", (long.Parse(i["ID"].ToString())));
                            wareList.Add(temp);
                        }
                        try
                        {

                            string SendDataJson = Newtonsoft.Json.JsonConvert.SerializeObject(wareList);
                            Core.Proxy.Result<int?> result1 = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill/delete", SendDataJson, 300000, true);
                            if (result1.Status == "success")
                            {

                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                Query();
                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + EH.Parse(result1.Message));
                            }
                        }
                        catch (Exception dd)
                        {
                            MessageBox.Show(dd.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception gg)
            {
                MessageBox.Show(gg.Message);
            }
        }
        public void Detailed()
        {
            try
            {
                var gg = (from i in DataList.AsEnumerable()
                          where bool.Parse(i["IsSelected"].ToString()) == true
                          select
                          i["ID"].ToString()).ToList();
                // Exactly one row must be checked; with none or several, an alert is shown and
                // nothing opens.
                if (gg.Count == 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                if (gg.Count > 1)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseSelectedOne"));
                    return;
                }

                int k = (Core.Proxy.Converter.Convert<int>(gg[0] == null ? null : gg[0]));
                // The selected ID is handed to the detail window's view model before the window is
                // shown, and the list is reloaded once that window closes.
                Views.FinanceManage.DetailedBillInquiryWindow win = new Views.FinanceManage.DetailedBillInquiryWindow();
                (win.DataContext as DetailedBillInquiryViewModel).Id = k;
                win.Closed += (sender, e) =>
                {
                    Query();
                };
                win.ShowDialog();
            }
            catch (Exception)
            {
                // Any exception, including an ID that cannot be converted, ends in the same
                // please-check alert.
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
            }
        }
    }
}
