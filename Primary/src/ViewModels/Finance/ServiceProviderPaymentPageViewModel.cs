/*
 * Backs a page that lists service-provider payment records for fee offsetting and lets the user
 * add, view and delete them. Query turns the bound filter properties into a parameterized SQL
 * statement, runs it on a BackgroundWorker and publishes the result into DataTable for the grid.
 * Add and Detail open a modal ServiceProviderBillAddPaymentWindow and reload the list only when it
 * returns true. Delete posts the selected row's id to the server and reloads on success. Row holds
 * the grid selection that Detail and Delete depend on, and the constructor runs one Query with no
 * filters so the page opens populated.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows;
using static Core.Proxy.DataRequest;

namespace Primary.ViewModels.Finance
{
    /// <summary>
    /// 应付服务商返款申请 - 费用冲付
    /// </summary>
    internal class ServiceProviderPaymentPageViewModel : NotificationObject
    {
        /// <summary>
        /// 所有列
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// 开始时间
        /// </summary>
        private DateTime? _beginDate;
        /// <summary>
        /// 结束时间
        /// </summary>
        private DateTime? _endDate;
        /// <summary>
        /// 服务商名称 用id 做标识
        /// </summary>
        private int? _serviceProviderId;
        /// <summary>
        ///  是否是加载状态
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// 支付方式
        /// </summary>
        private int? _payMethod;
        /// <summary>
        /// 支付单号
        ///  
        /// </summary>
        private string _paymentNumber;
        /// <summary>
        /// 支付账户
        /// </summary>
        private string _paymentAccountName;
        /// <summary>
        /// 付款人
        /// </summary>
        private string _payer;
        /// <summary>
        /// 选中行
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// 菜单栏
        /// </summary>
        private Visibility _menuVisible;

        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 添加
        /// </summary>
        public DelegateCommand AddCommand { get; private set; }
        /// <summary>
        /// 明细
        /// </summary>
        public DelegateCommand DetailCommand { get; private set; }
        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }
        /// <summary>
        /// 初始化方法
        /// </summary>
        public ServiceProviderPaymentPageViewModel() {
            MenuVisible = Visibility.Visible;
            AddCommand = new DelegateCommand(Add);
            QueryCommand = new DelegateCommand(Query);
            DetailCommand = new DelegateCommand(Detail);
            DeleteCommand = new DelegateCommand(Delete);
            // Runs the first load as soon as the view model is built, so the grid shows up to 100
            // payments with no filter applied.
            Query();
        }
        /// <summary>
        /// 是否加载中。
        /// </summary>
        public bool IsLoading {
            get { return _isLoading; }
            // Query sets this to true when the background load starts and back to false in its
            // completion handler.
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        /// <summary>
        /// 所有列
        /// </summary>
        public DataTable DataTable {
            get { return _dataTable; }
            // Each Query replaces the whole table, so a binding sees a new DataTable instance
            // rather than changes to rows.
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set { _beginDate = value; RaisePropertyChanged("BeginDate"); }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndDate {
            get { return _endDate; }
            set { _endDate = value; RaisePropertyChanged("EndDate"); }
        }
        /// <summary>
        /// 服务商名称
        /// </summary>
        public int? ServiceProviderId {
            get { return _serviceProviderId; }
            set { _serviceProviderId = value; RaisePropertyChanged("ServiceProviderId"); }
        }
        /// <summary>
        /// 支付方式
        /// </summary>
        public int? PayMethod {
            get { return _payMethod; }
            set { _payMethod = value; RaisePropertyChanged("PayMethod"); }
        }
        /// <summary>
        /// 支付单号
        /// </summary>
        public string PaymentNumber {
            get { return _paymentNumber; }
            set { _paymentNumber = value; RaisePropertyChanged("PaymentNumber"); }
        }
        /// <summary>
        /// 支付账户
        /// </summary>
        public string PaymentAccountName {
            get { return _paymentAccountName; }
            set { _paymentAccountName = value; RaisePropertyChanged("PaymentAccountName"); }
        }
        /// <summary>
        /// 付款人
        /// </summary>
        public string Payer {
            get { return _payer; }
            set { _payer = value; RaisePropertyChanged("Payer"); }
        }
        /// <summary>
        /// 选中行
        /// </summary>
        public DataRowView Row {
            get { return _row; }
            // Row is the grid selection; Detail and Delete refuse to act while it is null.
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        /// <summary>
        /// 菜单栏
        /// </summary>
        public Visibility MenuVisible {
            get { return _menuVisible; }
            set { _menuVisible = value; RaisePropertyChanged("MenuVisible"); }
        }

        /// <summary>
        ///  查询
        /// </summary>
        public void Query()
        {
            try
            {
                // The '?' placeholders are positional, so each filter adds its value to parameters
                // in the same step that appends its clause; reordering one without the other would
                // bind values to the wrong conditions.
                List<object> parameters = new List<object>();
                string whereSql = "";
                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date.
                    var BeginDateStr = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(BeginDateStr);
                    // trunc drops the time of day from payment_date, so a payment at any time on
                    // the BeginDate day passes this bound.
                    whereSql += " and trunc(payment_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    var EndDateStr = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(EndDateStr);
                    // The end bound is inclusive for the same reason: every payment made on the
                    // EndDate day matches, whatever its time.
                    whereSql += " and trunc(payment_date)<=to_date(?,'yyyy-MM-dd')";
                }
                if (PayMethod.HasValue)
                {
                    parameters.Add(PayMethod);
                    whereSql += $"AND t.PAYMENT_METHOD = ? ";
                }
                // An empty text means no filter, so clearing a box removes the condition; these
                // are exact matches, not partial ones.
                if (!string.IsNullOrEmpty(PaymentNumber))
                {
                    parameters.Add(PaymentNumber);
                    whereSql += $"AND t.PAYMENT_NUM = ? ";
                }
                if (!string.IsNullOrEmpty(PaymentAccountName))
                {
                    parameters.Add(PaymentAccountName);
                    whereSql += $"AND t.PAYMENT_ACCOUNT = ? ";
                }
                if (!string.IsNullOrEmpty(Payer))
                {
                    parameters.Add(Payer);
                    whereSql += $"AND t.PAYMENT_USER = ? ";
                }

                if (ServiceProviderId.HasValue)
                {
                    parameters.Add(ServiceProviderId);
                    whereSql += " and t.service_provider_id = ?";
                }

                // Oracle numbers rows before ORDER BY, so the limit takes the first 100 matching
                // rows and only those are then sorted by provider id descending.
                whereSql += "   and rownum<=100  order by t.service_provider_id desc";
                // where 1=1 lets every optional clause start with AND. amount sums the payment's
                // lines in T_SERVICE_PROVIDER_PAY_ITEM, and nvl turns a payment with no lines into
                // 0. The dates come back as formatted text, not date values.
                string sql = $@"
                                select t.id,
                                t.service_provider_id,
                                sp.name provider_name,
                                t.payment_num,
                                to_char(t.payment_date,'yyyy-mm-dd hh24:mi:ss') as payment_date,
                                (SELECT nvl(sum(payment_amount),0) FROM T_SERVICE_PROVIDER_PAY_ITEM i where i.payment_id = t.id)  amount,
                                t.description,
                                t.create_user, 
                                to_char(t.create_date,'yyyy-mm-dd hh24:mi:ss') as create_date,
                                t.modify_user,
                                to_char(t.modify_date,'yyyy-mm-dd hh24:mi:ss') as modify_date,
                                t.status,
                                t.memo,
                                t.payment_method, 
                                t.payment_user,
                                t.payment_account
                           from T_SERVICE_PROVIDER_PAYMENT t
                           left join t_service_provider sp
                             on t.service_provider_id = sp.id
                            where 1=1  {whereSql}
                                    ";
                if (!string.IsNullOrEmpty(sql))
                {
                    // The database call runs off the UI thread. RunWorkerCompleted is raised on
                    // the thread that started the worker, so DataTable is assigned on the thread
                    // that owns the bindings.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The bound table is cleared through the dispatcher because the grid
                            // is bound to it, so the old rows disappear before the new query runs.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            DataTable row = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            // The loaded table reaches the completion handler through e.Result.
                            e.Result = row;
                        }
                        catch (Exception ex)
                        {
                            // If the query throws, the message is shown and e.Result stays null,
                            // so the completion handler sets DataTable to null.
                            MessageBox.Show(ex.Message);
                        }
                    };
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
        /// 添加
        /// </summary>
        public void Add() {
            try
            {
                ServiceProviderBillAddPaymentWindow addPaymentWindow = new ServiceProviderBillAddPaymentWindow();
                var result = addPaymentWindow.ShowDialog();
                // ShowDialog returns bool?; only an explicit true reloads the list, while false or
                // null leave it unchanged.
                if (result == true)
                {
                    Query();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 明细
        /// </summary>
        private void Detail() {
            if (Row == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            try
            {
                ServiceProviderBillAddPaymentWindow window = new ServiceProviderBillAddPaymentWindow();
                var vm = window.DataContext as ServiceProviderBillAddPaymentWindowViewModel;
                // PaymentRow is set before ShowDialog so the dialog's view model holds the
                // selected payment when the window opens; Add uses the same window without it.
                vm.PaymentRow = Row;
                var result = window.ShowDialog();
                if (result == true)
                {
                    Query();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        private void Delete() {
            if (Row == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            else
            {
                if (Row["id"] != null)
                {
                    // The payload is a JSON array with one object, its id first converted to int?;
                    // a row with id 42 is sent as [{"id":42}].
                    var data = JsonConvert.SerializeObject(new List<object>()
                     {
                        new { id=Core.Proxy.Converter.Convert<int?>(Row["id"]) }
                    });
                    var result = Core.Proxy.DataRequest.Post<int?>("/serviceProviderBill/payment/delete", data);
                    // Only the status "success" counts. On success a toast is shown and the list
                    // reloads; any other status shows a generic failure text without the server's
                    // message.
                    if (result.Status == "success")
                    {
                        Utils.Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed"));
                    }
                }

            }
        }
    }
}
