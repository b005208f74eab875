/*
 * Backs the dialog that adds one storage block (container). The caller sets ParaRow to a detached
 * row before showing the window modally, and the view binds its fields to that row's columns. Save
 * reads only ParaRow, requires a name and a memo, and posts a one-element batch to the add
 * endpoint. On success it closes the window with DialogResult true; Close closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;
using Newtonsoft.Json;
using LineSetting.ViewModels;
using Core.Proxy;
using Primary.Models;

namespace Primary.ViewModels.WH
{
    class ContainerDefineWindowViewModel : NotificationObject
    {
        

        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }

        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// Must be set before Save runs. Save indexes it by column name, so a null row or a missing
        /// column ends in the catch and a message box.
        /// </summary>
        DataRow _paraRow;
        public DataRow ParaRow
        {
            get { return this._paraRow; }
            set
            {
                this._paraRow = value;
                this.RaisePropertyChanged("ParaRow");
            }
        }


        private int? _containerId;
        public int? ContainerId
        {
            get { return this._containerId; }
            set
            {
                this._containerId = value;
                this.RaisePropertyChanged("ContainerId");
            }
        }




        private string _containerName;
        public string ContainerName
        {
            get { return this._containerName; }
            set
            {
                this._containerName = value;
                this.RaisePropertyChanged("ContainerName");
            }
        }




        private string _memo;
        public string Memo
        {
            get { return this._memo; }
            set
            {
                this._memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }



        public ContainerDefineWindowViewModel()
        {

            // Save and Close take the owning Window as their command parameter so they can set its
            // DialogResult.
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);

        }

        private void UnLoaded()
        {
        }

        private void Loaded()
        {


        }

        /// <summary>
        /// Builds the request from ParaRow, not from ContainerId, ContainerName or Memo. Each value
        /// goes through ToString, so a DBNull field becomes an empty string and fails the required
        /// checks below.
        /// </summary>
        public void Save(Window win)
        {



            try
            {

                var lineInfo = new
                {
                    name = ParaRow["NAME"].ToString(),
                    section = ParaRow["SECTION"].ToString(),
                    height = Converter.Convert<int?>(ParaRow["HEIGHT"].ToString()),
                    width = Converter.Convert<int?>(ParaRow["WIDTH"].ToString()),
                    length = Converter.Convert<int?>(ParaRow["LENGTH"].ToString()),
                    status = ParaRow["STATUS"].ToString(),
                    memo = ParaRow["MEMO"].ToString(),
                    type_id =  ParaRow["TYPE_ID"].ToString(),
                    picking_type = ParaRow["PICKING_TYPE"].ToString(),
                    sort_number = Converter.Convert<int?>(ParaRow["SORT_NUMBER"].ToString()),
                };
                // The checks stop at the first missing field, name before memo, so only one
                // message shows and nothing is posted.
                if (string.IsNullOrEmpty(lineInfo.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ContainerName"));
                    return;
                }
                if (string.IsNullOrEmpty(lineInfo.memo))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Memo"));
                    return;
                }
                // The add endpoint takes a JSON array, so the single record is wrapped in a list,
                // the same shape the page's Excel import posts.
                var param = new List<Object>() { lineInfo };
                string query = JsonConvert.SerializeObject(param);
                Result<BatchResult> upRes = DataRequest.Post<BatchResult>("/storageBlock/add", query, 300000, true);
                if (upRes.Status == "success")
                {
                    Utils.Toast.Show(Language.Get("Lang.AddSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it, and the
                    // page reloads its list only on true.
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
            // Closes the dialog with false, so the page does not reload.
            win.DialogResult = false;
        }


    }
}
