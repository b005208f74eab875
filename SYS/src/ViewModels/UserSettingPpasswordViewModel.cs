/*
 * Sets a user's password in a dialog. After the caller sets Id, Query reads the user's id, account
 * and name into separate properties, and the view supplies PassWord. update posts those four
 * values as JSON to the same update endpoint the user edit dialog uses, and sets the dialog result
 * on success.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using SYS.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SYS.ViewModels
{
	public class UserSettingPpasswordViewModel : NotificationObject
	{
		public DelegateCommand QueryCommand { private set; get; }
		public DelegateCommand<Window> UpdateCommand { private set; get; }
		public DelegateCommand<Window> CloseCommand { private set; get; }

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

		private int _clientId;
		public int ClientId
		{
			get { return _clientId; }
			set
			{
				_clientId = value;
				this.RaisePropertyChanged("ClientId");
			}
		}

		private string _account;
		public string Account
		{
			get { return _account; }
			set
			{
				_account = value;
				this.RaisePropertyChanged("Account");
			}
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				this.RaisePropertyChanged("Name");
			}
		}

		private string _passWord;
		public string PassWord
		{
			get { return _passWord; }
			set
			{
				_passWord = value;
				this.RaisePropertyChanged("PassWord");
			}
		}

		public UserSettingPpasswordViewModel()
		{
			QueryCommand = new DelegateCommand(Query);
			UpdateCommand = new DelegateCommand<Window>(update);
			CloseCommand = new DelegateCommand<Window>(CloseWindown);
		}

		public void Query()
		{
			try
			{
				var sql = " select s.id, s.account, s.name from t_user s where s.id=?";

				Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
				// When Data is null, the properties keep their earlier values and a later update
				// does nothing.
				if (Data != null)
				{
					// ID is turned into text and then converted to int, so a null ID throws and
					// lands in the catch; a null ACCOUNT or NAME becomes an empty string instead.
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

		public void update(Window win)
		{
			// Nothing is sent until Query has loaded Data.
			if (Data != null)
			{
				try
				{
					if (String.IsNullOrEmpty(this.PassWord))
					{
						MessageBox.Show(Language.Get("Lang.InputPassWord"));
						return;
					}
					// The body carries ClientId rather than Id, so the record updated is the one
					// Query actually loaded.
					var put = new
					{
						id = this.ClientId,
						name = this.Name,
						account = this.Account,
						pass = this.PassWord
					};
					string Json = Newtonsoft.Json.JsonConvert.SerializeObject(put);
					var result = DataRequest.Post<int?>("/user/update", Json);
					if (result.Status == "success")
					{
						Toast.Show(Language.Get("Lang.UpdateSuccess"));
						win.DialogResult = true;
					}
					else
					{
						// The server's Message is appended directly after the failure text, with
						// no separator.
						MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}

		public void CloseWindown(Window win)
		{
			win.Close();
		}
	}
}
