/*
 * Backs a dialog that creates a new service-provider refund batch or edits an existing one, along
 * with its detail lines. InitCommand picks the mode from RefundRow. With a row, it copies the
 * header fields and calls Query, which loads the detail lines and the refund state on a background
 * worker. Without one, it loads an empty table that carries the same columns. Detail lines enter
 * through Excel import, where GetOrderPrice checks each one against the bills. Delete removes
 * lines, and Save posts the header and every line as JSON to the add or update endpoint, chosen by
 * whether RefundRow is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;

namespace Primary.ViewModels.FM
{
    class ServiceProviderBillAddRefundWindowViewModel : NotificationObject
    {
        /// <summary>
        /// Set on the worker thread while Query loads and cleared in its completion handler, so a
        /// bound busy indicator can follow the load.
        /// </summary>
        private bool _isLoading;
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand BatchNumClickCommand { get; private set; }
        public DelegateCommand DateClickCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand DownloadTmpltCommand { get; private set; }
        public DelegateCommand ImportDetailCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 所选行
        /// </summary>
        private System.Data.DataRowView _refundRow;

        /// <summary>
        /// Row handed in by the caller before InitCommand runs; null means add mode, otherwise edit
        /// mode, and Init, Query and Save all branch on it.
        /// </summary>
        public DataRowView RefundRow
        {
            get { return _refundRow; }
            set
            {
                _refundRow = value;
                RaisePropertyChanged("RefundRow");
            }
        }

        /// <summary>
        /// Detail lines bound to the grid; Delete, ImportDetail and Save read and change the table
        /// in place, so it must already exist (Init creates it) before importing.
        /// </summary>
        private System.Data.DataTable _dataTable;
        /// <summary>
        /// 数据集
        /// </summary>
        public System.Data.DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }
        private System.Data.DataRowView row;
        public System.Data.DataRowView Row
        {
            get { return row; }
            set
            {
                row = value;
                RaisePropertyChanged("Row");
            }
        }
        private int? refundId;
        /// <summary>
        /// ID
        /// </summary>
        public int? RefundId
        {
            get { return refundId; }
            set
            {
                refundId = value;
                RaisePropertyChanged("RefundId");
            }
        }
        private int? _serviceProviderId;
        /// <summary>
        /// 运输商ID
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }

        /// <summary>
        /// Defaults to the open time formatted as fourteen digits (year, month, day, hour, minute,
        /// second); BatchNum regenerates it the same way.
        /// </summary>
        private string _batchNumber = DateTime.Now.ToString("yyyyMMddHHmmss");
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNumber
        {
            get { return _batchNumber; }
            set
            {
                _batchNumber = value;
                RaisePropertyChanged("BatchNumber");
            }
        }

        /// <summary>
        /// In add mode this is only filled by ImportDetail, which sums refund_amount; Save rejects
        /// a null value.
        /// </summary>
        private double? _money;
        /// <summary>
        /// 扣款
        /// </summary>
        public double? Money
        {
            get { return _money; }
            set
            {
                _money = value;
                RaisePropertyChanged("Money");
            }
        }

        private double? _refundAmount;
        /// <summary>
        /// 已入账
        /// </summary>
        public double? RefundAmount
        {
            get { return _refundAmount; }
            set
            {
                _refundAmount = value;
                RaisePropertyChanged("RefundAmount");
            }
        }

        /// <summary>
        /// Holds the localized refund state text that Query derives from the pay-item lookup.
        /// </summary>
        private string _isRefund;
        /// <summary>
        /// 退款状态
        /// </summary>
        public string IsRefund
        {
            get { return _isRefund; }
            set
            {
                _isRefund = value;
                RaisePropertyChanged("IsRefund");
            }
        }

        private string _memo;
        /// <summary>
        /// 备注
        /// </summary>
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
        /// Sent as "yyyy-MM-dd HH:mm:ss" text by Save; a null value fails Save's required-field
        /// check.
        /// </summary>
        private DateTime? _refundDate = DateTime.Now;
        /// <summary>
        /// 退款日期
        /// </summary>
        public DateTime? RefundDate
        {
            get { return _refundDate; }
            set
            {
                _refundDate = value;
                RaisePropertyChanged("RefundDate");
            }
        }

        /// <summary>
        /// Wires every command with no CanExecute predicate, so the buttons stay enabled and each
        /// handler does its own null checks.
        /// </summary>
        public ServiceProviderBillAddRefundWindowViewModel()
        {
            InitCommand = new DelegateCommand(Init);
            QueryCommand = new DelegateCommand(Query);
            DeleteCommand = new DelegateCommand(Delete);
            SaveCommand = new DelegateCommand<Window>(Save);
            DateClickCommand = new DelegateCommand(DateClick);
            BatchNumClickCommand = new DelegateCommand(BatchNum);
            DownloadTmpltCommand = new DelegateCommand(DownloadTmplt);
            ImportDetailCommand = new DelegateCommand(ImportDetail);
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                var parameters = new List<object>();

                string sqlWhere = "";
                // With no selected refund the filter "1=2" returns zero rows but keeps the column
                // layout, so the grid still binds.
                if (RefundRow == null)
                {
                    sqlWhere += "and 1=2 ";
                }
                else
                {
                    sqlWhere += " and t.refund_id = ?";
                    parameters.Add(RefundRow["ID"].Convert<int>());
                }
                // The orderamount subquery takes the first bill item whose waybill or transfer
                // number matches the line. The empty "result" column gives ImportDetail's RESULT
                // message a place to go.
                string sql = string.Format(
                    @"
                                               select t.id,
                                                      t.refund_id,
                                                      t.waybill_num,
                                                      t.transfer_num,
                                                      t.refund_amount,
                                                      t.description,
                                                      t.create_user,
                                                      t.create_date,
                                                      t.modify_user,
                                                      t.modify_date,
                                                      t.status,
                                                      (select service_provider_amount
                                                         from t_service_provider_bill_item
                                                        where (waybill_num = t.waybill_num or
                                                              transfer_num = t.transfer_num)
                                                          and rownum = 1) orderamount,
                                                      '' result,
                                                      t.memo
                                                 from t_service_provider_refund_item t
                                                where 1 = 1 {0}", sqlWhere);
                // Reads the pay items recorded against this refund; its result only decides the
                // IsRefund text.
                string sqlAmount = string.Format(
                    @"select * from t_service_provider_pay_item d where d.refund_id ='{0}'", RefundRow["ID"].Convert<int>());
                if (!string.IsNullOrEmpty(sql))
                {
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The table is bound to the UI, so it is cleared on the dispatcher
                            // thread rather than on the worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            var result = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            var paymount = DataRequest.QueryDictionary(sqlAmount, true);
                            // When the pay-item lookup returns a REFUND_ID value, the refund
                            // counts as paid (state 2); otherwise it is shown as state 1.
                            if (paymount["REFUND_ID"] != null)
                            {
                                IsRefund = Language.Get("Lang.Enum.RefundState.2");
                            }
                            else
                            {
                                IsRefund = Language.Get("Lang.Enum.RefundState.1");
                            }
                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // Runs after DoWork finishes and swaps in the loaded table in one assignment,
                    // then clears the busy flag.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = (System.Data.DataTable)e.Result;
                        IsLoading = false;

                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Edit mode: the header fields come from the caller's row, and then the detail lines
            // are loaded asynchronously through Query.
            if (RefundRow != null)
            {
                RefundId = RefundRow["ID"].Convert<int>();
                ServiceProviderId = RefundRow["SERVICE_PROVIDER_ID"].Convert<int>();
                BatchNumber = RefundRow["BATCH_NUM"].Convert<string>();
                Money = RefundRow["REFUND_AMOUNT"].Convert<double?>();
                RefundDate = RefundRow["REFUND_DATE"].Convert<DateTime?>();
                Memo = RefundRow["MEMO"].Convert<string>();
                Query();
            }
            else {
                // Add mode: this returns no rows but builds the same columns that Query and
                // ImportDetail use, including ORDERAMOUNT and RESULT, so imported rows can be
                // added to it.
                var sql = string.Format(
                    @"
                                            select t.id,
                                                   t.refund_id,
                                                   t.waybill_num,
                                                   t.transfer_num,
                                                   t.refund_amount,
                                                   t.description,
                                                   t.create_user,
                                                   t.create_date,
                                                   t.modify_user,
                                                   t.modify_date,
                                                   t.status,
                                                   null payment_amount,
                                                   null orderamount,
                                                   '' result,
                                                   t.memo from t_service_provider_refund_item t where 1=2");


                DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);

            }
        }
        /// <summary>
        /// 删除按钮
        /// </summary>
        private void Delete()
        {
            if(DataTable == null)
            {
                return;
            }
            List<DataRow> dataRowList = new List<DataRow>();
            // Selected rows are gathered first and removed in a second pass, because removing rows
            // from DataTable.Rows while enumerating it would invalidate the enumerator.
            foreach (DataRow dr in DataTable.Rows)
            {
                // Compares the string form of the IsSelected column, so only a cell whose value
                // prints as "True" is removed.
                if (dr["IsSelected"].ToString().Equals("True"))
                {
                    dataRowList.Add(dr);
                }
            }
            foreach(DataRow dr in dataRowList)
            {
                DataTable.Rows.Remove(dr);
            }
        }
        /// <summary>
        /// 导入按钮
        /// </summary>
        private void ImportDetail() {
            // The bill lookup checks each line against this provider, so a provider must be chosen
            // before importing.
            if (ServiceProviderId == null)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Supply"));
                return;
            }
            // Maps localized column captions in the spreadsheet to table column names; the
            // captions must match the template built in DownloadTmplt.
            Dictionary<string, string> filed = new Dictionary<string, string>();
            filed.Add(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM");
            filed.Add(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM");
            filed.Add(Language.Get("Lang.RefundAmount"), "REFUND_AMOUNT");
            filed.Add(Language.Get("Lang.RefundInstruction"), "DESCRIPTION");
            filed.Add(Language.Get("Lang.Memo"), "MEMO");

            DataTable dtImp = ExportUtils.ImportExcel(filed);
            foreach (DataRow row in dtImp.Rows)
            {
                DataRow newRow = DataTable.NewRow();
                string waynum = row["WAYBILL_NUM"].Convert<string>();
                string transnum = row["TRANSFER_NUM"].Convert<string>();
                // GetOrderPrice returns an anonymous object, so its fields are read by reflection.
                // The property names here must stay identical to the ones it declares.
                object dres = GetOrderPrice(ServiceProviderId, waynum, transnum);
                // The waybill and transfer numbers written to the grid come from the bill lookup,
                // not from the spreadsheet cells.
                newRow["WAYBILL_NUM"] = dres.GetType().GetProperty("waynum").GetValue(dres, null);
                newRow["TRANSFER_NUM"] = dres.GetType().GetProperty("transnum").GetValue(dres, null);
                newRow["ORDERAMOUNT"] = dres.GetType().GetProperty("price").GetValue(dres, null);
                newRow["REFUND_AMOUNT"] = row["REFUND_AMOUNT"].Convert<double>();
                newRow["DESCRIPTION"] = row["DESCRIPTION"].Convert<string>();
                newRow["MEMO"] = row["MEMO"].Convert<string>();
                newRow["RESULT"] = dres.GetType().GetProperty("msg").GetValue(dres, null);
                DataTable.Rows.Add(newRow);
            }
            // Recomputes the total over every row in the grid, including rows that were already
            // present. For example, lines of 10.5 and 4.5 give Money = 15.
            Money = DataTable.Compute("sum(refund_amount)", "true").ToString().Convert<double>();
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        private void Save(Window win)
        {
            // With no lines there is nothing to post, so the method returns silently without any
            // message.
            if (DataTable == null || DataTable.Rows.Count.Equals(0))
            {
                return;
            }
            List<object> insDetails = new List<object>();
            foreach (DataRow row in DataTable.Rows)
            {
                // Each line is sent with a null id, so the payload carries no server-side detail
                // ids, even in update mode.
                insDetails.Add(new
                {
                    id = (int?)null,
                    waybillNum = row["WAYBILL_NUM"],
                    transferNum = row["TRANSFER_NUM"],
                    refundAmount = row["REFUND_AMOUNT"],
                    description = row["DESCRIPTION"],
                    memo = row["MEMO"]
                });
            }
            if (RefundRow == null)
            {
                var value = new
                {
                    serviceProviderId = ServiceProviderId,
                    batchNum = BatchNumber,
                    refundDate = RefundDate?.ToString("yyyy-MM-dd HH:mm:ss"),
                    refundAmount = Money,
                    memo = Memo,
                    refundDetails = insDetails
                };
                // Add mode requires the provider, total amount, batch number and date; if any is
                // missing the user is prompted and nothing is sent.
                if (value.serviceProviderId == null || value.refundAmount == null || string.IsNullOrEmpty(value.batchNum) || string.IsNullOrEmpty(value.refundDate))
                {
                    MessageBox.Show(Language.Get("Lang.PleasePerfectInfo"));
                    return;
                }
                var json = JsonConvert.SerializeObject(value);
                var result = DataRequest.Post<int?>("/serviceProviderBill/refund/add", json, 300000, true);

                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    // Setting DialogResult closes a window opened with ShowDialog and reports
                    // success to the caller. On failure the dialog stays open with the server
                    // message.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + result.Message);
                }
            }
            else
            {
                // Same payload as add mode plus the refund id taken in Init, sent to the update
                // endpoint.
                var value = new
                {
                    id=RefundId,
                    serviceProviderId = ServiceProviderId,
                    batchNum = BatchNumber,
                    refundDate = RefundDate?.ToString("yyyy-MM-dd HH:mm:ss"),
                    refundAmount = Money,
                    memo = Memo,
                    refundDetails = insDetails
                };
                // Update mode also requires the refund id, which Init sets only when RefundRow was
                // given.
                if (value.id == null || value.serviceProviderId == null || value.refundAmount == null || string.IsNullOrEmpty(value.batchNum) || string.IsNullOrEmpty(value.refundDate))
                {
                    MessageBox.Show(Language.Get("Lang.PleasePerfectInfo"));
                    return;
                }

                var json = JsonConvert.SerializeObject(value);
                var result = DataRequest.Post<int?>("/serviceProviderBill/refund/update", json, 300000, true);

                if (result.Status == "success")
                {
                    // The update path shows the same success and failure texts as the add path.
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + result.Message);
                }
            }
        }
        /// <summary>
        /// 生成批次号
        /// </summary>
        private void BatchNum()
        {
            BatchNumber = DateTime.Now.ToString("yyyyMMddHHmmss");
        }
        /// <summary>
        /// 生成退款日期
        /// </summary>
        private void DateClick()
        {
            RefundDate = DateTime.Now;
        }
        /// <summary>
        /// Looks up the bill item matching a line by transfer or waybill number and reports its
        /// price and numbers. It also reports whether the bill belongs to the given provider.
        /// </summary>
        private object GetOrderPrice(int? pid, string waynum, string transnum)
        {
            var sql = string.Format(
                    @"select t.*, b.service_provider_id
                                                          from t_service_provider_bill_item t, t_service_provider_bill b
                                                         where t.bill_id = b.id
                                                           and (t.transfer_num = ? or t.waybill_num = ?)");

            var dic = new Dictionary<string, object>();
            // The parameters are given in the order the placeholders appear: transfer number
            // first, then waybill number.
            dic = DataRequest.QueryDictionary(sql, new object[] { transnum, waynum }, true);

            double? price = null;
            string waynums = "";
            string transnums = "";
            string msg = "";
            // When the matched item has no SERVICE_PROVIDER_AMOUNT, the price stays null, and
            // ImportDetail writes that null into ORDERAMOUNT.
            if (dic["SERVICE_PROVIDER_AMOUNT"] != null)
            {
                price = dic["SERVICE_PROVIDER_AMOUNT"].Convert<double?>();
            }
            waynums = dic["WAYBILL_NUM"].Convert<string>();
            transnums = dic["TRANSFER_NUM"].Convert<string>();
            // This uses Nullable equality, so a bill provider of 7 with pid 7 gives the success
            // text, while 8 gives the not-an-order text. Both being null also counts as a match.
            if (dic["SERVICE_PROVIDER_ID"].Convert<int?>().Equals(pid))
            {
                msg = Language.TryGet("Lang.ImportSuccess");
            }
            else
            {
                msg = Language.TryGet("Lang.ThisOrderIsNotAnOrder");
            }
            // The property names price, waynum, transnum and msg are read by reflection in
            // ImportDetail and must not be renamed on only one side.
            return new
            {
                price,
                waynum=waynums,
                transnum=transnums,
                msg
            };
        }
        /// <summary>
        /// 下载模板
        /// </summary>
        private void DownloadTmplt()
        {
            // The captions and column names match the mapping in ImportDetail, so a filled-in
            // template imports directly; change both lists together.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RefundAmount"), "REFUND_AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RefundInstruction"), "DESCRIPTION"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            ExportUtils.DownloadTemplate(columns, Language.Get("Lang.RefundTemplete"));
        }
    }
}
