/*
 * Loads the warehousing-fee lines of one client bill, chosen by Id, and lets the user view, edit
 * or delete them. Query builds an SQL select for the bill, stores the result in ItemData and
 * copies header fields from the first line into the bound properties. Assigning ItemData also
 * recomputes BillingAmount as the sum of the line amounts. Details handles the Detailed, Modify
 * and Delete buttons. Detailed and Modify re-run Query afterwards to refresh the view, while
 * Delete removes the deleted lines from the table in place.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.FinanceManage
{
    /// <summary>
    /// Id, and DepotCode, which Query reads first, must be set before Query runs.
    /// </summary>
    class WarehouseBillInquiryViewModel : NotificationObject
    {
        public DelegateCommand<Window> CloseCommand { get; private set; }
        private Visibility _ModifyVisible = Visibility.Collapsed;
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<string> DetailedCommand { get; private set; }

        public Visibility ModifyVisible { get => _ModifyVisible; set { _ModifyVisible = value; RaisePropertyChanged("ModifyVisible"); } }
        private int? _id;
        public int? Id
        {
            get => _id; set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        private int? _clientId;
        public int? ClientId { get => _clientId; set { _clientId = value; RaisePropertyChanged("ClientId"); } }
        private string _clientName;
        public string ClientName { get => _clientName; set { _clientName = value; RaisePropertyChanged("ClientName"); } }



        private string _depotCode;
        public string DepotCode { get => _depotCode; set { _depotCode = value; RaisePropertyChanged("DepotCode"); } }
        private decimal? _billingAmount;
        public decimal? BillingAmount { get => _billingAmount; set { _billingAmount = value; RaisePropertyChanged("BillingAmount"); } }
        private int? _billingStatus;
        public int? BillingStatus { get => _billingStatus; set { _billingStatus = value; RaisePropertyChanged("BillingStatus"); } }
        private DateTime? _deductionDate;  //扣账日期
        public DateTime? DeductionDate { get => _deductionDate; set { _deductionDate = value; RaisePropertyChanged("DeductionDate"); } }
        private string _managerName; //仓管员
        public string ManagerName { get => _managerName; set { _managerName = value; RaisePropertyChanged("ManagerName"); } }
        private string _billNumber;//账单号
        public string BillNumber { get => _billNumber; set { _billNumber = value; RaisePropertyChanged("BillNumber"); } }
        private string _deductionInstructions;//扣账说明
        public string DeductionInstructions { get => _deductionInstructions; set { _deductionInstructions = value; RaisePropertyChanged("DeductionInstructions"); } }
        private string _memo;//备注
        public string Memo { get => _memo; set { _memo = value; RaisePropertyChanged("Memo"); } }
        /// <summary>
        /// This visibility is held as text, starting as Collapsed, unlike ModifyVisible, which uses
        /// the Visibility type.
        /// </summary>
        private string _isShowC = "Collapsed";
        public string IsShowC { get => _isShowC; set { _isShowC = value; RaisePropertyChanged("IsShowC"); } }
        private int _quantityOfOrder;//单条数量
        public int QuantityOfOrder { get => _quantityOfOrder; set { _quantityOfOrder = value; RaisePropertyChanged("QuantityOfOrder"); } }
        private int? _paymentMethod;
        public int? PaymentMethod { get => _paymentMethod; set { _paymentMethod = value; RaisePropertyChanged("PaymentMethod"); } }

        private int? _paymentStatus;
        public int? PaymentStatus { get => _paymentStatus; set { _paymentStatus = value; RaisePropertyChanged("PaymentStatus"); } }
        private string _Memo1;
        public string Memo1 { get => _Memo1; set { _Memo1 = value; RaisePropertyChanged("Memo1"); } }
        private string _Memo2;
        public string Memo2 { get => _Memo2; set { _Memo2 = value; RaisePropertyChanged("Memo2"); } }

        private bool _isReadonly;
        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                _isReadonly = value;
                RaisePropertyChanged("IsReadonly");
            }
        }
        /// <summary>
        /// The "true" filter includes every row, so BillingAmount is the sum over all lines. It is
        /// only recalculated when a table is assigned here. Rows removed in place leave it
        /// unchanged until the next Query.
        /// </summary>
        private DataTable _itemData;
        public DataTable ItemData
        {
            get => _itemData;
            set
            {
                _itemData = value;
                BillingAmount = Converter.Convert<decimal?>( _itemData?.Compute("sum(amount)", "true"));

                RaisePropertyChanged("ItemData");
            }
        }
        private DataRowView _Row;
        public DataRowView Row { get { return _Row; } set { _Row = value; RaisePropertyChanged("Row"); } }
        private string _RrowDetailVisible;
        public string RrowDetailVisible { get { return _RrowDetailVisible; } set { _RrowDetailVisible = value; RaisePropertyChanged("RrowDetailVisible"); } }
        private DataRowView _paraRow;
        public DataRowView ParaRow { get { return _paraRow; } set { _paraRow = value; RaisePropertyChanged("ParaRow"); } }
        public WarehouseBillInquiryViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            DetailedCommand = new DelegateCommand<string>(Details);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        /// <summary>
        /// 查询账单详情
        /// </summary>
        private void Query()
        {
            // A null DepotCode makes Contains throw. Both branches select the same columns with
            // the same rounding; only their SQL comments differ.
            string sql = "";
            if (DepotCode.Contains("俄罗斯"))
            {
                // In weight_volume, decode compares sign(volume-1) with itself, so the first
                // result is always chosen and volume is rounded up to one decimal: 0.05 gives 0.1
                // and 0.101 gives 0.2. The range column turns sku_age_range codes 1 to 6 into
                // bucket labels, and any other code into 0. Id is put directly into the SQL text.
                sql = $@"
                                        select t.id,
                                                t.bill_id,
                                                t.warehousing_fee_date,
                                                t.amount,
                                                t.create_user,
                                                t.create_date,
                                                t.modify_user,
                                                t.modify_date,
                                                t.status,
                                                t.memo,
                                                t.sku,
                                                t.sku_age,
                                                t.volume,
			                                                decode(sign(t.volume-1),sign(t.volume-1),ceil(t.volume*10)/10,ceil(t.volume)) weight_volume,--我司决定从9月1日起下调俄罗斯海外仓仓储费。仓储费体积最低0.1m³起，
                                                t.quantity,
                                                decode(t.sku_age_range, 1, '91～180', 2, '181～270', 3, '>=271',4, '31～60',5, '61～90',6, '>=91', 0) range,
                                                t.sku_age_range,
                                                c.name as client_name,
                                                cb.bill_date,
                                                cb.bill_num,
                                                cb.payment_status,
                                                cb.memo as bill_memo,
                                                cb.status as bill_status
                                           from t_client_bill_warehousing_fee t, t_client_bill cb, t_client c
                                          where t.bill_id = cb.id
                                            and cb.client_id = c.id
                                            and cb.id = {Id} order by t.warehousing_fee_date";
            }
            else
            {
                sql = $@"
                                        select t.id,
                                                t.bill_id,
                                                t.warehousing_fee_date,
                                                t.amount,
                                                t.create_user,
                                                t.create_date,
                                                t.modify_user,
                                                t.modify_date,
                                                t.status,
                                                t.memo,
                                                t.sku,
                                                t.sku_age,
                                                t.volume,
			                                                decode(sign(t.volume-1),sign(t.volume-1),ceil(t.volume*10)/10,ceil(t.volume)) weight_volume,--计费体积 2·不足0.1方按0.1算，最低1元起收，同时保留1位小数（只进不舍）。
                                                                                                                                            --例：计算体积0.05m³=0.1m³ 计费0.1*5=0.5元（按1算）。
                                                                                                                                            --计算体积0.101m³=0.2m³  计费0.2*5=1元（按1算）。
                                                t.quantity,
                                                decode(t.sku_age_range, 1, '91～180', 2, '181～270', 3, '>=271',4, '31～60',5, '61～90',6, '>=91', 0) range,
                                                t.sku_age_range,
                                                c.name as client_name,
                                                cb.bill_date,
                                                cb.bill_num,
                                                cb.payment_status,
                                                cb.memo as bill_memo,
                                                cb.status as bill_status
                                           from t_client_bill_warehousing_fee t, t_client_bill cb, t_client c
                                          where t.bill_id = cb.id
                                            and cb.client_id = c.id
                                            and cb.id = {Id} order by t.warehousing_fee_date";
            }
            // Three extra columns are added to the result, including the selection flag that
            // Modify and Delete read.
            ItemData = DataRequest.Query(sql, new DataColumn[] { DataColumnUtils.CHECK_RESULT, DataColumnUtils.RowResult, DataColumnUtils.IsSelectedDefaultFalse }, true);
            if (ItemData != null && ItemData.Rows.Count > 0)
            {
                // Header fields come from the first line, since each line repeats the bill and
                // client columns from the join. Id is reset from that line's BILL_ID.
                QuantityOfOrder = ItemData.Rows.Count;
                DataRow data = ItemData.Rows[0];
                ClientName = Converter.Convert<string>(data["CLIENT_NAME"] == null ? "" : data["CLIENT_NAME"]);
                DeductionDate = Converter.Convert<DateTime?>(data["BILL_DATE"] == null ? null : data["BILL_DATE"]);
                BillNumber = Converter.Convert<string>(data["BILL_NUM"] == null ? "" : data["BILL_NUM"]);
                Id = Converter.Convert<int?>(data["BILL_ID"] == null ? 0 : data["BILL_ID"]);
                BillingStatus = Converter.Convert<int?>(data["BILL_STATUS"] == null ? null : data["BILL_STATUS"]);//账单状态
                PaymentStatus = Converter.Convert<int?>(data["PAYMENT_STATUS"] == null ? "" : data["PAYMENT_STATUS"]);//付款状态
                Memo = Converter.Convert<string>(data["MEMO"] == null ? "" : data["MEMO"]);
            }
        }


        /// <summary>
        /// type is the command parameter and matches one of the three branches below. A current Row
        /// is required even for Modify and Delete, which act on the checked lines instead.
        /// </summary>
        private void Details(string type)
        {
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                return;
            }
            if (type == "Detailed")
            {
                // Opens the fee details dialog for the current line's ID, waits for it to close,
                // then reloads the bill so any edits made there appear.
                WarehouseFeeDetailsWindow win = new WarehouseFeeDetailsWindow();
                (win.DataContext as WarehouseFeeDetailsViewModel).ItemId = Converter.Convert<int?>(Row["ID"]);//查询详情
                win.ShowDialog();
                Query();
            }
            if (type == "Modify")
            {
                try
                {
                    // bool.Parse on a line whose flag holds DBNull gets "" and throws, which the
                    // outer catch shows as a message.
                    var list = ItemData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    if (list.Count > 0)
                    {

                        foreach (var item in list)
                        {
                            int sku_age_range = 0;
                            // Turns the range label back into its code, the reverse of the decode
                            // in the SQL. A label that matches no case, or a value that is not a
                            // string, gives 0.
                            switch (item["RANGE"] as string)
                            {
                                case "91～180": sku_age_range = 1; break;
                                case "181～270": sku_age_range = 2; break;
                                case ">=271": sku_age_range = 3; break;
                                case "31～60": sku_age_range = 4; break;
                                case "61～90": sku_age_range = 5; break;
                                case ">=91": sku_age_range = 6; break;
                            }



                            // Each checked line is posted on its own. A success shows a message
                            // and re-runs Query, which replaces ItemData. The loop keeps going
                            // over its own list of rows from the old table.
                            var json = new { id = item["ID"], amount = item["AMOUNT"], status = item["STATUS"], memo = item["MEMO"], sku_age = sku_age_range, volume = item["VOLUME"] };
                            try
                            {
                                string _json = JsonConvert.SerializeObject(json);

                                var result = DataRequest.Post<object>("/fm/clientBill/updateWarehousingBill", _json, 300000);
                                if (result.Status == "success")
                                {

                                    MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                                    this.Query();
                                }
                                else
                                {
                                    // A failed post reports the message and moves on to the next
                                    // line, while an exception ends the loop at once.
                                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + EH.Parse(result.Message));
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
            if (type == "Delete")
            {
                try
                {
                    var list = ItemData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    if (list.Count > 0)
                    {

                        if (MessageBox.Show(Language.Get("Lang.ConfirmDeleteSelected", "Lang.WarehousingFee"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            // The ids go out as one JSON array of objects, for example
                            // [{"id":5},{"id":7}], in a single post. long.Parse needs each ID to
                            // be integer text.
                            List<object> ids = new List<object>();
                            List<DataRow> thisData = new List<DataRow>();
                            foreach (var item in list)
                            {
                                Dictionary<string, long> dictionary = new Dictionary<string, long>();
                                dictionary.Add("id", long.Parse(item["ID"].ToString()));
                                ids.Add(dictionary);
                                thisData.Add(item);
                            }
                            try
                            {
                                string _json = JsonConvert.SerializeObject(ids);

                                var result = DataRequest.Post<object>("/fm/clientBill/deleteWarehousingBill", _json, 300000);
                                if (result.Status == "success")
                                {

                                    MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                    // Lines are removed locally only after the server reports
                                    // success; no re-query is made.
                                    foreach (var item in thisData)
                                    {
                                        ItemData.Rows.Remove(item);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + EH.Parse(result.Message));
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
        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog. WPF throws if the window
        /// was opened with Show.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.DialogResult = false;
        }


    }
}
