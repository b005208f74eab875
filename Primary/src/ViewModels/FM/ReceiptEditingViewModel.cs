/*
 * Backs a WPF dialog for creating or editing one receipt. Bindable properties hold the form
 * fields, and Prism commands connect the dialog's buttons to the public methods. With a positive
 * Id, query loads the stored receipt and its client's balance through DataRequest; otherwise
 * emptyData clears the form and CreateDate is stamped with the current time. Choosing a client
 * opens a selection dialog and then runs a second query for that client's balance and manager
 * name. Update checks three required fields, serialises the form to JSON and posts it to one
 * endpoint used for both new and existing receipts.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Holds the state of a single receipt form; every public property raises a change notification
    /// under its own name, so the view refreshes whenever a method such as query or emptyData
    /// assigns to it.
    /// </summary>
    class ReceiptEditingViewModel : NotificationObject
    {
        #region 命令
        /// <summary>
        /// 更新
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        /// <summary>
        /// 选择收款人
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }
        /// <summary>
        /// 关闭
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// 时间
        /// </summary>
        public DelegateCommand DateClickCommand { get; private set; }
        /// <summary>
        /// 上传
        /// </summary>
        public DelegateCommand UploadIamgeCommand { get; private set; }
        #endregion

        #region 属性
        /// <summary>
        /// Receipt key; it controls which branch the constructor takes and whether Update reports a
        /// save or an update, while the same value is posted either way.
        /// </summary>
        private long? _id;
        public long? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        /// 客户Id
        /// </summary>
        private int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }
        /// <summary>
        /// 客户名
        /// </summary>
        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// 余额
        /// </summary>
        private decimal? _balance;
        public decimal? Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                this.RaisePropertyChanged("Balance");
            }
        }
        /// <summary>
        /// 金额
        /// </summary>
        private decimal? _amount;
        public decimal? Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                this.RaisePropertyChanged("Amount");
            }
        }
        /// <summary>
        /// 原始金额
        /// </summary>
        private decimal? _originalAmount;
        public decimal? OriginalAmount
        {
            get { return _originalAmount; }
            set
            {
                _originalAmount = value;
                this.RaisePropertyChanged("OriginalAmount");
            }
        }
        /// <summary>
        /// 币种
        /// </summary>
        private string _currency;
        public string Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                this.RaisePropertyChanged("Currency");
            }
        }
        /// <summary>
        /// 发票编号
        /// </summary>
        private string _invoiceNum;
        public string InvoiceNum
        {
            get { return _invoiceNum; }
            set
            {
                _invoiceNum = value;
                this.RaisePropertyChanged("InvoiceNum");
            }
        }
        /// <summary>
        /// 文档编号
        /// </summary>
        private string _docNum;
        public string DocNum
        {
            get { return _docNum; }
            set
            {
                _docNum = value;
                this.RaisePropertyChanged("DocNum");
            }
        }
        /// <summary>
        /// 参考编号
        /// </summary>
        private string _refNum;
        public string RefNum
        {
            get { return _refNum; }
            set
            {
                _refNum = value;
                this.RaisePropertyChanged("RefNum");
            }
        }
        /// <summary>
        /// 科目
        /// </summary>
        private string _account;
        public string Account
        {
            get { return _account; }
            set
            {
                _account = value;
                this.RaisePropertyChanged("Account");
            }
        }
        /// <summary>
        /// 描述
        /// </summary>
        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                this.RaisePropertyChanged("Description");
            }
        }
        /// <summary>
        /// 创建人
        /// </summary>
        private string _createUser;
        public string CreateUser
        {
            get { return _createUser; }
            set
            {
                _createUser = value;
                this.RaisePropertyChanged("CreateUser");
            }
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        private DateTime? _createDate;
        public DateTime? CreateDate
        {
            get { return _createDate; }
            set
            {
                _createDate = value;
                this.RaisePropertyChanged("CreateDate");
            }
        }
        /// <summary>
        /// 修改人
        /// </summary>
        private string _modifyUser;
        public string ModifyUser
        {
            get { return _modifyUser; }
            set
            {
                _modifyUser = value;
                this.RaisePropertyChanged("ModifyUser");
            }
        }
        /// <summary>
        /// 修改时间
        /// </summary>
        private DateTime? _modifyDate;
        public DateTime? ModifyDate
        {
            get { return _modifyDate; }
            set
            {
                _modifyDate = value;
                this.RaisePropertyChanged("ModifyDate");
            }
        }
        /// <summary>
        /// 收款状态
        /// </summary>
        private int? _status;
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// 备注
        /// </summary>
        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }
        /// <summary>
        /// 附件名
        /// </summary>
        private long? _imageId;
        public long? ImageId
        {
            get { return _imageId; }
            set
            {
                _imageId = value;
                this.RaisePropertyChanged("ImageId");
            }
        }
        /// <summary>
        /// 图片资源
        /// </summary>
        private BitmapImage _imageSource;
        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                this.RaisePropertyChanged("ImageSource");
            }
        }
        /// <summary>
        /// 客户的经理姓名
        /// </summary>
        private string _managerName;
        public string ManagerName
        {
            get { return _managerName; }
            set
            {
                _managerName = value;
                this.RaisePropertyChanged("ManagerName");
            }
        }
        /// <summary>
        /// 付款方式
        /// </summary>
        private int? _payWay;
        public int? PayWay
        {
            get { return _payWay; }
            set
            {
                _payWay = value;
                this.RaisePropertyChanged("PayWay");
            }
        }

        /// <summary>
        /// 账户余额
        /// </summary>
        private decimal? _accountBalance;
        public decimal? AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                _accountBalance = value;
                this.RaisePropertyChanged("AccountBalance");
            }
        }
        /// <summary>
        /// Raw column-to-value row last returned by query; emptyData sets it to null, so code that
        /// reads it must allow for null.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Holds a visibility name as text rather than a Visibility value, so whatever consumes it
        /// must parse the string.
        /// </summary>
        private string _isShowC = "Collapsed";
        public string IsShowC
        {
            get { return _isShowC; }
            set
            {
                _isShowC = value;
                this.RaisePropertyChanged("IsShowC");
            }
        }
        #endregion

        /// <summary>
        /// Commands are created before the data branch runs, so they exist even if query catches an
        /// exception and shows it in a message box.
        /// </summary>
        public ReceiptEditingViewModel()
        {
            if (Id != null)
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
            DateClickCommand = new DelegateCommand(UpdateDate);
            UploadIamgeCommand = new DelegateCommand(UploadIamge);

            // Only a positive Id loads a stored receipt; null, zero or negative values take the
            // new-receipt path.
            if (Id != null && Id > 0)
            {
                query();
            }
            else
            {
                // emptyData resets CreateDate to null, so the timestamp must be set after it;
                // swapping these two lines would leave CreateDate empty.
                emptyData();
                this.CreateDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Picks a client, then looks up that client's current balance and manager name so the form
        /// can show them before saving.
        /// </summary>
        public void Client()
        {
            var dialog = new ClientSelectWindow();
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; comparing with true treats both false and null
            // (closed without confirming) as a cancel, so nothing changes.
            if (true == result)
            {
                ClientId = dialog.ClientId;
                this.ClientName = dialog.ClientName;
                string where = "";

                // The filter is appended after the query's fixed WHERE 1=1, which lets it begin
                // with AND. Only an int is interpolated here, so the text holds digits or the
                // literal null.
                if (this.ClientId == null)
                {
                    where += $"AND C.ID=null";
                }
                else
                {
                    where += $"AND C.ID={this.ClientId}";
                }

                // Balance is the sum of all client receipts with STATUS 1 minus the sum of client
                // payments with STATUS 1, and NVL turns a missing sum into 0. For example,
                // receipts of 500 and 300 with a payment of 200 give 600, and a client with no
                // rows in either table gives 0. Clients whose feature equals 'test' in any letter
                // case are excluded, while a null feature is kept.
                string sql = $@"
                                                SELECT C.ID AS CLIENTID,
                                                        C.MANAGER_NAME AS MANAGER_NAME,
                                                        NVL(TR.RECEIPT_AMOUNT, 0) - NVL(TP.PAYMENT_AMOUNT, 0) BALANCE

                                                    FROM (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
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
                                                    {where}
                                                    ";
                // A null result leaves Balance and ManagerName as they were; a non-null result is
                // read with the dictionary indexer, so a missing column key would throw here.
                var data = DataRequest.QueryDictionary(sql);
                if(data!=null)
                {
                    this.Balance = Converter.Convert<decimal?>(data["BALANCE"]);
                    this.ManagerName = Converter.Convert<string>(data["MANAGER_NAME"]);
                }
            }
        }

        /// <summary>
        /// Takes the window as the command parameter, so the view must pass itself through
        /// CommandParameter.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
        /// <summary>
        /// Validates, posts and closes the dialog on success; any exception from conversion,
        /// serialisation or the request is caught and its message is shown, leaving the window
        /// open.
        /// </summary>
        public void Update(Window win)
        {
            try
            {
                // An anonymous object fixes the JSON property names, which come from these member
                // names in camelCase; renaming a member changes what the server receives.
                var formData = new
                {
                    id = Converter.Convert<long?>(this.Id),
                    clientId = Converter.Convert<int?>(this.ClientId),
                    amount = Converter.Convert<decimal?>(this.Amount),
                    originalAmount = Converter.Convert<decimal?>(this.OriginalAmount),
                    currency = Converter.Convert<string>(this.Currency),
                    invoiceNum = Converter.Convert<string>(this.InvoiceNum),
                    docNum = Converter.Convert<string>(this.DocNum),
                    refNum = Converter.Convert<string>(this.RefNum),
                    account = Converter.Convert<string>(this.Account),
                    description = Converter.Convert<string>(this.Description),
                    memo = Converter.Convert<string>(this.Memo),
                    imageId = Converter.Convert<long?>(this.ImageId),
                    managerName = Converter.Convert<string>(this.ManagerName),
                    payWay = Converter.Convert<int?>(this.PayWay),
                };

                // The checks run in the order client, amount, pay method, and the first missing
                // value shows its message and stops, so later fields are not checked in that
                // attempt.
                if(formData.clientId==null)
                {

                    MessageBox.Show(Language.Get("Lang.AddFailed")+":"+Language.Get("Lang.Alert.Required", Language.Get("Lang.Client")));
                    return;
                }

                if (formData.amount == null)
                {

                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Alert.Required", Language.Get("Lang.Amount")));
                    return;
                }

                if (formData.payWay == null)
                {

                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Alert.Required", Language.Get("Lang.PayMethod")));
                    return;
                }
                // Id is serialised as null for a new receipt, so the same payload and endpoint
                // serve both creating and updating.
                var jsonData = JsonConvert.SerializeObject(formData);

                var result = DataRequest.Post<int?>("/fm/receipt", jsonData);

                // The branch only chooses which success or failure text to show; success is
                // decided solely by the response Status equalling "success".
                if (Id == null || Id == 0)
                {
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        // Setting DialogResult on a window shown with ShowDialog closes it and
                        // returns true to the caller; on failure the window stays open with the
                        // server message.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                    }
                }
                else
                {
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Sets every form field to null, Data included. ImageId and ImageSource are not among
        /// them, so they keep their values.
        /// </summary>
        public void emptyData()
        {
            this.Data = null;
            this.Id = null;
            this.ClientName = null;
            this.Amount = null;
            this.ClientId = null;
            this.Balance = null;
            this.OriginalAmount = null;
            this.Currency = null;
            this.InvoiceNum = null;
            this.DocNum = null;
            this.RefNum = null;
            this.Account = null;
            this.Description = null;
            this.CreateUser = null;
            this.CreateDate = null;
            this.ModifyUser = null;
            this.ModifyDate = null;
            this.Status = null;
            this.Memo = null;
            this.ManagerName = null;
            this.PayWay = null;
        }
        /// <summary>
        /// Loads one receipt by Id into the form. The Id is passed as a positional parameter bound
        /// to the ? in the SQL rather than written into the text.
        /// </summary>
        public void query()
        {
            try
            {
                // Uses the same balance rule as Client. Because the client join excludes clients
                // marked 'test', such a receipt comes back with a null CLIENT_NAME and, since the
                // sums then join on a null C.ID, a BALANCE of 0.
                string sql = $@"
                        SELECT
	                                T.ID,
                                    T.CLIENT_ID,
	                                C.NAME AS CLIENT_NAME,
	                                T.AMOUNT,
	                                T.ORIGINAL_AMOUNT,
	                                T.CURRENCY,
                                    T.INVOICE_NUM,
	                                T.DOC_NUM,
	                                T.REF_NUM,
	                                T.ACCOUNT,
	                                T.DESCRIPTION,
	                                T.CREATE_USER,
                                    T.CREATE_DATE,
	                                T.MODIFY_USER,
	                                T.MODIFY_DATE,
	                                T.MEMO,
                                    T.STATUS,
                                    T.PAY_WAY,
                                    T.MANAGER_NAME,
	                                T.IMAGE_ID,
                                    NVL(TR.RECEIPT_AMOUNT, 0) - NVL(TP.PAYMENT_AMOUNT, 0) BALANCE
                                FROM
	                                T_RECEIPT T
                                    LEFT JOIN (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                    ON  C.ID =  T .CLIENT_ID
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
                                AND T.ID = ?
                                ";
                // Data is replaced by the result, so after a failed lookup it holds whatever
                // QueryDictionary returned, and the field assignments below are skipped when that
                // is null.
                this.Data = DataRequest.QueryDictionary(sql, new object[] { Id });
                if (this.Data != null)
                {
                    // row only receives TryGetValue's output and is never read; each value is
                    // fetched again through the indexer once its key is known to exist.
                    object row = null;
                    // ID is read without a presence check, unlike every later column, so a row
                    // lacking it throws and the catch below shows the message.
                    this.Id = Converter.Convert<int?>(this.Data["ID"]);
                    // For an absent column, text fields fall back to "", numeric fields to "0",
                    // and dates, status and image id to null; what each fallback becomes depends
                    // on Converter.Convert.
                    this.ClientName = Converter.Convert<string>(this.Data.TryGetValue("CLIENT_NAME", out row) ? this.Data["CLIENT_NAME"] : "");
                    this.Amount = Converter.Convert<decimal>(this.Data.TryGetValue("AMOUNT", out row) ? this.Data["AMOUNT"] : "0");
                    this.ClientId = Converter.Convert<int>(this.Data.TryGetValue("CLIENT_ID", out row) ? this.Data["CLIENT_ID"] : "0");
                    this.Balance = Converter.Convert<decimal>(this.Data.TryGetValue("BALANCE", out row) ? this.Data["BALANCE"] : "0");
                    this.OriginalAmount = Converter.Convert<decimal>(this.Data.TryGetValue("ORIGINAL_AMOUNT", out row) ? this.Data["ORIGINAL_AMOUNT"] : "0");
                    this.Currency = Converter.Convert<string>(this.Data.TryGetValue("CURRENCY", out row) ? this.Data["CURRENCY"] : "");
                    this.InvoiceNum = Converter.Convert<string>(this.Data.TryGetValue("INVOICE_NUM", out row) ? this.Data["INVOICE_NUM"] : "");
                    this.DocNum = Converter.Convert<string>(this.Data.TryGetValue("DOC_NUM", out row) ? this.Data["DOC_NUM"] : "");
                    this.RefNum = Converter.Convert<string>(this.Data.TryGetValue("REF_NUM", out row) ? this.Data["REF_NUM"] : "");
                    this.Account = Converter.Convert<string>(this.Data.TryGetValue("ACCOUNT", out row) ? this.Data["ACCOUNT"] : "");
                    this.Description = Converter.Convert<string>(this.Data.TryGetValue("DESCRIPTION", out row) ? this.Data["DESCRIPTION"] : "");
                    this.CreateUser = Converter.Convert<string>(this.Data.TryGetValue("CREATE_USER", out row) ? this.Data["CREATE_USER"] : "");
                    // The conversion targets DateTime but is assigned to a nullable property; the
                    // result of converting a null fallback is up to Converter.
                    this.CreateDate = Converter.Convert<DateTime>(this.Data.TryGetValue("CREATE_DATE", out row) ? this.Data["CREATE_DATE"] : null);
                    this.ModifyUser = Converter.Convert<string>(this.Data.TryGetValue("MODIFY_USER", out row) ? this.Data["MODIFY_USER"] : "");
                    this.ModifyDate = Converter.Convert<DateTime>(this.Data.TryGetValue("MODIFY_DATE", out row) ? this.Data["MODIFY_DATE"] : null);
                    this.Status = Converter.Convert<int>(this.Data.TryGetValue("STATUS", out row) ? this.Data["STATUS"] : null);
                    this.Memo = Converter.Convert<string>(this.Data.TryGetValue("MEMO", out row) ? this.Data["MEMO"] : "");
                    this.ManagerName = Converter.Convert<string>(this.Data.TryGetValue("MANAGER_NAME", out row) ? this.Data["MANAGER_NAME"] : "");
                    this.PayWay = Converter.Convert<int>(this.Data.TryGetValue("PAY_WAY", out row) ? this.Data["PAY_WAY"] : "");
                    // Converts to long? directly, so a missing IMAGE_ID can stay null instead of
                    // being forced to a number.
                    this.ImageId = Converter.Convert<long?>(this.Data.TryGetValue("IMAGE_ID", out row) ? this.Data["IMAGE_ID"] : null);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Resets CreateDate to the current local time when the date is clicked.
        /// </summary>
        public void UpdateDate()
        {
            this.CreateDate = DateTime.Now;
        }

        /// <summary>
        /// Lets the user pick a local image and shows it in the form by loading the file into
        /// ImageSource.
        /// </summary>
        public void UploadIamge()
        {
            var win = new Microsoft.Win32.OpenFileDialog();
            // Filter pairs alternate a display label with a pattern, giving four entries, one per
            // extension.
            win.Filter = "jpg图片|*.jpg|png图片|*.png|jpeg图片|*.jpeg|bmp图片|*.bmp";
            var result = win.ShowDialog();
            if (true == result)
            {
                string filename = win.FileName;
                // The bitmap is built from the file path turned into a URI; a cancelled dialog
                // leaves the previous image in place.
                this.ImageSource = new BitmapImage(new Uri(filename));
            }
        }
    }
}
