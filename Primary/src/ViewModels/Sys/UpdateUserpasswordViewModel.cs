/*
 * Lets the signed-in user change their own password. The view binds the three password fields and
 * calls Save through SaveCommand. Save checks the inputs in a fixed order and stops at the first
 * failure, putting a localized message in OldPasswordErrorMsg. If every check passes, it posts the
 * id, the old password and the new password as JSON to the own-password endpoint. A "success"
 * status shows a confirmation and clears the fields; any other status, or a thrown exception, is
 * shown in a message box.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    ///  更改密码VM
    /// </summary>
    class UpdateUserpasswordViewModel: NotificationObject
    {

        public DelegateCommand SaveCommand { get; private set; }

        public UpdateUserpasswordViewModel()
        {
            Account = Environmental.Account;
            // Account is set from Environmental.Account only here, at construction.
            SaveCommand = new DelegateCommand(Save);
        }

        #region 属性

        private int? _id;
        public int? Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }

        private string _account;
        public string Account { get { return _account; } set { _account = value; RaisePropertyChanged("Account"); } }

        private string _oldPassword;
        public string OldPassword { get { return _oldPassword; } set { _oldPassword = value; RaisePropertyChanged("OldPassword"); } }

        private string _oldPasswordErrorMsg;
        public string OldPasswordErrorMsg { get { return _oldPasswordErrorMsg; } set
            {
                _oldPasswordErrorMsg = value;
               
                    RaisePropertyChanged("OldPasswordErrorMsg");
            
            } }
        private string _newPassword;
        public string NewPassword { get { return _newPassword; } set { _newPassword = value; RaisePropertyChanged("NewPassword"); } }

        private string _newPasswordErrorMsg;
        public string NewPasswordErrorMsg { get { return _newPasswordErrorMsg; } set { _newPasswordErrorMsg = value;  RaisePropertyChanged("NewPasswordErrorMsg"); } }
        private string _reNewPassword;
        public string ReNewPassword { get { return _reNewPassword; } set { _reNewPassword = value; RaisePropertyChanged("ReNewPassword"); } }

        private string _reNewPasswordErrorMsg;
        public string ReNewPasswordErrorMsg { get { return _reNewPasswordErrorMsg; } set { _reNewPasswordErrorMsg = value;  RaisePropertyChanged("ReNewPasswordErrorMsg"); } }
        #endregion

        /// <summary>
        /// 修改密码
        /// </summary>
        private void Save()
        {
            // The try covers both the validation and the request, so an exception from
            // Language.Get, the serializer or the post is shown as its message instead of escaping
            // the command.
            try
            {
                // The checks run in order: old password, new password, confirmation, then match.
                // Only the first failing check reports, and each one writes to OldPasswordErrorMsg
                // and returns before any request is made.
                if (string.IsNullOrEmpty(OldPassword))
                {
                    OldPasswordErrorMsg = Language.Get("Lang.UpdateUserpassword.Msg1");//请输入原密码
                    return;
                }

                if (string.IsNullOrEmpty(NewPassword))
                {
                    OldPasswordErrorMsg = Language.Get("Lang.UpdateUserpassword.Msg2");//请输入新密码
                    return;
                }
                if (string.IsNullOrEmpty(ReNewPassword))
                {
                    OldPasswordErrorMsg = Language.Get("Lang.UpdateUserpassword.Msg3");//请确认新密码
                    return;
                }
                // ReNewPassword cannot be null here because the check above returned on null or
                // empty. Equals is ordinal and case-sensitive, so "Abc" against "abc" fails.
                if (!ReNewPassword.Equals(NewPassword))
                {
                    OldPasswordErrorMsg = Language.Get("Lang.UpdateUserpassword.Msg4");//两次输入密码不一致
                    return;
                }
                // The anonymous object serializes to the keys id, oldPasswd and passwd; a null Id
                // is written as JSON null.
                var str = JsonConvert.SerializeObject(new { id = Id, oldPasswd = OldPassword, passwd = NewPassword });
                var obj = DataRequest.Post<int?>("/user/updateOwnPasswd", str, 300000, true);

                // Only the exact, case-sensitive status "success" counts as success.
                if (obj.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    // Clearing the bound properties raises PropertyChanged, so the view empties
                    // the fields for the next change.
                    OldPassword = "";
                    NewPassword = "";
                    ReNewPassword = "";
                }
                else {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + obj.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
         
    }
}
