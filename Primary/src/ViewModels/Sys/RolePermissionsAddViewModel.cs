/*
 * Backs the add/edit dialog for a role. Query shows the save button only when the user holds the
 * add permission (for a new role) or the update permission (for an existing role). It then loads
 * the role row into the Data dictionary, which the dialog binds to. Add reads the edited values
 * back out of Data by upper-case column name, and posts to the add or update endpoint depending on
 * the stored id.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Primary.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.Sys
{
    public class RolePermissionsAddViewModel : NotificationObject
    {
        #region 属性
        /// <summary>
        /// 控制是否隐藏保存按钮
        /// </summary>
        private string _isHiddenSaveCommand;
        /// <summary>
        /// Despite its name, this holds a VisibilityModel value for the save button. Query sets it
        /// to visible only when the relevant permission is present.
        /// </summary>
        public string IsHiddenSaveCommand { get { return _isHiddenSaveCommand; } set { _isHiddenSaveCommand = value; RaisePropertyChanged("IsHiddenSaveCommand"); } }


        private Dictionary<string, object> _data = new Dictionary<string, object>();
        /// <summary>
        /// Keyed by upper-case column names (ID, NAME, DESCRIPTION, STATUS), as Add expects. Query
        /// replaces the whole dictionary.
        /// </summary>
        public Dictionary<string, object> Data { get { return _data; } set { _data = value; RaisePropertyChanged("Data"); } }


        /// <summary>
        /// Null means a new role. Query then sets it to 0 before querying.
        /// </summary>
        private int? _id;
        public int? Id
        {
            get { return _id; }
            set
            {
                this._id = value;
                this.RaisePropertyChanged("Id");
            }
        }
        #endregion

        #region Comm
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        #endregion

        #region 构造函数
        public RolePermissionsAddViewModel()
        {
            this.QueryCommand = new DelegateCommand(this.Query);
            this.SaveCommand = new DelegateCommand<Window>(this.Add);

            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);


        }
        #endregion

        /// <summary>
        /// Hides the save button first, then shows it only when the user has the add or update
        /// permission. The id is passed as a query parameter.
        /// </summary>
        public void Query()
        {
            try
            {
                IsHiddenSaveCommand = VisibilityModel.COLLAPSED;
                if (Id == null)
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddRole")))
                    {
                        IsHiddenSaveCommand = VisibilityModel.VISIBLE;
                    }
                    Id = 0;
                }
                else
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateRole")))
                    {
                        IsHiddenSaveCommand = VisibilityModel.VISIBLE;
                    }
                }
                string sql = @"
                                select
	                                t.id,
	                                t.name,
	                                t.description,
	                                t.permission,
	                                t.status
                                from
	                                t_role t where t.id=?";
                Data = DataRequest.QueryDictionary(sql,new object[]{Id }, isMaster: true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                // The exception is shown to the user and then rethrown, so the caller also
                // receives it.
                throw;
            }
        }


        /// <summary>
        /// Does nothing when Data is null. A missing key in Data throws, and the catch shows that
        /// exception's message.
        /// </summary>
        public void Add(Window win)
        {
            if (Data==null)
            {
                return;
            }
            try
            {
                // Uses the id stored in Data, not the Id property. A null or non-positive value
                // selects the add endpoint.
                int? id = Converter.Convert<int?>(Data["ID"]);
                
                var param = new
                {
                    id= Converter.Convert<int?>(Data["ID"]),
                    name= Converter.Convert<string>(Data["NAME"]),
                    remark= Converter.Convert<string>(Data["DESCRIPTION"]),
                    status = Converter.Convert<int?>(Data["STATUS"])
                };

                // Only the name is required; the description and status may be empty.
                if (string.IsNullOrWhiteSpace(param.name))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.RoleName"));
                    return;
                }
                if (id == null || id <= 0)
                {
                    //添加
                    String json = JsonConvert.SerializeObject(param);
                    // The role goes to the server as a single JSON object. On success,
                    // DialogResult true closes the dialog.
                    Core.Proxy.Result<int?> result = DataRequest.Post<int?>("/role/add", json, 300000, isMaster: true);
                    if (result.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.AddSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.AddFailed"));
                    }
                }
                else
                {
                    if (param.id == null)
                    {
                        MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.RoleId"));
                        return;
                    }
                    String json = JsonConvert.SerializeObject(param);
                    Core.Proxy.Result<int?> result = DataRequest.Post<int?>("/role/update", json, 300000, isMaster: true);
                    if (result.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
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
                MessageBox.Show(e.Message);
            }


        }

        public void CloseWindown(Window win)
        {
            win.Close();
        }

    }
}
