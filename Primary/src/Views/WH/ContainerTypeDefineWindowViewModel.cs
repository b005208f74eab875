/*
 * Backs a dialog for entering a single container name and memo. Save requires both fields, wraps
 * the pair in a one-element JSON list of name/memo objects, posts it, and on success closes the
 * dialog with DialogResult true. Close ends it with false.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Primary.Views.WH
{
    internal class ContainerTypeDefineWindowViewModel : NotificationObject
    {
        private DataRowView _paraRow;
        private int? _containerId;
        private string _containerName;
        private string _memo;

        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set { _paraRow = value; RaisePropertyChanged("ParaRow"); }
        }
        public int? ContainerId
        {
            get { return _containerId; }
            set { _containerId = value; RaisePropertyChanged("ContainerId"); }
        }

        public string ContainerName
        {
            get { return _containerName; }
            set { _containerName = value; RaisePropertyChanged("ContainerName"); }
        }

        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }


        public ContainerTypeDefineWindowViewModel()
      {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            SaveCommand=new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);

        }

        private void UnLoaded()
        {
        }

        private void Loaded()
        {
        }

        /// <summary>
        /// Name is checked before memo, so one missing-field message is shown at a time; null and
        /// empty strings both fail.
        /// </summary>
        public void Save(Window win)
        {
            try
            {
                var container = new { name = ContainerName, memo = Memo };
                if(string.IsNullOrEmpty(container.name))
                { MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ContainerName")); return; }
                if (string.IsNullOrEmpty(container.memo))
                { MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Memo")); return; }

                // Posted as a list with one element, the same name/memo array shape the batch
                // import sends.
                var param = JsonConvert.SerializeObject(new List<object>() { container });
                var updResult = DataRequest.Post<int?>($"/XXX/XXX", param, 300000);
                if (updResult.Status != "success") { MessageBox.Show(Language.Get("Lang.UpdateFailed")); return; }
                Primary.Utils.Toast.Show(Language.Get("Lang.UpdateSuccess"));
                // Setting DialogResult closes a window opened with ShowDialog and returns true to
                // the caller; a failed save returns earlier and leaves the dialog open.
                win.DialogResult = true;
            }
            catch (Exception err) { MessageBox.Show(err.Message); }
        }
        public void Close(Window win)
        {
            // Closes a window shown with ShowDialog and reports false to its caller.
            win.DialogResult = false;
        }
    }
}
