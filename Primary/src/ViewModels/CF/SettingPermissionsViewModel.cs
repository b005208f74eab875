/*
 * Runs the dialog that edits one role's permissions. QueryCommand loads the module map into
 * PermissionListUtil, then, when Id is set, reads the role's PERMISSION text from T_ROLE and turns
 * it into the keyed groups held in Data. The user ticks Permission items, and UpdateCommand joins
 * every ticked name in Data into one comma-separated string, posts it with Id to "/role/update",
 * and closes the dialog with true on success. CancelCommand closes it with false. Fourteen
 * separate group list properties, each with an "all selected" flag, are also exposed for binding;
 * each flag's setter writes its value onto every item of its own list.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Primary.Utils.PermissionListUtils;

namespace Primary.ViewModels.CF
{
    /// <summary>
    /// //设置角色权限
    /// </summary>
    public class SettingPermissionsViewModel : NotificationObject
    {
        /// <summary>
        /// Keyed permission groups loaded by Query; GetPermission walks every group in here to
        /// build the saved string.
        /// </summary>
        private Dictionary<string, ObservableCollection<Permission>> _data;
        /// <summary>
        /// Backing fields for the fourteen bindable group lists. GetPermission reads only Data, so
        /// a tick here reaches the saved string only when the same Permission object is also held
        /// in Data.
        /// </summary>
        private ObservableCollection<Permission> _warehouseManagementList;

        private ObservableCollection<Permission> _financialManagementList;

        private ObservableCollection<Permission> _customerManagementList;

        private ObservableCollection<Permission> _countryManagementList;

        private ObservableCollection<Permission> _customerServiceList;

        private ObservableCollection<Permission> _pickupManagementList;

        private ObservableCollection<Permission> _trackingManagementList;

        private ObservableCollection<Permission> _operationManagementList;

        private ObservableCollection<Permission> _organizationManagementList;

        private ObservableCollection<Permission> _productChannelManagementList;

        private ObservableCollection<Permission> _statisticalReportList;

        private ObservableCollection<Permission> _reportDictionaryManagementList;

        private ObservableCollection<Permission> _userManagementList;

        private ObservableCollection<Permission> _roleManagementList;

        /// <summary>
        /// Null means no role is chosen. Query then stops after loading the module map, and Update
        /// would send "ID":null, because Json.NET writes null properties by default.
        /// </summary>
        private long? _id;

        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// 修改
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        /// <summary>
        /// 取消命令
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// Bindings are told only when the whole dictionary is replaced, as AnalysisData does.
        /// Ticking items inside a group raises nothing here.
        /// </summary>
        public Dictionary<string, ObservableCollection<Permission>> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Every list property below follows this pattern. The string passed to
        /// RaisePropertyChanged must match the property name exactly, or bound controls will not
        /// refresh. Assigning a new list does not reset or reapply the matching all-selected flag.
        /// </summary>
        public ObservableCollection<Permission> WarehouseManagementList
        {
            get { return _warehouseManagementList; }
            set
            {
                _warehouseManagementList = value;
                RaisePropertyChanged("WarehouseManagementList");
            }
        }

        public ObservableCollection<Permission> FinancialManagementList
        {
            get { return _financialManagementList; }
            set
            {
                _financialManagementList = value;
                RaisePropertyChanged("FinancialManagementList");
            }
        }

        public ObservableCollection<Permission> CustomerManagementList
        {
            get { return _customerManagementList; }
            set
            {
                _customerManagementList = value;
                RaisePropertyChanged("CustomerManagementList");
            }
        }

        public ObservableCollection<Permission> CountryManagementList
        {
            get { return _countryManagementList; }
            set
            {
                _countryManagementList = value;
                RaisePropertyChanged("CountryManagementList");
            }
        }

        public ObservableCollection<Permission> CustomerServiceList
        {
            get { return _customerServiceList; }
            set
            {
                _customerServiceList = value;
                RaisePropertyChanged("CustomerServiceList");
            }
        }

        public ObservableCollection<Permission> PickupManagementList
        {
            get { return _pickupManagementList; }
            set
            {
                _pickupManagementList = value;
                RaisePropertyChanged("PickupManagementList");
            }
        }

        public ObservableCollection<Permission> TrackingManagementList
        {
            get { return _trackingManagementList; }
            set
            {
                _trackingManagementList = value;
                RaisePropertyChanged("TrackingManagementList");
            }
        }

        public ObservableCollection<Permission> OperationManagementList
        {
            get { return _operationManagementList; }
            set
            {
                _operationManagementList = value;
                RaisePropertyChanged("OperationManagementList");
            }
        }

        public ObservableCollection<Permission> OrganizationManagementList
        {
            get { return _organizationManagementList; }
            set
            {
                _organizationManagementList = value;
                RaisePropertyChanged("OrganizationManagementList");
            }
        }

        public ObservableCollection<Permission> ProductChannelManagementList
        {
            get { return _productChannelManagementList; }
            set
            {
                _productChannelManagementList = value;
                RaisePropertyChanged("ProductChannelManagementList");
            }
        }

        public ObservableCollection<Permission> StatisticalReportList
        {
            get { return _statisticalReportList; }
            set
            {
                _statisticalReportList = value;
                RaisePropertyChanged("StatisticalReportList");
            }
        }

        public ObservableCollection<Permission> ReportDictionaryManagementList
        {
            get { return _reportDictionaryManagementList; }
            set
            {
                _reportDictionaryManagementList = value;
                RaisePropertyChanged("ReportDictionaryManagementList");
            }
        }

        public ObservableCollection<Permission> UserManagementList
        {
            get { return _userManagementList; }
            set
            {
                _userManagementList = value;
                RaisePropertyChanged("UserManagementList");
            }
        }

        public ObservableCollection<Permission> RoleManagementList
        {
            get { return _roleManagementList; }
            set
            {
                _roleManagementList = value;
                RaisePropertyChanged("RoleManagementList");
            }
        }

        /// <summary>
        /// 角色ID
        /// </summary>
        public long? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }


        #region 是否选中当前列表所有数据
        /// <summary>
        /// Each "all selected" setter pushes its value onto every item in the matching list, so
        /// setting false also clears every tick in that group.
        /// </summary>
        private bool _isOperationManagementListAllSelected = false;

        public bool IsOperationManagementListAllSelected
        {
            get { return _isOperationManagementListAllSelected; }
            set
            {
                _isOperationManagementListAllSelected = value;
                // With no list assigned, only the flag is stored. Assigning a list afterwards does
                // not push the stored value onto its items.
                if (OperationManagementList != null)
                {
                    foreach (Permission item in OperationManagementList)
                    {
                        // The loop runs even when the new value equals the old one, so setting
                        // true a second time re-ticks any item that was cleared by hand in the
                        // meantime.
                        item.IsSelected = value;
                    }
                }
                // The change is announced only after every item has been updated, so a handler
                // that reads the list sees the new ticks.
                RaisePropertyChanged("IsOperationManagementListAllSelected");
            }
        }

        private bool _isCustomerServiceListAllSelected = false;

        public bool IsCustomerServiceListAllSelected
        {
            get { return _isCustomerServiceListAllSelected; }
            set
            {
                _isCustomerServiceListAllSelected = value;
                if (CustomerServiceList != null)
                {
                    foreach (Permission item in CustomerServiceList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsCustomerServiceListAllSelected");
            }
        }

        private bool _isPickupManagementListAllSelected = false;

        public bool IsPickupManagementListAllSelected
        {
            get { return _isPickupManagementListAllSelected; }
            set
            {
                _isPickupManagementListAllSelected = value;
                if (PickupManagementList != null)
                {
                    foreach (Permission item in PickupManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsPickupManagementListAllSelected");
            }
        }

        private bool _isTrackingManagementListAllSelected = false;

        public bool IsTrackingManagementListAllSelected
        {
            get { return _isTrackingManagementListAllSelected; }
            set
            {
                _isTrackingManagementListAllSelected = value;
                if (TrackingManagementList != null)
                {
                    foreach (Permission item in TrackingManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsTrackingManagementListAllSelected");
            }
        }
        /// <summary>
        /// Unticking a single item leaves this flag unchanged. Within this class the flag changes
        /// only when the property itself is assigned.
        /// </summary>
        private bool _isCustomerManagementListAllSelected = false;

        public bool IsCustomerManagementListAllSelected
        {
            get { return _isCustomerManagementListAllSelected; }
            set
            {
                _isCustomerManagementListAllSelected = value;
                if (CustomerManagementList != null)
                {
                    foreach (Permission item in CustomerManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsCustomerManagementListAllSelected");
            }
        }

        private bool _isFinancialManagementListAllSelected = false;

        public bool IsFinancialManagementListAllSelected
        {
            get { return _isFinancialManagementListAllSelected; }
            set
            {
                _isFinancialManagementListAllSelected = value;
                if (FinancialManagementList != null)
                {
                    foreach (Permission item in FinancialManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsFinancialManagementListAllSelected");
            }
        }

        private bool _isStatisticalReportListAllSelected = false;

        public bool IsStatisticalReportListAllSelected
        {
            get { return _isStatisticalReportListAllSelected; }
            set
            {
                _isStatisticalReportListAllSelected = value;
                if (StatisticalReportList != null)
                {
                    foreach (Permission item in StatisticalReportList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsStatisticalReportListAllSelected");
            }
        }

        private bool _isReportDictionaryManagementListAllSelected = false;

        public bool IsReportDictionaryManagementListAllSelected
        {
            get { return _isReportDictionaryManagementListAllSelected; }
            set
            {
                _isReportDictionaryManagementListAllSelected = value;
                if (ReportDictionaryManagementList != null)
                {
                    foreach (Permission item in ReportDictionaryManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsReportDictionaryManagementListAllSelected");
            }
        }

        private bool _isWarehouseManagementListAllSelected = false;

        public bool IsWarehouseManagementListAllSelected
        {
            get { return _isWarehouseManagementListAllSelected; }
            set
            {
                _isWarehouseManagementListAllSelected = value;
                if (WarehouseManagementList != null)
                {
                    foreach (Permission item in WarehouseManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsWarehouseManagementListAllSelected");
            }
        }

        private bool _isCountryManagementListAllSelected = false;

        public bool IsCountryManagementListAllSelected
        {
            get { return _isCountryManagementListAllSelected; }
            set
            {
                _isCountryManagementListAllSelected = value;
                if (CountryManagementList != null)
                {
                    foreach (Permission item in CountryManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsCountryManagementListAllSelected");
            }
        }

        private bool _isOrganizationManagementListAllSelected = false;

        public bool IsOrganizationManagementListAllSelected
        {
            get { return _isOrganizationManagementListAllSelected; }
            set
            {
                _isOrganizationManagementListAllSelected = value;
                if (OrganizationManagementList != null)
                {
                    foreach (Permission item in OrganizationManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsOrganizationManagementListAllSelected");
            }
        }

        private bool _isProductChannelManagementListAllSelected = false;

        public bool IsProductChannelManagementListAllSelected
        {
            get { return _isProductChannelManagementListAllSelected; }
            set
            {
                _isProductChannelManagementListAllSelected = value;
                if (ProductChannelManagementList != null)
                {
                    foreach (Permission item in ProductChannelManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsProductChannelManagementListAllSelected");
            }
        }

        private bool _isUserManagementListAllSelected = false;

        public bool IsUserManagementListAllSelected
        {
            get { return _isUserManagementListAllSelected; }
            set
            {
                _isUserManagementListAllSelected = value;
                if (UserManagementList != null)
                {
                    foreach (Permission item in UserManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsUserManagementListAllSelected");
            }
        }

        private bool _isRoleManagementListAllSelected = false;

        public bool IsRoleManagementListAllSelected
        {
            get { return _isRoleManagementListAllSelected; }
            set
            {
                _isRoleManagementListAllSelected = value;
                if (RoleManagementList != null)
                {
                    foreach (Permission item in RoleManagementList)
                    {
                        item.IsSelected = value;
                    }
                }
                RaisePropertyChanged("IsRoleManagementListAllSelected");
            }
        }

        #endregion
        /// <summary>
        /// Id must be set before QueryCommand runs, because Query skips loading the role's
        /// permissions while Id is empty.
        /// </summary>
        public SettingPermissionsViewModel()
        {
            // No can-execute predicate is given, so Prism treats the command as always enabled,
            // including before Id is set.
            QueryCommand = new DelegateCommand(Query);
            // The Window arrives as the command parameter from the view. Update touches it only
            // after a successful save, and Cancel touches it every time.
            UpdateCommand = new DelegateCommand<Window>(Update);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }
        /// <summary>
        /// Called on every QueryCommand. Each run re-fetches the module map and, when Id is set,
        /// replaces Data outright. Ticks made before a re-query are lost unless they were saved.
        /// </summary>
        private void Query()
        {
            // The module map is loaded before the role check, so the permission list helpers are
            // ready even when no role is loaded.
            Result<Dictionary<string, object>> rst = DataRequest.Post<Dictionary<string, object>>("/data/config/module", "", 300000, true);
            // rst.Data is handed over without checking rst.Status, so a failed request passes
            // whatever the reply carried in Data.
            PermissionListUtil.InitPermissionListMap(rst.Data);

            if (!Id.HasValue) { return; }
            // The role id is pasted straight into the SQL text; Id is a long?, so only digits
            // reach the query.
            string sql = @"
                                SELECT
                                 T .ID,
                                 T .PERMISSION
                                FROM
                                 T_ROLE T WHERE T.ID=" + Id.ToString();
            // The reply is read as one record whose keys are the selected column names ID and
            // PERMISSION.
            Dictionary<string, object> dic = DataRequest.QueryDictionary(sql);
            // Throws if the reply lacks a PERMISSION key or holds null there.
            AnalysisData(dic["PERMISSION"].ToString());
        }
        /// <summary>
        /// The raw PERMISSION text is handed to PermissionListUtil, which builds the groups. That
        /// only works after InitPermissionListMap has run, and Query makes that call first.
        /// </summary>
        private void AnalysisData(string  permission)
        {            
            // This goes through the Data property rather than the _data field, so the view is told
            // that the groups changed.
            this.Data = PermissionListUtil.GetAllpermissionDic(permission);
        }

        /// <summary>
        /// The role id and the comma-joined permission names are sent together; an empty string is
        /// sent when nothing is ticked.
        /// </summary>
        public void Update(Window win)
        {
            try
            {
                // Building the string inside the try means that an unloaded Data surfaces as a
                // message box instead of an unhandled exception.
                string permission = GetPermission();
                // Json.NET uses the anonymous type's property names as JSON keys. With Id 5 and
                // "a,b" ticked, the body is {"ID":5,"PERMISSION":"a,b"}.
                var data = new
                {
                    ID=Id,
                     PERMISSION=permission
                };
                string json = JsonConvert.SerializeObject(data);
                // The same request options are used as in Query's module request. The reply's Data
                // is not read, and only Status decides the outcome.
                Result<int?> rst = DataRequest.Post<int?>("/role/update", json, 300000, true);
                // This is an ordinal, case-sensitive match, so "Success" or "SUCCESS" counts as a
                // failure and leaves the window open.
                if (rst.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult closes a window opened with ShowDialog; on failure the
                    // window stays open for another try.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                }
            }
            catch (Exception ex)
            {
                // Network, serialization and DialogResult errors all end here. Only the exception
                // message is shown, and the window stays open.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 判断是不是要选中组的全选按钮
        /// </summary>
        private void DecidingChooseAll()
        {
            // Precondition: every group list must be assigned, because each loop walks its list
            // without a null check. The method only ever turns flags on and never sets one back to
            // false, so a flag that is already true stays true when a group is partly ticked.
            int countWarehouseManagementList = 0;
            //库房管理
            foreach (var item in WarehouseManagementList)
            {
                if (item.IsSelected)
                {
                    countWarehouseManagementList++;

                }
            }
            // An empty list gives 0 == 0, so its flag becomes true. With three items, two of them
            // ticked, 2 != 3 and the flag is left as it was.
            if (countWarehouseManagementList == WarehouseManagementList.Count)
            {
                // This goes through the property, so its setter writes true onto every item in the
                // group again. The items are already all ticked, so their state does not change,
                // but each item is still assigned.
                IsWarehouseManagementListAllSelected = true;
            }

            //财务管理
            int countFinancialManagementList = 0;
            foreach (var item in FinancialManagementList)
            {
                if (item.IsSelected)
                {
                    countFinancialManagementList++;

                }
            }
            // The same count-then-compare step repeats for each of the remaining groups, always in
            // the same order. An exception thrown by one group's list stops the groups after it
            // from being checked.
            if (countFinancialManagementList == FinancialManagementList.Count)
            {
                IsFinancialManagementListAllSelected = true;
            }

            //客户管理
            int countCustomerManagementList = 0;
            foreach (var item in CustomerManagementList)
            {
                if (item.IsSelected)
                {
                    countCustomerManagementList++;

                }
            }
            if (countCustomerManagementList == CustomerManagementList.Count)
            {
                IsCustomerManagementListAllSelected = true;
            }


            //国家管理
            int countCountryManagementList = 0;
            foreach (var item in CountryManagementList)
            {
                if (item.IsSelected)
                {
                    countCountryManagementList++;

                }
            }
            if (countCountryManagementList == CountryManagementList.Count)
            {
                IsCountryManagementListAllSelected = true;
            }


            //客服管理
            int countCustomerServiceList = 0;
            foreach (var item in CustomerServiceList)
            {
                if (item.IsSelected)
                {
                    countCustomerServiceList++;

                }
            }
            if (countCustomerServiceList == CustomerServiceList.Count)
            {
                IsCustomerServiceListAllSelected = true;
            }


            //取件管理
            int countPickupManagementList = 0;
            foreach (var item in PickupManagementList)
            {
                if (item.IsSelected)
                {
                    countPickupManagementList++;

                }
            }
            if (countPickupManagementList == PickupManagementList.Count)
            {
                IsPickupManagementListAllSelected = true;
            }


            //货件管理
            int countTrackingManagementList = 0;
            foreach (var item in TrackingManagementList)
            {
                if (item.IsSelected)
                {
                    countTrackingManagementList++;

                }
            }
            if (countTrackingManagementList == TrackingManagementList.Count)
            {
                IsTrackingManagementListAllSelected = true;
            }


            //操作管理
            int countOperationManagementList = 0;
            foreach (var item in OperationManagementList)
            {
                if (item.IsSelected)
                {
                    countOperationManagementList++;

                }
            }
            if (countOperationManagementList == OperationManagementList.Count)
            {
                IsOperationManagementListAllSelected = true;
            }


            //机构管理
            int countOrganizationManagementList = 0;
            foreach (var item in OrganizationManagementList)
            {
                if (item.IsSelected)
                {
                    countOrganizationManagementList++;

                }
            }
            if (countOrganizationManagementList == OrganizationManagementList.Count)
            {
                IsOrganizationManagementListAllSelected = true;
            }


            //产品渠道管理
            int countProductChannelManagementList = 0;
            foreach (var item in ProductChannelManagementList)
            {
                if (item.IsSelected)
                {
                    countProductChannelManagementList++;

                }
            }
            if (countProductChannelManagementList == ProductChannelManagementList.Count)
            {
                IsProductChannelManagementListAllSelected = true;
            }

            //统计报表
            int countStatisticalReportList = 0;
            foreach (var item in StatisticalReportList)
            {
                if (item.IsSelected)
                {
                    countStatisticalReportList++;

                }
            }
            if (countStatisticalReportList == StatisticalReportList.Count)
            {
                IsStatisticalReportListAllSelected = true;
            }

            //统计报表字典
            int countReportDictionaryManagementList = 0;
            foreach (var item in ReportDictionaryManagementList)
            {
                if (item.IsSelected)
                {
                    countReportDictionaryManagementList++;

                }
            }
            if (countReportDictionaryManagementList == ReportDictionaryManagementList.Count)
            {
                IsReportDictionaryManagementListAllSelected = true;
            }


            //用户管理
            int countUserManagementList = 0;
            foreach (var item in UserManagementList)
            {
                if (item.IsSelected)
                {
                    countUserManagementList++;

                }
            }
            if (countUserManagementList == UserManagementList.Count)
            {
                IsUserManagementListAllSelected = true;
            }


            //角色管理
            int countRoleManagementList = 0;
            foreach (var item in RoleManagementList)
            {
                if (item.IsSelected)
                {
                    countRoleManagementList++;

                }
            }
            // RoleManagementList is the last group checked. Counts are recomputed from scratch on
            // every call, so the method can be run again after any change.
            if (countRoleManagementList == RoleManagementList.Count)
            {
                IsRoleManagementListAllSelected = true;
            }


        }

        /// <summary>
        /// Joins the Name of every selected permission across all groups with commas, in dictionary
        /// order. For example, selected "a" and "b" give ",a,b", and Substring(1) trims that to
        /// "a,b". Throws if Data was never loaded.
        /// </summary>
        private string GetPermission()
        {
            // Starts empty, so when nothing is ticked the loop adds nothing and the empty string
            // is returned as is.
            string per = "";
            // Iterates Data as it stands, including groups with no item ticked, which add nothing.
            // Data being null makes this loop throw before anything is built.
            foreach (var item in Data)
            {
                foreach (var testitem in item.Value)
                {
                    if (testitem.IsSelected)
                    {
                        // Each ticked name adds a leading comma, so the string always begins with
                        // one extra separator once anything has been added.
                        per = per + "," + testitem.Name;
                    }
                }
            }
            // Skipping Substring(1) on an empty string matters, because Substring(1) on "" throws
            // ArgumentOutOfRangeException.
            if (per.Length == 0)
            {
                return per;
            }
            else
            {
                // Drops only the first character, which is the leading comma added by the first
                // ticked item.
                return per.Substring(1);
            }
        }
        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog. WPF throws
        /// InvalidOperationException if the window was shown with Show, and a null window throws
        /// NullReferenceException.
        /// </summary>
        private void Cancel(Window win)
        {
            // No null check here, unlike SelectRoleViewModel.Cancel.
            win.DialogResult = false;
        }
    }
}
