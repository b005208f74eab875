/*
 * Backs a WPF dialog for editing one customer and that customer's contracts. Id selects the
 * customer: Query loads the customer and payment columns into Data, sets Status, IsCheck and
 * AutoPay from it, and then calls QueryContract to fill ContractData. The selected contract (Row)
 * is copied into the editing properties by SelectionChanged. AddContact, Modify and DeleteContract
 * post JSON to the server and refresh the contract table afterwards. Save builds the customer
 * payload from Data and the two flags and closes the dialog on success. All commands are bound in
 * the constructor, which also reads the user's permissions to set the visibility and read-only
 * state.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.CM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    public class CustomerDataManagementInputViewModel : NotificationObject
    {
        /// <summary>
        /// Starts at -1 rather than null; the property raises a change notification on every set,
        /// even when the value is unchanged.
        /// </summary>
        int? _selectedIndex = -1;
        public int? SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }
        /// <summary>
        /// Bytes of a contract file picked through Upload. Null means no new file is pending:
        /// Modify then reuses the selected row's FILE_ID, and AddContact refuses to post.
        /// </summary>
        private byte[] _localTemplateFile;
        
        public DelegateCommand DownloadCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand DeleteContractCommand { get; private set; } //删除合同
        public DelegateCommand SelectionChangeCommand { get; private set; }
        public DelegateCommand ModifyCommand { get; private set; }
        public DelegateCommand UploadCommand { get; private set; }
        public DelegateCommand PictureToPDFCommand { get; private set; }
        public DelegateCommand AddContactCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// Save and Cancel receive the dialog window as their command parameter so that they can
        /// set its DialogResult or close it.
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        
        /// <summary>
        /// The customer record keyed by upper-case column names, as Query and Save read it. It
        /// starts empty, so indexing a key before Query has filled it throws KeyNotFoundException,
        /// which the callers' catch blocks show in a message box.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public byte[] LocalTemplateFile
        {
            get { return _localTemplateFile; }
            set
            {
                _localTemplateFile = value;
                RaisePropertyChanged("LocalTemplateFile");
            }
        }

        private DateTime? _endTime;
        private DateTime? _startTime;
        private DateTime? _signTime;
        private string _contractTitle;
        private string _memo;
        private string _signAddr;
        /// <summary>
        /// Contract rows of the current customer, replaced wholesale by QueryContract.
        /// DeleteContract reads an IsSelected column from it, so whatever builds this table must
        /// supply that column with text that bool.Parse accepts.
        /// </summary>
        private DataTable _contractData;
        /// <summary>
        /// The contract row selected in the grid. Download and Modify do nothing while it is null,
        /// and SelectionChanged copies its columns into the editing fields.
        /// </summary>
        private DataRowView _row;
        private bool _isDisplayM;
        private bool _autoPay;
        /// <summary>
        /// IsRead and IsEnable hold the text "true" or "false" rather than bools, and
        /// ClientManageAuth holds the text "Visible" or "Collapsed". The constructor sets all three
        /// from the user's permissions.
        /// </summary>
        private string _isRead;
        private string _isEnable;
        private string _clientManageAuth;
        private string _payaccount;
        /// <summary>
        /// Mirrors the INVOICE_PRINT column (1 gives true, 0 gives false), and Save sends it back
        /// as invoice_print.
        /// </summary>
        private bool _isCheck;
        private int? _id;
        /// <summary>
        /// Customer status read from STATUS; Query falls back to 2 when that column is null.
        /// </summary>
        private int _status;

        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        public DateTime? SignTime
        {
            get { return _signTime; }
            set
            {
                _signTime = value;
                RaisePropertyChanged("SignTime");
            }
        }

        public string ContractTitle
        {
            get { return _contractTitle; }
            set
            {
                _contractTitle = value;
                RaisePropertyChanged("ContractTitle");
            }
        }

        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        public string SignAddr
        {
            get { return _signAddr; }
            set
            {
                _signAddr = value;
                RaisePropertyChanged("SignAddr");
            }
        }

        public DataTable ContractData
        {
            get { return _contractData; }
            set
            {
                _contractData = value;
                RaisePropertyChanged("ContractData");
            }
        }

        public DataRowView Row {
            get { return _row;}
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        public bool AutoPay
        {
            get { return _autoPay; }
            set
            {
                _autoPay = value;
                RaisePropertyChanged("AutoPay");
            }
        }

        public string IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
                RaisePropertyChanged("IsRead");
            }
        }

        public string IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                RaisePropertyChanged("IsEnable");
            }
        }

        public string ClientManageAuth
        {
            get { return _clientManageAuth; }
            set
            {
                _clientManageAuth = value;
                RaisePropertyChanged("ClientManageAuth");
            }
        }

        public string Payaccount
        {
            get { return _payaccount; }
            set
            {
                _payaccount = value;
                RaisePropertyChanged("Payaccount");
            }
        }

        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                _isCheck = value;
                RaisePropertyChanged("IsCheck");
            }
        }

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Replacing the whole dictionary raises a notification, but changes to individual entries
        /// do not.
        /// </summary>
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public CustomerDataManagementInputViewModel()
        {
            // W_ClientManage decides whether the management parts are shown; W_ClientDataSpecial
            // switches the IsRead/IsEnable pair between read-only and editable.
            IsDisplayM = Core.Proxy.UserPermition.HasPermition("W_ClientManage");
            if (Core.Proxy.UserPermition.HasPermition("W_ClientDataSpecial"))
            {
                IsRead = "false";
                IsEnable = "true";
            }
            else
            {
                IsRead = "true";
                IsEnable = "false";
            }
            if (IsDisplayM)
            {
                ClientManageAuth = "Visible";
            }
            else
            {
                ClientManageAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            ModifyCommand = new DelegateCommand(Modify);
            AddContactCommand = new DelegateCommand(AddContact);
            DeleteContractCommand = new DelegateCommand(DeleteContract);
            DownloadCommand = new DelegateCommand(Download);
            UploadCommand = new DelegateCommand(Upload);
            PictureToPDFCommand = new DelegateCommand(PictureToPDF);
            SelectionChangeCommand = new DelegateCommand(SelectionChanged);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            ClearCommand = new DelegateCommand(Clear);
            // Row is still null at this point, so this call blanks every editing field and raises
            // its change notification before the dialog first binds.
            SelectionChanged();
        }

        /// <summary>
        /// 下载执行
        /// </summary>
        public void Download()
        {
            try
            {
                // Both a customer Id and a selected contract are needed; otherwise the method
                // returns without any message.
                if (Id.HasValue && Row != null)
                {
                    string FileServerURL = Core.Proxy.Language.Get("server.file.url");
                    // The cache folder is created if it is missing before each download, but the
                    // downloaded file is written to the path chosen in the save dialog.
                    string dir = AppDomain.CurrentDomain.BaseDirectory + "cache\\";
                    // Parameters bind positionally, first Row["ID"] and then Id. Each string
                    // returned in filelst is appended to the file server URL as the file's path
                    // segment.
                    string sql = @"SELECT distinct t.file_id,t.title FROM t_client_contract t where t.id=? and t.client_id=?";
                    // The list is fetched on the UI thread before the dialog opens, so a failure
                    // here lands in the outer catch and no dialog is shown.
                    var filelst = Core.Proxy.DataRequest.QueryList<string>(sql, new object[] { Row["ID"], Id });
                    Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                    sfd.DefaultExt = "pdf";
                    sfd.Filter = "pdf files|*.pdf";
                    // The contract title becomes the suggested file name; with AddExtension set,
                    // ".pdf" is appended when the user types a name without an extension.
                    sfd.FileName = Row["TITLE"].ToString();
                    sfd.AddExtension = true;
                    sfd.RestoreDirectory = true;
                    if (sfd.ShowDialog() == true)
                    {
                        // The download runs on a BackgroundWorker so that WebClient's blocking
                        // transfer does not freeze the window. Every entry in filelst is written
                        // to the same chosen path, and the open prompt appears after each one.
                        System.ComponentModel.BackgroundWorker bkworker = new System.ComponentModel.BackgroundWorker();
                        bkworker.DoWork += new DoWorkEventHandler((ee, se) =>
                        {
                            //下载操作
                            foreach (string file in filelst)
                            {
                                try
                                {
                                    if (!Directory.Exists(dir))
                                    {
                                        Directory.CreateDirectory(dir);
                                    }
                                    System.Net.WebClient wc = new System.Net.WebClient();
                                    // For a file entry of abc, the request goes to the
                                    // server.file.url value followed by "/abc". DownloadFile
                                    // replaces any existing file at the target path.
                                    wc.DownloadFile(FileServerURL + "/" + file, sfd.FileName);

                                    if (MessageBox.Show(Core.Proxy.Language.Get("Lang.DownloadCompletedOpenNow"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        // Passing a document path to Process.Start opens it with
                                        // the program the shell associates with .pdf files.
                                        Process.Start(sfd.FileName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure is shown per file and the loop moves on to the
                                    // next entry, so one bad file does not stop the others.
                                    MessageBox.Show(ex.Message);
                                }
                            }
                        });
                        // The completion handler is empty, so nothing on the view model changes
                        // after the downloads finish.
                        bkworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((ew, sw) =>
                        {

                        });
                        bkworker.RunWorkerAsync();
                    }//end done
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the query and dialog setup only; exceptions inside DoWork
                // are handled by the worker's own catch.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // Resets the same fields that SelectionChanged blanks for a null Row, but Row and
            // ContractData are left as they are, so the grid selection stays.
            ContractTitle = null;
            SignTime = null;
            SignAddr = null;
            StartTime = null;
            EndTime = null;
            LocalTemplateFile = null;
            Memo = null;
        }


        /// <summary>
        /// 删除合同执行
        /// </summary>
        public void DeleteContract()
        {
            try
            {
                // Keeps the rows whose IsSelected text parses as true. bool.Parse throws on
                // anything other than True or False in any case, including the empty string from a
                // DBNull cell, and a null ContractData also throws. Both go to the outer catch.
                var ids = ContractData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (ids.Count > 0)
                {
                    MessageBoxResult m = MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Data"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (m == MessageBoxResult.OK)
                    {
                        // Builds one {"id": n} object per selected row, so selected ids "12" and
                        // "15" serialise to [{"id":12},{"id":15}]. long.Parse throws on
                        // non-numeric ids before any request is sent.
                        List<dynamic> NewData = new List<dynamic>();
                        foreach (var id in ids)
                        {
                            Dictionary<string, long> kv = new Dictionary<string, long>();
                            kv.Add("id", long.Parse(id.ToString()));
                            NewData.Add(kv);
                        }
                        try
                        {
                            string json = JsonConvert.SerializeObject(NewData);
                            var t = Core.Proxy.DataRequest.Post<int?>("/client/contract/delete", json, timeout: 300000);
                            if (t.Status == "success")
                            {
                                Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                // Success runs the full Query, which reloads Data, Status, IsCheck
                                // and AutoPay as well as the contract table, so unsaved edits to
                                // customer fields are replaced by stored values.
                                Query();
                            }
                            else
                            {
                                // On failure the server's message is appended after a space, and
                                // the contract table is not reloaded.
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + t.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called once by the constructor and by the selection-change command. With a row selected
        /// it converts each column through Core.Proxy.Converter. LocalTemplateFile is only cleared
        /// in the null branch, so a file picked earlier stays pending after another contract is
        /// selected.
        /// </summary>
        public void SelectionChanged()
        {
            if (Row == null)
            {
                ContractTitle = null;
                SignTime = null;
                SignAddr = null;
                StartTime = null;
                EndTime = null;
                LocalTemplateFile = null;
                Memo = null;
            }
            else
            {
                ContractTitle = Core.Proxy.Converter.Convert<string>(Row["TITLE"]);
                SignTime = Core.Proxy.Converter.Convert<DateTime?>(Row["SIGN_DATE"]);
                SignAddr = Core.Proxy.Converter.Convert<string>(Row["SIGN_ADDRESS"]);
                StartTime = Core.Proxy.Converter.Convert<DateTime?>(Row["START_DATE"]);
                EndTime = Core.Proxy.Converter.Convert<DateTime?>(Row["END_DATE"]);
                Memo = Core.Proxy.Converter.Convert<string>(Row["MEMO"]);
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Modify()
        {
            // Modify needs both a selected contract and a customer Id and returns silently if
            // either is missing.
            if (Row == null)
            {
                return;
            }
            if (!Id.HasValue)
            {
                return;
            }
            // Sign date and address are checked in that order, and only the first missing one is
            // reported. Only a null address is rejected, so an empty string passes.
            if (!SignTime.HasValue)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.SignIime"));
            }
            else if (SignAddr == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.SignAddr"));
            }
            else
            {
                // With no newly picked file, the row's existing FILE_ID is sent back unchanged.
                // Otherwise the new bytes are sent as Base64 in the same field; for example, the
                // two bytes 0x41 0x42 become "QUI=".
                object file_id = null;
                if (LocalTemplateFile == null)
                {
                    file_id = Row["FILE_ID"];
                }
                else
                {
                    file_id = Convert.ToBase64String(LocalTemplateFile);
                }
                // The user must confirm before anything is posted; Cancel leaves the fields and
                // the table untouched.
                MessageBoxResult result = MessageBox.Show(Core.Proxy.Language.Get("Lang.CheckDocumentsWithInformation"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    // The address goes out under the JSON name sign_addr, while AddContact sends
                    // it as sign_address. Newtonsoft writes null date fields as JSON null.
                    var row = new
                    {
                        id = Row["ID"],
                        client_id = Id,
                        title = ContractTitle,
                        sign_date = SignTime,
                        sign_addr = SignAddr,
                        start_date = StartTime,
                        end_date = EndTime,
                        file_id = file_id,
                        memo = Memo
                    };

                    string json = JsonConvert.SerializeObject(row);
                    var t = Core.Proxy.DataRequest.Post<int?>("/client/contract/update", json, timeout: 300000);
                    if (t.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.UpdateSuccess"));
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed") + ":" + t.Message);
                    }
                    // The contract table is reloaded whether the update succeeded or failed, so
                    // the grid shows what the server now holds.
                    QueryContract();
                }
            }
        }

        /// <summary>
        /// 上传
        /// </summary>
        public void Upload()
        {
            // The picked bytes are taken only when the upload dialog returns true; cancelling
            // keeps whatever file was pending before.
            UploadContact uploadContact = new UploadContact();
            if (uploadContact.ShowDialog() == true)
            {
                LocalTemplateFile = uploadContact.LocalTemplateFile;
            }
        }

        public void PictureToPDF()
        {
            Process p = new Process();//创建进程对象  

            string path = AppDomain.CurrentDomain.BaseDirectory;
            // The executable is looked up in the application's base directory, and the method does
            // not wait for the process to exit.
            p.StartInfo.FileName = path+ "图片转PDF.exe";
            p.Start();
        }

        /// <summary>
        /// 添加
        /// </summary>
        public void AddContact()
        {

            // Checks run in order: customer Id (silent return), sign date, sign address, then
            // contract file. The first missing item stops the add.
            if (!Id.HasValue)
            {
                return;
            }
            else if (!SignTime.HasValue)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.SignIime"));
            }
            else if (SignAddr == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.SignAddr"));
            }
            else
            {
                if (LocalTemplateFile == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ContractFile"));
                    return;
                }
                // No contract id is sent, and the whole file travels inside the JSON as Base64 in
                // file_id.
                var row = new
                {
                    client_id = Id,
                    title = ContractTitle,
                    sign_date = SignTime,
                    sign_address = SignAddr,
                    start_date = StartTime,
                    end_date = EndTime,
                    file_id = Convert.ToBase64String(LocalTemplateFile),
                    memo = Memo
                };
                string json = JsonConvert.SerializeObject(row);
                var rt = Core.Proxy.DataRequest.Post<int?>("/client/contract", json, timeout: 300000);
                if (rt.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.AddSuccess"));
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed") + ":" + rt.Message);
                }
                // Reloaded on both success and failure, as Modify does.
                QueryContract();
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Without an Id nothing is loaded, and Data keeps its earlier contents.
            if (!Id.HasValue)
            {
                return;
            }
            try
            {
                // The inner join means the customer is only found together with a matching
                // t_client_payment row, which supplies auto_pay next to the t_client columns.
                string sql = @"
                                select o.*, p.auto_pay
                                          from t_client o
                                         inner join t_client_payment p
                                            on o.id = p.client_id
                                         where o.id = ?";
                Data = Core.Proxy.DataRequest.QueryDictionary(sql, new object[] { Id }, true);
                // A null STATUS falls back to 2. If the key is absent altogether, the dictionary
                // indexer throws and the catch below shows the error.
                if (Data["STATUS"] != null)
                {
                    Status = Core.Proxy.Converter.Convert<int>(Data["STATUS"]);
                }
                else
                {
                    Status = 2;
                }
                // Only 1 and 0 change IsCheck. Null or any other value leaves it holding the state
                // from before this query, and the AUTO_PAY switch below treats AutoPay the same
                // way.
                switch (Core.Proxy.Converter.Convert<int?>(Data["INVOICE_PRINT"]))
                {
                    case 1:
                        IsCheck = true;
                        break;
                    case 0:
                        IsCheck = false;
                        break;
                    default:
                        break;
                }
                switch (Core.Proxy.Converter.Convert<int?>(Data["AUTO_PAY"]))
                {
                    case 1:
                        AutoPay = true;
                        break;
                    case 0:
                        AutoPay = false;
                        break;
                    default:
                        break;
                }
                // Contracts are loaded last, and only when every customer step above succeeded;
                // any exception skips them.
                QueryContract();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }
        }


        public void QueryContract()
        {
            // Id is formatted straight into the SQL text, so an Id of 42 produces "where
            // t.client_id=42". The callers shown reach this method only with Id set.
            string sql = string.Format(@"select t.id,
                                       t.file_id,
                                       t.title,
                                       t.sign_date,
                                       t.sign_address,
                                       t.start_date,
                                       t.end_date,
                                       t.memo
                                  from t_client_contract t
                                 where t.client_id={0}", Id);
            // The second argument goes to Query along with the SQL. DeleteContract relies on the
            // resulting table having an IsSelected column.
            ContractData = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            // autoP is 1 exactly when IsCheck is true and is sent as invoice_print. isC is 1
            // exactly when AutoPay is true and is sent as auto_pay.
            int autoP = 0;
            if (!IsCheck)
            {
                IsCheck = false;
                autoP = 0;
            }
            else
            {
                autoP = 1;
            }
            int isC = 0;
            if (AutoPay == false)
            {
                // When AutoPay is false the invoice checkbox is also cleared on screen. autoP was
                // already computed from the earlier IsCheck value, so this does not change what is
                // sent as invoice_print.
                IsCheck = false;
                isC = 0;
            }
            else
            {
                isC = 1;
            }


            // An Id of 0 takes the add branch. A null Id compares unequal to 0 and so takes the
            // update branch with a null id.
            if (Id == 0) //新加入
            {
                try
                {
                    // Every field is read from Data by upper-case key, and legal_person_id reads
                    // the key LEGAO_PERSON_ID as written. Any missing key throws
                    // KeyNotFoundException, which the catch below shows.
                    var row = new
                    {
                        name = Core.Proxy.Converter.Convert<string>(Data["NAME"]),
                        mobile_phone = Core.Proxy.Converter.Convert<string>(Data["MOBILE_PHONE"]),
                        email = Core.Proxy.Converter.Convert<string>(Data["EMAIL"]),
                        manager_name = Core.Proxy.Converter.Convert<string>(Data["MANAGER_NAME"]),
                        service_user_name = Core.Proxy.Converter.Convert<string>(Data["SERVICE_USER_NAME"]),
                        pickup_user_name = Core.Proxy.Converter.Convert<string>(Data["PICKUP_USER_NAME"]),
                        source = Core.Proxy.Converter.Convert<string>(Data["SOURCE"]),
                        type = Core.Proxy.Converter.Convert<string>(Data["TYPE"]),
                        settlement_mode = Core.Proxy.Converter.Convert<string>(Data["SETTLEMENT_MODE"]),
                        settler_name = Core.Proxy.Converter.Convert<string>(Data["SETTLER_NAME"]),
                        country = Core.Proxy.Converter.Convert<string>(Data["COUNTRY"]),
                        province = Core.Proxy.Converter.Convert<string>(Data["PROVINCE"]),
                        city = Core.Proxy.Converter.Convert<string>(Data["CITY"]),
                        address = Core.Proxy.Converter.Convert<string>(Data["ADDRESS"]),
                        postcode = Core.Proxy.Converter.Convert<string>(Data["POSTCODE"]),
                        qq = Core.Proxy.Converter.Convert<string>(Data["QQ"]),
                        wechat = Core.Proxy.Converter.Convert<string>(Data["WECHAT"]),
                        msn = Core.Proxy.Converter.Convert<string>(Data["MSN"]),
                        skype = Core.Proxy.Converter.Convert<string>(Data["SKYPE"]),
                        telephone = Core.Proxy.Converter.Convert<string>(Data["TELEPHONE"]),
                        fax = Core.Proxy.Converter.Convert<string>(Data["FAX"]),
                        sender_name = Core.Proxy.Converter.Convert<string>(Data["SENDER_NAME"]),
                        sender_country = Core.Proxy.Converter.Convert<string>(Data["SENDER_COUNTRY"]),
                        sender_province = Core.Proxy.Converter.Convert<string>(Data["SENDER_PROVINCE"]),
                        sender_city = Core.Proxy.Converter.Convert<string>(Data["SENDER_CITY"]),
                        sender_address = Core.Proxy.Converter.Convert<string>(Data["SENDER_ADDRESS"]),
                        sender_postcode = Core.Proxy.Converter.Convert<string>(Data["SENDER_POSTCODE"]),
                        sender_sms = Core.Proxy.Converter.Convert<string>(Data["SENDER_SMS"]),
                        sender_phone = Core.Proxy.Converter.Convert<string>(Data["SENDER_PHONE"]),
                        feature = Core.Proxy.Converter.Convert<string>(Data["FEATURE"]),
                        credit_status = Core.Proxy.Converter.Convert<int?>(Data["CREDIT_STATUS"]),
                        credit_limit = Core.Proxy.Converter.Convert<decimal?>(Data["CREDIT_LIMIT"]),
                        paydays = Core.Proxy.Converter.Convert<int?>(Data["PAYDAYS"]),
                        invoice_print = autoP,        //发票打印
                        auto_pay = isC,
                        invoice_type = Core.Proxy.Converter.Convert<int?>(Data["INVOICE_TYPE"]),
                        invoice_title = Core.Proxy.Converter.Convert<int?>(Data["INVOICE_TITLE"]),
                        taxpayer_num = Core.Proxy.Converter.Convert<string>(Data["TAXPAYER_NUM"]),
                        taxpayer_name = Core.Proxy.Converter.Convert<string>(Data["TAXPAYER_NAME"]),
                        taxpayer_phone = Core.Proxy.Converter.Convert<string>(Data["TAXPAYER_PHONE"]),
                        business_license = Core.Proxy.Converter.Convert<string>(Data["BUSINESS_LICENSE"]),
                        legal_person = Core.Proxy.Converter.Convert<string>(Data["LEGAL_PERSON"]),
                        legal_person_id = Core.Proxy.Converter.Convert<string>(Data["LEGAO_PERSON_ID"]),
                        ceo_name = Core.Proxy.Converter.Convert<string>(Data["CEO_NAME"]),
                        bank_name = Core.Proxy.Converter.Convert<string>(Data["BANK_NAME"]),
                        bank_account = Core.Proxy.Converter.Convert<string>(Data["BANK_ACCOUNT"]),
                        memo = Core.Proxy.Converter.Convert<string>(Data["MEMO"]),
                        status = Core.Proxy.Converter.Convert<int?>(Status)

                    };
                    // The name is checked only after the payload is built, so a missing key is
                    // reported before a blank name. A blank or whitespace name stops without
                    // posting.
                    if (string.IsNullOrWhiteSpace(row.name))
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                        return;
                    }
                    string json = JsonConvert.SerializeObject(row);
                    Core.Proxy.Result<int?> rt= Core.Proxy.DataRequest.Post<int?>("/client/add", json, timeout: 300000);
                    if (rt.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.AddSuccess"));
                        // Setting DialogResult closes a window opened with ShowDialog and reports
                        // success to its opener; on failure the dialog stays open for correction.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed") + ":" + rt.Message);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else
            {
                try
                {
                    // Same payload as the add branch plus the customer id, posted to the update
                    // endpoint.
                    var row = new
                    {
                        id = Core.Proxy.Converter.Convert<int?>(Id),
                        name = Core.Proxy.Converter.Convert<string>(Data["NAME"]),
                        mobile_phone = Core.Proxy.Converter.Convert<string>(Data["MOBILE_PHONE"]),
                        email = Core.Proxy.Converter.Convert<string>(Data["EMAIL"]),
                        manager_name = Core.Proxy.Converter.Convert<string>(Data["MANAGER_NAME"]),
                        service_user_name = Core.Proxy.Converter.Convert<string>(Data["SERVICE_USER_NAME"]),
                        pickup_user_name = Core.Proxy.Converter.Convert<string>(Data["PICKUP_USER_NAME"]),
                        source = Core.Proxy.Converter.Convert<string>(Data["SOURCE"]),
                        type = Core.Proxy.Converter.Convert<string>(Data["TYPE"]),
                        settlement_mode = Core.Proxy.Converter.Convert<string>(Data["SETTLEMENT_MODE"]),
                        settler_name = Core.Proxy.Converter.Convert<string>(Data["SETTLER_NAME"]),
                        country = Core.Proxy.Converter.Convert<string>(Data["COUNTRY"]),
                        province = Core.Proxy.Converter.Convert<string>(Data["PROVINCE"]),
                        city = Core.Proxy.Converter.Convert<string>(Data["CITY"]),
                        address = Core.Proxy.Converter.Convert<string>(Data["ADDRESS"]),
                        postcode = Core.Proxy.Converter.Convert<string>(Data["POSTCODE"]),
                        qq = Core.Proxy.Converter.Convert<string>(Data["QQ"]),
                        wechat = Core.Proxy.Converter.Convert<string>(Data["WECHAT"]),
                        msn = Core.Proxy.Converter.Convert<string>(Data["MSN"]),
                        skype = Core.Proxy.Converter.Convert<string>(Data["SKYPE"]),
                        telephone = Core.Proxy.Converter.Convert<string>(Data["TELEPHONE"]),
                        fax = Core.Proxy.Converter.Convert<string>(Data["FAX"]),
                        sender_name = Core.Proxy.Converter.Convert<string>(Data["SENDER_NAME"]),
                        sender_country = Core.Proxy.Converter.Convert<string>(Data["SENDER_COUNTRY"]),
                        sender_province = Core.Proxy.Converter.Convert<string>(Data["SENDER_PROVINCE"]),
                        sender_city = Core.Proxy.Converter.Convert<string>(Data["SENDER_CITY"]),
                        sender_address = Core.Proxy.Converter.Convert<string>(Data["SENDER_ADDRESS"]),
                        sender_postcode = Core.Proxy.Converter.Convert<string>(Data["SENDER_POSTCODE"]),
                        sender_sms = Core.Proxy.Converter.Convert<string>(Data["SENDER_SMS"]),
                        sender_phone = Core.Proxy.Converter.Convert<string>(Data["SENDER_PHONE"]),
                        feature = Core.Proxy.Converter.Convert<string>(Data["FEATURE"]),
                        credit_status = Core.Proxy.Converter.Convert<int?>(Data["CREDIT_STATUS"]),
                        credit_limit = Core.Proxy.Converter.Convert<decimal?>(Data["CREDIT_LIMIT"]),
                        paydays = Core.Proxy.Converter.Convert<int?>(Data["PAYDAYS"]),
                        invoice_print = autoP,        //发票打印
                        auto_pay = isC,
                        invoice_type = Core.Proxy.Converter.Convert<int?>(Data["INVOICE_TYPE"]),
                        invoice_title = Core.Proxy.Converter.Convert<int?>(Data["INVOICE_TITLE"]),
                        taxpayer_num = Core.Proxy.Converter.Convert<string>(Data["TAXPAYER_NUM"]),
                        taxpayer_name = Core.Proxy.Converter.Convert<string>(Data["TAXPAYER_NAME"]),
                        taxpayer_phone = Core.Proxy.Converter.Convert<string>(Data["TAXPAYER_PHONE"]),
                        business_license = Core.Proxy.Converter.Convert<string>(Data["BUSINESS_LICENSE"]),
                        legal_person = Core.Proxy.Converter.Convert<string>(Data["LEGAL_PERSON"]),
                        legal_person_id = Core.Proxy.Converter.Convert<string>(Data["LEGAO_PERSON_ID"]),
                        ceo_name = Core.Proxy.Converter.Convert<string>(Data["CEO_NAME"]),
                        bank_name = Core.Proxy.Converter.Convert<string>(Data["BANK_NAME"]),
                        bank_account = Core.Proxy.Converter.Convert<string>(Data["BANK_ACCOUNT"]),
                        memo = Core.Proxy.Converter.Convert<string>(Data["MEMO"]),
                        status = Core.Proxy.Converter.Convert<int?>(Status)

                    };
                    if (string.IsNullOrWhiteSpace(row.name))
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                        return;
                    }
                    string json = JsonConvert.SerializeObject(row);
                    Core.Proxy.Result<int?> rt= Core.Proxy.DataRequest.Post<int?>("/client/update", json, timeout: 300000);
                    if (rt.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        // Unlike the add branch, an update failure does not show the server's
                        // message.
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed"));
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        public void Cancel(Window win)
        {
            // Closes without setting DialogResult, so the opener's ShowDialog does not report true
            // and nothing is saved.
            win.Close();
        }
    }
}
