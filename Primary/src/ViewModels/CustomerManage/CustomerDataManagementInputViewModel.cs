/*
 * Backs a WPF dialog that shows and saves one full customer record. The caller sets Id and then
 * runs Query, which loads one t_client row and its payment account into Data, keyed by upper-case
 * column names. Query also copies the status, invoice-print and auto-pay columns into Status,
 * IsCheck and IsWithhold, which are bound separately. Save reads the same keys back out of Data
 * and adds those three properties. It then posts JSON to /client/add when Id is 0, or to
 * /client/update otherwise, closing the window with a true DialogResult on success. Errors are
 * shown in message boxes and are never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System.Windows;
using System.Speech.Synthesis;
using Newtonsoft.Json.Linq;

namespace Primary.ViewModels.CustomerManage
{
    /// <summary>
    /// 客户资料管理子界面ViewModel
    /// </summary>
    public class CustomerDataManagementInputViewModel : NotificationObject
    {
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }

        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// Runs GetKey, which replaces Key with a fresh 16-character value. Like the other
        /// commands, it has no can-execute check, so it is always enabled.
        /// </summary>
        public DelegateCommand GetKeyCommand { get; private set; }

        /// <summary>
        /// Three-state flag. Query sets it to true or false only when AUTO_PAY holds a value, so it
        /// stays null for a record without one. Save treats null the same as false and sends
        /// autoPay 0.
        /// </summary>
        private bool? _IsWithhold;
        public bool? IsWithhold
        {
            get
            {
                return _IsWithhold;
            }
            set
            {
                _IsWithhold = value;
                this.RaisePropertyChanged("IsWithhold");
            }
        }

        private bool _isDisplayM = false;
        /// <summary>
        /// 是否显示标记（黄色心形标记或铜牌标记或银牌标记或金牌标记）
        /// </summary>
        public bool IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// 客户管理权限
        /// </summary>
        private string _clientManageAuth;
        public string ClientManageAuth
        {
            get
            {
                return _clientManageAuth;
            }
            set
            {
                _clientManageAuth = value;
                this.RaisePropertyChanged("ClientManageAuth");
            }
        }

        /// <summary>
        /// Mirrors the INVOICE_PRINT column. Query sets it only for 0 or 1, and Save turns it back
        /// into invoice_print 1 or 0, so Data["INVOICE_PRINT"] is never sent itself.
        /// </summary>
        private bool _isCheck = false;
        /// <summary>
        /// 开启发票打印
        /// </summary>
        public bool IsCheck
        {
            get
            {
                return _isCheck;
            }
            set
            {
                _isCheck = value;
                this.RaisePropertyChanged("IsCheck");
            }
        }

        /// <summary>
        /// Selects the mode for both methods. Query loads nothing while it is null. Save adds a new
        /// customer when it is 0 and updates in every other case, sending this value as the id.
        /// </summary>
        private int? _id = null;
        public int? Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// Written only by GetKey; the change notification lets a bound field show each newly
        /// generated value.
        /// </summary>
        private string _key = null;
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                this.RaisePropertyChanged("Key");
            }
        }

        /// <summary>
        /// 客户状态添加
        /// </summary>
        private int _status;

        /// <summary>
        /// Save sends this property as the status field instead of Data["STATUS"], so a status edit
        /// reaches the server only through Status. Query sets it from the loaded row, or to 2 when
        /// that column is null.
        /// </summary>
        public int Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }


        /// <summary>
        /// Holds the record as column name to value, with upper-case keys such as "NAME". Query
        /// replaces the whole dictionary rather than filling it. Save reads each field through the
        /// indexer, which throws when a key is absent, so every key Save reads must already exist,
        /// for example from a loaded row.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        private int reruenValue;
        /// <summary>
        /// 1，返回客户编辑界面（可以编辑资料）时
        /// 2，返回查询界面时
        /// 3，一进入编辑界面就是【转存】，只显示保存按钮没有转存按钮
        /// 4，不转存的都是查询界面进去的编辑界面
        /// </summary>
        public int ReruenValue
        {
            get
            {
                return reruenValue;
            }
            set
            {
                reruenValue = value;
                this.RaisePropertyChanged("ReruenValue");
            }
        }



        /// <summary>
        /// Binds each command to its method; SaveCommand and CancelCommand receive the dialog's
        /// Window as their parameter.
        /// </summary>
        public CustomerDataManagementInputViewModel()
        {

            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            GetKeyCommand = new DelegateCommand(GetKey);
            CancelCommand = new DelegateCommand<Window>(Cancel);

        }

        public void Query()
        {
            // Without an Id there is no row to read, so Data, Status and the flags keep whatever
            // values they already had.
            if (this.Id != null)
            {
                try
                {
                    // The id column is taken from o.auth_id, not o.id, so Data["ID"] need not
                    // equal Id. The left join keeps the client even when no payment row with a
                    // null bill_type matches, leaving pay_account null.
                    string sql = @"
                                select o.auth_id id,
                                       o.name,
                                       o.mobile_phone,
                                       o.email,
                                       o.manager_name,
                                       o.service_user_name,
                                       o.pickup_user_name,
                                       o.source,
                                       o.type,
                                       o.settlement_mode,
                                       o.settler_name,
                                       o.country,
                                       o.province,
                                       o.city,
                                       o.address,
                                       o.postcode,
                                       o.qq,
                                       o.wechat,
                                       o.msn,
                                       o.skype,
                                       o.telephone,
                                       o.fax,
                                       o.sender_name,
                                       o.sender_country,
                                       o.sender_province,
                                       o.sender_city,
                                       o.sender_address,
                                       o.sender_postcode,
                                       o.sender_sms,
                                       o.sender_phone,
                                       o.feature,
                                       o.credit_status,
                                       o.credit_limit,
                                       o.paydays,
                                       o.invoice_print,
                                       o.invoice_type,
                                       o.invoice_title,
                                       o.taxpayer_num,
                                       o.taxpayer_name,
                                       o.taxpayer_phone,
                                       o.business_license,
                                       o.legal_person,
                                       o.legao_person_id,
                                       o.ceo_name,
                                       o.bank_name,
                                       o.bank_account,
                                       o.create_user,
                                       o.create_date,
                                       o.modify_user,
                                       o.modify_date,
                                       o.status,
                                       o.memo,
                                       o.auth_id,
                                       p.pay_account,
                                       o.is_cooperation,
                                       o.auto_pay
                                  from t_client o
                                 left join t_client_payment p
                                    on o.id = p.client_id and p.bill_type is null
                                 where o.id =?";
                    // Id fills the single ? placeholder. Assigning Data raises change
                    // notification, so bindings reread every field from the new dictionary.
                    this.Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
                    // Falls back to 2 when the column is null. For example, a row with STATUS null
                    // shows status 2 and, if saved unchanged, sends status 2.
                    if (this.Data["STATUS"] != null)
                    {
                        Status = Converter.Convert<int>(this.Data["STATUS"]);
                    }
                    else
                    {
                        Status = 2;
                    }
                    // Only 0 and 1 change IsCheck. A null or any other number leaves it at its
                    // current value, which may have been set by an earlier Query.
                    if (Converter.Convert<int?>(this.Data["INVOICE_PRINT"]) != null)
                    {
                        switch (Converter.Convert<int?>(this.Data["INVOICE_PRINT"]))
                        {
                            case 0:
                                IsCheck = false;
                                break;
                            case 1:
                                IsCheck = true;
                                break;
                        }
                    }
                    // The value is turned into text and then into an int. 1 gives true, and any
                    // other number gives false, so 0 and 2 both clear IsWithhold. A null column
                    // leaves IsWithhold unchanged.
                    if (this.Data["AUTO_PAY"] != null)
                    {
                        int tmp = Converter.Convert<int>(this.Data["AUTO_PAY"].ToString());
                        IsWithhold = tmp.Equals(1) ? true : false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a failed query or a missing column key, ends here. If
                    // the throw happens after Data was replaced, the new row is shown while Status
                    // or the flags may still hold older values.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win">窗口</param>
        public void Save(Window win)
        {
            // IsSP carries the invoice-print flag into both payloads as an int: IsCheck true gives
            // 1 and false gives 0.
            int IsSP;//是否开启发票打印
            if (IsCheck)
            {
                IsSP = 1;
            }
            else
            {
                IsCheck = false;
                IsSP = 0;
            }
            // Only an Id of exactly 0 takes the add path. Any other value, including null, falls
            // into the update path and is sent as the id.
            if (Id == 0) //新增
            {
                try
                {
                    // Each field is read from Data by its upper-case key. An absent key throws
                    // KeyNotFoundException, which the catch below shows as a message, so nothing
                    // is posted.
                    string name = Converter.Convert<string>(this.Data["NAME"]);
                    string mobile_phone = Converter.Convert<string>(this.Data["MOBILE_PHONE"]);
                    string email = Converter.Convert<string>(this.Data["EMAIL"]);
                    string manager_name = Converter.Convert<string>(this.Data["MANAGER_NAME"]);
                    string service_user_name = Converter.Convert<string>(this.Data["SERVICE_USER_NAME"]);
                    string pickup_user_name = Converter.Convert<string>(this.Data["PICKUP_USER_NAME"]);
                    string source = Converter.Convert<string>(this.Data["SOURCE"]);
                    string type = Converter.Convert<string>(this.Data["TYPE"]);
                    string settlement_mode = Converter.Convert<string>(this.Data["SETTLEMENT_MODE"]);
                    string settler_name = Converter.Convert<string>(this.Data["SETTLER_NAME"]);
                    string country = Converter.Convert<string>(this.Data["COUNTRY"]);
                    string province = Converter.Convert<string>(this.Data["PROVINCE"]);
                    string city = Converter.Convert<string>(this.Data["CITY"]);
                    string address = Converter.Convert<string>(this.Data["ADDRESS"]);
                    string postcode = Converter.Convert<string>(this.Data["POSTCODE"]);
                    string qq = Converter.Convert<string>(this.Data["QQ"]);
                    string wechat = Converter.Convert<string>(this.Data["WECHAT"]);
                    string msn = Converter.Convert<string>(this.Data["MSN"]);
                    string skype = Converter.Convert<string>(this.Data["SKYPE"]);
                    string telephone = Converter.Convert<string>(this.Data["TELEPHONE"]);
                    string fax = Converter.Convert<string>(this.Data["FAX"]);
                    string sender_name = Converter.Convert<string>(this.Data["SENDER_NAME"]);
                    string sender_country = Converter.Convert<string>(this.Data["SENDER_COUNTRY"]);
                    string sender_province = Converter.Convert<string>(this.Data["SENDER_PROVINCE"]);
                    string sender_city = Converter.Convert<string>(this.Data["SENDER_CITY"]);
                    string sender_address = Converter.Convert<string>(this.Data["SENDER_ADDRESS"]);
                    string sender_postcode = Converter.Convert<string>(this.Data["SENDER_POSTCODE"]);
                    string sender_sms = Converter.Convert<string>(this.Data["SENDER_SMS"]);
                    string sender_phone = Converter.Convert<string>(this.Data["SENDER_PHONE"]);
                    string feature = Converter.Convert<string>(this.Data["FEATURE"]);
                    // Numeric fields are converted to nullable int or decimal, so the JSON can
                    // carry null for them. credit_limit as decimal? keeps fractional amounts such
                    // as 1500.50.
                    int? credit_status = Converter.Convert<int?>(this.Data["CREDIT_STATUS"]);
                    decimal? credit_limit = Converter.Convert<decimal?>(this.Data["CREDIT_LIMIT"]);
                    int? paydays = Converter.Convert<int?>(this.Data["PAYDAYS"]);
                    // Taken from IsCheck through IsSP, not from Data, so only the checkbox decides
                    // the value sent.
                    int invoice_print = IsSP;
                    int? invoice_type = Converter.Convert<int?>(this.Data["INVOICE_TYPE"]);
                    int? invoice_title = Converter.Convert<int?>(this.Data["INVOICE_TITLE"]);
                    string taxpayer_num = Converter.Convert<string>(this.Data["TAXPAYER_NUM"]);
                    string taxpayer_name = Converter.Convert<string>(this.Data["TAXPAYER_NAME"]);
                    string taxpayer_phone = Converter.Convert<string>(this.Data["TAXPAYER_PHONE"]);
                    string business_license = Converter.Convert<string>(this.Data["BUSINESS_LICENSE"]);
                    string legal_person = Converter.Convert<string>(this.Data["LEGAL_PERSON"]);
                    string legao_person_id = Converter.Convert<string>(this.Data["LEGAO_PERSON_ID"]);
                    string ceo_name = Converter.Convert<string>(this.Data["CEO_NAME"]);
                    string bank_name = Converter.Convert<string>(this.Data["BANK_NAME"]);
                    string bank_account = Converter.Convert<string>(this.Data["BANK_ACCOUNT"]);
                    string memo = Converter.Convert<string>(this.Data["MEMO"]);
                    int? status = Converter.Convert<int?>(this.Status);//客户状态添加
                    // IsWithhold true gives 1; false and null both give 0.
                    int? autopay = Converter.Convert<int?>(IsWithhold == true ? 1 : 0); //是否自动扣款
                    // Json.NET uses the anonymous type's property names as the JSON keys, so
                    // renaming one here renames the key sent. autoPay is the only camel-case key
                    // among them.
                    var parameter = new
                    {
                        name = name,
                        mobile_phone = mobile_phone,
                        email = email,
                        manager_name = manager_name,
                        service_user_name = service_user_name,
                        pickup_user_name = pickup_user_name,
                        source = source,
                        type = type,
                        settlement_mode = settlement_mode,
                        settler_name = settler_name,
                        country = country,
                        province = province,
                        city = city,
                        address = address,
                        postcode = postcode,
                        qq = qq,
                        wechat = wechat,
                        msn = msn,
                        skype = skype,
                        telephone = telephone,
                        fax = fax,
                        sender_name = sender_name,
                        sender_country = sender_country,
                        sender_province = sender_province,
                        sender_city = sender_city,
                        sender_address = sender_address,
                        sender_postcode = sender_postcode,
                        sender_sms = sender_sms,
                        sender_phone = sender_phone,
                        feature = feature,
                        credit_status = credit_status,
                        credit_limit = credit_limit,
                        paydays = paydays,
                        invoice_print = invoice_print,
                        invoice_type = invoice_type,
                        invoice_title = invoice_title,
                        taxpayer_num = taxpayer_num,
                        taxpayer_name = taxpayer_name,
                        taxpayer_phone = taxpayer_phone,
                        business_license = business_license,
                        legal_person = legal_person,
                        legao_person_id = legao_person_id,
                        ceo_name = ceo_name,
                        bank_name = bank_name,
                        bank_account = bank_account,
                        memo = memo,
                        status = status, //客户状态添加
                        autoPay = autopay
                    };
                    //增加判断 客户名为空“请输入{0} + 客户名称”
                    if (string.IsNullOrWhiteSpace(parameter.name))
                    {
                        // The name check runs only after every field has been read, so a missing
                        // key fails first. Whitespace-only names such as "  " are rejected too,
                        // and the window stays open for correction.
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                        return;
                    }
                    // With default settings, Json.NET writes null fields as null rather than
                    // dropping them, so every key in the anonymous object is sent.
                    string body = JsonConvert.SerializeObject(parameter);
                    // The response is typed as int?, but only its Status and Message are read
                    // here.
                    var result = DataRequest.Post<int?>("/client/add", body, 300000, true);
                    // Only the exact text "success" counts as success. Any other status shows the
                    // failure text with the server's Message appended after a colon.
                    if (result.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.AddSuccess"));
                        // Setting DialogResult on a window opened with ShowDialog closes it and
                        // makes ShowDialog return true. A failed add leaves the window open so the
                        // user can try again.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + result.Message);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from reading Data, serializing or posting are shown as their
                    // message only, and the window stays open.
                    MessageBox.Show(ex.Message);
                }
            }
            else //修改
            {
                try
                {
                    // The update sends this.Id as id. Data["ID"] holds the auth_id column from
                    // Query, so the two values may differ.
                    int? id = Converter.Convert<int?>(this.Id);
                    string name = Converter.Convert<string>(this.Data["NAME"]);
                    string mobile_phone = Converter.Convert<string>(this.Data["MOBILE_PHONE"]);
                    string email = Converter.Convert<string>(this.Data["EMAIL"]);
                    string manager_name = Converter.Convert<string>(this.Data["MANAGER_NAME"]);
                    string service_user_name = Converter.Convert<string>(this.Data["SERVICE_USER_NAME"]);
                    string pickup_user_name = Converter.Convert<string>(this.Data["PICKUP_USER_NAME"]);
                    string source = Converter.Convert<string>(this.Data["SOURCE"]);
                    string type = Converter.Convert<string>(this.Data["TYPE"]);
                    string settlement_mode = Converter.Convert<string>(this.Data["SETTLEMENT_MODE"]);
                    string settler_name = Converter.Convert<string>(this.Data["SETTLER_NAME"]);
                    string country = Converter.Convert<string>(this.Data["COUNTRY"]);
                    string province = Converter.Convert<string>(this.Data["PROVINCE"]);
                    string city = Converter.Convert<string>(this.Data["CITY"]);
                    string address = Converter.Convert<string>(this.Data["ADDRESS"]);
                    string postcode = Converter.Convert<string>(this.Data["POSTCODE"]);
                    string qq = Converter.Convert<string>(this.Data["QQ"]);
                    string wechat = Converter.Convert<string>(this.Data["WECHAT"]);
                    string msn = Converter.Convert<string>(this.Data["MSN"]);
                    string skype = Converter.Convert<string>(this.Data["SKYPE"]);
                    string telephone = Converter.Convert<string>(this.Data["TELEPHONE"]);
                    string fax = Converter.Convert<string>(this.Data["FAX"]);
                    string sender_name = Converter.Convert<string>(this.Data["SENDER_NAME"]);
                    string sender_country = Converter.Convert<string>(this.Data["SENDER_COUNTRY"]);
                    string sender_province = Converter.Convert<string>(this.Data["SENDER_PROVINCE"]);
                    string sender_city = Converter.Convert<string>(this.Data["SENDER_CITY"]);
                    string sender_address = Converter.Convert<string>(this.Data["SENDER_ADDRESS"]);
                    string sender_postcode = Converter.Convert<string>(this.Data["SENDER_POSTCODE"]);
                    string sender_sms = Converter.Convert<string>(this.Data["SENDER_SMS"]);
                    string sender_phone = Converter.Convert<string>(this.Data["SENDER_PHONE"]);
                    string feature = Converter.Convert<string>(this.Data["FEATURE"]);
                    int? credit_status = Converter.Convert<int?>(this.Data["CREDIT_STATUS"]);
                    decimal? credit_limit = Converter.Convert<decimal?>(this.Data["CREDIT_LIMIT"]);
                    int? paydays = Converter.Convert<int?>(this.Data["PAYDAYS"]);
                    // As on the add path, invoice_print comes from IsCheck through IsSP, not from
                    // Data.
                    int invoice_print = IsSP;
                    int? invoice_type = Converter.Convert<int?>(this.Data["INVOICE_TYPE"]);
                    int? invoice_title = Converter.Convert<int?>(this.Data["INVOICE_TITLE"]);
                    string taxpayer_num = Converter.Convert<string>(this.Data["TAXPAYER_NUM"]);
                    string taxpayer_name = Converter.Convert<string>(this.Data["TAXPAYER_NAME"]);
                    string taxpayer_phone = Converter.Convert<string>(this.Data["TAXPAYER_PHONE"]);
                    string business_license = Converter.Convert<string>(this.Data["BUSINESS_LICENSE"]);
                    string legal_person = Converter.Convert<string>(this.Data["LEGAL_PERSON"]);
                    string legao_person_id = Converter.Convert<string>(this.Data["LEGAO_PERSON_ID"]);
                    string ceo_name = Converter.Convert<string>(this.Data["CEO_NAME"]);
                    string bank_name = Converter.Convert<string>(this.Data["BANK_NAME"]);
                    string bank_account = Converter.Convert<string>(this.Data["BANK_ACCOUNT"]);
                    string memo = Converter.Convert<string>(this.Data["MEMO"]);
                    int? status = Converter.Convert<int?>(this.Status); //客户状态添加
                    int? autopay = Converter.Convert<int?>(IsWithhold == true ? 1 : 0); //是否自动扣款
                    // This payload is the add payload plus id. Both blocks list the same keys, so
                    // a field added to one must be added to the other to stay in step.
                    var parameter = new
                    {
                        id = id,
                        name = name,
                        mobile_phone = mobile_phone,
                        email = email,
                        manager_name = manager_name,
                        service_user_name = service_user_name,
                        pickup_user_name = pickup_user_name,
                        source = source,
                        type = type,
                        settlement_mode = settlement_mode,
                        settler_name = settler_name,
                        country = country,
                        province = province,
                        city = city,
                        address = address,
                        postcode = postcode,
                        qq = qq,
                        wechat = wechat,
                        msn = msn,
                        skype = skype,
                        telephone = telephone,
                        fax = fax,
                        sender_name = sender_name,
                        sender_country = sender_country,
                        sender_province = sender_province,
                        sender_city = sender_city,
                        sender_address = sender_address,
                        sender_postcode = sender_postcode,
                        sender_sms = sender_sms,
                        sender_phone = sender_phone,
                        feature = feature,
                        credit_status = credit_status,
                        credit_limit = credit_limit,
                        paydays = paydays,
                        invoice_print = invoice_print,
                        invoice_type = invoice_type,
                        invoice_title = invoice_title,
                        taxpayer_num = taxpayer_num,
                        taxpayer_name = taxpayer_name,
                        taxpayer_phone = taxpayer_phone,
                        business_license = business_license,
                        legal_person = legal_person,
                        legao_person_id = legao_person_id,
                        ceo_name = ceo_name,
                        bank_name = bank_name,
                        bank_account = bank_account,
                        memo = memo,
                        status = status, //客户状态添加
                        autoPay = autopay
                    };
                    //增加判断 客户名为空“请输入{0} + 客户名称”
                    if (string.IsNullOrWhiteSpace(parameter.name))
                    {
                        // Same rule as on the add path: a null, empty or whitespace-only name
                        // stops the update before anything is serialized or posted.
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                        return;
                    }
                    string body = JsonConvert.SerializeObject(parameter);
                    // The endpoint is the only difference from the add call; the timeout value and
                    // flag are passed the same way.
                    var result = DataRequest.Post<int?>("/client/update", body, 300000, true);
                    if (result.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                        // A successful update closes the dialog with a true result, as a
                        // successful add does.
                        win.DialogResult = true;
                    }
                    else
                    {
                        // Unlike the add path, this failure text does not include result.Message,
                        // so the server's reason is not shown.
                        MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while reading fields or posting is shown here, and the window
                    // stays open.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        public void GetKey()
        {
            // Guid.ToString() gives 32 hex digits in groups of 8-4-4-4-12 joined by hyphens.
            // Removing the hyphens leaves 32 characters, and Substring keeps the first 16, the
            // first three groups. For example, "0f8fad5b-d9cb-469f-a165-70867728950e" becomes
            // "0f8fad5bd9cb469f". Each call replaces the previous Key.
            Key = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win">窗口</param>
        public void Cancel(Window win)
        {
            // Closing without setting DialogResult makes ShowDialog return false, the same result
            // as any close without a successful save.
            win.Close();
        }
    }
}
