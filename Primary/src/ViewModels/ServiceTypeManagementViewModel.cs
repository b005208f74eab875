/*
 * Lets a user list, search, add, edit and delete service types, and manage the cost items attached
 * to each one. Reads are SQL queries and writes are JSON posts. Query and Search load the
 * service-type table into Data, and SelectionChange then copies the current Row into the edit
 * properties, loads that type's cost items into CostData and writes the row's stored JSON config
 * into the connection message's properties. Save sends the edit properties back, choosing add or
 * update by whether Id is set, and uses getConfig to turn the connection properties back into
 * JSON. Cost items are added and edited in a separate dialog and reloaded through SelectCost
 * afterwards. Three filter methods narrow drop-down lists from their unfiltered copies and open
 * the matching drop-down.
 */
using Core.Proxy;
using LineSetting.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.LC;
using Primary.Views;
using Primary.Views.LC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;


namespace Primary.ViewModels
{
    /// <summary>
    /// 服务商应用和费用设置——视图模型
    /// </summary>
    public class ServiceTypeManagementViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        #region 实例构造

        /// <summary>
        /// 构造实例
        /// </summary>
        public ServiceTypeManagementViewModel()
        {
            // The single permission check sets both IsDisplayM and ServiceTypeAuth.
            // ServiceTypeAuth holds the visibility as text, either Visible or Collapsed.
            IsDisplayM = UserPermition.HasPermition("W_ServiceType");//是否有按钮编辑权限
            if (IsDisplayM)
            {
                ServiceTypeAuth = "Visible";
            }
            else
            {
                ServiceTypeAuth = "Collapsed";
            }

            // Only this provider has Optional set to true; the two price lists further down come
            // from providers created without it.
            DynamicDataProvider provider = new DynamicDataProvider() { Optional = true };
            ServiceProviderData = provider.ServiceProvider;//服务商
            // Each pair is read from the same provider property. The first list of a pair is the
            // one the filter methods replace, and the second keeps the full list that every filter
            // starts from.
            ServiceProviderSaveData = provider.ServiceProvider;
            ApiData = provider.ConnectedServiceProvider;//已接入服务应用
            ApiSaveData = provider.ConnectedServiceProvider;
            QueryCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Query);
            AddCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Add);
            DeleteCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Delete);
            SaveCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Save);
            SelectionChangeCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(SelectionChange);
            SearchAction = new Action<string>(Search);
            UpdatCosteCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(UpdateCost);
            DeleteCostCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(DeleteCost);
            AddCostCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(AddCost);
            SelectPriceCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(SelectPrice);
            SelectServiceProviderCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(SelectServiceProvider);
            ConnectedServiceProviderCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(SelectAPI);
            // PriceList is created here so that SelectionChange can set its Path without checking
            // for null.
            PriceList = new PriceList();
            SavePrice = new DynamicDataProvider().SupplierCost;//价格表数据源
            PriceData = new DynamicDataProvider().SupplierCost;
            // Formatting with an empty string leaves the {0} slot blank, so this statement has no
            // where clause. It lists every service type, and nlssort with SCHINESE_PINYIN_M sorts
            // the names by their pinyin.
            BaseSql = string.Format(@"
                                            select t.id,
                                                   t.name,
                                                   t.memo,
                                                   t.api_code,
                                                   t.api_config,
                                                   t.service_provider_id,
                                                   t.cost_price_path,
                                                   t.price_check,
                                                   t.price_id
                                              from t_service_type t {0} order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", "");

        }
        #endregion

        #region 公共属性
        public DelegateCommand QueryCommand { get; private set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand AddCostCommand { get; private set; }
        public DelegateCommand UpdatCosteCommand { get; private set; }
        public DelegateCommand DeleteCostCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand SelectionChangeCommand { get; private set; }
        public DelegateCommand SelectPriceCommand { get; private set; }
        public DelegateCommand SelectServiceProviderCommand { get; private set; }
        public DelegateCommand ConnectedServiceProviderCommand { get; private set; }
        private List<Models.ServiceProvider> _serviceProviderData;
        /// <summary>
        /// The provider list currently offered. SelectServiceProvider replaces it with a filtered
        /// copy of ServiceProviderSaveData.
        /// </summary>
        public List<Models.ServiceProvider> ServiceProviderData
        {
            get { return _serviceProviderData; }
            set
            {
                _serviceProviderData = value;
                this.RaisePropertyChanged("ServiceProviderData");
            }
        }
        private List<Models.ServiceProvider> _serviceProviderSaveData;
        /// <summary>
        /// The unfiltered provider list; it is read by SelectServiceProvider and is never
        /// reassigned after construction.
        /// </summary>
        public List<Models.ServiceProvider> ServiceProviderSaveData
        {
            get { return _serviceProviderSaveData; }
            set
            {
                _serviceProviderSaveData = value;
                this.RaisePropertyChanged("ServiceProviderSaveData");
            }
        }
        /// <summary>
        /// Set to true by SelectServiceProvider after a non-blank filter, so the provider drop-down
        /// opens on the narrowed list.
        /// </summary>
        private bool _isDropDownOpensThree = false;

        private List<ServiceProviderConnectionMessage> _apiData;
        /// <summary>
        /// The connected applications currently offered. SelectAPI replaces this with a filtered
        /// copy of ApiSaveData.
        /// </summary>
        public List<ServiceProviderConnectionMessage> ApiData
        {
            get { return _apiData; }
            set
            {
                _apiData = value;
                RaisePropertyChanged("ApiData");
            }
        }

        private List<ServiceProviderConnectionMessage> _apiSaveData;
        /// <summary>
        /// The full list of connected applications that SelectAPI filters from.
        /// </summary>
        public List<ServiceProviderConnectionMessage> ApiSaveData
        {
            get { return _apiSaveData; }
            set
            {
                _apiSaveData = value;
                RaisePropertyChanged("ApiSaveData");
            }
        }
        private string _baseSql;
        /// <summary>
        /// Used only by Query; Search builds its own statement with a where clause.
        /// </summary>
        public string BaseSql
        {
            get { return _baseSql; }
            set
            {
                _baseSql = value;
                this.RaisePropertyChanged("BaseSql");
            }
        }
        private string _apiName;
        public string ApiName
        {
            get { return _apiName; }
            set
            {
                _apiName = value;
                this.RaisePropertyChanged("ApiName");
            }
        }

        private string _serviceProviderName;
        public string ServiceProviderName
        {
            get { return _serviceProviderName; }
            set
            {
                _serviceProviderName = value;
                this.RaisePropertyChanged("ServiceProviderName");
            }
        }
        /// <summary>
        /// Set to true by SelectAPI when ApiName narrows the list.
        /// </summary>
        private bool _isDropDownOpensTwo = false;
        /// <summary>
        /// Mirrors the row's PRICE_CHECK column; Save sends it back as 1 or 0.
        /// </summary>
        private bool _isCheck = false;
        public bool IsDropDownOpensThree
        {
            get { return _isDropDownOpensThree; }
            set
            {
                _isDropDownOpensThree = value;
                this.RaisePropertyChanged("IsDropDownOpensThree");
            }
        }

        public bool IsDropDownOpensTwo
        {
            get { return _isDropDownOpensTwo; }
            set
            {
                _isDropDownOpensTwo = value;
                this.RaisePropertyChanged("IsDropDownOpensTwo");
            }
        }

        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                _isCheck = value;
                this.RaisePropertyChanged("IsCheck");
            }
        }

        private bool _isDisplayM;

        /// <summary>
        /// Holds the result of the W_ServiceType permission check made in the constructor.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }
        private string _serviceTypeAuth;

        public string ServiceTypeAuth
        {
            get { return _serviceTypeAuth; }
            set
            {
                _serviceTypeAuth = value;
                this.RaisePropertyChanged("ServiceTypeAuth");
            }
        }

        private DataTable _data;
        /// <summary>
        /// The service-type grid; its columns are those selected by BaseSql or Search. Add writes
        /// row["Name"] while other code reads NAME, and DataTable falls back to a case-insensitive
        /// column match, so both reach the same column.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; this.RaisePropertyChanged("Data"); }
        }

        private DataTable _costData;
        /// <summary>
        /// Cost items of the selected type. SelectCost supplies an IsSelected column, and
        /// UpdateCost and DeleteCost read it to find the checked rows.
        /// </summary>
        public DataTable CostData
        {
            get { return _costData; }
            set { _costData = value; this.RaisePropertyChanged("CostData"); }
        }
        private DataRowView _costRow;
        public DataRowView CostRow
        {
            get
            {
                return _costRow;
            }
            set
            {
                _costRow = value;
                this.RaisePropertyChanged("CostRow");
            }
        }


        private DataRowView _row;
        /// <summary>
        /// The current service-type row, or null when nothing is selected. SelectionChange, Delete
        /// and AddCost read from it.
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }


        private int? _selectedIndex;
        /// <summary>
        /// Query, Search and Add set this to 0 so that the first row becomes the current one.
        /// </summary>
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

        private int? _id;
        /// <summary>
        /// ID of the current row. A null value marks a row added in the grid but not yet saved, and
        /// it switches Save to the add endpoint and Delete to a local removal.
        /// </summary>
        public int? Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }


        private List<Price> _savePrice;
        /// <summary>
        /// The full price list that SelectPrice filters from.
        /// </summary>
        public List<Price> SavePrice
        {
            get { return _savePrice; }
            set
            {
                _savePrice = value;
                this.RaisePropertyChanged("SavePrice");
            }
        }

        private List<Price> _priceData;
        /// <summary>
        /// The prices currently offered, either all of SavePrice or the rows whose name contains
        /// PriceName.
        /// </summary>
        public List<Price> PriceData
        {
            get { return _priceData; }
            set
            {
                _priceData = value;
                this.RaisePropertyChanged("PriceData");
            }
        }


        private string _priceName;
        /// <summary>
        /// The typed price text. When it is empty at save time, PriceId is cleared, so the saved
        /// type loses its price.
        /// </summary>
        public string PriceName
        {
            get { return _priceName; }
            set
            {
                _priceName = value;
                this.RaisePropertyChanged("PriceName");
            }
        }


        private int? _priceId;
        /// <summary>
        /// The price sent as price_id by Save. SelectionChange and Query set it from PRICE_ID, and
        /// an empty PriceName nulls it in Save.
        /// </summary>
        public int? PriceId
        {
            get { return _priceId; }
            set
            {
                _priceId = value;
                this.RaisePropertyChanged("PriceId");
            }
        }
        private bool _isDropDownOpen = false;
        /// <summary>
        /// Set to true by SelectPrice when a non-empty PriceName narrows the price list.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }


        #region 字段
        /// <summary>
        /// 名称
        /// </summary>
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// 英文代码
        /// </summary>
        private string _code;

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                this.RaisePropertyChanged("Code");
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        private string _mm;

        public string Mm
        {
            get { return _mm; }
            set
            {
                _mm = value;
                this.RaisePropertyChanged("Mm");
            }
        }
        /// <summary>
        /// 服务商ID
        /// </summary>
        private int? _serviceProviderId;

        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }

        /// <summary>
        /// 服务商费用Path
        /// </summary>
        private ServiceProviderConnectionMessage _serviceProviderConnectionMessage;

        /// <summary>
        /// Not read from the row. SelectionChange writes the stored config values into its
        /// PropertyList, and getConfig reads them back for Save. It is cleared only when no row is
        /// selected.
        /// </summary>
        public ServiceProviderConnectionMessage ServiceProviderConnectionMessage
        {
            get { return _serviceProviderConnectionMessage; }
            set
            {
                _serviceProviderConnectionMessage = value;
                this.RaisePropertyChanged("ServiceProviderConnectionMessage");
            }
        }

        /// <summary>
        /// 价格表对象
        /// </summary>
        private PriceList _priceList;

        public PriceList PriceList
        {
            get
            {
                return _priceList;
            }
            set
            {
                _priceList = value;
                RaisePropertyChanged("PriceList");
            }
        }
        #endregion
        #endregion

        #region 公共方法
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // If the query throws, Data keeps the previous table and only the message is
                // shown.
                Data = DataRequest.Query(BaseSql);
                // After the loop, PriceId holds the PRICE_ID of the last row, or keeps its old
                // value when the result is empty. SelectionChange below sets it again from Row
                // whenever a row is current.
                foreach (DataRow item in Data.Rows)
                {
                    PriceId = Converter.Convert<int?>(item["PRICE_ID"]);
                }
                // Selecting index 0 and then calling SelectionChange refreshes the edit fields,
                // the cost items and the config values for whatever Row now holds.
                SelectedIndex = 0;
                SelectionChange();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// 搜索服务
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {
            string strs = "";
            // An empty search uses the always-true where 1=1, which lists every type.
            if (string.IsNullOrEmpty(str))
            {
                strs = "where 1=1";
            }
            else
            {
                // Doubling single quotes keeps the literal closed. For example, O'Neil becomes
                // O''Neil, giving where t.name like '%O''Neil%'.
                strs = string.Format("where t.name like '%{0}%'", str.Replace("'", "''"));
            }
            try
            {
                // This statement has no order by clause, unlike BaseSql, so search results keep
                // the order the database returns.
                string sql = string.Format(@"
                                                select t.id,
                                                       t.name,
                                                       t.memo,
                                                       t.api_code,
                                                       t.api_config,
                                                       t.service_provider_id,
                                                       t.cost_price_path,
                                                       t.price_check,
                                                       t.price_id
                                                  from t_service_type t {0}", strs);
                Data = DataRequest.Query(sql);
                SelectedIndex = 0;
                SelectionChange();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        public void Add()
        {
            // The new row has no ID. SelectionChange therefore sets Id to null, which makes Save
            // post an add and makes Delete remove the row locally.
            DataRow row = Data.NewRow();
            row["Name"] = Language.Get("Lang.NewItem");
            // PRICE_CHECK 0 makes SelectionChange show the new row as unchecked; a null value
            // there would show it as checked.
            row["PRICE_CHECK"] = 0;
            // Inserting at index 0 lets SelectedIndex = 0 point at the new row.
            Data.Rows.InsertAt(row, 0);
            SelectedIndex = 0;
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            // An unsaved row is only removed from Data, with no prompt and no server call. A saved
            // row needs confirmation and a post. With no Id and no Row, nothing happens.
            if (!Id.HasValue && Row != null)
            {
                Data.Rows.Remove(Row.Row);
            }
            else if (Id.HasValue)
            {
                MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete", "Lang.ServiceType"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {

                    // The endpoint takes a list of ids. For Id 12 the body is [{"id":12}].
                    var list = new List<Object> { new { id = Id } };
                    var json = JsonConvert.SerializeObject(list);
                    var res = DataRequest.Post<int?>("/serviceProvider/deleteType", json);
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        // Reloading through Query also reselects the first row and refreshes its
                        // cost items.
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                    }
                }
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // An empty price text clears the link, so price_id is sent as null.
            if (string.IsNullOrEmpty(PriceName))
            {
                PriceId = null;
            }
            // A null Id means the current row was never saved, so the add endpoint is used. This
            // branch returns at its end, so the update code below only runs when Id has a value.
            if (!Id.HasValue)
            {
                // price_check maps IsCheck to 1 or 0. api_config is the JSON text from getConfig,
                // which runs while this object is built and therefore before the name check.
                var tSaveModel = new
                {
                    name = Converter.Convert<string>(Name),
                    memo = Converter.Convert<string>(Mm),
                    api_code = Converter.Convert<string>(Code),
                    api_config = getConfig(),
                    service_provider_id = Converter.Convert<int?>(ServiceProviderId),
                    price_check = IsCheck == false ? 0 : 1,
                    price_id = PriceId
                };
                // A blank or whitespace name stops the add before anything is posted.
                if (string.IsNullOrWhiteSpace(tSaveModel.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ServiceType"));
                    return;
                }
                var json = JsonConvert.SerializeObject(tSaveModel);
                var res = DataRequest.Post<int?>("/serviceProvider/addType", json);
                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + res.Message);
                }
                return;
            }

            {
                // Carries the same fields as the add payload plus id and flag set to 1.
                var tSaveModel = new
                {
                    id = Converter.Convert<int?>(Id),
                    flag = 1,
                    name = Converter.Convert<string>(Name),
                    memo = Converter.Convert<string>(Mm),
                    api_code = Converter.Convert<string>(Code),
                    api_config = getConfig(),
                    service_provider_id = Converter.Convert<int?>(ServiceProviderId),
                    price_check = IsCheck == false ? 0 : 1,
                    price_id = PriceId
                };
                // Shows the select alert and posts nothing when the converted id is missing.
                if (!tSaveModel.id.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.ServiceType"));
                    return;
                }
                var json = JsonConvert.SerializeObject(tSaveModel);
                // On success, Query reloads the grid; on failure, the server's message is appended
                // to the alert.
                var res = DataRequest.Post<int?>("/serviceProvider/updateType", json);
                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + res.Message);
                }
            }
        }

        /// <summary>
        /// 增加成本项
        /// </summary>
        public void AddCost()
        {
            // The window is created before the check, and it is never shown when the check fails.
            AddCostWindow acw = new AddCostWindow();
            // Cost items need a saved service type. Rows added with Add have no ID until Save has
            // run and the list has been reloaded.
            if (Row == null || !Converter.Convert<int?>(Row["ID"]).HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.FirstAdd", "Lang.Enum.OrderEditField.2"));
                return;
            }
            (acw.DataContext as AddCostViewModel).ServeTypeId = Converter.Convert<int?>(Row["ID"]);
            (acw.DataContext as AddCostViewModel).OperType = "Add";
            acw.ShowDialog();
            // The cost list is reloaded only when the dialog ends with DialogResult false. A null
            // or true result leaves CostData as it is.
            if (acw.DialogResult == false)
            {
                SelectCost(Converter.Convert<int>(Row["ID"]));
            }

        }
        /// <summary>
        /// 修改成本项
        /// </summary>
        public void UpdateCost()
        {
            // Does nothing when no cost table has been loaded yet.
            if (CostData == null)
                return;
            // IsSelected holds a boolean, and bool.Parse reads back its text, True or False.
            List<DataRow> list = CostData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (list.Count > 0)
            {
                foreach (DataRow row in list)
                {
                    // Rows whose TYPE text equals the cost-table text of SelectCost's decode block
                    // the whole edit, even if other checked rows could be edited.
                    if (row["TYPE"].ToString().Equals("成本表"))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.Permission.R_Price"));
                        return;
                    }
                }
                // Several rows may be checked, but only the first one is opened for editing.
                AddCostWindow acw = new AddCostWindow();
                (acw.DataContext as AddCostViewModel).ServeTypeId = Converter.Convert<int?>(list[0]["SERVICE_TYPE_ID"]);
                (acw.DataContext as AddCostViewModel).CostId = Converter.Convert<int?>(list[0]["ID"]);
                (acw.DataContext as AddCostViewModel).OperType = "Mod";
                acw.ShowDialog();
                if (acw.DialogResult == false)
                {
                    // Reloads by the edited row's own SERVICE_TYPE_ID, which is the type whose
                    // cost items are shown.
                    SelectCost(Converter.Convert<int>(list[0]["SERVICE_TYPE_ID"]));
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// 删除成本项
        /// </summary>
        public void DeleteCost()
        {
            try
            {
                // 取出选中的行
                List<string> list = CostData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                // Any exception, including one from a null CostData or an unparsable ID, ends in
                // the outer message box.
                List<object> models = new List<object>();
                if (list.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.AllocationCost"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {

                        foreach (string item in list)
                        {
                            // Each checked ID becomes an object of its own. For checked IDs 3 and
                            // 7, the body is [{"id":3},{"id":7}].
                            var id = new Dictionary<string, long> { { "id", long.Parse(item.ToString()) } };
                            models.Add(id);
                        }
                        try
                        {
                            var json = Newtonsoft.Json.JsonConvert.SerializeObject(models);
                            var res = DataRequest.Post<int?>("/fm/cost/deleteConfig", json);
                            if (res.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // CostData still holds the rows from before the delete, and
                                // SelectCost loaded them for one type, so the first row gives the
                                // type to reload.
                                SelectCost(Converter.Convert<int?>(CostData.Rows[0]["SERVICE_TYPE_ID"]));
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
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
        /// 选择价格表
        /// </summary>
        private void SelectPrice()
        {
            try
            {
                // An empty PriceName restores the full list without opening the drop-down. Unlike
                // the other two filters, whitespace counts as text here and is matched literally.
                if (string.IsNullOrEmpty(PriceName))
                {
                    PriceData = SavePrice;
                    return;
                }
                else
                {
                    // Contains is case-sensitive. For example, Air matches Air Freight but not air
                    // freight. A price with a null Name throws, and the catch shows the message.
                    PriceData = SavePrice.Where(p => p.Name.Contains(PriceName)).ToList<Price>();
                    IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 模糊匹配
        /// </summary>
        public void SelectServiceProvider()
        {
            try
            {
                // A blank or whitespace filter restores the full provider list and leaves the
                // drop-down state unchanged.
                if (string.IsNullOrWhiteSpace(ServiceProviderName))
                {
                    ServiceProviderData = ServiceProviderSaveData;
                }
                else
                {
                    // Keeps the providers whose name contains the typed text, case-sensitively,
                    // and then opens the provider drop-down.
                    ServiceProviderData = ServiceProviderSaveData.Where(p => p.Name.Contains(ServiceProviderName)).ToList<Models.ServiceProvider>();
                    IsDropDownOpensThree = true;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 模糊匹配
        /// </summary>
        public void SelectAPI()
        {
            try
            {
                // A blank ApiName restores every connected application.
                if (string.IsNullOrWhiteSpace(ApiName))
                {
                    ApiData = ApiSaveData;
                }
                else
                {
                    // Narrows the applications by a case-sensitive substring of the name and opens
                    // their drop-down.
                    ApiData = ApiSaveData.Where(p => p.Name.Contains(ApiName)).ToList<ServiceProviderConnectionMessage>();
                    IsDropDownOpensTwo = true;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 改变选中行
        /// </summary>
        public void SelectionChange()
        {
            string config;
            int? cid;
            // With a row, every edit field, the cost list and the config values are reloaded from
            // it. Without one, only the identity fields and the connection message are cleared.
            if (Row != null)
            {
                Id = Converter.Convert<int?>(Row["ID"]);
                Name = Converter.Convert<string>(Row["NAME"]);
                Code = Converter.Convert<string>(Row["API_CODE"]);
                Mm = Converter.Convert<string>(Row["MEMO"]);
                ServiceProviderId = Converter.Convert<int?>(Row["SERVICE_PROVIDER_ID"]);
                PriceList.Path = Converter.Convert<string>(Row["COST_PRICE_PATH"]);
                PriceId = Converter.Convert<int?>(Row["PRICE_ID"]);
                // A 0 unchecks the box, while any other value, including a null PRICE_CHECK,
                // checks it, because a null int? does not equal 0.
                cid = Converter.Convert<int?>(Row["PRICE_CHECK"]);
                if (cid == 0)
                {
                    IsCheck = false;
                }
                else
                {
                    IsCheck = true;
                }
                config = Converter.Convert<string>(Row["API_CONFIG"]);

                //查询成本项表
                cid = Converter.Convert<int?>(Row["ID"]);
                // Only a saved row can have cost items, so only then is the database queried.
                if (cid.HasValue)
                {
                    SelectCost(Converter.Convert<int?>(Row["ID"]));
                }
                else if (CostData != null)
                {
                    // Clone copies the columns but not the rows, so the cost grid empties and
                    // keeps its layout. A null CostData stays null.
                    CostData = CostData.Clone();
                }
                if (!string.IsNullOrWhiteSpace(config))
                {
                    try
                    {
                        // The config is a flat JSON object of names to strings. For {"key":"abc"},
                        // the property named key gets abc, and every other property gets null.
                        Dictionary<string, string> dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(config);

                        // Values go only into the connection message already held. When it or its
                        // property list is null, the parsed config is discarded.
                        if (this.ServiceProviderConnectionMessage != null && this.ServiceProviderConnectionMessage.PropertyList != null && dictionary != null)
                        {
                            foreach (var item in this.ServiceProviderConnectionMessage.PropertyList)
                            {
                                // A property name without an entry in the config gets a null value.
                                string value;
                                item.Value = dictionary.TryGetValue(item.Name, out value) ? value : null;
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        // A stored config that cannot be read clears the values of the previous
                        // row and shows the error; Id, Name and the other fields are already set.
                        this.ServiceProviderConnectionMessage?.PropertyList?.ForEach(item => item.Value = null);
                        MessageBox.Show(ex.Message);
                        return;
                    }

                }
                else
                {
                    // A row with no config blanks every property value, so values from the
                    // previous row do not remain.
                    if (this.ServiceProviderConnectionMessage != null && this.ServiceProviderConnectionMessage.PropertyList != null)
                    {
                        foreach (var item in this.ServiceProviderConnectionMessage.PropertyList)
                        {
                            item.Value = null;
                        }

                    }
                }
            }
            else
            {
                // Only these fields are cleared. PriceId, IsCheck, PriceList.Path and CostData
                // keep the values of the previous row.
                Id = null;
                Name = null;
                Code = null;
                Mm = null;
                ServiceProviderId = null;
                this.ServiceProviderConnectionMessage = null;
            }
        }

        /// <summary>
        /// 查询成本项
        /// </summary>
        /// <param name="sid"></param>
        public DataTable SelectCost(int? sid)
        {
            // decode turns type 1 into the cost-table text and type 2 into the formula text, and
            // any other type into null. The left join keeps cost items that have no price, with a
            // null p_name.
            string sql = string.Format(@"select c.id,
                                                   c.service_type_id,
                                                   c.name,
                                                   decode(c.type, 1, '成本表', 2, '公式') type,
                                                   p.name p_name,
                                                   c.cost_formula
                                              from t_cost_config c
                                              left join t_price p
                                                on c.price_id = p.id
                                             where c.service_type_id ={0} ", sid);
            // The IsSelected column requested here is the one UpdateCost and DeleteCost read. The
            // table is stored in CostData and also returned.
            CostData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            return CostData;
        }

        /// <summary>
        /// 获取服务商应用的费用属性
        /// </summary>
        /// <returns></returns>
        private string getConfig()
        {
            // Builds the inverse of the parsing in SelectionChange. A property named key with
            // value abc gives {"key":"abc"}, and a null value gives {"key":null}.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (this.ServiceProviderConnectionMessage != null && this.ServiceProviderConnectionMessage.PropertyList != null)
            {
                foreach (var item in this.ServiceProviderConnectionMessage.PropertyList)
                {
                    // Dictionary.Add throws on a repeated or null name. Save does not catch this,
                    // so the exception leaves Save.
                    dictionary.Add(item.Name, item.Value);
                }
                return JsonConvert.SerializeObject(dictionary);
            }
            else
            {
                // With no connection message or property list, the empty dictionary serializes to
                // {}.
                return JsonConvert.SerializeObject(dictionary);
            }

        }

        #endregion
    }

}
