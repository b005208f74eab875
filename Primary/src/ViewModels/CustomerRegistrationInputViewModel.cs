/*
 * Backs the dialog that edits one pending client registration. The caller sets Id, then Query
 * loads that client's row from t_client, with its payment account, into Data, a dictionary keyed
 * by upper-case column names. Edits are made in Data. update or updateAndsave checks the required
 * fields, copies every field into a JSON payload and posts it to /client/update. On success the
 * dialog's DialogResult is set to true, which the list view takes as its signal to reload. Close
 * dismisses the window without that signal, so nothing is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Utils;

namespace Primary.ViewModels
{
    /// <summary>
    /// Loads one customer's registration record into a column-name dictionary, then posts edits as
    /// an update (action 1) or an update with approval (action 2).
    /// </summary>
    public class CustomerRegistrationInputViewModel : NotificationObject
    {
        /// <summary>
        /// The constructor does not call Query, and Id is assigned only after construction, so
        /// loading depends on this command running once Id is set.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// Receives the dialog window as its parameter so that a successful save can set that
        /// window's DialogResult.
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        /// <summary>
        /// Takes the same window parameter as UpdateCommand, but runs the stricter three-field
        /// validation and sends action 2.
        /// </summary>
        public DelegateCommand<Window> UpdateAndSaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        private bool _isDisplayM;

        public bool IsDisplayM
        {
            get { return this._isDisplayM; }
            set { this._isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }
        private string _clientAuditingAuth;

        public string ClientAuditingAuth
        {
            get { return this._clientAuditingAuth; }
            set { this._clientAuditingAuth = value; RaisePropertyChanged("ClientAuditingAuth"); }
        }

        /// <summary>
        /// Supplied by the list view from the ID column of its current row before the dialog is
        /// shown. Query passes it as the only SQL parameter.
        /// </summary>
        private int? _id;

        public int? Id
        {
            get { return this._id; }
            set { this._id = value; RaisePropertyChanged("Id"); }
        }

        /// <summary>
        /// Replacing the whole dictionary raises a change notification, but changing one of its
        /// entries does not. Both update methods read the edited values back from it by key, so
        /// edits must land under the same upper-case keys.
        /// </summary>
        private Dictionary<String, object> _data;

        public Dictionary<String, object> Data
        {
            get { return this._data; }
            set { this._data = value; RaisePropertyChanged("Data"); }
        }

        public CustomerRegistrationInputViewModel()
        {
            // The approval controls are bound to the text visibility values, so only a user with
            // the W_ClientAuditing permission sees them.
            IsDisplayM = UserPermition.HasPermition("W_ClientAuditing");
            if (IsDisplayM)
            {
                ClientAuditingAuth = "Visible";
            }
            else
            {
                ClientAuditingAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(this.update);
            UpdateAndSaveCommand = new DelegateCommand<Window>(this.updateAndsave);
            CloseCommand = new DelegateCommand<Window>(this.Close);
        }

        public void Query()
        {
            // Without an Id nothing loads and Data stays null, which leaves both update commands
            // doing nothing.
            if (!Id.HasValue)
                return;
            try
            {
              
                // The left join matches only payment rows that have no bill type; a client without
                // such a row still loads, with a null pay account.
                var sql = string.Format(@" 
                                                select t.id,
                                                       t.mobile_phone,
                                                       t.telephone,
                                                       t.email,
                                                       t.name,
                                                       t.manager_name,
                                                       t.qq,
                                                       t.wechat,
                                                       t.msn,
                                                       t.skype,
                                                       t.fax,
                                                       t.country,
                                                       t.province,
                                                       t.city,
                                                       t.address,
                                                       p.pay_account
                                                  from t_client t left join t_client_payment p
                                                         on t.id = p.client_id and p.bill_type is null where t.id=?");

                    // The dictionary keys are upper-case column names such as NAME and
                    // MOBILE_PHONE, and both update methods read them.
                    Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);


                
            }
            catch (Exception ex)
            {
                // On failure Data keeps whatever it held before, so a first load that fails leaves
                // it null and both saves do nothing.
                MessageBox.Show("查询失败\r\n" + ex.Message);
            }
            

        }

        /// <summary>
        /// Saves edits without approval; only the name is required.
        /// </summary>
        public void update(Window win)
        {
            if (Data != null)
            {
                // A null NAME value counts as empty here; a key missing from the dictionary
                // throws.
                if (Data["NAME"] == null || Data["NAME"].ToString() == "")
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required",
                            "Lang.Name"));
                }
                else
                {
                    try
                    {
                        // Every text field is sent as an empty string when null, so the backend
                        // never receives null for these fields.
                        var postData = new
                        {
                            id = Converter.Convert<int?>(Data["ID"]),
                            name = Data["NAME"] == null ? "" : Data["NAME"].ToString(),
                            telephone = Data["TELEPHONE"] == null ? "" : Data["TELEPHONE"].ToString(),
                            mobilephone = Data["MOBILE_PHONE"] == null ? "" : Data["MOBILE_PHONE"].ToString(),
                            email = Data["EMAIL"] == null ? "" : Data["EMAIL"].ToString(),
                            managerName = Data["MANAGER_NAME"] == null ? "" : Data["MANAGER_NAME"].ToString(),
                            country = Data["COUNTRY"] == null ? "" : Data["COUNTRY"].ToString(),
                            province = Data["PROVINCE"] == null ? "" : Data["PROVINCE"].ToString(),
                            city = Data["CITY"] == null ? "" : Data["CITY"].ToString(),
                            address = Data["ADDRESS"] == null ? "" : Data["ADDRESS"].ToString(),
                            qq = Data["QQ"] == null ? "" : Data["QQ"].ToString(),
                            wechat = Data["WECHAT"] == null ? "" : Data["WECHAT"].ToString(),
                            msn = Data["MSN"] == null ? "" : Data["MSN"].ToString(),
                            skype = Data["SKYPE"] == null ? "" : Data["SKYPE"].ToString(),
                            fax = Data["FAX"] == null ? "" : Data["FAX"].ToString(),
                            action = 1
                        };
                        // Newtonsoft uses the anonymous type's member names as JSON keys, so the
                        // server receives names such as mobilephone and managerName exactly as
                        // spelled here.
                        var jsonString = JsonConvert.SerializeObject(postData);

                        var result = DataRequest.Post<int?>("/client/update", jsonString);
                        // Only the Status of the response is checked. The returned int? value is
                        // not used, and any other status counts as a failure.
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.UpdateSuccess"));
                            // Setting DialogResult on a window opened with ShowDialog closes it
                            // and makes ShowDialog return true, which prompts the list to
                            // re-query. The window must have been opened that way for this
                            // assignment to work.
                            win.DialogResult = true;
                        }
                        else
                        {
                            // On failure the dialog stays open with the edits intact, so the user
                            // can correct them and retry. The server's message is not shown,
                            // unlike in the list view's delete.
                            MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception thrown while building or posting the payload ends up here,
                        // and the dialog likewise stays open with its data unchanged.
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Approves as well as saves, so the mobile phone and email must also be present.
        /// </summary>
        public void updateAndsave(Window win)
        {
            if (Data != null)
            {
                // Checks run in the order name, mobile phone, e-mail, and only the first missing
                // field is reported. The same null-or-empty test applies to all three, and a key
                // missing from Data throws instead of failing the check.
                if (Data["NAME"] == null || Data["NAME"].ToString() == "")
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required",
                            "Lang.Name"));
                }
                else if (Data["MOBILE_PHONE"] == null || string.IsNullOrEmpty(Data["MOBILE_PHONE"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required",
                            "Lang.MobliePhone"));
                }
                else if (Data["EMAIL"] == null || string.IsNullOrEmpty(Data["EMAIL"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required",
                            "Lang.Email"));
                }
                else
                {
                    try
                    {
                        // This payload carries the same fields as the update payload, so the WeChat
                        // field is also sent on approval.
                        var postData = new
                        {
                            id = Converter.Convert<int?>(Data["ID"]),
                            name = Data["NAME"] == null ? "" : Data["NAME"].ToString(),
                            telephone = Data["TELEPHONE"] == null ? "" : Data["TELEPHONE"].ToString(),
                            mobilephone = Data["MOBILE_PHONE"] == null ? "" : Data["MOBILE_PHONE"].ToString(),
                            email = Data["EMAIL"] == null ? "" : Data["EMAIL"].ToString(),
                            managerName = Data["MANAGER_NAME"] == null ? "" : Data["MANAGER_NAME"].ToString(),
                            country = Data["COUNTRY"] == null ? "" : Data["COUNTRY"].ToString(),
                            province = Data["PROVINCE"] == null ? "" : Data["PROVINCE"].ToString(),
                            city = Data["CITY"] == null ? "" : Data["CITY"].ToString(),
                            address = Data["ADDRESS"] == null ? "" : Data["ADDRESS"].ToString(),
                            qq = Data["QQ"] == null ? "" : Data["QQ"].ToString(),
                            wechat = Data["WECHAT"] == null ? "" : Data["WECHAT"].ToString(),
                            msn = Data["MSN"] == null ? "" : Data["MSN"].ToString(),
                            skype = Data["SKYPE"] == null ? "" : Data["SKYPE"].ToString(),
                            fax = Data["FAX"] == null ? "" : Data["FAX"].ToString(),
                            action = 2
                        };
                        var jsonString = JsonConvert.SerializeObject(postData);

                        var result = DataRequest.Post<int?>("/client/update", jsonString);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.UpdateSuccess"));
                            // As in update, the true DialogResult closes the dialog and tells the
                            // list to reload, so an approved client drops out of the pending list
                            // on the next query.
                            win.DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false to the list view and no
        /// re-query happens, even if an earlier save attempt failed.
        /// </summary>
        public void Close(Window win)
        {
            win.Close();
        }
    }

}
