/*
 * Edits the receivable payment entries of one bill. Data holds the receivable rows plus one added
 * row for the main wallet, while PayMethod, Money, Instructions and RemainAmountText hold the
 * entry being edited. Query loads the rows for BillId. For each pay type it finds the client's
 * balance with a payment-account SQL lookup followed by a post to /fm/findPayAccount, then appends
 * a default row whose amount is AmountReceivable minus the loaded total. Meun carries out Save,
 * Modify, Delete and Clear by posting JSON and re-running Query after success. BillId, ClientId,
 * AmountReceivable, BillType and BillStatus must be set before Query, and Data must be cleared
 * first because Query only appends.
 */
using System.Collections.Generic;
using System.Data;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using Primary.Utils;
using System.Windows;
using System.Linq;

namespace Primary.ViewModels.FM
{
    class ReceivableViewModel : NotificationObject
    {
        #region 
        #region   
        /// <summary>
        /// 自动生成
        /// </summary>
        public DelegateCommand AutomaticGenerationCommand { get; private set; }

        /// <summary>
        /// 付款方式变更
        /// </summary>
        public DelegateCommand PayMethodChangeCommand { get; private set; }

        /// <summary>
        /// 选择更改
        /// </summary>
        public DelegateCommand SelectionChangeCommand { get; private set; }

        /// <summary>
        /// 查询余额
        /// </summary>
        public DelegateCommand FindRemainAmountCommand { get; private set; }

        //导航查询命令
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// Passes the operation name to Meun, which acts on "Save", "Modify", "Delete" or "Clear".
        /// </summary>
        public DelegateCommand<string> MeunCommand { get; private set; }
        #endregion

        #region   
        /// <summary>
        /// The grid's selected row; SelectionChanged copies its values into the form fields and
        /// Modify takes the ID from it.
        /// </summary>
        private DataRowView _row;
        private DataTable _data;
        /// <summary>
        /// FindRemainAmount and Query handle the pay type codes 0, 1 and 2; any other value leaves
        /// the balance as it is.
        /// </summary>
        private int? _payMethod;
        /// <summary>
        /// Kept as text and converted to decimal? only when Save or Modify builds its payload.
        /// </summary>
        private string _money;
        private string _instructions;
        private string _remainAmountText;
        private int _billId;
        private string _billType;
        private string _billStatus;
        private int _clientId;
        /// <summary>
        /// Query assigns it twice: first the bill's remaining amount, then the fetched main-wallet
        /// balance. That final balance is what Save, Modify, Delete and Clear put back into
        /// RemainAmountText.
        /// </summary>
        private Decimal? _mainWallet;
        /// <summary>
        /// Total due on the bill; Query subtracts the sum of the loaded amounts from it, and a null
        /// value makes that result null.
        /// </summary>
        private Decimal? _amountReceivable;
        #endregion

        #region   
        /// <summary>
        /// 选中行
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                base.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// 费用信息
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                base.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// 付款方式
        /// </summary>
        public int? PayMethod
        {
            get { return _payMethod; }
            set
            {
                _payMethod = value;
                base.RaisePropertyChanged("PayMethod");
            }
        }

        /// <summary>
        /// 金额
        /// </summary>
        public string Money
        {
            get { return _money; }
            set
            {
                _money = value;
                base.RaisePropertyChanged("Money");
            }
        }

        /// <summary>
        /// 说明
        /// </summary>
        public string Instructions
        {
            get { return _instructions; }
            set
            {
                _instructions = value;
                base.RaisePropertyChanged("Instructions");
            }
        }

        /// <summary>
        /// 余额
        /// </summary>
        public string RemainAmountText
        {
            get { return _remainAmountText; }
            set
            {
                _remainAmountText = value;
                base.RaisePropertyChanged("RemainAmountText");
            }
        }

        /// <summary>
        /// 账单ID
        /// </summary>
        public int BillId
        {
            get { return _billId; }
            set
            {
                _billId = value;
                base.RaisePropertyChanged("BillId");
            }
        }

        /// <summary>
        /// 账单类型
        /// </summary>
        public string BillType
        {
            get { return _billType; }
            set
            {
                _billType = value;
                base.RaisePropertyChanged("BillType");
            }
        }

        /// <summary>
        /// 账单状态
        /// </summary>
        public string BillStatus
        {
            get { return _billStatus; }
            set
            {
                _billStatus = value;
                base.RaisePropertyChanged("BillStatus");
            }
        }



        /// <summary>
        /// 客户ID
        /// </summary>
        public int ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                base.RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// 主钱包
        /// </summary>
        public Decimal? MainWallet
        {
            get { return _mainWallet; }
            set
            {
                _mainWallet = value;
                base.RaisePropertyChanged("MainWallet");
            }
        }

        /// <summary>
        /// 应收金额
        /// </summary>
        public Decimal? AmountReceivable
        {
            get { return _amountReceivable; }
            set
            {
                _amountReceivable = value;
                base.RaisePropertyChanged("AmountReceivable");
            }
        }
        #endregion



        #endregion

        #region   
        /// <summary>
        /// Builds Data's schema before anything else, so the NewRow calls in Query produce rows
        /// with these six columns.
        /// </summary>
        public ReceivableViewModel()
        {
            MeunCommand = new DelegateCommand<string>(Meun);
            Data = new DataTable();
            Data.Columns.Add("ID", typeof(Int32));
            Data.Columns.Add("PAY_TYPE", typeof(Int32));
            Data.Columns.Add("AMOUNT", typeof(string));
            Data.Columns.Add("DESCRIPTION", typeof(string));
            Data.Columns.Add("REMAINAMOUNT", typeof(decimal));
            Data.Columns.Add("IsSelected", typeof(Boolean));
            // Clears before querying because Query appends rows to Data rather than replacing
            // them.
            QueryCommand = new DelegateCommand(() => { this.Data.Clear(); this.Query(); });
            FindRemainAmountCommand = new DelegateCommand(this.FindRemainAmount);
            SelectionChangeCommand = new DelegateCommand(this.SelectionChanged);
            PayMethodChangeCommand = new DelegateCommand(this.PayMethodChange);
            AutomaticGenerationCommand = new DelegateCommand(this.AutomaticGeneration);
        }
        #endregion

        #region   

        /// <summary>
        /// 自动生成
        /// </summary>
        public void AutomaticGeneration()
        {
            try
            {

                // The server receives an array holding one object, e.g. [{"id":42}] for BillId 42.
                List<dynamic> paramList = new List<dynamic>();
                var billIdData = new { id = BillId };
                paramList.Add(billIdData);
                string param = JsonConvert.SerializeObject(paramList);
                var resutlt =  DataRequest.Post<int?>("/fm/clientBill/generateReceivable", param, 300000);
                if (resutlt.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.Success"));
                    // The table is emptied before Query, because Query appends the fresh rows.
                    this.Data.Clear();
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.Failed") + " " + resutlt.Message);
                }
            }
            catch (Exception ex)
            {

                // Shows the full exception text, including the stack trace, after the localized
                // failure message.
                MessageBox.Show(Language.Get("Lang.GenerationFailure") + ex.ToString());
            }
        }


        /// <summary>
        /// 付款方式变更
        /// </summary>
        public void PayMethodChange()
        {
            // Only repeats the balance lookup, so the shown balance follows the newly chosen pay
            // type.
            FindRemainAmount();
        }

        /// <summary>
        /// 选择更改
        /// </summary>
        public void SelectionChanged()
        {
            // No selected row means nothing to copy; the form fields keep their current values.
            if (Row == null)
            {

                return;
            }

            PayMethod = Converter.Convert<int?>(Row["PAY_TYPE"]);
            Money = Row["AMOUNT"].ToString();
            Instructions = Row["DESCRIPTION"].ToString();
            RemainAmountText = Row["REMAINAMOUNT"].ToString();

        }

        /// <summary>
        /// 查询余额	
        /// </summary>
        public void FindRemainAmount()
        {
            // Separate checks per code. 0 looks up the payment account whose bill_type is null, 1
            // looks up the one with bill type "1103", and 2 sets a zero balance.
            if (PayMethod == 0)
            {///现金钱包-主钱包
                RemainAmount(null);
            }
            if (PayMethod == 1)
            {///现金钱包-副钱包
                RemainAmount("1103");
            }
            if (PayMethod == 2)
            {///在线支付（未开通）
                if (Row != null)
                {
                    // Only pay type 2 writes back into the selected row; codes 0 and 1 update
                    // RemainAmountText alone.
                    Row["REMAINAMOUNT"] = Converter.Convert<decimal>(0);
                }
                RemainAmountText = "0";
            }
        }

        /// <summary>
        /// Returns the balance used for a row's REMAINAMOUNT in Query. A SQL query finds the
        /// client's pay account for the given bill type (null means bill_type is null), then the
        /// client ID and that account are posted to /fm/findPayAccount. It returns 0 when the query
        /// result is null or the post does not report success.
        /// </summary>
        public decimal GetRemainAmount(string type)
        {

            string sql = null;
            if (type == null)
            {
                sql =
                  string.Format(@"select cp.pay_account
                                             from t_client_payment cp
                                             where cp.client_id = {0}
                                             and cp.bill_type is null", ClientId);
            }
            else
            {
                sql = string.Format(@"select cp.pay_account
                                             from t_client_payment cp
                                             where cp.client_id = {0}
                                             and cp.bill_type ='{1}'", ClientId, type);
            }
            DataTable dt = DataRequest.Query(sql, true);
            string data = null;
            if (dt != null)
            {
                // When several payment rows match, only the last row's PAY_ACCOUNT is kept; with
                // no rows the account stays null and is still posted.
                foreach (DataRow row in dt.Rows)
                {
                    data = row["PAY_ACCOUNT"].ToString();
                }


                // Both values go as strings, e.g. {"clientId":"15","payAccount":"..."}.
                var paramList = new Dictionary<string, string>();
                paramList.Add("clientId", ClientId.ToString());
                paramList.Add("payAccount", data);
                string param = JsonConvert.SerializeObject(paramList);
                var resutlt = DataRequest.Post<string>("/fm/findPayAccount", param, 300000);
                if (resutlt.Status == "success")
                {
                    return Converter.Convert<decimal>(resutlt.Data.ToString());
                }
            }
            return 0;

        }
        /// <summary>
        /// Same two-step lookup as GetRemainAmount, but the result is written to RemainAmountText
        /// instead of being returned. When no payment row matches or the post fails, the text is
        /// set to null.
        /// </summary>
        public void RemainAmount(string type)
        {

            string sql = null;
            string data = null;
            if (type == null)
            {
                sql =
                  string.Format(@"select cp.pay_account
                                             from t_client_payment cp
                                             where cp.client_id = {0}
                                             and cp.bill_type is null", ClientId);
            }
            else
            {
                sql = string.Format(@"select cp.pay_account
                                             from t_client_payment cp
                                             where cp.client_id = {0}
                                             and cp.bill_type ='{1}'", ClientId, type);
            }
            DataTable dt = DataRequest.Query(sql, true);
            string account = null;
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    account = row["PAY_ACCOUNT"].ToString();
                }


                var paramList = new Dictionary<string, string>();
                paramList.Add("clientId", ClientId.ToString());
                paramList.Add("payAccount", account);
                string param = JsonConvert.SerializeObject(paramList);
                var resutlt = DataRequest.Post<string>("/fm/findPayAccount", param, 300000);
                if (resutlt.Status == "success")
                {
                    data = resutlt.Data.ToString();
                }
            }
            RemainAmountText = data;
        }


        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Running total of the loaded AMOUNT values; it is a decimal?, so a null conversion
            // makes the whole sum null.
            decimal? count = 0;
            // Only four columns are read from the database; REMAINAMOUNT is filled in on the
            // client for each row.
            string sql = string.Format(@"SELECT t.id, t.pay_type, t.amount, t.description
                                         FROM t_client_bill_receivable t
                                         where t.bill_id = '{0}'
                                         ", BillId);

            // Each loaded row is copied into Data's own schema, so the table keeps its
            // REMAINAMOUNT and IsSelected columns.
            DataTable dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            foreach (DataRow row in dt.Rows)
            {
                DataRow newRow = this.Data.NewRow();
                newRow["ID"] = Converter.Convert<int>(row["ID"]);
                count = count + Converter.Convert<decimal?>(row["AMOUNT"]);
                newRow["PAY_TYPE"] = Converter.Convert<int?>(row["PAY_TYPE"]);
                newRow["AMOUNT"] = Converter.Convert<string>(row["AMOUNT"]);
                newRow["DESCRIPTION"] = Converter.Convert<string>(row["DESCRIPTION"]);
                // Each row with pay type 0 or 1 triggers its own SQL lookup and post, so N such
                // rows cost N balance lookups.
                if (Converter.Convert<int>(newRow["PAY_TYPE"]) == 0)
                {///现金钱包-主钱包
                    newRow["REMAINAMOUNT"] = GetRemainAmount(null);
                }
                if (Converter.Convert<int>(newRow["PAY_TYPE"]) == 1)
                {///现金钱包-副钱包
                    newRow["REMAINAMOUNT"] = GetRemainAmount(Converter.Convert<string>("1103"));
                }
                if (Converter.Convert<int>(newRow["PAY_TYPE"]) == 2)
                {///在线支付（未开通）
                    newRow["REMAINAMOUNT"] = 0;
                }
                this.Data.Rows.Add(newRow);
            }

            //添加默认数据
            DataRow defaultRow = this.Data.NewRow();
            // The added main-wallet row gets pay type 0 and no ID, and Modify and Delete use that
            // missing ID to refuse working on it.
            defaultRow["PAY_TYPE"] = 0;
            // Remaining amount on the bill, e.g. 500 due with loaded rows of 120 and 80 gives 300,
            // which becomes this row's AMOUNT.
            MainWallet = (AmountReceivable - count);
            defaultRow["AMOUNT"] = MainWallet;
            // Same main-wallet lookup as GetRemainAmount(null), done inline so the balance goes
            // straight into the default row; when the post fails, REMAINAMOUNT is left unset.
            string SqlRow = string.Format(@"select cp.pay_account
                                             from t_client_payment cp
                                             where cp.client_id = {0}
                                             and cp.bill_type is null", ClientId);
            DataTable dtRow = DataRequest.Query(SqlRow, true);
            string DataRowB = null;
            if (dtRow != null)
            {

                foreach (DataRow row in dtRow.Rows)
                {
                    DataRowB = row["PAY_ACCOUNT"].ToString();
                }


                var paramList = new Dictionary<string, string>();
                paramList.Add("clientId", ClientId.ToString());
                paramList.Add("payAccount", DataRowB);
                string param = JsonConvert.SerializeObject(paramList);
                var resutlt = DataRequest.Post<string>("/fm/findPayAccount", param, 300000);
                if (resutlt.Status == "success")
                {
                    defaultRow["REMAINAMOUNT"] = Converter.Convert<decimal>(resutlt.Data.ToString());
                }
            }
            // MainWallet now changes from the bill's remainder to the fetched wallet balance, and
            // the form shows that balance.
            MainWallet = Converter.Convert<decimal?>(defaultRow["REMAINAMOUNT"]);
            count = MainWallet;
            RemainAmountText = count.ToString();
            this.Data.Rows.Add(defaultRow);
            // Assigning a new table copy through the property raises Data's change notification so
            // the bound grid picks up the rows.
            this.Data = this.Data.DefaultView.ToTable();
            //计算
            if (Data != null)
            {
                // Every pay type 0 row overwrites Money and Instructions. The main-wallet row is
                // appended last, so Money ends as the remaining amount, e.g. "300", and
                // Instructions as empty text.
                foreach (DataRow dr in Data.Rows)
                {
                    if (Converter.Convert<int>(dr["PAY_TYPE"]) == 0)
                    {
                        count = Converter.Convert<decimal?>(dr["AMOUNT"]);
                        Money = count.ToString();
                        Instructions = dr["DESCRIPTION"].ToString();
                    }
                    else
                    {

                    }
                }
            }
        }


        /// <summary>
        /// Reports whether the bill already has a receivable row with this pay type; a null pay
        /// type matches rows whose pay_type is null. Save uses it so each pay type is added once
        /// per bill.
        /// </summary>
        public bool IsExist(int? pay_type)
        {
            string sql = "";
            if (!pay_type.HasValue)
            {
                sql = string.Format(@" SELECT *
                           FROM t_client_bill_receivable t
                          where t.bill_id = '{0}'
                            and t.pay_type is null
                                    ", BillId);
            }
            else
            {
                sql = string.Format(@" select *
                           from t_client_bill_receivable t
                          where t.bill_id = '{0}'
                            and t.pay_type = {1}", BillId, pay_type);

            }

            DataTable result = DataRequest.Query(sql, true);
            if (result.Rows.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 菜单操作
        /// </summary>
        /// <param name="type"></param>
        public void Meun(string type)
        {
            // The checks run in order: paid bill, pay type 1 on a "ZZ-EUB" bill, pay type 0, an
            // existing row of this pay type (a database call) and a missing amount. The first
            // failing check shows its message and stops the save.
            if (type == "Save")
            {
                //保存
                var data = new
                {
                    billId = BillId,
                    payType = PayMethod,
                    amount = Converter.Convert<decimal?>(Money),
                    description = Instructions
                };
                //判断账单是否已经付款
                if (BillStatus == Language.Get("Lang.Status.PaymentStatus.1"))
                {
                    MessageBox.Show(Language.Get("Lang.BillPaid"));
                    return;
                }
                
                ///EUB不能存入行政补偿金
                if (BillType == "ZZ-EUB" && data.payType == 1)
                {
                    MessageBox.Show(Language.Get("Lang.EUBNoCompensation"));
                    return;
                }


                if (PayMethod == 0)
                {///主钱包暂不支持
                    MessageBox.Show(Language.Get("Lang.DefaultPaymentMainWallet"));
                    return;
                }
                if (IsExist(PayMethod))
                {
                    MessageBox.Show(Language.Get("Lang.PayMentExists"));
                    return;
                }

                if (data.amount == null)
                {
                    MessageBox.Show(Language.Get("Lang.TheAmountCannotNull"));
                    return;

                }

                //转换
                string param = JsonConvert.SerializeObject(data);
                var resutlt = DataRequest.Post<int?>("/fm/clientBill/addReceivable", param, 300000);
                if (resutlt.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // On success the form resets to pay type 0 with empty fields and shows
                    // MainWallet until Query recomputes the rows and the balance.
                    this.Data.Clear();
                    PayMethod = 0;
                    Instructions = null;
                    Money = null;
                    RemainAmountText = MainWallet.ToString();
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + resutlt.Message);
                }
            }
            if (type == "Modify")
            {
                // Modify works on the selected grid row, not on checked rows, and requires the
                // bill to be unpaid.
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
                    return;
                }
                if (BillStatus == Language.Get("Lang.Status.PaymentStatus.1"))
                {
                    MessageBox.Show(Language.Get("Lang.BillPaid"));
                    return;
                }
                try
                {

                    //转换  
                    var data = new
                    {
                        id = Converter.Convert<int?>(Row["ID"]),
                        billId = BillId,
                        payType = PayMethod,
                        amount = Converter.Convert<decimal?>(Money),
                        description = Instructions
                    };
                    ///EUB不能存入行政补偿金
                    if (BillType == "ZZ-EUB" && data.payType == 1)
                    {
                        MessageBox.Show(Language.Get("Lang.EUBNoCompensation"));
                        return;
                    }
                    if (PayMethod == 0)
                    {///主钱包暂不支持
                        MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.Enum.PaymentMethod.0"));
                        return;
                    }
                    if (data.amount == null)
                    {
                        MessageBox.Show(Language.Get("Lang.TheAmountCannotNull"));
                        return;

                    }
                    // The main-wallet row added by Query has no ID, so selecting it ends here
                    // instead of posting an update.
                    if (!data.id.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.NotExist", "Lang.Receivable"));
                        return;
                    }

                    string param = JsonConvert.SerializeObject(data);
                    var resutlt = DataRequest.Post<int?>("/fm/clientBill/updateReceivable", param, 300000);
                    if (resutlt.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        this.Data.Clear();
                        PayMethod = 0;
                        Instructions = null;
                        Money = null;
                        RemainAmountText = MainWallet.ToString();
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + resutlt.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return;
                }
            }
            if (type == "Delete")
            {//删除
                // SelectList is a lazy query, so Count() and the foreach below each read the table
                // again to find checked rows.
                var SelectList = (from DataRow item in this.Data.AsEnumerable()
                                  where Converter.Convert<bool>(item["IsSelected"])
                                  select item);
                if (SelectList != null && SelectList.Count() > 0)
                {

                    try
                    {
                        List<dynamic> delList = new List<dynamic>();
                        foreach (DataRow row in SelectList)
                        {
                            var delData = new { id = Converter.Convert<int?>(row["ID"]) };
                            // Rows without an ID, such as the main-wallet row, are skipped with a
                            // message, one message for each such row.
                            if (delData.id == null)
                            {
                                MessageBox.Show(Language.Get("Lang.DefaultPaymentMainWallet"));
                                continue;
                            }
                            delList.Add(delData);
                        }
                        // When only rows without an ID were checked, nothing is posted.
                        if (delList.Count == 0)
                        {
                            return;
                        }
                        // Serializes to an array of ID objects, e.g. [{"id":3},{"id":7}].
                        string param = JsonConvert.SerializeObject(delList);
                        var resutlt = DataRequest.Post<int?>("/fm/clientBill/deleteReceivable", param, 300000);
                        if (resutlt.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.DeleteSuccess"));
                            PayMethod = 0;
                            Money = null;
                            Instructions = null;
                            RemainAmountText = MainWallet.ToString();
                            this.Data.Clear();
                            this.Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + resutlt.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
                else
                {
                    // Removes rows whose IsSelected text is "True" from the local table only, with
                    // no server call.
                    List<DataRow> removeList = new List<DataRow>();
                    foreach (DataRow row in this.Data.Rows)
                    {
                        if (row["IsSelected"].ToString().Equals("True"))
                        {
                            removeList.Add(row);
                        }
                    }
                    foreach (DataRow row in removeList)
                    {
                        this.Data.Rows.Remove(row);
                    }
                    return;
                }
            }
            // Resets only the form fields; Data is left as it is, and the balance text falls back
            // to the MainWallet value from the last Query.
            if (type == "Clear")
            {
                PayMethod = 0;
                Money = null;
                Instructions = null;
                RemainAmountText = MainWallet.ToString();
            }
        }
        #endregion
    }
}
