/*
 * Backs a customer add/edit dialog. Query loads one T_CLIENT row by Id into the Data dictionary
 * and derives the save-button visibility, Status and two checkbox flags from it. Save turns Data
 * and those flags back into JSON and posts it to an add or an update endpoint. Save reads Data by
 * key and chooses add or update from Id, which Query sets to 0 for a new customer, so Query has to
 * run first. Save and Cancel take the hosting Window and close it by setting DialogResult: true
 * after a successful post, false on cancel.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.Customer
{
    /// <summary>
    /// Every property setter below raises PropertyChanged even when the value is unchanged, so the
    /// bound view refreshes on each assignment.
    /// </summary>
    public class CustomerDataManagementInputViewModel : NotificationObject
    {
        /// <summary>
        /// QueryCommand runs Query with no parameter. SaveCommand and CancelCommand receive the
        /// dialog Window as their command parameter so they can set its DialogResult.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public DelegateCommand GetKeyCommand { get; private set; }

        private string _isHiddenSaveCommand;
        private bool _isCheck;
        private bool _autoPay;
        private int? _id;
        private int _status;

        /// <summary>
        /// Holds one of the VisibilityModel string constants. Query resets it to COLLAPSED on every
        /// call and raises it to VISIBLE only when the user holds the matching add or update
        /// permission.
        /// </summary>
        public string IsHiddenSaveCommand
        {
            get { return _isHiddenSaveCommand; }
            set
            {
                _isHiddenSaveCommand = value;
                RaisePropertyChanged("IsHiddenSaveCommand");
            }
        }
        /// <summary>
        /// Invoice-print checkbox. Query sets it from INVOICE_PRINT, and Save writes it back as
        /// INVOICE_PRINT 1 or 0.
        /// </summary>
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                _isCheck = value;
                RaisePropertyChanged("IsCheck");
            }
        }
        /// <summary>
        /// Auto-pay checkbox, round-tripped through AUTO_PAY. It is read from the first
        /// comma-separated value of the payment subquery and saved as 1 or 0.
        /// </summary>
        public bool AutoPay
        {
            get { return _autoPay; }
            set
            {
                _autoPay = value;
                RaisePropertyChanged("AutoPay");
            }
        }
        /// <summary>
        /// Null means a new customer, and Query replaces null with 0. Save treats both null and 0
        /// as an add and any other value as an update of that ID.
        /// </summary>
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
        /// Loaded from the STATUS column, or set to 2 when that column is null. Both save paths
        /// post it as Status.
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
        /// Maps column names to values for one customer; the view binds to its entries and Save
        /// reads them back by the same keys. It starts empty, so reading a key before Query fills
        /// it throws KeyNotFoundException.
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
        private int reruenValue;

        public int ReruenValue
        {
            get { return reruenValue; }
            set
            {
                reruenValue = value;
                this.RaisePropertyChanged("ReruenValue");
            }
        }
        #region 函數
        /// <summary>
        /// Query is not run here. The caller sets Id and then executes QueryCommand so that Data
        /// holds every key before the user saves.
        /// </summary>
        public CustomerDataManagementInputViewModel()
        {
            QueryCommand = new DelegateCommand(Query);

            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }
        /// <summary>
        /// Permission gating runs before the load. The save button starts collapsed, and if
        /// Environmental.Permission is null the method returns with Data, Status and the flags
        /// untouched.
        /// </summary>
        public void Query()
        {
            try
            {
                this.IsHiddenSaveCommand = VisibilityModel.COLLAPSED;

                if (Core.Proxy.Environmental.Permission == null)
                {
                    return;
                }
                // A null Id fails the lifted > 0 comparison, so this branch only sees positive
                // IDs. For those, the save button shows only when the user has the update-customer
                // permission.
                if (this.Id > 0 && this.Id != null)
                {
                    if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.UpdateCustomer")))
                    {
                        this.IsHiddenSaveCommand = VisibilityModel.VISIBLE;
                    }
                }

                // New customer: the add permission decides visibility, and Id becomes 0. The query
                // below then runs with a bound value, and Save later takes the add path.
                if (this.Id == null)
                {
                    if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.AddCustomer")))
                    {
                        this.IsHiddenSaveCommand = VisibilityModel.VISIBLE;
                    }
                    Id = 0;
                }
                // Selects the customer row. The two correlated subqueries use Oracle's wm_concat
                // to join auto_pay and pay_account from every t_client_payment row of the customer
                // into comma-separated strings; for example, two payment rows can give AUTO_PAY
                // '1,0'.
                string sql =
                        @" select c.ID,
                                c.NAME,
                                c.MOBILE_PHONE,
                                c.EMAIL,
                                c.MANAGER_NAME,
                                c.SERVICE_USER_NAME,
                                c.PICKUP_USER_NAME,
                                c.SOURCE,
                                c.TYPE,
                                c.SETTLEMENT_MODE,
                                c.SETTLER_NAME,
                                c.COUNTRY,
                                c.PROVINCE,
                                c.CITY,
                                c.ADDRESS,
                                c.POSTCODE,
                                c.QQ,
                                c.WECHAT,
                                c.MSN,
                                c.SKYPE,
                                c.TELEPHONE,
                                c.FAX,
                                c.SENDER_NAME,
                                c.SENDER_COUNTRY,
                                c.SENDER_PROVINCE,
                                c.SENDER_CITY,
                                c.SENDER_ADDRESS,
                                c.SENDER_POSTCODE,
                                c.SENDER_SMS,
                                c.SENDER_PHONE,
                                FEATURE,
                                c.CREDIT_STATUS,
                                c.CREDIT_LIMIT,
                                c.PAYDAYS,
                                c.INVOICE_PRINT,
                                c.INVOICE_TYPE,
                                c.INVOICE_TITLE,
                                c.TAXPAYER_NUM,
                                c.TAXPAYER_NAME,
                                c.TAXPAYER_PHONE,
                                c.BUSINESS_LICENSE,
                                c.LEGAL_PERSON,
                                c.LEGAO_PERSON_ID,
                                c.CEO_NAME,
                                c.BANK_NAME,
                                c.BANK_ACCOUNT,
                                c.CREATE_USER,
                                c.CREATE_DATE,
                                c.MODIFY_USER,
                                c.MODIFY_DATE,
                                c.STATUS,
                                c.MEMO,
                                c.AUTH_ID,
                                (SELECT wm_concat(p.auto_pay)
                                   FROM t_client_payment p
                                  where p.client_id = c.id) AUTO_PAY,
                                (SELECT wm_concat(p.pay_account)
                                   FROM t_client_payment p
                                  where p.client_id = c.id) PAY_ACCOUNT
                           FROM T_CLIENT c
                          WHERE ID= ? ";

                // The single ? placeholder is bound positionally to Id, so the ID travels as a
                // parameter rather than inside the SQL text.
                var procParms = new object[] { this.Id };
                this.Data = Core.Proxy.DataRequest.QueryDictionary(sql, procParms, true);
                // The indexer throws KeyNotFoundException if the returned dictionary lacks a
                // STATUS key; that exception reaches the catch below and is shown to the user. A
                // null STATUS falls back to 2.
                if (this.Data["STATUS"] != null)
                {
                    Status = Core.Proxy.Converter.Convert<int>(this.Data["STATUS"]);
                }
                else
                {
                    Status = 2;
                }


                //checkbox判断
                switch (Core.Proxy.Converter.Convert<int?>(Data["INVOICE_PRINT"]))
                {
                    // Only 1 checks the box. 0, null and any other number clear it; for example, 2
                    // gives false.
                    case 0: IsCheck = false; break;
                    case 1: IsCheck = true; break;
                    default:IsCheck = false;break;
                }

                // Unlike the invoice flag, an unmatched value here leaves AutoPay as it was. The
                // first value of the AUTO_PAY concatenation is used; if it does not convert to
                // exactly 0 or 1, it goes to the default branch.
                var autoPayValue = Data["AUTO_PAY"] == null ? null : Data["AUTO_PAY"].ToString().Split(',')[0].Trim();
                // With AUTO_PAY '1,0', the trimmed first element is '1', which converts to 1 and
                // sets AutoPay true.
                switch (Core.Proxy.Converter.Convert<int?>(autoPayValue))
                {
                    case 0: AutoPay =false ; break;
                    case 1: AutoPay = true; break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the permission lookup through the conversions, is shown in a
                // message box. Properties already assigned before the failure keep their new
                // values.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Validates that NAME is present and serializes Data plus the two flags into an anonymous
        /// object with Json.NET. It then posts to the add or update endpoint, and the dialog closes
        /// only when the response status is the string success.
        /// </summary>
        public void Save(Window win)
        {
            // temp carries IsCheck as 0 or 1 for INVOICE_PRINT. Temp below does the same for
            // AutoPay and AUTO_PAY; the two names differ only in case.
            int temp = 0;
            if (this.IsCheck)
            {
                temp = 1;
            }
            else
            {
                this.IsCheck = false;
                temp = 0;
            }

            int Temp = 0;
            if(this.AutoPay)
            {
                Temp = 1;
            }
            else
            {
                this.AutoPay = false;
                Temp = 0;
            }

            // Null or 0 selects the add path, which ends with its own return. The update code
            // below therefore runs only for other IDs, including negative ones.
            if (this.Id == null || this.Id == 0)
            {
                try
                {
                    // NAME is the one required field. A null value shows the required-field
                    // message and returns without posting, leaving the dialog open; an empty
                    // string passes this check.
                    if (this.Data["NAME"] == null)
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.Validate.Required", "Lang.ClientName"));
                        return;
                    }
                    // The add payload carries no ID. Text fields map null to an empty string, and
                    // numeric fields go through Converter into nullable types. SOURCE is passed
                    // through as the raw object here, whereas the update payload maps an empty
                    // SOURCE to null.
                    var json = JsonConvert.SerializeObject(new
                    {
                        NAME = this.Data["NAME"] == null ? "" : this.Data["NAME"].ToString(),
                        MOBILE_PHONE = this.Data["MOBILE_PHONE"] == null ? "" : this.Data["MOBILE_PHONE"].ToString(),
                        EMAIL = this.Data["EMAIL"] == null ? "" : this.Data["EMAIL"].ToString(),
                        MANAGER_NAME = this.Data["MANAGER_NAME"] == null ? "" : this.Data["MANAGER_NAME"].ToString(),
                        SERVICE_USER_NAME = this.Data["SERVICE_USER_NAME"] == null ? "" : this.Data["SERVICE_USER_NAME"].ToString(),
                        PICKUP_USER_NAME = this.Data["PICKUP_USER_NAME"] == null ? "" : this.Data["PICKUP_USER_NAME"].ToString(),
                        SOURCE = this.Data["SOURCE"],
                        TYPE = this.Data["TYPE"] == null ? "" : this.Data["TYPE"].ToString(),
                        SETTLEMENT_MODE = this.Data["SETTLEMENT_MODE"] == null ? "" : this.Data["SETTLEMENT_MODE"].ToString(),
                        SETTLER_NAME = this.Data["SETTLER_NAME"] == null ? "" : this.Data["SETTLER_NAME"].ToString(),
                        COUNTRY = this.Data["COUNTRY"] == null ? "" : this.Data["COUNTRY"].ToString(),
                        PROVINCE = this.Data["PROVINCE"] == null ? "" : this.Data["PROVINCE"].ToString(),
                        CITY = this.Data["CITY"] == null ? "" : this.Data["CITY"].ToString(),
                        ADDRESS = this.Data["ADDRESS"] == null ? "" : this.Data["ADDRESS"].ToString(),
                        POSTCODE = this.Data["POSTCODE"] == null ? "" : this.Data["POSTCODE"].ToString(),
                        QQ = this.Data["QQ"] == null ? "" : this.Data["QQ"].ToString(),
                        WECHAT = this.Data["WECHAT"] == null ? "" : this.Data["WECHAT"].ToString(),
                        MSN = this.Data["MSN"] == null ? "" : this.Data["MSN"].ToString(),
                        SKYPE = this.Data["SKYPE"] == null ? "" : this.Data["SKYPE"].ToString(),
                        TELEPHONE = this.Data["TELEPHONE"] == null ? "" : this.Data["TELEPHONE"].ToString(),
                        FAX = this.Data["FAX"] == null ? "" : this.Data["FAX"].ToString(),
                        SENDER_NAME = this.Data["SENDER_NAME"] == null ? "" : this.Data["SENDER_NAME"].ToString(),
                        SENDER_COUNTRY = this.Data["SENDER_COUNTRY"] == null ? "" : this.Data["SENDER_COUNTRY"].ToString(),
                        SENDER_PROVINCE = this.Data["SENDER_PROVINCE"] == null ? "" : this.Data["SENDER_PROVINCE"].ToString(),
                        SENDER_CITY = this.Data["SENDER_CITY"] == null ? "" : this.Data["SENDER_CITY"].ToString(),
                        SENDER_ADDRESS = this.Data["SENDER_ADDRESS"] == null ? "" : this.Data["SENDER_ADDRESS"].ToString(),
                        SENDER_POSTCODE = this.Data["SENDER_POSTCODE"] == null ? "" : this.Data["SENDER_POSTCODE"].ToString(),
                        SENDER_SMS = this.Data["SENDER_SMS"] == null ? "" : this.Data["SENDER_SMS"].ToString(),
                        SENDER_PHONE = this.Data["SENDER_PHONE"] == null ? "" : this.Data["SENDER_PHONE"].ToString(),
                        FEATURE = this.Data["FEATURE"] == null ? "" : this.Data["FEATURE"].ToString(),
                        CREDIT_STATUS = Core.Proxy.Converter.Convert<int?>(this.Data["CREDIT_STATUS"]),
                        CREDIT_LIMIT = Core.Proxy.Converter.Convert<decimal?>(this.Data["CREDIT_LIMIT"] == null ? null : (this.Data["CREDIT_LIMIT"])),
                        PAYDAYS = Core.Proxy.Converter.Convert<int?>(this.Data["PAYDAYS"]),
                        INVOICE_PRINT = temp,
                        AUTO_PAY=Temp,
                        INVOICE_TYPE = Core.Proxy.Converter.Convert<int?>(this.Data["INVOICE_TYPE"]),
                        INVOICE_TITLE = Core.Proxy.Converter.Convert<int?>(this.Data["INVOICE_TITLE"]),
                        TAXPAYER_NUM = this.Data["TAXPAYER_NUM"] == null ? "" : this.Data["TAXPAYER_NUM"].ToString(),
                        TAXPAYER_NAME = this.Data["TAXPAYER_NAME"] == null ? "" : this.Data["TAXPAYER_NAME"].ToString(),
                        TAXPAYER_PHONE = this.Data["TAXPAYER_PHONE"] == null ? "" : this.Data["TAXPAYER_PHONE"].ToString(),
                        BUSINESS_LICENSE = this.Data["BUSINESS_LICENSE"] == null ? "" : this.Data["BUSINESS_LICENSE"].ToString(),
                        LEGAL_PERSON = this.Data["LEGAL_PERSON"] == null ? "" : this.Data["LEGAL_PERSON"].ToString(),
                        LEGAO_PERSON_ID = this.Data["LEGAO_PERSON_ID"] == null ? "" : this.Data["LEGAO_PERSON_ID"].ToString(),
                        CEO_NAME = this.Data["CEO_NAME"] == null ? "" : this.Data["CEO_NAME"].ToString(),
                        BANK_NAME = this.Data["BANK_NAME"] == null ? "" : this.Data["BANK_NAME"].ToString(),
                        BANK_ACCOUNT = this.Data["BANK_ACCOUNT"] == null ? "" : this.Data["BANK_ACCOUNT"].ToString(),
                        MEMO = this.Data["MEMO"] == null ? "" : this.Data["MEMO"].ToString(),
                        Status =(int)Status
                    });
                    // The response's Status string is compared to success. Any other status shows
                    // the add-failed message and keeps the dialog open for correction.
                    var ret = Core.Proxy.DataRequest.Post<int?>("/client/add", json);
                    if (ret.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.AddSuccess"));
                        // Setting DialogResult closes the window and hands true back to the
                        // caller. WPF requires that the window was opened with ShowDialog;
                        // otherwise it throws InvalidOperationException, which the catch below
                        // reports.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed"));
                    }
                }
                catch (Exception ex)
                {
                    // Serialization, conversion, network and missing-key failures are all caught
                    // here, and only the exception message is shown.
                    MessageBox.Show(ex.Message);
                }
                return;
            }

            try
            {
                // Repeats the add path's required-name check because the two branches build
                // separate payloads.
                if (this.Data["NAME"] == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.Validate.Required", "Lang.ClientName"));
                    return;
                }

                // Update payload: the same field mapping as the add path, plus ID from the Id
                // property. SOURCE differs: null or an empty string becomes a JSON null, while a
                // value such as '3' stays '3'.
                var json = JsonConvert.SerializeObject(new
                {
                    ID = Id,
                    NAME = this.Data["NAME"] == null ? "" : this.Data["NAME"].ToString(),
                    MOBILE_PHONE = this.Data["MOBILE_PHONE"] == null ? "" : this.Data["MOBILE_PHONE"].ToString(),
                    EMAIL = this.Data["EMAIL"] == null ? "" : this.Data["EMAIL"].ToString(),
                    MANAGER_NAME = this.Data["MANAGER_NAME"] == null ? "" : this.Data["MANAGER_NAME"].ToString(),
                    SERVICE_USER_NAME = this.Data["SERVICE_USER_NAME"] == null ? "" : this.Data["SERVICE_USER_NAME"].ToString(),
                    PICKUP_USER_NAME = this.Data["PICKUP_USER_NAME"] == null ? "" : this.Data["PICKUP_USER_NAME"].ToString(),
                    SOURCE = this.Data["SOURCE"] == null || this.Data["SOURCE"].ToString() == "" ? null : this.Data["SOURCE"].ToString(),
                    TYPE = this.Data["TYPE"] == null ? "" : this.Data["TYPE"].ToString(),
                    SETTLEMENT_MODE = this.Data["SETTLEMENT_MODE"] == null ? "" : this.Data["SETTLEMENT_MODE"].ToString(),
                    SETTLER_NAME = this.Data["SETTLER_NAME"] == null ? "" : this.Data["SETTLER_NAME"].ToString(),
                    COUNTRY = this.Data["COUNTRY"] == null ? "" : this.Data["COUNTRY"].ToString(),
                    PROVINCE = this.Data["PROVINCE"] == null ? "" : this.Data["PROVINCE"].ToString(),
                    CITY = this.Data["CITY"] == null ? "" : this.Data["CITY"].ToString(),
                    ADDRESS = this.Data["ADDRESS"] == null ? "" : this.Data["ADDRESS"].ToString(),
                    POSTCODE = this.Data["POSTCODE"] == null ? "" : this.Data["POSTCODE"].ToString(),
                    QQ = this.Data["QQ"] == null ? "" : this.Data["QQ"].ToString(),
                    WECHAT = this.Data["WECHAT"] == null ? "" : this.Data["WECHAT"].ToString(),
                    MSN = this.Data["MSN"] == null ? "" : this.Data["MSN"].ToString(),
                    SKYPE = this.Data["SKYPE"] == null ? "" : this.Data["SKYPE"].ToString(),
                    TELEPHONE = this.Data["TELEPHONE"] == null ? "" : this.Data["TELEPHONE"].ToString(),
                    FAX = this.Data["FAX"] == null ? "" : this.Data["FAX"].ToString(),
                    SENDER_NAME = this.Data["SENDER_NAME"] == null ? "" : this.Data["SENDER_NAME"].ToString(),
                    SENDER_COUNTRY = this.Data["SENDER_COUNTRY"] == null ? "" : this.Data["SENDER_COUNTRY"].ToString(),
                    SENDER_PROVINCE = this.Data["SENDER_PROVINCE"] == null ? "" : this.Data["SENDER_PROVINCE"].ToString(),
                    SENDER_CITY = this.Data["SENDER_CITY"] == null ? "" : this.Data["SENDER_CITY"].ToString(),
                    SENDER_ADDRESS = this.Data["SENDER_ADDRESS"] == null ? "" : this.Data["SENDER_ADDRESS"].ToString(),
                    SENDER_POSTCODE = this.Data["SENDER_POSTCODE"] == null ? "" : this.Data["SENDER_POSTCODE"].ToString(),
                    SENDER_SMS = this.Data["SENDER_SMS"] == null ? "" : this.Data["SENDER_SMS"].ToString(),
                    SENDER_PHONE = this.Data["SENDER_PHONE"] == null ? "" : this.Data["SENDER_PHONE"].ToString(),
                    FEATURE = this.Data["FEATURE"] == null ? "" : this.Data["FEATURE"].ToString(),
                    CREDIT_STATUS = Core.Proxy.Converter.Convert<int?>(this.Data["CREDIT_STATUS"]),
                    CREDIT_LIMIT = Core.Proxy.Converter.Convert<decimal?>(this.Data["CREDIT_LIMIT"]),
                    PAYDAYS = Core.Proxy.Converter.Convert<int?>(this.Data["PAYDAYS"]),
                    INVOICE_PRINT = temp,
                    AUTO_PAY=Temp,
                    INVOICE_TYPE = Core.Proxy.Converter.Convert<int?>(this.Data["INVOICE_TYPE"]),
                    INVOICE_TITLE = Core.Proxy.Converter.Convert<int?>(this.Data["INVOICE_TITLE"]),
                    TAXPAYER_NUM = this.Data["TAXPAYER_NUM"] == null ? "" : this.Data["TAXPAYER_NUM"].ToString(),
                    TAXPAYER_NAME = this.Data["TAXPAYER_NAME"] == null ? "" : this.Data["TAXPAYER_NAME"].ToString(),
                    TAXPAYER_PHONE = this.Data["TAXPAYER_PHONE"] == null ? "" : this.Data["TAXPAYER_PHONE"].ToString(),
                    BUSINESS_LICENSE = this.Data["BUSINESS_LICENSE"] == null ? "" : this.Data["BUSINESS_LICENSE"].ToString(),
                    LEGAL_PERSON = this.Data["LEGAL_PERSON"] == null ? "" : this.Data["LEGAL_PERSON"].ToString(),
                    LEGAO_PERSON_ID = this.Data["LEGAO_PERSON_ID"] == null ? "" : this.Data["LEGAO_PERSON_ID"].ToString(),
                    CEO_NAME = this.Data["CEO_NAME"] == null ? "" : this.Data["CEO_NAME"].ToString(),
                    BANK_NAME = this.Data["BANK_NAME"] == null ? "" : this.Data["BANK_NAME"].ToString(),
                    BANK_ACCOUNT = this.Data["BANK_ACCOUNT"] == null ? "" : this.Data["BANK_ACCOUNT"].ToString(),
                    MEMO = this.Data["MEMO"] == null ? "" : this.Data["MEMO"].ToString(),
                    Status = (int)Status
                });

                // Posts to the update endpoint, and only a success status closes the dialog with
                // true.
                var response = Core.Proxy.DataRequest.Post<int?>("/client/update", json);
                if (response.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.UpdateSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed"));
                }

            }
            catch (Exception ex)
            {
                // Update failures are reported the same way as add failures, and the dialog stays
                // open.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes the dialog with DialogResult false without posting anything, so edits made in
        /// Data are never sent. It needs a window opened with ShowDialog, just as Save does.
        /// </summary>
        public void Cancel(Window win)
        {
            win.DialogResult = false;
        }
        #endregion
    }
}
