/*
 * Backs a WPF detail window for one overseas-warehouse order. It loads the order header, packing
 * lists, pre-declared packing lists, packages, tracking items, fees, logs and attachments by
 * sending SQL text through DataRequest, and it exposes them as change-notifying properties and
 * DataTables. Query is the entry point: it fills the header from one joined row, then a
 * BackgroundWorker loads the pre-order amount and the log, and on completion fetches the SKUs of
 * each pre-box. Tab switches go through SelectedItem to SelectTabControl, which queries the data
 * for the chosen tab by comparing localized header text. Radio pairs and checkbox lists are turned
 * into stored codes by the Conver/UnConver helpers, and nomalData runs the UnConver steps before
 * it serializes the order to JSON for the add or update endpoints.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Core.Proxy;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Views.WIN;
using Export;

namespace Primary.ViewModels.service
{
    class OverseasWarehouseOrderDetailWindowViewModel : NotificationObject
    {
        #region 页面变量
        /// <summary>
        /// Fee rows of this order from T_ORDER_FEE, filled by QueryOrderFeeInfo. The query also
        /// adds an IsSelected column and an IS_UPDATE_PUBLISHED_FEE column, which is created with
        /// the value 0.
        /// </summary>
        private DataTable _data;

        public DataTable Data
        {
            get { return _data; }
            set
            {
                this._data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// Order total for the fee tab. QueryOrderFeeInfo reads it from TOTAL_AMOUNT and treats a
        /// null value as "0" before converting it.
        /// </summary>
        private decimal? _amount;

        public decimal? Amount
        {
            get { return _amount; }
            set
            {
                this._amount = value;
                this.RaisePropertyChanged("Amount");
            }
        }
        /// <summary>
        /// Raw order row returned by QueryOrderFeeInfo. Its keys are the SQL column aliases such as
        /// TOTAL_AMOUNT, DES and goods_names.
        /// </summary>
        public Dictionary<string, object> _dic;

        public Dictionary<string, object> Dic
        {
            get { return _dic; }
            set
            {
                this._dic = value;
                this.RaisePropertyChanged("Dic");
            }
        }
        private decimal? _packageTotalWeight;

        public decimal? PackageTotalWeight
        {
            get { return _packageTotalWeight; }
            set
            {
                this._packageTotalWeight = value;
                this.RaisePropertyChanged("PackageTotalWeight");
            }
        }
        /// <summary>
        /// Declared value of the pre-packing list. QueryPreOrderTotalAmout sets it to the sum of
        /// QUANTITY times VALUE over T_CARGO_PRE rows, after formatting that sum to two decimals.
        /// </summary>
        private decimal? _preOrderAmount;

        public decimal? PreOrderAmount
        {
            get { return _preOrderAmount; }
            set
            {
                this._preOrderAmount = value;
                this.RaisePropertyChanged("PreOrderAmount");
            }
        }
        /// <summary>
        /// Chargeable scale weight. Query loads it from SCALE_WEIGHT and uses the current Weight1
        /// when that column is null. packgeData later overwrites it with the billing weight of the
        /// package total row.
        /// </summary>
        private decimal? _scaleWeight;

        public decimal? ScaleWeight
        {
            get { return _scaleWeight; }
            set
            {
                this._scaleWeight = value;
                this.RaisePropertyChanged("ScaleWeight");
            }
        }
        /// <summary>
        /// Loaded from VOLUMETRIC_WEIGHT in Query. No code in this class derives it from
        /// dimensions.
        /// </summary>
        private decimal? _volumetricWeight;

        public decimal? VolumetricWeight
        {
            get { return _volumetricWeight; }
            set
            {
                this._volumetricWeight = value;
                this.RaisePropertyChanged("VolumetricWeight");
            }
        }
        /// <summary>
        /// Divisor used for volumetric weight. Both the constructor and Query default it to 100,
        /// and Query keeps that default when VOLUMETRIC_WEIGHT_RATIO is null.
        /// </summary>
        private decimal? _volumetricWeightRatio;

        public decimal? VolumetricWeightRatio
        {
            get { return _volumetricWeightRatio; }
            set
            {
                this._volumetricWeightRatio = value;
                this.RaisePropertyChanged("VolumetricWeightRatio");
            }
        }
        /// <summary>
        /// Loaded from VOLUMETRIC_WEIGHT_TYPE and shown in the window. nomalData does not send it
        /// back.
        /// </summary>
        private int? _volumetricWeightType;

        public int? VolumetricWeightType
        {
            get { return _volumetricWeightType; }
            set
            {
                this._volumetricWeightType = value;
                this.RaisePropertyChanged("VolumetricWeightType");
            }
        }
        /// <summary>
        /// Loaded from VOLUMETRIC_WEIGHT_MODE in Query and not sent back by nomalData.
        /// </summary>
        private int? _volumetricWeightMode;

        public int? VolumetricWeightMode
        {
            get { return _volumetricWeightMode; }
            set
            {
                this._volumetricWeightMode = value;
                this.RaisePropertyChanged("VolumetricWeightMode");
            }
        }
        /// <summary>
        /// Free text from VOLUMETRIC_WEIGHT_DESCRIPTION. Query turns null into an empty string, and
        /// nomalData posts it as volumetricWeightDescription.
        /// </summary>
        private string _volumetricWeightDescription;

        public string VolumetricWeightDescription
        {
            get { return _volumetricWeightDescription; }
            set
            {
                this._volumetricWeightDescription = value;
                this.RaisePropertyChanged("VolumetricWeightDescription");
            }
        }
        /// <summary>
        /// Visibility string for restricted fields. The constructor sets it to VISIBLE and
        /// collapses it when the user holds the No_RestrictedField permission.
        /// </summary>
        private string _noDisplayRestrictedField;

        public string NoDisplayRestrictedField
        {
            get { return _noDisplayRestrictedField; }
            set
            {
                this._noDisplayRestrictedField = value;
                this.RaisePropertyChanged("NoDisplayRestrictedField");
            }
        }

        /// <summary>
        /// Colour string for the memo tab header. It starts black and CheckMemoIsEmpty changes it
        /// to "Red" once any of Memo1 to Memo5 has text.
        /// </summary>
        private string _memoInfoTitleForeground;

        public string MemoInfoTitleForeground
        {
            get { return _memoInfoTitleForeground; }
            set
            {
                this._memoInfoTitleForeground = value;
                this.RaisePropertyChanged("MemoInfoTitleForeground");
            }
        }
        /// <summary>
        /// Memo tab header text. CheckMemoIsEmpty appends " +N", where N is the number of non-blank
        /// memo fields.
        /// </summary>
        private string _memoInfoTitle;

        public string MemoInfoTitle
        {
            get { return _memoInfoTitle; }
            set
            {
                this._memoInfoTitle = value;
                this.RaisePropertyChanged("MemoInfoTitle");
            }
        }
        /// <summary>
        /// Colour of the attachment tab header. QueryEnclosureList changes it to "Red" when the
        /// order has any attachments.
        /// </summary>
        private string _enclosureTitleForeground;

        public string EnclosureTitleForeground
        {
            get { return _enclosureTitleForeground; }
            set
            {
                this._enclosureTitleForeground = value;
                this.RaisePropertyChanged("EnclosureTitleForeground");
            }
        }
        /// <summary>
        /// Attachment tab header text. SelectTabControl compares the clicked header with the
        /// current value of this property, not with a fixed resource string. The header must
        /// therefore show exactly this text, including the " +N" count that QueryEnclosureList
        /// appends.
        /// </summary>
        private string _enclosureTitle;

        public string EnclosureTitle
        {
            get { return _enclosureTitle; }
            set
            {
                this._enclosureTitle = value;
                this.RaisePropertyChanged("EnclosureTitle");
            }
        }
        /// <summary>
        /// Visibility string for the order-tracking command, despite the name. It becomes VISIBLE
        /// only when the user holds the AddTracking permission.
        /// </summary>
        private string _isHiddenOrderTrackCommand;

        public string IsHiddenOrderTrackCommand
        {
            get { return _isHiddenOrderTrackCommand; }
            set
            {
                this._isHiddenOrderTrackCommand = value;
                this.RaisePropertyChanged("IsHiddenOrderTrackCommand");
            }
        }
        /// <summary>
        /// Product channels available for the current destination. DesSelectionChanged rebuilds the
        /// list, and the constructor starts it empty.
        /// </summary>
        private ObservableCollection<ProductModel> _expressModels;

        public ObservableCollection<ProductModel> ExpressModels
        {
            get { return _expressModels; }
            set
            {
                this._expressModels = value;
                this.RaisePropertyChanged("ExpressModels");
            }
        }
        /// <summary>
        /// Mode marker. Query sets it to 1 when Id is null (adding a new order) and to 2 when an
        /// existing order is loaded.
        /// </summary>
        private int? _isUpdate;

        public int? IsUpdate
        {
            get { return _isUpdate; }
            set
            {
                this._isUpdate = value;
                this.RaisePropertyChanged("IsUpdate");
            }
        }
        /// <summary>
        /// First option of the pick-up radio pair. Query makes exactly one of IsPickUp1 and
        /// IsPickUp2 true from IS_PICK_UP, and nomalData sends isPickUp as 1 only when this one is
        /// true.
        /// </summary>
        private bool? _isPickUp1;

        public bool? IsPickUp1
        {
            get { return _isPickUp1; }
            set
            {
                this._isPickUp1 = value;
                this.RaisePropertyChanged("IsPickUp1");
            }
        }
        /// <summary>
        /// Second option of the pick-up pair. It is true when IS_PICK_UP is anything other than 1,
        /// including null, which Query turns into 0.
        /// </summary>
        private bool? _isPickUp2;

        public bool? IsPickUp2
        {
            get { return _isPickUp2; }
            set
            {
                this._isPickUp2 = value;
                this.RaisePropertyChanged("IsPickUp2");
            }
        }

        /// <summary>
        /// First option of the insurance radio pair. It is set when IS_INSURED equals 1, and
        /// nomalData maps it back to isInsured 1, otherwise 0.
        /// </summary>
        private bool? _buyInsurance1;

        public bool? BuyInsurance1
        {
            get { return _buyInsurance1; }
            set
            {
                this._buyInsurance1 = value;
                this.RaisePropertyChanged("BuyInsurance1");
            }
        }
        /// <summary>
        /// Second option of the insurance pair. Query sets it whenever IS_INSURED is null or not 1.
        /// </summary>
        private bool? _buyInsurance2;

        public bool? BuyInsurance2
        {
            get { return _buyInsurance2; }
            set
            {
                this._buyInsurance2 = value;
                this.RaisePropertyChanged("BuyInsurance2");
            }
        }
        /// <summary>
        /// Selected client. Query sets it from CLIENT_ID, and the Client dialog sets it from the
        /// chosen row. Add refuses to save while it is null.
        /// </summary>
        private int? _clientId;

        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                this._clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }
        /// <summary>
        /// Client name shown beside ClientId. It comes from the CLIENT_NAME join in Query or from
        /// the selection dialog.
        /// </summary>
        private string _clientName;

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                this._clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// Loaded from DEPARTURE, the same column that fills StartStation. Only StartStation is
        /// posted back as departure.
        /// </summary>
        private string _site;

        public string Site
        {
            get { return _site; }
            set
            {
                this._site = value;
                this.RaisePropertyChanged("Site");
            }
        }

        private string _beforeBoxNum;

        public string BeforeBoxNum
        {
            get { return _beforeBoxNum; }
            set
            {
                this._beforeBoxNum = value;
                this.RaisePropertyChanged("BeforeBoxNum");
            }
        }

        /// <summary>
        /// Box number whose SKU table was last stored in SkuPreMap by saveOldSkuItems2. It is read
        /// from the BOX_NUM column of the first SKU row.
        /// </summary>
        private string _beforePreBoxNum;

        public string BeforePreBoxNum
        {
            get { return _beforePreBoxNum; }
            set
            {
                this._beforePreBoxNum = value;
                this.RaisePropertyChanged("BeforePreBoxNum");
            }
        }

        /// <summary>
        /// Order key. A null value means a new order: Query switches to add mode, and the query
        /// helpers substitute 0 so that no rows match.
        /// </summary>
        private long? _id;

        public long? Id
        {
            get { return _id; }
            set
            {
                this._id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// Loaded from the order's CREATE_DATE. UpdateDate1 replaces it with the current time.
        /// </summary>
        private DateTime? _checkInBeginDate;

        public DateTime? CheckInBeginDate
        {
            get { return _checkInBeginDate; }
            set
            {
                this._checkInBeginDate = value;
                this.RaisePropertyChanged("CheckInBeginDate");
            }
        }

        /// <summary>
        /// Waybill number loaded from WAYBILL_NUM. WaybillNumlick can request a new one from the
        /// server when editing is enabled.
        /// </summary>
        private string _waybillNumber;

        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set { this._waybillNumber = value; this.RaisePropertyChanged("WaybillNumber"); }
        }
        /// <summary>
        /// FBA number loaded from FBA_NUM. Null becomes an empty string, and the value is posted as
        /// fbaNum.
        /// </summary>
        private string _fbaNum;

        public string FbaNum
        {
            get { return _fbaNum; }
            set
            {
                this._fbaNum = value;
                this.RaisePropertyChanged("FbaNum");
            }
        }

        /// <summary>
        /// Warehouse code typed or chosen by the user. SelectWarehousingCode filters the warehouse
        /// list with it, and WarehouseSelectionChanged looks it up in WarehouseDic to fill the
        /// consignee fields.
        /// </summary>
        private string _fbaWarehousingCode;

        public string FbaWarehousingCode
        {
            get { return _fbaWarehousingCode; }
            set
            {
                this._fbaWarehousingCode = value;
                this.RaisePropertyChanged("FbaWarehousingCode");
            }
        }
        /// <summary>
        /// Lookup from warehouse code to Warehouse object. Both warehouse queries rebuild it;
        /// entries with an empty code are left out, and a repeated code keeps the last row read.
        /// </summary>
        private Dictionary<string, object> _warehouseDic;

        public Dictionary<string, object> WarehouseDic
        {
            get { return _warehouseDic; }
            set
            {
                this._warehouseDic = value;
                this.RaisePropertyChanged("_warehouseDic");
            }
        }
        /// <summary>
        /// Channel code stored as EXPRESS_MODEL_CODE and posted as productChannelCode. It should
        /// match one of ExpressModels for the combo box to show it.
        /// </summary>
        private string _productChannelCode;

        public string ProductChannelCode
        {
            get { return _productChannelCode; }
            set
            {
                this._productChannelCode = value;
                this.RaisePropertyChanged("ProductChannelCode");
            }
        }

        /// <summary>
        /// Customer reference from REFER_NUM. Query turns null into an empty string.
        /// </summary>
        private string _referenceNo;

        public string ReferenceNo
        {
            get { return _referenceNo; }
            set
            {
                this._referenceNo = value;
                this.RaisePropertyChanged("ReferenceNo");
            }
        }

        /// <summary>
        /// Storage date from STORAGE_DATE. nomalData adds storageDate as yyyy-MM-dd only when a
        /// value is set and leaves the key out otherwise. UpdateDate2 sets it to now.
        /// </summary>
        private DateTime? _checkInDate;

        public DateTime? CheckInDate
        {
            get { return _checkInDate; }
            set
            {
                this._checkInDate = value;
                this.RaisePropertyChanged("CheckInDate");
            }
        }
        /// <summary>
        /// Outbound date from OUT_DATE. It is posted as outDate in yyyy-MM-dd format, and the key
        /// is omitted when null.
        /// </summary>
        private DateTime? _outDate;

        public DateTime? OutDate
        {
            get { return _outDate; }
            set
            {
                this._outDate = value;
                this.RaisePropertyChanged("OutDate");
            }
        }

        /// <summary>
        /// Departure station from DEPARTURE, posted back as departure by nomalData.
        /// </summary>
        private string _startStation;

        public string StartStation
        {
            get { return _startStation; }
            set
            {
                this._startStation = value;
                this.RaisePropertyChanged("StartStation");
            }
        }

        /// <summary>
        /// Order STATUS code as loaded by Query. This class only displays it.
        /// </summary>
        private int? _orderStatus;

        public int? OrderStatus
        {
            get { return _orderStatus; }
            set
            {
                this._orderStatus = value;
                this.RaisePropertyChanged("OrderStatus");
            }
        }

        /// <summary>
        /// The properties ending in 1 hold actual measured values and those ending in 2 hold
        /// declared values. For example, Query puts ACTUAL_PIECES here and PIECES into Pieces2.
        /// </summary>
        private int? _pieces1;
        public int? Pieces1
        {
            get { return _pieces1; }
            set
            {
                this._pieces1 = value;
                this.RaisePropertyChanged("Pieces1");
            }
        }
        /// <summary>
        /// Declared piece count from PIECES. Add requires it to be non-null, and nomalData posts it
        /// as pieces.
        /// </summary>
        private int? _pieces2;
        public int? Pieces2
        {
            get { return _pieces2; }
            set
            {
                this._pieces2 = value;
                this.RaisePropertyChanged("Pieces2");
            }
        }
        /// <summary>
        /// Actual weight from ACTUAL_WEIGHT, posted as actualWeight.
        /// </summary>
        private decimal? _weight1;
        public decimal? Weight1
        {
            get { return _weight1; }
            set
            {
                this._weight1 = value;
                this.RaisePropertyChanged("Weight1");
            }
        }
        /// <summary>
        /// Declared weight from WEIGHT, posted as weight.
        /// </summary>
        private decimal? _weight2;
        public decimal? Weight2
        {
            get { return _weight2; }
            set
            {
                this._weight2 = value;
                this.RaisePropertyChanged("Weight2");
            }
        }

        /// <summary>
        /// Actual volume from ACTUAL_VOLUME. packgeData overwrites it with the summed package
        /// VOLUME when the order has packages.
        /// </summary>
        private decimal? _realOrderVolume;
        public decimal? RealOrderVolume
        {
            get { return _realOrderVolume; }
            set
            {
                this._realOrderVolume = value;
                this.RaisePropertyChanged("RealOrderVolume");
            }
        }

        /// <summary>
        /// Actual dimensions from ACTUAL_LENGTH, ACTUAL_WIDTH and ACTUAL_HEIGHT, posted as
        /// actualLength, actualWidth and actualHeight.
        /// </summary>
        private decimal? _length1;
        public decimal? Length1
        {
            get { return _length1; }
            set
            {
                this._length1 = value;
                this.RaisePropertyChanged("Length1");
            }
        }
        private decimal? _width1;
        public decimal? Width1
        {
            get { return _width1; }
            set
            {
                this._width1 = value;
                this.RaisePropertyChanged("Width1");
            }
        }
        private decimal? _height1;
        public decimal? Height1
        {
            get { return _height1; }
            set
            {
                this._height1 = value;
                this.RaisePropertyChanged("Height1");
            }
        }

        /// <summary>
        /// Declared volume, posted as volume by nomalData. Query does not load it.
        /// </summary>
        private decimal? _preOrderVolume;
        public decimal? PreOrderVolume
        {
            get { return _preOrderVolume; }
            set
            {
                this._preOrderVolume = value;
                this.RaisePropertyChanged("PreOrderVolume");
            }
        }

        /// <summary>
        /// Declared dimensions from LENGTH, WIDTH and HEIGHT. Query loads them but nomalData does
        /// not post them.
        /// </summary>
        private decimal? _length2;
        public decimal? Length2
        {
            get { return _length2; }
            set
            {
                this._length2 = value;
                this.RaisePropertyChanged("Length2");
            }
        }
        private decimal? _width2;
        public decimal? Width2
        {
            get { return _width2; }
            set
            {
                this._width2 = value;
                this.RaisePropertyChanged("Width2");
            }
        }
        private decimal? _height2;
        public decimal? Height2
        {
            get { return _height2; }
            set
            {
                this._height2 = value;
                this.RaisePropertyChanged("Height2");
            }
        }

        /// <summary>
        /// Full warehouse list for the current destination. SelectWarehousingCode filters from it
        /// on each keystroke, so the filtered WarehousingList can shrink and grow again without
        /// another query.
        /// </summary>
        private ObservableCollection<Warehouse> _saveDataWarehouse;

        public ObservableCollection<Warehouse> SaveDataWarehouse
        {
            get { return _saveDataWarehouse; }
            set
            {
                this._saveDataWarehouse = value;
                this.RaisePropertyChanged("SaveDataWarehouse");
            }
        }
        /// <summary>
        /// Warehouse list bound to the drop-down. It is either the full SaveDataWarehouse
        /// collection or a filtered copy of it.
        /// </summary>
        private ObservableCollection<Warehouse> _warehousingList;

        public ObservableCollection<Warehouse> WarehousingList
        {
            get { return _warehousingList; }
            set
            {
                this._warehousingList = value;
                this.RaisePropertyChanged("WarehousingList");
            }
        }

        /// <summary>
        /// Removes the packing-list rows marked IsSelected by posting them with status 0
        /// (RemoveSelectedItem).
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        /// <summary>
        /// Removes the package rows marked IsSelected by posting them with status 0
        /// (RemovePackage).
        /// </summary>
        public DelegateCommand RemovePackageCommand { get; private set; }

        public DelegateCommand<System.Windows.Controls.TabControl> SelectTabControlCommand { get; private set; }

        public DelegateCommand CalculatedBillingWeightCommand { get; private set; }

        /// <summary>
        /// Goods-type checkbox options from EnumProvider. The IsSelected flags are converted to and
        /// from the GoodsType bit sum.
        /// </summary>
        private ObservableCollection<GoodType> _goodsTypeList;

        public ObservableCollection<GoodType> GoodsTypeList
        {
            get { return _goodsTypeList; }
            set
            {
                this._goodsTypeList = value;
                this.RaisePropertyChanged("GoodsTypeList");
            }
        }
        /// <summary>
        /// Sum of the codes of the selected goods types, stored as ITEM_TYPE. ConverGoodsType
        /// splits it back into checkbox selections.
        /// </summary>
        private int? _goodsType;

        public int? GoodsType
        {
            get { return _goodsType; }
            set
            {
                this._goodsType = value;
                this.RaisePropertyChanged("GoodsType");
            }
        }
        /// <summary>
        /// Special-product checkbox options from EnumProvider. They are mapped to SpecialProducts
        /// the same way goods types are.
        /// </summary>
        private ObservableCollection<SpecialProducts> _specialProductsList;

        public ObservableCollection<SpecialProducts> SpecialProductsList
        {
            get { return _specialProductsList; }
            set
            {
                this._specialProductsList = value;
                this.RaisePropertyChanged("SpecialProductsList");
            }
        }
        /// <summary>
        /// Sum of the codes of the selected special products, stored as SPECIAL_GOODS.
        /// </summary>
        private int? _specialProducts;

        public int? SpecialProducts
        {
            get { return _specialProducts; }
            set
            {
                this._specialProducts = value;
                this.RaisePropertyChanged("SpecialProducts");
            }
        }

        /// <summary>
        /// Tax flag posted as isTax. ConverIsIncludeTax reads it, and UnConverIsIncludeTax or the
        /// radio getters write it.
        /// </summary>
        private int? _isIncludeTax;

        public int? IsIncludeTax
        {
            get { return _isIncludeTax; }
            set
            {
                this._isIncludeTax = value;
                this.RaisePropertyChanged("IsIncludeTax");
            }
        }

        /// <summary>
        /// First tax radio. Reading it while true sets IsIncludeTax to 1, selects the DDP clause,
        /// disables the DDU option and enables DDP. These side effects run whenever the binding
        /// reads the property after a change notification.
        /// </summary>
        private bool _isIncludeTax1;

        public bool IsIncludeTax1
        {
            get
            {
                if (_isIncludeTax1)
                {
                    this.IsIncludeTax = 1;
                    this.DeliveryClause1 = true;
                    this.DeliveryClause2IsEnabled = false;
                    this.DeliveryClause1IsEnabled = true;
                }
                return _isIncludeTax1;
            }
            set
            {
                this._isIncludeTax1 = value;
                this.RaisePropertyChanged("IsIncludeTax1");
            }
        }
        /// <summary>
        /// Second tax radio. Reading it while true sets IsIncludeTax to 2, selects DDU and enables
        /// both clause options.
        /// </summary>
        private bool _isIncludeTax2;

        public bool IsIncludeTax2
        {
            get
            {
                if (_isIncludeTax2)
                {
                    this.IsIncludeTax = 2;
                    this.DeliveryClause2 = true;
                    this.DeliveryClause2IsEnabled = true;
                    this.DeliveryClause1IsEnabled = true;
                }
                return _isIncludeTax2;
            }
            set
            {
                this._isIncludeTax2 = value;
                this.RaisePropertyChanged("IsIncludeTax2");
            }
        }

        /// <summary>
        /// Delivery terms stored as TERMS. The radio getters below set it to "DDP" or "DDU", and
        /// ConverDeliveryClause maps it back onto the radios.
        /// </summary>
        private string _deliveryClause;

        public string DeliveryClause
        {
            get { return _deliveryClause; }
            set
            {
                this._deliveryClause = value;
                this.RaisePropertyChanged("DeliveryClause");
            }
        }

        /// <summary>
        /// DDP radio. Its getter writes "DDP" into DeliveryClause whenever it is read while true.
        /// </summary>
        private bool _deliveryClause1;

        public bool DeliveryClause1
        {
            get {
                if (_deliveryClause1)
                {
                    this.DeliveryClause = "DDP";
                }
                return _deliveryClause1;
            }
            set
            {
                this._deliveryClause1 = value;
                this.RaisePropertyChanged("DeliveryClause1");
            }
        }

        /// <summary>
        /// DDU radio. Its getter writes "DDU" into DeliveryClause whenever it is read while true.
        /// </summary>
        private bool _deliveryClause2;

        public bool DeliveryClause2
        {
            get {
                if (_deliveryClause2)
                {
                    this.DeliveryClause = "DDU";
                }
                return _deliveryClause2;
            }
            set
            {
                this._deliveryClause2 = value;
                this.RaisePropertyChanged("DeliveryClause2");
            }
        }

        /// <summary>
        /// Enabled by default. Only the IsIncludeTax getters change it.
        /// </summary>
        private bool _deliveryClause1IsEnabled = true;

        public bool DeliveryClause1IsEnabled
        {
            get { return _deliveryClause1IsEnabled; }
            set
            {
                this._deliveryClause1IsEnabled = value;
                this.RaisePropertyChanged("DeliveryClause1IsEnabled");
            }
        }

        /// <summary>
        /// Starts as false, so the DDU option stays disabled until the second tax radio is read as
        /// true.
        /// </summary>
        private bool _deliveryClause2IsEnabled;

        public bool DeliveryClause2IsEnabled
        {
            get { return _deliveryClause2IsEnabled; }
            set
            {
                this._deliveryClause2IsEnabled = value;
                this.RaisePropertyChanged("DeliveryClause2IsEnabled");
            }
        }
        private int? _isInsured;

        public int? IsInsured
        {
            get { return _isInsured; }
            set
            {
                this._isInsured = value;
                this.RaisePropertyChanged("IsInsured");
            }
        }
        /// <summary>
        /// Customs flag posted as isCustoms. Add refuses to save while it is null.
        /// ConverIsDeclareCustoms maps it onto the radio pair.
        /// </summary>
        private int? _isDeclareCustoms;

        public int? IsDeclareCustoms
        {
            get { return _isDeclareCustoms; }
            set
            {
                this._isDeclareCustoms = value;
                this.RaisePropertyChanged("IsDeclareCustoms");
            }
        }

        /// <summary>
        /// Customs declaration number. The IsDeclareCustoms1 getter clears it whenever that radio
        /// reads as false.
        /// </summary>
        private string _customsNumber;

        public string CustomsNumber
        {
            get { return _customsNumber; }
            set
            {
                this._customsNumber = value;
                this.RaisePropertyChanged("CustomsNumber");
            }
        }
        /// <summary>
        /// Visibility string for the customs-number field. It starts "Collapsed" and becomes
        /// "Visible" while IsDeclareCustoms1 is true.
        /// </summary>
        private string _isShowCustomsNumber = "Collapsed";

        public string IsShowCustomsNumber
        {
            get { return _isShowCustomsNumber; }
            set
            {
                this._isShowCustomsNumber = value;
                this.RaisePropertyChanged("IsShowCustomsNumber");
            }
        }

        /// <summary>
        /// Declare-customs radio. Reading it as true sets IsDeclareCustoms to 1 and shows the
        /// number field. Reading it as false clears CustomsNumber and hides the field, so a loaded
        /// number survives only when this radio is selected.
        /// </summary>
        private bool _isDeclareCustoms1;

        public bool IsDeclareCustoms1
        {
            get
            {
                if (_isDeclareCustoms1)
                {
                    this.IsDeclareCustoms = 1;
                    this.IsShowCustomsNumber = "Visible";
                }
                else
                {
                    this.CustomsNumber = "";
                    this.IsShowCustomsNumber = "Collapsed";
                }
                return _isDeclareCustoms1;
            }
            set {
                this._isDeclareCustoms1 = value;
                this.RaisePropertyChanged("IsDeclareCustoms1");
            }
        }

        /// <summary>
        /// Not-declared radio. Reading it as true sets IsDeclareCustoms to 2;
        /// UnConverIsDeclareCustoms later writes 0 for the same choice before saving.
        /// </summary>
        private bool _isDeclareCustoms2;

        public bool IsDeclareCustoms2
        {
            get {
                if (_isDeclareCustoms2)
                {
                    this.IsDeclareCustoms = 2;
                }
                return _isDeclareCustoms2;
            }
            set {
                this._isDeclareCustoms2 = value;
                this.RaisePropertyChanged("IsDeclareCustoms2");
            }
        }

        private string _memo;

        public string Memo
        {
            get { return _memo; }
            set
            {
                this._memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }
        private string _consigneeDes;

        public string ConsigneeDes
        {
            get { return _consigneeDes; }
            set
            {
                this._consigneeDes = value;
                this.RaisePropertyChanged("ConsigneeDes");
            }
        }

        /// <summary>
        /// Destination type. DesTypeSelectionChanged queries Amazon warehouses for 1 and
        /// T_WAREHOUSE for 2, and clears the consignee fields for any other value.
        /// </summary>
        private int? _consigneeDesType;

        public int? ConsigneeDesType
        {
            get { return _consigneeDesType; }
            set
            {
                this._consigneeDesType = value;
                this.RaisePropertyChanged("ConsigneeDesType");
            }
        }

        private string _consigneeCompanyNameOrPerson;

        public string ConsigneeCompanyNameOrPerson
        {
            get { return _consigneeCompanyNameOrPerson; }
            set
            {
                this._consigneeCompanyNameOrPerson = value;
                this.RaisePropertyChanged("ConsigneeCompanyNameOrPerson");
            }
        }
        private string _consigneeProvince;

        public string ConsigneeProvince
        {
            get { return _consigneeProvince; }
            set
            {
                this._consigneeProvince = value;
                this.RaisePropertyChanged("ConsigneeProvince");
            }
        }
        private string _consigneeContactsUser;

        public string ConsigneeContactsUser
        {
            get { return _consigneeContactsUser; }
            set
            {
                this._consigneeContactsUser = value;
                this.RaisePropertyChanged("ConsigneeContactsUser");
            }
        }
        private string _consigneeCity;

        public string ConsigneeCity
        {
            get { return _consigneeCity; }
            set
            {
                this._consigneeCity = value;
                this.RaisePropertyChanged("ConsigneeCity");
            }
        }
        private string _consigneeContactPhone;

        public string ConsigneeContactPhone
        {
            get { return _consigneeContactPhone; }
            set
            {
                this._consigneeContactPhone = value;
                this.RaisePropertyChanged("ConsigneeContactPhone");
            }
        }

        private string _consigneeZipcode;

        public string ConsigneeZipcode
        {
            get { return _consigneeZipcode; }
            set
            {
                this._consigneeZipcode = value;
                this.RaisePropertyChanged("ConsigneeZipcode");
            }
        }

        private string _consigneeAddress;

        public string ConsigneeAddress
        {
            get { return _consigneeAddress; }
            set
            {
                this._consigneeAddress = value;
                this.RaisePropertyChanged("ConsigneeAddress");
            }
        }
        private string _senderName;

        public string SenderName
        {
            get { return _senderName; }
            set
            {
                this._senderName = value;
                this.RaisePropertyChanged("SenderName");
            }
        }
        private string _senderUnit;

        public string SenderUnit
        {
            get { return _senderUnit; }
            set
            {
                this._senderUnit = value;
                this.RaisePropertyChanged("SenderUnit");
            }
        }
        private string _senderEmail;

        public string SenderEmail
        {
            get { return _senderEmail; }
            set
            {
                this._senderEmail = value;
                this.RaisePropertyChanged("SenderEmail");
            }
        }
        private string _senderContactPhone;

        public string SenderContactPhone
        {
            get { return _senderContactPhone; }
            set
            {
                this._senderContactPhone = value;
                this.RaisePropertyChanged("SenderContactPhone");
            }
        }
        private string _senderZipcode;

        public string SenderZipcode
        {
            get { return _senderZipcode; }
            set
            {
                this._senderZipcode = value;
                this.RaisePropertyChanged("SenderZipcode");
            }
        }
        private string _senderAddress;

        public string SenderAddress
        {
            get { return _senderAddress; }
            set
            {
                this._senderAddress = value;
                this.RaisePropertyChanged("SenderAddress");
            }
        }

        /// <summary>
        /// Package rows of the order. When there is at least one package, packgeData appends a
        /// final total row whose CREATE_DATE is "总计". Loops that send or sum data skip that row by
        /// this marker or by stopping before the last index.
        /// </summary>
        private DataTable _packageDataTable;
        public DataTable PackageDataTable
        {
            get { return _packageDataTable; }
            set
            {
                this._packageDataTable = value;
                this.RaisePropertyChanged("PackageDataTable");
            }
        }
        /// <summary>
        /// Detail rows of the currently selected package, copied out of PackageSaveItemTable by the
        /// PackageRow setter.
        /// </summary>
        private DataTable _packageItemTable;
        public DataTable PackageItemTable
        {
            get { return _packageItemTable; }
            set
            {
                this._packageItemTable = value;
                this.RaisePropertyChanged("PackageItemTable");
            }
        }

        /// <summary>
        /// All package detail rows of the order. This table is the source that PackageRow filters
        /// from; it is never bound to the selection directly.
        /// </summary>
        private DataTable _packageSaveItemTable;
        public DataTable PackageSaveItemTable
        {
            get { return _packageSaveItemTable; }
            set
            {
                this._packageSaveItemTable = value;
                this.RaisePropertyChanged("PackageSaveItemTable");
            }
        }
        /// <summary>
        /// Setting a package row rebuilds PackageItemTable from PackageSaveItemTable. For example,
        /// for a row with ID 15 it selects PACKAGE_ID='15', clones the schema and copies the
        /// matching rows. Setting null leaves the previous detail table unchanged.
        /// </summary>
        private DataRowView _packageRow;

        public DataRowView PackageRow
        {
            get { return _packageRow; }
            set
            {
                this._packageRow = value;
                if (_packageRow != null && PackageSaveItemTable != null)
                {
                    // The filter is built as a quoted string, so the DataTable expression compares
                    // PACKAGE_ID with the text of the selected row's ID.
                    string selectStr = string.Format("PACKAGE_ID='{0}'", _packageRow["ID"].ToString());
                    DataRow[] dataRows = PackageSaveItemTable.Select(selectStr);
                    // Clone copies only the columns, which gives an empty table with the same
                    // schema to fill.
                    this.PackageItemTable = PackageSaveItemTable.Clone();
                    foreach (DataRow dataRow in dataRows)
                    {
                        // Rows are added by ItemArray because a DataRow already owned by
                        // PackageSaveItemTable cannot be added to a second table.
                        this.PackageItemTable.Rows.Add(dataRow.ItemArray);
                    }
                }
                this.RaisePropertyChanged("PackageRow");
            }
        }
        /// <summary>
        /// Package totals (WEIGHT, VOLUME, VOLUME_WEIGHT, BILLING_WEIGHT) written by packgeData.
        /// They are the same values as the total row.
        /// </summary>
        private Dictionary<string, object> _packageDic;

        public Dictionary<string, object> PackageDic
        {
            get { return _packageDic; }
            set
            {
                this._packageDic = value;
                this.RaisePropertyChanged("PackageDic");
            }
        }

        private DataRowView _packageItemRow;

        public DataRowView PackageItemRow
        {
            get { return _packageItemRow; }
            set
            {
                this._packageItemRow = value;
                this.RaisePropertyChanged("PackageItemRow");
            }
        }


        /// <summary>
        /// Packing-list rows of the order. The SQL computes VOLUME, VOLUME_WEIGHT and
        /// BILLING_WEIGHT for each row, and queryBoxItem sums them into the Boxs totals.
        /// </summary>
        private DataTable _itemBoxsData;

        public DataTable ItemBoxsData
        {
            get { return _itemBoxsData; }
            set
            {
                this._itemBoxsData = value;
                this.RaisePropertyChanged("ItemBoxsData");
            }
        }

        /// <summary>
        /// SKUs of the selected packing list. The BoxRow setter copies them from ItemSaveSkuData.
        /// </summary>
        private DataTable _itemSkuData;

        public DataTable ItemSkuData
        {
            get { return _itemSkuData; }
            set
            {
                this._itemSkuData = value;
                this.RaisePropertyChanged("ItemSkuData");
            }
        }
        /// <summary>
        /// All cargo rows of the order's packing lists that do not have status 0, ordered by
        /// PACKING_LIST_ID.
        /// </summary>
        private DataTable _itemSaveSkuData;

        public DataTable ItemSaveSkuData
        {
            get { return _itemSaveSkuData; }
            set
            {
                this._itemSaveSkuData = value;
                this.RaisePropertyChanged("ItemSaveSkuData");
            }
        }

        private DataRowView _boxRow;

        /// <summary>
        /// Works like PackageRow. Selecting a box row filters ItemSaveSkuData by packing_list_id
        /// into a fresh clone, ItemSkuData.
        /// </summary>
        public DataRowView BoxRow
        {
            get { return _boxRow; }
            set
            {
                this._boxRow = value;
                if (_boxRow != null && ItemSaveSkuData != null)
                {
                    string selectStr = string.Format("packing_list_id='{0}'", _boxRow["ID"].ToString());
                    DataRow[] dataRows = ItemSaveSkuData.Select(selectStr);
                    this.ItemSkuData = ItemSaveSkuData.Clone();
                    foreach (DataRow dataRow in dataRows)
                    {
                        this.ItemSkuData.Rows.Add(dataRow.ItemArray);
                    }
                }
                this.RaisePropertyChanged("BoxRow");
            }
        }
        private decimal? _orderAmount;

        public decimal? OrderAmount
        {
            get { return _orderAmount; }
            set
            {
                this._orderAmount = value;
                this.RaisePropertyChanged("OrderAmount");
            }
        }

        /// <summary>
        /// Rows of T_PACKING_LIST_PRE for the order, loaded by queryPreBoxItem. The completion
        /// handler in Query reads it to preload the SKUs of each pre-box.
        /// </summary>
        private DataTable _itemPreBoxsData;

        public DataTable ItemPreBoxsData
        {
            get { return _itemPreBoxsData; }
            set
            {
                this._itemPreBoxsData = value;
                this.RaisePropertyChanged("ItemPreBoxsData");
            }
        }
        /// <summary>
        /// Selected pre-packing row. ClickBoxLine2 reads its PACKING_NO, ID and STATUS.
        /// </summary>
        private DataRowView _preBoxRow;

        public DataRowView PreBoxRow
        {
            get { return _preBoxRow; }
            set
            {
                this._preBoxRow = value;
                this.RaisePropertyChanged("PreBoxRow");
            }
        }

        /// <summary>
        /// SKUs of the current pre-box, with extra BOX_NUM and BOX_STATUS columns. This table
        /// object is also stored in SkuPreMap under its box number.
        /// </summary>
        private DataTable _itemPreSKUData;

        public DataTable ItemPreSKUData
        {
            get { return _itemPreSKUData; }
            set
            {
                this._itemPreSKUData = value;
                this.RaisePropertyChanged("ItemPreSKUData");
            }
        }
        private DataRowView _preSkuRow;

        public DataRowView PreSkuRow
        {
            get { return _preSkuRow; }
            set
            {
                this._preSkuRow = value;
                this.RaisePropertyChanged("PreSkuRow");
            }
        }

        /// <summary>
        /// Attachment rows, with an extra PATH_S column holding the Fs.Server.Url setting followed
        /// by PATH. Rows added by addFile have no ID until the order is saved.
        /// </summary>
        private DataTable _enclosureData;

        public DataTable EnclosureData
        {
            get { return _enclosureData; }
            set
            {
                this._enclosureData = value;
                this.RaisePropertyChanged("EnclosureData");
            }
        }

        private DataRowView _enclosureRow;

        public DataRowView EnclosureRow
        {
            get { return _enclosureRow; }
            set
            {
                this._enclosureRow = value;
                this.RaisePropertyChanged("EnclosureRow");
            }
        }
        /// <summary>
        /// Cache from pre-box PACKING_NO to its SKU table. ClickBoxLine2 reuses an entry when it
        /// exists and has rows, and re-queries otherwise.
        /// </summary>
        public Dictionary<string, DataTable> _skuPreMap;

        public Dictionary<string, DataTable> SkuPreMap
        {
            get { return _skuPreMap; }
            set
            {
                this._skuPreMap = value;
                this.RaisePropertyChanged("SkuPreMap");
            }
        }
        /// <summary>
        /// Visibility of the add button. Query makes it VISIBLE in add mode when the user holds the
        /// AddOrder permission.
        /// </summary>
        private string _isShowAdd = "Collapsed";

        public string IsShowAdd
        {
            get { return _isShowAdd; }
            set
            {
                this._isShowAdd = value;
                this.RaisePropertyChanged("IsShowAdd");
            }
        }

        /// <summary>
        /// Visibility of import. Query shows it whenever either add or modify is visible.
        /// </summary>
        private string _isShowImport = "Collapsed";

        public string IsShowImport
        {
            get { return _isShowImport; }
            set
            {
                this._isShowImport = value;
                this.RaisePropertyChanged("IsShowImport");
            }
        }
        /// <summary>
        /// Visibility of the modify button. Query shows it for an existing order when the user
        /// holds the UpdateOrder permission.
        /// </summary>
        private string _isShowModify = "Collapsed";

        public string IsShowModify
        {
            get { return _isShowModify; }
            set
            {
                this._isShowModify = value;
                this.RaisePropertyChanged("IsShowModify");
            }
        }

        /// <summary>
        /// Visibility of export. Query shows it for an existing order when the user holds the
        /// ExportOrder permission.
        /// </summary>
        public string _isExportCommand;

        public string IsExportCommand
        {
            get { return _isExportCommand; }
            set
            {
                this._isExportCommand = value;
                this.RaisePropertyChanged("IsExportCommand");
            }
        }

        /// <summary>
        /// String flag, "False" in edit mode and "True" in add mode, as set by Query.
        /// WaybillNumlick refuses to run while it equals "False".
        /// </summary>
        private string _isEnabled = "False";

        public string IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                this._isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Country list bound to the destination drop-down. SelectDes replaces it with filtered
        /// lists taken from SaveDataDes.
        /// </summary>
        private List<Country> _dataDes;

        public List<Country> DataDes
        {
            get { return _dataDes; }
            set
            {
                this._dataDes = value;
                this.RaisePropertyChanged("DataDes");
            }
        }

        /// <summary>
        /// Set to true after each warehouse or destination filter so the drop-down opens on the new
        /// results.
        /// </summary>
        private bool _isDropDownOpen;

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                this._isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }

        /// <summary>
        /// Unfiltered country list kept as the source for SelectDes.
        /// </summary>
        private List<Country> _saveDataDes;

        public List<Country> SaveDataDes
        {
            get { return _saveDataDes; }
            set
            {
                this._saveDataDes = value;
                this.RaisePropertyChanged("SaveDataDes");
            }
        }

        /// <summary>
        /// Search text for the destination drop-down, read by SelectDes.
        /// </summary>
        private string _des;

        public string Des
        {
            get { return _des; }
            set
            {
                this._des = value;
                this.RaisePropertyChanged("Des");
            }
        }

        /// <summary>
        /// Rows from T_LOG whose REF_ID is the order id, newest first. Export writes them out on
        /// the log tab.
        /// </summary>
        private DataTable _logListData;

        public DataTable LogListData
        {
            get { return _logListData; }
            set
            {
                this._logListData = value;
                this.RaisePropertyChanged("LogListData");
            }
        }

        private DataRowView _logRow;

        public DataRowView LogRow
        {
            get { return _logRow; }
            set
            {
                this._logRow = value;
                this.RaisePropertyChanged("LogRow");
            }
        }

        /// <summary>
        /// Delivery type from DELIVERY_TYPE, posted back as deliveryType.
        /// </summary>
        private int? _deliveryType;

        public int? DeliveryType
        {
            get { return _deliveryType; }
            set
            {
                this._deliveryType = value;
                this.RaisePropertyChanged("DeliveryType");
            }
        }

        /// <summary>
        /// Memo1 to Memo5 are counted by CheckMemoIsEmpty. Only UpdateInformation posts them,
        /// through MemoData; Add does not.
        /// </summary>
        private string _memo1;

        public string Memo1
        {
            get { return _memo1; }
            set { _memo1 = value; RaisePropertyChanged("Memo1"); }
        }
        private string _memo2;

        public string Memo2
        {
            get { return _memo2; }
            set { _memo2 = value;RaisePropertyChanged("Memo2"); }
        }
        private string _memo3;

        public string Memo3
        {
            get { return _memo3; }
            set { _memo3 = value;RaisePropertyChanged("Memo3"); }
        }
        private string _memo4;

        public string Memo4
        {
            get { return _memo4; }
            set { _memo4 = value; RaisePropertyChanged("Memo4"); }
        }
        private string _memo5;

        public string Memo5
        {
            get { return _memo5; }
            set { _memo5 = value; RaisePropertyChanged("Memo5"); }
        }

        /// <summary>
        /// Reservation number from RESERVATION_NUM, posted as reservationNum. Null becomes an empty
        /// string.
        /// </summary>
        private string _fbaReservationNum;

        public string FbaReservationNum
        {
            get { return _fbaReservationNum; }
            set
            {
                this._fbaReservationNum = value;
                this.RaisePropertyChanged("FbaReservationNum");
            }
        }

        /// <summary>
        /// Id of the joined T_ORDER_TRACKING row. It stays null when the order has no tracking row,
        /// because the join is a left join.
        /// </summary>
        private long? _orderTrackingId;

        public long? OrderTrackingId
        {
            get { return _orderTrackingId; }
            set
            {
                this._orderTrackingId = value;
                this.RaisePropertyChanged("OrderTrackingId");
            }
        }

        /// <summary>
        /// Tracking fields loaded from the order and the tracking join. Of these, nomalData posts
        /// back only ServiceProviderName, TrackNumber, Pod and DeliveryExpress.
        /// </summary>
        private string _serviceProviderName;

        public string ServiceProviderName
        {
            get { return _serviceProviderName; }
            set {
                this._serviceProviderName = value;
                this.RaisePropertyChanged("ServiceProviderName");
            }
        }

        private string _trackNumber;

        public string TrackNumber
        {
            get { return _trackNumber; }
            set
            {
                this._trackNumber = value;
                this.RaisePropertyChanged("TrackNumber");
            }
        }
        private string _ladingNum;

        public string LadingNum
        {
            get { return _ladingNum; }
            set
            {
                this._ladingNum = value;
                this.RaisePropertyChanged("LadingNum");
            }
        }
        private string _containerNum;

        public string ContainerNum
        {
            get { return _containerNum; }
            set
            {
                this._containerNum = value;
                this.RaisePropertyChanged("ContainerNum");
            }
        }
        private string _twoCarrier;

        public string TwoCarrier
        {
            get { return _twoCarrier; }
            set
            {
                this._twoCarrier = value;
                this.RaisePropertyChanged("TwoCarrier");
            }
        }
        private string _vessel;

        public string Vessel
        {
            get { return _vessel; }
            set
            {
                this._vessel = value;
                this.RaisePropertyChanged("Vessel");
            }
        }
        private string _voyage;

        public string Voyage
        {
            get { return _voyage; }
            set
            {
                this._voyage = value;
                this.RaisePropertyChanged("Voyage");
            }
        }
        private string _checkLink;

        public string CheckLink
        {
            get { return _checkLink; }
            set
            {
                this._checkLink = value;
                this.RaisePropertyChanged("CheckLink");
            }
        }

        private string _orderTrackingMemo;

        public string OrderTrackingMemo
        {
            get { return _orderTrackingMemo; }
            set
            {
                this._orderTrackingMemo = value;
                this.RaisePropertyChanged("OrderTrackingMemo");
            }
        }

        private DateTime? _etd;

        public DateTime? Etd
        {
            get { return _etd; }
            set
            {
                this._etd = value;
                this.RaisePropertyChanged("Etd");
            }
        }
        private DateTime? _eta;

        public DateTime? Eta
        {
            get { return _eta; }
            set
            {
                this._eta = value;
                this.RaisePropertyChanged("Eta");
            }
        }

        private DateTime? _twoEtd;

        public DateTime? TwoEtd
        {
            get { return _twoEtd; }
            set
            {
                this._twoEtd = value;
                this.RaisePropertyChanged("TwoEtd");
            }
        }

        private DateTime? _twoEta;

        public DateTime? TwoEta
        {
            get { return _twoEta; }
            set
            {
                this._twoEta = value;
                this.RaisePropertyChanged("TwoEta");
            }
        }
        private DateTime? _pickupDate;

        public DateTime? PickupDate
        {
            get { return _pickupDate; }
            set
            {
                this._pickupDate = value;
                this.RaisePropertyChanged("PickupDate");
            }
        }
        private DateTime? _demolitionDate;

        public DateTime? DemolitionDate
        {
            get { return _demolitionDate; }
            set
            {
                this._demolitionDate = value;
                this.RaisePropertyChanged("DemolitionDate");
            }
        }
        private DateTime? _deliveryDate;

        public DateTime? DeliveryDate
        {
            get { return _deliveryDate; }
            set
            {
                this._deliveryDate = value;
                this.RaisePropertyChanged("DeliveryDate");
            }
        }

        /// <summary>
        /// Tracking events from T_TRACKING_ITEM, newest TIME first.
        /// </summary>
        private DataTable _ordertrackingData;

        public DataTable OrdertrackingData
        {
            get { return _ordertrackingData; }
            set
            {
                this._ordertrackingData = value;
                this.RaisePropertyChanged("OrdertrackingData");
            }
        }
        private DataRowView _ordertrackingRow;

        public DataRowView OrdertrackingRow
        {
            get { return _ordertrackingRow; }
            set
            {
                this._ordertrackingRow = value;
                this.RaisePropertyChanged("OrdertrackingRow");
            }
        }

        /// <summary>
        /// Proof-of-delivery date from POD. nomalData posts it as yyyy-MM-dd, or as null, and
        /// always includes the pod key.
        /// </summary>
        private DateTime? _pod;
        public DateTime? Pod
        {
            get { return _pod; }
            set
            {
                this._pod = value;this.RaisePropertyChanged("Pod");
            }
        }

        private string _deliveryExpress;
        public string DeliveryExpress
        {
            get { return _deliveryExpress; }
            set { this._deliveryExpress = value; this.RaisePropertyChanged("DeliveryExpress"); }
        }

        /// <summary>
        /// Manager name from the client join (C.MANAGER_NAME). It is display-only.
        /// </summary>
        private string _managerName;

        public string ManagerName
        {
            get { return _managerName; }
            set
            {
                this._managerName = value;
                this.RaisePropertyChanged("ManagerName");
            }
        }

        /// <summary>
        /// Sum of BILLING_WEIGHT over the packing lists. queryBoxItem resets it to 0 before
        /// summing.
        /// </summary>
        private decimal? _boxsBillWeight = 0.0m;
        public decimal? BoxsBillWeight
        {
            get { return _boxsBillWeight; }
            set { this._boxsBillWeight = value; this.RaisePropertyChanged("BoxsBillWeight"); }
        }

        /// <summary>
        /// Sum of ACTUAL_WEIGHT over the packing lists. Null rows count as 0.
        /// </summary>
        private decimal? _boxsActualWeight = 0.0m;
        public decimal? BoxsActualWeight
        {
            get { return _boxsActualWeight; }
            set { this._boxsActualWeight = value; this.RaisePropertyChanged("BoxsActualWeight"); }
        }

        /// <summary>
        /// Selected tab. The setter casts the value to TabItem and passes the header text to
        /// SelectTabControl, so a non-null value that is not a TabItem throws. Apply and Export
        /// also read this property to decide which tab they act on.
        /// </summary>
        private object _selectedItem;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                this._selectedItem = value;
                if (_selectedItem != null)
                {
                    SelectTabControl(((TabItem)_selectedItem).Header.ToString());
                }
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// 体积重
        /// </summary>
        private decimal? _boxsVolumetricWeight = 0.0m;
        /// <summary>
        /// Sum of VOLUME_WEIGHT over the packing lists, recomputed by queryBoxItem.
        /// </summary>
        public decimal? BoxsVolumetricWeight
        {
            get { return _boxsVolumetricWeight; }
            set { this._boxsVolumetricWeight = value; this.RaisePropertyChanged("BoxsVolumetricWeight"); }
        }

        /// <summary>
        /// Wires every command to its handler, loads the enum-backed checkbox lists and country
        /// lists, and sets visibility from permissions. It queries no order data; Query must be
        /// called after Id is set.
        /// </summary>
        public OverseasWarehouseOrderDetailWindowViewModel()
        {
            // Default volumetric divisor, assigned to VolumetricWeightRatio at the end.
            int volumetricMethod = 100;
            // SkuPreMap is created here so that ClickBoxLine2 and queryPreSkuByBoxId can index it
            // without null checks.
            if (SkuPreMap == null)
            {
                SkuPreMap = new Dictionary<string, DataTable>();
            }
            this.NoDisplayRestrictedField = VisibilityModel.VISIBLE;
            this.IsHiddenOrderTrackCommand = VisibilityModel.COLLAPSED;
            // The tracking command becomes visible only when the localized AddTracking permission
            // name is granted.
            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddTracking")))
            {
                this.IsHiddenOrderTrackCommand = VisibilityModel.VISIBLE;
            }
            this.RemovePackageCommand = new DelegateCommand(RemovePackage);
            this.RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            this.QueryCommand = new DelegateCommand(Query);
            this.AddCommand = new DelegateCommand<Window>(Add);
            this.ApplyCommand = new DelegateCommand(Apply);
            this.ClientCommand = new DelegateCommand(Client);
            this.CloseCommand = new DelegateCommand<Window>(CloseWindown);
            this.DateClickCommand1 = new DelegateCommand(UpdateDate1);
            this.DateClickCommand2 = new DelegateCommand(UpdateDate2);
            this.BoxClickCommand = new DelegateCommand(ClickBoxLine2);
            this.UpdateBasicInformationCommand = new DelegateCommand<Window>(UpdateInformation);
            this.WaybillNumlickCommand = new DelegateCommand(WaybillNumlick);
            this.DesTypeSelectionChangedCommand = new DelegateCommand(DesTypeSelectionChanged);
            this.WarehouseSelectionChangedCommand = new DelegateCommand(WarehouseSelectionChanged);
            this.DesSelectionChangedCommand = new DelegateCommand(DesSelectionChanged);
            // The checkbox lists must exist before Query calls ConverGoodsType and
            // ConverSpecialProducts, which mark entries in them.
            InitGoodsType();
            InitSpecialProductsList();
            this.ExpressModels = new ObservableCollection<ProductModel>();
            this.AddEnclosureCommand = new DelegateCommand(AddEnclosure);
            this.DelEnclosureCommand = new DelegateCommand(DelEnclosure);
            this.DownloadEnclosureCommand = new DelegateCommand(DownloadEnclosure);
            this.FileDragEnterCommand = new DelegateCommand<ExCommandParameter>(AddFileByDragEnter);
            this.CtrlVCommand = new DelegateCommand(AddFileByCtrlV);
            this.PackingListExportCommand = new DelegateCommand(this.Export);
            this.DownloadPackingListTemplateCommand = new DelegateCommand(DownloadPackingListTemplate);
            this.SelectDesCommand = new DelegateCommand(SelectDes);
            this.SelectWarehousingCodeCommand = new DelegateCommand(SelectWarehousingCode);
            this.ExportPackingListWeightCommand = new DelegateCommand(ExportPackingListWeight);
            this.ExportPrePackingListWeightCommand = new DelegateCommand(ExportPrePackingListWeight);
            // DataDes is the list the user sees and filters; SaveDataDes keeps the full list that
            // SelectDes filters from.
            this.DataDes = new DynamicDataProvider().Country;
            this.SaveDataDes = new DynamicDataProvider().Country;
            this.EnclosureTitle = Language.Get("Lang.EnclosureTitle");
            this.EnclosureTitleForeground = "#FF000000";
            this.MemoInfoTitle = Language.Get("Lang.MemoInfo");
            this.MemoInfoTitleForeground = "#FF000000";
            // Holders of this permission get restricted fields collapsed, which overrides the
            // VISIBLE set above.
            if (UserPermition.HasPermition("No_RestrictedField"))
            {
                this.NoDisplayRestrictedField = VisibilityModel.COLLAPSED;
            }
            this.VolumetricWeightRatio = volumetricMethod;
        }

        /// <summary>
        /// 标签选择变化
        /// </summary>
        /// <param name="item"></param>
        private void SelectTabControl(string item)
        {
            // Each branch compares the header with a localized resource string and loads that
            // tab's data for the current order, using 0 when Id is null. The attachment tab is
            // matched against EnclosureTitle instead.
            if (item == Language.Get("Lang.PrePackingList"))
            {
                queryPreBoxItem(this.Id == null ? 0 : Id);
            }
            if (item == Language.Get("Lang.PackingList"))
            {
                queryBoxItem(this.Id == null ? 0 : Id);
            }

            if (item == Language.Get("Lang.ApackgeList"))
            {
                packgeData(this.Id == null ? 0 : Id);
            }

            // The pre-packing-list tab also reloads the tracking items, in addition to its boxes
            // above.
            if (item == Language.Get("Lang.PrePackingList"))
            {
                queryOrderTrackinglist(this.Id == null ? 0 : Id);
            }
            if (item == EnclosureTitle)
            {
                QueryEnclosureList(this.Id == null ? 0 : Id);
            }
            if (item == Language.Get("Lang.NewOrderTrackingTitle"))
            {
                queryOrderTrackinglist(this.Id == null ? 0 : Id);
            }

            if (item == Language.Get("Lang.OrderFeeInfo"))
            {
                QueryOrderFeeInfo();
            }
            if (item == Language.Get("Lang.OperLog"))
            {
                QueryOperLog(this.Id == null ? 0 : Id);
            }
        }
        /// <summary>
        /// Loads the fee tab. The order summary row, including distinct cargo names joined with
        /// commas through listagg, goes into Dic and Amount, and the fee lines go into Data.
        /// </summary>
        public void QueryOrderFeeInfo()
        {
            // Id is converted to a string so that a null Id, which gives an empty string, stops
            // the query.
            if (string.IsNullOrEmpty(Converter.Convert<string>(Id)))
            {
                return;
            }
            string sql = string.Format(@"
                    SELECT      O.ID,
                        O.IS_PUBLISH,
                        O.WAYBILL_NUM,
                        O.TRACKING_NUM,
                        O.FBA_NUM,
                            o.WEIGHT,
                           o.actual_Weight,
                         cc.cname as DES,
                        O.FBA_WAREHOUSING_CODE,
                        NVL(O.TOTAL_AMOUNT, 0) AS TOTAL_AMOUNT,
                        (select listagg(cc.name, ',') within group(order by cc.name) as name from (
                        select  distinct c.name  from T_CARGO c left join T_PACKING_LIST p on p.id = c.PACKING_LIST_ID where p.ORDER_ID ={0}
                                    ) cc) as goods_names
                        FROM T_ORDER O  left join T_COUNTRY cc on cc.CODE = o.des
                           where o.id='{0}'", Id);
            this.Dic = DataRequest.QueryDictionary(sql);
            // A null TOTAL_AMOUNT is treated as "0", so Amount is 0 rather than null for an order
            // with no total.
            this.Amount = Converter.Convert<decimal?>(this.Dic["TOTAL_AMOUNT"] == null ? "0" : this.Dic["TOTAL_AMOUNT"]);

            // Fee lines are ordered by ID, with paid rows first among equal IDs.
            string querySql = string.Format("SELECT T.ID,T.ORDER_ID,T.UNIT_PRICE,T.TYPE AS ORDER_FEE_TYPE,T.MEMO,T.AMOUNT,T.IS_PAYMENT,T.MODIFY_DATE FROM T_ORDER_FEE T WHERE T.ORDER_ID={0}  ORDER BY T.ID ASC,T.IS_PAYMENT DESC", Id == null ? 0 : Id);
            int isUpdatePublishFee = 0;
            this.Data = DataRequest.Query(querySql, DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.Create("IS_UPDATE_PUBLISHED_FEE", isUpdatePublishFee));
        }

        /// <summary>
        /// Asks the server for the packing-list weight workbook of this order and saves it where
        /// the user chooses. The response Data is Base64 text that is decoded and written to the
        /// file. New orders (Id null or 0) return at once.
        /// </summary>
        private void ExportPackingListWeight()
        {
            try
            {
                if (Id == null || Id == 0) return;
                Result<string> ret;
                ret = DataRequest.Post<string>("/order/downloadBoxItem/" + this.Id, "", 300 * 1000);
                
                if (ret.Status == "success")
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = Language.Get("Lang.characters.3");
                    //保存对话框是否记忆上次打开的目录
                    sfd.RestoreDirectory = true;
                    // The suggested name is OrderData- followed by today's date in yyyyMMdd format
                    // and .xlsx.
                    sfd.FileName = "OrderData-" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
                    System.Windows.Forms.DialogResult result = sfd.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        byte[] bytes = System.Convert.FromBase64String(ret.Data);
                        // An existing file at the chosen path is deleted before WriteAllBytes
                        // writes the new content.
                        if (File.Exists(sfd.FileName))
                        {
                            File.Delete(sfd.FileName);

                        }
                        File.WriteAllBytes(sfd.FileName, bytes);
                        // After a successful save the user may open the file, which starts the
                        // program associated with .xlsx.
                        if (System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            System.Diagnostics.Process.Start(sfd.FileName);
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + ret.Message);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same flow as ExportPackingListWeight, but it calls the pre-packing-list endpoint and
        /// suggests an OrderPreData- file name.
        /// </summary>
        private void ExportPrePackingListWeight()
        {
            try
            {
                if (Id == null || Id == 0) return;
                Result<string> ret;
                ret = DataRequest.Post<string>("/order/downloadPreBoxItem/" + this.Id, "", 300 * 1000);

                if (ret.Status == "success")
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = Language.Get("Lang.characters.3");
                    //保存对话框是否记忆上次打开的目录
                    sfd.RestoreDirectory = true;
                    sfd.FileName = "OrderPreData-" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
                    System.Windows.Forms.DialogResult result = sfd.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        byte[] bytes = System.Convert.FromBase64String(ret.Data);
                        if (File.Exists(sfd.FileName))
                        {
                            File.Delete(sfd.FileName);

                        }
                        File.WriteAllBytes(sfd.FileName, bytes);
                        if (System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            System.Diagnostics.Process.Start(sfd.FileName);
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + ret.Message);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs Query, which loads the order and sets the add or edit mode.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// Validates the required fields and posts a new order; the window closes with DialogResult
        /// true on success.
        /// </summary>
        public DelegateCommand<Window> AddCommand { get; private set; }

        /// <summary>
        /// Posts the edited packing-list or package rows of the active tab (Apply).
        /// </summary>
        public DelegateCommand ApplyCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }

        /// <summary>
        /// Posts the whole order, including memos and attachments, to /order/update.
        /// </summary>
        public DelegateCommand<Window> UpdateBasicInformationCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand AddSKULineCommand { get; private set; }

        public DelegateCommand DeleteSKULineCommand { get; private set; }

        public DelegateCommand AddBoxsLineCommand { get; private set; }

        public DelegateCommand DeleteBoxsLineCommand { get; private set; }

        public DelegateCommand DateClickCommand1 { get; private set; }

        public DelegateCommand DateClickCommand2 { get; private set; }

        /// <summary>
        /// Handles a click on a pre-packing row by loading or reusing its SKU table
        /// (ClickBoxLine2).
        /// </summary>
        public DelegateCommand BoxClickCommand { get; private set; }

        public DelegateCommand WaybillNumlickCommand { get; private set; }

        public DelegateCommand DesTypeSelectionChangedCommand { get; private set; }
        public DelegateCommand WarehouseSelectionChangedCommand { get; private set; }

        public DelegateCommand DesSelectionChangedCommand { get; private set; }

        public DelegateCommand AddEnclosureCommand { get; private set; }

        public DelegateCommand DelEnclosureCommand { get; private set; }

        public DelegateCommand DownloadEnclosureCommand { get; private set; }

        public DelegateCommand<ExCommandParameter> FileDragEnterCommand { get; private set; }

        public DelegateCommand CtrlVCommand { get; private set; }

        public DelegateCommand SelectDesCommand { get; private set; }

        public DelegateCommand PackingListExportCommand { get; private set; }

        public DelegateCommand PackingListImportCommand { get; private set; }

        public DelegateCommand DownloadPackingListTemplateCommand { get; private set; }

        public DelegateCommand DownloadPackingListWeightTemplateCommand { get; private set; }
        public DelegateCommand PackingListWeightImportCommand { get; private set; }

        public DelegateCommand SelectWarehousingCodeCommand { get; private set; }

        public DelegateCommand ExpressModelSelectionChangedCommand { get; private set; }

        public DelegateCommand<string> UpdateOrderStatusCommand { get; private set; }

        public DelegateCommand ExportPrePackingListWeightCommand { get; private set; }

        public DelegateCommand ExportPackingListWeightCommand { get; private set; }
        #endregion

        /// <summary>
        /// 解析基础信息
        /// </summary>
        /// <param name="dic"></param>
        private void ParsingBasicInformation(Dictionary<string, object> dic)
        {
            // Merges an incoming field dictionary into the form. The waybill number is kept if one
            // is already set, while every other field takes the incoming value when it is
            // non-null. Destination-type and channel lookups are re-run once the destination is
            // known. The dictionary indexer throws if a key is missing.
            string waybillNumber = Converter.Convert<string>(dic["waybillNum"] == null ? null : dic["waybillNum"]);
            this.WaybillNumber = this.WaybillNumber == null ? waybillNumber : this.WaybillNumber;
            string fbaNum = Converter.Convert<string>(dic["fbaNum"] == null ? null : dic["fbaNum"]);
            this.FbaNum = fbaNum == null ? this.FbaNum : fbaNum;
            string trackingNum = Converter.Convert<string>(dic["trackingNum"] == null ? null : dic["trackingNum"]);
            this.TrackNumber = trackingNum == null ? this.TrackNumber : trackingNum;

            string receiverName = Converter.Convert<string>(dic["receiverName"] == null ? null : dic["receiverName"]);
            this.ConsigneeContactsUser = receiverName == null ? this.ConsigneeContactsUser : receiverName;
            string receiverUnit = Converter.Convert<string>(dic["receiverUnit"] == null ? null : dic["receiverUnit"]);
            this.ConsigneeCompanyNameOrPerson = receiverUnit == null ? this.ConsigneeCompanyNameOrPerson : receiverUnit;
            string receiverAddr = Converter.Convert<string>(dic["receiverAddr"] == null ? null : dic["receiverAddr"]);
            this.ConsigneeAddress = receiverAddr == null ? this.ConsigneeAddress : receiverAddr;
            string receiverCity = Converter.Convert<string>(dic["receiverCity"] == null ? null : dic["receiverCity"]);
            this.ConsigneeCity = receiverCity == null ? this.ConsigneeCity : receiverCity;
            string receiverPostcode = Converter.Convert<string>(dic["receiverPostcode"] == null ? null : dic["receiverPostcode"]);
            this.ConsigneeZipcode = receiverPostcode == null ? this.ConsigneeZipcode : receiverPostcode;
            string receiverProvince = Converter.Convert<string>(dic["receiverProvince"] == null ? null : dic["receiverProvince"]);
            this.ConsigneeProvince = receiverProvince == null ? this.ConsigneeProvince : receiverProvince;
            string receiverPhone = Converter.Convert<string>(dic["receiverPhone"] == null ? null : dic["receiverPhone"]);
            this.ConsigneeContactPhone = receiverPhone == null ? this.ConsigneeContactPhone : receiverPhone;
            string des = Converter.Convert<string>(dic["des"] == null ? null : dic["des"]);
            this.ConsigneeDes = des == null ? this.ConsigneeDes : des;
            int? desType = Converter.Convert<int?>(dic["desType"] == null ? null : dic["desType"]);
            this.ConsigneeDesType = desType == null ? this.ConsigneeDesType : desType;
            // The warehouse list depends on both the destination and its type, so it is refreshed
            // only when a destination exists.
            if (!string.IsNullOrWhiteSpace(this.ConsigneeDes))
            {
                DesTypeSelectionChanged();
            }

            string fbaWarehousingCode = Converter.Convert<string>(dic["fbaWarehousingCode"] == null ? null : dic["fbaWarehousingCode"]);
            this.FbaWarehousingCode = fbaWarehousingCode == null ? this.FbaWarehousingCode : fbaWarehousingCode;
            // DesSelectionChanged returns without querying when ConsigneeDes is empty.
            DesSelectionChanged();

            string memo = Converter.Convert<string>(dic["memo"] == null ? null : dic["memo"]);
            this.Memo = memo == null ? this.Memo : memo;
            // A missing isCustoms value becomes 0, which ConverIsDeclareCustoms maps onto the
            // not-declared radio.
            this.IsDeclareCustoms = Converter.Convert<int>(dic["isCustoms"] == null ? 0 : dic["isCustoms"]);
            ConverIsDeclareCustoms();

            //重量和体积
            decimal? weight = Converter.Convert<decimal?>(dic["weight"] == null ? null : dic["weight"]);
            this.Weight2 = weight == null ? this.Weight2 : weight;
            decimal? length = Converter.Convert<decimal?>(dic["length"] == null ? null : dic["length"]);
            this.Length2 = length == null ? this.Length2 : length;
            decimal? width = Converter.Convert<decimal?>(dic["width"] == null ? null : dic["width"]);
            this.Width2 = width == null ? this.Width2 : width;
            decimal? height = Converter.Convert<decimal?>(dic["height"] == null ? null : dic["height"]);
            this.Height2 = height == null ? this.Height2 : height;
            int? pieces = Converter.Convert<int?>(dic["pieces"] == null ? null : dic["pieces"]);
            this.Pieces2 = pieces == null ? this.Pieces2 : pieces;
        }

        /// <summary>
        /// Hands the localized template file name and a path in the current working directory to
        /// ExportUtils.DownloadTemplate.
        /// </summary>
        public void DownloadPackingListTemplate()
        {
            string fileName = Language.Get("Lang.Template.6");
            string path = Directory.GetCurrentDirectory() + string.Format("\\{0}",fileName);
            ExportUtils.DownloadTemplate(fileName, path);
        }

        /// <summary>
        /// Builds an empty SKU table whose columns match those used by the SKU grids, plus an
        /// IsSelected column. It is not filled here.
        /// </summary>
        private DataTable InitSkuDataTable()
        {
            DataTable dataTable = new DataTable();

            dataTable.Columns.AddRange(
               new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse,
                        DataColumnUtils.Create("ID", null),
                        DataColumnUtils.Create("BOX_NUM", ""),
                        DataColumnUtils.Create("PACKING_LIST_ID", null),
                        DataColumnUtils.Create("SKU", ""),
                        DataColumnUtils.Create("ALIAS", ""),
                        DataColumnUtils.Create("NAME", ""),
                        DataColumnUtils.Create("HS_CODE", ""),
                        DataColumnUtils.Create("IS_CHARGED", 0),
                        DataColumnUtils.Create("QUANTITY", null),
                        DataColumnUtils.Create("UNIT", ""),
                        DataColumnUtils.Create("VALUE", null),
                        DataColumnUtils.Create("ACTUAL_QUANTITY", null),
                        DataColumnUtils.Create("MODEL", ""),
                        DataColumnUtils.Create("BRAND", ""),
                        DataColumnUtils.Create("MATERIAL", ""),
                        DataColumnUtils.Create("MATERIAL_ALIAS", ""),
                        DataColumnUtils.Create("PURPOSE", ""),
                        DataColumnUtils.Create("PURPOSE_ALIAS", "")});

            return dataTable;
        }
        /// <summary>
        /// 查询操作日志
        /// </summary>
        private void QueryOperLog(long? orderId)
        {
            // Loads the operation log rows that reference this order, highest ID first, into
            // LogListData.
            try
            {
                string sql = string.Format(@" SELECT L.ID,
                                                L.SOURCE,
                                                L.STATUS,
                                                L.MEMO,
                                                L.PARAM,
                                                L.CREATE_DATE,
                                                L.CREATE_USER,
                                                L.TYPE,
                                                L.REF_ID,
                                                L.MODIFY_DATE,
                                                L.IP,
                                                L.MODIFY_USER
                                            FROM T_LOG L WHERE L.REF_ID = {0} ORDER BY L.ID DESC
                                    ", orderId);
                this.LogListData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// 查询出仓代码
        /// </summary>
        private void SelectWarehousingCode()
        {
            // Filters the warehouse drop-down by FbaWarehousingCode. A blank code restores the
            // full list; otherwise each character of the text replaces the result again, so the
            // last character decides the rule. For example, "a中" (last character CJK) matches Code
            // against the raw text, while "中a" matches Code against the upper-cased trimmed text
            // or Name against the trimmed text.
            try
            {
                if (string.IsNullOrWhiteSpace(FbaWarehousingCode))
                {
                    WarehousingList = SaveDataWarehouse;
                }
                else
                {
                    char[] cArr = FbaWarehousingCode.ToCharArray();
                    for (int i = 0; i < cArr.Length; i++)
                    {
                        // 0x4E00 to 0x9FBB lies inside the Unicode CJK Unified Ideographs block.
                        if (cArr[i] >= 0x4E00 && cArr[i] <= 0x9FBB)
                        {
                            List<Warehouse> list = new List<Warehouse>(SaveDataWarehouse.Where(p => p.Code.Contains(FbaWarehousingCode)));
                            WarehousingList = new ObservableCollection<Warehouse>(list);
                        }
                        else
                        {
                            WarehousingList = new ObservableCollection<Warehouse>(
                                SaveDataWarehouse.Where(P => !string.IsNullOrEmpty(P.Code) && (P.Code.Contains(FbaWarehousingCode.ToUpper().Trim()) ||
                                P.Name.Contains(FbaWarehousingCode.Trim()))).ToList());
                        }
                    }
                }
                // The drop-down is opened so the user sees the filtered results at once.
                IsDropDownOpen = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same per-character rule as SelectWarehousingCode, applied to countries. CJK text matches
        /// the Chinese name Cname; other text matches the upper-cased Code or the English name
        /// Ename. A blank search restores SaveDataDes.
        /// </summary>
        private void SelectDes()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Des))
                {
                    DataDes = SaveDataDes;
                }
                else
                {
                    char[] cArr = Des.ToCharArray();
                    for (int i = 0; i < cArr.Length; i++)
                    {
                        if (cArr[i] >= 0x4E00 && cArr[i] <= 0x9FBB)
                        {
                            DataDes = SaveDataDes.Where(p => p.Cname.Contains(Des)).ToList();
                        }
                        else
                        {
                            DataDes = SaveDataDes.Where(P => !string.IsNullOrEmpty(P.Code) && (P.Code.Contains(Des.ToUpper().Trim()) ||
                                       P.Ename.Contains(Des.Trim()))).ToList();
                        }
                    }
                }
                IsDropDownOpen = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Requests a new waybill number from the server and puts it into WaybillNumber. The button
        /// is refused while IsEnabled is "False", which Query sets for existing orders.
        /// </summary>
        private void WaybillNumlick()
        {
            if (IsEnabled != null && "False".Equals(IsEnabled))
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Msg.orderMsg2"));
                return;
            }

            try
            {
                // The request body is empty; the server returns the generated number as Data.
                var result = DataRequest.Post<string>("/order/getWaybillNum", "");
                if (result.Status == "success")
                {
                    WaybillNumber = result.Data;
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.DoFailed") + " " + result.Message);
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.DoFailed") + " " + e.Message);
            }
        }

        /// <summary>
        /// Copies the goods types from EnumProvider into a new observable collection, replacing the
        /// earlier one and any checkbox state in it.
        /// </summary>
        private void InitGoodsType()
        {
            GoodsTypeList = new ObservableCollection<GoodType>();
            EnumProvider enumProvider = new EnumProvider();
            List<GoodType> goodsTypes = enumProvider.GoodsType;
            for (int i = 0; i < goodsTypes.Count; i++)
            {
                GoodsTypeList.Add(goodsTypes[i]);
            }
        }
        /// <summary>
        /// Same as InitGoodsType, for the special-product options.
        /// </summary>
        private void InitSpecialProductsList()
        {
            SpecialProductsList = new ObservableCollection<SpecialProducts>();
            EnumProvider enumProvider = new EnumProvider();
            List<SpecialProducts> specialProducts = enumProvider.SpecialProducts;
            for (int i = 0; i < specialProducts.Count; i++)
            {
                SpecialProductsList.Add(specialProducts[i]);
            }
        }
        /// <summary>
        /// 删除选中行
        /// </summary>
        public void RemovePackage()
        {
            // Works on the package tab. A null table shows a hint and stops.
            try
            {
                if (this.PackageDataTable == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Selected rows are found by parsing the IsSelected cell as a bool, so that column
                // must hold "True" or "False".
                List<DataRow> list = this.PackageDataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

                // Nothing is posted when the user cancels, but the totals below are still
                // recomputed.
                if (System.Windows.MessageBox.Show(Language.Get("Lang.Areyousure"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    List<object> listParams = new List<object>();
                    foreach (var row in list)
                    {
                        // The total row has no package behind it and is never sent to the server.
                        if (row["CREATE_DATE"].ToString() == "总计")
                            continue;
                        // Each selected package is resent with status 0. packgeData loads only
                        // packages whose status is null, so these packages drop out of the next
                        // load.
                        var param = new
                        {
                            orderId = this.Id,
                            packageNo = Converter.Convert<string>(row["PACKAGE_NO"]),
                            weight = Converter.Convert<decimal?>(row["WEIGHT"]),
                            length = Converter.Convert<decimal?>(row["LENGTH"]),
                            width = Converter.Convert<decimal?>(row["WIDTH"]),
                            height = Converter.Convert<decimal?>(row["HEIGHT"]),
                            memo = Converter.Convert<string>(row["MEMO"]),
                            status = 0
                        };
                        listParams.Add(param);
                    }
                    try
                    {
                        string jsonContent = JsonConvert.SerializeObject(listParams);
                        var ret = DataRequest.Post<Nullable<int>>("/order/batchUpdatePackage", jsonContent);
                        if (ret.Status == "success")
                        {
                            System.Windows.MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                            // Local rows are removed only after the server reports success, so a
                            // failure leaves the grid unchanged.
                            foreach (var row in list)
                            {
                                this.PackageDataTable.Rows.Remove(row);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + ret.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        return;
                    }
                }
                //修改总计
                if (this.PackageDataTable.Rows.Count > 0)
                {
                    decimal? TotalWeight = 0.0m, TotalOrderVolume1 = 0.0m, billWeight = 0.0m;
                    for (int i = 0; i < PackageDataTable.Rows.Count - 1; i++)
                    {
                        TotalWeight = TotalWeight + Converter.Convert<decimal?>(PackageDataTable.Rows[i]["WEIGHT"] == null ? 0 : PackageDataTable.Rows[i]["WEIGHT"]);
                        TotalOrderVolume1 = TotalOrderVolume1 + Converter.Convert<decimal?>(PackageDataTable.Rows[i]["VOLUME_WEIGHT"] == null ? 0 : PackageDataTable.Rows[i]["VOLUME_WEIGHT"]);
                    }
                    if (TotalWeight > TotalOrderVolume1)
                    {
                        billWeight = TotalWeight;
                    }
                    else
                    {
                        billWeight = TotalOrderVolume1;
                    }
                    PackageDataTable.Rows[PackageDataTable.Rows.Count - 1]["WEIGHT"] = TotalWeight;
                    PackageDataTable.Rows[PackageDataTable.Rows.Count - 1]["VOLUME_WEIGHT"] = TotalOrderVolume1;
                    PackageDataTable.Rows[PackageDataTable.Rows.Count - 1]["BILLING_WEIGHT"] = billWeight;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 删除已选中行
        /// </summary>
        public void RemoveSelectedItem()
        {
            // Packing-list counterpart of RemovePackage. The selected boxes are posted with status
            // 0 to /order/batchUpdateBox; queryBoxItem leaves out status 0, and the local rows are
            // removed after a successful post. No totals are recomputed here.
            try
            {
                if (ItemBoxsData == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                if (System.Windows.MessageBox.Show(Language.Get("Lang.Areyousure"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    List<DataRow> list = ItemBoxsData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    List<object> listParams = new List<object>();
                    foreach (DataRow row in list)
                    {
                        var param = new
                        {
                            orderId = this.Id,
                            packingNo = Converter.Convert<string>(row["PACKING_NO"]),
                            actualWeight = Converter.Convert<decimal?>(row["ACTUAL_WEIGHT"]),
                            actualLength = Converter.Convert<decimal?>(row["ACTUAL_LENGTH"]),
                            actualWidth = Converter.Convert<decimal?>(row["ACTUAL_WIDTH"]),
                            actualHeight = Converter.Convert<decimal?>(row["ACTUAL_HEIGHT"]),
                            status = 0
                        };
                        listParams.Add(param);
                    }
                    try
                    {
                        string jsonContent = JsonConvert.SerializeObject(listParams);
                        var ret = DataRequest.Post<Nullable<int>>("/order/batchUpdateBox", jsonContent);
                        if (ret.Status == "success")
                        {
                            System.Windows.MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                            foreach (DataRow row in list)
                            {
                                ItemBoxsData.Rows.Remove(row);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + ret.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        private static Regex REGEX_NUM = new Regex(@"^\d+(\.\d+)?$");
        /// <summary>
        /// Loads the order header into every bound field and sets add or edit mode and
        /// permission-based visibility. A BackgroundWorker then loads the pre-order amount and the
        /// log, and its completion handler preloads pre-box SKUs. When Id is null the SQL asks for
        /// ID 0, so no row is expected and only the mode settings apply.
        /// </summary>
        private void Query()
        {
            int volumetricMethod = 100;
            try
            {
                // If a destination was set before loading, its warehouse list is refreshed first.
                if (!string.IsNullOrEmpty(ConsigneeDes))
                {
                    DesTypeSelectionChanged();
                }
                // All action visibilities are reset and then re-enabled only where the mode and
                // permissions allow.
                this.IsShowAdd = VisibilityModel.COLLAPSED;
                this.IsShowModify = VisibilityModel.COLLAPSED;
                this.IsShowImport = VisibilityModel.COLLAPSED;
                this.IsExportCommand = VisibilityModel.COLLAPSED;

                if (this.Id != null)
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateOrder")))
                    {
                        this.IsShowModify = VisibilityModel.VISIBLE;
                    }
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ExportOrder")))
                    {
                        this.IsExportCommand = VisibilityModel.VISIBLE;
                    }
                    this.IsEnabled = "False";
                    IsUpdate = 2;
                }
                else
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddOrder")))
                    {
                        this.IsShowAdd = VisibilityModel.VISIBLE;
                    }
                    this.IsEnabled = "True";
                    IsUpdate = 1;
                    IsShowCustomsNumber = "Collapsed";
                }
                // Import is available in either mode, as long as the user can add or modify.
                if (IsShowModify == VisibilityModel.VISIBLE || IsShowAdd == VisibilityModel.VISIBLE)
                {
                    IsShowImport = VisibilityModel.VISIBLE;
                }
                string sql = string.Format(@"SELECT
                                              O.ID,
                                              O.CLIENT_ID,
                                              O.DEPARTURE,
                                              O.REFER_NUM,
                                              O.FBA_WAREHOUSING_CODE,
                                              O.EXPRESS_MODEL_CODE AS PRODUCT_CHANNEL_CODE,
                                              PC.NAME AS PRODUCT_CHANNEL_NAME,
                                              O.SENDER_NAME,
                                              O.SENDER_ADDR,
                                              O.SENDER_EMAIL,
                                              O.SENDER_PHONE,
                                              O.SENDER_UNIT,
                                              O.DES,
                                              O.PIECES,
                                              O.ACTUAL_PIECES,
                                              O.WEIGHT,
                                              O.ACTUAL_WEIGHT,
                                              O.LENGTH,
                                              O.WIDTH,
                                              O.HEIGHT,
                                              O.ACTUAL_LENGTH,
                                              O.ACTUAL_WIDTH,
                                              O.ACTUAL_HEIGHT,
                                              O.VOLUME,
                                              O.ACTUAL_VOLUME,
                                              O.TOTAL_AMOUNT,
                                              
                                              O.IS_TAX,
                                              O.IS_CUSTOMS,
                                              o.IS_INSURED,
                                              O.CUSTOMS_NUM,
                                              O.RECEIVER_NAME,
                                              O.RECEIVER_UNIT,
                                              O.RECEIVER_ADDR,
                                              O.RECEIVER_CITY,
                                              O.RECEIVER_POSTCODE,
                                              O.RECEIVER_PROVINCE,
                                              O.RECEIVER_PHONE,
                                              O.RECEIVER_EMAIL,
                                              O.CREATE_USER,
                                              O.CREATE_DATE,
                                              O.MODIFY_USER,
                                              O.MODIFY_DATE,
                                              O.STATUS,
                                              O.MEMO,
                                              C.MANAGER_NAME,
                                              O.WAYBILL_NUM,
                                              O.TRACKING_NUM,
                                              O.DES_TYPE,
                                              O.TERMS,
                                              O.ITEM_TYPE,
                                              O.SPECIAL_GOODS,
                                              O.OUT_DATE,
                                              O.OPER_MEMO,
                                              O.FBA_NUM ,
                                              O.RESERVATION_NUM,
                                              O.DELIVERY_TYPE ,
                                              O.MEMO1 ,
                                              O.MEMO2 ,
                                              O.MEMO3 ,
                                              O.MEMO4 ,
                                              O.MEMO5 ,
                                              O.STORAGE_DATE ,
                                                O.SERVICE_PROVIDER AS SERVICE_PROVIDER_NAME,
                                                O.POD,
                                                O.DELIVERY_EXPRESS,
                                                O.IS_PICK_UP,
                                                o.SCALE_WEIGHT,
                                                O.VOLUMETRIC_WEIGHT,
                                                O.VOLUMETRIC_WEIGHT_RATIO,
                                                O.VOLUMETRIC_WEIGHT_TYPE,
                                                O.VOLUMETRIC_WEIGHT_MODE,
                                                O.VOLUMETRIC_WEIGHT_DESCRIPTION,
                                              C.NAME AS CLIENT_NAME,
                                                OT.ID AS ORDER_TRACKING_ID,
                                                OT.LADING_NUM,
                                                       OT.CONTAINER_NUM,
                                                       OT.ETD, OT.ETA,
                                                       OT.TWO_ETD,
                                                       OT.TWO_ETA,
                                                       OT.TWO_CARRIER,
                                                  OT.PICKUP_DATE,
                                                       OT.DEMOLITION_DATE,
                                                       OT.DELIVERY_DATE,
                                                       OT.CHECK_LINK,
                                                       OT.VESSEL,
                                                       OT.VOYAGE,
                                                  OT.MEMO as ORDER_TRACKING_MEMO
                                                
                                            FROM
                                              T_ORDER O
                                                LEFT JOIN T_CLIENT C ON C.ID=O.CLIENT_ID
                                                LEFT JOIN T_PRODUCT_CHANNEL PC ON PC.CODE=O.EXPRESS_MODEL_CODE
                                                LEFT JOIN T_ORDER_TRACKING OT ON OT.ORDER_ID=O.ID
                                            WHERE 1=1 AND O.ID = {0}", Id == null ? 0 : Id);
                var dic = DataRequest.QueryDictionary(sql);
                // Fields are assigned only when the query returned a row; otherwise the form keeps
                // its current values.
                if (dic != null && dic.Count > 0)
                {
                    this.Id = Converter.Convert<long?>(dic["ID"] == null ? null : dic["ID"]);
                    this.ClientName = Converter.Convert<string>(dic["CLIENT_NAME"] == null ? null : dic["CLIENT_NAME"]);
                    this.Site = Converter.Convert<string>(dic["DEPARTURE"] == null ? null : dic["DEPARTURE"]);
                    this.ClientId = Converter.Convert<int?>(dic["CLIENT_ID"] == null ? null : dic["CLIENT_ID"]);
                    this.ManagerName = Converter.Convert<string>(dic["MANAGER_NAME"] == null ? null : dic["MANAGER_NAME"]);
                    this.CheckInBeginDate = Converter.Convert<DateTime?>(dic["CREATE_DATE"] == null ? null : dic["CREATE_DATE"]);
                    this.WaybillNumber = Converter.Convert<string>(dic["WAYBILL_NUM"] == null ? null : dic["WAYBILL_NUM"]);
                    this.CheckInDate = Converter.Convert<DateTime?>(dic["STORAGE_DATE"] == null ? null : dic["STORAGE_DATE"]);
                    this.OutDate = Converter.Convert<DateTime?>(dic["OUT_DATE"] == null ? null : dic["OUT_DATE"]);
                    this.StartStation = Converter.Convert<string>(dic["DEPARTURE"] == null ? null : dic["DEPARTURE"]);
                    this.OrderStatus = Converter.Convert<int?>(dic["STATUS"] == null ? null : dic["STATUS"]);

                    this.FbaWarehousingCode = Converter.Convert<string>(dic["FBA_WAREHOUSING_CODE"] == null ? null : dic["FBA_WAREHOUSING_CODE"]);
                    this.ConsigneeDes = Converter.Convert<string>(dic["DES"] == null ? null : dic["DES"]);
                    // Runs before ProductChannelCode is assigned, so the channel list for this
                    // destination is rebuilt when the saved code is set.
                    DesSelectionChanged();
                    this.ProductChannelCode = Converter.Convert<string>(dic["PRODUCT_CHANNEL_CODE"] == null ? null : dic["PRODUCT_CHANNEL_CODE"]);
                    this.ReferenceNo = Converter.Convert<string>(dic["REFER_NUM"] == null ? "" : dic["REFER_NUM"]);
                    this.FbaNum = Converter.Convert<string>(dic["FBA_NUM"] == null ? "" : dic["FBA_NUM"]);
                    this.FbaReservationNum = Converter.Convert<string>(dic["RESERVATION_NUM"] == null ? "" : dic["RESERVATION_NUM"]);
                    this.DeliveryType = Converter.Convert<int?>(dic["DELIVERY_TYPE"] == null ? null : dic["DELIVERY_TYPE"]);
                    //件数重量
                    this.Pieces1 = Converter.Convert<int?>(dic["ACTUAL_PIECES"] == null ? null : dic["ACTUAL_PIECES"]);
                    this.Pieces2 = Converter.Convert<int?>(dic["PIECES"] == null ? null : dic["PIECES"]);
                    this.ScaleWeight = Converter.Convert<decimal?>(dic["SCALE_WEIGHT"] == null ? null : dic["SCALE_WEIGHT"]);
                    this.VolumetricWeight = Converter.Convert<decimal?>(dic["VOLUMETRIC_WEIGHT"] == null ? null : dic["VOLUMETRIC_WEIGHT"]);
                    this.VolumetricWeightRatio = Converter.Convert<decimal?>(dic["VOLUMETRIC_WEIGHT_RATIO"] == null ? null : dic["VOLUMETRIC_WEIGHT_RATIO"]);
                    // A missing scale weight falls back to whatever Weight1 holds at this point.
                    if (this.ScaleWeight == null)
                    {
                        this.ScaleWeight = Weight1;
                    }
                    if (this.VolumetricWeightRatio == null)
                    {
                        this.VolumetricWeightRatio = volumetricMethod;
                    }
                    this.VolumetricWeightType = Converter.Convert<int?>(dic["VOLUMETRIC_WEIGHT_TYPE"] == null ? null : dic["VOLUMETRIC_WEIGHT_TYPE"]);
                    this.VolumetricWeightMode = Converter.Convert<int?>(dic["VOLUMETRIC_WEIGHT_MODE"] == null ? null : dic["VOLUMETRIC_WEIGHT_MODE"]);
                    this.VolumetricWeightDescription = Converter.Convert<string>(dic["VOLUMETRIC_WEIGHT_DESCRIPTION"] == null ? "" : dic["VOLUMETRIC_WEIGHT_DESCRIPTION"]);
                    this.Weight1 = Converter.Convert<decimal?>(dic["ACTUAL_WEIGHT"] == null ? null : dic["ACTUAL_WEIGHT"]);
                    this.Weight2 = Converter.Convert<decimal?>(dic["WEIGHT"] == null ? null : dic["WEIGHT"]);
                    this.RealOrderVolume = Converter.Convert<decimal?>(dic["ACTUAL_VOLUME"] == null ? null : dic["ACTUAL_VOLUME"]);
                    this.Length1 = Converter.Convert<decimal?>(dic["ACTUAL_LENGTH"] == null ? null : dic["ACTUAL_LENGTH"]);
                    this.Width1 = Converter.Convert<decimal?>(dic["ACTUAL_WIDTH"] == null ? null : dic["ACTUAL_WIDTH"]);
                    this.Height1 = Converter.Convert<decimal?>(dic["ACTUAL_HEIGHT"] == null ? null : dic["ACTUAL_HEIGHT"]);
                    this.Length2 = Converter.Convert<decimal?>(dic["LENGTH"] == null ? null : dic["LENGTH"]);
                    this.Width2 = Converter.Convert<decimal?>(dic["WIDTH"] == null ? null : dic["WIDTH"]);
                    this.Height2 = Converter.Convert<decimal?>(dic["HEIGHT"] == null ? null : dic["HEIGHT"]);

                    this.GoodsType = Converter.Convert<int?>(dic["ITEM_TYPE"] == null ? null : dic["ITEM_TYPE"]);
                    // Each Conver call marks the checkboxes that match the bits of the loaded
                    // code.
                    this.ConverGoodsType();
                    this.SpecialProducts = Converter.Convert<int?>(dic["SPECIAL_GOODS"] == null ? null : dic["SPECIAL_GOODS"]);
                    this.ConverSpecialProducts();
                    //other
                    this.IsIncludeTax = Converter.Convert<int?>(dic["IS_TAX"] == null ? null : dic["IS_TAX"]);
                    this.DeliveryClause = Converter.Convert<string>(dic["TERMS"] == null ? "" : dic["TERMS"]);
                    this.IsDeclareCustoms = Converter.Convert<int?>(dic["IS_CUSTOMS"] == null ? null : dic["IS_CUSTOMS"]);
                    int? isInsure = Converter.Convert<int?>(dic["IS_INSURED"] == null ? null : dic["IS_INSURED"]);
                    // Exactly one insurance radio ends up true: option 1 for IS_INSURED = 1,
                    // option 2 for null or any other value.
                    if (isInsure != null && (int)isInsure == 1)
                    {
                        this.BuyInsurance2 = false;
                        this.BuyInsurance1 = true;
                    }
                    else
                    {
                        this.BuyInsurance2 = true;
                        this.BuyInsurance1 = false;
                    }
                    this.CustomsNumber = Converter.Convert<string>(dic["CUSTOMS_NUM"] == null ? null : dic["CUSTOMS_NUM"]);
                    //operInfo
                    this.Memo = Converter.Convert<string>(dic["MEMO"] == null ? null : dic["MEMO"]);
                    this.Memo1 = Converter.Convert<string>(dic["MEMO1"] == null ? null : dic["MEMO1"]);
                    this.Memo2 = Converter.Convert<string>(dic["MEMO2"] == null ? null : dic["MEMO2"]);
                    this.Memo3 = Converter.Convert<string>(dic["MEMO3"] == null ? null : dic["MEMO3"]);
                    this.Memo4 = Converter.Convert<string>(dic["MEMO4"] == null ? null : dic["MEMO4"]);
                    this.Memo5 = Converter.Convert<string>(dic["MEMO5"] == null ? null : dic["MEMO5"]);
                    // Updates the memo tab header when any memo has text.
                    this.CheckMemoIsEmpty();

                    //OrderTracking
                    this.OrderTrackingId = Converter.Convert<long?>(dic["ORDER_TRACKING_ID"] == null ? null : dic["ORDER_TRACKING_ID"]);
                    this.ServiceProviderName = Converter.Convert<string>(dic["SERVICE_PROVIDER_NAME"] == null ? null : dic["SERVICE_PROVIDER_NAME"]);
                    this.TrackNumber = Converter.Convert<string>(dic["TRACKING_NUM"] == null ? null : dic["TRACKING_NUM"]);
                    this.LadingNum = Converter.Convert<string>(dic["LADING_NUM"] == null ? null : dic["LADING_NUM"]);
                    this.ContainerNum = Converter.Convert<string>(dic["CONTAINER_NUM"] == null ? null : dic["CONTAINER_NUM"]);
                    this.TwoCarrier = Converter.Convert<string>(dic["TWO_CARRIER"] == null ? null : dic["TWO_CARRIER"]);
                    this.Vessel = Converter.Convert<string>(dic["VESSEL"] == null ? null : dic["VESSEL"]);
                    this.Voyage = Converter.Convert<string>(dic["VOYAGE"] == null ? null : dic["VOYAGE"]);
                    this.CheckLink = Converter.Convert<string>(dic["CHECK_LINK"] == null ? null : dic["CHECK_LINK"]);
                    this.OrderTrackingMemo = Converter.Convert<string>(dic["ORDER_TRACKING_MEMO"] == null ? null : dic["ORDER_TRACKING_MEMO"]);
                    this.Etd = Converter.Convert<DateTime?>(dic["ETD"] == null ? null : dic["ETD"]);
                    this.Eta = Converter.Convert<DateTime?>(dic["ETA"] == null ? null : dic["ETA"]);
                    this.TwoEtd = Converter.Convert<DateTime?>(dic["TWO_ETD"] == null ? null : dic["TWO_ETD"]);
                    this.TwoEta = Converter.Convert<DateTime?>(dic["TWO_ETA"] == null ? null : dic["TWO_ETA"]);
                    this.PickupDate = Converter.Convert<DateTime?>(dic["PICKUP_DATE"] == null ? null : dic["PICKUP_DATE"]);
                    this.DemolitionDate = Converter.Convert<DateTime?>(dic["DEMOLITION_DATE"] == null ? null : dic["DEMOLITION_DATE"]);
                    this.DeliveryDate = Converter.Convert<DateTime?>(dic["DELIVERY_DATE"] == null ? null : dic["DELIVERY_DATE"]);
                    this.Pod = Converter.Convert<DateTime?>(dic["POD"] == null ? null : dic["POD"]);

                    this.DeliveryExpress = Converter.Convert<string>(dic["DELIVERY_EXPRESS"] == null ? null : dic["DELIVERY_EXPRESS"]);
                    // A null IS_PICK_UP becomes 0, which selects the second pick-up radio.
                    int? isPickUp = Converter.Convert<int?>(dic["IS_PICK_UP"] == null ? 0 : dic["IS_PICK_UP"]);
                    if (isPickUp != null && (int)isPickUp == 1)
                    {
                        this.IsPickUp2 = false;
                        this.IsPickUp1 = true;
                    }
                    else
                    {
                        this.IsPickUp2 = true;
                        this.IsPickUp1 = false;
                    }

                    // The radio mappings run after all raw codes are loaded. Calling
                    // ConverSpecialProducts a second time only sets IsSelected flags that are
                    // already true.
                    this.ConverDeliveryClause();
                    this.ConverSpecialProducts();
                    this.ConverIsDeclareCustoms();
                    this.ConverIsIncludeTax();
                    // The destination type is set before the warehouse lookup, and the receiver
                    // fields are assigned after it. Saved receiver values therefore replace
                    // anything DesTypeSelectionChanged cleared or left.
                    this.ConsigneeDesType = Converter.Convert<int?>(dic["DES_TYPE"] == null ? null : dic["DES_TYPE"]);

                    if (!string.IsNullOrWhiteSpace(this.ConsigneeDes))
                    {
                        DesTypeSelectionChanged();
                    }
                    this.ConsigneeCompanyNameOrPerson = Converter.Convert<string>(dic["RECEIVER_UNIT"] == null ? null : dic["RECEIVER_UNIT"]);
                    this.ConsigneeProvince = Converter.Convert<string>(dic["RECEIVER_PROVINCE"] == null ? null : dic["RECEIVER_PROVINCE"]);
                    this.ConsigneeContactsUser = Converter.Convert<string>(dic["RECEIVER_NAME"] == null ? null : dic["RECEIVER_NAME"]);
                    this.ConsigneeCity = Converter.Convert<string>(dic["RECEIVER_CITY"] == null ? null : dic["RECEIVER_CITY"]);
                    this.ConsigneeContactPhone = Converter.Convert<string>(dic["RECEIVER_PHONE"] == null ? null : dic["RECEIVER_PHONE"]);
                    this.ConsigneeZipcode = Converter.Convert<string>(dic["RECEIVER_POSTCODE"] == null ? null : dic["RECEIVER_POSTCODE"]);
                    this.ConsigneeAddress = Converter.Convert<string>(dic["RECEIVER_ADDR"] == null ? null : dic["RECEIVER_ADDR"]);

                    this.SenderName = Converter.Convert<string>(dic["SENDER_NAME"] == null ? null : dic["SENDER_NAME"]);
                    this.SenderUnit = Converter.Convert<string>(dic["SENDER_UNIT"] == null ? null : dic["SENDER_UNIT"]);
                    this.SenderContactPhone = Converter.Convert<string>(dic["SENDER_PHONE"] == null ? null : dic["SENDER_PHONE"]);
                    this.SenderEmail = Converter.Convert<string>(dic["SENDER_EMAIL"] == null ? null : dic["SENDER_EMAIL"]);
                    this.SenderAddress = Converter.Convert<string>(dic["SENDER_ADDR"] == null ? null : dic["SENDER_ADDR"]);
                }

                // The pre-order total and the log query run off the UI thread; the completion
                // handler then continues on the thread that started the worker.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    try
                    {
                        QueryPreOrderTotalAmout(Id);
                        this.QueryOperLog(this.Id == null ? 0 : Id);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                };
                worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    // Pre-boxes are walked from last to first. Each queryPreSkuByBoxId call
                    // replaces ItemPreSKUData and caches it, so after the loop ItemPreSKUData
                    // holds the SKUs of row 0, the row marked selected.
                    if (this.ItemPreBoxsData != null && this.ItemPreBoxsData.Rows.Count > 0)
                    {
                        for (int i = ItemPreBoxsData.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow dr = this.ItemPreBoxsData.Rows[i];
                            if (i == 0)
                            {
                                dr["IsSelected"] = true;
                            }
                            int? boxId = Converter.Convert<int?>(dr["ID"] == null ? null : dr["ID"]);
                            if (boxId != null)
                            {
                                //查询对应sku
                                string boxNum = Converter.Convert<string>(dr["PACKING_NO"] == null ? null : dr["PACKING_NO"]);
                                // A null box STATUS is treated as 1, matching the NVL default in
                                // queryPreBoxItem.
                                int? boxStatus = Converter.Convert<int?>(dr["STATUS"] == null ? 1 : dr["STATUS"]);
                                queryPreSkuByBoxId(boxId, boxNum, boxStatus);
                            }
                        }
                    }
                    else
                    {
                        // With no pre-boxes, the SKU grid is loaded for box 0 with an empty box
                        // number, which is not cached.
                        queryPreSkuByBoxId(0, "", null);
                    }
                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the package tab: packages whose status is null, their details and an appended
        /// total row. In the SQL, VOLUME is L*W*H/1,000,000 and VOLUME_WEIGHT is L*W*H divided by
        /// the channel's VOLUMETRIC_METHOD (1 when null), rounded to 3 places. Example: 50×40×30 =
        /// 60000 gives VOLUME 0.06 and, with a divisor of 6000, VOLUME_WEIGHT 10.000.
        /// </summary>
        private void packgeData(long? id)
        {
            try
            {
                string packageSql = string.Format(@"
                                            SELECT
                                              P.ID,
                                              P.CREATE_DATE,
                                              P.PACKAGE_NO,
                                              P.MEMO,
                                              P.BOXES,
                                              P.WEIGHT,
                                              P.LENGTH,
                                              P.WIDTH,
                                              P.HEIGHT,
                                               '' AS BILLING_WEIGHT,
                                             -- NVL(P.LENGTH,0) || '*' || NVL(P.WIDTH,0) || '*' || NVL(P.HEIGHT,0) AS S_VOLUME,
                                              (NVL(P.LENGTH,0)*NVL(P.WIDTH,0)*NVL(P.HEIGHT,0)/1000000) AS VOLUME,
                                              ROUND((NVL(P.LENGTH,0)*NVL(P.WIDTH,0)*NVL(P.HEIGHT,0)/NVL(PC.VOLUMETRIC_METHOD,1)),3) AS VOLUME_WEIGHT
                                               FROM T_PACKAGE P
                                                LEFT JOIN T_ORDER O ON O.ID=P.ORDER_ID
                                              LEFT JOIN T_PRODUCT_CHANNEL PC ON PC.CODE =O.EXPRESS_MODEL_CODE
                                            WHERE p.status is null and P.ORDER_ID ={0} ", id);
                this.PackageDataTable = DataRequest.Query(packageSql, DataColumnUtils.IsSelectedDefaultFalse);
            

            // Detail rows take NAME and ALIAS from cargo grouped by SKU, using MIN so that each
            // SKU joins to a single name.
            string packageItemSql = string.Format(@"  SELECT
                                                  PD.ID AS PACKAGE_DETAIL_ID,
                                                  PD.PACKAGE_ID,
                                                  PD.SKU,
                                                  PD.SEND_QTY AS ACTUAL_QUANTITY,
                                                  PD.MEMO,
                                                  CC.NAME,
                                                  CC.ALIAS,
                                                  P.ORDER_ID
                                                    FROM T_PACKAGE_DETAIL PD,(SELECT C.SKU,MIN(C.NAME) AS NAME,MIN(C.ALIAS) AS ALIAS FROM T_CARGO C GROUP BY C.SKU) CC,
                                                    T_PACKAGE P
                                                    WHERE PD.SKU=CC.SKU AND P.ID=PD.PACKAGE_ID and P.STATUS IS NULL AND P.ORDER_ID ={0}", id);
                this.PackageSaveItemTable = DataRequest.Query(packageItemSql, DataColumnUtils.IsSelectedDefaultFalse);
                // Billing weight is the larger of total weight and total volume weight; on a tie
                // the volume weight is used. Example: weights 12 and 8 with volume weights 10 and
                // 15 give 20 against 25, so billing weight is 25.
                if (PackageDataTable.Rows.Count > 0)
                {
                    decimal? totalWeight = 0.0m, totalOrderVolume1 = 0.0m, totalOrderVolume2 = 0.0m, billWeight = 0.0m;
                    foreach (DataRow dataRow in PackageDataTable.Rows)
                    {
                        totalWeight = totalWeight + Converter.Convert<decimal?>(dataRow["WEIGHT"] == null ? 0 : dataRow["WEIGHT"]);
                        totalOrderVolume1 = totalOrderVolume1 + Converter.Convert<decimal?>(dataRow["VOLUME"] == null ? 0 : dataRow["VOLUME"]);
                        totalOrderVolume2 = totalOrderVolume2 + Converter.Convert<decimal?>(dataRow["VOLUME_WEIGHT"] == null ? 0 : dataRow["VOLUME_WEIGHT"]);
                    }
                    if (totalWeight > totalOrderVolume2)
                    {
                        billWeight = totalWeight;
                    }
                    else
                    {
                        billWeight = totalOrderVolume2;
                    }
                    if (PackageDic == null)
                    {
                        PackageDic = new Dictionary<string, object>();
                    }
                    PackageDic["WEIGHT"] = totalWeight;
                    PackageDic["VOLUME"] = totalOrderVolume1;
                    PackageDic["VOLUME_WEIGHT"] = totalOrderVolume2;
                    PackageDic["BILLING_WEIGHT"] = billWeight;
                    // The total row is marked by "总计" in CREATE_DATE, which RemovePackage and
                    // Apply test to skip it. Each call reloads the table, so only one total row
                    // exists.
                    DataRow dr = PackageDataTable.NewRow();
                    dr["CREATE_DATE"] = "总计";
                    dr["WEIGHT"] = totalWeight;
                    dr["VOLUME"] = totalOrderVolume1;
                    dr["VOLUME_WEIGHT"] = totalOrderVolume2;
                    dr["BILLING_WEIGHT"] = billWeight;
                    // The summed package volume and billing weight replace the order's actual
                    // volume and scale weight in the form.
                    this.RealOrderVolume = totalOrderVolume1;
                    this.ScaleWeight = billWeight;
                    PackageDataTable.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 查询箱单信息
        /// </summary>
        /// <param name="id"></param>
        private void queryBoxItem(long? id)
        {
            // Loads the packing-list tab and its cargo, leaving out boxes with status 0, then sums
            // the weight columns. BILLING_WEIGHT uses decode on the sign of actual weight minus
            // volume weight: a positive difference keeps the actual weight, otherwise the volume
            // weight rounded to a whole number. Example: 9.5 against 10.4 gives 10, and 12 against
            // 10.4 gives 12.
            try
            {
                string boxSql = string.Format(@"
                                                SELECT PL.ID,
                                               PL.ORDER_ID,
                                               PL.PACKING_NO,
                                               PL.WEIGHT,
                                               PL.ACTUAL_LENGTH,
                                               PL.ACTUAL_WIDTH,
                                               PL.ACTUAL_HEIGHT,
                                               PL.ACTUAL_WEIGHT,
                                               NVL(PL.STATUS, 1) AS STATUS,
                                                (NVL(PL.ACTUAL_LENGTH,0)*NVL(PL.ACTUAL_WIDTH,0)*NVL(PL.ACTUAL_HEIGHT,0)) AS VOLUME,
                                              ROUND((NVL(PL.ACTUAL_LENGTH,0)*NVL(PL.ACTUAL_WIDTH,0)*NVL(PL.ACTUAL_HEIGHT,0)/NVL(PC.VOLUMETRIC_METHOD,1)),3) AS VOLUME_WEIGHT,
                                             decode(sign(PL.ACTUAL_WEIGHT-ROUND((NVL(PL.ACTUAL_LENGTH, 0) * NVL(PL.ACTUAL_WIDTH, 0) *
                                             NVL(PL.ACTUAL_HEIGHT, 0) / NVL(PC.VOLUMETRIC_METHOD, 1)),
                                             3)),1,PL.ACTUAL_WEIGHT,ROUND((NVL(PL.ACTUAL_LENGTH, 0) * NVL(PL.ACTUAL_WIDTH, 0) *
                                             NVL(PL.ACTUAL_HEIGHT, 0) / NVL(PC.VOLUMETRIC_METHOD, 1)))) as BILLING_WEIGHT
                                          FROM T_PACKING_LIST PL
                                                LEFT JOIN T_ORDER O ON O.ID=PL.ORDER_ID
                                              LEFT JOIN T_PRODUCT_CHANNEL PC ON PC.CODE =O.EXPRESS_MODEL_CODE
                                         WHERE 1 = 1 and pl.status !=0 AND PL.ORDER_ID = {0} ORDER BY PL.PACKING_NO  ", id);
                string skuSql = string.Format(@"SELECT ID,
                                               PACKING_LIST_ID,
                                               SKU,
                                               NAME,
                                               ALIAS,
                                               HS_CODE,
                                               IS_CHARGED,
                                               ACTUAL_QUANTITY,
                                               UNIT,
                                               VALUE,
                                               STATUS,
                                               CREATE_USER,
                                               CREATE_DATE,
                                               MODIFY_USER,
                                               MODIFY_DATE,
                                               WEIGHT,
                                               MODEL,
                                               BRAND,
                                               MATERIAL,
                                               MATERIAL_ALIAS,
                                               PURPOSE,
                                               PURPOSE_ALIAS
                                          FROM T_CARGO C WHERE C.PACKING_LIST_ID IN (SELECT PL.ID FROM T_PACKING_LIST PL WHERE  pl.status !=0 and PL.ORDER_ID={0}) order by PACKING_LIST_ID", id);
                this.ItemBoxsData = DataRequest.Query(boxSql, DataColumnUtils.IsSelectedDefaultFalse);
                this.ItemSaveSkuData = DataRequest.Query(skuSql, DataColumnUtils.IsSelectedDefaultFalse);
                // The three totals are reset first, so reloading does not add onto earlier sums;
                // null cells count as 0.
                if (ItemBoxsData != null)
                {
                    this.BoxsActualWeight = 0.0m;
                    this.BoxsVolumetricWeight = 0.0m;
                    this.BoxsBillWeight = 0.0m;
                    foreach (DataRow dataRow in ItemBoxsData.Rows)
                    {
                        this.BoxsActualWeight = this.BoxsActualWeight + (Converter.Convert<decimal?>(dataRow["ACTUAL_WEIGHT"]) ?? 0.0m);
                        this.BoxsVolumetricWeight = this.BoxsVolumetricWeight + (Converter.Convert<decimal?>(dataRow["VOLUME_WEIGHT"]) ?? 0.0m);
                        this.BoxsBillWeight = this.BoxsBillWeight + (Converter.Convert<decimal?>(dataRow["BILLING_WEIGHT"]) ?? 0.0m);
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 查询预申报箱单信息
        /// </summary>
        /// <param name="id"></param>
        private void queryPreBoxItem(long? id)
        {
            // Loads pre-declared boxes ordered by PACKING_NO. STATUS defaults to 1 and the
            // IS_CHARGED, IS_MAGNETIC and IS_DANGEROUS flags default to 0 when null.
            try
            {
                string boxSql = string.Format(@"SELECT   PL.ID,
                                                       PL.ORDER_ID,
                                                       PL.PACKING_NO,
                                                       PL.WEIGHT,
                                                       PL.LENGTH,
                                                       PL.WIDTH,
                                                       PL.HEIGHT,
                                                       NVL(PL.STATUS,1) AS STATUS,
                                                        PL.RESERVATION_NUM,
                                                        PL.AMAZON_FBA_NUM,
                                                        NVL(PL.IS_CHARGED,0) AS IS_CHARGED,
                                                        NVL(PL.IS_MAGNETIC,0) AS IS_MAGNETIC,
                                                        NVL(PL.IS_DANGEROUS,0) AS IS_DANGEROUS
                                                  FROM T_PACKING_LIST_PRE PL
                                                 WHERE 1=1
                                                   AND PL.ORDER_ID = {0} ORDER BY PL.PACKING_NO ", id);
                this.ItemPreBoxsData = DataRequest.Query(boxSql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 检查备注是否为空
        /// </summary>
        private void CheckMemoIsEmpty()
        {
            // Counts the non-blank fields among Memo1 to Memo5. Example: two filled memos give a
            // header of the MemoInfo text followed by " +2", in red. With zero, the title and
            // colour are left as they were.
            int count = 0;
            if (!string.IsNullOrWhiteSpace(Memo1))
            {
                count++;
            }
            if (!string.IsNullOrWhiteSpace(Memo2))
            {
                count++;
            }
            if (!string.IsNullOrWhiteSpace(Memo3))
            {
                count++;
            }
            if (!string.IsNullOrWhiteSpace(Memo4))
            {
                count++;
            }
            if (!string.IsNullOrWhiteSpace(Memo5))
            {
                count++;
            }
            if (count > 0)
            {
                MemoInfoTitle = string.Concat(Language.Get("Lang.MemoInfo"), " +", count);
                MemoInfoTitleForeground = "Red";
            }
        }

        //查询物流信息
        private void queryOrderTrackinglist(long? orderId)
        {
            // A null order id becomes 0 so the SQL text stays valid and matches no rows.
            if (orderId == null)
            {
                orderId = 0;
            }
            string sql = string.Format(@"SELECT  TI.ID,
                                         TI.ORDER_ID,
                                         TI.SOURCE,
                                         TI.TIME,
                                         TI.LOCATION,
                                         TI.INFO,
                                         TI.LOCAL_INFO,
                                         TI.STANDARD_INFO,
                                         TI.STANDARD_LOCATION,
                                         TI.STATUS,
                                         TI.MEMO,
                                         TI.CREATE_USER,
                                         TI.CREATE_DATE,
                                         TI.MODIFY_USER,
                                         TI.MODIFY_DATE
                                            FROM T_TRACKING_ITEM TI 
                                            WHERE TI.ORDER_ID = {0} ORDER BY TI.TIME DESC
                                        ", orderId);
            this.OrdertrackingData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it; false tells the
            // caller nothing was saved.
            win.DialogResult = false;
        }

        /// <summary>
        /// Builds the update payload from the normal, receiver, sender and memo helpers plus the
        /// attachment list, and posts it through Update. The helpers use Dictionary.Add, so the
        /// keys across all of them must stay distinct or Add throws.
        /// </summary>
        public void UpdateInformation(Window win)
        {
            try
            {
                Dictionary<string, object> map = new Dictionary<string, object>();
                nomalData(map);
                ReceiverData(map);
                SenderData(map);
                MemoData(map);
                // OrderEnclosureData returns null when there are no attachment rows, so the
                // payload then carries orderAttachmentList as null.
                map.Add("orderAttachmentList", OrderEnclosureData());
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(map);
                Update(win, json);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Posts the JSON to /order/update. Success closes the dialog with DialogResult true so the
        /// caller can refresh; failure shows the server message and keeps the window open.
        /// </summary>
        private void Update(Window win, string data)
        {
            try
            {
                var ret = DataRequest.Post<int?>("/order/update", data);
                if (ret.Status == "success")
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + ret.Message);
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="win"></param>
        public void Add(Window win)
        {
            // Checks the required fields in order and reports the first one missing: client,
            // declared pieces, customs flag, then province, city, zip code and address. The
            // payload omits the memo fields that UpdateInformation sends.
            try
            {
                if (this.ClientId == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.ClientMessage"));
                    return;
                }
                if (this.Pieces2 == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.PrePieces"));
                    return;
                }
                if (this.IsDeclareCustoms == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.IsDeclareCustoms"));
                    return;
                }
                if (string.IsNullOrEmpty(ConsigneeProvince))
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.Province/State"));
                    return;
                }
                if (string.IsNullOrEmpty(ConsigneeCity))
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.City"));
                    return;
                }
                if (string.IsNullOrEmpty(ConsigneeZipcode))
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.Zipcode"));
                    return;
                }
                if (string.IsNullOrEmpty(ConsigneeAddress))
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.Address"));
                    return;
                }
                Dictionary<string, object> map = new Dictionary<string, object>();
                nomalData(map);
                SenderData(map);
                ReceiverData(map);
                List<object> values = OrderEnclosureData();
                map.Add("orderAttachmentList", values);
                string json = JsonConvert.SerializeObject(map);
                var ret = DataRequest.Post<int?>("/order/add", json);
                if (ret.Status == "success")
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + ret.Message);
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 应用
        /// </summary>
        public void Apply()
        {
            // Acts on the active tab. On the packing-list tab it posts every row's actual weight
            // and dimensions and then reloads. SelectedItem must hold a TabItem, since the cast
            // and Header access fail on null.
            if (((TabItem)SelectedItem).Header.ToString() == Language.Get("Lang.PackingList"))
            {
                List<object> listParams = new List<object>();
                // With no rows, a single entry carrying only orderId and empty strings is posted
                // instead of an empty list.
                if (ItemBoxsData.Rows.Count > 0)
                {
                    foreach (DataRow row in ItemBoxsData.Rows)
                    {
                        var param = new
                        {
                            orderId = this.Id,
                            packingNo = Converter.Convert<string>(row["PACKING_NO"]),
                            actualWeight = Converter.Convert<decimal?>(row["ACTUAL_WEIGHT"]),
                            actualLength = Converter.Convert<decimal?>(row["ACTUAL_LENGTH"]),
                            actualWidth = Converter.Convert<decimal?>(row["ACTUAL_WIDTH"]),
                            actualHeight = Converter.Convert<decimal?>(row["ACTUAL_HEIGHT"]),
                        };
                        listParams.Add(param);
                    }
                }
                else
                {
                    var param = new
                    {
                        orderId = this.Id,
                        packingNo = "",
                        actualWeight = "",
                        actualLength = "",
                        actualWidth = "",
                        actualHeight = ""
                    };
                    listParams.Add(param);
                }

                try
                {
                    string jsonContent = JsonConvert.SerializeObject(listParams);
                    var ret = DataRequest.Post<int?>("/order/batchUpdateBox", jsonContent);
                    if (ret.Status == "success")
                    {
                        System.Windows.MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + ret.Message);
                    }
                    // Reloads even when the post failed, so the grid and totals show what the
                    // server now holds.
                    queryBoxItem(this.Id == null ? 0 : Id);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return;
                }
            }
            // On the package tab, every package except the total row is posted, then packgeData
            // rebuilds the table and its total row.
            if (((TabItem)SelectedItem).Header.ToString() == Language.Get("Lang.ApackgeList"))
            {
                List<object> listParams = new List<object>();
                if (PackageDataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in PackageDataTable.Rows)
                    {
                        if (row["CREATE_DATE"].ToString() == "总计")
                            continue;
                        var param = new
                        {
                            orderId = this.Id,
                            packageNo = Converter.Convert<string>(row["PACKAGE_NO"]),
                            weight = Converter.Convert<decimal?>(row["WEIGHT"]),
                            length = Converter.Convert<decimal?>(row["LENGTH"]),
                            width = Converter.Convert<decimal?>(row["WIDTH"]),
                            height = Converter.Convert<decimal?>(row["HEIGHT"]),
                            memo = Converter.Convert<string>(row["MEMO"])
                        };
                        listParams.Add(param);
                    }
                }
                else
                {
                    // With no package rows nothing is posted.
                    return;
                }
                try
                {
                    string jsonContent = JsonConvert.SerializeObject(listParams);
                    var ret = DataRequest.Post<int?>("/order/batchUpdatePackage", jsonContent);
                    if (ret.Status == "success")
                    {
                        System.Windows.MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + ret.Message);
                    }
                    packgeData(this.Id == null ? 0 : Id);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Opens the client picker; on OK it stores the chosen client and copies that client's
        /// sender details into the sender fields.
        /// </summary>
        public void Client()
        {
            try
            {
                ClientSelectWindow win = new ClientSelectWindow();
                if (win.ShowDialog() == true)
                {
                    this.ClientId = Converter.Convert<int?>(win.ClientId);
                    this.ClientName = win.ClientName;
                    GetRecipientInformation(this.ClientId);
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Sets CheckInBeginDate to the current local time.
        /// </summary>
        public void UpdateDate1()
        {
            this.CheckInBeginDate = DateTime.Now;
        }

        /// <summary>
        /// Sets CheckInDate to the current local time, which nomalData posts as storageDate.
        /// </summary>
        public void UpdateDate2()
        {
            this.CheckInDate = DateTime.Now;
        }
        /// <summary>
        /// 更换前保存旧的sku数据
        /// </summary>

        private void saveOldSkuItems2()
        {
            // Saves the currently shown SKU table under the box number in its first row, so edits
            // survive switching boxes. Remove then Add replaces an existing entry. An empty table
            // is not cached.
            if (ItemPreSKUData != null)
            {
                if (ItemPreSKUData.Rows.Count > 0)
                {
                    BeforePreBoxNum = ItemPreSKUData.Rows[0]["BOX_NUM"].ToString();
                    SkuPreMap.Remove(BeforePreBoxNum);
                    SkuPreMap.Add(BeforePreBoxNum, ItemPreSKUData);
                }
            }
        }

        /// <summary>
        /// Switches the SKU grid to the clicked pre-box. The current grid is stored first, then the
        /// cached table is reused if present. The server is queried when there is no entry or the
        /// entry has no rows. Example: a cached "B1" with three rows is shown without a query; an
        /// empty cached table is fetched again.
        /// </summary>
        public void ClickBoxLine2()
        {
            try
            {
                if (PreBoxRow == null)
                {
                    return;
                }

                saveOldSkuItems2();
                string boxNum = Converter.Convert<string>(PreBoxRow.Row["PACKING_NO"]);
                // A missing ID becomes 0 and a missing STATUS becomes 1.
                int? boxId = Converter.Convert<int?>(PreBoxRow.Row["ID"] == null ? 0 : PreBoxRow.Row["ID"]);
                int? status = Converter.Convert<int?>(PreBoxRow.Row["STATUS"] == null ? 1 : PreBoxRow.Row["STATUS"]);
                if (string.IsNullOrEmpty(boxNum))
                {
                    // Rows without a box number are queried with their ID replaced by 0 and are
                    // not cached, because queryPreSkuByBoxId caches only non-empty box numbers.
                    queryPreSkuByBoxId(0, boxNum, status);
                    return;
                }
                if (SkuPreMap.ContainsKey(boxNum))
                {
                    ItemPreSKUData = SkuPreMap[boxNum];
                }

                if (!SkuPreMap.ContainsKey(boxNum) || ItemPreSKUData == null || ItemPreSKUData.Rows.Count == 0)
                {
                    queryPreSkuByBoxId(boxId, boxNum, status);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 查询箱单下的sku信息
        /// </summary>
        /// <param name="boxId"></param>
        /// <param name="boxNum"></param>
        private void queryPreSkuByBoxId(int? boxId, string boxNum, int? boxStatus)
        {
            // Fetches the T_CARGO_PRE rows of one pre-box and adds the box number and box status
            // as extra columns with the given values, so saveOldSkuItems2 can later read BOX_NUM
            // from the table itself.
            try
            {
                string sql = string.Format(@"
                        SELECT
                            ID,
                            PACKING_LIST_ID,
                            SKU,
                            NAME,
                            ALIAS,
                            HS_CODE,
                            IS_CHARGED,
                            QUANTITY,
                            UNIT,
                            VALUE,
                            STATUS,
                            CREATE_USER,
                            CREATE_DATE,
                            MODIFY_USER,
                            MODIFY_DATE,
                           
                            WEIGHT,
                            MODEL,
                            BRAND,
                            MATERIAL,
                            MATERIAL_ALIAS,
                            PURPOSE,
                            PURPOSE_ALIAS
                            FROM T_CARGO_PRE
                            WHERE PACKING_LIST_ID = '{0}'
                        ", boxId);
                ItemPreSKUData = DataRequest.Query(sql, DataColumnUtils.Create("BOX_NUM", boxNum), DataColumnUtils.Create("BOX_STATUS", boxStatus), DataColumnUtils.IsSelectedDefaultFalse);
                if (!string.IsNullOrEmpty(boxNum))
                {
                    // The indexer overwrites any earlier entry for the same box number.
                    SkuPreMap[boxNum] = ItemPreSKUData;
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Copies the order header into the payload. The UnConver calls come first so that radio
        /// and checkbox choices are written into DeliveryClause, SpecialProducts, GoodsType,
        /// IsDeclareCustoms and IsIncludeTax before those values are read.
        /// </summary>
        private void nomalData(Dictionary<string, object> map)
        {
            UnConverDeliveryClause();
            UnConverSpecialProducts();
            UnConverGoodsType();
            UnConverIsDeclareCustoms();
            UnConverIsIncludeTax();
            map.Add("id", this.Id);
            map.Add("clientId", this.ClientId);
            map.Add("departure", this.StartStation);
            map.Add("referNum", this.ReferenceNo);
            map.Add("fbaNum", this.FbaNum);
            map.Add("reservationNum", this.FbaReservationNum);
            map.Add("fbaWarehousingCode", this.FbaWarehousingCode);
            map.Add("productChannelCode", this.ProductChannelCode);
            map.Add("des", this.ConsigneeDes);
            map.Add("trackingNum", this.TrackNumber);

            map.Add("pieces", this.Pieces2);
            map.Add("actualPieces", this.Pieces1);
            map.Add("actualLength", this.Length1);
            map.Add("actualWidth", this.Width1);
            map.Add("actualHeight", this.Height1);
            map.Add("volume", this.PreOrderVolume);
            map.Add("actualVolume", this.RealOrderVolume);
            map.Add("weight", this.Weight2);
            map.Add("actualWeight", this.Weight1);

            map.Add("isTax", this.IsIncludeTax);
            map.Add("isCustoms", this.IsDeclareCustoms);
            // isPickUp and isInsured are 1 only when the first radio is true; null and false both
            // give 0.
            map.Add("isPickUp", this.IsPickUp1 == null ? 0 : this.IsPickUp1 == true ? 1 : 0);
            map.Add("isInsured", this.BuyInsurance1 == null ? 0 : this.BuyInsurance1 == true ? 1 : 0);
            map.Add("customsNum", this.CustomsNumber);
            map.Add("waybillNum", this.WaybillNumber);
            map.Add("desType", this.ConsigneeDesType);
            map.Add("specialGoods", this.SpecialProducts);
            map.Add("terms", this.DeliveryClause);
            map.Add("itemType", this.GoodsType);
            map.Add("memo", this.Memo);
            map.Add("deliveryType", this.DeliveryType);
            // storageDate and outDate are added only when set, so the JSON leaves those keys out
            // rather than sending null.
            if (this.CheckInDate != null)
            {
                map.Add("storageDate", this.CheckInDate.Value.ToString("yyyy-MM-dd"));
            }
            if (this.OutDate != null)
            {
                map.Add("outDate", this.OutDate.Value.ToString("yyyy-MM-dd"));
            }
            map.Add("serviceProvider", this.ServiceProviderName);
            map.Add("pod", this.Pod == null ? null : this.Pod.Value.ToString("yyyy-MM-dd"));
            map.Add("deliveryExpress", this.DeliveryExpress);
            map.Add("volumetricWeightDescription", this.VolumetricWeightDescription);
        }

        /// <summary>
        /// Adds the five sender fields to the payload under their server key names.
        /// </summary>
        private void SenderData(Dictionary<string, object> map)
        {
            map.Add("senderName", this.SenderName);
            map.Add("senderAddr", this.SenderAddress);
            map.Add("senderEmail", this.SenderEmail);
            map.Add("senderPhone", this.SenderContactPhone);
            map.Add("senderUnit", this.SenderUnit);
        }

        /// <summary>
        /// Maps the consignee properties to the server's receiver keys.
        /// </summary>
        private void ReceiverData(Dictionary<string, object> map)
        {
            map.Add("receiverName", this.ConsigneeContactsUser);
            map.Add("receiverUnit", this.ConsigneeCompanyNameOrPerson);
            map.Add("receiverAddr", this.ConsigneeAddress);
            map.Add("receiverCity", this.ConsigneeCity);
            map.Add("receiverPostcode", this.ConsigneeZipcode);
            map.Add("receiverProvince", this.ConsigneeProvince);
            map.Add("receiverPhone", this.ConsigneeContactPhone);
        }

        /// <summary>
        /// Adds Memo1 to Memo5; only UpdateInformation calls this.
        /// </summary>
        private void MemoData(Dictionary<string, object> map)
        {
            map.Add("memo1", this.Memo1);
            map.Add("memo2", this.Memo2);
            map.Add("memo3", this.Memo3);
            map.Add("memo4", this.Memo4);
            map.Add("memo5", this.Memo5);
        }

        /// <summary>
        /// 封装附件
        /// </summary>
        /// <returns></returns>
        private List<object> OrderEnclosureData()
        {
            // Turns each attachment row into an object with id, orderId, name, path and memo.
            // Newly uploaded rows have no ID and are sent that way, which is how the save links
            // them to the order. No rows gives null, not an empty list.
            if (this.EnclosureData == null || this.EnclosureData.Rows.Count == 0)
            {
                return null;
            }
            List<object> list = new List<object>();
            foreach (DataRow dataRow in this.EnclosureData.Rows)
            {
                var param = new
                {
                    id = dataRow["ID"] == null ? null : dataRow["ID"],
                    orderId = dataRow["ORDER_ID"] == null ? null : dataRow["ORDER_ID"],
                    name = dataRow["NAME"] == null ? "" : dataRow["NAME"],
                    path = dataRow["PATH"] == null ? "" : dataRow["PATH"],
                    memo = dataRow["MEMO"] == null ? "" : dataRow["MEMO"]
                };
                list.Add(param);
            }
            return list;
        }
        /// <summary>
        /// 转换含税选择
        /// </summary>

        private void ConverIsIncludeTax()
        {
            // Maps the stored tax code onto the radios: 1 selects option 1, and 0, null or any
            // other value selects option 2.
            if (this.IsIncludeTax == 1)
            {
                this.IsIncludeTax1 = true;
            }
            else if (this.IsIncludeTax == 0)
            {
                this.IsIncludeTax2 = true;
            }
            else
            {
                this.IsIncludeTax2 = true;
            }
        }

        /// <summary>
        /// 将界面的含税转换成数据库需要的
        /// </summary>
        private void UnConverIsIncludeTax()
        {
            // Writes 1 for option 1 and 0 for option 2. With neither radio true, IsIncludeTax
            // keeps its value.
            if (this.IsIncludeTax1)
            {
                this.IsIncludeTax = 1;
            }
            else if (this.IsIncludeTax2)
            {
                this.IsIncludeTax = 0;
            }
        }
        /// <summary>
        /// 转换交货条款选择数据
        /// </summary>
        private void ConverDeliveryClause()
        {
            // "DDP" selects the first clause radio and "DDU" the second; any other text leaves
            // both radios unchanged.
            if ("DDP".Equals(this.DeliveryClause))
            {
                this.DeliveryClause1 = true;
            }
            else if ("DDU".Equals(this.DeliveryClause))
            {
                this.DeliveryClause2 = true;
            }
        }

        /// <summary>
        /// Writes the radio choice back as "DDP" or "DDU". With neither selected, DeliveryClause
        /// keeps its loaded text.
        /// </summary>
        private void UnConverDeliveryClause()
        {
            if (this.DeliveryClause1)
            {
                this.DeliveryClause = "DDP";
            }
            else if (this.DeliveryClause2)
            {
                this.DeliveryClause = "DDU";
            }
        }
        /// <summary>
        /// 转换报关选择数据
        /// </summary>

        private void ConverIsDeclareCustoms()
        {
            // 1 selects the declare radio; 0, null or any other value selects the not-declared
            // radio.
            if (this.IsDeclareCustoms == 1)
            {
                this.IsDeclareCustoms1 = true;
            }
            else if (this.IsDeclareCustoms == 0)
            {
                this.IsDeclareCustoms2 = true;
            }
            else
            {
                this.IsDeclareCustoms2 = true;
            }
        }

        /// <summary>
        /// Stores 1 for declaring and 0 for not declaring; with neither radio true the value is
        /// left as is.
        /// </summary>
        private void UnConverIsDeclareCustoms()
        {
            if (this.IsDeclareCustoms1)
            {
                this.IsDeclareCustoms = 1;
            }
            else if (this.IsDeclareCustoms2)
            {
                this.IsDeclareCustoms = 0;
            }
        }

        /// <summary>
        /// 解析特殊商品
        /// </summary>
        private void ConverSpecialProducts()
        {
            // Splits the SpecialProducts sum into single-bit values and marks the matching
            // options. Example: 6 is "110" in binary; the '1' at position 0 becomes "100" (4), the
            // '1' at position 1 becomes "10" (2), and the '0' is skipped, so options with codes 4
            // and 2 are selected. It only sets flags and never clears them.
            if (this.SpecialProducts == null)
            {
                return;
            }
            //转成二进制
            string value = Convert.ToString((int)this.SpecialProducts, 2);
            List<string> list = new List<string>();
            for (int i = 0; i < value.Length; i++)
            {
                string tempValue = "";
                if ("1".Equals(value[i].ToString()))
                {
                    tempValue = "1";
                    for (int j = i + 1; j < value.Length; j++)
                    {
                        tempValue += "0";
                    }
                }
                if (!string.IsNullOrEmpty(tempValue))
                {
                    list.Add(tempValue);
                }
            }
            if (list.Count > 0)
            {
                foreach (var care in list)
                {
                    //设置某些列为checked值
                    int code = Convert.ToInt32(care, 2);
                    foreach (var product in this.SpecialProductsList)
                    {
                        if (code == product.Code)
                        {
                            product.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds up the codes of the selected options; for codes 4 and 2 the result is 6. When
        /// nothing is selected the sum is 0 and SpecialProducts keeps its earlier value; an empty
        /// option list sets it to null.
        /// </summary>
        private void UnConverSpecialProducts()
        {
            if (this.SpecialProductsList == null || this.SpecialProductsList.Count == 0)
            {
                this.SpecialProducts = null;
                return;
            }
            int result = 0;
            foreach (var goodType in this.SpecialProductsList)
            {
                if (goodType.IsSelected)
                {
                    result += (int)goodType.Code;
                }
            }
            if (result != 0)
            {
                this.SpecialProducts = result;
            }
        }

        /// <summary>
        /// Same summing rule as UnConverSpecialProducts, applied to GoodsTypeList and GoodsType.
        /// </summary>
        private void UnConverGoodsType()
        {
            if (this.GoodsTypeList == null || this.GoodsTypeList.Count == 0)
            {
                this.GoodsType = null;
                return;
            }
            int result = 0;
            foreach (var goodType in this.GoodsTypeList)
            {
                if (goodType.IsSelected)
                {
                    result += (int)goodType.Code;
                }
            }
            if (result != 0)
            {
                this.GoodsType = result;
            }
        }

        /// <summary>
        /// Same bit-splitting rule as ConverSpecialProducts. Example: 5 is "101", giving "100" (4)
        /// and "1" (1), so goods types 4 and 1 are marked.
        /// </summary>
        private void ConverGoodsType()
        {
            if (this.GoodsType == null)
            {
                return;
            }
            //转成二进制
            string value = Convert.ToString((int)this.GoodsType, 2);
            List<string> list = new List<string>();
            for (int i = 0; i < value.Length; i++)
            {
                string tempValue = "";
                if ("1".Equals(value[i].ToString()))
                {
                    tempValue = "1";
                    for (int j = i + 1; j < value.Length; j++)
                    {
                        tempValue += "0";
                    }
                }
                if (!string.IsNullOrEmpty(tempValue))
                {
                    list.Add(tempValue);
                }
            }
            if (list.Count > 0)
            {
                foreach (var care in list)
                {
                    //设置某些列为checked值
                    int code = Convert.ToInt32(care, 2);
                    foreach (var goodType in this.GoodsTypeList)
                    {
                        if (code == goodType.Code)
                        {
                            goodType.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 导出操作日志
        /// </summary>
        public void Export()
        {
            // Exports only on the operation-log tab. It opens a non-modal export window with
            // modifier, time, type and parameter columns, and the TYPE values are shown through
            // the LogType resource names.
            if (((TabItem)SelectedItem).Header.ToString() == Language.Get("Lang.OperLog"))
            {
                // A table with no columns means the log was never loaded, which is reported as an
                // empty query.
                if (this.LogListData == null || this.LogListData.Columns.Count == 0)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.QueryEmpty"));
                    return;
                }
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Modifier"), "MODIFY_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModificationTime"), "MODIFY_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperLogType"), "TYPE", new ExcelGridConverter((object value) =>
                {
                    return ResourceUtils.Enum("LogType", value);
                })));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperLogParam"), "PARAM"));
                global::Controls.ExportWindow win = new global::Controls.ExportWindow();
                global::Controls.ViewModels.ExportViewModel exportViewModel = win.DataContext as global::Controls.ViewModels.ExportViewModel;
                exportViewModel.DataSouce = this.LogListData;
                exportViewModel.Columns = columns;
                exportViewModel.Name = Language.Get("Lang.OperLog");
                win.Show();
            }
        }

        /// <summary>
        /// 查询仓库数据
        /// </summary>
        /// <param name="des"></param>
        private void QueryWarehouseByDes(string des)
        {
            // Loads warehouses of the given country from T_WAREHOUSE into WarehousingList and
            // WarehouseDic. Single quotes are doubled before the value is placed in the SQL
            // literal. SaveDataWarehouse ends up pointing at the same collection object as
            // WarehousingList.
            try
            {
                DataTable dt = DataRequest.Query(string.Format(@"select   w.id,
                                                       w.code,
                                                       w.name,
                                                       w.country,
                                                       w.state,
                                                       w.city,
                                                       w.address,
                                                       w.zip_code,
                                                       w.status,
                                                       w.memo,
                                                       w.contact_person,
                                                       w.contact_phone
                                                  from t_warehouse w
                                                 where w.country = '{0}'", des == null ? null : des.Replace("'", "''")));
                this.WarehousingList = new ObservableCollection<Warehouse>();
                WarehouseDic = new Dictionary<string, object>();
                if (dt != null && dt.Rows.Count > 0)
                {

                    foreach (DataRow dr in dt.Rows)
                    {

                        Warehouse warehouse = new Warehouse();

                        warehouse.Id = Converter.Convert<long?>(dr["ID"] == null ? null : dr["ID"]);
                        warehouse.Code = Converter.Convert<string>(dr["CODE"] == null ? "" : dr["CODE"]);
                        warehouse.Name = Converter.Convert<string>(dr["NAME"] == null ? "" : dr["NAME"]);
                        warehouse.Country = Converter.Convert<string>(dr["COUNTRY"] == null ? "" : dr["COUNTRY"]);
                        warehouse.State = Converter.Convert<string>(dr["STATE"] == null ? "" : dr["STATE"]);
                        warehouse.City = Converter.Convert<string>(dr["CITY"] == null ? "" : dr["CITY"]);
                        warehouse.Address = Converter.Convert<string>(dr["ADDRESS"] == null ? "" : dr["ADDRESS"]);
                        warehouse.ZipCode = Converter.Convert<string>(dr["ZIP_CODE"] == null ? "" : dr["ZIP_CODE"]);
                        warehouse.Memo = Converter.Convert<string>(dr["MEMO"] == null ? "" : dr["MEMO"]);
                        warehouse.ContactPerson = Converter.Convert<string>(dr["CONTACT_PERSON"] == null ? "" : dr["CONTACT_PERSON"]);
                        warehouse.ContactPhone = Converter.Convert<string>(dr["CONTACT_PHONE"] == null ? "" : dr["CONTACT_PHONE"]);
                        warehouse.Status = Converter.Convert<int?>(dr["STATUS"] == null ? null : dr["STATUS"]);
                        this.WarehousingList.Add(warehouse);
                        // Warehouses without a code stay in the drop-down but cannot be found by
                        // WarehouseSelectionChanged.
                        if (!string.IsNullOrEmpty(warehouse.Code))
                        {
                            WarehouseDic[warehouse.Code] = warehouse;
                        }
                    }
                }
                this.SaveDataWarehouse = this.WarehousingList;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 查询亚马逊仓库 亚马逊的目的地是国家-州-城市
        /// </summary>
        /// <param name="des"></param>
        private void QueryAmazonWarehouseByDes(string des)
        {
            // Same as QueryWarehouseByDes but reads T_AMAZON_WAREHOUSE. An empty destination
            // returns early and leaves the previous lists in place.
            try
            {
                if (string.IsNullOrEmpty(des)) return;
                DataTable dt = DataRequest.Query(string.Format(@"select   w.id,
                                                       w.code,
                                                       w.name,
                                                       w.country,
                                                       w.state,
                                                       w.city,
                                                       w.address,
                                                       w.zip_code,
                                                       w.status,
                                                       w.memo,
                                                       w.contact_person,
                                                       w.contact_phone
                                                  from t_amazon_warehouse w
                                                 where w.country = '{0}'", des.Replace("'", "''")));
                this.WarehousingList = new ObservableCollection<Warehouse>();
                WarehouseDic = new Dictionary<string, object>();
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {

                        Warehouse warehouse = new Warehouse();

                        warehouse.Id = Converter.Convert<long?>(dr["ID"] == null ? null : dr["ID"]);
                        warehouse.Code = Converter.Convert<string>(dr["CODE"] == null ? "" : dr["CODE"]);
                        warehouse.Name = Converter.Convert<string>(dr["NAME"] == null ? "" : dr["NAME"]);
                        warehouse.Country = Converter.Convert<string>(dr["COUNTRY"] == null ? "" : dr["COUNTRY"]);
                        warehouse.State = Converter.Convert<string>(dr["STATE"] == null ? "" : dr["STATE"]);
                        warehouse.City = Converter.Convert<string>(dr["CITY"] == null ? "" : dr["CITY"]);
                        warehouse.Address = Converter.Convert<string>(dr["ADDRESS"] == null ? "" : dr["ADDRESS"]);
                        warehouse.ZipCode = Converter.Convert<string>(dr["ZIP_CODE"] == null ? "" : dr["ZIP_CODE"]);
                        warehouse.Memo = Converter.Convert<string>(dr["MEMO"] == null ? "" : dr["MEMO"]);
                        warehouse.Status = Converter.Convert<int?>(dr["STATUS"] == null ? null : dr["STATUS"]);
                        warehouse.ContactPerson = Converter.Convert<string>(dr["CONTACT_PERSON"] == null ? "" : dr["CONTACT_PERSON"]);
                        warehouse.ContactPhone = Converter.Convert<string>(dr["CONTACT_PHONE"] == null ? "" : dr["CONTACT_PHONE"]);
                        WarehousingList.Add(warehouse);
                        if (!string.IsNullOrEmpty(warehouse.Code))
                        {
                            WarehouseDic[warehouse.Code] = warehouse;
                        }
                    }
                }
                this.SaveDataWarehouse = this.WarehousingList;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Fills the consignee name, state, contact, city, phone, zip code and address from the
        /// warehouse chosen by code. Nothing changes for an empty code, a missing dictionary or an
        /// unknown code.
        /// </summary>
        private void WarehouseSelectionChanged()
        {
            if (string.IsNullOrEmpty(this.FbaWarehousingCode))
            {
                return;
            }
            if (WarehouseDic != null)
            {
                if (!WarehouseDic.ContainsKey(FbaWarehousingCode))
                {
                    return;
                }
                Warehouse w = (Warehouse)WarehouseDic[FbaWarehousingCode];
                // The cast to object compares the reference itself, avoiding any == operator
                // Warehouse might define.
                if ((object)w != null)
                {
                    ConsigneeCompanyNameOrPerson = w.Name;
                    ConsigneeProvince = w.State;
                    ConsigneeContactsUser = w.ContactPerson;
                    ConsigneeCity = w.City;
                    ConsigneeContactPhone = w.ContactPhone;
                    ConsigneeZipcode = w.ZipCode;
                    ConsigneeAddress = w.Address;
                    return;
                }
            }
        }
        /// <summary>
        /// 目的地类型选择
        /// </summary>
        private void DesTypeSelectionChanged()
        {
            // Reloads warehouses for the destination type: 1 uses the Amazon table, 2 the general
            // warehouse table, and any other type clears the consignee fields. An empty
            // destination shows a message and changes nothing.
            if (string.IsNullOrEmpty(this.ConsigneeDes))
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Des") + Language.Get("Lang.Msg.Empty"));
                return;
            }
            if (ConsigneeDesType == 1)
            {
                QueryAmazonWarehouseByDes(this.ConsigneeDes);
            }
            else if (ConsigneeDesType == 2)
            {
                QueryWarehouseByDes(this.ConsigneeDes);
            }
            else
            {
                InitEmptyConsignee();
            }
        }
        /// <summary>
        /// 投送地选择
        /// </summary>
        private void DesSelectionChanged()
        {
            // Rebuilds ExpressModels with the active product channels that are linked, through an
            // active country mapping, to the destination code. A channel with no DELIVERY_TYPE
            // gets 1. When no channel matches, the list is emptied and a message is shown.
            if (string.IsNullOrEmpty(this.ConsigneeDes))
            {
                return;
            }
            try
            {
                DataTable dt = DataRequest.Query(string.Format(@"SELECT T.ID,
                            T.CODE,
                            T.NAME,
                            T.DELIVERY_TYPE
                        FROM T_PRODUCT_CHANNEL T
                        WHERE T.STATUS=1 AND T.ID IN
                         (SELECT DISTINCT PC.PRODUCT_CHANNEL_ID FROM T_PRODUCT_CHANNEL_COUNTRY PC
                         LEFT JOIN T_COUNTRY C ON  C.ID=PC.COUNTRY_ID WHERE PC.STATUS=1 AND  C.CODE = '{0}' ) ", this.ConsigneeDes.Replace("'", "''")));
                if (dt != null && dt.Rows.Count > 0)
                {
                    ExpressModels = new ObservableCollection<ProductModel>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        ProductModel productModel = new ProductModel();
                        productModel.Id = Converter.Convert<int?>(dr["ID"] == null ? null : dr["ID"]);
                        productModel.Code = Converter.Convert<string>(dr["CODE"] == null ? "" : dr["CODE"]);
                        productModel.Name = Converter.Convert<string>(dr["NAME"] == null ? "" : dr["NAME"]);
                        productModel.DeliveryType = Converter.Convert<int?>(dr["DELIVERY_TYPE"] == null ? 1 : dr["DELIVERY_TYPE"]);
                        this.ExpressModels.Add(productModel);
                    }
                }
                else
                {
                    this.ExpressModels = new ObservableCollection<ProductModel>();
                    System.Windows.MessageBox.Show(Language.Get("Lang.Msg.ExpressModelIsEmpty"));
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Blanks every consignee field with empty strings rather than null.
        /// </summary>
        private void InitEmptyConsignee()
        {
            this.ConsigneeCompanyNameOrPerson = "";
            this.ConsigneeProvince = "";
            this.ConsigneeContactsUser = "";
            this.ConsigneeCity = "";
            this.ConsigneeContactPhone = "";
            this.ConsigneeZipcode = "";
            this.ConsigneeAddress = "";
        }
        #region 其他附件
        /// <summary>
        /// 查询附件
        /// </summary>
        /// <param name="orderId"></param>
        private void QueryEnclosureList(long? orderId)
        {
            // Loads the order's attachments, adds a PATH_S download URL to each row and, when any
            // exist, adds the count to the tab title and turns it red. Rows with an empty PATH get
            // an empty PATH_S.
            try
            {
                string sql = string.Format("select id,name,path,memo,order_id from T_ORDER_ATTACHMENT where order_id={0}", orderId);
                this.EnclosureData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.Create("PATH_S", ""));
                if (EnclosureData != null && EnclosureData.Rows.Count > 0)
                {
                    foreach (DataRow c in this.EnclosureData.Rows)
                    {
                        if (c["PATH"] != null && !string.IsNullOrEmpty(c["PATH"].ToString()))
                        {
                            c["PATH_S"] = System.Configuration.ConfigurationManager.AppSettings["Fs.Server.Url"] + Converter.Convert<string>(c["PATH"]);
                        }
                        else
                        {
                            c["PATH_S"] = "";
                        }
                    }
                    EnclosureTitle = Language.Get("Lang.EnclosureTitle") + " +" + EnclosureData.Rows.Count;
                    EnclosureTitleForeground = "Red";
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Reads a whole file into memory. A missing file gives an empty array and a read error
        /// gives null. The stream is closed in finally on both paths.
        /// </summary>
        private static byte[] File2Bytes(string path)
        {
            if (!File.Exists(path))
            {
                return new byte[] { };
            }
            FileStream fs = null;
            try
            {
                FileInfo fi = new FileInfo(path);
                byte[] buffur = new byte[fi.Length];
                fs = fi.OpenRead();
                // One Read call is asked for the full length; the length is converted to int,
                // which throws for files over Int32.MaxValue bytes.
                fs.Read(buffur, 0, Convert.ToInt32(fs.Length));
                return buffur;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// 新增附件
        /// </summary>
        /// <param name="fileName"></param>
        private void addFile(string fileName)
        {
            // Uploads one file as Base64 with its file name. On success it appends a local
            // attachment row holding the returned server path and the current order Id, which is
            // null for a new order. The row carries no ID until the order itself is saved with
            // OrderEnclosureData.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            string base64Str = System.Convert.ToBase64String(File2Bytes(fileName));
            string name = Path.GetFileName(fileName);
            // The limit is 50 bytes of the trimmed name in Encoding.Default, so names with
            // multi-byte characters reach the limit with fewer characters.
            if (System.Text.Encoding.Default.GetByteCount(name.Trim()) > 50)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Msg.FileNameLength"));
                return;
            }
            string json = JsonConvert.SerializeObject(new { content = base64Str, name = name });
            Result<string> ret = DataRequest.Post<string>("/order/attachment/add", json);
            if (ret.Status == "success")
            {
                // EnclosureData must already be loaded; this adds to it without checking for null.
                DataRow row = this.EnclosureData.NewRow();
                row["NAME"] = name;
                var path = Converter.Convert<string>(ret.Data);
                row["PATH"] = path;
                row["ORDER_ID"] = this.Id;
                if (!string.IsNullOrEmpty(path))
                {
                    row["PATH_S"] = System.Configuration.ConfigurationManager.AppSettings["Fs.Server.Url"] + path;
                }
                else
                {
                    row["PATH_S"] = "";
                }
                this.EnclosureData.Rows.Add(row);
            }
            else
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.AddFailed") + ret.Message);
            }
        }

        /// <summary>
        /// Opens a file picker and uploads the chosen file through addFile.
        /// </summary>
        private void AddEnclosure()
        {
            try
            {

                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                if (dialog.ShowDialog() == true)
                {

                    string sourcePath = dialog.FileName;
                    addFile(sourcePath);
                }

            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Handles a drop event: it marks the drop as a copy, reads the file paths from the drop
        /// data and uploads each non-blank path in order. A drop without file paths is ignored.
        /// </summary>
        private void AddFileByDragEnter(ExCommandParameter p)
        {
            try
            {
                System.Windows.DragEventArgs e = p.EventArgs as System.Windows.DragEventArgs;
                e.Effects = System.Windows.DragDropEffects.Copy;
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, true);
                if (files == null || files.Length == 0)
                {
                    return;
                }
                foreach (string fileName in files)
                {
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        addFile(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Uploads every file path found on the clipboard's file-drop list; pasted text or images
        /// add nothing.
        /// </summary>
        private void AddFileByCtrlV()
        {
            try
            {
                if (System.Windows.Clipboard.GetFileDropList().Count > 0)
                {
                    foreach (string fileName in System.Windows.Clipboard.GetFileDropList())
                    {
                        if (!string.IsNullOrWhiteSpace(fileName))
                        {
                            addFile(fileName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Deletes the selected saved attachments on the server by ID. Rows without an ID give an
        /// empty string and are skipped. DeleteFile runs before the status check, so the selected
        /// rows leave the grid whatever the server answered; only the success message depends on
        /// it.
        /// </summary>
        private void DelEnclosure()
        {
            try
            {
                if (this.EnclosureData == null || this.EnclosureData.Rows.Count == 0)
                {
                    return;
                }
                List<string> ids = this.EnclosureData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (ids.Count > 0)
                {
                    if (System.Windows.MessageBox.Show(Language.Get("Lang.ConfirmDeleteSelected", "Lang.Enclosure"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question)
                        == MessageBoxResult.OK)
                    {
                        List<Object> listParams = new List<Object>();
                        foreach (string id in ids)
                        {

                            if (id == null || string.IsNullOrWhiteSpace(id.ToString()))
                            {
                                continue;
                            }
                            Dictionary<string, long> map = new Dictionary<string, long>();
                            // long.Parse throws for an ID that is not a whole number; the outer
                            // catch shows that message.
                            map.Add("id", long.Parse(id.ToString()));
                            listParams.Add(map);
                        }
                        string json = JsonConvert.SerializeObject(listParams);
                        var ret = DataRequest.Post<int?>("/order/attachment/delete", json);
                        DeleteFile();
                        if (ret.Status == "success")
                        {
                            System.Windows.MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Selected rows are collected first and removed afterwards, because removing rows while
        /// enumerating the Rows collection would invalidate the enumerator.
        /// </summary>
        private void DeleteFile()
        {
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow c in this.EnclosureData.Rows)
            {
                if (c["IsSelected"].Equals("True"))
                {
                    list.Add(c);
                }
            }
            foreach (DataRow row in list)
            {
                this.EnclosureData.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Downloads the selected saved attachment from its PATH_S URL to a path the user picks.
        /// The suggested name inserts today's date before the first dot. Example:
        /// "invoice.final.pdf" is split into "invoice" and ".final.pdf", giving invoice- followed
        /// by yyyyMMdd and then .final.pdf.
        /// </summary>
        private void DownloadEnclosure()
        {
            try
            {
                if (this.EnclosureRow == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                long? id = Converter.Convert<long?>(this.EnclosureRow["ID"]);
                // Rows without an ID are local uploads not yet saved with the order, and they are
                // refused.
                if (id == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                string path = Converter.Convert<string>(this.EnclosureRow["PATH_S"]);
                string name = Converter.Convert<string>(this.EnclosureRow["NAME"]);
                string suffixStr = name.Substring(name.IndexOf("."));
                string fileStr = name.Substring(0, name.IndexOf("."));
                SaveFileDialog sfd = new SaveFileDialog();
                //保存对话框是否记忆上次打开的目录
                sfd.RestoreDirectory = true;
                sfd.FileName = fileStr + "-" + DateTime.Now.ToString("yyyyMMdd") + suffixStr;
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // An existing file is removed so the download writes a new file rather than
                    // reusing the old one.
                    if (File.Exists(sfd.FileName))
                    {
                        File.Delete(sfd.FileName);
                    }
                    System.Net.WebClient webClient = new System.Net.WebClient();

                    webClient.DownloadFile(path, sfd.FileName);
                    if (System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        System.Diagnostics.Process.Start(sfd.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }
        #endregion 其他附件

        /// <summary>
        /// Fills the sender fields from the selected client's T_CLIENT row. The phone comes from
        /// SENDER_SMS, and SenderUnit is set from SENDER_NAME like SenderName. It returns without
        /// querying when ClientId is null.
        /// </summary>
        private void GetRecipientInformation(int? clientId)
        {
            if (this.ClientId == null)
            {
                return;
            }
            var ret = DataRequest.QueryDictionary(string.Format(@"SELECT U.ID,
                           U.NAME,
                           U.SENDER_NAME,
                           U.SENDER_COUNTRY,
                           U.SENDER_PROVINCE,
                           U.SENDER_CITY,
                           U.SENDER_ADDRESS,
                           U.SENDER_POSTCODE,
                           U.SENDER_SMS,
                           U.SENDER_PHONE,
                            U.EMAIL
                      FROM T_CLIENT U where U.ID={0}", this.ClientId));
            this.SenderName = Converter.Convert<string>(ret["SENDER_NAME"] == null ? null : ret["SENDER_NAME"]);
            this.SenderAddress = Converter.Convert<string>(ret["SENDER_ADDRESS"] == null ? null : ret["SENDER_ADDRESS"]);
            this.SenderEmail = Converter.Convert<string>(ret["EMAIL"] == null ? null : ret["EMAIL"]);
            this.SenderContactPhone = Converter.Convert<string>(ret["SENDER_SMS"] == null ? null : ret["SENDER_SMS"]);
            this.SenderUnit = Converter.Convert<string>(ret["SENDER_NAME"] == null ? null : ret["SENDER_NAME"]);
        }

        //预报文件费用计算
        private void QueryPreOrderTotalAmout(long? orderId)
        {
            // Sums QUANTITY times VALUE over the pre-declared cargo of the order, with nulls
            // counted as 0, and stores it in PreOrderAmount. Example: 3 × 12.5 plus 2 × 4 gives
            // 45.5, formatted as "45.50" before conversion. A null or 0 order id returns without
            // querying.
            try
            {
                if (orderId == null || orderId == 0)
                {
                    return;
                }
                var ret = DataRequest.QueryDictionary(string.Format(@"
                        select
                            sum((nvl(c.QUANTITY,0)*nvl(c.VALUE,0))) as amount
                    from T_CARGO_PRE c
                                   left join
                                   T_PACKING_LIST_PRE p on p.id=c.PACKING_LIST_ID
                     where ORDER_ID={0} 
                ", orderId));
                // A null sum, when there are no pre-declared rows, leaves the string null, so
                // PreOrderAmount becomes null.
                string amount = ret["AMOUNT"] == null ? null : string.Format("{0:F}", ret["AMOUNT"]);
                this.PreOrderAmount = Converter.Convert<decimal?>(amount);
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
