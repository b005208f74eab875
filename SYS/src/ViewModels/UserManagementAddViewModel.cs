/*
 * Backs the dialog for adding a user. Query loads one user row by Id into the Data dictionary,
 * whose keys the view binds. SelectRole opens a role picker and copies the chosen role name and
 * id. Add, bound to SaveCommand, checks required fields, refuses an account or name already in
 * t_user, posts the entry to /user/add and on success sets the window's DialogResult to true,
 * which the list view model uses to reload its list. Failures are shown in message boxes instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using SYS.Utils;
using SYS.Views.CF;
using Core.Proxy;
using Newtonsoft.Json;
using SYS.ViewModels.CF;
using System.Windows;

namespace SYS.ViewModels
{
    public class UserManagementAddViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// Column values keyed by upper-case column name, as Add reads them; Query replaces the
        /// whole dictionary.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// 角色
        /// </summary>
        public DelegateCommand SelectRoleCommand { get; private set; }

        private string _roleName;

        private string _roleId;

        private int? _id;

        /// <summary>
        /// Clearing the role name also clears RoleId, so a role removed from the text box is not
        /// sent by Add.
        /// </summary>
        public string RoleName
        {
            get { return _roleName; }
            set
            {
                _roleName = value;
                if (string.IsNullOrWhiteSpace(_roleName)) { RoleId = string.Empty; }
                this.RaisePropertyChanged("RoleName");
            }
        }

        public string RoleId
        {
            get { return _roleId; }
            set
            {
                _roleId = value;
                this.RaisePropertyChanged("RoleId");
            }
        }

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
        /// Id of the user row that Query loads; the list view model sets it to 0 before showing
        /// this dialog.
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        public UserManagementAddViewModel()
        {
            this.QueryCommand = new DelegateCommand(this.Query);
            this.SaveCommand = new DelegateCommand<Window>(this.Add);
            this.SelectRoleCommand = new DelegateCommand(this.SelectRole);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
        }

        public void Query()
        {
            try
            {
                string sql = @"
                                select
	                                s.id,
	                                s.name,
                                    s.password,
                                    s.account,
	                                s.organization_id,
                                    s.departmant,
	                                s.kind,
	                                s.status,
                                    s.gender,
                                    s.birthday,
                                    s.phone,
                                    s.email,
                                    s.qq,
                                    s.wechat,
                                    s.skype,
                                    s.msn,
                                    s.memo
                                from
	                                 t_user s where s.id=?";
                // The single ? placeholder is bound to Id, and the returned dictionary replaces
                // Data as a whole.
                Data = Core.Proxy.DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Validation runs in two rounds: a null check on the raw ACCOUNT and NAME values, then
        /// blank checks on account, name and password after conversion, so an empty or
        /// whitespace-only string is caught in the second round. A key missing from Data throws,
        /// and the catch shows its message.
        /// </summary>
        public void Add(Window win)
        {
            if (Data == null)
            {
                return;
            }
            try
            {
                if (Data["ACCOUNT"] == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Account"));
                    return;
                }
                if (Data["NAME"] == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }
                // Account and name fill the two placeholders in order. A row matching either one
                // stops the save, so a new user must differ from every existing user in both
                // account and name.
                var account = new List<object>();
                account.Add(Data["ACCOUNT"].ToString());
                account.Add(Data["NAME"].ToString());
                if (Core.Proxy.DataRequest.Query("select * from t_user t where  t.account=? or t.name=? ", account.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true).Rows.Count > 0)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Existed", "Lang.AccountOrName"));
                    return;
                }
                // The anonymous object's property names become the JSON field names, so renaming
                // one changes what /user/add receives. RoleId is sent as roleIdArray.
                var entity = new
                {
                    account = Data["ACCOUNT"].Convert<string>(),
                    name = Data["NAME"].Convert<string>(),
                    password = Data["PASSWORD"].Convert<string>(),
                    organization_id = Data["ORGANIZATION_ID"].Convert<short?>(),
                    roleIdArray = RoleId.Convert<string>(),
                    kind = Data["KIND"].Convert<string>(),
                    gender = Data["GENDER"].Convert<short?>(),
                    birthday = Data["BIRTHDAY"].Convert<DateTime?>(),
                    phone = Data["PHONE"].Convert<string>(),
                    email = Data["EMAIL"].Convert<string>(),
                    departmant = Data["DEPARTMANT"].Convert<string>(),
                    memo = Data["MEMO"].Convert<string>(),
                    wechat = Data["WECHAT"].Convert<string>(),
                    qq = Data["QQ"].Convert<string>(),
                    msn = Data["MSN"].Convert<string>(),
                    skype = Data["SKYPE"].Convert<string>()
                };
                if (string.IsNullOrWhiteSpace(entity.account))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Account"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(entity.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(entity.password))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.PassWord"));
                    return;
                }
                var sendData = JsonConvert.SerializeObject(entity);
                Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/user/add", sendData, 300000, true);
                // Only the status text "success" counts as success. Setting DialogResult closes
                // the dialog and makes ShowDialog return true to its caller; on failure the dialog
                // stays open with the server message shown.
                if (result.Status == "success")
                {
                    Utils.Toast.Show(Language.Get("Lang.AddSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 选择角色
        /// </summary>
        public void SelectRole()
        {
            // The role picker's DataContext is read only after the picker returns true. If it is
            // not a SelectRoleViewModel, the cast yields null and the resulting exception is shown
            // rather than thrown.
            SYS.Views.CF.SelectRoleWindow win = new SelectRoleWindow();
            if (win.ShowDialog() == true)
            {
                try
                {
                    string roleName = (win.DataContext as SelectRoleViewModel).RoleName;
                    string roleId = (win.DataContext as SelectRoleViewModel).RoleId;
                    // RoleName is set before RoleId because the RoleName setter clears RoleId when
                    // the name is blank; in the other order the id would be lost in that case.
                    RoleName = roleName;
                    RoleId = roleId;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
