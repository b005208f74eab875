/*
 * Loads the permission string of one role and shows it as a tree the user can tick, then saves the
 * ticked codes back to the server. The caller must set Id before QueryCommand runs. Query reads
 * the role's permission column, and `PermissionListUtil` turns it into the `Perm` tree held in
 * Data. Update walks three levels, from Perm to ChildrenData to PermissionListData, and joins the
 * Code of each selected leaf with commas. It posts that string with the role id and closes the
 * dialog with a true result when the server reports success.
 */
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Primary.Models;
using Primary.Utils;
using Core.Proxy;
using Newtonsoft.Json;
using Core;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// 权限设置
    /// </summary>
    public class SettingPermissionsViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        private ObservableCollection<Perm> _data;
        public ObservableCollection<Perm> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Id names the role row to read and to update. When it is null, Query loads nothing.
        /// </summary>
        private long? _id;
        public long? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public SettingPermissionsViewModel()
        {
            QueryCommand = new DelegateCommand(this.Query);
            UpdateCommand = new DelegateCommand<Window>(this.Update);
            CancelCommand = new DelegateCommand<Window>(this.Cancel);

        }

        private void Query()
        {
            // Without an Id, Data keeps its earlier value, which may be null. Update then posts an
            // empty permission string.
            if (!Id.HasValue)
            {
                return;
            }
            string sql = @"
                                select
	                                t .id,
	                                t .permission
                                from
	                                t_role t where t.id=" + Id;
            // The keys of the result dictionary are the upper-case column names, as the
            // "PERMISSION" lookup below expects.
            var dataDic = DataRequest.QueryDictionary(sql);
            AnalysisData(dataDic);
        }

        private void AnalysisData(Dictionary<string, object> data)
        {
            // A null permission column is turned into "", so the tree is built from an empty
            // permission string.
            string permission = Converter.Convert<string>(data["PERMISSION"] == null ? "" : data["PERMISSION"].ToString());
            this.Data = PermissionListUtil.GetAllpermissionDic2(permission);
        }


        public void Update(Window win)
        {
            try
            {
                string permission = GetPermission();
                // The anonymous object is serialized as JSON with the property names id and
                // permission.
                var data = new { id = Id, permission = permission };
                string json = JsonConvert.SerializeObject(data);
                var result = DataRequest.Post<int?>("/role/updateRolePermission", json, 300000, true);
                // Only a Status of exactly "success" counts as a saved result. Any other status
                // shows the failure text and leaves the dialog open.
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult on a window opened with `ShowDialog` also closes it, so
                    // no `Close` call is needed.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, whether from building the string, serializing or posting, is
                // shown as its message, and the dialog stays open.
                MessageBox.Show(ex.Message);
            }
        }

        private string GetPermission()
        {
            string permission = "";
            if (this.Data == null || this.Data.Count == 0)
            {
                return permission;
            }

            foreach (var item in this.Data)
            {
                var cData = item.ChildrenData;
                // Groups with no children, or no leaves, are skipped. Only a leaf with IsSelected
                // set adds its code.
                if (cData == null || cData.Count == 0)
                {
                    continue;
                }
                foreach (var item2 in cData)
                {
                    var cData2 = item2.PermissionListData;
                    if (cData2 == null || cData2.Count == 0)
                    {
                        continue;
                    }
                    foreach (var item3 in cData2)
                    {
                        if (item3.IsSelected)
                        {
                            // Each code gets a leading comma. Example: selected codes "user.add"
                            // and "user.del" build ",user.add,user.del", and Substring(1) below
                            // gives "user.add,user.del".
                            permission += "," + item3.Code;
                        }
                    }
                }
            }

            // When no leaf is selected, the string is still empty here and is returned without
            // cutting.
            if (permission.Length == 0)
            {
                return permission;
            }
            return permission.Substring(1);
        }

        private void Cancel(Window win)
        {
            // Cancel relies on the same WPF rule: a false DialogResult closes a dialog opened with
            // `ShowDialog`. The window must not be null.
            win.DialogResult = false;
        }
    }
}
