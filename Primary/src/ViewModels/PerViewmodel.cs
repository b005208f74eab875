/*
 * Builds a tree of permission checkboxes for editing one role and sends the ticked permission
 * codes back to the server. Query picks one of two fixed catalogues, AllPermission or
 * CustomerPermission, by checking the configured server address. Either builder fills Data with
 * three tabs (Manager, ReadOnly, Restrictive), and each tab holds groups of items that pair a
 * localized label with a short code. When Id is set, the role's stored comma-separated codes are
 * read and the matching items are ticked. Update joins the ticked codes the same way and posts
 * them with Id, so Id must be assigned before QueryCommand runs.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json.Linq;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Core.Proxy;
using Proxy = Core.Proxy;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Runtime.Serialization.Json;

namespace Primary.ViewModels
{
  /// <summary>
  /// View model for the role permission dialog; Prism's NotificationObject supplies
  /// RaisePropertyChanged, so the Data and Id setters can refresh bindings.
  /// </summary>
  public    class PerViewmodel : NotificationObject
    {
        /// <summary>
        /// Backing store for Data. Because it is public, code that writes this field directly skips
        /// the change notification that the Data setter raises, and anything bound to Data keeps
        /// the previous collection.
        /// </summary>
        public ObservableCollection<Perm> _data;
        /// <summary>
        /// Nullable role key. Null means there is no stored role to load, so the catalogue builders
        /// stop after building the unticked tree.
        /// </summary>
        private long? _id;
        /// <summary>
        /// Runs Query, which reads Id when it executes rather than when the command is created, so
        /// Id has to be set before this command is invoked.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// Takes the dialog window as its command parameter, so a successful save can set that
        /// window's DialogResult.
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        /// <summary>
        /// Holds the three Perm tabs once Query has run. Assigning a new collection raises Data so
        /// bindings switch to it; adding tabs raises CollectionChanged on the collection itself.
        /// </summary>
        public ObservableCollection<Perm> Data { get { return _data; } set { _data = value; RaisePropertyChanged("Data"); } }
        /// <summary>
        /// Role key sent with Update and used by the lookup that ticks stored permissions; setting
        /// it raises Id for bindings.
        /// </summary>
        public long? Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        /// <summary>
        /// Takes the dialog window and closes it with a false result without saving anything.
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }
        /// <summary>
        /// Starts Data as an empty collection so bindings have something to attach to before Query
        /// fills it, then wires each command to its private handler.
        /// </summary>
        public PerViewmodel()
        {
            this.Data = new ObservableCollection<Perm>();
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(Update);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }
        /// <summary>
        /// Chooses the catalogue. The reduced customer catalogue is built only when the server.url
        /// text is exactly equal to one fixed address; every other value builds the full catalogue.
        /// Both builders append to Data and never clear it, so a second Query on the same instance
        /// adds a second set of three tabs.
        /// </summary>
        private void Query()
        {
            // Plain string equality: a trailing slash, a different port or different casing all
            // select the full catalogue.
            if (Proxy.Language.Get("server.url") == "http://203.0.113.10:8011")
            {
                CustomerPermission();
            }
            else {
                AllPermission();
            }
        }
        /// <summary>
        /// Builds the full catalogue. Each group comes from two parallel arrays, localized labels
        /// and permission codes, walked by the same index. Entry i of one must be the partner of
        /// entry i of the other. The loop runs to the label array's length, so a shorter code array
        /// throws IndexOutOfRangeException, and reordering only one array attaches codes to the
        /// wrong labels. Update saves the codes, not the labels, and the role lookup compares
        /// against them.
        /// </summary>
        private void AllPermission()
        {
            // First tab: W_ codes in eight groups, added in this order: operating, configuration,
            // client service, client manager, finance, system, report and special.
            Perm adminRole = new Perm();
            adminRole.ChildrenData = new ObservableCollection<children>();
            adminRole.TabName = Proxy.Language.Get("Lang.Permission.Manager");
            children operateRole = new children();
            operateRole.Name = Proxy.Language.Get("Lang.Permission.Operating");
            operateRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Nine operating labels. The check-price entry uses the Lang.CheckPrice key rather
            // than a Lang.Permission key, and it pairs with the W_CheckPrice code.
            string[] operateWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_PreInbound").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Inbound").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ComeOut").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Outbound").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SiteSend").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SiteReceive").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ScanConfig").ToString(),
                  Proxy.Language.Get("Lang.CheckPrice").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SecurityCheck").ToString()
            };
            // Codes stored for the operating group, in the same order as the nine labels above.
            string[] operateStr = new string[] {
                  "W_PreInbound",
                  "W_Inbound",
                  "W_ComeOut",
                  "W_Outbound",
                  "W_SiteSend",
                  "W_SiteReceive",
                  "W_ScanConfig",
                  "W_CheckPrice",
                  "W_SecurityCheck"
            };
            // Pairs label i with code i in a new, unticked PermissionList; IsSelected is set later
            // only if the role's stored codes contain this Alias. Example: i = 1 gives Name from
            // Lang.Permission.W_Inbound and Alias "W_Inbound".
            for (int i = 0; i < operateWordStr.Length; i++)
            {
                PermissionList perList = new PermissionList();
                perList.Name = operateWordStr[i].ToString();
                perList.Alias = operateStr[i].ToString();
                operateRole.PermissionListData.Add(perList);
            }
            // Groups are added in build order, which is the order they appear inside the tab and
            // also the order in which GetPermission later emits codes.
            adminRole.ChildrenData.Add(operateRole);
            children highRole = new children();
            highRole.Name = Proxy.Language.Get("Lang.Permission.Configuration");
            highRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Unlike the operating group, here the array named configurationStr holds the
            // localized labels and configurationWordStr holds the codes; the loop below assigns
            // them accordingly.
            string[] configurationStr = new string[] {
                 Proxy.Language.Get("Lang.Permission.W_ExpressModel").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Des").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Price").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SupplierCost").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SortingRule").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ServiceProvider").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ServiceType").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_WaybillNum").ToString()
            };
            // Eight configuration codes, aligned by index with the eight labels above.
            string[] configurationWordStr = new string[] {
                  "W_ExpressModel",
                  "W_Des",
                  "W_Price",
                  "W_SupplierCost",
                  "W_SortingRule",
                  "W_ServiceProvider",
                  "W_ServiceType",
                  "W_WaybillNum"
            };
            // Name comes from the label array and Alias from the code array, even though the
            // variable names suggest the reverse.
            for (int j = 0; j < configurationStr.Length; j++)
            {
                PermissionList configurationList = new PermissionList();
                configurationList.Name = configurationStr[j].ToString();
                configurationList.Alias = configurationWordStr[j].ToString();
                highRole.PermissionListData.Add(configurationList);
            }
            adminRole.ChildrenData.Add(highRole);
            children customerRole = new children();
            customerRole.Name = Proxy.Language.Get("Lang.Permission.ClientService");
            customerRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Nine client service labels, matching the nine codes that follow one for one.
            string[] customerWordStr = new string[] {
                 Proxy.Language.Get("Lang.Permission.W_Order").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_OrderPre").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_OrderForwarding").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_OrderTracking").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_TrackingConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_TrackingMap").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_OrderIntercept").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_OrderPickup").ToString(),
                   Proxy.Language.Get("Lang.Permission.W_ReturnResend").ToString()
            };
            string[] customerStr = new string[] {
                  "W_Order",
                  "W_OrderPre",
                  "W_OrderForwarding",
                  "W_OrderTracking",
                  "W_TrackingConfig",
                  "W_TrackingMap",
                  "W_OrderIntercept",
                  "W_OrderPickup",
                  "W_ReturnResend"
            };
            for (int k = 0; k < customerWordStr.Length; k++)
            {
                PermissionList customerList = new PermissionList();
                customerList.Name = customerWordStr[k].ToString();
                customerList.Alias = customerStr[k].ToString();
                customerRole.PermissionListData.Add(customerList);
            }
            adminRole.ChildrenData.Add(customerRole);
            children clientRole = new children();
            clientRole.Name = Proxy.Language.Get("Lang.Permission.ClientManager");
            clientRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Six client manager labels; the code array below has the same six in the same order.
            string[] clientWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_ClientAuditing").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientManage").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientBalance").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientDiscount").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientPrice").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientInformationSubscription").ToString()
            };
            string[] clientStr = new string[] {
                   "W_ClientAuditing",
                  "W_ClientManage",
                  "W_ClientBalance",
                  "W_ClientDiscount",
                  "W_ClientPrice",
                  "W_ClientInformationSubscription"
                  
            };
            for (int l = 0; l < clientWordStr.Length; l++)
            {
                PermissionList clientList = new PermissionList();
                clientList.Name = clientWordStr[l].ToString();
                clientList.Alias = clientStr[l].ToString();
                clientRole.PermissionListData.Add(clientList);
            }
            adminRole.ChildrenData.Add(clientRole);
            children financialRole = new children();
            financialRole.Name = Proxy.Language.Get("Lang.Permission.FinanceManager");
            financialRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Eleven finance labels, the largest group. The code array pairs with them by
            // position, so a new entry has to go in at the same index in both arrays.
            string[] financialWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_CheckPrices").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientBill").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_BillManage").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Withhold").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Compensation").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_CostSharing").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Cost").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ServiceProviderBill").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ServiceProviderPayment").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_EstimatedCost").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_AccountReceivable").ToString()
            };
            string[] financialStr = new string[] {
                  "W_CheckPrices",
                  "W_ClientBill",
                  "W_BillManage",
                  "W_Withhold",
                  "W_Compensation",
                  "W_CostSharing",
                  "W_Cost",
                  "W_ServiceProviderBill",
                  "W_ServiceProviderPayment",
                  "W_EstimatedCost",
                  "W_AccountReceivable"
            };
            for (int m = 0; m < financialWordStr.Length; m++)
            {
                PermissionList financialList = new PermissionList();
                financialList.Name = financialWordStr[m].ToString();
                financialList.Alias = financialStr[m].ToString();
                financialRole.PermissionListData.Add(financialList);
            }
            adminRole.ChildrenData.Add(financialRole);
            children systemRole = new children();
            systemRole.Name = Proxy.Language.Get("Lang.Permission.SystemManager");
            systemRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Eight system labels; this group has the same entries in both catalogues.
            string[] systemWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_Organization").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_User").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Role").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_TrackingStatusConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ExchangeRate").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Deduction").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_LabelConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SystemTool").ToString()
            };
            string[] systemStr = new string[] {
                  "W_Organization",
                  "W_User",
                  "W_Role",
                  "W_TrackingStatusConfig",
                  "W_ExchangeRate",
                  "W_Deduction",
                  "W_LabelConfig",
                  "W_SystemTool"
            };
            for (int n = 0; n < systemWordStr.Length; n++)
            {
                PermissionList systemList = new PermissionList();
                systemList.Name = systemWordStr[n].ToString();
                systemList.Alias = systemStr[n].ToString();
                systemRole.PermissionListData.Add(systemList);
            }
            adminRole.ChildrenData.Add(systemRole);
            children reportRole = new children();
            reportRole.Name = Proxy.Language.Get("Lang.Permission.ReportManager");
            reportRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Three report labels, also the same in the customer catalogue.
            string[] reportWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_ReportContent").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ReportSettings").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ReportDictionarySetting").ToString()
            };
            string[] reportStr = new string[] {
                  "W_ReportContent",
                  "W_ReportSettings",
                  "W_ReportDictionarySetting"
            };
            for (int i = 0; i < reportWordStr.Length; i++)
            {
                PermissionList reportList = new PermissionList();
                reportList.Name = reportWordStr[i].ToString();
                reportList.Alias = reportStr[i].ToString();
                reportRole.PermissionListData.Add(reportList);
            }
            adminRole.ChildrenData.Add(reportRole);
            children specialperRole = new children();
            specialperRole.Name = Proxy.Language.Get("Lang.Permission.SpecialPermission");
            specialperRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Special permissions. Entries written without ToString give the same values, since
            // every element of a string array is already a string.
            string[] specialWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_OrderDelete"),
                  Proxy.Language.Get("Lang.Permission.W_OrderCheckOutDetail").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientDataSpecial").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SiteTransfer").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Billing"),
                  Proxy.Language.Get("Lang.Permission.W_BillDeferredAndCollected")
            };
            string[] specialStr = new string[] {
                  "W_OrderDelete",
                  "W_OrderCheckOutDetail",
                  "W_ClientDataSpecial",
                  "W_SiteTransfer",
                  "W_Billing",
                  "W_BillDeferredAndCollected"
            };
            for (int i = 0; i < specialWordStr.Length; i++)
            {
                PermissionList specialList = new PermissionList();
                specialList.Name = specialWordStr[i].ToString();
                specialList.Alias = specialStr[i].ToString();
                specialperRole.PermissionListData.Add(specialList);
            }
            adminRole.ChildrenData.Add(specialperRole);
            // The Manager tab is added to Data only after all eight groups are attached, so its
            // first CollectionChanged notification already carries a complete tab.
            this.Data.Add(adminRole);


            // Second tab: R_ codes in six groups. They reuse the Manager tab's group label keys,
            // but most groups offer fewer items, and there is no report or special group.
            Perm readOnly = new Perm();
            readOnly.ChildrenData = new ObservableCollection<children>();
            readOnly.TabName = Proxy.Language.Get("Lang.Permission.ReadOnly");
            children RoperateRole = new children();
            RoperateRole.Name = Proxy.Language.Get("Lang.Permission.Operating");
            RoperateRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Three read-only operating labels, paired with the three R_ codes below.
            string[] RoperateWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_MainWaybill").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_SiteForwarding").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_SecurityCheck").ToString()
            };
            string[] RoperateStr = new string[] {
                  "R_MainWaybill",
                  "R_SiteForwarding",
                  "R_SecurityCheck"
            };
            for (int i = 0; i < RoperateWordStr.Length; i++)
            {
                PermissionList RoperList = new PermissionList();
                RoperList.Name = RoperateWordStr[i].ToString();
                RoperList.Alias = RoperateStr[i].ToString();
                RoperateRole.PermissionListData.Add(RoperList);
            }
            readOnly.ChildrenData.Add(RoperateRole);
            children RhighRole = new children();
            RhighRole.Name = Proxy.Language.Get("Lang.Permission.Configuration");
            RhighRole.PermissionListData = new ObservableCollection<PermissionList>();
            // As in the Manager tab's configuration group, this array holds the labels and the
            // ...WordStr array holds the codes.
            string[] RconfigurationStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_ExpressModel").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Des").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Price").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_SupplierCost").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_SortingRule").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ServiceProvider").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ServiceType").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_WaybillNum").ToString()
            };

            // Eight read-only configuration codes, aligned with the labels above.
            string[] RconfigurationWordStr = new string[] {
                   "R_ExpressModel",
                  "R_Des",
                  "R_Price",
                  "R_SupplierCost",
                  "R_SortingRule",
                  "R_ServiceProvider",
                  "R_ServiceType",
                  "R_WaybillNum"
            };
            for (int j = 0; j < RconfigurationStr.Length; j++)
            {
                PermissionList RconfigurationList = new PermissionList();
                RconfigurationList.Name = RconfigurationStr[j].ToString();
                RconfigurationList.Alias = RconfigurationWordStr[j].ToString();
                RhighRole.PermissionListData.Add(RconfigurationList);
            }
            readOnly.ChildrenData.Add(RhighRole);
            children RcustomerRole = new children();
            RcustomerRole.Name = Proxy.Language.Get("Lang.Permission.ClientService");
            RcustomerRole.PermissionListData = new ObservableCollection<PermissionList>();
            string[] RcustomerWordStr = new string[] {
                Proxy.Language.Get("Lang.Permission.R_Order").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_OrderPre").ToString(),
                   Proxy.Language.Get("Lang.Permission.R_OrderForwarding").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_OrderTracking").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_TrackingConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_TrackingMap").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_OrderIntercept").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_OrderPickup").ToString(),
                   Proxy.Language.Get("Lang.Permission.R_ReturnResend").ToString()
            };
            string[] RcustomerStr = new string[] {
                  "R_Order",
                  "R_OrderPre",
                  "R_OrderForwarding",
                  "R_OrderTracking",
                  "R_TrackingConfig",
                  "R_TrackingMap",
                  "R_OrderIntercept",
                  "R_OrderPickup",
                  "R_ReturnResend"
            };
            for (int k = 0; k < RcustomerWordStr.Length; k++)
            {
                PermissionList RcustomerList = new PermissionList();
                RcustomerList.Name = RcustomerWordStr[k].ToString();
                RcustomerList.Alias = RcustomerStr[k].ToString();
                RcustomerRole.PermissionListData.Add(RcustomerList);
            }
            readOnly.ChildrenData.Add(RcustomerRole);
            children RclientRole = new children();
            RclientRole.Name = Proxy.Language.Get("Lang.Permission.ClientManager");
            RclientRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Three read-only client manager labels. The second pairs with the code R_Client, so
            // stored strings must use exactly that spelling.
            string[] RclientWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_ClientAuditing").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Client").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ClientPrice").ToString()
            };
            string[] RclientStr = new string[] {
                   "R_ClientAuditing",
                  "R_Client",
                  "R_ClientPrice"

            };
            for (int l = 0; l < RclientWordStr.Length; l++)
            {
                PermissionList RclientList = new PermissionList();
                RclientList.Name = RclientWordStr[l].ToString();
                RclientList.Alias = RclientStr[l].ToString();
                RclientRole.PermissionListData.Add(RclientList);
            }
            readOnly.ChildrenData.Add(RclientRole);
            children RfinancialRole = new children();
            RfinancialRole.Name = Proxy.Language.Get("Lang.Permission.FinanceManager");
            RfinancialRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Eight read-only finance labels. The R_ finance codes match the W_ finance codes
            // except that W_CheckPrices, W_BillManage and W_EstimatedCost have no read-only
            // counterpart.
            string[] RfinancialWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_ClientBill").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Withhold").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Compensation").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_CostSharing").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Cost").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ServiceProviderBill").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ServiceProviderPayment").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_AccountReceivable").ToString()
            };
            string[] RfinancialStr = new string[] {
                  "R_ClientBill",
                    "R_Withhold",
                  "R_Compensation",
                  "R_CostSharing",
                  "R_Cost",
                  "R_ServiceProviderBill",
                  "R_ServiceProviderPayment",
                  "R_AccountReceivable"
            };
            for (int m = 0; m < RfinancialWordStr.Length; m++)
            {
                PermissionList RfinancialList = new PermissionList();
                RfinancialList.Name = RfinancialWordStr[m].ToString();
                RfinancialList.Alias = RfinancialStr[m].ToString();
                RfinancialRole.PermissionListData.Add(RfinancialList);
            }
            readOnly.ChildrenData.Add(RfinancialRole);
            children RsystemRole = new children();
            RsystemRole.Name = Proxy.Language.Get("Lang.Permission.SystemManager");
            RsystemRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Read-only system labels. R_AutoTrackingConfig has no W_ counterpart, while
            // W_Organization, W_Role and W_SystemTool have no R_ counterpart.
            string[] RsystemWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_AutoTrackingConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_TrackingStatusConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ExchangeRate").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Deduction").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_LabelConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_User").ToString()

            };
            string[] RsystemStr = new string[] {
                  "R_AutoTrackingConfig",
                  "R_TrackingStatusConfig",
                  "R_ExchangeRate",
                  "R_Deduction",
                  "R_LabelConfig",
                  "R_User"

            };
            for (int n = 0; n < RsystemWordStr.Length; n++)
            {
                PermissionList RsystemList = new PermissionList();
                RsystemList.Name = RsystemWordStr[n].ToString();
                RsystemList.Alias = RsystemStr[n].ToString();
                RsystemRole.PermissionListData.Add(RsystemList);
            }
            readOnly.ChildrenData.Add(RsystemRole);

            // The read-only tab is published only after its six groups are attached.
            this.Data.Add(readOnly);
            // Third tab: Q_ codes in a single group.
            Perm restrictive = new Perm();
            restrictive.ChildrenData = new ObservableCollection<children>();
            restrictive.TabName = Proxy.Language.Get("Lang.Permission.Restrictive");
            // This group's Name is never assigned, unlike every other group in either catalogue.
            children Qrestrictive = new children();
            Qrestrictive.PermissionListData = new ObservableCollection<PermissionList>();
            // Five labels; the last one uses the Lang.ChangeOrder key and pairs with the
            // Q_ChangeOrder code.
            string[] QrestrictiveWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.Q_Order").ToString(),
                  Proxy.Language.Get("Lang.Permission.Q_Client").ToString(),
                  Proxy.Language.Get("Lang.Permission.Q_Bill").ToString(),
                  Proxy.Language.Get("Lang.Permission.Q_User").ToString(),
                  Proxy.Language.Get("Lang.ChangeOrder")
            };
            string[] QrestrictiveStr = new string[] {
                  "Q_Order",
                  "Q_Client",
                  "Q_Bill",
                  "Q_User",
                   "Q_ChangeOrder"
            };
            // Same label-to-code pairing by index as in the other groups.
            for (int i = 0; i < QrestrictiveWordStr.Length; i++)
            {
                PermissionList QrestrictiveList = new PermissionList();
                QrestrictiveList.Name = QrestrictiveWordStr[i].ToString();
                QrestrictiveList.Alias = QrestrictiveStr[i].ToString();
                Qrestrictive.PermissionListData.Add(QrestrictiveList);
            }
            restrictive.ChildrenData.Add(Qrestrictive);
            // Data now holds the three tabs built here, plus any tabs left from an earlier Query,
            // and the ticking pass below walks all of them.
            this.Data.Add(restrictive);
            // With no role key there is nothing to load, so the tree stays fully unticked, as for
            // a role that has no stored permissions.
            if (!Id.HasValue)
            {
                return;
            }
            // Selects the T_ROLE row whose ID equals Id, with its PERMISSION column. Id is a long,
            // so it is written into the text as a plain number.
            string sqlPer = @"
                                SELECT
                                 T .ID,
                                 T .PERMISSION
                                FROM
                                 T_ROLE T WHERE T.ID=" + Id;
            // QueryDictionary returns column names mapped to values; the PERMISSION entry is then
            // read directly, so the result must contain that key.
            Dictionary<string, object> sqlResult = DataRequest.QueryDictionary(sqlPer);
            // The stored format is codes separated by commas. Example: "W_Inbound,R_Order,Q_Bill"
            // splits into three codes. Split does not trim, so a space next to a comma leaves a
            // code that never matches. An empty value splits into one empty string, which matches
            // no Alias and leaves everything unticked.
            string[] Permission = sqlResult["PERMISSION"].ToString().Split(',');
            // Walks every item of every group in every tab and compares its Alias with each stored
            // code. Stored codes with no item in this tree are ignored. Because GetPermission
            // rebuilds the string only from the tree, those codes are also left out of the next
            // Update.
            for (var i = 0; i < Data.Count; i++)
            {
                for (var j = 0; j < Data[i].ChildrenData.Count; j++)
                {
                    for (var k = 0; k < Data[i].ChildrenData[j].PermissionListData.Count; k++)
                    {
                        // Scans the whole code list for each item; a code that appears twice in
                        // the stored string just sets the same flag again.
                        for (int z = 0; z < Permission.Length; z++)
                        {
                            // Exact, case-sensitive comparison: "w_inbound" does not tick the
                            // W_Inbound item.
                            if (Data[i].ChildrenData[j].PermissionListData[k].Alias == Permission[z].ToString())
                            {
                                // Only ever sets true. Items are created unticked just above, so
                                // no reset is needed.
                                Data[i].ChildrenData[j].PermissionListData[k].IsSelected = true;
                            }
                        }
                    }
                }
            }
            string str = ObjToJSON(Data);
        }

        /// <summary>
        /// Builds the reduced catalogue that Query chooses for one server address. It uses the same
        /// three tabs, group label keys, code spelling and index pairing as AllPermission, but most
        /// groups carry fewer items; the system and report groups are unchanged. A stored code from
        /// the full catalogue that has no item here is neither ticked nor saved back, so saving a
        /// role from this catalogue removes such codes from it.
        /// </summary>
        private void CustomerPermission()
        {
            Perm adminRole = new Perm();
            adminRole.ChildrenData = new ObservableCollection<children>();
            adminRole.TabName = Proxy.Language.Get("Lang.Permission.Manager");
            children operateRole = new children();
            operateRole.Name = Proxy.Language.Get("Lang.Permission.Operating");
            operateRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Five operating entries; W_ComeOut, W_SiteSend, W_SiteReceive and W_SecurityCheck are
            // left out.
            string[] operateWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_PreInbound").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Inbound").ToString(),                 
                  Proxy.Language.Get("Lang.Permission.W_Outbound").ToString(),                
                  Proxy.Language.Get("Lang.Permission.W_ScanConfig").ToString(),
                  Proxy.Language.Get("Lang.CheckPrice").ToString()
            };
            string[] operateStr = new string[] {
                  "W_PreInbound",
                  "W_Inbound",
                  "W_Outbound",
                  "W_ScanConfig",
                  "W_CheckPrice"
            };
            for (int i = 0; i < operateWordStr.Length; i++)
            {
                PermissionList perList = new PermissionList();
                perList.Name = operateWordStr[i].ToString();
                perList.Alias = operateStr[i].ToString();
                operateRole.PermissionListData.Add(perList);
            }
            adminRole.ChildrenData.Add(operateRole);
            children highRole = new children();
            highRole.Name = Proxy.Language.Get("Lang.Permission.Configuration");
            highRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Six configuration labels, without W_SupplierCost and W_SortingRule. As in
            // AllPermission, this array holds labels and the ...WordStr array holds codes.
            string[] configurationStr = new string[] {
                 Proxy.Language.Get("Lang.Permission.W_ExpressModel").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Des").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Price").ToString(),                
                  Proxy.Language.Get("Lang.Permission.W_ServiceProvider").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ServiceType").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_WaybillNum").ToString()
            };
            string[] configurationWordStr = new string[] {
                  "W_ExpressModel",
                  "W_Des",
                  "W_Price",                 
                  "W_ServiceProvider",
                  "W_ServiceType",
                  "W_WaybillNum"
            };
            for (int j = 0; j < configurationStr.Length; j++)
            {
                PermissionList configurationList = new PermissionList();
                configurationList.Name = configurationStr[j].ToString();
                configurationList.Alias = configurationWordStr[j].ToString();
                highRole.PermissionListData.Add(configurationList);
            }
            adminRole.ChildrenData.Add(highRole);
            children customerRole = new children();
            customerRole.Name = Proxy.Language.Get("Lang.Permission.ClientService");
            customerRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Six client service entries; W_OrderForwarding, W_OrderPickup and W_ReturnResend are
            // left out.
            string[] customerWordStr = new string[] {
                 Proxy.Language.Get("Lang.Permission.W_Order").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_OrderPre").ToString(),                 
                  Proxy.Language.Get("Lang.Permission.W_OrderTracking").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_TrackingConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_TrackingMap").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_OrderIntercept").ToString()
            };
            string[] customerStr = new string[] {
                  "W_Order",
                  "W_OrderPre",                
                  "W_OrderTracking",
                  "W_TrackingConfig",
                  "W_TrackingMap",
                  "W_OrderIntercept"
            };
            for (int k = 0; k < customerWordStr.Length; k++)
            {
                PermissionList customerList = new PermissionList();
                customerList.Name = customerWordStr[k].ToString();
                customerList.Alias = customerStr[k].ToString();
                customerRole.PermissionListData.Add(customerList);
            }
            adminRole.ChildrenData.Add(customerRole);
            children clientRole = new children();
            clientRole.Name = Proxy.Language.Get("Lang.Permission.ClientManager");
            clientRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Four client manager entries, without W_ClientPrice and
            // W_ClientInformationSubscription.
            string[] clientWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_ClientAuditing").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientManage").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientBalance").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientDiscount").ToString()
            };
            string[] clientStr = new string[] {
                   "W_ClientAuditing",
                  "W_ClientManage",
                  "W_ClientBalance",
                  "W_ClientDiscount"

            };
            for (int l = 0; l < clientWordStr.Length; l++)
            {
                PermissionList clientList = new PermissionList();
                clientList.Name = clientWordStr[l].ToString();
                clientList.Alias = clientStr[l].ToString();
                clientRole.PermissionListData.Add(clientList);
            }
            adminRole.ChildrenData.Add(clientRole);
            children financialRole = new children();
            financialRole.Name = Proxy.Language.Get("Lang.Permission.FinanceManager");
            financialRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Five finance entries out of the eleven in the full catalogue; the code array below
            // must keep the same five in the same order.
            string[] financialWordStr = new string[] {
                    Proxy.Language.Get("Lang.Permission.W_CheckPrices").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientBill").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_BillManage").ToString(),                 
                  Proxy.Language.Get("Lang.Permission.W_Compensation").ToString(),               
                  Proxy.Language.Get("Lang.Permission.W_ServiceProviderBill").ToString()                
            };
            string[] financialStr = new string[] {
                   "W_CheckPrices",
                  "W_ClientBill",
                  "W_BillManage",
                  "W_Compensation",
                  "W_ServiceProviderBill"            
            };
            for (int m = 0; m < financialWordStr.Length; m++)
            {
                PermissionList financialList = new PermissionList();
                financialList.Name = financialWordStr[m].ToString();
                financialList.Alias = financialStr[m].ToString();
                financialRole.PermissionListData.Add(financialList);
            }
            adminRole.ChildrenData.Add(financialRole);
            children systemRole = new children();
            systemRole.Name = Proxy.Language.Get("Lang.Permission.SystemManager");
            systemRole.PermissionListData = new ObservableCollection<PermissionList>();
            string[] systemWordStr = new string[] {
                    Proxy.Language.Get("Lang.Permission.W_Organization").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_User").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Role").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_TrackingStatusConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ExchangeRate").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_Deduction").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_LabelConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_SystemTool").ToString()
            };
            string[] systemStr = new string[] {
                  "W_Organization",
                  "W_User",
                  "W_Role",
                  "W_TrackingStatusConfig",
                  "W_ExchangeRate",
                  "W_Deduction",
                  "W_LabelConfig",
                  "W_SystemTool"
            };
            for (int n = 0; n < systemWordStr.Length; n++)
            {
                PermissionList systemList = new PermissionList();
                systemList.Name = systemWordStr[n].ToString();
                systemList.Alias = systemStr[n].ToString();
                systemRole.PermissionListData.Add(systemList);
            }
            adminRole.ChildrenData.Add(systemRole);
            children reportRole = new children();
            reportRole.Name = Proxy.Language.Get("Lang.Permission.ReportManager");
            reportRole.PermissionListData = new ObservableCollection<PermissionList>();
            string[] reportWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_ReportContent").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ReportSettings").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ReportDictionarySetting").ToString()
            };
            string[] reportStr = new string[] {
                  "W_ReportContent",
                  "W_ReportSettings",
                  "W_ReportDictionarySetting"
            };
            for (int i = 0; i < reportWordStr.Length; i++)
            {
                PermissionList reportList = new PermissionList();
                reportList.Name = reportWordStr[i].ToString();
                reportList.Alias = reportStr[i].ToString();
                reportRole.PermissionListData.Add(reportList);
            }
            adminRole.ChildrenData.Add(reportRole);
            children specialperRole = new children();
            specialperRole.Name = Proxy.Language.Get("Lang.Permission.SpecialPermission");
            specialperRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Five special entries; W_SiteTransfer is the one left out.
            string[] specialWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.W_OrderDelete"),
                  Proxy.Language.Get("Lang.Permission.W_OrderCheckOutDetail").ToString(),
                  Proxy.Language.Get("Lang.Permission.W_ClientDataSpecial").ToString(),               
                   Proxy.Language.Get("Lang.Permission.W_Billing"),
                  Proxy.Language.Get("Lang.Permission.W_BillDeferredAndCollected")
            };
            string[] specialStr = new string[] {
                  "W_OrderDelete",
                  "W_OrderCheckOutDetail",
                  "W_ClientDataSpecial",                
                  "W_Billing",
                  "W_BillDeferredAndCollected"
            };
            for (int i = 0; i < specialWordStr.Length; i++)
            {
                PermissionList specialList = new PermissionList();
                specialList.Name = specialWordStr[i].ToString();
                specialList.Alias = specialStr[i].ToString();
                specialperRole.PermissionListData.Add(specialList);
            }
            adminRole.ChildrenData.Add(specialperRole);
            // Manager tab complete; the read-only tab follows with its own reduced groups.
            this.Data.Add(adminRole);
            Perm readOnly = new Perm();
            readOnly.ChildrenData = new ObservableCollection<children>();
            readOnly.TabName = Proxy.Language.Get("Lang.Permission.ReadOnly");
            children RoperateRole = new children();
            RoperateRole.Name = Proxy.Language.Get("Lang.Permission.Operating");
            RoperateRole.PermissionListData = new ObservableCollection<PermissionList>();
            // A single read-only operating item, R_MainWaybill. The loop still runs over both
            // arrays, so adding an item only means adding an entry to each.
            string[] RoperateWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_MainWaybill").ToString()                  
            };
            string[] RoperateStr = new string[] {
                  "R_MainWaybill"                 
            };
            for (int i = 0; i < RoperateWordStr.Length; i++)
            {
                PermissionList RoperList = new PermissionList();
                RoperList.Name = RoperateWordStr[i].ToString();
                RoperList.Alias = RoperateStr[i].ToString();
                RoperateRole.PermissionListData.Add(RoperList);
            }
            readOnly.ChildrenData.Add(RoperateRole);
            children RhighRole = new children();
            RhighRole.Name = Proxy.Language.Get("Lang.Permission.Configuration");
            RhighRole.PermissionListData = new ObservableCollection<PermissionList>();
            string[] RconfigurationStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_ExpressModel").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Des").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Price").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ServiceProvider").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ServiceType").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_WaybillNum").ToString()
            };

            string[] RconfigurationWordStr = new string[] {
                   "R_ExpressModel",
                  "R_Des",
                  "R_Price",
                  "R_ServiceProvider",
                  "R_ServiceType",
                  "R_WaybillNum"
            };
            for (int j = 0; j < RconfigurationStr.Length; j++)
            {
                PermissionList RconfigurationList = new PermissionList();
                RconfigurationList.Name = RconfigurationStr[j].ToString();
                RconfigurationList.Alias = RconfigurationWordStr[j].ToString();
                RhighRole.PermissionListData.Add(RconfigurationList);
            }
            readOnly.ChildrenData.Add(RhighRole);
            children RcustomerRole = new children();
            RcustomerRole.Name = Proxy.Language.Get("Lang.Permission.ClientService");
            RcustomerRole.PermissionListData = new ObservableCollection<PermissionList>();
            string[] RcustomerWordStr = new string[] {
                Proxy.Language.Get("Lang.Permission.R_Order").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_OrderPre").ToString(),                 
                  Proxy.Language.Get("Lang.Permission.R_OrderTracking").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_TrackingConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_TrackingMap").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_OrderIntercept").ToString()
            };
            string[] RcustomerStr = new string[] {
                  "R_Order",
                  "R_OrderPre",                
                  "R_OrderTracking",
                  "R_TrackingConfig",
                  "R_TrackingMap",
                  "R_OrderIntercept"
            };
            for (int k = 0; k < RcustomerWordStr.Length; k++)
            {
                PermissionList RcustomerList = new PermissionList();
                RcustomerList.Name = RcustomerWordStr[k].ToString();
                RcustomerList.Alias = RcustomerStr[k].ToString();
                RcustomerRole.PermissionListData.Add(RcustomerList);
            }
            readOnly.ChildrenData.Add(RcustomerRole);
            children RclientRole = new children();
            RclientRole.Name = Proxy.Language.Get("Lang.Permission.ClientManager");
            RclientRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Two read-only client manager items; R_ClientPrice is not offered.
            string[] RclientWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_ClientAuditing").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Client").ToString()
            };
            string[] RclientStr = new string[] {
                   "R_ClientAuditing",
                  "R_Client"

            };
            for (int l = 0; l < RclientWordStr.Length; l++)
            {
                PermissionList RclientList = new PermissionList();
                RclientList.Name = RclientWordStr[l].ToString();
                RclientList.Alias = RclientStr[l].ToString();
                RclientRole.PermissionListData.Add(RclientList);
            }
            readOnly.ChildrenData.Add(RclientRole);
            children RfinancialRole = new children();
            RfinancialRole.Name = Proxy.Language.Get("Lang.Permission.FinanceManager");
            RfinancialRole.PermissionListData = new ObservableCollection<PermissionList>();
            // Three read-only finance items out of the eight in the full catalogue.
            string[] RfinancialWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_ClientBill").ToString(),     
                  Proxy.Language.Get("Lang.Permission.R_Compensation").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ServiceProviderBill").ToString()
            };
            string[] RfinancialStr = new string[] {
                  "R_ClientBill",
                  "R_Compensation",
                  "R_ServiceProviderBill"
            };
            for (int m = 0; m < RfinancialWordStr.Length; m++)
            {
                PermissionList RfinancialList = new PermissionList();
                RfinancialList.Name = RfinancialWordStr[m].ToString();
                RfinancialList.Alias = RfinancialStr[m].ToString();
                RfinancialRole.PermissionListData.Add(RfinancialList);
            }
            readOnly.ChildrenData.Add(RfinancialRole);
            children RsystemRole = new children();
            RsystemRole.Name = Proxy.Language.Get("Lang.Permission.SystemManager");
            RsystemRole.PermissionListData = new ObservableCollection<PermissionList>();
            string[] RsystemWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.R_AutoTrackingConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_TrackingStatusConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_ExchangeRate").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_Deduction").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_LabelConfig").ToString(),
                  Proxy.Language.Get("Lang.Permission.R_User").ToString()
            };
            string[] RsystemStr = new string[] {
                  "R_AutoTrackingConfig",
                  "R_TrackingStatusConfig",
                  "R_ExchangeRate",
                  "R_Deduction",
                  "R_LabelConfig",
                  "R_User"
            };
            for (int n = 0; n < RsystemWordStr.Length; n++)
            {
                PermissionList RsystemList = new PermissionList();
                RsystemList.Name = RsystemWordStr[n].ToString();
                RsystemList.Alias = RsystemStr[n].ToString();
                RsystemRole.PermissionListData.Add(RsystemList);
            }
            readOnly.ChildrenData.Add(RsystemRole);
            this.Data.Add(readOnly);
            Perm restrictive = new Perm();
            restrictive.ChildrenData = new ObservableCollection<children>();
            restrictive.TabName = Proxy.Language.Get("Lang.Permission.Restrictive");
            children Qrestrictive = new children();
            Qrestrictive.PermissionListData = new ObservableCollection<PermissionList>();
            // Four restrictive items; Q_ChangeOrder is not offered in this catalogue.
            string[] QrestrictiveWordStr = new string[] {
                  Proxy.Language.Get("Lang.Permission.Q_Order").ToString(),
                  Proxy.Language.Get("Lang.Permission.Q_Client").ToString(),
                  Proxy.Language.Get("Lang.Permission.Q_Bill").ToString(),
                  Proxy.Language.Get("Lang.Permission.Q_User").ToString()
            };
            string[] QrestrictiveStr = new string[] {
                  "Q_Order",
                  "Q_Client",
                  "Q_Bill",
                  "Q_User"
            };
            for (int i = 0; i < QrestrictiveWordStr.Length; i++)
            {
                PermissionList QrestrictiveList = new PermissionList();
                QrestrictiveList.Name = QrestrictiveWordStr[i].ToString();
                QrestrictiveList.Alias = QrestrictiveStr[i].ToString();
                Qrestrictive.PermissionListData.Add(QrestrictiveList);
            }
            restrictive.ChildrenData.Add(Qrestrictive);
            this.Data.Add(restrictive);
            // Loading and ticking the stored codes works exactly as in AllPermission, over this
            // smaller tree.
            if (!Id.HasValue)
            {
                return;
            }
            string sqlPer = @"
                                SELECT
                                 T .ID,
                                 T .PERMISSION
                                FROM
                                 T_ROLE T WHERE T.ID=" + Id;
            Dictionary<string, object> sqlResult = DataRequest.QueryDictionary(sqlPer);
            // Same comma split and exact Alias match as in the full catalogue.
            string[] Permission = sqlResult["PERMISSION"].ToString().Split(',');
            for (var i = 0; i < Data.Count; i++)
            {
                for (var j = 0; j < Data[i].ChildrenData.Count; j++)
                {
                    for (var k = 0; k < Data[i].ChildrenData[j].PermissionListData.Count; k++)
                    {
                        for (int z = 0; z < Permission.Length; z++)
                        {
                            if (Data[i].ChildrenData[j].PermissionListData[k].Alias == Permission[z].ToString())
                            {
                                Data[i].ChildrenData[j].PermissionListData[k].IsSelected = true;
                            }
                        }
                    }
                }
            }
            string str = ObjToJSON(Data);
        }
        /// <summary>
        /// Serializes an object to JSON with DataContractJsonSerializer, using the object's runtime
        /// type rather than the static parameter type.
        /// </summary>
        protected string ObjToJSON(object obj)
        {
            // The serializer is built from obj.GetType(), so a null argument throws
            // NullReferenceException before anything is written.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            Stream stream = new MemoryStream();
            serializer.WriteObject(stream, obj);
            // WriteObject leaves the stream positioned at the end of the data. Rewinding to 0 lets
            // the reader return the JSON instead of an empty string.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            // Reads the whole buffer as text. The serializer writes UTF-8, which is also the
            // StreamReader's default encoding.
            return sr.ReadToEnd();
        }
        /// <summary>
        /// Saves the ticked codes for the current Id. Any exception, from building the string to
        /// the HTTP call, ends in a message box instead of escaping from the command. The window
        /// stays open in both the failure path and the exception path.
        /// </summary>
        public void Update(Window win)
        {
            try
            {
                // Comma-separated ticked codes, or an empty string when nothing is ticked; this is
                // the same format the builders split when loading.
                string permission = GetPermission();
                // Anonymous object whose property names, Id and Permission, become the JSON keys;
                // a null Id is written as JSON null.
                var param = new { Id, Permission = permission };
                // Example: Id 5 with W_Inbound and R_Order ticked gives
                // {"Id":5,"Permission":"W_Inbound,R_Order"}.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(param);
                // Posts to the role update endpoint with a timeout argument of 300000 and a
                // boolean flag; only the Status of the returned result is checked.
                var r = DataRequest.Post<int?>("/role/update", json, 300000, true);
                // Only the exact string "success" counts as saved; any other status, including
                // different casing, is reported as a failed update.
                if (r.Status == "success")
                {
                    Toast.Show(Proxy.Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult on a WPF window shown with ShowDialog closes it, and
                    // ShowDialog returns true to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    // The dialog stays open, so the user can retry the save or cancel.
                    MessageBox.Show(Proxy.Language.Get("Lang.UpdateFailed"));
                }
            }

            catch (Exception ex)
            {
                // Shows the exception's message text; the window stays open.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the stored permission string from the tree in tab, group and item order. Each
        /// ticked Alias is appended after a comma, and the leading comma is removed at the end.
        /// Example: ticked W_Inbound, then R_Order, gives ",W_Inbound,R_Order" and returns
        /// "W_Inbound,R_Order".
        /// </summary>
        private string GetPermission()
        {
            // The order of codes in the result follows the tree, not the order in which the user
            // ticked items.
            string permission = "";
            for (int i = 0; i < Data.Count; i++)
            {
                for (int j = 0; j < Data[i].ChildrenData.Count; j++)
                {
                    for (int k = 0; k < Data[i].ChildrenData[j].PermissionListData.Count; k++)
                    {
                        if (Data[i].ChildrenData[j].PermissionListData[k].IsSelected)
                        {
                            // The comma goes before each code, so the string never ends with a
                            // trailing separator.
                            permission += ("," + Data[i].ChildrenData[j].PermissionListData[k].Alias);
                        }
                    }
                }
            }
            // With nothing ticked the string is empty and Substring(1) would throw
            // ArgumentOutOfRangeException, so the empty string is returned unchanged.
            if (permission.Length == 0)
            {
                return permission;
            }
            // Removes the comma added before the first code.
            return permission.Substring(1);
        }
        /// <summary>
        /// Cancel handler; the window arrives as the command parameter.
        /// </summary>
        private void Cancel(Window win)
        {
            // A false DialogResult closes a window shown with ShowDialog, and ShowDialog returns
            // false, which lets the caller tell a cancel from a save.
            win.DialogResult = false;
        }
    }
}
