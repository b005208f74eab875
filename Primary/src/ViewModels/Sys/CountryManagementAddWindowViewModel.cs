/*
 * Backs the country add/edit dialog. The caller sets Id before the dialog shows: null means add
 * mode, any other value means edit mode. Query reads Id to decide which button the user's
 * permissions reveal, and in edit mode it loads the country's names and code. Update checks the
 * three fields, posts them as JSON to the add or update endpoint, and on success sets the window's
 * DialogResult so the caller knows to refresh.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Core.Proxy;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using Primary.Models;
using Primary.Utils;
using Primary.Data;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// View model for the country add/edit dialog; Id is set by the list page before ShowDialog,
    /// with null meaning add.
    /// </summary>
    class CountryManagementAddWindowViewModel : NotificationObject
    {
        // 主键ID
        private int? _id;
        private string _cnName;
        private string _enName;
        private string _code;

        // 按钮显示隐藏控制
        private string _isShowBtn1;
        private string _isShowBtn2;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// Query and Update both read this to choose add or edit mode, so it must be set before
        /// Query runs; the list page converts the selected row's ID column into it.
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("Id"); }
        }
        public string CnName
        {
            get { return _cnName; }
            set { _cnName = value; RaisePropertyChanged("CnName"); }
        }
        public string EnName
        {
            get { return _enName; }
            set { _enName = value; RaisePropertyChanged("EnName"); }
        }
        public string Code
        {
            get { return _code; }
            set { _code = value; RaisePropertyChanged("Code"); }
        }
        /// <summary>
        /// Holds a VisibilityModel string for the add button, which Query shows only when Id is
        /// null and the AddCountry permission is granted.
        /// </summary>
        public string IsShowBtn1
        {
            get { return _isShowBtn1; }
            set { _isShowBtn1 = value; RaisePropertyChanged("IsShowBtn1"); }
        }
        /// <summary>
        /// Holds the update button's visibility, which Query shows only when Id is set and the
        /// UpdateCountry permission is granted.
        /// </summary>
        public string IsShowBtn2
        {
            get { return _isShowBtn2; }
            set { _isShowBtn2 = value; RaisePropertyChanged("IsShowBtn2"); }
        }

        public CountryManagementAddWindowViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(Update);
            // Save and Update both run the same method, and the endpoint is chosen from Id, not
            // from which button was pressed.
            SaveCommand = new DelegateCommand<Window>(Update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, so the list page
        /// skips its refresh.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// 保存/修改按钮
        /// </summary>
        /// <param name="win"></param>
        private void Update(Window win)
        {
            try
            { 
                // Chinese name, English name and code are checked in that order; the first empty
                // one is reported and nothing is sent.
                if (string.IsNullOrEmpty(this.CnName))
                {
                    MessageBox.Show(Language.Get("Lang.CountryName.Cnname") + Language.Get("Lang.Msg.Empty"));
                    return;
                }
                // IsNullOrEmpty lets whitespace-only names and codes through to the server.
                if (string.IsNullOrEmpty(this.EnName))
                {
                    MessageBox.Show(Language.Get("Lang.CountryName.EnName") + Language.Get("Lang.Msg.Empty"));
                    return;
                }
                if (string.IsNullOrEmpty(this.Code))
                {
                    MessageBox.Show(Language.Get("Lang.CountryName.Code") + Language.Get("Lang.Msg.Empty"));
                    return;
                }

                // Newtonsoft writes a null Id as a JSON null, for example
                // {"Id":null,"CnName":"…","EnName":"…","Code":"…"}.
                var dyn = new
                {
                    Id = this.Id,
                    CnName = this.CnName,
                    EnName = this.EnName,
                    Code = this.Code
                };
                // The country is posted as a single JSON object.
                string jsonParam = JsonConvert.SerializeObject(dyn);
                Result<int?> ModifyResult = null;
                // Both null and 0 are treated as a new country.
                if (Id == null || Id == 0)
                    ModifyResult = DataRequest.Post<int?>("/country/add", jsonParam, 300000, true);
                else
                    ModifyResult = DataRequest.Post<int?>("/country/update", jsonParam, 300000, true);
                // Any other Status, including null, takes the failure branch, which puts the
                // server's Message after the localized failure text.
                if (ModifyResult.Status == "success")
                {
                    if (Id == null || Id == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    }
                    // DialogResult is set on either success path so the list page reruns its
                    // query.
                    win.DialogResult = true;
                }
                else
                {
                    if (Id == null || Id == 0)
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + ModifyResult.Message);
                    else
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + ModifyResult.Message);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed request, is shown as text and leaves the dialog
                // open with DialogResult unset.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 查询语句所有条件
        /// </summary>
        public void Query()
        {
            try
            {
                // Both buttons start hidden, so if the user lacks the needed permission, neither
                // button is shown.
                IsShowBtn1 = VisibilityModel.COLLAPSED;
                IsShowBtn2 = VisibilityModel.COLLAPSED;

                // Only null counts as new here, so Id 0 shows the update button and queries for
                // that row.
                if (Id == null)
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddCountry")))
                    {
                        IsShowBtn1 = VisibilityModel.VISIBLE;
                    }
                }
                else
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateCountry")))
                    {
                        IsShowBtn2 = VisibilityModel.VISIBLE;
                    }

                    // Id is an int?, so only its number text, possibly with a minus sign, is
                    // placed into the query.
                    string sql = string.Format(@"select c.id,c.cname,c.ename,c.code from t_country c where c.id = {0}", Id);
                    var result = DataRequest.QueryDictionary(sql);
                    // If no row comes back, the three fields keep whatever values they already
                    // had.
                    if (result != null && result.Count > 0)
                    {
                        object value;
                        // Each column falls back to an empty string when the key is absent from
                        // the result.
                        this.CnName = Converter.Convert<string>(result.TryGetValue("CNAME", out value) ? result["CNAME"] : "");
                        this.EnName = Converter.Convert<string>(result.TryGetValue("ENAME", out value) ? result["ENAME"] : "");
                        this.Code = Converter.Convert<string>(result.TryGetValue("CODE", out value) ? result["CODE"] : "");
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
