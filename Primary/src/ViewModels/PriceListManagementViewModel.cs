/*
 * Backs a WPF price-list screen with a three-level drill-down: price lists, then the areas of the
 * selected list, then the weight-band price items for one area and cargo type. Query fills Price,
 * PriceSelected fills Area from PriceId, and LoadPriceItem fills PriceItem from PriceId, AreaId
 * and CargoType, so those three must hold values before each level loads. Selecting an item row
 * copies its values into the editable properties. Save, the delete commands and the Excel import
 * post JSON to /price endpoints and then reload the table they changed. Edit, area-setting and
 * template dialogs open modally.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views;
using Primary.Views.LC;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    /// <summary>
    /// View model for the price-list screen; every bound property raises its own change
    /// notification so the view refreshes when a command replaces a table or a field.
    /// </summary>
    public class PriceListManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Id of the price item being edited; null means Save creates a new item instead of
        /// updating one.
        /// </summary>
        private int? _priceItemId;
        /// <summary>
        /// Pricing mode of the item being edited, 0 to 3; it drives the five visibility properties
        /// below.
        /// </summary>
        private int? _priceType;
        private decimal? _beginWeight;
        private decimal? _endWeight;
        private decimal? _priceValue;
        private decimal? _unitWeight;
        private decimal? _unitPrice;
        /// <summary>
        /// True when the user holds the "W_Price" permission; set once in the constructor.
        /// </summary>
        private bool _isDisplayM;
        /// <summary>
        /// Visibility string derived from the same permission, so XAML can bind it directly.
        /// </summary>
        private string _priceAuth;
        private DataTable _price;
        private DataTable _area;
        private DataTable _priceItem;
        /// <summary>
        /// Row of the price-item grid last handed in by the view; edit, reset and delete all read
        /// from it.
        /// </summary>
        private DataRowView _row;

        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand PriceSelectedCommand { get; private set; }
        public DelegateCommand AreaSelectedCommand { get; private set; }
        public DelegateCommand CargoTypeSelectedCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand ModifyCommand { get; private set; }
        public DelegateCommand CopyCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand PriceDeleteCommand { get; private set; }
        public DelegateCommand PriceItemsDeleteCommand { get; private set; }
        public DelegateCommand AreaSettingCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand PriceItemSelectionChangedCommand { get; private set; }
        public DelegateCommand<string> ImportCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        /// <summary>
        /// Set to Query in the constructor, so a search box in the view can run a name search
        /// without going through a command.
        /// </summary>
        public Action<string> SearchAction { get; set; }

        public int? PriceItemId
        {
            get { return _priceItemId; }
            set
            {
                _priceItemId = value;
                RaisePropertyChanged("PriceItemId");
            }
        }

        /// <summary>
        /// The five visibility getters below split the form by PriceType: 0 shows only the total
        /// price; 1, 2 and 3 show unit price and unit weight; 2 also shows the first price; 3 also
        /// shows the additional price.
        /// </summary>
        public string FirstPriceVisible
        {
            get
            {
                return PriceType == 2 ? "visible" : "Collapsed";
            }
        }
        public string TotalPriceVisible
        {
            get
            {
                return PriceType == 0 ? "visible" : "Collapsed";
            }
        }

        public string UnitPriceVisible
        {
            get
            {
                return (PriceType == 1 || PriceType == 2 || PriceType == 3) ? "visible" : "Collapsed";
            }
        }
        public string UnitWeightVisible
        {
            get
            {
                return (PriceType == 1 || PriceType == 2 || PriceType == 3) ? "visible" : "Collapsed";
            }
        }
        public string AdditionalPriceVisible
        {
            get
            {
                return PriceType == 3 ? "visible" : "Collapsed";
            }
        }
        /// <summary>
        /// Setting the type also raises change notifications for all five visibility properties,
        /// because they are computed from it and store nothing.
        /// </summary>
        public int? PriceType
        {
            get { return _priceType; }
            set
            {
                _priceType = value;
                RaisePropertyChanged("PriceType");
                RaisePropertyChanged("FirstPriceVisible");
                RaisePropertyChanged("TotalPriceVisible");
                RaisePropertyChanged("UnitPriceVisible");
                RaisePropertyChanged("UnitWeightVisible");
                RaisePropertyChanged("AdditionalPriceVisible");
            }
        }
        public decimal? BeginWeight
        {
            get { return _beginWeight; }
            set
            {
                _beginWeight = value;
                RaisePropertyChanged("BeginWeight");
            }
        }
        public decimal? EndWeight
        {
            get { return _endWeight; }
            set
            {
                _endWeight = value;
                RaisePropertyChanged("EndWeight");
            }
        }
        public decimal? PriceValue
        {
            get { return _priceValue; }
            set
            {
                _priceValue = value;
                RaisePropertyChanged("PriceValue");
            }
        }
        public decimal? UnitWeight
        {
            get { return _unitWeight; }
            set
            {
                _unitWeight = value;
                RaisePropertyChanged("UnitWeight");
            }
        }
        public decimal? UnitPrice
        {
            get { return _unitPrice; }
            set
            {
                _unitPrice = value;
                RaisePropertyChanged("UnitPrice");
            }
        }
        /// <summary>
        /// Query text with a {0} slot for an optional name filter; it is filled in with
        /// string.Format, so any added literal braces would have to be doubled.
        /// </summary>
        public string BaseSql { get; set; }

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }
        public string PriceAuth
        {
            get { return _priceAuth; }
            set
            {
                _priceAuth = value;
                RaisePropertyChanged("PriceAuth");
            }
        }
        public DataTable Price
        {
            get { return _price; }
            set
            {
                _price = value;
                RaisePropertyChanged("Price");
            }
        }

        public DataTable Area
        {
            get { return _area; }
            set
            {
                _area = value;
                RaisePropertyChanged("Area");
            }
        }

        public DataTable PriceItem
        {
            get { return _priceItem; }
            set
            {
                _priceItem = value;
                RaisePropertyChanged("PriceItem");
            }
        }
        /// <summary>
        /// The setter raises no notification; the view only pushes the selection into it.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
            }
        }
        /// <summary>
        /// -1 means no grid row is selected, which is the "add" state of the form.
        /// </summary>
        private int _priceItemSelectedIndex = -1;
        /// <summary>
        /// The setter also raises IsModify and IsAdd because both are computed from the index.
        /// </summary>
        public int PriceItemSelectedIndex
        {
            get { return _priceItemSelectedIndex; }
            set
            {
                _priceItemSelectedIndex = value;
                RaisePropertyChanged("PriceItemSelectedIndex");
                RaisePropertyChanged("IsModify");
                RaisePropertyChanged("IsAdd");
            }
        }
        public string IsModify
        {
            get
            {
                return PriceItemSelectedIndex != -1 ? "Visible" : "Collapsed";
            }
        }

        public string IsAdd
        {
            get
            {
                return PriceItemSelectedIndex == -1 ? "Visible" : "Collapsed";
            }
        }
        private int? _priceId;
        public int? PriceId
        {
            get { return _priceId; }
            set
            {
                _priceId = value;
                RaisePropertyChanged("PriceId");
            }
        }
        private int? _areaId;
        public int? AreaId
        {
            get { return _areaId; }
            set
            {
                _areaId = value;
                RaisePropertyChanged("AreaId");
            }
        }
        /// <summary>
        /// Starts at 1, so TypePackage is the option checked when the screen opens.
        /// </summary>
        private int? _cargoType = 1;
        /// <summary>
        /// Changes here notify the three radio-style properties, which read the same backing field.
        /// </summary>
        public int? CargoType
        {
            get { return _cargoType; }
            set
            {
                _cargoType = value;
                RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            }
        }
        /// <summary>
        /// TypeFile, TypePackage and TypeBag act as one radio group over _cargoType: 0, 1 and 2.
        /// Only a true value writes the field; a false value from an unchecked button leaves it
        /// unchanged, so the button being checked decides the value.
        /// </summary>
        public bool? TypeFile
        {
            get
            {
                return _cargoType == 0;
            }
            set
            {
                if (value == true)
                {
                    _cargoType = 0;
                }
                RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            }
        }
        public bool? TypePackage
        {
            get
            {
                return _cargoType == 1;
            }
            set
            {
                if (value == true)
                {
                    _cargoType = 1;
                }
                RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            }
        }
        public bool? TypeBag
        {
            get
            {
                return _cargoType == 2;
            }
            set
            {
                if (value == true)
                {
                    _cargoType = 2;
                }
                RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            }
        }
        private int? _areaSelectedIndex;
        public int? AreaSelectedIndex
        {
            get { return _areaSelectedIndex; }
            set
            {
                _areaSelectedIndex = value;
                RaisePropertyChanged("AreaSelectedIndex");
            }
        }

        /// <summary>
        /// Reads the permission first, then wires every command to its handler and stores the list
        /// query.
        /// </summary>
        public PriceListManagementViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_Price");
            if (IsDisplayM)
            {
                PriceAuth = "Visible";
            }
            else
            {
                PriceAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand<string>(Query);
            CreateCommand = new DelegateCommand(Create);
            ModifyCommand = new DelegateCommand(Modify);
            SaveCommand = new DelegateCommand(Save);
            CopyCommand = new DelegateCommand(Copy);
            PriceSelectedCommand = new DelegateCommand(PriceSelected);
            AreaSelectedCommand = new DelegateCommand(AreaSelected);
            AreaSettingCommand = new DelegateCommand(AreaSetting);
            PriceDeleteCommand = new DelegateCommand(PriceDelete);
            PriceItemSelectionChangedCommand = new DelegateCommand(PriceItemSelectionChanged);
            PriceItemsDeleteCommand = new DelegateCommand(PriceItemsDelete);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            ImportCommand = new DelegateCommand<string>(Import);
            RefreshCommand = new DelegateCommand(Refresh);
            ClearCommand = new DelegateCommand(Clear);
            CargoTypeSelectedCommand = new DelegateCommand(LoadPriceItem);
            SearchAction = new Action<string>(Query);
            // Lists price lists with t.type = 1, joined with the newest T_PRICE_ITEM row of each
            // list (row_number over modify_date desc, rn = 1) to show who last changed its items
            // and when. The (+) outer join keeps lists that have no items. fuel_fee comes back as
            // a percent string, 0.15 becoming "15%", and as null when it is zero or missing.
            // attr_fees is an empty column that Query fills on the client. Rows are sorted by
            // Chinese pinyin of the name.
            BaseSql =
                @"select t.id,
                                       t.name,
                                       t.customs_fee,
                                       (case
                                         when t.fuel_fee is null or t.fuel_fee = 0 then
                                          null
                                         else
                                          (t.fuel_fee * 100) || '%'
                                       end) as fuel_fee,
                                       t.pick_fee,
                                       t.ship_fee,
                                       t.pack_fee,
                                       t.check_fee,
                                       t.other_fee,
                                       null as attr_fees,
                                       pi.modify_user,
                                       pi.modify_date
                                  from t_price t,
                                       (select *
                                                  from ( select pi.price_id,
                                                pi.modify_user,
                                                pi.modify_date,
                                                row_number() over(partition by pi.price_id order by pi.modify_date desc) rn
                                           from T_PRICE_ITEM pi)
                                                 where rn = 1) pi
                                 where t.id = pi.price_id(+)
                                   and t.type = 1 {0} order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";
        }

        /// <summary>
        /// Runs the list query with an optional name filter, then builds a text summary of the
        /// non-zero fees for each row and publishes the table through Price.
        /// </summary>
        public void Query(string str)
        {
            object[] parameters = null;
            // A non-empty search term becomes a bound parameter: "abc" is sent as "%abc%" and {0}
            // becomes "and t.name like ?". An empty or null term leaves {0} empty, so every list
            // is returned.
            if (!string.IsNullOrEmpty(str))
            {
                parameters = new object[] { "%" + str + "%" };
                str = "and t.name like ?";
            }
            string sql = string.Format(BaseSql, str);
            DataTable dt = parameters == null
                ? DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse)
                : DataRequest.Query(sql, parameters, DataColumnUtils.IsSelectedDefaultFalse);
            // Fees are checked in a fixed order, customs, fuel, pick, ship, pack, check, other,
            // and each is added as "label:value". Numeric fees are skipped when null or zero, and
            // the fuel fee when its string is empty, which the SQL already makes the case for
            // zero. A line break goes in front of every entry except the first. Example: customs 5
            // and fuel "10%" with all others zero give two lines, the customs label with 5 and the
            // fuel label with 10%.
            foreach (DataRow row in dt.Rows)
            {
                string attrFees = "";
                decimal? customsFee = Converter.Convert<decimal?>(row["CUSTOMS_FEE"]);
                string fuelFee = Converter.Convert<string>(row["FUEL_FEE"]);
                decimal? pickFee = Converter.Convert<decimal?>(row["PICK_FEE"]);
                decimal? shipFee = Converter.Convert<decimal?>(row["SHIP_FEE"]);
                decimal? packFee = Converter.Convert<decimal?>(row["PACK_FEE"]);
                decimal? checkFee = Converter.Convert<decimal?>(row["CHECK_FEE"]);
                decimal? otherFee = Converter.Convert<decimal?>(row["OTHER_FEE"]);

                if (customsFee != null && customsFee != 0)
                {
                    attrFees = attrFees + Language.Get("Lang.CustomsFee") + ":" + customsFee;
                }
                if (!string.IsNullOrEmpty(fuelFee))
                {
                    if (!string.IsNullOrEmpty(attrFees))
                    {
                        attrFees = attrFees + "\r\n";
                    }
                    attrFees = attrFees + Language.Get("Lang.FuelFee") + ":" + fuelFee;
                }
                if (pickFee != null && pickFee != 0)
                {
                    if (!string.IsNullOrEmpty(attrFees))
                    {
                        attrFees = attrFees + "\r\n";
                    }
                    attrFees = attrFees + Language.Get("Lang.PickFee") + ":" + pickFee;
                }
                if (shipFee != null && shipFee != 0)
                {
                    if (!string.IsNullOrEmpty(attrFees))
                    {
                        attrFees = attrFees + "\r\n";
                    }
                    attrFees = attrFees + Language.Get("Lang.ShipFee") + ":" + shipFee;
                }
                if (packFee != null && packFee != 0)
                {
                    if (!string.IsNullOrEmpty(attrFees))
                    {
                        attrFees = attrFees + "\r\n";
                    }
                    attrFees = attrFees + Language.Get("Lang.PackFee") + ":" + packFee;
                }
                if (checkFee != null && checkFee != 0)
                {
                    if (!string.IsNullOrEmpty(attrFees))
                    {
                        attrFees = attrFees + "\r\n";
                    }
                    attrFees = attrFees + Language.Get("Lang.CheckFee") + ":" + checkFee;
                }
                if (otherFee != null && otherFee != 0)
                {
                    if (!string.IsNullOrEmpty(attrFees))
                    {
                        attrFees = attrFees + "\r\n";
                    }
                    attrFees = attrFees + Language.Get("Lang.OtherFee") + ":" + otherFee;
                }
                row["ATTR_FEES"] = attrFees;
            }
            // Price is assigned only after ATTR_FEES has been filled on every row, so the grid
            // receives the finished table in one change notification.
            Price = dt;
        }

        /// <summary>
        /// Loads the areas of the current PriceId. Rows of t_area sharing area_id, discount and
        /// volumetric method merge into one row, and wm_concat joins their names. The discount
        /// shows as a percent string or null when zero.
        /// </summary>
        public void PriceSelected()
        {
            var sql = @"select t.area_id,wm_concat(t.name) as area_name,
                                   (case
                                     when t.discount is null or t.discount = 0 then
                                      null
                                     else
                                      (t.discount * 100) || '%'
                                   end) as discount,
                                     t.VOLUMETRIC_METHOD from t_area t where t.price_id = ? group by t.area_id,t.discount,t.VOLUMETRIC_METHOD";
            Area = DataRequest.Query(sql, new object[] { PriceId }, DataColumnUtils.IsSelectedDefaultFalse);
            // Moves the area selection to the first row after each reload; with no areas the index
            // still becomes 0.
            AreaSelectedIndex = 0;
        }

        public void AreaSelected()
        {
            LoadPriceItem();
        }

        /// <summary>
        /// Runs with whatever PriceId, AreaId and CargoType hold at the moment. Items come back
        /// ordered by begin weight, so weight bands appear in ascending order.
        /// </summary>
        public void LoadPriceItem()
        {
            var sql = @"
                        select t.price_id,
                               t.area_id,
                               t.cargo_type,
                               t.id,
                               t.begin_weight,
                               t.end_weight,
                               t.price,
                               t.price_type,
                               t.unit_weight,
                               t.unit_price
                          from t_price_item t
                         where t.price_id = ?
                           and t.area_id = ?
                           and t.cargo_type = ?
                      order by t.begin_weight
                        ";
            PriceItem = DataRequest.Query(sql, new object[] { PriceId, AreaId, CargoType }, DataColumnUtils.IsSelectedDefaultFalse);
        }

        /// <summary>
        /// Copies the selected item row into the edit fields. With no row, every field is cleared
        /// and PriceType returns to 0, which leaves the form showing only the total price field;
        /// PriceItemId becomes null, so the next Save adds an item.
        /// </summary>
        public void PriceItemSelectionChanged()
        {
            if (Row == null)
            {
                PriceItemId = null;
                PriceType = 0;
                BeginWeight = null;
                EndWeight = null;
                PriceValue = null;
                UnitWeight = null;
                UnitPrice = null;
            }
            else
            {
                PriceItemId = Converter.Convert<int?>(Row["ID"]);
                PriceType = Converter.Convert<int?>(Row["PRICE_TYPE"]);
                BeginWeight = Converter.Convert<decimal?>(Row["BEGIN_WEIGHT"]);
                EndWeight = Converter.Convert<decimal?>(Row["END_WEIGHT"]);
                PriceValue = Converter.Convert<decimal?>(Row["PRICE"]);
                UnitWeight = Converter.Convert<decimal?>(Row["UNIT_WEIGHT"]);
                UnitPrice = Converter.Convert<decimal?>(Row["UNIT_PRICE"]);
            }
        }

        /// <summary>
        /// Checks that a price list, an area and a cargo type are chosen, then adds or updates
        /// depending on PriceItemId.
        /// </summary>
        public void Save()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }
            if (!AreaId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Partition"));
                return;
            }
            if (!CargoType.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
                return;
            }

            // Add path. Empty price, unit weight and unit price are sent as 0, while begin weight,
            // end weight and price type must be filled in, else the save stops with a message.
            if (PriceItemId == null)
            {
                var data = new
                {
                    priceId = this.PriceId,
                    areaId = this.AreaId,
                    cargoType = this.CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    price = PriceValue ?? 0,
                    priceType = PriceType,
                    unitWeight = UnitWeight ?? 0,
                    unitPrice = UnitPrice ?? 0,
                    remark = ""
                };
                if (!data.beginWeight.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightBegin"));
                    return;
                }
                if (!data.endWeight.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightEnd"));
                    return;
                }
                if (!data.priceType.HasValue)
                {
                    MessageBox.Show("Invalid price type");
                    return;
                }
                string json = JsonConvert.SerializeObject(data);
                // The same post and timeout argument are used by every request in this class;
                // success is recognised only by Status equal to "success".
                var result = DataRequest.Post<int?>("/price/addItem", json, 300000);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    //保存成功后
                    LoadPriceItem();
                    // After a save the item list is reloaded and the form is re-read from Row, so
                    // the fields match what the view now has selected.
                    PriceItemSelectionChanged();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + ' ' + result.Message);
                }
            }
            else
            {
                // Update path. Unlike the add path, no field is required and nulls are sent as
                // they are, with no 0 defaults.
                var data = new
                {
                    id = this.PriceItemId,
                    priceId = this.PriceId,
                    areaId = this.AreaId,
                    cargoType = this.CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    price = PriceValue,
                    priceType = this.PriceType,
                    unitWeight = UnitWeight,
                    unitPrice = UnitPrice,
                    remark = ""
                };
                string json = JsonConvert.SerializeObject(data);
                var result = DataRequest.Post<int?>("/price/updateItem", json, 300000);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    //保存成功后
                    LoadPriceItem();
                    PriceItemSelectionChanged();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + ' ' + result.Message);
                }
            }
        }

        /// <summary>
        /// Returns the form to add mode: IsAdd becomes visible and IsModify collapsed through the
        /// index setter.
        /// </summary>
        public void Clear()
        {
            PriceItemSelectedIndex = -1;
        }

        /// <summary>
        /// Opens the edit dialog with a null Id, which the dialog's view model receives before it
        /// is shown. The list is reloaded, with no name filter, only when the dialog returns true.
        /// </summary>
        public void Create()
        {
            var win = new PriceListEditWindow();
            var viewModel = win.DataContext as LineSetting.ViewModels.PriceListEditViewModel;
            viewModel.Id = null;
            bool? result = win.ShowDialog();
            if (result == true)
            {
                Query("");
            }
        }

        /// <summary>
        /// Needs a selected list. It passes the current PriceId into the edit dialog and reloads
        /// the unfiltered list however the dialog is closed.
        /// </summary>
        public void Modify()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            var win = new PriceListEditWindow();
            var viewModel = win.DataContext as LineSetting.ViewModels.PriceListEditViewModel;
            viewModel.Id = this.PriceId;
            win.ShowDialog();
            Query("");
        }
        /// <summary>
        /// Asks the server to copy the selected price list; type 1 matches the t.type = 1 filter of
        /// the list query, so the copy appears after the reload.
        /// </summary>
        public void Copy()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.SelectedItemRequired"));
                return;
            }
            var data = new
            {
                priceId = PriceId,
                type = 1
            };
            string json = JsonConvert.SerializeObject(data);
            var result = DataRequest.Post<int?>("/price/copy", json, 300000);
            if (result.Status == "success")
            {
                Toast.Show(Language.Get("Lang.DoSuccess"));
                Query("");
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.DoFailed") + ' ' + result.Message);
            }
        }
        /// <summary>
        /// Opens area settings for the selected list, then calls PriceSelected so Area shows any
        /// changes made in the dialog.
        /// </summary>
        public void AreaSetting()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }
            var win = new PriceListAreaSettingWindow();
            var viewModel = win.DataContext as PriceListAreaSettingViewModel;
            viewModel.Id = PriceId.Value;
            win.ShowDialog();
            PriceSelected();
        }

        /// <summary>
        /// Deletes the selected price list after an OK/Cancel confirmation. The body is sent as a
        /// JSON array holding one {"id": n} object.
        /// </summary>
        public void PriceDelete()
        {
            try
            {
                var items = new List<object>();
                var item = new Dictionary<string, long>();
                // With PriceId null, ToString gives an empty string, long.Parse throws, and the
                // catch below shows the exception message before any dialog opens.
                item.Add("id", long.Parse(PriceId.ToString()));
                items.Add(item);
                string param = JsonConvert.SerializeObject(items);
                MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Permission.R_Price"), Language.Get("Lang.Title.Alert"),
                    MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    var delResult = DataRequest.Post<int?>("/price/delete", param, 300000);
                    if (delResult.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        // On success the matching rows are removed from the Price table on the
                        // client instead of querying again, so the grid keeps its current filter.
                        var list = Price.AsEnumerable().Where(i => Converter.Convert<int?>(i["ID"]) == PriceId).ToList();
                        foreach (var i in list)
                        {
                            Price.Rows.Remove(i);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + ' ' + delResult.Message);
                    }
                }
                else
                {
                    return;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Deletes the selected price item at once, with no confirmation, using the same
        /// one-element id array format as the list delete.
        /// </summary>
        public void PriceItemsDelete()
        {
            try
            {
                if (Row == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var items = new List<object>();
                var item = new Dictionary<string, long>();
                item.Add("id", Converter.Convert<long>(Row["ID"]));
                items.Add(item);
                string param = JsonConvert.SerializeObject(items);

                var delResult = DataRequest.Post<int?>("/price/deleteItem", param, 300000);
                if (delResult.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                    // PriceId, AreaId and CargoType are taken from the deleted row before
                    // reloading, so LoadPriceItem lists the same area and cargo type the row
                    // belonged to.
                    PriceId = Converter.Convert<int?>(Row["PRICE_ID"]);
                    AreaId = Converter.Convert<int?>(Row["AREA_ID"]);
                    CargoType = Converter.Convert<int?>(Row["CARGO_TYPE"]);
                    LoadPriceItem();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + ' ' + delResult.Message);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Imports price items from an Excel file into the selected list and cargo type. AreaId is
        /// not needed, because each sheet row carries its own area in the AREA_ID column.
        /// </summary>
        public void Import(string type)
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }
            if (!CargoType.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
                return;
            }
            var openDialog = new OpenFileDialog();
            openDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openDialog.ShowDialog() == true)
            {
                // Maps the localized header texts in the sheet to the column names read below. The
                // "IsSelected" entry maps to itself.
                var import = new Dictionary<string, string>();
                import.Add("IsSelected", "IsSelected");
                import.Add(Language.Get("Lang.WeightBegin"), "BEGIN_WEIGHT");
                import.Add(Language.Get("Lang.WeightEnd"), "END_WEIGHT");
                import.Add(Language.Get("Lang.Price"), "PRICE");
                import.Add(Language.Get("Lang.Types"), "PRICE_TYPE");
                import.Add(Language.Get("Lang.UnitWeight"), "UNIT_WEIGHT");
                import.Add(Language.Get("Lang.UnitPrice"), "UNIT_PRICE");
                import.Add(Language.Get("Lang.Partition"), "AREA_ID");
                DataTable dt = new DataTable();
                // The third argument to ExcelToTable is "Area" when the command parameter is
                // "ImportMore" and empty otherwise.
                if (type == "ImportMore")
                {
                    dt = Primary.Utils.ExcelHelper.ExcelToTable(openDialog.FileName, import, "Area");//多区间导入
                }
                else
                {
                    dt = Primary.Utils.ExcelHelper.ExcelToTable(openDialog.FileName, import, "");//默认所有区间都相同
                }

                // Each row writes the PriceType property rather than a local value. After the
                // loop, the form shows the type of the last row. The four type labels in the cells
                // map to 0, 1, 2 and 3 in the order listed. A blank cell keeps the type above it;
                // any other label stops the import before anything is sent.
                var list = new List<object>();
                foreach (DataRow row in dt.Rows)
                {
                    // The as cast gives null for DBNull or any non-string cell, so such a cell is
                    // handled like a blank one and keeps the type of the row above.
                    var priceType = row["PRICE_TYPE"] as string;
                    switch (priceType)
                    {
                        case "速查":
                            PriceType = 0;
                            break;
                        case "总乘":
                            PriceType = 1;
                            break;
                        case "递增":
                            PriceType = 2;
                            break;
                        case "直乘":
                            PriceType = 3;
                            break;
                        default:
                            if (string.IsNullOrWhiteSpace(priceType))
                                break;
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", "Lang.Types"));
                            // Returning here discards every row parsed so far; nothing has been
                            // posted yet.
                            return;
                    }
                    // Price list and cargo type come from the screen, while area, weights and
                    // prices come from the row. Empty cells are sent as null.
                    var data = new
                    {
                        priceId = PriceId,
                        areaId = Converter.Convert<decimal?>(row["AREA_ID"]),
                        cargoType = CargoType,
                        beginWeight = Converter.Convert<decimal?>(row["BEGIN_WEIGHT"]),
                        endWeight = Converter.Convert<decimal?>(row["END_WEIGHT"]),
                        price = Converter.Convert<decimal?>(row["PRICE"]),
                        priceType = PriceType,
                        unitWeight = Converter.Convert<decimal?>(row["UNIT_WEIGHT"]),
                        unitPrice = Converter.Convert<decimal?>(row["UNIT_PRICE"]),
                        remark = ""
                    };
                    list.Add(data);
                }
                // The confirmation appears only after the whole sheet has parsed; Cancel drops the
                // parsed rows without posting.
                MessageBoxResult result = MessageBox.Show(Language.Get("Lang.ConfirmExportAll"), Language.Get("Lang.Title.Alert"),
                    MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    string json = JsonConvert.SerializeObject(list);
                    // All rows go in one batch request, so the server receives either the full
                    // sheet or nothing from this import.
                    var addResult = DataRequest.Post<int?>("/price/addBatchItem", json, 300000);
                    if (addResult.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        //保存成功后
                        LoadPriceItem();
                        PriceItemSelectionChanged();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + ' ' + addResult.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the template picker. On OK it takes the chosen file name from the dialog's view
        /// model and hands ExportUtils the name to save under and the source file path.
        /// </summary>
        public void DownloadTemplate()
        {
            var win = new PriceTemplateWindow();
            win.ShowDialog();
            if (win.DialogResult == true)
            {
                var viewModel = win.DataContext as LineSetting.ViewModels.LC.PriceTemplateViewModel;
                //设置文件名  
                var fileName = viewModel.PriceTemplate;
                string saveFileName = string.Format("{0}", fileName);
                // The source path is built from the process's current directory plus an
                // ExcelTemplate folder, so it depends on the working directory at run time.
                string webFilePath = Directory.GetCurrentDirectory() + string.Format("\\{0}{1}", "ExcelTemplate\\", fileName);
                ExportUtils.DownloadTemplate(saveFileName, webFilePath);
            }
        }
        /// <summary>
        /// Reloads the list with an empty term, which drops any name filter that was in use.
        /// </summary>
        public void Refresh()
        {
            Query("");
        }
    }
}
