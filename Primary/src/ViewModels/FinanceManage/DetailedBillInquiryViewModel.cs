/*
 * Backs a window that shows one client bill and its line items, and lets the user edit, check, add
 * and delete those items. init is the central loader: it selects the bill by Id (or bill id 0 when
 * Id is null), optionally narrows the items to pasted waybill numbers, puts the rows into ItemData
 * and copies bill-level fields from the first row into the header properties. Assigning ItemData
 * also recomputes BillingAmount from the AMOUNT column, so the header total follows every reload.
 * Item actions pick rows through the IsSelected column and post them to the server, then either
 * reload through init or change ItemData in place; Update posts the header fields and closes the
 * dialog on success.
 */
using Core.Proxy;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Primary.Views.WIN;
using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Data.OleDb;

namespace Primary.ViewModels.FinanceManage
{
    internal class DetailedBillInquiryViewModel : NotificationObject
    {
        #region 订阅命令
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand OkCommand { get; private set; }
        /// <summary>
        /// Takes the hosting window as its parameter so that Update can set its DialogResult when
        /// the save succeeds.
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        /// <summary>
        /// 选择客户命令
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }
        /// <summary>
        /// 选择币种命令
        /// </summary>
        public DelegateCommand CurrencyUnitCommand { get; private set; }
        /// <summary>
        /// Also receives the window; CloseWindown sets DialogResult to false, so the caller's
        /// ShowDialog returns false and does not reload.
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// 选择日期命令
        /// </summary>
        public DelegateCommand DateClickCommand { get; private set; }
        /// <summary>
        /// 检查账单运费金额
        /// </summary>
        public DelegateCommand CheckBillCommand { get; private set; }
        /// <summary>
        /// 更新
        /// </summary>
        public DelegateCommand UpdateRowCommand { get; private set; }
        /// <summary>
        /// 展示隐藏datagrid多余列
        /// </summary>
        public DelegateCommand ChangeRrowDetailVisibleCommand { get; private set; }
        /// <summary>
        /// 点击列change方法
        /// </summary>
        public DelegateCommand ChangeRrowClickDetailVisibleCommand { get; private set; }


        /// <summary>
        /// 刷新
        /// </summary>
        public DelegateCommand RefreshCommand { get; private set; }

        #endregion


        /// <summary>
        /// Starts collapsed; this class only stores the value and never changes it.
        /// </summary>
        private Visibility _ModifyVisible = Visibility.Collapsed;
        /// <summary>
        /// 账单修改权限
        /// </summary>
        public Visibility ModifyVisible
        {
            get { return _ModifyVisible; }
            set { _ModifyVisible = value; RaisePropertyChanged("ModifyVisible"); }
        }

        /// <summary>
        /// Free text with one waybill number per line; init reads it to narrow the loaded items.
        /// </summary>
        private string _waybillNumber;
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber { get { return _waybillNumber; } set { _waybillNumber = value; RaisePropertyChanged("WaybillNumber"); } }

        /// <summary>
        /// Key of the bill being shown. init filters on it, Add passes it to the add dialog, and
        /// Update does nothing while it is null or 0.
        /// </summary>
        private long? _id;
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }

        private int? _clientId;
        /// <summary>
        /// 客户ID
        /// </summary>
        public int? ClientId { get { return _clientId; } set { _clientId = value; RaisePropertyChanged("ClientId"); } }

        private string _clientName;
        /// <summary>
        /// 客户名字
        /// </summary>
        public string ClientName { get { return _clientName; } set { _clientName = value; RaisePropertyChanged("ClientName"); } }

        /// <summary>
        /// Set only by the ItemData setter and sent by Update, so it reflects the rows as they were
        /// at the last assignment of ItemData.
        /// </summary>
        private decimal? _billingAmount;
        /// <summary>
        /// 账单金额
        /// </summary>
        public decimal? BillingAmount { get { return _billingAmount; } set { _billingAmount = value; RaisePropertyChanged("BillingAmount"); } }

        private int? _billingStatus;
        /// <summary>
        /// 账单状态
        /// </summary>
        public int? BillingStatus { get { return _billingStatus; } set { _billingStatus = value; RaisePropertyChanged("BillingStatus"); } }

        private DateTime? _deductionDate;
        /// <summary>
        /// 扣款日期  
        /// </summary> 
        public DateTime? DeductionDate { get { return _deductionDate; } set { _deductionDate = value; RaisePropertyChanged("DeductionDate"); } }

        private string _managerName;
        /// <summary>
        /// 客户经理
        /// </summary>
        public string ManagerName { get { return _managerName; } set { _managerName = value; RaisePropertyChanged("ManagerName"); } }

        private string _billNumber;
        /// <summary>
        /// 帐单号
        /// </summary>
        public string BillNumber { get { return _billNumber; } set { _billNumber = value; RaisePropertyChanged("BillNumber"); } }


        private string _deductionInstructions;
        /// <summary>
        /// 扣款说明
        /// </summary>
        public string DeductionInstructions { get { return _deductionInstructions; } set { _deductionInstructions = value; RaisePropertyChanged("DeductionInstructions"); } }

        private string _memo;
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get { return _memo; } set { _memo = value; RaisePropertyChanged("Memo"); } }

        /// <summary>
        /// 备注
        /// </summary>
        public string Memo1 { get { return _Memo1; } set { _Memo1 = value; RaisePropertyChanged("Memo1"); } }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo2 { get { return _Memo2; } set { _Memo2 = value; RaisePropertyChanged("Memo2"); } }
        /// <summary>
        /// Set by init to the row count of the loaded table, which is the number of item rows of
        /// the bill.
        /// </summary>
        private int _quantityOfOrder;
        /// <summary>
        /// 订单数量
        /// </summary>
        public int QuantityOfOrder { get { return _quantityOfOrder; } set { _quantityOfOrder = value; RaisePropertyChanged("QuantityOfOrder"); } }
        private int? _paymentStatus;
        /// <summary>
        /// 付款状态
        /// </summary>
        public int? PaymentStatus { get { return _paymentStatus; } set { _paymentStatus = value; RaisePropertyChanged("PaymentStatus"); } }

        private int? _paymentMethod;
        /// <summary>
        /// 付款方式
        /// </summary>
        public int? PaymentMethod { get { return _paymentMethod; } set { _paymentMethod = value; RaisePropertyChanged("PaymentMethod"); } }

        /// <summary>
        /// 暂沽
        /// </summary>
        public string IsShowC { get { return _isShowC; } set { _isShowC = value; RaisePropertyChanged("IsShowC"); } }

        /// <summary>
        /// init assigns the backing field directly: true when an existing bill is loaded by Id,
        /// false otherwise.
        /// </summary>
        private bool _isReadonly;
        /// <summary>
        /// 只读
        /// </summary>
        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                _isReadonly = value;
                RaisePropertyChanged("IsReadonly");
            }
        }

        private string _Memo1;
        private string _Memo2;
        /// <summary>
        /// Holds the grid rows. init adds the CHECK_RESULT, RowResult and IsSelected columns, which
        /// CheckBill and Delete read and write.
        /// </summary>
        private DataTable _itemData;
        private DataRowView _Row;
        /// <summary>
        /// Holds the text "Collapsed" or "VisibleWhenSelected", which the two toggle methods switch
        /// between; it starts as null.
        /// </summary>
        private string _RrowDetailVisible;
        /// <summary>
        /// 明细数据
        /// </summary>
        public DataTable ItemData
        {
            get { return _itemData; }
            set
            {
                _itemData = value;
                // Sums the AMOUNT column over all rows; the filter "true" keeps every row. For
                // item amounts 10 and 15.5 the result is 25.5. A null table gives a null
                // BillingAmount.
                BillingAmount = _itemData?.Compute("sum(amount)", "true").Convert<decimal?>();
                RaisePropertyChanged("ItemData");
            }
        }

        public DataRowView Row { get { return _Row; } set { _Row = value; RaisePropertyChanged("Row"); } }
        /// <summary>
        /// Bound as a string; the two values used match the names of DataGrid row-details
        /// visibility modes.
        /// </summary>
        public string RrowDetailVisible { get { return _RrowDetailVisible; } set { _RrowDetailVisible = value; RaisePropertyChanged("RrowDetailVisible"); } }

        #region 构造函数
        /// <summary>
        /// Only wires commands; no data is loaded here, so Id and WaybillNumber must be set before
        /// the first Ok or Refresh, which both run init.
        /// </summary>
        public DetailedBillInquiryViewModel()
        {
            OkCommand = new DelegateCommand(Ok);
            UpdateCommand = new DelegateCommand<Window>(Update);
            ClientCommand = new DelegateCommand(Client);
            DateClickCommand = new DelegateCommand(DateClick);
            CheckBillCommand = new DelegateCommand(CheckBill);
            UpdateRowCommand = new DelegateCommand(UpdateRow);
            ChangeRrowDetailVisibleCommand = new DelegateCommand(ChangeRrowDetailVisible);
            ChangeRrowClickDetailVisibleCommand = new DelegateCommand(ChangeRrowClickDetailVisible);
            RefreshCommand = new DelegateCommand(Refresh);
            DeleteCommand = new DelegateCommand(Delete);
            AddCommand = new DelegateCommand(Add);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }
        #endregion


        /// <summary>
        /// Backing field of IsShowC, kept as a visibility name in text form.
        /// </summary>
        private string _isShowC = "Collapsed";
        /// <summary>
        /// 保存方法
        /// </summary>
        private void Ok()
        {
            // Reloads the bill and its items through init rather than posting anything.
            init();
        }


        /// <summary>
        /// 刷新
        /// </summary>
        private void Refresh()
        {
            init();
        }
        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            // Opens the item add dialog for this bill; BillId and ClientId are copied from the
            // current header so the new item is attached to it.
            DetailedBillAddWindow win = new DetailedBillAddWindow();
            DetailedBillAddViewModel userAdd = (win.DataContext as DetailedBillAddViewModel);
            userAdd.BillId = this.Id;
            userAdd.ClientId = this.ClientId;
            var isUpdate = win.ShowDialog();
            if (isUpdate == true)
            {
                // Reloads only when the dialog reports success, so the new row and the recomputed
                // BillingAmount appear.
                init();
            }
        }
        /// <summary>
        /// 展示datagrid是否展开
        /// </summary>
        private void ChangeRrowClickDetailVisible() { RrowDetailVisible = "Collapsed"; }

        /// <summary>
        /// 展示datagrid是否展开
        /// </summary>
        private void ChangeRrowDetailVisible()
        {
            // Because the field starts as null, the first toggle takes the else branch and sets
            // "Collapsed"; the second sets "VisibleWhenSelected".
            if (RrowDetailVisible == "Collapsed")
            {
                RrowDetailVisible = "VisibleWhenSelected";
            }
            else
            {
                RrowDetailVisible = "Collapsed";
            }
        }
        /// <summary>
        /// 更新
        /// </summary>
        private void UpdateRow()
        {
            try
            {
                // Works on the single current row only; the IsSelected check marks are not used
                // here.
                if (this.Row != null)
                {
                    // Reads the item id, the current AMOUNT, every fee column and both memos from
                    // the grid row, converting each value to the type the endpoint receives.
                    var obj = new { id = Row["ID"].Convert<int>(), amount = Row["AMOUNT"].Convert<decimal>(), shipFee = Row["SHIP_FEE"].Convert<decimal>(), insurance = Row["INSURANCE"].Convert<decimal>(), otherFee = Row["OTHER_FEE"].Convert<decimal>(), baseFee = Row["BASE_FEE"].Convert<decimal>(), pickFee = Row["PICK_FEE"].Convert<decimal>(), packFee = Row["PACK_FEE"].Convert<decimal>(), checkFee = Row["CHECK_FEE"].Convert<decimal>(), remoteFee = Row["REMOTE_FEE"].Convert<decimal>(), tariffFee = Row["TARIFF_FEE"].Convert<decimal>(), nonStandardFee = Row["NON_STANDARD_FEE"].Convert<decimal>(), fuelFee = Row["FUEL_FEE"].Convert<decimal>(), memo1 = Row["MEMO1"].Convert<string>(), memo2 = Row["MEMO2"].Convert<string>() };
                    var obs = ObjectToJson.ToJson(obj);
                    // The amount sent is the row's AMOUNT before the recomputation below.
                    Result<string> res = DataRequest.Post<string>("/fm/clientBill/updateBillItem", obs);
                    if (res.Status == "success")
                    {
                        // Recomputes AMOUNT locally as the sum of the same eleven fees that the
                        // SQL in init adds up, so the grid matches a reload. For example ship 20,
                        // insurance 1 and fuel 2 with the rest 0 give 23. BillingAmount is
                        // recomputed only when ItemData is assigned, so this edit does not change
                        // it until the next init.
                        Row["AMOUNT"] = obj.shipFee + obj.insurance + obj.otherFee + obj.baseFee + obj.pickFee + obj.packFee + obj.checkFee + obj.remoteFee + obj.tariffFee + obj.nonStandardFee + obj.fuelFee;
                        MessageUtils.SaveSuccess();
                    }
                    else
                    {
                        MessageUtils.SaveFailed(EH.Parse(res.Message));
                    }
                    

                }

            }
            catch (Exception ex)
            {
                // Logs the exception and rethrows it to the command's caller instead of showing a
                // message.
                System.Console.WriteLine(ex);
                throw;
            }
            
        }
        /// <summary>
        /// 检查运费金额
        /// </summary>
        private void CheckBill()
        {
            string errStr = "";

            try
            {
                // Deferred query over the rows whose IsSelected cell parses as true; it is
                // evaluated again by Count and by the loop in the worker.
                var dataList = ItemData?.AsEnumerable().Where(
                            i => Boolean.Parse(i["IsSelected"].ToString())
                        );
                // With no selected rows nothing runs and no message is shown.
                if (dataList != null && dataList.Count() > 0)
                {
                    // The pricing calls run on a worker thread; errStr is shared with the
                    // completion handler, which reads it after the loop ends.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {

                            // Each selected item is checked on its own; a row result is written
                            // per item and problems are appended to errStr, one line per waybill.
                            foreach (DataRow item in dataList)
                            {
                                var waybillNum = item["WAYBILL_NUM"].ToString();
                                #region 
                                // Items whose stored type is 2 are marked and skipped without
                                // calling the pricing service.
                                if (IsReplenishment(item["ID"].Convert<int?>()))
                                {
                                    item["RowResult"] = "Is a replenishment bill";
                                    errStr += string.Format(" {0} {1} \r\n ", waybillNum, item["RowResult"]);
                                    continue;
                                }
                                // Sends one waybill number per request under the key
                                // waybillNumList.
                                var obs = ObjectToJson.ToJson(new { waybillNumList = waybillNum });
                                Result<Dictionary<string, object>> res = DataRequest.Post<Dictionary<string, object>>("/wlms/sendout/price", obs);
                                // Null when the AMOUNT cell converts to null; that case is handled
                                // in the outer else branch below.
                                decimal? billAmount = item["AMOUNT"].Convert<decimal?>();
                                if (res.Status == "success")
                                {
                                    // Each fee missing or converting to null from the response
                                    // counts as 0.
                                    var remoteFee = res.Data["remoteFee"].Convert<decimal?>() ?? 0;
                                    var insuranceFee = res.Data["insuranceFee"].Convert<decimal?>() ?? 0;
                                    var nonStandardFee = res.Data["nonStandardFee"].Convert<decimal?>() ?? 0;
                                    var otherFee = res.Data["otherFee"].Convert<decimal?>() ?? 0;
                                    var discount = res.Data["discount"].Convert<decimal?>() ?? 0;
                                    var shipFee = res.Data["shipFee"].Convert<decimal?>() ?? 0;
                                    var pickFee = res.Data["pickFee"].Convert<decimal?>() ?? 0;
                                    // The expected charge is the sum of six fees: remote,
                                    // insurance, non-standard, other, ship and pick.
                                    var totalChargedAmount = remoteFee + insuranceFee + nonStandardFee + otherFee + shipFee + pickFee;
                                    // The expected total is shown in the row whatever the
                                    // comparison result.
                                    item["RowResult"] = totalChargedAmount.ToString();//返回信息
                                    if (billAmount != null)
                                    {
                                        if (totalChargedAmount != null)
                                        {
                                            // Result codes set below: 1 means amounts match, 2
                                            // means the bill is higher, 3 means lower, zero or
                                            // missing. For example AMOUNT 25 against ship 20 plus
                                            // remote 5 gives 1; AMOUNT 30 gives 2; AMOUNT 20 gives
                                            // 3.
                                            if (billAmount.Equals(totalChargedAmount))
                                            {
                                                item["CHECK_RESULT"] = 1;//正确
                                                // A match at zero is still reported: a bill of 0
                                                // against an expected 0 gets code 3 and an
                                                // amount-is-zero message.
                                                if (billAmount.Equals(0m))
                                                {
                                                    item["CHECK_RESULT"] = 3;
                                                    errStr += " " + waybillNum + ":" + Language.Get("Lang.AmountIsZero") + " \r\n ";
                                                }
                                            }
                                            else if (billAmount > totalChargedAmount)
                                            {
                                                // Bill amount above the expected total is reported
                                                // as overcharged.
                                                item["CHECK_RESULT"] = 2;//错误
                                                errStr += " " + waybillNum + ":" + Language.Get("Lang.Overcharged") + " \r\n ";
                                            }
                                            else
                                            {
                                                // Bill amount below the expected total is reported
                                                // as undercharged.
                                                item["CHECK_RESULT"] = 3;//错误
                                                errStr += " " + waybillNum + ":" + Language.Get("Lang.LessMoney") + " \r\n ";
                                            }
                                        }
                                        else
                                        {
                                            // Code 3 with an amount-is-zero message for this
                                            // comparison result.
                                            item["CHECK_RESULT"] = 3;//错误
                                            errStr += " " + waybillNum + ":" + Language.Get("Lang.AmountIsZero") + " \r\n ";
                                        }

                                    }
                                    else
                                    {
                                        // When the item has no amount, both branches give code 3;
                                        // only the message differs.
                                        if (totalChargedAmount != null)
                                        {
                                            item["CHECK_RESULT"] = 3;//错误
                                            errStr += " " + waybillNum + ":" + Language.Get("Lang.LessMoney") + " \r\n ";
                                        }
                                        else
                                        {
                                            item["CHECK_RESULT"] = 3;//错误
                                            errStr += " " + waybillNum + ":" + Language.Get("Lang.AmountIsZero") + " \r\n ";
                                        }

                                    }

                                }
                                else
                                {
                                    // A failed pricing call leaves CHECK_RESULT unchanged and puts
                                    // the failure text plus the server message in RowResult.
                                    item["RowResult"] = Language.Get("Lang.FailedCheckBill") + res.Message;
                                    errStr += string.Format(" {0} {1} \r\n ", waybillNum, item["RowResult"]);
                                    continue;
                                }
                                #endregion
                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception stops the loop, so the remaining selected rows keep
                            // their earlier results.
                            errStr += "  " + ex.Message + " \r\n ";
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        // Success is shown only when no item added any text to errStr; otherwise
                        // the collected lines are shown together.
                        if (string.IsNullOrEmpty(errStr))
                        {
                            MessageUtils.ShowText(Language.Get("Lang.SuccessCheckBill"));
                        }
                        else
                        {
                            MessageUtils.ShowText(Language.Get("Lang.FailedCheckBill"), errStr, true);
                        }
                    };
                    backgroundWorker.RunWorkerAsync();

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.RunFailed") + ":" + ex.Message);
            }
        }

        /// <summary>
        /// 是否是补款账单
        /// </summary>
        /// <param name="id">明细ID</param>
        /// <returns></returns>
        private bool IsReplenishment(int?id)
        {
            // Reads the type of a single bill item by its id as a parameterized query.
            var prms = new List<object>();

            var ret = new Dictionary<String, Object>();
            var sql = string.Format("select type from t_client_bill_item where id = ? ");
            prms.Add(id);
            ret = DataRequest.QueryDictionary(sql, prms.ToArray());

            // A null or database-null type is treated as not a replenishment.
            if (ret["TYPE"] != null && ret["TYPE"] != DBNull.Value)
            {
                // Type 2 is the value treated as a replenishment item.
                if (ret["TYPE"].Convert<int>().Equals(2))
                {
                    return true;
                }
            }
            return false;
        }

        public void Delete()
        {
            try
            {
                // Collects the ID text of every row whose IsSelected cell parses as true.
                var dataList = ItemData.AsEnumerable().Where(
                            i => Boolean.Parse(i["IsSelected"].ToString())
                        ).Select(
                            i => i["ID"].ToString()
                        ).ToList();

                if (dataList.Count > 0)
                {
                    // Asks for confirmation; Cancel leaves both the server and the grid unchanged.
                    if (System.Windows.MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Bill"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {

                        List<object> list = new List<object>();
                        foreach (string s in dataList)
                        {
                            // Each id is sent as an object with a single "id" key, parsed to long
                            // from the ID cell text.
                            var item = new Dictionary<string, long>();
                            item.Add("id", long.Parse(s.ToString()));
                            list.Add(item);
                        }
                        try
                        {
                            var obs = Newtonsoft.Json.JsonConvert.SerializeObject(list);
                            // All selected items are deleted in one request.
                            Result<int?> res = DataRequest.Post<int?>("/fm/clientBill/deleteBillItem", obs);
                            if (res.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Removes the deleted rows from the table instead of reloading;
                                // ToList is taken first because removing rows while enumerating
                                // the table would fail. The rows are removed through Rows, so
                                // BillingAmount is not recomputed until the next init.
                                this.ItemData.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList().ForEach(r => this.ItemData.Rows.Remove(r));//刷新

                            }
                            else
                            {
                                System.Windows.MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }
                        }
                        catch (Exception s)
                        {
                            System.Windows.MessageBox.Show(s.Message);
                            return;
                        }


                    }
                }
                else
                {
                    // Shown when no row is checked; the request is not sent.
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        public void init()
        {
            // Builds the filter: a known Id selects that bill, a null Id selects bill id 0.
            var where = "";
            if (this.Id != null)
            {
                // An existing bill is opened in read-only mode.
                _isReadonly = true;

                where += string.Format(" AND CB.ID ={0}", Id);
            }
            else
            {
                _isReadonly = false;
                where += string.Format(" AND CB.id=0");
                // A new bill starts with today's date as the deduction date.
                DeductionDate = DateTime.Now;
            }

            List<string> waybillNumberList = new List<string>();

            if (!string.IsNullOrWhiteSpace(this.WaybillNumber))
            {

                // Splits on CRLF, the line break a multi-line WPF text box produces; blank lines
                // are skipped and each number is trimmed.
                var orderList = System.Text.RegularExpressions.Regex.Split(WaybillNumber, "\r\n", RegexOptions.IgnoreCase);
                foreach (var so in orderList)
                {
                    if (!so.ToString().Trim().Equals(""))
                    {
                        var s = so.ToString().Trim();
                        waybillNumberList.Add(s);
                    }
                }
                where += string.Format("  and ({0}) ", SqlUtils.getOracleSQLIn(waybillNumberList, " CBI.WAYBILL_NUM "));
            }


            // The bill is left-joined to its items, client, outgoing order and express model. The
            // amount column adds the eleven fee columns with nulls taken as 0, so an item with
            // ship fee 10 and every other fee null has amount 10. A bill with no items still
            // yields one row with null item columns unless the waybill filter removes it.
            var sql = string.Format(@"
                                          select o.create_date,
                                                 o.OUT_DATE,
                                                   o.status ostatus,
                                                   cbi.id,
                                                   cbi.waybill_num,
                                                   cbi.transfer_num,
                                                   cbi.weight,
                                                   (select d.name from t_des d where d.code = cbi.des) des,
                                                   cbi.payment_method,
                                                   c.manager_name,
                                                   cbi.ship_fee,
                                                   cbi.insurance,
                                                   cbi.other_fee,
                                                   cbi.base_fee,
                                                   cbi.pick_fee,
                                                   cbi.pack_fee,
                                                   cbi.check_fee,
                                                   cbi.remote_fee,
                                                   cbi.tariff_fee,
                                                   cbi.non_standard_fee,
                                                   cbi.fuel_fee,
                                                   decode(cbi.ship_fee, null, 0, cbi.ship_fee) +
                                                   decode(cbi.insurance, null, 0, cbi.insurance) +
                                                   decode(cbi.other_fee, null, 0, cbi.other_fee) +
                                                   decode(cbi.base_fee, null, 0, cbi.base_fee) +
                                                   decode(cbi.pick_fee, null, 0, cbi.pick_fee) +
                                                   decode(cbi.pack_fee, null, 0, cbi.pack_fee) +
                                                   decode(cbi.check_fee, null, 0, cbi.check_fee) +
                                                   decode(cbi.remote_fee, null, 0, cbi.remote_fee) +
                                                   decode(cbi.tariff_fee, null, 0, cbi.tariff_fee) +
                                                   decode(cbi.non_standard_fee, null, 0, cbi.non_standard_fee) +
                                                   decode(cbi.fuel_fee, null, 0, cbi.fuel_fee) amount,
                                                   cbi.status,
                                                   cbi.memo,
                                                   cbi.memo1,
                                                   cbi.memo2,
                                                   cb.id as bill_id,
                                                   cb.bill_date,
                                                   cb.bill_num,
                                                   o.amount orderamount,
                                                   o.model_code,
                                                   o.discount,
                                                   m.name,
                                                   cb.payment_status,
                                                   cb.memo as bill_memo,
                                                   cb.create_user,
                                                   cb.status as bill_status,
                                                   c.name as client_name
                                              from t_client_bill cb
                                              left join t_client_bill_item cbi
                                                on cb.id = cbi.bill_id
                                              left join t_client c
                                                on c.id = cb.client_id
                                              left join t_sendout_order o
                                                on o.waybill_num = cbi.waybill_num
                                              left join t_express_model m
                                                on o.model_code = m.code
                                             WHERE 1 = 1 {0}", where);
            // The three extra columns are passed with the query for the check result, the row
            // message and the selection box.
            ItemData = DataRequest.Query(sql, new DataColumn[]{
                DataColumnUtils.CHECK_RESULT,
                DataColumnUtils.RowResult,
                DataColumnUtils.IsSelectedDefaultFalse
            });
            // Header fields are taken from the first row; the bill and client columns are the same
            // on every row of one bill.
            if (ItemData != null && ItemData.Rows.Count > 0)
            {
                QuantityOfOrder = ItemData.Rows.Count;
                var dr = ItemData.Rows[0];
                ClientName = (dr["CLIENT_NAME"] == null ? "" : dr["CLIENT_NAME"]).Convert<string>();
                DeductionDate = (dr["BILL_DATE"] == null ? null : dr["BILL_DATE"]).Convert<DateTime?>();
                BillNumber = (dr["BILL_NUM"] == null ? "" : dr["BILL_NUM"]).Convert<string>();
                // BILL_ID comes from the bill row, so Id is reassigned to the bill that was
                // loaded.
                Id = (dr["BILL_ID"] == null ? (long?)0 : dr["BILL_ID"]).Convert<long?>();
                BillingStatus = (dr["BILL_STATUS"] == null ? null : dr["BILL_STATUS"]).Convert<int?>();

                // Payment method and the three memo fields come from the first item row's columns,
                // not from the bill's own BILL_MEMO.
                PaymentMethod = (dr["PAYMENT_METHOD"] == null ? "" : dr["PAYMENT_METHOD"]).Convert<int?>();
                PaymentStatus = (dr["PAYMENT_STATUS"] == null ? "" : dr["PAYMENT_STATUS"]).Convert<int?>();
                Memo = (dr["MEMO"] == null ? "" : dr["MEMO"]).Convert<string>();
                Memo1 = (dr["MEMO1"] == null ? "" : dr["MEMO1"]).Convert<string>();
                Memo2 = (dr["MEMO2"] == null ? "" : dr["MEMO2"]).Convert<string>();
                ManagerName = (dr["MANAGER_NAME"] == null ? "" : dr["MANAGER_NAME"]).Convert<string>();

            }
            else
            {
                // Fallback when the item query returned no rows: the bill header is read alone,
                // without the waybill filter.
                sql = string.Format(@"
                                          SELECT
                                            CB.ID AS BILL_ID,
                                            CB.BILL_DATE,
                                            CB.BILL_NUM,
                                            --CB.BILL_AMOUNT,
                                            CB.PAYMENT_STATUS,
                                            CB.MEMO AS BILL_MEMO,
                                            CB.CREATE_USER,
                                            CB.STATUS AS BILL_STATUS,
                                            C.NAME AS CLIENT_NAME,
                                            C.MANAGER_NAME
                                            FROM T_CLIENT_BILL CB
                                            LEFT JOIN T_CLIENT C
                                            ON C.ID = CB.CLIENT_ID
                                                WHERE 1=1  AND CB.ID = {0}", Id);
                ItemData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                // The header is filled from this query only when ClientName is still empty, so
                // values already shown are kept.
                if (ItemData != null && ItemData.Rows.Count > 0 && string.IsNullOrEmpty(ClientName))
                {
                    QuantityOfOrder = ItemData.Rows.Count;
                    var dr = ItemData.Rows[0];
                    ClientName = (dr["CLIENT_NAME"] == null ? "" : dr["CLIENT_NAME"]).Convert<string>();
                    DeductionDate = (dr["BILL_DATE"] == null ? null : dr["BILL_DATE"]).Convert<DateTime?>();
                    BillNumber = (dr["BILL_NUM"] == null ? "" : dr["BILL_NUM"]).Convert<string>();
                    Id = (dr["BILL_ID"] == null ? (long?)0 : dr["BILL_ID"]).Convert<long?>();
                    BillingStatus = (dr["BILL_STATUS"] == null ? null : dr["BILL_STATUS"]).Convert<int?>();
                    PaymentStatus = (dr["PAYMENT_STATUS"] == null ? "" : dr["PAYMENT_STATUS"]).Convert<int?>();
                    Memo = (dr["MEMO"] == null ? "" : dr["MEMO"]).Convert<string>();
                    ManagerName = (dr["MANAGER_NAME"] == null ? "" : dr["MANAGER_NAME"]).Convert<string>();
                }


            }



        }

        /// <summary>
        /// 选择日期
        /// </summary>
        public void DateClick()
        {
            // Sets the deduction date to the current date and time.
            DeductionDate = DateTime.Now;
        }

        /// <summary>
        /// 选择客户
        /// </summary>
        public void Client()
        {
            try
            {
                // Modal client picker; ClientId and ClientName are changed only when it returns
                // true.
                ClientSelectWindow win = new ClientSelectWindow();
                var show = win.ShowDialog();
                if (show == true)
                {
                    ClientId = win.ClientId;
                    ClientName = win.ClientName;
                    #region 查找客户
                    var wheres = "";
                    if (ClientId == null)
                    {
                        wheres += string.Format("AND C.ID=null");
                    }
                    else
                    {
                        wheres += string.Format("AND C.ID={0}", ClientId);
                    }
                    // Computes the client's balance as confirmed receipts minus confirmed payments
                    // (status 1 in both), but only MANAGER_NAME is read from the result.
                    var sql = string.Format(@"
                                                SELECT C.ID AS CLIENTID,
                                                        C.MANAGER_NAME AS MANAGER_NAME,
                                                        NVL(TR.RECEIPT_AMOUNT, 0) - NVL(TP.PAYMENT_AMOUNT, 0) BALANCE

                                                    FROM T_CLIENT C
                                                    LEFT JOIN (SELECT R.CLIENT_ID, SUM(AMOUNT) RECEIPT_AMOUNT
                                                                FROM T_RECEIPT R
                                                                WHERE R.STATUS = 1
                                                                GROUP BY R.CLIENT_ID) TR
                                                    ON TR.CLIENT_ID = C.ID
                                                    LEFT JOIN (SELECT P.CLIENT_ID, SUM(AMOUNT) PAYMENT_AMOUNT
                                                                FROM T_CLIENT_PAYMENT P
                                                                WHERE P.STATUS = 1
                                                                GROUP BY P.CLIENT_ID) TP
                                                    ON TP.CLIENT_ID = C.ID
                                                    WHERE 1=1
                                                    {0}
                                                    ", wheres);

                    // A null result leaves ManagerName unchanged.
                    var client = DataRequest.QueryDictionary(sql);
                    if (client != null)
                    {
                        ManagerName = client["MANAGER_NAME"].Convert<string>();
                    }
                    #endregion
                }


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
        }

        public void Update(Window win)
        {
            try
            {
                // A bill that was never loaded or saved has no Id to update, so nothing is sent
                // and no message is shown.
                if (Id == null || Id == 0)
                {
                    return;
                }


                // Sends the header fields; BillingAmount is the total computed when ItemData was
                // last assigned.
                var obs = Newtonsoft.Json.JsonConvert.SerializeObject(new { id=Id,billingAmount=BillingAmount,billingStatus=BillingStatus,paymentStatus=PaymentStatus, memo=Memo, memo1=Memo1, memo2=Memo2 });
                Result<int?> res = DataRequest.Post<int?>("/fm/ClientBill/update", obs);

                if (res.Status == "success")
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window shown with ShowDialog closes it and returns
                    // true to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + EH.Parse(res.Message));
                }



            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
        }

        public void CloseWindown(Window win)
        {
            // Closes the dialog with a false result so the caller does not reload.
            win.DialogResult = false;
        }


    }
}
