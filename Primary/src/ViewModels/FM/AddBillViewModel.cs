/*
 * Backs a dialog for entering a client bill. Bound properties hold the client, bill number,
 * amount, dates, type and memo, and commands drive client lookup, saving and closing. Client opens
 * a selection dialog and copies the chosen client's id and name into the form. Update checks that
 * the client, both dates and the type are present, then posts the values as JSON to
 * /fm/clientBill. On success it either closes the window or sets its DialogResult, depending on
 * whether Id marks an existing bill. query loads one bill by Id into the properties, and emptyData
 * clears them.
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
    /// Each property setter raises PropertyChanged with the property's own name, so WPF bindings
    /// refresh whenever code assigns a value.
    /// </summary>
    class AddBillViewModel : NotificationObject
    {

        /// <summary>
        /// Takes the hosting window as its parameter so Update can close it or set its
        /// DialogResult.
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand CurrencyUnitCommand { get; private set; }

        private long? _id;
        public long? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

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

        private decimal? _amount;
        public decimal? Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                RaisePropertyChanged("Amount");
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

        private int? _payWay;
        public int? PayWay
        {
            get { return _payWay; }
            set
            {
                _payWay = value;
                RaisePropertyChanged("PayWay");
            }
        }

        private int? _paymentStatus;
        public int? PaymentStatus
        {
            get { return _paymentStatus; }
            set
            {
                _paymentStatus = value;
                RaisePropertyChanged("PaymentStatus");
            }
        }

        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        private int? _billType;
        public int? BillType
        {
            get { return _billType; }
            set
            {
                _billType = value;
                RaisePropertyChanged("BillType");
            }
        }

        /// <summary>
        /// Holds a visibility name as text; it starts as "Collapsed" and the constructor sets it
        /// again from Id.
        /// </summary>
        private string _isShowC = "Collapsed";
        public string IsShowC
        {
            get { return _isShowC; }
            set
            {
                _isShowC = value;
                RaisePropertyChanged("IsShowC");
            }
        }

        private string _currencyUnit;
        public string CurrencyUnit
        {
            get { return _currencyUnit; }
            set
            {
                _currencyUnit = value;
                RaisePropertyChanged("CurrencyUnit");
            }
        }

        private DateTime? _billBeginDate;
        public DateTime? BillBeginDate
        {
            get { return _billBeginDate; }
            set
            {
                _billBeginDate = value;
                RaisePropertyChanged("BillBeginDate");
            }
        }

        private DateTime? _billDate;
        public DateTime? BillDate
        {
            get { return _billDate; }
            set
            {
                _billDate = value;
                RaisePropertyChanged("BillDate");
            }
        }

        /// <summary>
        /// Starts true and is set to false by Update after a successful post. Update writes to this
        /// field directly, so no IsLoginFailed notification is raised by that write.
        /// </summary>
        private bool isLoginFailed = true;

        public bool IsLoginFailed
        {
            get { return isLoginFailed; }
            set
            {
                // Raises the notification only when the value really changes, unlike the other
                // setters here.
                if (isLoginFailed != value)
                {
                    isLoginFailed = value;
                    RaisePropertyChanged("IsLoginFailed");
                }
            }
        }


        /// <summary>
        /// Maps column names to values for the row loaded by query; emptyData sets it to null.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }


        /// <summary>
        /// Id is still null while the constructor runs, so IsShowC becomes "Collapsed" and
        /// emptyData runs instead of query. Loading an existing bill therefore needs Id set and
        /// query called after construction.
        /// </summary>
        public AddBillViewModel()
        {
            if (this.Id != null)
            {
                IsShowC = "Visibility";
            }
            else
            {
                IsShowC = "Collapsed";
            }
            UpdateCommand = new DelegateCommand<Window>(Update);
            ClientCommand = new DelegateCommand(Client);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            if (this.Id != null && this.Id > 0)
            {
                query();
            }
            else
            {
                emptyData();
            }

        }

        public void Client()
        {
            // Any exception from building or showing the selection dialog is shown in a message
            // box instead of propagating.
            try
            {
                ClientSelectWindow win = new ClientSelectWindow();
                // ShowDialog returns a nullable bool, and only an explicit true copies the
                // selection; cancelling or closing leaves ClientId and ClientName unchanged.
                if (win.ShowDialog()==true)
                {
                    this.ClientId = win.ClientId;
                    this.ClientName = win.ClientName;
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }

        public void CloseWindown(Window win)
        {
            win.Close();
        }

        public void Update(Window win)
        {
            try
            {
                // The member names of this anonymous object become the JSON field names. The two
                // dates go through Converter.Convert<decimal?> like the other values before
                // serialization, and PayWay, PaymentStatus and CurrencyUnit are not sent.
                var bill = new
                {
                    clientId = Core.Proxy.Converter.Convert<int?>(ClientId),
                    billNum = Core.Proxy.Converter.Convert<string>(BillNum),
                    amount = Core.Proxy.Converter.Convert<decimal?>(Amount),
                    billBeginDate = Core.Proxy.Converter.Convert<decimal?>(BillBeginDate),
                    billDate = Core.Proxy.Converter.Convert<decimal?>(BillDate),
                    type = Core.Proxy.Converter.Convert<int?>(BillType),
                    memo = Core.Proxy.Converter.Convert<string>(Memo),
                };
                


                // Validation stops at the first missing value and posts nothing. It shows one
                // message built from localized parts: the add-failed text, a colon, the client
                // label and the is-required text.
                if (!bill.clientId.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Client") + Language.Get("Lang.IsRequired"));
                    return;
                }

                // A missing value in either date blocks the save.
                if (!bill.billBeginDate.HasValue || !bill.billDate.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Date") + Language.Get("Lang.IsRequired"));
                    return;
                }

                if (!bill.type.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.BillType") + Language.Get("Lang.IsRequired"));
                    return;
                }

                string jsonStr = JsonConvert.SerializeObject(bill);
                // The same endpoint is posted for both new and existing bills. Id is not part of
                // the body, so only the feedback below differs between the two cases.
                Core.Proxy.Result<int?> result = DataRequest.Post<int?>("/fm/clientBill", jsonStr);
                // A null or 0 Id counts as a new bill: on success a toast is shown and the window
                // closes outright.
                if (this.Id == null || this.Id == 0)
                {
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        win.Close();
                        isLoginFailed = false;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed"));
                    }
                }
                else
                {
                    // For an existing bill, success sets DialogResult to true, which in WPF closes
                    // a window shown with ShowDialog and reports true to its caller. On a window
                    // not shown as a dialog this throws, and the catch below displays the message.
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                        isLoginFailed = false;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public void del(Window win)
        {

        }
        public void query()
        {
            try
            {
                // The query is bound to Id through the positional ? parameter, and ROWNUM = 1
                // picks a single payment method from the bill's items. The left join drops clients
                // whose feature equals "test" in any letter case but keeps those with no feature,
                // so bills of excluded clients come back with no client name.
                string query = @"
                        SELECT
	                                 T.ID,
                                    T.CLIENT_ID,
	                                C.NAME AS CLIENT_NAME,
	                                T.BILL_NUM,
	                                T.BILL_DATE,
	                                T.BILL_AMOUNT,
                                    T.PAYMENT_STATUS,
	                                T.MEMO,
                                    (SELECT  PAYMENT_METHOD FROM T_CLIENT_BILL_ITEM WHERE BILL_ID = T.ID AND ROWNUM =1 ) AS PAYMENT_METHOD
                                FROM
	                                T_CLIENT_BILL T
                                    LEFT JOIN (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                    ON  C.ID =  T .CLIENT_ID

                                    WHERE 1=1 
                                AND T.ID = ?
                                ";
                // The result is read as a single row keyed by upper-case column names.
                this.Data = DataRequest.QueryDictionary(query, new object[] { Id });
                if (this.Data != null)
                {
                    object obj = null;
                    // ID is read through the indexer, so a missing key throws KeyNotFoundException
                    // and lands in the catch. The other columns fall back to "" or "0" when
                    // absent.
                    this.Id = Core.Proxy.Converter.Convert<int?>(this.Data["ID"]);
                    this.ClientName = Core.Proxy.Converter.Convert<string>(this.Data.TryGetValue("CLIENT_NAME", out obj) ? this.Data["CLIENT_NAME"] : "");
                    this.Amount = Core.Proxy.Converter.Convert<decimal?>(this.Data.TryGetValue("BILL_AMOUNT", out obj) ? this.Data["BILL_AMOUNT"] : "0");
                    this.ClientId = Core.Proxy.Converter.Convert<int>(this.Data.TryGetValue("CLIENT_ID", out obj) ? this.Data["CLIENT_ID"] : "0");
                    this.BillNum = Core.Proxy.Converter.Convert<string>(this.Data.TryGetValue("BILL_NUM", out obj) ? this.Data["BILL_NUM"] : "0");
                    this.PayWay = Core.Proxy.Converter.Convert<int?>(this.Data.TryGetValue("PAYMENT_METHOD", out obj) ? this.Data["PAYMENT_METHOD"] : "0");
                    this.Memo = Core.Proxy.Converter.Convert<string>(this.Data.TryGetValue("MEMO", out obj) ? this.Data["MEMO"] : "");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Resets the form for a new bill. BillType, both dates, PaymentStatus, CurrencyUnit and
        /// IsShowC keep their current values.
        /// </summary>
        public void emptyData()
        {
            this.Data = null;

            this.Id = null;
            this.ClientName = null;
            this.Amount = null;
            this.ClientId = null;
            this.BillNum = null;
            this.PayWay = null;
            this.Memo = null;


        }


    }
}
