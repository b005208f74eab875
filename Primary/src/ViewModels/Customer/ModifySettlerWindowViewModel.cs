/*
 * Checks that a settler name was entered, then posts one update per client id in ClientIdList,
 * trimming the name and stopping at the first failed post. The dialog ends with a true result only
 * when every post succeeded.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Primary.ViewModels.Customer
{
    /// <summary>
    /// 修改结算人: gives the clients ticked in the customer list (ClientIdList, set by
    /// CustomerDataManagementListViewModel.ModifySettler) one settler, posted per client to
    /// /client/update in the form the batch update window uses.
    /// </summary>
    public class ModifySettlerWindowViewModel : NotificationObject
    {
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        private List<int?> _clientIdList;
        /// <summary>
        /// Must be set before Save runs: a null list throws inside Save's try and only shows the
        /// error message. An empty list posts nothing but still reports success and closes the
        /// dialog.
        /// </summary>
        public List<int?> ClientIdList
        {
            get { return _clientIdList; }
            set
            {
                _clientIdList = value;
                RaisePropertyChanged("ClientIdList");
            }
        }

        private string _settlerName;
        public string SettlerName
        {
            get { return _settlerName; }
            set
            {
                _settlerName = value;
                RaisePropertyChanged("SettlerName");
            }
        }

        public ModifySettlerWindowViewModel()
        {
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }

        public void Save(Window win)
        {
            if (string.IsNullOrWhiteSpace(SettlerName))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Settler"));
                return;
            }
            try
            {
                // Clients posted before a failed one keep the new settler, because nothing here
                // reverts them.
                foreach (var clientId in ClientIdList)
                {
                    // The name is trimmed only in the posted body, so " Lee " is sent as "Lee"
                    // while SettlerName keeps its spaces.
                    var json = JsonConvert.SerializeObject(new
                    {
                        ClientId = clientId,
                        SettlementPerson = SettlerName.Trim()
                    });
                    var result = DataRequest.Post<int?>("/client/update", json, 300000, true);
                    if (result.Status != "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
                        return;
                    }
                }
                Toast.Show(Language.Get("Lang.UpdateSuccess"));
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Cancel(Window win)
        {
            // Closing without setting DialogResult makes ShowDialog return false, so the caller
            // can tell that nothing was saved.
            win.Close();
        }
    }
}
