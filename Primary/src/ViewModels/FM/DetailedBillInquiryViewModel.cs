/*
 * Backs a WPF window that lists and edits the line items of one client bill. Query builds an
 * Oracle WHERE fragment from Id, NumberType and the newline-separated Number text, then loads the
 * joined item, order, bill and client rows into DataTable, which the grid binds to. Each row's
 * IsSelected flag drives Delete, Reset, CheckBill and the keep/remove filters, while Row drives
 * the single-item memo and modify actions. Server changes go through DataRequest.Post to
 * /fm/clientBill endpoints, and several writes end by calling Query again so the grid reloads.
 * CheckBill and Reset run on a BackgroundWorker and write their results straight into the loaded
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Core.Proxy;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Views.FM;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Exposes each action as a Prism DelegateCommand and each input as a property that raises
    /// PropertyChanged, so the view binds to both; the working state is these properties plus the
    /// loaded DataTable.
    /// </summary>
    class DetailedBillInquiryViewModel : NotificationObject
    {
        /// <summary>
        /// All command properties are created once in the constructor. None has a CanExecute
        /// predicate, so the bound buttons stay enabled and each handler checks its own input.
        /// </summary>
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand MemoCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand AddCommand { get; set; }
        public DelegateCommand ReplenishmentImportCommand { get; set; }
        public DelegateCommand ReconciliationImportCommand { get; set; }
        public DelegateCommand DownloadTemplateCommand { get; set; }
        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand ModifyCommand { get; set; }
        public DelegateCommand CheckBillCommand { get; private set; }        
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand ChangeRowVisilCommand { get; private set; }
        public DelegateCommand ResetBillingAmountCommand { get; private set; }
        public DelegateCommand ResetBillWeightCommand { get; private set; }

        /// <summary>
        /// Chooses the order column that the Number list is matched against in Query: 0 is
        /// waybill_num, 1 is transfer_num, 2 is any of waybill_num, transfer_num or refer_num, and
        /// 3 is refer_num. Any other value adds no number filter.
        /// </summary>
        private int _numberType;
        public int NumberType
        {
            get { return _numberType; }
            set { _numberType = value; this.RaisePropertyChanged("NumberType"); }
        }
        /// <summary>
        /// Raw multi-line text of numbers. Query splits it on newline, so each line holds one
        /// number.
        /// </summary>
        public string _number;
        public string Number
        {
            get { return _number; }
            set { _number = value; this.RaisePropertyChanged("Number"); }
        }
        /// <summary>
        /// Holds the name of a DataGridRowDetailsVisibilityMode value as text. It starts at
        /// Collapsed, and ChangeRowVisil flips it to VisibleWhenSelected and back.
        /// </summary>
        private string _rowDetailVisl = "Collapsed";
        public string RrowDetailVisl
        {
            get { return _rowDetailVisl; }
            set { _rowDetailVisl = value; RaisePropertyChanged("RrowDetailVisl"); }
        }

        private string _detailBillVisi;
        public string DetailBillVisi
        {
            get { return _detailBillVisi; }
            set { _detailBillVisi = value; this.RaisePropertyChanged("DetailBillVisi"); }
        }
        /// <summary>
        /// Id of the bill being viewed. Query filters cb.id with it, and Reset,
        /// ImportReplenishment, ImportReconciliation, ModifyBill and Add send it as the bill id of
        /// the items they write. When it is null, Query matches cb.id=0 instead.
        /// </summary>
        private long? _id;
        public long? Id
        {
            get { return _id; }
            set { _id = value; this.RaisePropertyChanged("Id"); }
        }
        /// <summary>
        /// Client of the bill. It is passed to the add window and sent as clientId by
        /// ImportReplenishment; Query does not read it.
        /// </summary>
        private int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; this.RaisePropertyChanged("ClientId");  }
        }

        private string _isVisi = "Visible";
        public string IsVisi
        {
            get { return _isVisi; }
            set { _isVisi = value; this.RaisePropertyChanged("IsVisi"); }
        }

        /// <summary>
        /// Set to the current time by Query when no bill Id is given.
        /// </summary>
        private DateTime? _deductionDate;
        public DateTime? DeductionDate
        {
            get { return _deductionDate; }
            set { _deductionDate = value; this.RaisePropertyChanged("DeductionDate"); }
        }

        private DateTime? _deductionDateDetails;
        public DateTime? DeductionDateDetails
        {
            get { return _deductionDateDetails; }
            set { _deductionDateDetails = value; this.RaisePropertyChanged("DeductionDateDetails"); }
        }

        /// <summary>
        /// Grid contents. Query and KeepSelectedItem replace the whole table through this setter,
        /// which raises PropertyChanged. CheckBill, Reset and RemoveSelectedItem instead edit cells
        /// or rows through the table itself and do not pass through this setter.
        /// </summary>
        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }
        /// <summary>
        /// The grid's current row. UpdateMemo and ModifyBill act on this row alone, independent of
        /// the IsSelected ticks, and refuse to run while it is null.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; this.RaisePropertyChanged("Row"); }
        }

        /// <summary>
        /// The default template name is the localized text for Lang.ReplenishmentTemplate. Confirm
        /// uses it as the file name under the ExcelTemplate folder.
        /// </summary>
        private string _template = Core.Proxy.Language.Get("Lang.ReplenishmentTemplate");
        public string Template
        {
            get { return _template; }
            set { _template = value; this.RaisePropertyChanged("Template"); }
        }

        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; this.RaisePropertyChanged("ClientName"); }
        }
        private string _billNumber;
        public string BillNumber
        {
            get { return _billNumber; }
            set { _billNumber = value; this.RaisePropertyChanged("BillNumber"); }
        }
        private decimal? _billingAmount;
        public decimal? BillingAmount
        {
            get { return _billingAmount; }
            set { _billingAmount = value; this.RaisePropertyChanged("BillingAmount"); }
        }
        private int? _quantityOfOrder;
        public int? QuantityOfOrder
        {
            get { return _quantityOfOrder; }
            set { _quantityOfOrder = value; this.RaisePropertyChanged("QuantityOfOrder"); }
        }
        private int? _billingStatus;
        public int? BillingStatus
        {
            get { return _billingStatus; }
            set { _billingStatus = value; this.RaisePropertyChanged("BillingStatus"); }
        }
        private int? _paymentStatus;
        public int? PaymentStatus
        {
            get { return _paymentStatus; }
            set { _paymentStatus = value; this.RaisePropertyChanged("PaymentStatus"); }
        }
        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; this.RaisePropertyChanged("Memo"); }
        }

        /// <summary>
        /// Only wires commands and loads no data. DataTable stays null until Query or
        /// KeepSelectedItem assigns it, so the selection-based commands have nothing to work on
        /// before the first query.
        /// </summary>
        public DetailedBillInquiryViewModel()
        {
            this.QueryCommand = new DelegateCommand(this.Query);
            this.MemoCommand = new DelegateCommand(this.UpdateMemo);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.AddCommand = new DelegateCommand(this.Add);
            this.ReplenishmentImportCommand = new DelegateCommand(this.ImportReplenishment);
            this.ReconciliationImportCommand = new DelegateCommand(this.ImportReconciliation);
            this.DownloadTemplateCommand = new DelegateCommand(this.DownloadTemplate);
            this.ConfirmCommand = new DelegateCommand(this.Confirm);
            this.ModifyCommand = new DelegateCommand(this.ModifyBill);
            this.CheckBillCommand = new DelegateCommand(this.CheckBill);
            this.RemoveSelectedItemCommand = new DelegateCommand(this.RemoveSelectedItem);
            this.KeepSelectedItemCommand = new DelegateCommand(this.KeepSelectedItem);
            this.ChangeRowVisilCommand = new DelegateCommand(this.ChangeRowVisil);
            this.ResetBillingAmountCommand = new DelegateCommand(this.ResetBillingAmount);
            this.ResetBillWeightCommand = new DelegateCommand(this.ResetBillWeight);
        }

        /// <summary>
        /// Builds a string of "and ..." clauses appended after "where 1=1", runs one select, and
        /// swaps in the result as DataTable. Any exception is shown in a message box and leaves the
        /// previous table in place.
        /// </summary>
        public void Query()
        {
            try
            {
                string strCon = "";
                // With no bill id the filter becomes cb.id=0 rather than no filter, so the grid
                // never lists the items of every bill at once.
                if (this.Id != null)
                {
                    strCon += string.Format("and cb.id ={0}", this.Id);
                }
                else
                {
                    strCon += string.Format("and cb.id=0");
                    this.DeductionDate = DateTime.Now;
                }

                // Each non-blank line of Number is trimmed and passed to
                // WaybillNumberRule.ReturnNo. A non-empty return replaces the typed value;
                // otherwise the typed value is kept. For example, "A1\n\n B2 " yields two entries,
                // A1 and B2 (or their ReturnNo forms).
                List<string> numberList = new List<string>();
                if (!string.IsNullOrWhiteSpace(this.Number))
                {
                    // The split is on \n only, so a \r left by Windows line endings stays in the
                    // piece and is removed by the Trim below.
                    string[] numberArr = System.Text.RegularExpressions.Regex.Split(this.Number, "\n", RegexOptions.IgnoreCase);
                    foreach (var item in numberArr)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        var queryParam = item.ToString().Trim();
                        string returnNum=WaybillNumberRule.ReturnNo(queryParam);
                        if (!string.IsNullOrEmpty(returnNum))
                        {
                            queryParam = returnNum;
                        }

                        numberList.Add(queryParam);
                    }
                }

                // Every branch tests Number again, so an empty Number adds no number clause
                // whatever NumberType is. SqlUtils.getOracleSQLIn turns numberList into the
                // condition on the named column.
                if (this.NumberType == 2)
                {
                    if (!string.IsNullOrWhiteSpace(this.Number))
                    {
                        // Type 2 ORs three conditions, so a number matches whether it appears as a
                        // waybill, transfer or reference number.
                        strCon += string.Format("and ({0} or {1} or {2}) ", SqlUtils.getOracleSQLIn(numberList, "o .waybill_num"), SqlUtils.getOracleSQLIn(numberList, "o .transfer_num"), SqlUtils.getOracleSQLIn(numberList, "o .refer_num"));
                    }

                }
                else if (this.NumberType == 0)
                {
                    if (!string.IsNullOrWhiteSpace(this.Number))
                    {
                        strCon += string.Format("and ({0})", SqlUtils.getOracleSQLIn(numberList, "o .waybill_num"));
                    }

                }
                else if (this.NumberType == 1)
                {
                    if (!string.IsNullOrWhiteSpace(this.Number))
                    {
                        strCon += string.Format("and ({0}) ", SqlUtils.getOracleSQLIn(numberList, "o.transfer_num"));
                    }

                }
                else if (this.NumberType == 3)
                {
                    if (!string.IsNullOrWhiteSpace(this.Number))
                    {
                        strCon += string.Format("and ({0})", SqlUtils.getOracleSQLIn(numberList, "o.refer_num"));
                    }

                }

                // The select joins each bill item to its order, express model, bill and client.
                // The client subquery drops clients whose feature equals 'test' ignoring case, but
                // keeps those with a null feature. Because every join is a left join, items whose
                // order or client is missing, or whose client is a test client, still appear with
                // null columns such as an empty client_name.
                string strSql = string.Format(
                                            @"
                                            select
                                                  cbi.id,
                                                  c.name as client_name,
                                                  cbi.waybill_num,
                                                  cbi.transfer_num,
                                                  e.name express_name,
                                                  o.create_date,
                                                  o.weight,
                                                  o.total_amount,
                                                  o.base_fee,
                                                  o.fuel_fee,
                                                  o.customs_fee,
                                                  o.pick_fee,
                                                  o.ship_fee,
                                                  o.pack_fee,
                                                  o.check_fee,
                                                  o.remote_fee,
                                                  o.other_fee,
                                                  o.insurance_fee,
                                                  o.tariff_fee,
                                                  o.non_standard_fee,
                                                  o.discount,
                                                  o.base_fee_memo,
                                                  o.status,
                                                  cbi.amount,
                                                  cbi.weight bill_weight,
                                                  cbi.memo1,
                                                  cbi.memo2,
                                                  cbi.memo,
                                                  cbi.type,
                                                  o.manager_name,
                                                  cb.id as bill_id,
                                                  cb.modify_user,
                                                  cb.modify_date,
                                                  cb.client_id,
                                                  '' my_amount, 
                                                  ''	INSURANCE_FEE_OLD	,
                                                  ''	CUSTOMS_FEE_OLD	,
                                                  ''	PICK_FEE_OLD	,
                                                  ''	SHIP_FEE_OLD	,
                                                  ''	PACK_FEE_OLD	,
                                                  ''	CHECK_FEE_OLD	,
                                                  ''	REMOTE_FEE_OLD	,
                                                  ''	FUEL_FEE_OLD	,
                                                  ''	OTHER_FEE_OLD	,
                                                  ''	BASE_FEE_OLD	,
                                                  ''	TARIFF_FEE_OLD	,
                                                  ''	NON_STANDARD_FEE_OLD	,
                                                  0	DISCOUNT_OLD	,
                                                  ''	BASE_FEE_MEMO_OLD,
                                                  ''    DIFFER_AMOUNT
                                                  from t_client_bill_item cbi
                                                  left join t_order o
                                                  on o.waybill_num=cbi.waybill_num
                                                  left join t_express_model e 
                                                  on o.express_model_code=e.code
                                                  left join t_client_bill cb
                                                  on cb.id =  cbi.bill_id
                                                  left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                  on c.id = cb.client_id
                                                  where 1=1  {0}", strCon);
                // The columns selected as '' (MY_AMOUNT, the *_OLD fees, DIFFER_AMOUNT) and
                // DISCOUNT_OLD selected as 0 are empty slots that CheckBill fills per row. Oracle
                // returns unquoted aliases in upper case, which is why the code reads names like
                // MY_AMOUNT and BILL_WEIGHT. The two DataColumnUtils columns are added to the
                // result: the selection flag read as IsSelected, and CHECK_RESULT, which CheckBill
                // writes.
                this.DataTable = Core.Proxy.DataRequest.Query(strSql, new DataColumn[] {DataColumnUtils.IsSelectedDefaultFalse,DataColumnUtils.CHECK_RESULT} ,true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the ticked items on the server, not the current Row. It collects their ID cells
        /// and asks for OK/Cancel confirmation, then posts them to deleteBillItem as one JSON array
        /// such as [{"id":5},{"id":7}].
        /// </summary>
        public void Delete()
        {
            try
            {
                // bool.Parse reads the cell's text, so each row's IsSelected must read True or
                // False; anything else throws and is reported by the outer catch.
                var selectedIdList = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).
                    Select(i => i["ID"].ToString()).ToList();

                if (selectedIdList.Count > 0)
                {
                    var result = MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Bill"),
                        Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        var postData = new List<object>();
                        foreach (string id in selectedIdList)
                        {
                            var param = new Dictionary<string, long>();
                            param.Add("id", long.Parse(id.ToString()));
                            postData.Add(param);
                        }
                        try
                        {
                            string postJson = JsonConvert.SerializeObject(postData);
                            Core.Proxy.Result<int?> res = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill/deleteBillItem", postJson, 300000, true);
                            // On success Query reloads the table, so the deleted rows vanish and
                            // the selection starts over. On failure the server message is shown
                            // and the grid is left as it was.
                            if (res.Status == "success")
                            {
                                Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                Query();
                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + res.Message);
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
                    // Nothing is ticked, so only a prompt appears and no request is sent.
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets each ticked item's billed AMOUNT to the order's TOTAL_AMOUNT.
        /// </summary>
        public void ResetBillingAmount()
        {
            Reset("ResetBill");
        }

        /// <summary>
        /// Resets each ticked item's BILL_WEIGHT to the order's WEIGHT.
        /// </summary>
        public void ResetBillWeight()
        {
            Reset("ResetWeight");
        }

        /// <summary>
        /// Shared by the two reset commands. type must be exactly "ResetBill" or "ResetWeight"; any
        /// other value still asks for confirmation and runs the worker, but posts nothing. Each
        /// ticked item gets its own updateBillItem post carrying the reset value together with the
        /// grid's current values for the other fields.
        /// </summary>
        public void Reset(string type)
        {
            try
            {
                // Collects one line per failed item inside the worker and is shown once in
                // RunWorkerCompleted. Both lambdas capture it, so it lives outside them.
                var errorMsg = "";

                // This is a lazy query. Count() runs it once here, and the foreach inside DoWork
                // runs it again, so the ticks as they stand when the worker enumerates decide
                // which rows are posted.
                var dataList2 = this.DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (dataList2 != null && dataList2.Count() > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.ResetNow"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The posts run one after another on a BackgroundWorker. Reset returns as
                        // soon as RunWorkerAsync starts it.
                        var backgroundWorker = new BackgroundWorker();
                        backgroundWorker.DoWork += (sender, e) =>
                        {
                            try
                            {
                                if (type == "ResetBill")
                                {
                                    foreach (DataRow item in dataList2)
                                    {
                                        // Example: an item with AMOUNT 15 and TOTAL_AMOUNT 12 is
                                        // posted with AMOUNT 12, together with its current
                                        // BILL_WEIGHT, MEMO2 and MEMO.
                                        var putData = new
                                        {
                                            BILL_ID = Id,
                                            WAYBILL_NUM = item["WAYBILL_NUM"],
                                            AMOUNT = item["TOTAL_AMOUNT"],
                                            BILL_WEIGHT = item["BILL_WEIGHT"],
                                            MEMO2 = item["MEMO2"],
                                            MEMO = item["MEMO"]
                                        };
                                        string postJson = JsonConvert.SerializeObject(putData);
                                        // This is the same endpoint used by ModifyBill and
                                        // ImportReconciliation.
                                        Result<int?> res = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill/updateBillItem", postJson, 300000, true);
                                        if (res.Status == "success")
                                        {
                                            // On success the loaded rows are patched instead of
                                            // re-queried. Where a row's WAYBILL_NUM cell is == to
                                            // this item's, AMOUNT takes that row's TOTAL_AMOUNT.
                                            for (var i = 0; i < DataTable.Rows.Count; i++)
                                            {
                                                if (DataTable.Rows[i]["WAYBILL_NUM"] == item["WAYBILL_NUM"])
                                                {
                                                    DataTable.Rows[i]["AMOUNT"] = DataTable.Rows[i]["TOTAL_AMOUNT"];
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A failed item does not stop the loop. Its line
                                            // combines the localized bill-number label, the
                                            // waybill number and the server message.
                                            errorMsg += Core.Proxy.Language.Get("Lang.BillNumber") + ":" + item["WAYBILL_NUM"]?.ToString() + res.Message + "\r\n";
                                        }
                                    }
                                }
                                // This is a separate if rather than an else; because type is one
                                // fixed string, only one of the two blocks runs.
                                if (type == "ResetWeight")
                                {
                                    foreach (DataRow item in dataList2)
                                    {
                                        // Posts the order's WEIGHT as BILL_WEIGHT while keeping
                                        // the current AMOUNT. For example, bill weight 2.5 with
                                        // order weight 2.0 posts 2.0.
                                        var putData = new
                                        {
                                            BILL_ID = Id,
                                            WAYBILL_NUM = item["WAYBILL_NUM"],
                                            AMOUNT = item["AMOUNT"],
                                            BILL_WEIGHT = item["WEIGHT"],
                                            MEMO2 = item["MEMO2"],
                                            MEMO = item["MEMO"]
                                        };
                                        string postJson = JsonConvert.SerializeObject(putData);
                                        Result<int?> res = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill/updateBillItem", postJson, 300000, true);
                                        if (res.Status == "success")
                                        {
                                            for (var i = 0; i < DataTable.Rows.Count; i++)
                                            {
                                                if (DataTable.Rows[i]["WAYBILL_NUM"] == item["WAYBILL_NUM"])
                                                {
                                                    // This mirrors the amount case: matched rows get
                                                    // BILL_WEIGHT overwritten with their WEIGHT, so the
                                                    // grid reflects the post without a reload.
                                                    DataTable.Rows[i]["BILL_WEIGHT"] = DataTable.Rows[i]["WEIGHT"];
                                                }
                                            }
                                        }
                                        else
                                        {
                                            errorMsg += Core.Proxy.Language.Get("Lang.BillNumber") + ":" + item["WAYBILL_NUM"]?.ToString() + res.Message + "\r\n";
                                        }
                                    }
                                }
                            }

                            catch (Exception ex)
                            {
                                // An exception ends the remaining items. Posts already made stay
                                // applied on the server.
                                MessageBox.Show(ex.Message);
                            }
                        };
                        // Runs after DoWork ends. Exceptions were already shown inside DoWork, so
                        // this only reports the per-item server failures.
                        backgroundWorker.RunWorkerCompleted += (sender, e) =>
                        {
                            if (!string.IsNullOrEmpty(errorMsg))
                            {
                                MessageBox.Show(errorMsg);
                            }
                        };
                        backgroundWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.RunFailed") + ":" + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Edits the memo of the current Row, not the ticked rows. It seeds the dialog's view model
        /// with the row's MEMO and ID, and re-queries only when the dialog returns true, so
        /// cancelling changes nothing here.
        /// </summary>
        public void UpdateMemo()
        {
            if (this.Row == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            UpdateBillMemoWindow model = new UpdateBillMemoWindow();
            (model.DataContext as UpdateBillMemoViewModel).Memo = Core.Proxy.Converter.Convert<string>(this.Row["MEMO"]);
            (model.DataContext as UpdateBillMemoViewModel).Id = Core.Proxy.Converter.Convert<int?>(this.Row["ID"]);
            if (model.ShowDialog() == true)
            {
                this.Query();
            }
        }

        /// <summary>
        /// Opens the add window for the current bill and client. A true dialog result triggers
        /// Query so the new items show.
        /// </summary>
        public void Add()
        {
            DetailedBillAddWindow detailedBillAddWindow = new DetailedBillAddWindow();
            (detailedBillAddWindow.DataContext as DetailedBillAddViewModel).BillId = this.Id;
            (detailedBillAddWindow.DataContext as DetailedBillAddViewModel).ClientId = this.ClientId;
            if (detailedBillAddWindow.ShowDialog() == true)
            {
                this.Query();
            }
        }


        /// <summary>
        /// Reads an Excel file whose headers are the localized labels for waybill number, billing
        /// amount and instructions. It adds every row as a new item of this bill in a single
        /// addBatchBillItem request.
        /// </summary>
        public void ImportReplenishment()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";

            if (openFileDialog.ShowDialog() == true)
            {
                // Keys are header texts in the current UI language and values are the column names
                // read below, so the sheet's headers must match the language in use.
                var expParam = new Dictionary<string, string>();
                expParam.Add(Core.Proxy.Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM");
                expParam.Add(Core.Proxy.Language.Get("Lang.BillingAmount"), "AMOUNT");
                expParam.Add(Core.Proxy.Language.Get("Lang.Instructions"), "MEMO");



                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(openFileDialog.FileName, expParam, "");
                    var postData = new List<object>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each item carries clientId and billId from this view model, so an unset
                        // ClientId or Id is sent as null.
                        var putData = new
                        {
                            clientId = ClientId,
                            billId = Id,
                            waybillNumber = dr["WAYBILL_NUM"],
                            amount = dr["AMOUNT"],
                            memo = dr["MEMO"],
                            type = 2,//replenishBill
                        };
                        postData.Add(putData);
                    }
                    string postJson = JsonConvert.SerializeObject(postData);
                    // All rows go in one request. On failure only a general message appears,
                    // nothing is reported per row, and there is no requery.
                    Core.Proxy.Result<int?> res = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill/addBatchBillItem", postJson, 300000, true);
                    if (res.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.AddSuccess"));
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed"));
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ExcelError") + ex.Message);
                }

            }
        }

        /// <summary>
        /// Updates existing items from an Excel sheet, posting one updateBillItem request per row.
        /// A failed row is recorded and the remaining rows continue.
        /// </summary>
        public void ImportReconciliation()
        {
            var errorMsg = "";
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";

            if (openFileDialog.ShowDialog() == true)
            {
                // There are five headers here against three for replenishment; bill weight and
                // memo map to BILL_WEIGHT and MEMO2.
                var expParam = new Dictionary<string, string>();
                expParam.Add(Core.Proxy.Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM");
                expParam.Add(Core.Proxy.Language.Get("Lang.BillingAmount"), "AMOUNT");
                expParam.Add(Core.Proxy.Language.Get("Lang.BillWeight"), "BILL_WEIGHT");
                expParam.Add(Core.Proxy.Language.Get("Lang.Memo"), "MEMO2");
                expParam.Add(Core.Proxy.Language.Get("Lang.Instructions"), "MEMO");

                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(openFileDialog.FileName, expParam, "");

                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each sheet row is posted with BILL_ID set to Id and its own waybill
                        // number, amount, weight and both memos, e.g. W1 with amount 20 and weight
                        // 1.5.
                        var putData = new
                        {
                            BILL_ID = Id,
                            WAYBILL_NUM = dr["WAYBILL_NUM"],
                            AMOUNT = dr["AMOUNT"],
                            BILL_WEIGHT = dr["BILL_WEIGHT"],
                            MEMO2 = dr["MEMO2"],
                            MEMO = dr["MEMO"]
                        };
                        string postJson = JsonConvert.SerializeObject(putData);
                        Result<int?> res = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill/updateBillItem", postJson, 300000, true);
                        // Successful rows need no handling; only failures are collected.
                        if (res.Status == "success")
                        {

                        }
                        else
                        {
                            errorMsg += Core.Proxy.Language.Get("Lang.BillNumber") + ":" + dr["WAYBILL_NUM"]?.ToString() + res.Message + "\r\n";
                        }
                    }
                    
                    // If every row succeeded a toast appears, otherwise the collected lines are
                    // shown. Query runs in both cases, so the grid shows whatever the server
                    // saved.
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.DoSuccess"));
                    }
                    else
                    {
                        MessageBox.Show(errorMsg);
                    }
                    Query();

                }
                catch (Exception ex)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        /// <summary>
        /// Shows the template picker modally with this view model as its DataContext, so its
        /// bindings read and write this instance's properties, such as Template.
        /// </summary>
        public void DownloadTemplate()
        {
            BilltemplateSelectWindow form = new BilltemplateSelectWindow();
            form.DataContext = this;
            form.ShowDialog();
        }

        /// <summary>
        /// Resolves Template against the ExcelTemplate folder under the current directory and hands
        /// the name and path to ExportUtils.DownloadTemplate. For example, Template "a.xlsx" with
        /// working directory C:\App gives C:\App\ExcelTemplate\a.xlsx. An empty Template does
        /// nothing.
        /// </summary>
        public void Confirm()
        {
            if (!string.IsNullOrEmpty(this.Template))
            {
                string templateName = this.Template;
                // GetCurrentDirectory returns the process working directory, which can differ from
                // the executable's folder if the program was started from elsewhere.
                string appDict = System.IO.Directory.GetCurrentDirectory();

                string newFileName = "ExcelTemplate\\" + this.Template;
                // The format's second argument is an empty string, so the path is just the folder
                // prefix plus the name.
                string templatePath = appDict + string.Format("\\{0}{1}", newFileName, "");
                ExportUtils.DownloadTemplate(templateName, templatePath);
            }
        }

        /// <summary>
        /// Saves grid edits to the current Row by posting its ID, the bill Id, and its amount,
        /// weight and three memo cells. Unlike the imports it sends ID, and it does not re-query
        /// afterwards, so the grid keeps its in-memory values.
        /// </summary>
        public void ModifyBill()
        {
            if (this.Row == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.SelectedItemRequired"));
                return;
            }
            try
            {
                var putData = new
                {
                    ID = Row["ID"],
                    BILL_ID =Id,
                    WAYBILL_NUM = Row["WAYBILL_NUM"],
                    AMOUNT = Row["AMOUNT"],
                    BILL_WEIGHT = Row["BILL_WEIGHT"],
                    MEMO1 = Row["MEMO1"],
                    MEMO2 = Row["MEMO2"],
                    MEMO = Row["MEMO"],
                };
                string postJson = JsonConvert.SerializeObject(putData);
                Result<int?> res = Core.Proxy.DataRequest.Post<int?>("/fm/clientBill/updateBillItem", postJson, 300000, true);
                if (res.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.UpdateSuccess"));
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed") + ":" + res.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed") + ":" + ex.Message);
            }
        }


        /// <summary>
        /// 运算账单错误
        /// </summary>
        public void CheckBill()
        {
            // For each ticked item, asks /order/price to reprice the order at the item's
            // BILL_WEIGHT. It stores the returned fees in the *_OLD columns, their sum in
            // MY_AMOUNT and the gap to AMOUNT in DIFFER_AMOUNT, then sets CHECK_RESULT. If nothing
            // is ticked, nothing happens and no message appears.
            try
            {
                // A lazy query as in Reset; the worker enumerates it again when it runs.
                var dataList2 = this.DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (dataList2 != null && dataList2.Count() > 0)
                {
                    // DoWork runs off the UI thread. The completion toast appears after DoWork
                    // whatever happened inside it.
                    var backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            foreach (DataRow item in dataList2)
                            {
                                var wayBillNum = item["WAYBILL_NUM"].ToString();

                                //补款的不做检查
                                if (IsReplenishment(Core.Proxy.Converter.Convert<int?>(item["ID"])))
                                {
                                    // Replenishment items are only labelled; their fee and
                                    // CHECK_RESULT cells are left untouched. IsReplenishment runs
                                    // one database query per ticked item.
                                    item["MY_AMOUNT"] = "Is a replenishment bill";
                                    continue;
                                }
                                // GetParam reads the order's pricing inputs but substitutes the
                                // billed weight, so the price is recomputed as if the order
                                // weighed what the bill says.
                                string postJson = JsonConvert.SerializeObject(this.GetParam(wayBillNum, Core.Proxy.Converter.Convert<decimal?>(item["BILL_WEIGHT"])));
                                Result<Dictionary<string, object>> res = Core.Proxy.DataRequest.Post<Dictionary<string, object>>("/order/price", postJson, 300000, true);
                                if (res.Status == "success")
                                {
                                    // A null fee becomes 0, so the sum below is never null.
                                    // res.Data is a Dictionary, so a key missing from the response
                                    // throws, and the catch ends the whole loop.
                                    decimal? baseFee = Core.Proxy.Converter.Convert <decimal? > (res.Data["baseFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["baseFee"]);
                                    decimal? checkFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["checkFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["checkFee"]);
                                    decimal? customsFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["customsFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["customsFee"]);
                                    decimal? discount = Core.Proxy.Converter.Convert<decimal?>(res.Data["discount"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["discount"]);
                                    decimal? fuelFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["fuelFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["fuelFee"]);
                                    decimal? insuranceFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["insuranceFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["insuranceFee"]);
                                    decimal? otherFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["otherFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["otherFee"]);
                                    decimal? packFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["packFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["packFee"]);
                                    decimal? pickFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["pickFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["pickFee"]);
                                    decimal? remoteFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["remoteFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["remoteFee"]);
                                    decimal? tariffFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["tariffFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["tariffFee"]);
                                    decimal? nonStandardFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["nonStandardFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["nonStandardFee"]);
                                    decimal? shipFee = Core.Proxy.Converter.Convert<decimal?>(res.Data["shipFee"]) == null ? 0 : Core.Proxy.Converter.Convert<decimal?>(res.Data["shipFee"]);
                                    string baseFeeMemo = Core.Proxy.Converter.Convert<string>(res.Data["baseFeeMemo"]) == null ? "" : Core.Proxy.Converter.Convert<string>(res.Data["baseFeeMemo"]);

                                    // The *_OLD columns came from the select as strings, so the
                                    // values are stored as text. DISCOUNT_OLD was selected as the
                                    // number 0 and receives the decimal itself.
                                    item["INSURANCE_FEE_OLD"] =  insuranceFee.ToString();
                                    item["CUSTOMS_FEE_OLD"] = customsFee.ToString();
                                    item["PICK_FEE_OLD"] = pickFee.ToString();
                                    item["SHIP_FEE_OLD"] = shipFee.ToString();
                                    item["PACK_FEE_OLD"] = packFee.ToString();
                                    item["CHECK_FEE_OLD"] = checkFee.ToString();
                                    item["REMOTE_FEE_OLD"] = remoteFee.ToString();
                                    item["FUEL_FEE_OLD"] = fuelFee.ToString();
                                    item["OTHER_FEE_OLD"] = otherFee.ToString();
                                    item["BASE_FEE_OLD"] = baseFee.ToString();
                                    item["TARIFF_FEE_OLD"] = tariffFee.ToString();
                                    item["NON_STANDARD_FEE_OLD"] = nonStandardFee.ToString();
                                    item["DISCOUNT_OLD"] = discount;
                                    item["BASE_FEE_MEMO_OLD"] = baseFeeMemo.ToString();

                                    // discount is recorded but left out of the sum. For example,
                                    // baseFee 10 and fuelFee 2 with all others 0 give 12.
                                    decimal? calculateAmount = baseFee + checkFee + tariffFee + nonStandardFee
                                        + shipFee + customsFee + insuranceFee + fuelFee
                                        + pickFee + packFee + remoteFee + otherFee;

                                    item["MY_AMOUNT"] = calculateAmount.ToString();
                                    var amount = Core.Proxy.Converter.Convert<decimal?>(item["AMOUNT"]);
                                    // A positive difference means the recomputed price is above
                                    // the billed AMOUNT; a sum of 12 against AMOUNT 15 stores -3.
                                    item["DIFFER_AMOUNT"] = Core.Proxy.Converter.Convert<double?>(calculateAmount - amount).ToString();

                                    // CHECK_RESULT is first set by comparing with the order's
                                    // TOTAL_AMOUNT: 4 when they differ, 1 when they match.
                                    if (calculateAmount != Core.Proxy.Converter.Convert<decimal?>(item["TOTAL_AMOUNT"]))
                                    {
                                        item["CHECK_RESULT"] = 4;
                                    }
                                    else
                                    {
                                        if (calculateAmount == Core.Proxy.Converter.Convert<decimal?>(item["TOTAL_AMOUNT"]))
                                        {
                                            item["CHECK_RESULT"] = 1;
                                        }
                                        else
                                        {
                                            item["CHECK_RESULT"] = 0;
                                        }
                                    }
                                    // A second comparison with the billed AMOUNT overrides that: 3
                                    // when the recomputed sum is higher, 2 when it is lower. With
                                    // sum 12, TOTAL_AMOUNT 12 and AMOUNT 15, the result goes 1
                                    // then 2. If AMOUNT is null, both inner tests are false and
                                    // the first result stays.
                                    if(calculateAmount != Core.Proxy.Converter.Convert<decimal?>(item["AMOUNT"])) {

                                        if (calculateAmount > amount) 
                                        {
                                            item["CHECK_RESULT"] = 3;
                                        }

                                        if (calculateAmount < amount)
                                        {
                                            item["CHECK_RESULT"] = 2;
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed price call leaves CHECK_RESULT as it was and puts
                                    // the server message in MY_AMOUNT.
                                    item["MY_AMOUNT"] = "Faild to Check Bill：" + res.Message;
                                }
                            }
                        }

                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }; backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.RunSuccess"));
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.RunFailed") + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the stored type of one bill item by id through a bound ? parameter and compares it
        /// with BillItemType.ReplenishBill. A null or DBNull type counts as not a replenishment.
        /// </summary>
        private bool IsReplenishment(int? id)
        {
            var param = new List<object>();
            var bill = new Dictionary<string, object>();
            string sql = string.Format("SELECT type FROM t_client_bill_item where id = ? ");
            param.Add(id);
            bill = Core.Proxy.DataRequest.QueryDictionary(sql, param.ToArray(), true);
            if (bill["TYPE"] != null && bill["TYPE"] != System.DBNull.Value)
            {
                //是否补款类账单
                if (Core.Proxy.Converter.Convert<int>(bill["TYPE"]).Equals((int)BillItemType.ReplenishBill))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the ticked rows from the loaded table only. The server is untouched, and the next
        /// Query brings the rows back. ToList takes a snapshot first, so removing rows does not
        /// disturb the enumeration.
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var selectedRows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in selectedRows)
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
        /// The opposite filter: Clone gives a new table with the same schema, each ticked row's
        /// values are copied in, and the result is assigned to DataTable, which raises
        /// PropertyChanged so the grid rebinds. Nothing is sent to the server.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var selectedRows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                dt = DataTable.Clone();
                foreach (var item in selectedRows)
                {
                    // ItemArray copies the values, because a DataRow that belongs to one table
                    // cannot be added to another.
                    dt.Rows.Add(item.ItemArray);
                }
                DataTable = dt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Toggles RrowDetailVisl. Any value other than Collapsed, including an unexpected one,
        /// becomes Collapsed.
        /// </summary>
        public void ChangeRowVisil()
        {
            if (RrowDetailVisl == "Collapsed")
            {
                RrowDetailVisl = "VisibleWhenSelected";
            }
            else
            {
                RrowDetailVisl = "Collapsed";
            }
        }

        //计算运单重量计价参数
        public OrderUpdateParam GetParam(string waybillNum, decimal? billweight)
        {
            
            // Builds the pricing request for one waybill. It looks up the order together with its
            // express model's volumetric settings and service provider, then copies these into an
            // OrderUpdateParam. An empty waybill number shows a prompt and returns null.
            var orderOjb = new OrderUpdateParam();
            var order = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(waybillNum))
            {
                var param = new List<object>();
                // Joins the order to its express model by code, and the express model to its
                // service type and provider. QueryDictionary binds the ? to the waybill number and
                // returns one row keyed by upper-case column names, as read below.
                string strSql = string.Format(
                    @" select o.id,
                                   o.waybill_num,
                                   o.client_id,
                                   o.express_model_code,
                                   o.cargo_type,
                                   o.length,
                                   o.width,
                                   o.height,
                                   o.volume,
                                   o.scale_weight,
                                   o.volumetric_weight,
                                   o.weight,
                                   o.des,
                                   o.insurance_fee,
                                   ot.volumetric_method,
                                   ot.volumetric_ratio,
                                   ot.volumetric_type,
                                   ot.code,
                                   ot.service_provider_id,
                                   o.tariff_fee,
                                   o.check_in_site
                              from t_order o
                              left join (select e.service_type_id,
                                                e.volumetric_method,
                                                e.volumetric_ratio,
                                                e.volumetric_type,
                                                e.code,
                                                st.service_provider_id
                                           from t_express_model e
                                           left join （select s.id service_provider_id, s.name service_provider_name, t.id service_type_id, t.name service_type_name
                                           from t_service_provider s
                                           left join t_service_type t
                                             on s.id = t.service_provider_id）st on
                                          e.service_type_id = st.service_type_id) ot
                                on o.express_model_code = ot.code
                             where o.waybill_num = ? ");
                param.Add(waybillNum);
                order = Core.Proxy.DataRequest.QueryDictionary(strSql, param.ToArray(), true);


            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.ChooseExpressCode"));
                return null;
            }
           

            // Length, width and height are forced to 0, while volume and volumetric weight come
            // from the order.
            orderOjb.id = Core.Proxy.Converter.Convert<int?>(order["ID"]);
            orderOjb.clientId = Core.Proxy.Converter.Convert<int?>(order["CLIENT_ID"]);
            orderOjb.expressModelCode = Core.Proxy.Converter.Convert<string>(order["EXPRESS_MODEL_CODE"]);
            orderOjb.cargoType = Core.Proxy.Converter.Convert<int?>(order["CARGO_TYPE"]);
            orderOjb.serviceProviderId = Core.Proxy.Converter.Convert<int?>(order["SERVICE_PROVIDER_ID"]);
            orderOjb.length = 0;
            orderOjb.width = 0;
            orderOjb.height = 0;
            orderOjb.checkinSite = Core.Proxy.Converter.Convert<string>(order["CHECK_IN_SITE"]);
            orderOjb.volume = Core.Proxy.Converter.Convert<decimal?>(order["VOLUME"]);
            // Both scaleWeight and weight take the billed weight passed in rather than the order's
            // own weight; this is what makes CheckBill price the billed weight.
            orderOjb.scaleWeight = billweight;
            orderOjb.volumetricWeight = Core.Proxy.Converter.Convert<decimal?>(order["VOLUMETRIC_WEIGHT"]);
            orderOjb.weight = billweight;
            orderOjb.tariffFee = Core.Proxy.Converter.Convert<decimal?>(order["TARIFF_FEE"]);
            orderOjb.volumetricWeightRatio = Core.Proxy.Converter.Convert<decimal?>(order["VOLUMETRIC_RATIO"]);
            orderOjb.volumetricWeightType = Core.Proxy.Converter.Convert<decimal?>(order["VOLUMETRIC_TYPE"]);
            orderOjb.volumetricWeightMode = Core.Proxy.Converter.Convert<int?>(order["VOLUMETRIC_METHOD"]);
            orderOjb.des = Core.Proxy.Converter.Convert<string>(order["DES"]);
            orderOjb.insuranceFee = Core.Proxy.Converter.Convert<decimal?>(order["INSURANCE_FEE"]);

            return orderOjb;
        }
    }
}
