/*
 * View model for a dialog that creates a role. Query loads a role row for Id into Data. Add reads
 * the NAME and DESCRIPTION entries from Data, requires a non-blank name, posts both as JSON to the
 * role add endpoint, and ends the dialog with a true result when the reply status is success.
 * Close dismisses the window without setting a result.
 */
using Core.Proxy;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

using Newtonsoft.Json;

using Primary.Utils;

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;


namespace Primary.ViewModels
{
    public class RolePermissionsAddViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand<Window> SaveCommand { get; private set; }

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
        /// <summary>
        /// Starts as an empty dictionary so the ContainsKey checks in Add work before any query has
        /// run.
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
        public RolePermissionsAddViewModel()
        {
            QueryCommand = new DelegateCommand(query);
            SaveCommand = new DelegateCommand<Window>(Add);
            CloseCommand = new DelegateCommand<Window>(Close);
        }
        public void query()
        {
            // Without an Id there is no row to load, so Data keeps its current contents.
            if (!Id.HasValue)
            {
                return;
            }
            try
            {
                string sqlString = @"
                                select
	                                t.id,
	                                t.name,
	                                t.description,
	                                t.permission,
	                                t.status
                                from
	                                t_role t where t.id=?";
                // Id fills the single ? placeholder; the returned row replaces Data wholesale and
                // raises its change notification.
                Data = DataRequest.QueryDictionary(sqlString, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // After the message is shown the exception is rethrown, so whoever invoked the
                // command also receives it.
                throw;
            }
        }
        public void Add(Window win)
        {
            try
            {
                // A missing key yields null instead of throwing; the anonymous object serializes
                // as {"name":...,"description":...}.
                var param = new
                {
                    name = Data.ContainsKey("NAME") ? Converter.Convert<string>(Data["NAME"]) : null,
                    description = Data.ContainsKey("DESCRIPTION") ? Converter.Convert<string>(Data["DESCRIPTION"]) : null
                };
                // A null, empty or whitespace-only name stops here with a required-field alert,
                // and nothing is posted.
                if (string.IsNullOrWhiteSpace(param.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.RoleName"));
                    return;
                }

                string par = JsonConvert.SerializeObject(param);
                Result<int?> res = DataRequest.Post<int?>($"/role/add", par);
                if (res.Status == "success")
                {
                    Primary.Utils.Toast.Show(Language.Get("Lang.AddSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and makes
                    // ShowDialog return true.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed"));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Close(Window win)
        {
            win.Close();
        }
    }
}
