/*
 * Loads one client record into a dictionary and sends edits of it back to the server from a modal
 * input window. Query fills Data from the t_client row whose id equals Id, so Id has to be set
 * before QueryCommand runs. The update and updateAndsave methods both check fields in Data, turn
 * them into a JSON object and post it to /client/update. They differ in two ways: updateAndsave
 * also requires a mobile phone and an email, and it sends Sign 2 where update sends Sign 1. On
 * success, either method sets the window's DialogResult, which is how the opener learns it should
 * refresh.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.CustomerManage
{
    public class CustomerRegistrationInputViewModel : NotificationObject
    {
        private bool _isDisplayM;
        private string _clientAuditingAuth;

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }
        public string ClientAuditingAuth
        {
            get { return _clientAuditingAuth; }
            set { _clientAuditingAuth = value; RaisePropertyChanged("ClientAuditingAuth"); }
        }
        /// <summary>
        /// Setting Id loads nothing by itself; Query reads it and returns at once while it is null.
        /// </summary>
        private int? _id;
        /// <summary>
        /// 客户id
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("Id"); }
        }
        /// <summary>
        /// Holds one t_client row keyed by column name. Both update methods read it with upper-case
        /// keys such as NAME and ID, so the dictionary from the query must use those keys.
        /// </summary>
        private Dictionary<string, object> _data;
        /// <summary>
        /// 主表数据
        /// </summary>
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 更新方法
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        /// <summary>
        /// 更新方法
        /// </summary>
        public DelegateCommand<Window> UpdateAndSaveCommand { get; private set; }
        /// <summary>
        /// 关闭方法
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// The three window commands take the Window as their command parameter, so the methods can
        /// set its DialogResult or close it without holding a reference to the view.
        /// </summary>
        public CustomerRegistrationInputViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(update);
            UpdateAndSaveCommand = new DelegateCommand<Window>(updateAndsave);
            CloseCommand = new DelegateCommand<Window>(Close);

        }
        /// <summary>
        /// 查询方法
        /// </summary>
        public void Query()
        {
            // Without an id there is no row to load, so Data keeps whatever it held before.
            if (!Id.HasValue) { return; }
            try
            {
                // string.Format is given no arguments here, so the text passes through unchanged;
                // the single ? placeholder is filled from the parameter array on the next call,
                // not spliced into the SQL.
                string sql = string.Format(
                    @" 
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
                                                       t.address
                                                  from t_client t where t.id=?");
                // Data is replaced as a whole, and the setter raises the change notification so
                // every binding on the row refreshes together.
                Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception ex)
            {

                // On failure the exception text is shown and Data keeps its previous value.
                MessageBox.Show("查询失败\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Checks that a name is present, then posts every field with Sign 1. A missing Data does
        /// nothing, and a failed post leaves the window open so the user can try again.
        /// </summary>
        public void update(Window win)
        {
            if (Data != null)
            {
                // A null name is read as an empty string, so it fails the required check.
                if (Convert.ToString(Data["NAME"]) == "")
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }
                try
                {
                    // Each text field that is null in Data is sent as an empty string, so the
                    // server gets every key even for blank fields; the id goes through
                    // Converter.Convert to a nullable int.
                    string json = JsonConvert.SerializeObject(new
                    {

                        id = Converter.Convert<int?>(Data["ID"]),
                        name = Data["NAME"] == null ? "" : Data["NAME"].ToString(),
                        telephone = Data["TELEPHONE"] == null ? "" : Data["TELEPHONE"].ToString(),
                        mobile_phone = Data["MOBILE_PHONE"] == null ? "" : Data["MOBILE_PHONE"].ToString(),
                        email = Data["EMAIL"] == null ? "" : Data["EMAIL"].ToString(),
                        manager_name = Data["MANAGER_NAME"] == null ? "" : Data["MANAGER_NAME"].ToString(),
                        country = Data["COUNTRY"] == null ? "" : Data["COUNTRY"].ToString(),
                        province = Data["PROVINCE"] == null ? "" : Data["PROVINCE"].ToString(),
                        city = Data["CITY"] == null ? "" : Data["CITY"].ToString(),
                        address = Data["ADDRESS"] == null ? "" : Data["ADDRESS"].ToString(),
                        qq = Data["QQ"] == null ? "" : Data["QQ"].ToString(),
                        wechat = Data["WECHAT"] == null ? "" : Data["WECHAT"].ToString(),
                        msn = Data["MSN"] == null ? "" : Data["MSN"].ToString(),
                        skype = Data["SKYPE"] == null ? "" : Data["SKYPE"].ToString(),
                        fax = Data["FAX"] == null ? "" : Data["FAX"].ToString(),
                        Sign = 1
                    });
                    // Both update methods post to this same endpoint, and only the Sign value in
                    // the payload tells them apart.
                    var res = DataRequest.Post<int?>("/client/update", json);
                    // Only a Status equal to the exact string "success" counts as success; any
                    // other value falls into the failure branch.
                    if (res.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                        // Setting DialogResult on a window opened with ShowDialog closes it and
                        // makes ShowDialog return true, which the list view model uses to re-run
                        // its query.
                        win.DialogResult = true;
                    }
                    else
                    {
                        // The window stays open with the user's edits intact.
                        MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                    }
                }
                catch (Exception ex)
                {

                    // Exceptions from serialisation or the post are reported here, and the window
                    // is not closed.
                    MessageBox.Show(ex.Message);
                }
            }


        }
        /// <summary>
        /// Same flow as update, but it also requires a mobile phone and an email, and it sends Sign
        /// 2. That Sign is the value Review in the list view model sends for each selected row.
        /// </summary>
        public void updateAndsave(Window win)
        {
            if (Data != null)
            {
                // Convert.ToString turns null into an empty string, so this equality test rejects
                // a missing name as well as an empty one.
                if (Convert.ToString(Data["NAME"]) == "")
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }
                // Empty strings and nulls converted to strings both fail these checks.
                if (string.IsNullOrEmpty(Convert.ToString(Data["MOBILE_PHONE"])))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.MobliePhone"));
                    return;
                }
                if (string.IsNullOrEmpty(Convert.ToString(Data["EMAIL"])))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Email"));
                    return;
                }
                try
                {
                    // Like update, this payload carries the wechat field along with the others.
                    string json = JsonConvert.SerializeObject(new
                    {
                        id = Converter.Convert<int?>(Data["ID"]),
                        name = Data["NAME"] == null ? "" : Data["NAME"].ToString(),
                        telephone = Data["TELEPHONE"] == null ? "" : Data["TELEPHONE"].ToString(),
                        mobile_phone = Data["MOBILE_PHONE"] == null ? "" : Data["MOBILE_PHONE"].ToString(),
                        email = Data["EMAIL"] == null ? "" : Data["EMAIL"].ToString(),
                        manager_name = Data["MANAGER_NAME"] == null ? "" : Data["MANAGER_NAME"].ToString(),
                        country = Data["COUNTRY"] == null ? "" : Data["COUNTRY"].ToString(),
                        province = Data["PROVINCE"] == null ? "" : Data["PROVINCE"].ToString(),
                        city = Data["CITY"] == null ? "" : Data["CITY"].ToString(),
                        address = Data["ADDRESS"] == null ? "" : Data["ADDRESS"].ToString(),
                        qq = Data["QQ"] == null ? "" : Data["QQ"].ToString(),
                        wechat = Data["WECHAT"] == null ? "" : Data["WECHAT"].ToString(),
                        msn = Data["MSN"] == null ? "" : Data["MSN"].ToString(),
                        skype = Data["SKYPE"] == null ? "" : Data["SKYPE"].ToString(),
                        fax = Data["FAX"] == null ? "" : Data["FAX"].ToString(),
                        Sign = 2
                    });
                    // The checks above return before this point, so the post only runs when name,
                    // mobile phone and email are all non-empty.
                    var res = DataRequest.Post<int?>("/client/update", json);
                    if (res.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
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
        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, so the list that
        /// opened the window does not re-query.
        /// </summary>
        public void Close(Window win)
        {

            win.Close();
        }

    }
}
