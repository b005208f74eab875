/*
 * Backs a chargeback dialog that withholds money from a client's accounts for an outstanding bill.
 * Picking a client through Client fills BillNumberList with that client's status-2 bills. Query
 * takes a bill number and loads the bill's client, type, memo and item total, and reads any
 * damages entry for BillId. It then splits the total into a damages part and a main-wallet part,
 * finds the client's payment account and asks /fm/findPayAccount for the balance. Update, after
 * confirmation, posts to /fm/withhold either once for the whole amount or twice: first the damages
 * from the bill type 1103 account, then MainWallet from PayAccount. Update relies on the Damages,
 * MainWallet and PayAccount values that Query leaves behind.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using Primary.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Primary.Utils;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Controls;
using Newtonsoft.Json.Serialization;
using Primary.Views.WIN;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Each property setter raises PropertyChanged with its own name so that WPF bindings refresh.
    /// </summary>
    class AddChargebackViewModel : NotificationObject
    {

        public DelegateCommand<Window> UpdateCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// Unlike the other commands, this one has a public setter.
        /// </summary>
        public DelegateCommand QueryCommand { get; set; }

        /// <summary>
        /// Set by the client dialog or by Query. It is used to find payment accounts and is sent as
        /// clientId in every post.
        /// </summary>
        private int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// Filled by Query from t_client_payment and used as the account for the main-wallet
        /// withhold or the single full withhold.
        /// </summary>
        private string _payAccount;
        public string PayAccount
        {
            get { return _payAccount; }
            set
            {
                _payAccount = value;
                RaisePropertyChanged("PayAccount");
            }
        }

        private string _clientAccount;
        public string ClientAccount
        {
            get { return _clientAccount; }
            set
            {
                _clientAccount = value;
                RaisePropertyChanged("ClientAccount");
            }
        }


        //传入的ids
        private List<int?> _idsLsit;
        public List<int?> IdsLsit
        {
            get { return _idsLsit; }
            set
            {
                _idsLsit = value;
                RaisePropertyChanged("IdsLsit");
            }
        }


        //账户余额
        private string _accountBalance;
        /// <summary>
        /// Holds the balance text that /fm/findPayAccount returns during Query.
        /// </summary>
        public string AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                _accountBalance = value;
                RaisePropertyChanged("AccountBalance");
            }
        }

        //损失赔偿
        private string _damages = "0";
        /// <summary>
        /// Stored as text, not a number. It starts as "0", which Update treats as no damages, and
        /// Query overwrites it from a receivable row of pay type 1.
        /// </summary>
        public string Damages
        {
            get { return _damages; }
            set
            {
                _damages = value;
                RaisePropertyChanged("Damages");
            }
        }
        // 主钱包
        private string _mainWallet = "0";
        /// <summary>
        /// Holds the text form of DeductionAmount minus Damages, computed in Query. It is withheld
        /// from PayAccount when Damages is not "0".
        /// </summary>
        public string MainWallet
        {
            get { return _mainWallet; }
            set
            {
                _mainWallet = value;
                RaisePropertyChanged("MainWallet");
            }
        }

        //账单列表
        private List<ClientBill> _billNumberList;

        /// <summary>
        /// 账单列表
        /// </summary>
        public List<ClientBill> BillNumberList
        {
            get { return _billNumberList; }
            set
            {
                _billNumberList = value;
                RaisePropertyChanged("BillNumberList");
            }
        }

        /// <summary>
        /// Set by Query to the bill's summed item amount. It is withheld in full when Damages is
        /// "0"; otherwise it is split into Damages and MainWallet.
        /// </summary>
        private decimal? _deductionAmount;
        /// <summary>
        /// 扣款金额
        /// </summary>
        public decimal? DeductionAmount
        {
            get { return _deductionAmount; }
            set
            {
                _deductionAmount = value;
                RaisePropertyChanged("DeductionAmount");
            }
        }

        private string _referenceNo;
        /// <summary>
        /// 参考号
        /// </summary>
        public string ReferenceNo
        {
            get { return _referenceNo; }
            set
            {
                _referenceNo = value;
                RaisePropertyChanged("ReferenceNo");
            }
        }

        private string _memo;
        /// <summary>
        /// 调整明细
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


        private string _billNum;
        /// <summary>
        /// 账单号
        /// </summary>
        public string BillNum
        {
            get { return _billNum; }
            set
            {
                _billNum = value;
                RaisePropertyChanged("BillNum");
            }
        }



        /// <summary>
        /// Query does not set this; the receivable lookup uses whatever value it holds when Query
        /// runs.
        /// </summary>
        private int? _billId;
        /// <summary>
        /// 账单号  id
        /// </summary>
        public int? BillId
        {
            get { return _billId; }
            set
            {
                _billId = value;
                RaisePropertyChanged("BillId");
            }
        }

        private string _billType;
        /// <summary>
        /// 账单类型
        /// </summary>
        public string BillType
        {
            get { return _billType; }
            set
            {
                _billType = value;
                RaisePropertyChanged("BillType");
            }
        }


        private ClientBill _billItem;
        public ClientBill BillItem
        {
            get { return _billItem; }
            set
            {
                _billItem = value;
                RaisePropertyChanged("BillItem");
            }
        }

        /// <summary>
        /// 账单实体类
        /// </summary>
        public class ClientBill : Selectable
        {
            /// <summary>
            /// One entry of BillNumberList, filled from a T_CLIENT_BILL row by
            /// QueryBillNumListByClientId.
            /// </summary>
            private int? _id;

            public int? Id
            {
                get { return _id; }
                set
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }

            private decimal? _billAmount;

            public decimal? BillAmount
            {
                get { return _billAmount; }
                set
                {
                    _billAmount = value;
                    RaisePropertyChanged("BillAmount");
                }
            }

            private string _billNum;

            public string BillNum
            {
                get { return _billNum; }
                set
                {
                    _billNum = value;
                    RaisePropertyChanged("BillNum");
                }
            }
        }



        /// <summary>
        /// Only wires the commands; no data is loaded until a client is picked or Query runs.
        /// </summary>
        public AddChargebackViewModel()
        {
            UpdateCommand = new DelegateCommand<Window>(Update);
            ClientCommand = new DelegateCommand(Client);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            QueryCommand = new DelegateCommand(Query);
        }

        /// <summary>
        /// 查询账单信息
        /// </summary>
        private void Query()
        {
            // Nothing happens when no bill number has been entered. Query has no try/catch, so any
            // exception propagates out to the command's caller.
            if (this.BillNum != null)
            {
                // Matches only bills with status 2 and sums their items' amounts in a grouped
                // subquery. A bill with no items has no row in that subquery, so BILL_AMOUNT comes
                // back null. Bills whose client has the "test" feature are kept, but with no name.
                string getBillPayAccount = @"
                                            select 
                                                  t.id,
                                                  c.name clientName, 
                                                  t.client_id, 
                                                  t.bill_num,
                                                  t.bill_type,
                                                  s.bill_amount,
                                                   t.memo
                                              from t_client_bill t
                                              left join ( select nvl(sum(i.amount),0) bill_amount,i.bill_id
                                                                   from t_client_bill_item i
                                                                  group by i.bill_id) s on t.id=s.bill_id
                                              left join  (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                on t.client_id = c.id
                                             where t.bill_num = ?
                                           and t.status = 2 ";
                // The result is one row as a column-name map, read below by upper-case keys.
                Dictionary<string, object> bills = DataRequest.QueryDictionary(getBillPayAccount, new object[] { BillNum });
                // The loop body ignores b and reads fixed keys, so it assigns the same values once
                // per column; the outcome is the same as a single pass.
                foreach (KeyValuePair<string, object> b in bills)
                {
                    this.ClientId = Core.Proxy.Converter.Convert<int?>(bills["CLIENT_ID"]);
                    this.ClientName = Core.Proxy.Converter.Convert<string>(bills["CLIENTNAME"]);
                    this.BillNum = Core.Proxy.Converter.Convert<string>(bills["BILL_NUM"]);
                    this.DeductionAmount = Core.Proxy.Converter.Convert<decimal?>(bills["BILL_AMOUNT"]);
                    this.Memo = Core.Proxy.Converter.Convert<string>(bills["MEMO"]);
                    this.BillType = Core.Proxy.Converter.Convert<string>(bills["BILL_TYPE"]);
                }

                // Reads the receivable rows of the bill whose id is held in BillId; the id is
                // placed into the SQL text by string.Format as a quoted value.
                string sql = string.Format(@"SELECT t.id, t.pay_type, t.amount, t.description
                                         FROM t_client_bill_receivable t
                                         where t.bill_id = '{0}'
                                         ", BillId);
                DataTable reTab = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);

                // A row with PAY_TYPE "1" sets Damages to its amount text. With several such rows
                // the last one wins, and with none Damages keeps its previous value.
                foreach (DataRow rowde in reTab.Rows)
                {
                    if (rowde["PAY_TYPE"].ToString() == "1")
                    {
                        this.Damages = rowde["AMOUNT"].ToString();
                    }
                    if (rowde["PAY_TYPE"].ToString() == "2")
                    {

                    }
                }
                // Uses lifted decimal subtraction: DeductionAmount 500 and Damages "120" give
                // MainWallet "380". If either value converts to null, the difference is null.
                decimal? deduction = Core.Proxy.Converter.Convert<decimal?>(DeductionAmount);
                decimal? damage = Core.Proxy.Converter.Convert<decimal?>(Damages);
                MainWallet = Core.Proxy.Converter.Convert<string>(deduction - damage);

                // Looks up the client's payment account for this bill type. When BillType is null,
                // PayAccount keeps its previous value.
                if (BillType != null)
                {
                    string sql1 = @"  SELECT p.PAY_ACCOUNT FROM t_client_payment p
                                               where p.client_id = ? and bill_type=?";

                    Dictionary<string, object> accounts = DataRequest.QueryDictionary(sql1, new object[] { ClientId, BillType });
                    foreach (KeyValuePair<string, object> a in accounts)
                    {
                        this.PayAccount = Core.Proxy.Converter.Convert<string>(accounts["PAY_ACCOUNT"]);
                    }

                }
                // The posted body is the whole bill row plus the clientId and payAccount entries,
                // so the service receives the query columns as JSON fields as well.
                bills.Add("clientId", ClientId.ToString());
                bills.Add("payAccount", PayAccount);
                string jsonStr = JsonConvert.SerializeObject(bills);
                Core.Proxy.Result<string> rstDic =
                   DataRequest.Post<string>("/fm/findPayAccount", jsonStr);
                // On failure nothing is shown, and AccountBalance keeps its old text.
                if (rstDic.Status == "success")
                {
                    AccountBalance = rstDic.Data.ToString();
                    this.PayAccount = Core.Proxy.Converter.Convert<string>(PayAccount);
                }


            }
        }

        /**
       *根据客户id查询出客户应还的账单
       */
        public void QueryBillNumListByClientId(int? client_id)
        {
            // A null id returns before any query and leaves BillNumberList as it was.
            if (client_id == null)
            {
                return;
            }

            // Lists the client's bills in status 2, the same status Query accepts, with id, number
            // and amount. The client id is formatted into the SQL text.
            string sql = string.Format(@"SELECT CB.BILL_NUM AS BILL_NUM,CB.ID,CB.BILL_AMOUNT FROM T_CLIENT_BILL CB WHERE CB.CLIENT_ID = {0} AND CB.STATUS=2", client_id);
            DataTable dt = DataRequest.Query(sql);


            // Each row becomes a ClientBill, and assigning the finished list to BillNumberList
            // raises a single change notification for the whole set.
            List<ClientBill> list = new List<ClientBill>();
            ClientBill[] datas = new ClientBill[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ClientBill clientBill = new ClientBill();
                clientBill.Id = Core.Proxy.Converter.Convert<int?>(dt.Rows[i]["ID"]);
                clientBill.BillNum = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["BILL_NUM"]);
                clientBill.BillAmount = Core.Proxy.Converter.Convert<decimal?>(dt.Rows[i]["BILL_AMOUNT"]);

                list.Add(clientBill);
            }




            BillNumberList = list;

        }

        /// <summary>
        /// Closes the window without saving anything.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }

        public void Client()
        {
            try
            {
                ClientSelectWindow win = new ClientSelectWindow();
                // After a confirmed selection the client's bill list is reloaded; cancelling
                // leaves the client and the list unchanged.
                if (win.ShowDialog() == true)
                {
                    this.ClientId = win.ClientId;
                    this.ClientName = win.ClientName;
                    QueryBillNumListByClientId(ClientId);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public void Update(Window win)
        {
            try
            {
                // Nothing is posted unless the user confirms with OK.
                MessageBoxResult confirm = MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.Chargeback"), Language.Get("Lang.Title.Alert"),
            MessageBoxButton.OKCancel, MessageBoxImage.Question);
                // The damages test below compares text, so only the exact string "0" takes the
                // single-withhold path. A value such as "0.00" or an empty string goes through the
                // two-step path.
                if (confirm == MessageBoxResult.OK)
                {
                    //有损失赔偿时使用
                    if (Damages != "0")
                    {
                        //获取损失赔偿的账户

                        string getPayAccountSql = string.Format(@" SELECT pay.pay_account
                                         FROM t_client_payment pay
                                        where pay.client_id = {0}
                                        and pay.bill_type = '1103'", ClientId);
                        // The damages account is the client payment row with bill type 1103. With
                        // several rows the last one wins; with none, payAccount stays null and is
                        // sent as null.
                        DataTable dt = DataRequest.Query(getPayAccountSql);
                        string payAccount = null;
                        foreach (DataRow row in dt.Rows)
                        {
                            payAccount = row["PAY_ACCOUNT"].ToString();
                        }

                        //先从损失赔偿的账户扣款
                        var param = new
                        {
                            billNum = Core.Proxy.Converter.Convert<string>(BillNum),
                            clientId = Core.Proxy.Converter.Convert<int?>(ClientId),
                            payAccount = payAccount,
                            deductionAmount = Core.Proxy.Converter.Convert<decimal?>(Damages),
                            memo = Core.Proxy.Converter.Convert<string>(Memo)
                        };
                        String parmStr = JsonConvert.SerializeObject(param);
                        // This first withhold takes the damages amount. A failure here only skips
                        // the toast, and the main-wallet withhold below still runs.
                        Core.Proxy.Result<int?> resultTmp =
                            DataRequest.Post<int?>("/fm/withhold", parmStr);
                        if (resultTmp.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                        }

                        //在从主钱包扣款
                        var jsonParam = new
                        {
                            billNum = Core.Proxy.Converter.Convert<string>(BillNum),
                            clientId = Core.Proxy.Converter.Convert<int?>(ClientId),
                            payAccount = Core.Proxy.Converter.Convert<string>(PayAccount),
                            deductionAmount = Core.Proxy.Converter.Convert<decimal?>(MainWallet),
                            memo = Core.Proxy.Converter.Convert<string>(Memo)
                        };
                        String jsonStr = JsonConvert.SerializeObject(jsonParam);
                        // This second withhold takes MainWallet from PayAccount. Only its result
                        // decides whether the dialog closes with DialogResult true or shows the
                        // server message.
                        Core.Proxy.Result<int?> result =
                            DataRequest.Post<int?>("/fm/withhold", jsonStr);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            win.DialogResult = true;
                        }
                        else
                        {
                            string msg = result.Message;
                            MessageBox.Show(Language.Get("Lang.SaveFailed") + ":" + msg);
                        }
                    }
                    else
                    {
                        // Without damages, the full DeductionAmount is withheld from PayAccount in
                        // a single request.
                        var jsonParam = new
                        {
                            billNum = Core.Proxy.Converter.Convert<string>(BillNum),
                            clientId = Core.Proxy.Converter.Convert<int?>(ClientId),
                            payAccount = Core.Proxy.Converter.Convert<string>(PayAccount),
                            deductionAmount = Core.Proxy.Converter.Convert<decimal?>(DeductionAmount),
                            memo = Core.Proxy.Converter.Convert<string>(Memo)
                        };
                        String jsonStr = JsonConvert.SerializeObject(jsonParam);
                        Core.Proxy.Result<int?> result =
                            DataRequest.Post<int?>("/fm/withhold", jsonStr);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            win.DialogResult = true;
                        }
                        else
                        {
                            string msg = result.Message;
                            MessageBox.Show(Language.Get("Lang.SaveFailed") + ":" + msg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the confirmation, lookups or posts are shown as a message. This
                // includes setting DialogResult on a window not shown as a dialog.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
