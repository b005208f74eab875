/*
 * Backs a page that lists service-provider refund applications and lets the user add, modify and
 * delete them. Query builds a parameterized SQL statement from the bound filters. It includes
 * multi-line lists of waybill and transfer numbers, which BuildInClause expands into grouped IN
 * conditions, and it loads the result into DataTable on a BackgroundWorker. Add and Modify open a
 * modal ServiceProviderBillAddRefundWindow and reload when it returns true. Delete posts the
 * selected row's id and reloads on success. The constructor runs one Query with no filters so the
 * page opens with data.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using static Core.Proxy.DataRequest;

namespace Primary.ViewModels.Finance
{
    /// <summary>
    /// 应付服务商返款申请
    /// </summary>
    internal class ServiceProviderRefundPageViewModel : NotificationObject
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
        /// 退款状态
        /// </summary>
        private int? _refundState;
        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNumber;
        /// <summary>
        /// 转单号
        /// </summary>
        private string _transportNumber;
        /// <summary>
        /// 批次号
        /// </summary>
        private string _batchNumber;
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
        /// 修改
        /// </summary>
        public DelegateCommand ModifyCommand { get; private set; }
        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }
        /// <summary>
        /// 初始化方法
        /// </summary>
        public ServiceProviderRefundPageViewModel()
        {
            MenuVisible = Visibility.Visible;
            AddCommand = new DelegateCommand(Add);
            QueryCommand = new DelegateCommand(Query);
            ModifyCommand = new DelegateCommand(Modify);
            DeleteCommand = new DelegateCommand(Delete);
            // Fills the grid on construction with up to 100 refunds and no filters.
            Query();
        }
        /// <summary>
        /// 是否加载中。
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        /// <summary>
        /// 所有列
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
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
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; RaisePropertyChanged("EndDate"); }
        }
        /// <summary>
        /// 服务商名称
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set { _serviceProviderId = value; RaisePropertyChanged("ServiceProviderId"); }
        }
        /// <summary>
        /// 退款状态
        /// </summary>
        public int? RefundState
        {
            get { return _refundState; }
            set { _refundState = value; RaisePropertyChanged("RefundState"); }
        }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set { _waybillNumber = value; RaisePropertyChanged("WaybillNumber"); }
        }
        /// <summary>
        /// 转单号
        /// </summary>
        public string TransportNumber
        {
            get { return _transportNumber; }
            set { _transportNumber = value; RaisePropertyChanged("TransportNumber"); }
        }
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNumber
        {
            get { return _batchNumber; }
            set { _batchNumber = value; RaisePropertyChanged("BatchNumber"); }
        }
        /// <summary>
        /// 选中行
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        /// <summary>
        /// 菜单栏
        /// </summary>
        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set { _menuVisible = value; RaisePropertyChanged("MenuVisible"); }
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // parameters must follow the order of the '?' marks in whereSql: the two dates,
                // status, batch, then every waybill code, every transfer code and last the
                // provider id.
                List<object> parameters = new List<object>();
                string whereSql = "";
                if (BeginDate.HasValue)
                {
                    // Same date handling as the payment screen: the date is formatted with the
                    // invariant culture as yyyy-MM-dd to match 'yyyy-MM-dd'.
                    var BeginDateStr = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(BeginDateStr);
                    // Refunds are filtered on their last modification date. trunc drops the time,
                    // so both bounds include their whole day.
                    whereSql += " and trunc(t.modify_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndDate.HasValue)
                {
                    var EndDateStr = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(EndDateStr);
                    whereSql += " and trunc(t.modify_date)<=to_date(?,'yyyy-MM-dd')";
                }
                if (RefundState.HasValue)
                {
                    parameters.Add(RefundState);
                    whereSql += $"AND t.status = ? ";
                }
                // The batch number is matched exactly, and an empty value adds no condition.
                if (!string.IsNullOrEmpty(BatchNumber))
                {
                    parameters.Add(BatchNumber);
                    whereSql += $"AND t.batch_num = ? ";
                }
                // codeList is shared by the waybill and transfer filters. BuildInClause copies its
                // items into parameters, so the list can be cleared and refilled for the next
                // filter.
                List<string> codeList = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // The box holds one number per line. Trim removes spaces and the '\r' left by
                    // Windows line breaks, and blank lines are skipped.
                    var arr = Regex.Split(WaybillNumber, "\n", RegexOptions.IgnoreCase);
                    foreach (var item in arr)
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            var waybillNum = item.ToString().Trim();
                            // When WaybillNumberRule.ReturnNo gives a non-empty value it replaces
                            // the typed number; otherwise the trimmed text is used as typed.
                            var no = WaybillNumberRule.ReturnNo(waybillNum);
                            if (!string.IsNullOrEmpty(no))
                            {
                                waybillNum = no;
                            }
                            codeList.Add(waybillNum);
                        }
                    }
                    // A refund matches when any of its item rows carries one of the listed waybill
                    // numbers. The codes become '?' marks inside the subquery and are appended to
                    // parameters here, which keeps them in step with their clause.
                    whereSql += $"and t.id in (select i.refund_id from t_service_provider_refund_item i where ({BuildInClause(codeList, "i.waybill_num", parameters)})) ";
                }
                if (!string.IsNullOrWhiteSpace(TransportNumber))
                {
                    // Cleared so that the transfer filter does not also test the waybill numbers
                    // gathered above.
                    codeList.Clear();
                    var arr = Regex.Split(TransportNumber, "\n", RegexOptions.IgnoreCase);
                    foreach (var item in arr)
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            var trackingNum = item.ToString().Trim();
                            var no = WaybillNumberRule.ReturnNo(trackingNum);
                            if (!string.IsNullOrEmpty(no))
                            {
                                trackingNum = no;
                            }
                            codeList.Add(trackingNum);
                        }
                    }
                    // Same pattern against the items' TRACKING_NUM. When both lists are given, a
                    // refund must satisfy both subqueries.
                    whereSql += $"and t.id in (select i.refund_id from t_service_provider_refund_item i where ({BuildInClause(codeList, "i.TRACKING_NUM", parameters)})) ";
                }
                if (ServiceProviderId.HasValue)
                {
                    parameters.Add(ServiceProviderId);
                    whereSql += " and t.service_provider_id = ?";
                }
                // Oracle numbers rows before ORDER BY, so the first 100 matches are taken and then
                // sorted by provider id descending.
                whereSql += "   and rownum<=100  order by t.service_provider_id desc";
                // remainamount is computed in SQL as amount minus refund_amount, and the dates are
                // formatted down to the minute.
                string sql = $@"
                       select t.id,
                       sp.name provider_name,
                       t.service_provider_id,
                       t.batch_num, 
                       to_char(t.refund_date, 'yyyy-mm-dd hh24:mi') as refund_date,
                       t.amount,
                       t.refund_amount,
                       t.create_user, 
                        to_char(t.create_date, 'yyyy-mm-dd hh24:mi') as create_date,
                       t.modify_user, 
                       to_char(t.modify_date, 'yyyy-mm-dd hh24:mi') as modify_date,
                       t.status,
                       t.memo,
                      (t.amount - t.refund_amount) remainamount
                  from T_SERVICE_PROVIDER_REFUND t left join t_service_provider sp
                       on t.service_provider_id = sp.id
                        where 1=1  {whereSql}  ";
                if (!string.IsNullOrEmpty(sql))
                {
                    // Loading follows the same steps as the payment page: clear the bound table on
                    // the UI thread, query on the worker, and assign DataTable in the completion
                    // handler.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            DataTable row = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = row;
                        }
                        catch (Exception ex)
                        {
                            // A failed query leaves e.Result null, so the completion handler sets
                            // DataTable to null.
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
        /// 生成参数化的 in 条件（每组最多 1000 个）
        /// </summary>
        private static string BuildInClause(List<string> codes, string column, List<object> parameters)
        {
            // Splits codes into groups of at most 1000 so that each IN list stays within Oracle's
            // limit of 1000 expressions. With 2500 codes the loop runs at start 0, 1000 and 2000
            // with counts 1000, 1000 and 500. That gives three "column in (?,...)" parts joined by
            // " or ", and 2500 values appended to parameters in the same order.
            var parts = new List<string>();
            for (int start = 0; start < codes.Count; start += 1000)
            {
                int count = Math.Min(1000, codes.Count - start);
                parts.Add($"{column} in ({string.Join(",", Enumerable.Repeat("?", count))})");
                // The values are appended in the order of their '?' marks, right after any
                // parameters already in the list.
                parameters.AddRange(codes.GetRange(start, count).Cast<object>());
            }
            // An empty list yields 1=0, a condition no row meets, in place of an "in ()" with
            // nothing inside.
            return parts.Count == 0 ? "1=0" : string.Join(" or ", parts);
        }
        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            try
            {
                ServiceProviderBillAddRefundWindow addPaymentWindow = new ServiceProviderBillAddRefundWindow();
                var result = addPaymentWindow.ShowDialog();
                // Only a true dialog result reloads the grid.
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
        private void Delete()
        {
            if (Row == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            else
            {
                // The id is sent as the raw cell value, without conversion, inside an array with
                // one element.
                var data = JsonConvert.SerializeObject(new List<object>()
                     {
                    new { id=Row["id"] }
                });
                var result = Core.Proxy.DataRequest.Post<int?>("/serviceProviderBill/refund/delete", data);
                // On "success" a toast is shown and the list reloads; any other status shows a
                // generic failure text.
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
        /// <summary>
        /// 修改
        /// </summary>
        private void Modify()
        {
            if (Row == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            try
            {
                ServiceProviderBillAddRefundWindow window = new ServiceProviderBillAddRefundWindow();
                var vm = window.DataContext as ServiceProviderBillAddRefundWindowViewModel;
                // RefundRow is set before ShowDialog so the dialog opens on the selected refund;
                // Add opens the same window without it.
                vm.RefundRow = Row;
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
    }
}
