/*
 * Backs a WPF screen that shows express models in a grouped tree and edits one of them at a time.
 * Query or Search fills DataExpress with one DataSource per group. Each DataSource holds a
 * DataTable produced by BaseSql, with a different condition placed in its {0} slot. Picking a grid
 * row sets Row, and Selected copies its cells into the bound properties. Save writes the flags
 * back into Row, builds a JSON object from properties and cells, and posts it to the add or update
 * endpoint. Create, Delete, the rule editors and the list filters all work on the same Row and
 * DataExpress state.
 */
using Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Data;
using Primary.Models;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Primary.Utils;
using Primary.Views.WIN;
using Primary.Data;
using System.Windows.Documents;
using Newtonsoft.Json;
using Core.Proxy;

namespace Primary.ViewModels
{
    /// <summary>
    /// Prism's NotificationObject supplies RaisePropertyChanged. Every bound property below stores
    /// its value and then raises the change under its own name, so WPF bindings refresh.
    /// </summary>
    public class ExpressModelListViewModel : NotificationObject
    {
        /// <summary>
        /// The constructor creates each command around one method of this class with no parameter
        /// and no can-execute check, so the commands are always enabled.
        /// </summary>
        public DelegateCommand SelectedCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SelectNetworkCommand { get; private set; }
        public DelegateCommand PreOrderValidatedCommand { get; private set; }
        public DelegateCommand VolumetricPredicateCommand { get; private set; }
        public DelegateCommand SelectedChangeCommand { get; private set; }
        public DelegateCommand SelectedServiceTypeCommand { get; private set; }
        public DelegateCommand SelectServiceTypeNameCommand { get; private set; }
        public DelegateCommand SelectPriceNameCommand { get; private set; }
        public DelegateCommand SelectExpressModelGroupCommand { get; private set; }
        /// <summary>
        /// Points at Search once the constructor finishes. Invoking it with a string runs the same
        /// search as the command path would.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public DelegateCommand RefreshCommand { get; private set; }

        /// <summary>
        /// Shared select over t_express_model, joined to service type, provider and price list. Its
        /// {0} slot takes an extra condition that starts with "and" and follows "where 1=1", for
        /// example "and t.status=0". Rows come back ordered by position.
        /// </summary>
        public string BaseSql { get; set; }
        Visibility _isVisi;
        /// <summary>
        /// Collapsed when the configured server URL equals the one fixed value compared in the
        /// constructor, and Visible otherwise.
        /// </summary>
        public Visibility IsVisi
        {
            get { return _isVisi; }
            set { _isVisi = value; this.RaisePropertyChanged("IsVisi"); }
        }
        /// <summary>
        /// Holds the last condition spliced into BaseSql. Query and Search overwrite it before each
        /// query, so it only reflects the most recent one.
        /// </summary>
        public string Param { get; set; }

        private string _serviceTypeName;
        /// <summary>
        /// Setting this also runs SelectedServiceTypeChange before raising the change. That method
        /// looks up ServiceProviderId from ServiceTypeId, not from the typed text, and it does not
        /// filter the list.
        /// </summary>
        public string ServiceTypeName
        {
            get { return _serviceTypeName; }
            set { _serviceTypeName = value; this.SelectedServiceTypeChange(); this.RaisePropertyChanged("ServiceTypeName"); }
        }

        private string _priceName;
        public string PriceName
        {
            get { return _priceName; }
            set { _priceName = value; this.RaisePropertyChanged("PriceName"); }
        }

        List<Price> _priceData;
        /// <summary>
        /// The list shown in the price dropdown. SelectPriceName replaces it with a filtered subset
        /// of SavePriceData.
        /// </summary>
        public List<Price> PriceData
        {
            get { return _priceData; }
            set { _priceData = value; this.RaisePropertyChanged("PriceData"); }
        }

        /// <summary>
        /// The unfiltered source for price filtering. PriceData is restored from it when the typed
        /// text is blank.
        /// </summary>
        List<Price> _savePriceData;
        public List<Price> SavePriceData
        {
            get { return _savePriceData; }
            set { _savePriceData = value; this.RaisePropertyChanged("SavePriceData"); }
        }

        List<ServiceType> _serviceTypeData;
        /// <summary>
        /// The list shown in the service type dropdown. SelectServiceTypeName replaces it with a
        /// filtered subset of SaveServiceTypeData.
        /// </summary>
        public List<ServiceType> ServiceTypeData
        {
            get { return _serviceTypeData; }
            set { _serviceTypeData = value; this.RaisePropertyChanged("ServiceTypeData"); }
        }

        List<ServiceType> _saveServiceTypeData;
        /// <summary>
        /// The unfiltered service type source. ServiceTypeData is restored from it when the typed
        /// text is blank.
        /// </summary>
        public List<ServiceType> SaveServiceTypeData
        {
            get { return _saveServiceTypeData; }
            set { _saveServiceTypeData = value; this.RaisePropertyChanged("SaveServiceTypeData"); }
        }


        ObservableCollection<DataSource> _dataExpress;
        /// <summary>
        /// The tree itself. Each DataSource has a ParentNode label and a ChildNode DataTable of
        /// model rows. Query, Search and a successful add or delete replace the whole collection,
        /// while a successful update edits rows inside it.
        /// </summary>
        public ObservableCollection<DataSource> DataExpress
        {
            get { return _dataExpress; }
            set { _dataExpress = value; this.RaisePropertyChanged("DataExpress"); }
        }

        string _manager;
        public string Manager
        {
            get
            {
                return _manager;
            }
            set
            {
                _manager = value;
                RaisePropertyChanged("Manager");
            }
        }

        string _expressModelGroup;
        public string ExpressModelGroup
        {
            get { return _expressModelGroup; }
            set { _expressModelGroup = value; this.RaisePropertyChanged("ExpressModelGroup"); }
        }
        /// <summary>
        /// IsDropDownOpen, IsDropDownOpensTwo and IsDropDownOpensThree are set true by the group,
        /// service type and price filters whenever a non-blank filter runs. Nothing in this class
        /// sets them back to false.
        /// </summary>
        private bool _isDropDownOpen = false;
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set { _isDropDownOpen = value; this.RaisePropertyChanged("IsDropDownOpen"); }
        }

        private bool _isDropDownOpensTwo = false;
        public bool IsDropDownOpensTwo
        {
            get { return _isDropDownOpensTwo; }
            set { _isDropDownOpensTwo = value; this.RaisePropertyChanged("IsDropDownOpensTwo"); }
        }

        private bool _isDropDownOpensThree = false;
        public bool IsDropDownOpensThree
        {
            get { return _isDropDownOpensThree; }
            set { _isDropDownOpensThree = value; this.RaisePropertyChanged("IsDropDownOpensThree"); }
        }

        List<StringEntry> _expressModelGroupData;
        /// <summary>
        /// Filtered group names for the group combo, narrowed from ExpressModelGroupDataSave. Both
        /// are loaded only in the branch of Query where at least one group exists.
        /// </summary>
        public List<StringEntry> ExpressModelGroupData
        {
            get { return _expressModelGroupData; }
            set { _expressModelGroupData = value; this.RaisePropertyChanged("ExpressModelGroupData"); }
        }

        List<StringEntry> _expressModelGroupDataSave;
        public List<StringEntry> ExpressModelGroupDataSave
        {
            get { return _expressModelGroupDataSave; }
            set { _expressModelGroupDataSave = value; this.RaisePropertyChanged("ExpressModelGroupDataSave"); }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; this.RaisePropertyChanged("Name"); }
        }

        string _code;
        public string Code
        {
            get { return _code; }
            set { _code = value; this.RaisePropertyChanged("Code"); }
        }

        string _trackingNetwork;
        public string TrackingNetwork
        {
            get { return _trackingNetwork; }
            set { _trackingNetwork = value; this.RaisePropertyChanged("TrackingNetwork"); }
        }

        int? _priceListId;
        /// <summary>
        /// Save refuses to post while this is null and shows a required-field message instead.
        /// </summary>
        public int? PriceListId
        {
            get { return _priceListId; }
            set { _priceListId = value; this.RaisePropertyChanged("PriceListId"); }
        }

        int? _sortingId;
        public int? SortingId
        {
            get { return _sortingId; }
            set { _sortingId = value; this.RaisePropertyChanged("SortingId"); }
        }

        int? _serviceTypeId;
        public int? ServiceTypeId
        {
            get { return _serviceTypeId; }
            set { _serviceTypeId = value; this.RaisePropertyChanged("ServiceTypeId"); }
        }

        int? _serviceProviderId;
        /// <summary>
        /// Not included in the JSON that Save posts. It is filled from the row's joined provider
        /// id, or by SelectedServiceTypeChange.
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set { _serviceProviderId = value; this.RaisePropertyChanged("ServiceProviderId"); }
        }



        bool _isDisplayM;
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; this.RaisePropertyChanged("IsDisplayM"); }
        }

        string _manageAuth;
        /// <summary>
        /// Holds "Visible" or "Collapsed" according to the W_ExpressModel permission. The
        /// constructor sets it once.
        /// </summary>
        public string ManageAuth
        {
            get { return _manageAuth; }
            set { _manageAuth = value; this.RaisePropertyChanged("ManageAuth"); }
        }

        int? _volumetricType;
        /// <summary>
        /// Selected reads this from the row. SelectedChange treats any value other than 0,
        /// including null, as switching on the extra volumetric fields.
        /// </summary>
        public int? VolumetricType
        {
            get { return _volumetricType; }
            set { _volumetricType = value; this.RaisePropertyChanged("VolumetricType"); }
        }

        int? _volumetricMethod;
        /// <summary>
        /// Create and SelectedChange both write 6000 here as the starting value.
        /// </summary>
        public int? VolumetricMethod
        {
            get { return _volumetricMethod; }
            set { _volumetricMethod = value; this.RaisePropertyChanged("VolumetricMethod"); }
        }
        private string _Visi = "Collapsed";
        /// <summary>
        /// A string visibility for the fields that SelectedChange shows or hides. It starts
        /// collapsed.
        /// </summary>
        public string Visi
        {
            get { return _Visi; }
            set { _Visi = value; this.RaisePropertyChanged("Visi"); }
        }

        decimal? _volumetricRatio;
        /// <summary>
        /// Edited as the stored ratio times 100, rounded to a whole number, so a stored 0.1667
        /// shows as 17. Save divides by 100 and rounds to two places, so 17 goes back as 0.17.
        /// </summary>
        public decimal? VolumetricRatio
        {
            get { return _volumetricRatio; }
            set { _volumetricRatio = value; this.RaisePropertyChanged("VolumetricRatio"); }
        }

        DataRowView _row;
        /// <summary>
        /// The grid row currently selected. Selected and Save do nothing while it is null. The rule
        /// editors still open but write nothing, and Delete and SelectNetwork show a message.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; this.RaisePropertyChanged("Row"); }
        }

        //站点
        List<Organization> _site;
        /// <summary>
        /// The site checklist. Selected sets each Organization's IsSelected from SUPPORT_SITE, and
        /// Save reads the ticks to rebuild that cell.
        /// </summary>
        public List<Organization> Site
        {
            get { return _site; }
            set { _site = value; this.RaisePropertyChanged("Site"); }
        }

        private bool _validated = false;

        /// <summary>
        /// Reading this property also sets Visibility to "Visible" when it is true and "Collapsed"
        /// when it is false. The bound Visibility therefore follows the flag only when something
        /// reads the getter.
        /// </summary>
        public bool Validated
        {
            get
            {
                if (_validated)
                {
                    Visibility = "Visible";
                }
                else
                {
                    Visibility = "Collapsed";
                }

                return _validated;
            }
            set
            {
                _validated = value;
                RaisePropertyChanged("Validated");
            }
        }

        bool _volumetricValidated;
        /// <summary>
        /// The bound check box. Selected sets it from VOLUMETRIC_VALIDATED, and Save turns it into
        /// VolumetricValidatedS.
        /// </summary>
        public bool VolumetricValidated
        {
            get { return _volumetricValidated; }
            set { _volumetricValidated = value; this.RaisePropertyChanged("VolumetricValidated"); }
        }

        /// <summary>
        /// An integer copy of VolumetricValidated. Save sets it to 1 or 0 just before it goes into
        /// the JSON as volumetricValidated. It starts at 0.
        /// </summary>
        private int? _volumetricValidateds = 0;
        public int? VolumetricValidatedS
        {
            get
            {
                return _volumetricValidateds;
            }
            set
            {
                _volumetricValidateds = value;
                RaisePropertyChanged("VolumetricValidatedS");
            }
        }

        string _viVolumetric;

        public string ViVolumetric
        {
            get { return _viVolumetric; }
            set { _viVolumetric = value; this.RaisePropertyChanged("ViVolumetric"); }
        }


        string _visibility;
        /// <summary>
        /// Written by the Validated getter, not by Validated's setter.
        /// </summary>
        public string Visibility
        {
            get { return _visibility; }
            set { _visibility = value; this.RaisePropertyChanged("Visibility"); }
        }

        bool _multiplePieces;
        public bool MultiplePieces
        {
            get { return _multiplePieces; }
            set { _multiplePieces = value; this.RaisePropertyChanged("MultiplePieces"); }
        }

        bool _isItInsured;
        public bool IsItInsured
        {
            get { return _isItInsured; }
            set { _isItInsured = value; this.RaisePropertyChanged("IsItInsured"); }
        }

        bool _status;
        public bool Status
        {
            get { return _status; }
            set { _status = value; this.RaisePropertyChanged("Status"); }
        }

        bool _published;
        public bool Published
        {
            get { return _published; }
            set { _published = value; this.RaisePropertyChanged("Published"); }
        }
        /// <summary>
        /// Query sets this to 0 only when it has no value yet. Create sets it to 0 after inserting
        /// the new row at the top.
        /// </summary>
        int? _selectedIndex;
        public int? SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;

                this.RaisePropertyChanged("SelectedIndex");

            }
        }
        /// <summary>
        /// Sets the two visibility flags and loads the tree with Query. It then loads the service
        /// type and price lists into both their shown and saved copies, wires each command to its
        /// method, and points SearchAction at Search.
        /// </summary>
        public ExpressModelListViewModel()
        {
            this.BaseSql = @"select t.id,
                            t.code,
                            t.name,
                            t.service_type_id,
                            t.tracking_network,
                            t.sorting_id,
                            t.price_list_id,
                            t.multiple_pieces,
                            t.volumetric_method,
                            t.volumetric_ratio,
                            t.support_site,
                            t.published,
                            t.position,
                            t.status,
                            t.url,
                            t.memo,
                            t.create_user,
                            t.create_date,
                            t.modify_user,
                            t.modify_date,
                            t.volumetric_type,
                            t.validated,
                            t.volumetric_rule,
                            t.validate_rule,
                            t.volumetric_validated,
                            t.express_model_group,
                            t.manager,
                            t.insured,
                            t2.name               as price_list_name,
                            t3.id service_provider_id
                        from t_express_model t
                        left join t_service_type t1
                            on t.service_type_id = t1.id
                            left join t_service_provider t3 on t1.service_provider_id=t3.id
                        left join t_price t2
                            on t.price_list_id = t2.id where 1=1 {0} order by t.Position asc";

            // Only an exact string match on the configured server URL collapses IsVisi; any other
            // value leaves it visible.
            if (Language.Get("server.url") == "http://203.0.113.10:8011")
            {
                IsVisi = System.Windows.Visibility.Collapsed;
            }
            else
            {
                IsVisi = System.Windows.Visibility.Visible;
            }

            if (UserPermition.HasPermition("W_ExpressModel"))
            {
                ManageAuth = "Visible";
            }
            else
            {
                ManageAuth = "Collapsed";
            }
            this.Query();
            // Each dropdown gets its shown list and its saved list from the same provider
            // property. The filter methods never change the saved list; they only replace the
            // shown property.
            var dataProvider = new DynamicDataProvider();
            dataProvider.Optional = true;
            this.ServiceTypeData = dataProvider.ServiceType;
            this.SaveServiceTypeData = dataProvider.ServiceType;
            this.PriceData = dataProvider.Price;
            this.SavePriceData = dataProvider.Price;
            SelectedCommand = new DelegateCommand(Selected);
            SaveCommand = new DelegateCommand(Save);
            DeleteCommand = new DelegateCommand(Delete);
            CreateCommand = new DelegateCommand(Create);
            SelectNetworkCommand = new DelegateCommand(SelectNetwork);
            PreOrderValidatedCommand = new DelegateCommand(PreOrderValidated);
            VolumetricPredicateCommand = new DelegateCommand(VolumetricPredicate);
            SelectedChangeCommand = new DelegateCommand(SelectedChange);
            SelectServiceTypeNameCommand = new DelegateCommand(SelectServiceTypeName);
            SelectPriceNameCommand = new DelegateCommand(SelectPriceName);
            SelectedServiceTypeCommand = new DelegateCommand(SelectedServiceTypeChange);
            SelectExpressModelGroupCommand = new DelegateCommand(SelectExpressModelGroup);
            RefreshCommand = new DelegateCommand(Refresh);
            this.SearchAction = this.Search;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. A null passes through, and string.Format then inserts nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds the tree and then opens ReloadCacheWindow without waiting, so the method
        /// returns while that window is still open.
        /// </summary>
        public void Refresh()
        {
            this.Query();
            ReloadCacheWindow reloadCacheWindow = new ReloadCacheWindow();
            reloadCacheWindow.Show();
        }
        /// <summary>
        /// Builds the tree from the current group list. It makes one node per group holding that
        /// group's enabled models, then a node for enabled models with no group, then a node for
        /// disabled models, so two groups give four nodes. With no groups only the ungrouped node
        /// is built, and Site, SelectedIndex and the group dropdown lists stay as they were.
        /// </summary>
        public void Query()
        {

            List<StringEntry> expressModelGroupList = new DynamicDataProvider().ExpressModelGroup;
            DataExpress = new ObservableCollection<DataSource>();
            if (expressModelGroupList.Count > 0)
            {
                foreach (StringEntry entry in expressModelGroupList)
                {
                    DataSource dataSource = new DataSource();
                    dataSource.ParentNode = entry.Name;
                    // Each group issues its own query, with the escaped group name quoted into the
                    // condition.
                    Param = string.Format("and t.status=1 and t.express_model_group='{0}'", EscapeSql(entry.Name));
                    string sql = string.Format(BaseSql, Param);
                    dataSource.ChildNode = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue);
                    DataExpress.Add(dataSource);
                }

                // The node built after this one collects disabled models whatever their group.
                // Because every group node filters on status 1, a disabled model never appears
                // under its group's node.
                DataSource dataSources = new DataSource();
                dataSources.ParentNode = "未分组";
                Param = "and t.status=1 and t.express_model_group is null";
                string sqls = string.Format(BaseSql, Param);
                dataSources.ChildNode = DataRequest.Query(sqls, DataColumnUtils.IsSelectedDefaultTrue);
                DataExpress.Add(dataSources);

                DataSource dataSourced = new DataSource();
                dataSourced.ParentNode = "未启用";
                Param = "and t.status=0";
                string sqlsss = string.Format(BaseSql, Param);
                dataSourced.ChildNode = DataRequest.Query(sqlsss, DataColumnUtils.IsSelectedDefaultTrue);
                DataExpress.Add(dataSourced);

                // The site checklist is reloaded here, and Selected later marks which sites are
                // ticked.
                var dataProvider = new DynamicDataProvider();
                dataProvider.Optional = false;
                this.Site = dataProvider.Site;

                if (!SelectedIndex.HasValue)
                {
                    SelectedIndex = 0;
                }

                // The group dropdown sources are refreshed after the nodes are built, each from a
                // new provider instance.
                this.ExpressModelGroupData = new DynamicDataProvider().ExpressModelGroup;
                this.ExpressModelGroupDataSave = new DynamicDataProvider().ExpressModelGroup;
            }
            else
            {
                // With no groups only the ungrouped node exists, which is still enough for Create
                // to find a node to insert into.
                DataSource dataSources = new DataSource();
                dataSources.ParentNode = "未分组";
                Param = "and t.status=1 and t.express_model_group is null";
                string sqls = string.Format(BaseSql, Param);
                dataSources.ChildNode = DataRequest.Query(sqls, DataColumnUtils.IsSelectedDefaultTrue);
                DataExpress.Add(dataSources);
            }
        }

        /// <summary>
        /// Copies the selected row into the bound properties and does nothing when Row is null. The
        /// service type and provider ids are copied only when their cells are not null, so
        /// otherwise the previous values remain. The 0/1 flag cells become booleans.
        /// </summary>
        public void Selected()
        {
            if (Row != null)
            {
                Code = Converter.Convert<string>(Row["CODE"]);
                Name = Converter.Convert<string>(Row["NAME"]);
                if (Row["SERVICE_TYPE_ID"] != null)
                {
                    ServiceTypeId = Converter.Convert<int?>(Row["SERVICE_TYPE_ID"]);
                }

                if (Row["SERVICE_PROVIDER_ID"] != null)
                {
                    ServiceProviderId = Converter.Convert<int?>(Row["SERVICE_PROVIDER_ID"]);
                }

                TrackingNetwork = Converter.Convert<string>(Row["TRACKING_NETWORK"]);
                SortingId = Converter.Convert<int?>(Row["SORTING_ID"]);
                PriceListId = Converter.Convert<int?>(Row["PRICE_LIST_ID"]);
                // A fresh site list replaces the current one, so ticks from an earlier selection
                // are not carried over. The loop at the end sets them from SUPPORT_SITE.
                Site = new DynamicDataProvider().Site;

                // An unsaved row (ID null) that still carries the fixed placeholder name gets 0
                // written into its volumetric type and volumetric validated cells. As a result
                // VolumetricValidated and VolumetricType below start out off.
                if (Converter.Convert<string>(Row["NAME"]) == "新快递类别" && Converter.Convert<int?>(Row["ID"]) == null)
                {
                    Row["VOLUMETRIC_TYPE"] = 0;
                    Row["VOLUMETRIC_VALIDATED"] = 0;
                }

                // 0 maps to false and 1 maps to true. Any other converted value, null included,
                // leaves VolumetricValidated as it was for the previously selected row.
                if (Converter.Convert<int?>(Row["VOLUMETRIC_VALIDATED"]) == 0)
                {
                    VolumetricValidated = false;
                }
                if (Converter.Convert<int?>(Row["VOLUMETRIC_VALIDATED"]) == 1)
                {
                    VolumetricValidated = true;
                }

                if (Converter.Convert<int?>(Row["VALIDATED"]) == 0 || Row["VALIDATED"] == null)
                {
                    Validated = false;
                }
                if (Converter.Convert<int?>(Row["VALIDATED"]) == 1)
                {
                    Validated = true;
                }

                if (Converter.Convert<int?>(Row["MULTIPLE_PIECES"]) == 0 || Row["MULTIPLE_PIECES"] == null)
                {
                    MultiplePieces = false;
                }
                if (Converter.Convert<int?>(Row["MULTIPLE_PIECES"]) == 1)
                {
                    MultiplePieces = true;
                }

                // Unlike the checks around it, a null conversion here explicitly gives false.
                if (Converter.Convert<int?>(Row["INSURED"]) == 0 || Converter.Convert<int?>(Row["INSURED"]) == null)
                {
                    IsItInsured = false;
                }

                if (Converter.Convert<int?>(Row["INSURED"]) == 1)
                {
                    IsItInsured = true;
                }

                if (Converter.Convert<int?>(Row["STATUS"]) == 0 || Row["STATUS"] == null)
                {
                    Status = false;
                }
                if (Converter.Convert<int?>(Row["STATUS"]) == 1)
                {
                    Status = true;
                }

                if (Converter.Convert<int?>(Row["PUBLISHED"]) == 0 || Row["PUBLISHED"] == null)
                {
                    Published = false;
                }
                if (Converter.Convert<int?>(Row["PUBLISHED"]) == 1)
                {
                    Published = true;
                }



                // A missing ratio shows as 0. A stored one is scaled by 100 and rounded, so 0.25
                // shows as 25.
                if (!Converter.Convert<decimal?>(Row["VOLUMETRIC_RATIO"]).HasValue)
                {
                    decimal id = new decimal();
                    VolumetricRatio = id;
                }
                else
                {
                    VolumetricRatio = Converter.Convert<decimal?>(Row["VOLUMETRIC_RATIO"]);
                    VolumetricRatio = Math.Round(VolumetricRatio.Value * 100);
                }

                VolumetricType = Converter.Convert<int?>(Row["VOLUMETRIC_TYPE"]);
                VolumetricMethod = Converter.Convert<int?>(Row["VOLUMETRIC_METHOD"]);


                ExpressModelGroup = Converter.Convert<string>(Row["EXPRESS_MODEL_GROUP"]);

                Manager = Converter.Convert<string>(Row["MANAGER"]);
                // SUPPORT_SITE holds site ids joined by commas, for example "3,5". A site is
                // ticked when its Id as a string equals one of the parts, so site 3 is ticked and
                // site 35 is not. An empty cell gives a single empty part, so no site that has an
                // Id is ticked.
                var sites = Convert.ToString(Row["SUPPORT_SITE"]).Split(',');
                foreach (var item in Site)
                {
                    if (sites.Contains(Convert.ToString(item.Id)))
                    {
                        item.IsSelected = true;

                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the check-box flags back into Row as 0/1 first, because the JSON object reads
        /// several of them from Row rather than from the properties. Required fields are then
        /// checked in order: group, code, name, price list. The first one missing shows a message
        /// and nothing is posted, but the flag cells in Row have already been changed by then. An
        /// ID of null means add; anything else means update.
        /// </summary>
        public void Save()
        {
            if (Row != null)
            {
                // Collects the ids of ticked sites and joins them with commas: sites 3 and 5
                // ticked give "3,5", and none ticked give an empty string.
                var ids = new List<int>();
                foreach (var item in Site)
                {
                    if (item.IsSelected)
                    {
                        ids.Add(item.Id.Value);
                    }
                }

                var supportSite = string.Join(",", ids);

                if (Validated == false)
                {
                    Row["VALIDATED"] = 0;
                }
                if (Validated == true)
                {
                    Row["VALIDATED"] = 1;
                }

                if (MultiplePieces == false)
                {
                    Row["MULTIPLE_PIECES"] = 0;
                }
                if (MultiplePieces == true)
                {
                    Row["MULTIPLE_PIECES"] = 1;
                }

                if (IsItInsured == false)
                {
                    Row["INSURED"] = 0;
                }
                if (IsItInsured == true)
                {
                    Row["INSURED"] = 1;
                }

                if (Status == false)
                {
                    Row["STATUS"] = 0;
                }
                if (Status == true)
                {
                    Row["STATUS"] = 1;
                }

                if (Published == false)
                {
                    Row["PUBLISHED"] = 0;
                }
                if (Published == true)
                {
                    Row["PUBLISHED"] = 1;
                }


                // VolumetricRatio needs a value here, and Selected and ClearData both give it one.
                // For example, 17 becomes 0.17.
                var cvs = Math.Round(VolumetricRatio.Value / 100, 2);
                if (VolumetricValidated)
                {
                    VolumetricValidatedS = 1;
                }
                else
                {
                    VolumetricValidatedS = 0;
                }

                // Identity, rule scripts, memo, url and position come from Row cells, while the
                // edited fields come from the properties. The rule cells hold whatever the rule
                // editors last wrote into Row.
                var data = new
                {
                    id = Converter.Convert<int?>(Row["ID"]),
                    code = Code,
                    name = Name,
                    serviceTypeId = ServiceTypeId,
                    trackingNetwork = TrackingNetwork,
                    sortingId = SortingId,
                    priceListId = PriceListId,
                    multiplePieces = Converter.Convert<int?>(Row["MULTIPLE_PIECES"]),
                    insured = Converter.Convert<int?>(Row["INSURED"]),
                    volumetricMethod = VolumetricMethod,
                    volumetricType = VolumetricType,
                    volumetricRatio = Converter.Convert<decimal?>(cvs),
                    supportSite = Converter.Convert<string>(supportSite),
                    published = Converter.Convert<int?>(Row["PUBLISHED"]),
                    position = Converter.Convert<int?>(Row["POSITION"]),
                    status = Converter.Convert<int?>(Row["STATUS"]),
                    memo = Converter.Convert<string>(Row["MEMO"]),
                    volumetricRule = Converter.Convert<string>(Row["VOLUMETRIC_RULE"]),
                    validated = Converter.Convert<int?>(Row["VALIDATED"]),
                    validateRule = Converter.Convert<string>(Row["VALIDATE_RULE"]),
                    volumetricValidated = VolumetricValidatedS,
                    url = Converter.Convert<string>(Row["URL"]),
                    expressModelGroup = ExpressModelGroup,
                    manager = Manager
                };

                if (string.IsNullOrEmpty(data.expressModelGroup))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Grouping"));
                    return;
                }


                if (string.IsNullOrEmpty(data.code))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Code"));
                    return;
                }

                if (string.IsNullOrEmpty(data.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }

                if (data.priceListId == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.PriceList"));
                    return;
                }

                // For a new model, an existing model with the same name blocks the add: a message
                // is shown, the form is cleared, and the row stays in its table.
                if (data.id == null)
                {
                    var sql = string.Format("select * from T_EXPRESS_MODEL t where t.name='{0}'", EscapeSql(data.name));
                    var exitence = new DataTable();
                    exitence = DataRequest.Query(sql);
                    if (exitence.Rows.Count > 0)
                    {
                        MessageBox.Show(Language.Get("Lang.ExpressCodeAlreadyExists"));
                        ClearData();
                        return;
                    }

                    try
                    {
                        var json = JsonConvert.SerializeObject(data);
                        // On success the returned id is written to Row. Query then rebuilds every
                        // node from the database and ClearData empties the form; Row itself is not
                        // reset.
                        var result = DataRequest.Post<int?>("/expressmodel/add", json, 300000, true);
                        if (result.Status == "success")
                        {
                            Row["ID"] = result.Data;
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            this.Query();
                            ClearData();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
                else
                {
                    if (data.id == null)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.ExpressModel"));
                        return;
                    }

                    try
                    {
                        var json = JsonConvert.SerializeObject(data);
                        // An update calls neither Query nor ClearData, so the form keeps the
                        // values just saved.
                        var result = DataRequest.Post<int?>("/expressmodel/update", json, 300000, true);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            // After an update the cached tables are patched in place instead of
                            // being re-queried. Rows are matched by ID, and only the first match
                            // within each group is changed.
                            foreach (DataSource dataSource in this.DataExpress)
                            {
                                foreach (DataRow dataRow in dataSource.ChildNode.Rows)
                                {
                                    if (Converter.Convert<int?>(dataRow["ID"]) == data.id)
                                    {
                                        dataRow["ID"] = data.id;
                                        dataRow["CODE"] = data.code;
                                        dataRow["NAME"] = data.name;
                                        dataRow["SERVICE_TYPE_ID"] = data.serviceTypeId;
                                        dataRow["TRACKING_NETWORK"] = data.trackingNetwork;
                                        dataRow["SORTING_ID"] = data.sortingId;
                                        dataRow["PRICE_LIST_ID"] = data.priceListId;
                                        dataRow["MULTIPLE_PIECES"] = data.multiplePieces;
                                        dataRow["VOLUMETRIC_METHOD"] = data.volumetricMethod;
                                        dataRow["VOLUMETRIC_RATIO"] = data.volumetricRatio;
                                        dataRow["SUPPORT_SITE"] = data.supportSite;
                                        dataRow["PUBLISHED"] = data.published;
                                        dataRow["POSITION"] = data.position;
                                        dataRow["STATUS"] = data.status;
                                        dataRow["URL"] = data.url;
                                        dataRow["MEMO"] = data.memo;
                                        dataRow["VOLUMETRIC_TYPE"] = data.volumetricType;
                                        dataRow["VALIDATED"] = data.validated;
                                        dataRow["VOLUMETRIC_RULE"] = data.volumetricRule;
                                        dataRow["VALIDATE_RULE"] = data.validateRule;
                                        dataRow["VOLUMETRIC_VALIDATED"] = data.volumetricValidated;
                                        dataRow["EXPRESS_MODEL_GROUP"] = data.expressModelGroup;
                                        dataRow["MANAGER"] = data.manager;
                                        dataRow["INSURED"] = data.insured;  
                                        break;
                                    }
                                }

                            }

                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Resets the form fields to empty or false. Row, ServiceProviderId, VolumetricType,
        /// VolumetricMethod, IsItInsured and the site ticks are left as they are. Group and manager
        /// become empty strings rather than null.
        /// </summary>
        public void ClearData()
        {
            Code = null;
            Name = null;
            TrackingNetwork = null;
            PriceListId = null;
            SortingId = null;
            ServiceTypeId = null;
            ExpressModelGroup = "";
            Manager = "";
            VolumetricRatio = new decimal();
            MultiplePieces = false;
            Status = false;
            Published = false;
            Validated = false;
            VolumetricValidated = false;
        }

        /// <summary>
        /// Adds a blank row at the top of the node that holds ungrouped models and selects it. The
        /// row gets the localized new-model name and a volumetric method of 6000 but no ID; Save
        /// and Delete read a missing ID as an unsaved row. If no such node exists, for example
        /// after a search that built none, nothing happens.
        /// </summary>
        public void Create()
        {
            foreach (DataSource dataSource in this.DataExpress)
            {
                if (dataSource.ParentNode == "未分组")
                {
                    DataRow dataRow = dataSource.ChildNode.NewRow();
                    dataRow["NAME"] = Language.Get("Lang.NewExpressModel");
                    dataRow["VOLUMETRIC_METHOD"] = 6000;
                    dataSource.ChildNode.Rows.InsertAt(dataRow, 0);
                    SelectedIndex = 0;
                    // The new row is found again with a name filter. Its index in Rows is then
                    // used as the DefaultView index, so the view order must match the table order
                    // for Row to be the new row.
                    string filter = string.Format("NAME='{0}'", Language.Get("Lang.NewExpressModel"));
                    DataRow[] dataRowArr = dataSource.ChildNode.Select(filter);
                    Row = dataSource.ChildNode.DefaultView[dataSource.ChildNode.Rows.IndexOf(dataRowArr[0])];
                    this.Site = new DynamicDataProvider().Site;
                    // Selected then loads the new row into the form.
                    Selected();
                }




            }
        }

        /// <summary>
        /// Needs a selected row with a non-blank name. Otherwise the user confirms, and the id is
        /// posted as a one-element JSON array such as [{"id":12}]. On success Query rebuilds the
        /// tree and the form is cleared.
        /// </summary>
        public void Delete()
        {
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            try
            {
                var name = Converter.Convert<string>(Row["NAME"]);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // An unsaved row is only cleared from the form: no confirmation and no
                    // request.
                    if (Converter.Convert<int?>(Row["ID"]) == null)
                    {
                        ClearData();
                        return;
                    }
                    var id = Converter.Convert<int>(Row["ID"]);
                    // Only OK continues. Cancel returns without a message.
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.ExpressModel"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        var objs = new List<object>();
                        var obj = new Dictionary<string, Int64>();
                        obj.Add("id", id);
                        objs.Add(obj);
                        try
                        {
                            var json = JsonConvert.SerializeObject(objs);
                            var response = DataRequest.Post<int?>("/expressmodel/delete", json, 300000, true);
                            if (response.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                this.Query();
                                ClearData();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + response.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the tracking network picker as a modal dialog. Only a result of true copies the
        /// picker view model's Result into TrackingNetwork, which reaches the server on the next
        /// Save.
        /// </summary>
        public void SelectNetwork()
        {
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.ChooseExpressCode"));
                return;
            }

            TrackNetworkSelectWindow trackNetworkSelectWindow = new TrackNetworkSelectWindow();
            if (trackNetworkSelectWindow.ShowDialog() == true)
            {
                try
                {
                    var result = (trackNetworkSelectWindow.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;
                    TrackingNetwork = result;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }

        }


        /// <summary>
        /// Edits VALIDATE_RULE as JavaScript in an editable text window. The text is written to Row
        /// only when the dialog returns true and Row is set, and it reaches the server only when
        /// Save later reads that cell.
        /// </summary>
        public void PreOrderValidated()
        {

            TextWindow textWindow = new TextWindow();
            textWindow.TextLanguage = "JavaScript";
            textWindow.ShowLineNumbers = true;
            textWindow.Width = 800;
            textWindow.Height = 500;
            textWindow.IsEditable = true;
            if (Row != null)
            {
                textWindow.Text = Converter.Convert<string>(Row["VALIDATE_RULE"]);
            }

            if (textWindow.ShowDialog() == true)
            {
                if (Row != null)
                {
                    Row["VALIDATE_RULE"] = textWindow.Text;
                }
            }

        }

        /// <summary>
        /// Same flow as PreOrderValidated, but for VOLUMETRIC_RULE and in a smaller window.
        /// </summary>
        public void VolumetricPredicate()
        {
            TextWindow textWindow = new TextWindow();
            textWindow.TextLanguage = "JavaScript";
            textWindow.ShowLineNumbers = true;
            textWindow.Width = 600;
            textWindow.Height = 400;
            textWindow.IsEditable = true;
            if (Row != null)
            {
                textWindow.Text = Converter.Convert<string>(Row["VOLUMETRIC_RULE"]);
            }

            if (textWindow.ShowDialog() == true)
            {
                if (Row != null)
                {
                    Row["VOLUMETRIC_RULE"] = textWindow.Text;
                }
            }
        }

        /// <summary>
        /// A null VolumetricType counts as non-zero here, because null != 0 is true for int?, so
        /// null shows the fields. Showing them always resets VolumetricMethod to 6000, replacing
        /// any value loaded by Selected.
        /// </summary>
        public void SelectedChange()
        {
            if (VolumetricType != 0)
            {
                Visi = "Visible";
                VolumetricMethod = 6000;
            }
            else
            {
                Visi = "Collapsed";
            }
        }

        /// <summary>
        /// Narrows PriceData to prices whose Name contains the typed text, case-sensitively: "Air"
        /// matches "Air Std" but not "air std". Blank or whitespace-only text restores the full
        /// saved list and leaves the dropdown flag alone.
        /// </summary>
        public void SelectPriceName()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(PriceName))
                {
                    PriceData = SavePriceData;
                }
                else
                {
                    PriceData = SavePriceData.Where(p => p.Name.Contains(PriceName)).ToList();
                    IsDropDownOpensThree = true;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The same filtering as SelectPriceName, applied to service types. Setting ServiceTypeName
        /// alone only runs the provider lookup; this command must run for the list to narrow.
        /// </summary>
        public void SelectServiceTypeName()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ServiceTypeName))
                {
                    ServiceTypeData = SaveServiceTypeData;
                }
                else
                {
                    ServiceTypeData = SaveServiceTypeData.Where(p => p.Name.Contains(ServiceTypeName)).ToList();
                    IsDropDownOpensTwo = true;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the provider of ServiceTypeId and stores it in ServiceProviderId. A null id, or
        /// a null provider in the result, leaves ServiceProviderId as it was. The id is an int and
        /// goes into the SQL unquoted.
        /// </summary>
        public void SelectedServiceTypeChange()
        {
            if (Converter.Convert<int?>(this.ServiceTypeId) != null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                var sql = string.Format("select t.service_provider_id from t_service_type t where t.id={0}", Converter.Convert<int?>(this.ServiceTypeId));
                data = DataRequest.QueryDictionary(sql, true);
                if (Converter.Convert<int?>(data["SERVICE_PROVIDER_ID"]) != null)
                {
                    ServiceProviderId = Converter.Convert<int?>(data["SERVICE_PROVIDER_ID"]);
                }
            }
        }

        /// <summary>
        /// Filters the group list like the other filters, but only when the saved list is
        /// non-empty. The loop runs once for each character of the text, and every pass applies the
        /// same filter, so the result equals a single pass.
        /// </summary>
        private void SelectExpressModelGroup()
        {
            try
            {
                if (string.IsNullOrEmpty(ExpressModelGroup))
                {
                    ExpressModelGroupData = this.ExpressModelGroupDataSave;
                }
                else
                {
                    if (ExpressModelGroupDataSave.Count > 0)
                    {
                        var cs = ExpressModelGroup.ToCharArray();
                        for (int i = 0; i < cs.Length; i++)
                        {
                            ExpressModelGroupData = ExpressModelGroupDataSave.Where(p => p.Name.Contains(this.ExpressModelGroup)).ToList();
                            IsDropDownOpen = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Empty text falls back to Query. Otherwise one query finds models, of any status, whose
        /// name or code contains the text, and the tree is rebuilt from those matches. Each match
        /// is then re-queried by exact name, so a node receives every model that shares that name.
        /// </summary>
        public void Search(String str)
        {
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    // The escaped text is wrapped in %, so "abc" matches any name or code
                    // containing abc. A % or _ in the typed text still acts as a LIKE wildcard.
                    Param = string.Format("and t.name like '%{0}%' or t.code like '%{1}%'", EscapeSql(str), EscapeSql(str));
                    var sql = string.Format(BaseSql, Param);
                    var extype = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue);
                    DataExpress = new ObservableCollection<DataSource>();
                    // Trace: if "air" matches A and B, both enabled and in group G1, then A
                    // creates node G1, and B finds G1 and has its rows appended there.
                    foreach (DataRow er in extype.Rows)
                    {
                        // Only the first match can go under the disabled label. Later matches are
                        // placed by group name alone, whatever their status.
                        if (DataExpress.Count > 0)
                        {
                            // A null group prints as an empty string, so ungrouped matches share a
                            // node whose label is an empty string.
                            DataSource dataSource = DataExpress.FirstOrDefault(d => d.ParentNode == er["EXPRESS_MODEL_GROUP"].ToString());
                            {
                                if (dataSource != null)
                                {
                                    Param = string.Format("and t.name='{0}'", EscapeSql(er["Name"].ToString()));
                                    var sqlstr = string.Format(BaseSql, Param);
                                    DataTable dat = DataRequest.Query(sqlstr, DataColumnUtils.IsSelectedDefaultTrue);

                                    foreach (DataRow erow in dat.Rows)
                                    {
                                        // The rows are appended as ItemArray copies. The target
                                        // table has the same columns because both tables come from
                                        // BaseSql.
                                        dataSource.ChildNode.Rows.Add(erow.ItemArray);
                                    }
                                }
                                else
                                {
                                    var dataSourse = new DataSource();
                                    dataSourse.ParentNode = er["EXPRESS_MODEL_GROUP"].ToString();
                                    Param = string.Format("and t.name='{0}'", EscapeSql(er["Name"].ToString()));
                                    var sqlstr = string.Format(BaseSql, Param);
                                    dataSourse.ChildNode = DataRequest.Query(sqlstr, DataColumnUtils.IsSelectedDefaultTrue);
                                    DataExpress.Add(dataSourse);
                                }

                            }

                        }
                        else
                        {
                            var dataSourse = new DataSource();
                            if (Converter.Convert<int?>(er["STATUS"]) == 0)
                            {
                                dataSourse.ParentNode = "未启用";
                            }
                            else
                            {
                                dataSourse.ParentNode = er["EXPRESS_MODEL_GROUP"].ToString();
                            }
                            Param = string.Format("and t.name='{0}'", EscapeSql(er["Name"].ToString()));
                            var sqlstr = string.Format(BaseSql, Param);
                            dataSourse.ChildNode = DataRequest.Query(sqlstr, DataColumnUtils.IsSelectedDefaultTrue);
                            DataExpress.Add(dataSourse);
                        }
                    }
                }
                else
                {
                    this.Query();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
