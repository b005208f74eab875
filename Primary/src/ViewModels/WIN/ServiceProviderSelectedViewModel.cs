/*
 * Backs a dialog for picking service providers from a list. The constructor fills DataTable, the
 * bound list, and SaveData, the full list, from DynamicDataProvider.ServiceProvider with Optional
 * set. Loaded, run by FilterCommand, narrows DataTable to providers whose name contains the
 * keywords, or restores SaveData when they are blank. OK collects the ticked providers into
 * comma-joined ResultId and ResultName strings and closes with DialogResult true, so the opener
 * can read them after ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Primary.ViewModels.Service;
using Microsoft.Practices.Prism.Commands;
using Primary.Data;
using Primary.Models;
using System.Data;
using System.ComponentModel;
using System.Windows;

namespace Primary.ViewModels.WIN
{
    using ServiceProvider = Primary.Models.ServiceProvider;
    public class ServiceProviderSelectedViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        #region 属性
        private List<ServiceProvider> _serviceProviderData;
        public List<ServiceProvider> ServiceProviderData
        {
            get { return _serviceProviderData; }
            set
            {
                _serviceProviderData = value;
                this.RaisePropertyChanged("ServiceProviderData");
            }
        }
        private string _keyWords;
        public string KeyWords
        {
            get { return _keyWords; }
            set
            {
                _keyWords = value;
                this.RaisePropertyChanged("KeyWords");
            }
        }
        #endregion
        #region 命令
        public DelegateCommand FilterCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> OKCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> CancelCommand { get; private set; }
        #endregion
        public ServiceProviderSelectedViewModel()
        {
            this.OKCommand = new DelegateCommand<System.Windows.Window>(this.OK);
            this.CancelCommand = new DelegateCommand<System.Windows.Window>(this.Cancel);
            // The filter command runs Loaded, so each filter request rebuilds DataTable from
            // SaveData.
            this.FilterCommand = new DelegateCommand(this.Loaded);
            var provider = new DynamicDataProvider();
            // Optional is set before either list is read from the provider.
            provider.Optional = true;
            this.DataTable = provider.ServiceProvider;
            this.SaveData = provider.ServiceProvider;
        }
        public System.Windows.Window Win { get; set; }

        public void Loaded()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // The filter runs on a worker thread and assigns DataTable there; the completed
            // handler has nothing left to do.
            backgroundWorker.DoWork += (sender, e) =>
            {
                try
                {
                    // Blank or whitespace-only keywords restore the full list.
                    var words = this.KeyWords == null ? "" : this.KeyWords.Trim();
                    if (string.IsNullOrEmpty(words.ToString()))
                    {
                        DataTable = SaveData;
                        return;
                    }
                    else
                    {
                        // The match uses KeyWords as typed, with string.Contains, which compares
                        // ordinally and case-sensitively; e.g. keyword ab matches Cab but not CAB.
                        DataTable = SaveData.Where(p => p.Name.Contains(this.KeyWords)).ToList();
                        return;
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {

            };
            backgroundWorker.RunWorkerAsync();
        }

        #region 事件处理

        public void OK(System.Windows.Window window)
        {
            // With nothing ticked, the loop adds nothing, ResultId and ResultName become empty
            // strings, and the dialog still closes with true.
            var data = DataTable.Where(a => a.IsSelected).ToList();
            if (data != null)
            {
                List<string> ids = new List<string>();
                List<string> names = new List<string>();
                foreach (var provider in data)
                {
                    // The entry whose name equals the localized Lang.None text is left out of both
                    // results, even when ticked.
                    if (provider.Name != Core.Proxy.Language.Get("Lang.None"))
                    {
                        ids.Add(provider.Id.ToString());
                        names.Add(provider.Name);
                    }
                }
                // Ids and names are joined in list order, e.g. ticked providers 3 named A and 7
                // named B give 3,7 and A,B.
                this.ResultId = String.Join(",", ids);
                this.ResultName = String.Join(",", names);
                // With a null window the results are still set, but nothing closes.
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                    return;
                }
            }else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
            }
         
            
        }
        public void Cancel(System.Windows.Window window)
        {
            if (window != null)
            {
                // DialogResult false makes ShowDialog on the opener return false.
                window.DialogResult = false;
                window.Close();
                return;
            }
        }

        #region 属性
        private List<ServiceProvider> _dataTable;
        public List<ServiceProvider> DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        private List<ServiceProvider> _saveData;
        public List<ServiceProvider> SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                this.RaisePropertyChanged("SaveData");
            }
        }
        private string _resultId;
        public string ResultId
        {
            get { return this._resultId; }
            set
            {
                this._resultId = value;
                this.RaisePropertyChanged("ResultId");
            }
        }
        private string _resultName;
        public string ResultName
        {
            get { return this._resultName; }
            set
            {
                this._resultName = value;
                this.RaisePropertyChanged("ResultName");
            }
        }
        #endregion


        #endregion
    }
}
