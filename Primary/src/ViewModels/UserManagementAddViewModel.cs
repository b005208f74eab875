/*
 * View model for a dialog that creates a user. Data holds the form fields under uppercase column
 * keys, filled by bindings or loaded by Query for the current Id; RoleName and RoleId hold the
 * role picked through SelectRole. Add requires an account and a name, asks the database whether
 * any user already has that account or that name, then checks account, name and password as
 * converted strings. If all pass, it posts the fields plus RoleId as JSON to the user add endpoint
 * and ends the dialog with a true result on success.
 */
using Core.Proxy;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

using Newtonsoft.Json;

using Primary.Utils;
using Primary.Views;
using Primary.Views.CF;

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;

namespace Primary.ViewModels
{
    public class UserManagementAddViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand SelectRoleCommand { get; private set; }
        private string _roleName;

        public string RoleName
        {
            get { return _roleName; }

            set
            {
                _roleName = value;
                // Blanking the name also clears RoleId, so a role erased from the text field is
                // not sent by Add; RoleId's notification fires before RoleName's.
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
            get { return _roleId; }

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
        /// Starts empty, and Add indexes keys such as ACCOUNT and PASSWORD directly, so a key that
        /// was never set throws KeyNotFoundException, which Add's catch shows as a message.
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
        public UserManagementAddViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Add);
            SelectRoleCommand = new DelegateCommand(SelectRole);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }
        public void Query()
        {
            try
            {
                string sqlString = @"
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
                // Id fills the single ? placeholder and the returned row replaces Data, raising
                // its notification; failures are shown and not rethrown.
                Data = DataRequest.QueryDictionary(sqlString, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Add(Window win)
        {
            if (Data == null)
            {
                return;
            }
            try
            {
                // A key holding null stops here with an alert; a key that is absent throws instead
                // and reaches the catch.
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
                // The two values bind in order to the two placeholders, account first, then name.
                List<object> para = new List<object>();
                para.Add(Data["ACCOUNT"].ToString());
                para.Add(Data["NAME"].ToString());
                string check = "select * from t_user t where  t.account=? or t.name=? ";
                DataTable dtCheck = DataRequest.Query(check, para.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                // Any returned row refuses the add: a new user whose name matches an existing
                // user's name is rejected even if the account differs.
                if (dtCheck.Rows.Count > 0)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Existed", "Lang.AccountOrName"));
                    return;
                }

                // RoleId comes from the role selection rather than from Data; organizationId and
                // gender are converted to short? and birthday to DateTime?.
                var param = new
                {
                    account = Converter.Convert<string>(Data["ACCOUNT"]),
                    name = Converter.Convert<string>(Data["NAME"]),
                    password = Converter.Convert<string>(Data["PASSWORD"]),
                    organizationId = Converter.Convert<short?>(Data["ORGANIZATION_ID"]),
                    roleId = Converter.Convert<string>(RoleId),
                    kind = Converter.Convert<string>(Data["KIND"]),
                    gender = Converter.Convert<short?>(Data["GENDER"]),
                    birthday = Converter.Convert<DateTime?>(Data["BIRTHDAY"]),
                    phone = Converter.Convert<string>(Data["PHONE"]),
                    email = Converter.Convert<string>(Data["EMAIL"]),
                    departmant = Converter.Convert<string>(Data["DEPARTMANT"]),
                    memo = Converter.Convert<string>(Data["MEMO"]),
                    wechat = Converter.Convert<string>(Data["WECHAT"]),
                    qq = Converter.Convert<string>(Data["QQ"]),
                    msn = Converter.Convert<string>(Data["MSN"]),
                    skype = Converter.Convert<string>(Data["SKYPE"])
                };
                // These checks catch empty or whitespace-only values that got past the null checks
                // above; the password is checked only here.
                if (string.IsNullOrWhiteSpace(param.account))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Account"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(param.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(param.password))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.PassWord"));
                    return;
                }
                string par = JsonConvert.SerializeObject(param);
                Result<int?> res = DataRequest.Post<int?>($"/user/add", par);
                if (res.Status == "success")
                {
                    Primary.Utils.Toast.Show(Language.Get("Lang.AddSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    // The server's message is appended to the failure text, e.g. "<failed
                    // text>:<server message>".
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + res.Message);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void SelectRole()
        {
            SelectRoleWindow win = new SelectRoleWindow();
            // ShowDialog returns bool?; only a true result copies the picked role, so cancelling
            // leaves the previous selection untouched.
            if (win.ShowDialog() == true)
            {
                try
                {
                    // If the dialog's DataContext is not a SelectRoleViewModel, the as cast yields
                    // null, the member access throws, and the catch shows the message.
                    string name = (win.DataContext as ViewModels.CF.SelectRoleViewModel).RoleName;
                    string id =(win.DataContext as ViewModels.CF.SelectRoleViewModel).RoleId;
                    // RoleName is set first: a blank picked name makes its setter clear RoleId,
                    // and the next line then overwrites it with the picked id.
                    RoleName = name;
                    RoleId = id;

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Closes without setting DialogResult, so a ShowDialog call that opened this window
        /// returns false.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
