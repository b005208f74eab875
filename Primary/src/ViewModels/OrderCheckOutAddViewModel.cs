/*
 * Backs a dialog that collects an out site, a service provider, a service type and a memo, then
 * posts them as JSON to add a main waybill. The constructor loads the provider and type lists
 * twice each: the Save* lists stay as the search source, while the bound lists are replaced by
 * name filters driven by InfoSp and InfoSt, which also open the matching drop-down. Picking a type
 * through SelectTypeWindow needs a provider id first, while SelectedChange works the other way and
 * looks up the provider for the current type id. Add checks the ids, posts, and closes the dialog
 * by setting DialogResult on success.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using Primary.Views.LC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Primary.ViewModels.LC;

namespace Primary.ViewModels
{
    public class OrderCheckOutAddViewModel : NotificationObject
    {
        private string _outSite;
        private bool _isDropDownOpenSp = false;
        private bool _isDropDownOpenSt = false;
        private string _serviceTypeId;
        private string _serviceType;
        private string _memo;
        private string _infoSp;
        private string _infoSt;
        /// <summary>
        /// Unfiltered provider list used as the source for every search, so a new search term does
        /// not narrow an already filtered result.
        /// </summary>
        private List<Models.ServiceProvider> _saveServiceProviderData;
        /// <summary>
        /// Provider list shown in the drop-down; each search replaces it as a whole instead of
        /// editing it.
        /// </summary>
        private List<Models.ServiceProvider> _serviceProviderData;
        private List<ServiceType> _saveServiceTypeData;
        private List<ServiceType> _serviceTypeData;
        /// <summary>
        /// Stays null until SelectedChange or the bound control sets it, and SelectType refuses to
        /// open its dialog while it is null.
        /// </summary>
        private int? _serviceProviderId;
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand SelectedChangeCommand { get; private set; }
        public DelegateCommand SelectServiceTypeCommand { get; private set; }
        public DelegateCommand SelectTypeCommand { get; private set; }
        public DelegateCommand SelectServiceProviderCommand { get; private set; }
        public string OutSite
        {
            get { return _outSite; }
            set
            {
                _outSite = value;
                this.RaisePropertyChanged("OutSite");
            }
        }
        public bool IsDropDownOpenSp
        {
            get { return _isDropDownOpenSp; }
            set
            {
                _isDropDownOpenSp = value;
                this.RaisePropertyChanged("IsDropDownOpenSp");
            }
        }
        public bool IsDropDownOpenSt
        {
            get { return _isDropDownOpenSt; }
            set
            {
                _isDropDownOpenSt = value;
                this.RaisePropertyChanged("IsDropDownOpenSt");
            }
        }
        public string InfoSp
        {
            get { return _infoSp; }
            set
            {
                _infoSp = value;
                this.RaisePropertyChanged("InfoSp");
            }
        }
        public string InfoSt
        {
            get { return _infoSt; }
            set
            {
                _infoSt = value;
                this.RaisePropertyChanged("InfoSt");
            }
        }

        public List<Models.ServiceProvider> SaveServiceProviderData
        {
            get { return _saveServiceProviderData; }
            set
            {
                _saveServiceProviderData = value;
                this.RaisePropertyChanged("SaveServiceProviderData");
            }
        }
        public List<Models.ServiceProvider> ServiceProviderData
        {
            get { return _serviceProviderData; }
            set
            {
                _serviceProviderData = value;
                this.RaisePropertyChanged("ServiceProviderData");
            }
        }
        public List<ServiceType> SaveServiceTypeData
        {
            get { return _saveServiceTypeData; }
            set
            {
                _saveServiceTypeData = value;
                this.RaisePropertyChanged("SaveServiceTypeData");
            }
        }
        public List<ServiceType> ServiceTypeData
        {
            get { return _serviceTypeData; }
            set
            {
                _serviceTypeData = value;
                this.RaisePropertyChanged("ServiceTypeData");
            }
        }
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }
        public string ServiceType
        {
            get { return _serviceType; }
            set
            {
                _serviceType = value;
                this.RaisePropertyChanged("ServiceType");
            }
        }
        /// <summary>
        /// Kept as a string; SelectedChange and Add read it through Convert&lt;int?&gt; and act on
        /// it only when that gives a value.
        /// </summary>
        public string ServiceTypeId
        {
            get { return _serviceTypeId; }
            set
            {
                _serviceTypeId = value;
                this.RaisePropertyChanged("ServiceTypeId");
            }
        }
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }

        /// <summary>
        /// OutSite starts as the current organization name. Each list comes from its own
        /// DynamicDataProvider call, so both the search sources and the shown lists start with the
        /// full set.
        /// </summary>
        public OrderCheckOutAddViewModel()
        {
            this.OutSite = Core.Proxy.Environmental.OrganizationName;
            this.SaveServiceProviderData = new Data.DynamicDataProvider().ServiceProvider;
            this.ServiceProviderData = new Data.DynamicDataProvider().ServiceProvider;
            this.SaveServiceTypeData = new Data.DynamicDataProvider().ServiceType;
            this.ServiceTypeData = new Data.DynamicDataProvider().ServiceType;
            this.SaveCommand = new DelegateCommand<Window>(this.Add);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
            this.SelectedChangeCommand = new DelegateCommand(this.SelectedChange);
            this.SelectTypeCommand = new DelegateCommand(this.SelectType);
            this.SelectServiceProviderCommand = new DelegateCommand(this.SelectServiceProvide);
            this.SelectServiceTypeCommand = new DelegateCommand(this.SelectServiceType);
        }

        /// <summary>
        /// Keeps the providers whose Name contains InfoSp, using the case-sensitive
        /// String.Contains; for example "Ex" keeps "Express" but not "express". A blank or
        /// whitespace-only term restores the full list. Any exception is swallowed before the
        /// assignment, leaving the list and the drop-down as they were.
        /// </summary>
        private void SelectServiceProvide()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.InfoSp))//为空时加载默认项列表
                {
                    this.ServiceProviderData = SaveServiceProviderData;
                }
                else
                {
                    this.ServiceProviderData = (from p in SaveServiceProviderData where p.Name.Contains(InfoSp) select p).ToList();
                }
                // Opened only after the list has been replaced, so the drop-down shows the new
                // result.
                this.IsDropDownOpenSp = true;
            }
            catch
            { }
        }

        /// <summary>
        /// Same filter and drop-down steps as SelectServiceProvide, applied to service types with
        /// InfoSt.
        /// </summary>
        private void SelectServiceType()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.InfoSt))//为空时加载默认项列表
                {
                    this.ServiceTypeData = SaveServiceTypeData;
                }
                else
                {
                    this.ServiceTypeData = (from p in SaveServiceTypeData where p.Name.Contains(InfoSt) select p).ToList();
                }
                this.IsDropDownOpenSt = true;
            }
            catch
            { }
        }

        /// <summary>
        /// The provider id is passed into the dialog's view model before ShowDialog so that the
        /// dialog has it when it opens. Only a true dialog result copies back the chosen type name
        /// and Result, which becomes ServiceTypeId as a string. Cancelling leaves both values
        /// unchanged.
        /// </summary>
        public void SelectType()
        {
            if (this.ServiceProviderId.HasValue)
            {
                SelectTypeWindow win = new SelectTypeWindow();
                (win.DataContext as SelectTypeViewModel).ServiceProvideId = this.ServiceProviderId;
                if (win.ShowDialog() == true)
                {
                    this.ServiceType = (win.DataContext as SelectTypeViewModel).ServiceType;
                    this.ServiceTypeId = (win.DataContext as SelectTypeViewModel).Result.Convert<string>();
                }
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.ServiceProvider"));
            }
        }

        /// <summary>
        /// Looks up the provider that owns the current type id in t_service_type. The converted id,
        /// not the raw text, is formatted into the query. ServiceProviderId changes only when the
        /// returned value converts to a number, so an empty result keeps the previous provider.
        /// </summary>
        public void SelectedChange()
        {
            if (this.ServiceTypeId.Convert<int?>().HasValue)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                string sql = string.Format("select t.service_provider_id from t_service_type t where t.id={0}", this.ServiceTypeId.Convert<int?>());
                dic = Core.Proxy.DataRequest.QueryDictionary(sql, true);
                if (dic["SERVICE_PROVIDER_ID"].Convert<int?>().HasValue)
                {
                    this.ServiceProviderId = dic["SERVICE_PROVIDER_ID"].Convert<int?>();
                }

            }
        }

        /// <summary>
        /// The anonymous object's property names become the JSON keys outSite, serviceProviderId,
        /// serviceTypeId and memo.
        /// </summary>
        public void Add(Window win)
        {
            try
            {

                var jDataIn = new
                {
                    outSite = this.OutSite.Convert<string>(),
                    serviceProviderId = ServiceProviderId.Convert<int?>(),
                    serviceTypeId = ServiceTypeId.Convert<int?>(),
                    memo = this.Memo.Convert<string>(),
                };
                // Rejects the request only when both ids are missing. Either one alone passes, for
                // example provider 5 with no type posts serviceTypeId as null.
                if (jDataIn.serviceProviderId == null && jDataIn.serviceTypeId == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.ServiceProvider"));
                    return;
                }
                string jStrIn = JsonConvert.SerializeObject(jDataIn);
                //json结果
                var json = Core.Proxy.DataRequest.Post<int?>("/mainwaybill/add", jStrIn, 300000, true);
                // Setting DialogResult to true closes the window and makes its ShowDialog call
                // return true. Any other status shows the localized failure text followed by the
                // server message, and the dialog stays open for another try.
                if (json.Status == "success")
                {
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed") + json.Message);
                }
            }
            catch (Exception exp)
            {
                // Errors from serializing, posting or setting DialogResult end here. Only the
                // message is shown, and the window stays open.
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Closes without setting DialogResult, so a caller that used ShowDialog gets false.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
