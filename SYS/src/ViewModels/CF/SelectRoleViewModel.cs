/*
 * Backs the role-picker dialog. The constructor loads the role table, and the view marks rows
 * through their IsSelected column. OK turns the marked rows into comma-separated RoleName and
 * RoleId strings for the caller to read after ShowDialog returns true, and Cancel closes with a
 * false result.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using SYS.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Core.Proxy;

namespace SYS.ViewModels.CF
{
	public class SelectRoleViewModel : NotificationObject
	{
		public DelegateCommand<Window> OKCommand { private set; get; }

		public DelegateCommand<Window> CancelCommand { private set; get; }

		DataTable _dataTable;
		public DataTable DataTable
		{
			get { return _dataTable; }
			set
			{
				_dataTable = value;
				RaisePropertyChanged("DataTable");
			}
		}

		string _roleName;
		public string RoleName
		{
			get { return _roleName; }
			set
			{
				_roleName = value;
				RaisePropertyChanged("RoleName");
			}
		}

		string _roleId;
		public string RoleId
		{
			get { return _roleId; }
			set
			{
				_roleId = value;
				RaisePropertyChanged("RoleId");
			}
		}

		public SelectRoleViewModel()
		{
			OKCommand = new DelegateCommand<Window>(OK);
			CancelCommand = new DelegateCommand<Window>(Cancel);

			var dynamicDataProvider = new DynamicDataProvider();
			DataTable = dynamicDataProvider.Role;
		}

		public void OK(Window window)
		{
			// Every row's IsSelected must hold text that bool.Parse accepts, such as True or
			// False; an empty value throws here.
			var datarows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
			if (datarows != null)
			{
				var userrole = new List<string>();
				var userroleId = new List<string>();
				foreach (var row in datarows)
				{
					// Rows whose NAME equals the localized none text are skipped, so choosing only
					// that row yields empty strings; names and ids stay in table order and line up
					// by position.
					if (row["NAME"].ToString() != Language.Get("Lang.None"))
					{
						userrole.Add(row["NAME"].ToString());
						userroleId.Add(row["ID"].ToString());
					}
				}
				RoleName = string.Join(",", userrole);
				RoleId = string.Join(",", userroleId);
				if (window != null)
				{
					window.DialogResult = true;
					window.Close();
				}
			}
			else
			{
				MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
				return;
			}
		}

		public void Cancel(Window window)
		{
			if (window != null)
			{
				window.DialogResult = false;
				window.Close();
			}
		}
	}
}
