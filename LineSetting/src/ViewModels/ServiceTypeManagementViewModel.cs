/*
 * Backs a screen for managing service types. Query and Search load service type rows into Data,
 * move the selection to index 0 and call SelectionChange. SelectionChange copies the current Row
 * into the editable properties, loads that type's cost rules into CostData, and fills the
 * connection property values from the row's stored JSON config. Save, Delete and the cost commands
 * send JSON to server endpoints and then reload. The filter methods narrow the drop-down lists
 * from a kept full copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using LineSetting.Models;
using LineSetting.Data;
using LineSetting.Views;
using System.Windows;
using LineSetting.Utils;
using Core.Proxy;
using Newtonsoft.Json;
using System.Windows.Documents;

namespace LineSetting.ViewModels
{
    /// <summary>
    /// Every bindable property raises change notification under its own name. Most of the logic
    /// sits in the command handlers wired up in the constructor.
    /// </summary>
    public class ServiceTypeManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Holds the service provider list the drop-down currently shows. SelectServiceProvider
        /// replaces it with a filtered subset of ServiceProviderSaveData.
        /// </summary>
        private List<ServiceProvider> _serviceProviderData;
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







        /// <summary>
        /// Open state of the service provider drop-down (Three) and the API drop-down (Two). The
        /// filter methods set these to true only when filter text is present.
        /// </summary>
        private bool _isDropDownOpensThree = false;
        private bool _isDropDownOpensTwo = false;

        public List<ServiceProvider> ServiceProviderData
        {
            get => _serviceProviderData;
            set
            {
                _serviceProviderData = value;
                RaisePropertyChanged("ServiceProviderData");
            }
        }
        /// <summary>
        /// Unfiltered service provider list that every filter pass starts from, so narrowing the
        /// list never loses entries for the next search.
        /// </summary>
        private List<ServiceProvider> _serviceProviderSaveData;

        public List<ServiceProvider> ServiceProviderSaveData
        {
            get => _serviceProviderSaveData;
            set
            {
                _serviceProviderSaveData = value;
                RaisePropertyChanged("ServiceProviderSaveData");
            }
        }
        private List<ServiceProviderConnectionMessage> _apiData;

        public List<ServiceProviderConnectionMessage> ApiData
        {
            get => _apiData;
            set
            {
                _apiData = value;
                RaisePropertyChanged("ApiData");
            }
        }
        /// <summary>
        /// Unfiltered connection list that SelectAPI filters from. An empty ApiName puts this full
        /// list back into ApiData.
        /// </summary>
        private List<ServiceProviderConnectionMessage> _apiSaveData;

        public List<ServiceProviderConnectionMessage> ApiSaveData
        {
            get => _apiSaveData;
            set
            {
                _apiSaveData = value;
                RaisePropertyChanged("ApiSaveData");
            }
        }
        /// <summary>
        /// Query for the initial load. Unlike Search, it orders names with Oracle's nlssort pinyin
        /// collation.
        /// </summary>
        private string _baseSql;

        public string BaseSql
        {
            get => _baseSql;
            set
            {
                _baseSql = value;
                RaisePropertyChanged("BaseSql");
            }
        }
        private string _apiName;

        public string ApiName
        {
            get => _apiName;
            set
            {
                _apiName = value;
                RaisePropertyChanged("ApiName");
            }
        }

        private string _serviceProviderName;
        public string ServiceProviderName
        {
            get => _serviceProviderName;
            set
            {
                _serviceProviderName = value;
                RaisePropertyChanged("ServiceProviderName");
            }
        }



        public bool IsDropDownOpensThree
        {
            get => _isDropDownOpensThree;
            set
            {
                _isDropDownOpensThree = value;
                RaisePropertyChanged("IsDropDownOpensThree");
            }
        }
        public bool IsDropDownOpensTwo
        {
            get => _isDropDownOpensTwo;
            set
            {
                _isDropDownOpensTwo = value;
                RaisePropertyChanged("IsDropDownOpensTwo");
            }
        }

        /// <summary>
        /// Mirrors the row's PRICE_CHECK column. Save sends it back as 1 or 0.
        /// </summary>
        private bool _isCheck = false;

        public bool IsCheck
        {
            get => _isCheck;
            set
            {
                _isCheck = value;
                RaisePropertyChanged("IsCheck");
            }
        }
        private bool _isDisplayM;

        public bool IsDisplayM
        {
            get => _isDisplayM;
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }
        /// <summary>
        /// Holds a Visibility name, "Visible" or "Collapsed", chosen in the constructor from the
        /// W_ServiceType permission.
        /// </summary>
        private string _serviceTypeAuth;

        public string ServiceTypeAuth
        {
            get => _serviceTypeAuth;
            set
            {
                _serviceTypeAuth = value;
                RaisePropertyChanged("ServiceTypeAuth");
            }
        }
        /// <summary>
        /// Service type rows from the last Query or Search. Add inserts unsaved rows at position 0.
        /// </summary>
        private DataTable _data;

        public DataTable Data
        {
            get => _data;
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// Cost rules of the selected service type, from SelectCost. UpdateCost and DeleteCost read
        /// its IsSelected column to find the rows the user ticked.
        /// </summary>
        private DataTable _costData;

        public DataTable CostData
        {
            get => _costData;
            set
            {
                _costData = value;
                RaisePropertyChanged("CostData");
            }
        }
        /// <summary>
        /// Selected cost row. The cost commands shown here work from the IsSelected column, not
        /// from this row.
        /// </summary>
        private DataRowView _costRow;

        public DataRowView CostRow
        {
            get => _costRow;
            set
            {
                _costRow = value;
                RaisePropertyChanged("CostRow");
            }
        }

        /// <summary>
        /// Current service type row. SelectionChange and Delete read this, not SelectedIndex, so
        /// they act on whatever row is bound here at that moment.
        /// </summary>
        private DataRowView _row;

        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        private int? _selectedIndex;

        public int? SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }
        /// <summary>
        /// Id of the selected row. Null marks an unsaved row, and this choice steers both Save (add
        /// or update) and Delete (local removal or server delete).
        /// </summary>
        private int? _id;

        public int? Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        /// Full price list kept for filtering. PriceData is what the price drop-down shows.
        /// </summary>
        private List<Price> _savePrice;

        public List<Price> SavePrice
        {
            get => _savePrice;
            set
            {
                _savePrice = value;
                RaisePropertyChanged("SavePrice");
            }
        }
        private List<Price> _priceData;

        public List<Price> PriceData
        {
            get => _priceData;
            set
            {
                _priceData = value;
                RaisePropertyChanged("PriceData");
            }
        }
        private string _priceName;

        public string PriceName
        {
            get => _priceName;
            set
            {
                _priceName = value;
                RaisePropertyChanged("PriceName");
            }
        }
        /// <summary>
        /// Price sent with Save. Save clears it when PriceName is empty.
        /// </summary>
        private int? _priceId;

        public int? PriceId
        {
            get => _priceId;
            set
            {
                _priceId = value;
                RaisePropertyChanged("PriceId");
            }
        }
        private bool _isDropDownOpen = false;

        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }


        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        private string _code;

        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }
        private string _mm;

        public string Mm
        {
            get => _mm;
            set
            {
                _mm = value;
                RaisePropertyChanged("Mm");
            }
        }
        private int? _serviceProviderId;

        public int? ServiceProviderId
        {
            get => _serviceProviderId;
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }

        /// <summary>
        /// Connection description whose PropertyList carries the name/value pairs that getConfig
        /// turns into the saved API config JSON.
        /// </summary>
        private ServiceProviderConnectionMessage _serviceProviderConnectionMessage;

        public ServiceProviderConnectionMessage ServiceProviderConnectionMessage
        {
            get => _serviceProviderConnectionMessage;
            set
            {
                _serviceProviderConnectionMessage = value;
                RaisePropertyChanged("ServiceProviderConnectionMessage");
            }
        }


        private PriceList _priceList;

        public PriceList PriceList
        {
            get => _priceList;
            set
            {
                _priceList = value;
                RaisePropertyChanged("PriceList");
            }
        }

        /// <summary>
        /// The permission check runs first, so the bound visibility is set before any data loads.
        /// No query runs here. Data stays null until Query or Search is called.
        /// </summary>
        public ServiceTypeManagementViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_ServiceType");
            if (IsDisplayM)
            {
                ServiceTypeAuth = "Visible";
            }
            else
            {
                ServiceTypeAuth = "Collapsed";
            }


            // Each pair gets the same provider value twice: one is the list that filters reduce,
            // the other is the full source they restore from.
            var dy = new DynamicDataProvider
            {
                Optional = true
            };
            ServiceProviderData = dy.ServiceProvider;
            ServiceProviderSaveData = dy.ServiceProvider;
            ApiData = dy.ConnectedServiceProvider;
            ApiSaveData = dy.ConnectedServiceProvider;
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            SaveCommand = new DelegateCommand(Save);
            SelectionChangeCommand = new DelegateCommand(SelectionChange);
            SearchAction = new Action<string>(Search);
            UpdatCosteCommand = new DelegateCommand(UpdateCost);
            DeleteCostCommand = new DelegateCommand(DeleteCost);
            AddCostCommand = new DelegateCommand(AddCost);
            SelectPriceCommand = new DelegateCommand(SelectPrice);
            SelectServiceProviderCommand = new DelegateCommand(SelectServiceProvider);
            ConnectedServiceProviderCommand = new DelegateCommand(SelectAPI);


            PriceList = new PriceList();

            // Uses two separate provider instances for the kept and displayed price lists.
            SavePrice = new DynamicDataProvider().SupplierCost;
            PriceData = new DynamicDataProvider().SupplierCost;
            // The interpolated placeholder lets a clause be added between the table and the ORDER
            // BY. As written, it adds nothing.
            BaseSql = $@"
                                            select t.id,
                                                   t.name,
                                                   t.memo,
                                                   t.api_code,
                                                   t.api_config,
                                                   t.service_provider_id,
                                                   t.cost_price_path,
                                                   t.price_check,
                                                   t.price_id
                                              from t_service_type t {""} order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";

        }

        /// <summary>
        /// Loads every service type with BaseSql, selects the first row and refreshes the detail
        /// fields. Any failure, such as a database error, is shown in a message box rather than
        /// thrown.
        /// </summary>
        public void Query()
        {

            try
            {
                Data = DataRequest.Query(BaseSql);
                foreach (DataRow dd in Data.Rows)
                {
                    PriceId = Converter.Convert<int?>(dd["PRICE_ID"]);
                }
                // Moving to index 0 before SelectionChange makes the detail fields and cost list
                // follow the first row of the new table.
                SelectedIndex = 0;
                SelectionChange();

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// Reloads service types whose name contains the text. Empty or null text uses "where 1=1",
        /// which loads all rows without the pinyin ordering Query uses.
        /// </summary>
        public void Search(string str)
        {

            string where = "";
            // Single quotes are doubled so the text sits inside the SQL literal. For example, ab'c
            // gives like '%ab''c%'.
            if (string.IsNullOrEmpty(str))
            {
                where = "where 1=1";
            }
            else
            {
                where = $@"where t.name like '%{str.Replace("'", "''")}%'";
            }
            try
            {
                string SQL = $@"
                                                select t.id,
                                                       t.name,
                                                       t.memo,
                                                       t.api_code,
                                                       t.api_config,
                                                       t.service_provider_id,
                                                       t.cost_price_path,
                                                       t.price_check,
                                                       t.price_id
                                                  from t_service_type t {where}";
                Data = DataRequest.Query(SQL);
                SelectedIndex = 0;
                SelectionChange();

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Adds an unsaved row at the top with a localized placeholder name and PRICE_CHECK 0. No
        /// ID is set, so Save later treats it as an add and Delete removes it locally.
        /// </summary>
        public void Add()
        {
            var row = Data.NewRow();
            row["Name"] = Language.Get("Lang.NewItem");
            row["PRICE_CHECK"] = 0;
            // Inserting at 0 and selecting index 0 keeps the new row under the selection.
            Data.Rows.InsertAt(row, 0);
            SelectedIndex = 0;
        }

        /// <summary>
        /// Works on two cases. A row with no Id is dropped from Data without a server call. A saved
        /// row is deleted on the server after confirmation, then the list is reloaded.
        /// </summary>
        public void Delete()
        {
            if (Id == null && Row != null)
            {
                Data.Rows.Remove(Row.Row);
            }
            else if (Id != null)
            {
                var result = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete", "Lang.ServiceType"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    // The endpoint takes an array, here with a single {id} element.
                    var request = new List<object>();
                    request.Add(new
                    {
                        id = Id
                    });
                    var json = JsonConvert.SerializeObject(request);
                    var r = DataRequest.Post<int?>("/serviceProvider/deleteType", json, 300000, true);

                    if (r.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        // Reloading after success resets the selection to the first row.
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + r.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Sends an add when Id is null and an update otherwise. Both are built from the detail
        /// properties plus getConfig, and both reload through Query on success, which reselects the
        /// first row.
        /// </summary>
        public void Save()
        {
            // An empty price text means no price, so any PriceId left over from an earlier
            // selection is dropped.
            if (string.IsNullOrEmpty(PriceName))
            {
                PriceId = null;
            }
            if (Id == null)
            {
                var request = new
                {
                    name = Converter.Convert<string>(Name),
                    memo = Converter.Convert<string>(Mm),
                    code = Converter.Convert<string>(Code),
                    config = getConfig(),
                    serviceProviderId = Converter.Convert<int?>(ServiceProviderId),
                    priceCheck = IsCheck == false ? 0 : 1,
                    priceId = PriceId,
                };
                // A blank or whitespace name stops the add before any request is sent.
                if (string.IsNullOrWhiteSpace(request.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ServiceType"));
                    return;
                }
                var jsonRequest = JsonConvert.SerializeObject(request);
                var r = DataRequest.Post<int?>("/serviceProvider/addType", jsonRequest, 300 * 1000, true);
                if (r.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    Query();

                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + r.Message);
                }
            }
            else
            {
                // The update payload matches the add payload, plus id and a fixed version of 1.
                var request = new
                {
                    id = Converter.Convert<int?>(Id),
                    version = 1,
                    name = Converter.Convert<string>(Name),
                    memo = Converter.Convert<string>(Mm),
                    code = Converter.Convert<string>(Code),
                    config = getConfig(),
                    serviceProviderId = Converter.Convert<int?>(ServiceProviderId),
                    priceCheck = IsCheck == false ? 0 : 1,
                    priceId = PriceId,

                };
                if (request.id == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.ServiceType"));
                    return;
                }
                var jsonRequest = JsonConvert.SerializeObject(request);
                var r = DataRequest.Post<int?>("/serviceProvider/updateType", jsonRequest, 300 * 1000, true);
                if (r.Status == "success")
                {

                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + r.Message);
                }
            }

        }
        /// <summary>
        /// Opens the cost editor in add mode for the current service type. The service type must be
        /// saved first, because the editor needs its ID.
        /// </summary>
        public void AddCost()
        {
            AddCostWindow add = new AddCostWindow();
            // The dialog window is created before this check, so it is built even when the method
            // returns early.
            if (Row == null || Converter.Convert<int?>(Row["ID"]) == null)
            {
                MessageBox.Show(Language.Get("Lang.Alert.FirstAdd", "Lang.Enum.OrderEditField.2"));
                return;
            }
            (add.DataContext as AddCostViewModel).ServeTypeId = Converter.Convert<int?>(Row["ID"]);
            (add.DataContext as AddCostViewModel).OperType = "Add";
            add.ShowDialog();
            // The cost list reloads only when DialogResult is false. True or null leaves CostData
            // as it was.
            bool? dialogResult = add.DialogResult;
            if (dialogResult == false)
            {
                SelectCost(Converter.Convert<int>(Row["ID"]));
            }
        }
        /// <summary>
        /// Opens the cost editor in modify mode for the first ticked cost row. Any other ticked
        /// rows are ignored, apart from the cost table type check below.
        /// </summary>
        public void UpdateCost()
        {
            if (CostData == null)
            {
                return;
            }
            // bool.Parse requires each IsSelected value to read as "True" or "False". Any other
            // text throws, and this method has no catch.
            List<DataRow> list = CostData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (list.Count > 0)
            {
                foreach (DataRow item in list)
                {
                    // The TYPE column holds the text produced by the DECODE in SelectCost, so the
                    // check compares with that same fixed text, whatever the UI language. A single
                    // matching row in the selection blocks the whole update.
                    if (item["TYPE"].ToString().Equals("成本表"))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.Permission.R_Price"));
                        return;
                    }
                }
                // The service type ID and cost ID both come from the first ticked row, list[0].
                AddCostWindow add = new AddCostWindow();
                (add.DataContext as AddCostViewModel).ServeTypeId = Converter.Convert<int?>(list[0]["SERVICE_TYPE_ID"]);
                (add.DataContext as AddCostViewModel).CostId = Converter.Convert<int?>(list[0]["ID"]);
                (add.DataContext as AddCostViewModel).OperType = "Mod";
                add.ShowDialog();
                bool? dialogResult = add.DialogResult;
                if (dialogResult == false)
                {
                    SelectCost(Converter.Convert<int>(list[0]["SERVICE_TYPE_ID"]));
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// Deletes every ticked cost row in one request after a confirmation. Errors from reading
        /// the table, including a null CostData, reach the outer catch and are shown.
        /// </summary>
        public void DeleteCost()
        {
            try
            {
                // IDs are collected as strings and later parsed with long.Parse, so a non-numeric
                // ID throws into the outer catch.
                List<string> list = CostData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (list.Count > 0)
                {
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.AllocationCost"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        List<object> requests = new List<object>();
                        foreach (var item in list)
                        {
                            // Each ticked row becomes one {"id": n} object. For example, IDs 5 and
                            // 9 give [{"id":5},{"id":9}].
                            Dictionary<string, long> request = new Dictionary<string, long>();
                            request.Add("id", long.Parse(item.ToString()));
                            requests.Add(request);

                        }
                        try
                        {
                            var json = JsonConvert.SerializeObject(requests);
                            var r = DataRequest.Post<int?>("/fm/cost/deleteConfig", json, 300000, true);

                            if (r.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // The service type ID is read from the table as it was before the
                                // reload. The delete does not remove local rows, so Rows[0] still
                                // exists.
                                SelectCost(Converter.Convert<int?>(CostData.Rows[0]["SERVICE_TYPE_ID"]));

                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + r.Message);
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
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
        }


        /// <summary>
        /// Filters the price drop-down by name. An empty filter restores the full list and leaves
        /// the drop-down state unchanged.
        /// </summary>
        private void SelectPrice()
        {
            try
            {
                if (string.IsNullOrEmpty(PriceName))
                {
                    PriceData = SavePrice;
                    return;
                }

                // Contains is an ordinal, case-sensitive match. For example, "Std" matches "Std
                // Rate" but not "std rate". A price with a null Name throws here and is shown by
                // the catch.
                PriceData = SavePrice.Where(p => p.Name.Contains(PriceName)).ToList();
                IsDropDownOpen = true;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }



        /// <summary>
        /// Narrows the provider list the same way SelectPrice does, but treats whitespace-only text
        /// as empty.
        /// </summary>
        public void SelectServiceProvider()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ServiceProviderName))
                {
                    ServiceProviderData = ServiceProviderSaveData;
                }
                else
                {
                    ServiceProviderData = ServiceProviderSaveData.Where(p => p.Name.Contains(ServiceProviderName)).ToList();
                    IsDropDownOpensThree = true;
                }

            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Narrows the API connection list by name. Blank text restores ApiSaveData, and a match
        /// opens the API drop-down.
        /// </summary>
        public void SelectAPI()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ApiName))
                {
                    ApiData = ApiSaveData;
                }
                else
                {
                    ApiData = ApiSaveData.Where(p => p.Name.Contains(ApiName)).ToList();
                    IsDropDownOpensTwo = true;
                }

            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// Copies the current Row into the edit properties, loads its cost rules, and sets each
        /// connection property value from the row's API_CONFIG JSON. With no Row, it clears the
        /// identity fields and the connection object. PriceId, IsCheck, PriceList.Path and CostData
        /// keep their last values in that case.
        /// </summary>
        public void SelectionChange()
        {
            string api_config = "";

            if (Row != null)
            {
                Id = Converter.Convert<int?>(Row["ID"]);
                Name = Converter.Convert<string>(Row["NAME"]);
                Code = Converter.Convert<string>(Row["API_CODE"]);
                Mm = Converter.Convert<string>(Row["MEMO"]);
                ServiceProviderId = Converter.Convert<int?>(Row["SERVICE_PROVIDER_ID"]);
                PriceList.Path = Converter.Convert<string>(Row["COST_PRICE_PATH"]);
                PriceId = Converter.Convert<int?>(Row["PRICE_ID"]);
                // Only a stored 0 unticks the box. 1 and also null (an unset column) give true.
                var boolCheck = Converter.Convert<int?>(Row["PRICE_CHECK"]);
                if (boolCheck == 0)
                {
                    IsCheck = false;
                }
                else
                {
                    IsCheck = true;
                }
                api_config = Converter.Convert<string>(Row["API_CONFIG"]);
                // Cost rules are loaded only for saved rows. A new row gets an empty cost list.
                if (Converter.Convert<int?>(Row["ID"]) != null)
                {
                    SelectCost(Converter.Convert<int?>(Row["ID"]));
                }
                else if (CostData != null)
                {
                    // Clone copies the columns but not the rows. The grid keeps its layout with an
                    // empty list, and the IsSelected column survives.
                    CostData = CostData.Clone();
                }
                // Config is applied to the current ServiceProviderConnectionMessage's properties,
                // whichever connection is selected. When that object is null, nothing is written.
                if (!string.IsNullOrWhiteSpace(api_config))
                {
                    try
                    {
                        // The stored config is a flat JSON object of strings. For example,
                        // {"url":"x","key":"y"} sets the property named url to x and key to y.
                        Dictionary<string, string> config =
                             JsonConvert.DeserializeObject<Dictionary<string, string>>(api_config);
                        if (ServiceProviderConnectionMessage != null && ServiceProviderConnectionMessage.PropertyList != null && config != null)
                        {
                            List<ServiceProviderConnectionProperty> propertyList = ServiceProviderConnectionMessage.PropertyList;
                            foreach (var property in propertyList)
                            {
                                // The stored config is looked up by each property's Name. A
                                // property name missing from the saved JSON gets a null value.
                                string value;
                                property.Value = config.TryGetValue(property.Name, out value) ? value : null;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // A stored config that cannot be read clears the values of the previous
                        // row and shows the error.
                        ServiceProviderConnectionMessage?.PropertyList?.ForEach(p => p.Value = null);
                        MessageBox.Show(e.Message);
                    }
                }
                else
                {
                    // Without stored config, every property value is cleared so values from the
                    // previously selected row do not carry over.
                    if (ServiceProviderConnectionMessage != null && ServiceProviderConnectionMessage.PropertyList != null)
                    {
                        List<ServiceProviderConnectionProperty> propertyList = ServiceProviderConnectionMessage.PropertyList;
                        foreach (var property in propertyList)
                        {
                            property.Value = null;
                        }
                    }
                }


            }
            else
            {
                // No Row selected: the identity fields are cleared and the connection object is
                // dropped, so a following Save sends "{}" as config.
                Id = null;
                Name = null;
                Code = null;
                Mm = null;
                ServiceProviderId = null;

                ServiceProviderConnectionMessage = null;
            }
        }
        /// <summary>
        /// Loads the cost rules of one service type, stores them in CostData and also returns them.
        /// The DECODE maps type 1 and 2 to fixed labels, and any other type value gives null. The
        /// left join keeps rules that have no price, with a null p_name.
        /// </summary>
        public DataTable SelectCost(int? sid)
        {
            // The ID is placed straight into the SQL text. For example, sid 7 produces "where
            // c.service_type_id =7".
            string SQL = $@"select c.id,
                                                   c.service_type_id,
                                                   c.name,
                                                   decode(c.type, 1, '成本表', 2, '公式') type,
                                                   p.name p_name,
                                                   c.cost_formula
                                              from t_cost_config c
                                              left join t_price p
                                                on c.price_id = p.id
                                             where c.service_type_id ={sid} ";
            // The second argument goes with the IsSelected column that the cost selection code
            // reads from this table.
            CostData = DataRequest.Query(SQL, DataColumnUtils.IsSelectedDefaultFalse);
            return CostData;
        }

        /// <summary>
        /// Builds the JSON config for Save from the connection properties, the reverse of how
        /// SelectionChange reads it. With no connection or property list, it returns "{}".
        /// </summary>
        private string getConfig()
        {
            var config = new Dictionary<string, string>();
            if (ServiceProviderConnectionMessage != null && ServiceProviderConnectionMessage.PropertyList != null)
            {
                List<ServiceProviderConnectionProperty> propertyList = ServiceProviderConnectionMessage.PropertyList;
                foreach (var property in propertyList)
                {
                    // Dictionary.Add throws ArgumentException if two properties share a Name, and
                    // that exception leaves Save. Null values are written as JSON null.
                    config.Add(property.Name, property.Value);
                }
            }
            return JsonConvert.SerializeObject(config);
        }
    }
}
