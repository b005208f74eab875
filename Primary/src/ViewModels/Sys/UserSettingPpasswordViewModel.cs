/*
 * Loads one user's record by Id and lets a permitted operator set a new password for that user
 * from a dialog. Query must run after Id is set. It hides the save action, shows it again only
 * when the current user holds the update-password permission, then fills Data and the display
 * fields from t_user. Update acts only once Query has filled Data. It posts the loaded id, the
 * stored password and the new password, and closes the dialog with DialogResult true on success.
 * CloseCommand closes the dialog with false.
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

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// 重置用户密码VM
    /// </summary>
    public class UserSettingPpasswordViewModel : NotificationObject
    {

        #region 指令

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        #endregion

        #region 属性

        /// <summary>
        /// Holds a Models.VisibilityModel value as a string, which shows or collapses the save
        /// action.
        /// </summary>
        private string _isHiddenSaveCommand;
        public string IsHiddenSaveCommand { get { return _isHiddenSaveCommand; } set { _isHiddenSaveCommand = value; RaisePropertyChanged("IsHiddenSaveCommand"); } }

        private int? _id;
        public int? Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }

        /// <summary>
        /// The row that Query returns, keyed by upper-case column names. It stays null until a
        /// query returns a row, and Update does nothing while it is null.
        /// </summary>
        private Dictionary<string, object> _data;
        public Dictionary<string, object> Data { get { return _data; } set { _data = value; RaisePropertyChanged("Data"); } }

        private int _clientId;
        public int ClientId { get { return _clientId; } set { _clientId = value; RaisePropertyChanged("ClientId"); } }

        private string _account;
        public string Account { get { return _account; } set { _account = value; RaisePropertyChanged("Account"); } }

        private string _oldPass;
        public string OldPass { get { return _oldPass; } set { _oldPass = value; RaisePropertyChanged("OldPass"); } }

        private string _name;
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }

        private string _passWord;
        public string PassWord { get { return _passWord; } set { _passWord = value; RaisePropertyChanged("PassWord"); } }
        #endregion


        public UserSettingPpasswordViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(Update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        /// <summary>
        /// 查询用户信息
        /// </summary>
        public void Query()
        {
            try
            {   //有权限密码编辑
                // Collapsed is set first, so a missing Id or a missing permission leaves the save
                // action hidden. It becomes visible only after both checks pass.
                IsHiddenSaveCommand = Models.VisibilityModel.COLLAPSED;
                if (!Id.HasValue)
                    return;
                // The permission name is looked up with Language.TryGet, so the check uses the
                // localized text for that key.
                if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdatePassword")))
                {
                    IsHiddenSaveCommand = Models.VisibilityModel.VISIBLE;
                }

                // The ? placeholder is filled from the parameter array passed with the query, not
                // concatenated into the SQL text.
                string sql = " select s.id, s.password, s.name,s.account from t_user s where s.id=?";

                Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);

                if (Data != null)
                {

                    // The row is read by upper-case keys; a key absent from Data makes the indexer
                    // throw KeyNotFoundException, which the catch below reports. ID is read
                    // without a null check, while the other columns fall back to an empty string.
                    ClientId = Data["ID"].ToString().Convert<int>();
                    Account = Data["ACCOUNT"]?.ToString() ?? "";
                    OldPass = Data["PASSWORD"]?.ToString() ?? "";
                    Name = Data["NAME"]?.ToString() ?? "";
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="win"></param>
        public void Update(Window win)
        {

            // Without a loaded row there is no ClientId or OldPass to send, so the call does
            // nothing and shows no message.
            if (Data != null)
            {
                try
                {
                    // Only emptiness is checked here; this dialog has no confirmation field.
                    if (string.IsNullOrEmpty(PassWord))
                    {
                        MessageBox.Show(Language.Get("Lang.InputPassWord"));
                        return;
                    }
                    // The body uses ClientId from the loaded row, not Id, and sends the password
                    // value read from t_user as oldPasswd.
                    var str = JsonConvert.SerializeObject(new { id = ClientId, oldPasswd = OldPass, passwd = PassWord });
                    var obj = DataRequest.Post<int?>("/user/updatePasswd", str, 300000, true);

                    if(obj.Status== "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                        // Setting DialogResult closes a window opened with ShowDialog and returns
                        // true to the caller. If the window was not opened that way, WPF throws
                        // InvalidOperationException, which the catch reports. On failure the
                        // dialog stays open for another try.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + obj.Message);

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 取消对话框
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closes the dialog with false, so the caller can tell a cancel apart from a
            // successful reset.
            win.DialogResult = false;
        }
    }
}
