/*
 * View model for a dialog that edits an existing role. Query loads the role row for Id into Data.
 * update reads ID, NAME, DESCRIPTION and STATUS from Data, requires a non-blank name and an ID,
 * posts them as JSON to the role update endpoint, and ends the dialog with a true result when the
 * reply status is success. Errors in either step are shown in a message box and not rethrown.
 */
using Core.Proxy;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

using Newtonsoft.Json;

using Primary.Utils;
using Primary.Views;

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Primary.ViewModels
{
    public class RolePermissionsEditViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; set; }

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
        /// <summary>
        /// Null until Query succeeds; update returns at once while it is still null.
        /// </summary>
        private Dictionary<string, object> _data;
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public RolePermissionsEditViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(Close);
        }
        public void Query()
        {
            // No Id means nothing to load, so Data stays as it was.
            if (!Id.HasValue)
                return;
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

                // The Id binds to the single ? placeholder, and the row replaces Data; unlike the
                // add dialog, a failure here is only shown, not rethrown.
                Data = DataRequest.QueryDictionary(sqlString, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void update(Window win)
        {
            if (Data == null)
            {
                return;
            }
            try
            {
                // Direct indexing throws KeyNotFoundException when a column is absent from Data,
                // and the catch below turns that into a message box.
                int? ID = Converter.Convert<int?>(Data["ID"]);
                string Name = Converter.Convert<string>(Data["NAME"]);
                string Description = Converter.Convert<string>(Data["DESCRIPTION"]);
                int? Status = Converter.Convert<int?>(Data["STATUS"]);
                // Serialized as built, for example
                // {"id":5,"name":"Admin","description":null,"status":1}.
                var param = new { id = ID, name = Name, description = Description, status = Status };
                // The name is checked before the ID, so a row lacking both reports the name first.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.RoleName"));
                    return;
                }
                if (!ID.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.RoleId"));
                    return;
                }
                string par = JsonConvert.SerializeObject(param);


                Result<int?> res = DataRequest.Post<int?>($"/role/update", par);
                if (res.Status == "success")
                {
                    Primary.Utils.Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult closes the window and makes its ShowDialog call return
                    // true.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed"));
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
