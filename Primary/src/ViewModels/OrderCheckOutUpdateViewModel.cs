/*
 * Loads one main waybill by Id, lets the user change its service type and provider, and posts
 * those values back. Query reads the waybill row into Data and seeds ServiceProviderId and
 * ServiceTypeId from it. Changing the service type looks up that type's provider and overwrites
 * ServiceProviderId. Typed text narrows the service type list. update sends id, provider and type
 * as JSON and closes the dialog on success. Id must be set and Query run first, because update
 * does nothing while Data is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using Primary.Data;
using Core.Proxy;
using System.Windows.Controls;

namespace Primary.ViewModels
{
    public class OrderCheckOutUpdateViewModel: NotificationObject
    {
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

                public DelegateCommand SelectedChangeCommand { get; set; }
                public DelegateCommand SelectServiceTypeNameCommand { get; set; }
        
        private int? _id;
        /// <summary>
        /// Setting Id only raises the change notification; the waybill is not reloaded until
        /// QueryCommand runs.
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");         
            }
        }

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
        private int? _serviceProviderId;
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }
        private int? _serviceTypeId;
        /// <summary>
        /// Both Query and the provider lookups read this value, so it must hold the chosen type's
        /// id before SelectedServiceTypeChange or SelectedChange run.
        /// </summary>
        public int? ServiceTypeId
        {
            get { return _serviceTypeId; }
            set
            {
                _serviceTypeId = value;
                RaisePropertyChanged("ServiceTypeId");
            }
        }

        private bool _isDropDownOpensTwo = false;
        /// <summary>
        /// Only set to true here, after a non-empty filter, so the filtered drop-down opens;
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool IsDropDownOpensTwo
        {
            get { return _isDropDownOpensTwo; }
            set
            {
                _isDropDownOpensTwo = value;
                RaisePropertyChanged("IsDropDownOpensTwo");
            }
        }

        private string _serviceTypeName;
        /// <summary>
        /// The setter looks up the provider by the current ServiceTypeId, not by the new name. The
        /// provider therefore follows whichever id is already set when the name changes.
        /// </summary>
        public string ServiceTypeName
        {
            get { return _serviceTypeName; }
            set
            {
                _serviceTypeName = value;
                //查询已输入服务类型，匹配服务商
                SelectedServiceTypeChange();
                RaisePropertyChanged("ServiceTypeName");
            }
        }

        private List<ServiceType> _serviceTypeData;
        public List<ServiceType> ServiceTypeData
        {
            get { return _serviceTypeData; }
            set
            {
                _serviceTypeData = value;
                RaisePropertyChanged("ServiceTypeData");
            }
        }

        private List<ServiceType> _saveServiceTypeData;
        /// <summary>
        /// Keeps the full, unfiltered service type list so that ServiceTypeData can be narrowed and
        /// later restored from it.
        /// </summary>
        public List<ServiceType> SaveServiceTypeData
        {
            get { return _saveServiceTypeData; }
            set
            {
                _saveServiceTypeData = value;
                RaisePropertyChanged("SaveServiceTypeData");
            }
        }

        public OrderCheckOutUpdateViewModel()
        {
            var dataProvider = new DynamicDataProvider()
            {
                Optional = true,

            };
            //服务类型
            this.ServiceTypeData = dataProvider.ServiceType;
            this.SaveServiceTypeData = dataProvider.ServiceType;
                        this.SelectServiceTypeNameCommand = new DelegateCommand(SelectServiceTypeName);
                        this.QueryCommand = new DelegateCommand(Query);
            this.UpdateCommand = new DelegateCommand<Window>(update);
            this.CloseCommand = new DelegateCommand<Window>(CloseWindown);
            this.SelectedChangeCommand = new DelegateCommand(SelectedChange);
        }
        /// <summary>
        /// Runs the provider lookup for ServiceTypeId without a try/catch. It only replaces
        /// ServiceProviderId when the type has a provider; otherwise the current one is kept.
        /// </summary>
        public void SelectedServiceTypeChange()
        {
            //根据运营类别选择运营商
            if (ServiceTypeId.HasValue)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                string sql = @"select t.service_provider_id from t_service_type t where t.id=?";
                data = DataRequest.QueryDictionary(sql, new object[1] { ServiceTypeId }, true);
                // forceKey keeps the key when no row matches; its value is then null, and the
                // provider is left as it is.
                if (data["SERVICE_PROVIDER_ID"].Convert<int?>().HasValue)
                {
                    ServiceProviderId = data["SERVICE_PROVIDER_ID"].Convert<int?>();
                }
            }
        }

        public void SelectServiceTypeName()
        {
            try
            {
                // Empty or whitespace text restores the full list and leaves the drop-down state
                // unchanged.
                if (string.IsNullOrWhiteSpace(ServiceTypeName))
                {
                    ServiceTypeData = SaveServiceTypeData;
                }
                else
                {
                    // string.Contains is ordinal and case-sensitive, so "Air" matches "Air
                    // Freight" but not "air mail". Any exception from the filter is shown in a
                    // message box instead of being thrown.
                    ServiceTypeData = SaveServiceTypeData.Where(p => p.Name.Contains(ServiceTypeName)).ToList();
                    IsDropDownOpensTwo = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Query()
        {
            //是否未选择
            if (Id == null)
            {
                // With no waybill selected the query is skipped silently, leaving Data and the ids
                // as they were.
                return;
            }

            try
            {
                string sql = @"
                            select t1.status,
                                   t1.id,
                                   t1.mwb_num,
                                   t1.out_date,
                                   t1.service_provider_id,
                                   t3.id service_type_id,
                                   t3.name service_type_name,
                                   t1.out_site,
                                   t1.memo
                              from t_main_waybill t1
                              left join t_main_waybill_item t2
                                on 't1.mwb_num' = 't2.mwb_id'
                              left join t_service_type t3
                                on t1.service_type_id = t3.id
                             where 1 = 1 and t1.id=?";
                Data = DataRequest.QueryDictionary(sql, new object[1] { Id }, true);
                
                if (Data!=null)
                {
                    // Unlike the lookups after a type change, this assigns the row's values even
                    // when they are null. A waybill without a provider therefore clears
                    // ServiceProviderId.
                    ServiceProviderId = Data["SERVICE_PROVIDER_ID"].Convert<int?>();
                    ServiceTypeId = Data["SERVICE_TYPE_ID"].Convert<int?>();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Nothing happens, and no message is shown, while Data is null, so Query must have
        /// produced a row first.
        /// </summary>
        public void update(Window win)
        {
            if (Data != null)
            {
                try
                {
                    //判断部分必须值
                    var post = new { id = Id, serviceProviderId = ServiceProviderId,serviceTypeId= ServiceTypeId};
                    // Without an Id the user is asked to select a main waybill and nothing is
                    // posted.
                    if (!post.id.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.MainWayBill"));
                        return;
                    }
                    string json = JsonConvert.SerializeObject(post);
                    // The post is sent with the timeout and flag exactly as given. Any Status
                    // other than the exact string "success" is reported as a failed update.
                    Result<int?> result = DataRequest.Post<int?>("/mainwaybill/update", json, 300000, true);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        // Setting DialogResult on a window shown with ShowDialog closes it and
                        // returns true to the caller.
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

        }
        /// <summary>
        /// Does the same lookup as SelectedServiceTypeChange, for SelectedChangeCommand. Exceptions
        /// from the query are not caught here, unlike in Query and update.
        /// </summary>
        public void SelectedChange()
        {
            //根据运营类别选择运营商
            if (ServiceTypeId.HasValue)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                string sql = @"select t.service_provider_id from t_service_type t where t.id=?";
                data = DataRequest.QueryDictionary(sql, new object[1] { ServiceTypeId }, true);
                if (data["SERVICE_PROVIDER_ID"].Convert<int?>().HasValue)
                {
                    ServiceProviderId = data["SERVICE_PROVIDER_ID"].Convert<int?>();
                }
            }
        }
        public void CloseWindown(Window win)
        {
            // Closes without setting DialogResult, so a ShowDialog caller does not get true.
            win.Close();
        }
    }
}
