/*
 * Edits one t_organization row, held as a column-name dictionary in Data and loaded by Query for
 * the row whose key is Id. Save reads Data["ID"] to choose its path. A null ID validates name and
 * type and posts to /organization/add. An existing ID also requires status and posts to
 * /organization/update. On success Save sets DialogResult. SelectRole opens a role picker and
 * copies its RoleName and RoleId. Visibility is derived from Id, so the Id setter also raises a
 * change for it.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using RPT.Utils;
using RPT.Views.CF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace RPT.ViewModels
{
    public class ReportPermissionViewModel : NotificationObject
    {
        private int? _id;
        private string _roleName;
        private string _roleId;
        private Dictionary<string, Object> _data;


        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public DelegateCommand<Window> CloseCommand
        {
            get;
            private set;
        }
        /// <summary>
        ///  加载数据请求
        /// </summary>
        public DelegateCommand QueryCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 选择角色
        /// </summary>
        public DelegateCommand SelectRoleCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// ID
        /// </summary>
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
                // Visibility has no setter of its own, so the binding learns of its new value only
                // through this notification.
                RaisePropertyChanged("Visibility");
              
            }
        }

        /// <summary>
        /// 角色名
        /// </summary>
        public string RoleName
        {
            get
            {
                return _roleName;
            }
            set
            {
                _roleName = value;
                // Clearing the role name also clears RoleId, so a blank name never keeps an old
                // id.
                if (string.IsNullOrWhiteSpace(_roleName))
                {
                    RoleId = string.Empty;
                }
                RaisePropertyChanged("RoleName");
            }
        }
        /// <summary>
        /// 角色Id
        /// </summary>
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

        /// <summary>
        /// 原始数据
        /// </summary>
        public Dictionary<string, Object> Data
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
        /// 是否可见
        /// </summary>
        public string Visibility
        {
            get
            {
                // Returns the WPF visibility names as strings: Collapsed while Id is null, Visible
                // once an Id is set.
                return Id == null ? "Collapsed" : "Visible";
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ReportPermissionViewModel()
        {
            QueryCommand = new DelegateCommand(this.Query);
            SaveCommand = new DelegateCommand<Window>(this.Save);
            CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
            SelectRoleCommand = new DelegateCommand(this.SelectRole);
        }
        /// <summary>
        /// 选择角色
        /// </summary>
        public void SelectRole()
        {
            SelectRoleWindow selectRole = new SelectRoleWindow();
            if (selectRole.ShowDialog() == true)
            {
                try
                {
                    // These casts throw if the dialog's DataContext is not a SelectRoleViewModel;
                    // the catch shows the message.
                    string roleName = (selectRole.DataContext as ViewModels.CF.SelectRoleViewModel).RoleName;
                    string roleId = (selectRole.DataContext as ViewModels.CF.SelectRoleViewModel).RoleId;
                    // RoleName is set before RoleId. A blank name first clears RoleId through its
                    // setter, and the next line then stores the picked id. In the reverse order, a
                    // blank name would wipe the id just assigned.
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
        /// 查询操作
        /// </summary>
        public void Query()
        {
            try
            {
                string sql = @"
                            select
                                o.id,
	                            o.name,
	                            o.alias,
	                            o.type,
	                            o.address,
	                            o.contact,
                                o.status,
                                o.memo,
	                            o.phone
                            from
	                            t_organization o where o.id = ?";

                // Data becomes the returned dictionary keyed by column name; Save reads it with
                // upper-case keys such as ID and NAME.
                Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            // Nothing has been loaded yet, so there is nothing to save.
            if (Data == null)
                return;
            try
            {
                // The row's own ID decides the path: null means add, any value means update.
                int? id = Converter.Convert<int?>(Data["ID"]);
                
                if (id == null)
                {
                    // The add payload has no id and no status.
                    var o = new
                    {
                        name = Converter.Convert<string>(Data["NAME"]),
                        alias = Converter.Convert<string>(Data["ALIAS"]),
                        type = Converter.Convert<string>(Data["TYPE"]),
                        address = Converter.Convert<string>(Data["ADDRESS"]),
                        contact = Converter.Convert<string>(Data["CONTACT"]),
                        phone = Converter.Convert<string>(Data["PHONE"]),
                        memo = Converter.Convert<string>(Data["MEMO"])
                    };
                    // Name and type are required before anything is sent; the first missing one is
                    // reported and the save stops.
                    if (string.IsNullOrWhiteSpace(o.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Name"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(o.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Types"));
                        return;
                    }
                    string json = JsonConvert.SerializeObject(o);
                    var result = DataRequest.Post<int?>("/organization/add", json, 5 * 60 * 1000, true);
                    if (result.Status == "success")
                    {
#pragma warning disable CS0618 // 类型或成员已过时
                        Toast.Show(Language.Get("Lang.AddSuccess"));
#pragma warning restore CS0618 // 类型或成员已过时
                        // A successful add closes the dialog with true; a failed add keeps it
                        // open.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.AddFailed"));
                    }
                }
                else
                {
                    var o = new
                    {
                        id = id,
                        name = Converter.Convert<string>(Data["NAME"]),
                        alias = Converter.Convert<string>(Data["ALIAS"]),
                        type = Converter.Convert<string>(Data["TYPE"]),
                        address = Converter.Convert<string>(Data["ADDRESS"]),
                        contact = Converter.Convert<string>(Data["CONTACT"]),
                        phone = Converter.Convert<string>(Data["PHONE"]),
                        status = Converter.Convert<string>(Data["STATUS"]),
                        memo = Converter.Convert<string>(Data["MEMO"])
                    };
                    if (string.IsNullOrWhiteSpace(o.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Name"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(o.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Types"));
                        return;
                    }
                    // Update also requires status, which the add path never sends.
                    if (string.IsNullOrWhiteSpace(o.status))
                    {
                        MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.State"));
                        return;
                    }
                    string json = JsonConvert.SerializeObject(o);
                    var result = DataRequest.Post<int?>("/organization/update", json, 5 * 60 * 1000, true);
                    if (result.Status == "success")
                    {
#pragma warning disable CS0618 // 类型或成员已过时
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
#pragma warning restore CS0618 // 类型或成员已过时
                        // A successful update closes the dialog with true for the caller.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                    }
                }
            }
            catch (Exception e)
            {
                // A Data key that is missing from the dictionary throws here as well, since the
                // indexer does not return null for absent keys.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
