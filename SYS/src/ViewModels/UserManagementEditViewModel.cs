/*
 * Edits one user record in a dialog. The caller sets Id and runs Query, which loads the user and
 * its aggregated roles into the Data dictionary, keyed by upper-case column names. SelectRole lets
 * the user replace the roles through the role-picker dialog. update checks the required fields,
 * posts the record and role ids as JSON to the update endpoint, and sets the dialog result on
 * success. UserAuth mirrors the W_User permission as a visibility name for the view.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using SYS.Data;
using SYS.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SYS.ViewModels
{
	public class UserManagementEditViewModel : NotificationObject
	{
		public DelegateCommand QueryCommand { private set; get; }
		public DelegateCommand<Window> UpdateCommand { private set; get; }
		public DelegateCommand<Window> CloseCommand { private set; get; }
		public DelegateCommand SelectRoleCommand { private set; get; }

		private bool _isDisplayM;
		public bool IsDisplayM
		{
			get { return _isDisplayM; }
			set
			{
				_isDisplayM = value;
				this.RaisePropertyChanged("IsDisplayM");
			}
		}

		private string _userAuth;
		public string UserAuth
		{
			get { return _userAuth; }
			set
			{
				_userAuth = value;
				this.RaisePropertyChanged("UserAuth");
			}
		}

		private string _roleName;
		public string RoleName
		{
			get { return _roleName; }
			set
			{
				_roleName = value;
				// A blank RoleName clears RoleId, which is why callers assign RoleName before
				// RoleId; the reverse order would let a blank name wipe an id that was just set.
				if (string.IsNullOrWhiteSpace(_roleName))
				{
					RoleId = string.Empty;
				}
				this.RaisePropertyChanged("RoleName");
			}
		}

		private string _roleId;
		public string RoleId
		{
			get { return _roleId; }
			set
			{
				_roleId = value;
				this.RaisePropertyChanged("RoleId");
			}
		}

		private int? _id;
		public int? Id
		{
			get { return _id; }
			set
			{
				_id = value;
				this.RaisePropertyChanged("Id");
			}
		}

		private Dictionary<string, object> _data;
		public Dictionary<string, object> Data
		{
			get { return _data; }
			set
			{
				_data = value;
				this.RaisePropertyChanged("Data");
			}
		}

		public UserManagementEditViewModel()
		{
			// The permission is read once, at construction; UserAuth holds the name of the
			// Visibility member that matches it.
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

		public void SelectRole()
		{
			var dia = new Views.CF.SelectRoleWindow();
			// Roles are copied only when the dialog returns true, i.e. after OK; if the dialog's
			// DataContext is not a SelectRoleViewModel, the as-cast gives null and the resulting
			// exception is shown instead.
			if (dia.ShowDialog() == true)
			{
				try
				{
					var SelectrolName = (dia.DataContext as ViewModels.CF.SelectRoleViewModel).RoleName;
					var SelectroleId = (dia.DataContext as ViewModels.CF.SelectRoleViewModel).RoleId;

					RoleName = SelectrolName;
					RoleId = SelectroleId;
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
				// The (+) outer joins keep users without roles, and wm_concat folds each user's
				// role names and ids into comma-separated strings, so ROLE_NAME and ROLE_ID arrive
				// in the same form SelectRoleViewModel produces; the ? placeholder is bound to Id.
				var sql =
							@"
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
				Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);

				// A missing ROLE_NAME or ROLE_ID key makes the indexer throw, which the catch
				// reports; RoleName goes first for the reason given on its setter.
				RoleName = Converter.Convert<string>(Data["ROLE_NAME"]);
				RoleId = Converter.Convert<string>(Data["ROLE_ID"]);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void update(Window win)
		{
			// With no Data loaded by Query there is nothing to send, so the method returns
			// silently.
			if (Data == null)
			{
				return;
			}
			try
			{
				// role_id comes from RoleId rather than Data, so role choices made in SelectRole
				// are sent; every other value is read from Data, and each indexer throws if Query
				// returned no such key.
				var put = new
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
					skype = Converter.Convert<string>(Data["SKYPE"])
				};

				// The checks run in the order id, account, name, and only the first failing one is
				// reported before returning.
				if (!put.id.HasValue)
				{
					System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.UserId"));
					return;
				}

				if (string.IsNullOrWhiteSpace(put.account))
				{
					System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Account"));
					return;
				}
				if (string.IsNullOrWhiteSpace(put.name))
				{
					System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
					return;
				}

				// The lower-case member names of the anonymous type become the JSON property
				// names.
				var json = Newtonsoft.Json.JsonConvert.SerializeObject(put);

				var result = DataRequest.Post<int?>("/user/update", json);
				// Only the exact status text success counts; setting DialogResult closes a window
				// shown with ShowDialog, so no Close call is needed here.
				if (result.Status == "success")
				{
					Toast.Show(Language.Get("Lang.UpdateSuccess"));
					win.DialogResult = true;
				}
				else
				{
					MessageBox.Show(Language.Get("Lang.UpdateFailed"));
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		public void CloseWindown(Window win)
		{
			// Closes without setting DialogResult, so a caller waiting on ShowDialog does not
			// receive true.
			win.Close();
		}
	}
}
