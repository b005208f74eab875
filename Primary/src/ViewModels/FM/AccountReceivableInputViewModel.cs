/*
 * Backs the dialog that adds or edits one fund account row in t_fund_account. The window binds its
 * fields to this view model's properties. Whether Id is set decides both what Query loads and
 * which endpoint Save posts to. Query fills the fields from the database for an existing Id. Save
 * validates and serializes them through GetParamter, then closes the dialog with a true result so
 * the caller can refresh its list.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Primary.Models;
using Primary.Views.FM;
using Newtonsoft.Json;
using Core.Proxy;
using Primary.Utils;
using System.Windows.Media.Animation;
using System.Data;
using System.ComponentModel;
using Primary.Views;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Used as the DataContext of AccountReceivableInputWindow; the list view model sets Id on it
    /// before showing the dialog when editing, and leaves it null when adding.
    /// </summary>
    class AccountReceivableInputViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> CloseCommand { get; private set; }
        public DelegateCommand<AccountReceivableInputWindow> SaveCommand { get; private set; }

        /// <summary>
        /// A null Id means a new account, so Save posts to the add endpoint; any value means an
        /// edit of the row with that id.
        /// </summary>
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
        /// Bound visibility for part of the window. The constructor collapses it for users who hold
        /// the R_AccountReceivable permission and shows it for everyone else.
        /// </summary>
        private Visibility _isVisi;
        public Visibility IsVisi
        {
            get
            {
                return _isVisi;
            }

            set
            {
                _isVisi = value;
                RaisePropertyChanged("IsVisi");
            }
        }

        private string _name;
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

        private string _alias;
        public string Alias
        {
            get
            {
                return _alias;
            }

            set
            {
                _alias = value;
                RaisePropertyChanged("Alias");
            }
        }

        private string _bankName;
        public string BankName
        {
            get
            {
                return _bankName;
            }

            set
            {
                _bankName = value;
                RaisePropertyChanged("BankName");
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

        private string _accountRemark;
        public string AccountRemark
        {
            get
            {
                return _accountRemark;
            }

            set
            {
                _accountRemark = value;
                RaisePropertyChanged("AccountRemark");
            }
        }

        private string _remark;
        public string Remark
        {
            get
            {
                return _remark;
            }

            set
            {
                _remark = value;
                RaisePropertyChanged("Remark");
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Starts at 1 so a new account already has a status and passes the status check in
        /// GetParamter without a manual selection.
        /// </summary>
        private int? _status = 1;
        public int? Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        private string _type;
        public string Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        private string _memo;
        public string Memo
        {
            get
            {
                return _memo;
            }

            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        public AccountReceivableInputViewModel()
        {
            // Visibility is fixed once here, so a permission change only takes effect in a newly
            // created view model.
            if (Core.Proxy.UserPermition.HasPermition("R_AccountReceivable"))
            {
                IsVisi = Visibility.Collapsed;
            }
            else
            {
                IsVisi = Visibility.Visible;
            }

            QueryCommand = new DelegateCommand(Query);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            SaveCommand = new DelegateCommand<AccountReceivableInputWindow>(Save);
        }

        /// <summary>
        /// Loads the account's stored values into the bound properties. Status is reset to 1 first,
        /// so a new record (no Id) still shows the default status when the method returns early.
        /// </summary>
        public void Query()
        {
            Status = 1;
            if(!Id.HasValue)
            {
                return;
            }
           
            // Id is an int?, so only a number or an empty string can be formatted into the SQL;
            // the HasValue check above rules out the empty case.
            var sql = string.Format("select * from t_fund_account t where t.id={0}", Id);
            var table = DataRequest.Query(sql, true);
            if (table.Rows.Count > 0)
            {
                // An id lookup normally yields one row; if several came back, each assignment
                // would be overwritten and the last row's values would remain.
                foreach(DataRow row in table.Rows)
                {
                    this.Name = Converter.Convert<string>(row["NAME"]);
                    this.Alias = Converter.Convert<string>(row["ALIAS"]);
                    this.BankName = Converter.Convert<string>(row["BANK_NAME"]);
                    this.Account = Converter.Convert<string>(row["ACCOUNT"]);
                    this.AccountRemark = Converter.Convert<string>(row["ACCOUNT_REMARK"]);
                    this.Remark = Converter.Convert<string>(row["REMARK"]);
                    this.Description = Converter.Convert<string>(row["DESCRIPTION"]);
                    this.Type = Converter.Convert<string>(row["TYPE"]);
                    // Status is read as int?, so a NULL STATUS column clears the default of 1 and
                    // GetParamter will then demand a selection.
                    this.Status = Converter.Convert<int?>(row["STATUS"]);
                    this.Memo = Converter.Convert<string>(row["MEMO"]);
                }
            }
        }
        //添加、修改
        public void Save(AccountReceivableInputWindow win)
        {
            // Both branches follow the same steps: validate through GetParamter, post the JSON,
            // and on success show a toast and close with a true result. Only the endpoint and the
            // failure text differ.
            if (!Id.HasValue)
            {
                // GetParamter shows its own message box when validation fails and returns "", so
                // this just stops. On success it is called again below to build the same JSON.
                if (GetParamter() == "")
                {
                    return;
                }
                var result = DataRequest.Post<int?>("/fundaccount/add", GetParamter(), 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult closes the modal window and makes ShowDialog return
                    // true. The list view model checks this before it reloads.
                    win.DialogResult = true;
                }
                else
                {
                    // The add failure appends the server's message to the localized text, while
                    // the update failure below shows only the localized text.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            else
            {
                if (GetParamter() == "")
                {
                    return;
                }
                var result = DataRequest.Post<int?>("/fundaccount/update", GetParamter(), 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                }
            }
        }

        /// <summary>
        /// Builds the request body from the current field values, or returns "" after telling the
        /// user which required field is missing.
        /// </summary>
        public string GetParamter()
        {
            var param = new
            {
                id = this.Id,
                name = this.Name,
                alias = this.Alias,
                bankName = this.BankName,
                account = this.Account,
                accountRemark = this.AccountRemark,
                remark = this.Remark,
                description = this.Description,
                type = this.Type,
                status = this.Status,
                memo = this.Memo
            };
            // Checks run in this order: name, bank name, account, then status. Only the first
            // missing value is reported, and it is reported once per call.
            if(string.IsNullOrEmpty(param.name))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.AccountName"));
                return "";
            }
            if(string.IsNullOrEmpty(param.bankName))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Bank"));
                return "";
            }
            if(string.IsNullOrEmpty(param.account))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Account"));
                return "";
            }
            if(!param.status.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.State"));
                return "";
            }
            // Newtonsoft uses the anonymous type's member names as JSON keys, so the server
            // receives keys such as id, name and bankName. A new account is sent with "id":null.
            return JsonConvert.SerializeObject(param);
        }

        /// <summary>
        /// Bound to the close button, which passes in the window so the view model can close it
        /// without holding a reference of its own.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
