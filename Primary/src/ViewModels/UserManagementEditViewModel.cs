/*
 * Backs the dialog for editing one existing user. The caller sets Id, QueryCommand loads that
 * user's row and role lists into Data, RoleName and RoleId, SelectRoleCommand can replace the
 * roles through a picker dialog, and UpdateCommand posts the record to the server and closes the
 * dialog with a true result on success. Data is the state shared between loading and saving:
 * update reads every field from it except the role, which comes from RoleId. The W_User permission
 * decides, at construction, whether the editing controls are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.CF;
using Primary.ViewModels.CF;

namespace Primary.ViewModels
{
    public class UserManagementEditViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand SelectRoleCommand { get; private set; }

        /// <summary>
        /// True when the current user holds the W_User permission; it is set once in the
        /// constructor.
        /// </summary>
        private Boolean _isDisplayM;
        public Boolean IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }

            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// The same permission as a WPF Visibility name, "Visible" or "Collapsed", so a view can
        /// bind to it directly.
        /// </summary>
        private string _userAuth;
        public string UserAuth
        {
            get
            {
                return _userAuth;
            }

            set
            {
                _userAuth = value;
                RaisePropertyChanged("UserAuth");
            }
        }

        private string _roleName;
        public string RoleName
        {
            get
            {
                return _roleName;
            }

            // Blanking the role name also blanks RoleId, so clearing the text clears the role
            // assignment that update sends. For this reason callers set RoleName before RoleId;
            // the other order would let an empty name wipe the id just assigned.
            set
            {
                _roleName = value;
                if (string.IsNullOrWhiteSpace(_roleName))
                {
                    RoleId = string.Empty;
                }
                RaisePropertyChanged("RoleName");
            }
        }

        private string _roleId;
        public string RoleId
        {
            get
            {
                return _roleId;
            }

            set
            {
                _roleId = value;
                RaisePropertyChanged("RoleId");
            }
        }

        private int? _id;
        public int? Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// One user row keyed by upper-case column names such as ID, ACCOUNT and ROLE_NAME, which
        /// is how update reads it. It stays null until Query fills it, and update does nothing
        /// while it is null.
        /// </summary>
        private Dictionary<string, Object> _data;
        public Dictionary<String, Object> Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public UserManagementEditViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_User");
            if (IsDisplayM)
            {
                UserAuth = "Visible";
            }
            else
            {
                UserAuth = "Collapsed";
            }

            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            SelectRoleCommand = new DelegateCommand(SelectRole);
        }

        /// <summary>
        /// Shows the role picker modally and copies its chosen name and id only when the picker
        /// closes with a true result. A cancelled picker leaves the current roles untouched.
        /// </summary>
        public void SelectRole()
        {
            SelectRoleWindow w = new SelectRoleWindow();
            if (w.ShowDialog() == true)
            {
                try
                {
                    string roleName = (w.DataContext as SelectRoleViewModel).RoleName;
                    string roleId = (w.DataContext as SelectRoleViewModel).RoleId;
                    this.RoleName = roleName;
                    this.RoleId = roleId;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        public void Query()
        {
            try
            {
                // Oracle query: the (+) marks make the user-role and role joins outer, so a user
                // with no roles still yields one row with null role fields. wm_concat joins all of
                // a user's role names, and separately all role ids, into comma-separated strings.
                // The ? placeholder is filled from Id.
                string sql = @"
                               select s.id,
                                    s.name,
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
                                    s.memo,
                                    t.role_name,
                                    t.role_id
                               from t_user s
                               left join (select u.id, wmsys.wm_concat(r.name) role_name,wmsys.wm_concat(r.id) role_id
                                            from t_user u, t_user_role ur, t_role r
                                           where u.id = ur.user_id(+)
                                             and ur.role_id = r.id(+)
                                           group by u.id) t
                                 on s.id = t.id where s.id=?";
                Data = DataRequest.QueryDictionary(sql, new Object[] { this.Id }, true);
                // The role name is set first, then the id, for the reason given in the RoleName
                // setter. A missing column throws here, and the catch shows the message.
                this.RoleName = Converter.Convert<string>(Data["ROLE_NAME"]);
                this.RoleId = Converter.Convert<string>(Data["ROLE_ID"]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the record to save from Data plus the current RoleId. It checks that id, account
        /// and name are present, stops at the first one missing with a localized message, and posts
        /// the record as JSON to /user/update. Each Data lookup throws if that column is absent,
        /// and the catch shows the message instead.
        /// </summary>
        public void update(Window win)
        {
            if (this.Data == null)
            {
                return;
            }
            try
            {
                var user = new
                {
                    id = Converter.Convert<int?>(Data["ID"]),
                    account = Converter.Convert<string>(Data["ACCOUNT"]),
                    name = Converter.Convert<string>(Data["NAME"]),
                    organization_id = Converter.Convert<int?>(Data["ORGANIZATION_ID"]),
                    role_id = Converter.Convert<string>(RoleId),
                    status = Converter.Convert<string>(Data["STATUS"]),
                    kind = Converter.Convert<string>(Data["KIND"]),
                    gender = Converter.Convert<int?>(Data["GENDER"]),
                    birthday = Converter.Convert<DateTime?>(Data["BIRTHDAY"]),
                    phone = Converter.Convert<string>(Data["PHONE"]),
                    email = Converter.Convert<string>(Data["EMAIL"]),
                    departmant = Converter.Convert<string>(Data["DEPARTMANT"]),
                    memo = Converter.Convert<string>(Data["MEMO"]),
                    wechat = Converter.Convert<string>(Data["WECHAT"]),
                    qq = Converter.Convert<string>(Data["QQ"]),
                    msn = Converter.Convert<string>(Data["MSN"]),
                    skype = Converter.Convert<string>(Data["SKYPE"]),
                };

                if (!user.id.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.UserId"));
                    return;
                }
                if (String.IsNullOrWhiteSpace(user.account))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Account"));
                    return;
                }
                if (String.IsNullOrWhiteSpace(user.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }

                string postData = JsonConvert.SerializeObject(user);
                Result<int?> result = DataRequest.Post<int?>("/user/update", postData);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult closes a modal window and makes its ShowDialog return
                    // true. The user list waits for that result before it refreshes the edited
                    // row.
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

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false and the caller
        /// refreshes nothing.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
