/*
 * Backs the dialog that sets a new password for one user. The caller sets Id, QueryCommand loads
 * that user's id, account and name into Data and the bound fields, and UpdateCommand posts those
 * three values with the typed password to /user/update, closing the dialog with a true result on
 * success. Data serves as the loaded flag: update does nothing until Query has filled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Primary.Views;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Newtonsoft.Json;
using System.Windows;
using Primary.Views.CF;

namespace Primary.ViewModels
{
    public class UserSettingPpasswordViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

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

        /// <summary>
        /// The loaded user's id as a plain int; update sends this value, not Id.
        /// </summary>
        private int _clientId;
        public int ClientId
        {
            get
            {
                return _clientId;
            }

            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        private string _account;
        public string Account
        {
            get
            {
                return _account;
            }

            set
            {
                _account = value;
                RaisePropertyChanged("Account");
            }
        }

        private string  _name;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// The new password as typed. update rejects null or empty text but applies no other rule.
        /// </summary>
        private string  _passWord;
        public string PassWord
        {
            get
            {
                return _passWord;
            }

            set
            {
                _passWord = value;
                RaisePropertyChanged("PassWord");
            }
        }

        public UserSettingPpasswordViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        /// <summary>
        /// Reads one t_user row by Id. ID is converted to int through its text form, and a null
        /// ACCOUNT or NAME becomes an empty string, so the posted JSON carries "" rather than null.
        /// If QueryDictionary returns null, the fields keep their previous values.
        /// </summary>
        public void Query()
        {
            try
            {
                string sql = @" select s.id, s.account, s.name from t_user s where s.id=?";
                Data = DataRequest.QueryDictionary(sql, new Object[] { this.Id }, true);
                if (Data != null)
                {
                    ClientId = Converter.Convert<int>(Data["ID"].ToString());
                    Account = Data["ACCOUNT"] == null ? "" : Data["ACCOUNT"].ToString();
                    Name = Data["NAME"] == null ? "" : Data["NAME"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends only id, name, account and password, as in
        /// {"id":5,"name":...,"account":...,"password":...}, to the same endpoint the edit dialog
        /// uses for its full record. On a failed status, the server message is appended directly to
        /// the localized failure text.
        /// </summary>
        public void update(Window win)
        {
            if (this.Data == null)
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(PassWord))
                {
                    MessageBox.Show(Language.Get("Lang.InputPassWord"));
                    return;
                }

                var user = new
                {
                    id = ClientId,
                    name = Name,
                    account = Account,
                    password = PassWord
                };
                string postData = JsonConvert.SerializeObject(user);
                Result<int?> result = DataRequest.Post<int?>("/user/update", postData);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Closes the modal dialog with a true result.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes without a DialogResult, so ShowDialog returns false.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
