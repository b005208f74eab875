/*
 * Loads one shipping order into bindable properties and tables, lets the user edit it, and posts
 * it back as JSON to the add or update endpoint. Query, bound to QueryCommand, loads the order
 * named by Id, or prepares an empty form when Id is null. It then loads the box grid at once, and
 * attachments, operation log, tracking items and each box's SKU table on a background worker. SKU
 * tables are cached per box in SkuMap by packing number, and saveOldSkuItems must run before
 * BoxItemData builds the payload so the box on screen is included. Stored codes become
 * radio-button and check-box states through the Conver methods after loading, and the UnConver
 * methods fold them back before saving, while destination, destination type, warehouse and channel
 * selections cascade into lists and consignee fields.
 */
using Core.Proxy;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using System.Windows;
using Primary.Views.WIN;
using Export;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Diagnostics;
using System.ComponentModel;
using Controls;
using Controls.ViewModels;
using System.Windows.Controls;

namespace Primary.ViewModels.service
{
    class OrderDetailWindowViewModel : NotificationObject
    {
        /// <summary>
        /// Matches unsigned plain decimals such as "12" or "3.50"; a sign, an exponent, a thousands
        /// separator or a trailing dot fails. ImportPackingListWeightTemplate runs it against the
        /// ToString text of each imported measurement, so the text form of the decimal is what gets
        /// checked, not the raw cell.
        /// </summary>
        private static Regex REGEX_NUM = new Regex(@"^\d+(\.\d+)?$");
         /// <summary>
         /// Matches strings made only of ASCII digits, and because of the * quantifier it also
         /// matches the empty string. GeneratingBoxNum uses it to keep only box-number suffixes
         /// that are purely numeric, so "U00A12" is skipped when the next number is worked out.
         /// </summary>
         private static Regex STRVALIDINTEGERPATTERN = new Regex("^[0-9]*$");

        #region Attribute

        /// <summary>
        /// The command properties are assigned once in the constructor and have private setters, so
        /// bindings never see a command object replaced after the window opens.
        /// </summary>
        public DelegateCommand CalculatedBillingWeightCommand{get; private set;}
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> AddCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }

        /// <summary>
        /// Takes the window so a successful update can close it by setting DialogResult to true,
        /// which is how the caller learns that the order changed.
        /// </summary>
        public DelegateCommand<Window> UpdateBasicInformationCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }

        /// <summary>
        /// Takes the dialog window itself; CloseWindown closes it with a false result, the same
        /// signal a cancelled dialog gives.
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand AddSKULineCommand { get; private set; }
        public DelegateCommand DeleteSKULineCommand { get; private set; }
        public DelegateCommand AddBoxsLineCommand { get; private set; }
        public DelegateCommand DeleteBoxsLineCommand { get; private set; }
        /// <summary>
        /// DateClickCommand1 stamps CheckInBeginDate and DateClickCommand2 stamps CheckInDate with
        /// the current local time; only the date part survives saving because nomalData formats
        /// both as yyyy-MM-dd.
        /// </summary>
        public DelegateCommand DateClickCommand1 { get; private set; }
        public DelegateCommand DateClickCommand2 { get; private set; }
        public DelegateCommand SkuClickCommand { get; private set; }
        public DelegateCommand BoxClickCommand { get; private set; }
        /// <summary>
        /// Asks the server for a new waybill number; the handler refuses while IsEnabled is
        /// "False", which Query sets for every existing order.
        /// </summary>
        public DelegateCommand WaybillNumlickCommand { get; private set; }
        
        public DelegateCommand DesTypeSelectionChangedCommand { get; private set; }
        public DelegateCommand WarehouseSelectionChangedCommand { get; private set; }
        public DelegateCommand DesSelectionChangedCommand{ get; private set; }
        
        public DelegateCommand AddEnclosureCommand { get; private set; }
        public DelegateCommand DelEnclosureCommand { get; private set; }
        public DelegateCommand DownloadEnclosureCommand { get; private set; }
        /// <summary>
        /// The parameter wraps the raw drag event; AddFileByDragEnter casts its EventArgs to
        /// DragEventArgs and uploads each dropped file path.
        /// </summary>
        public DelegateCommand<ExCommandParameter> FileDragEnterCommand { get; private set; }
        public DelegateCommand CtrlVCommand { get; private set; }
        public DelegateCommand SelectDesCommand { get; private set; }
        /// <summary>
        /// Replaces the whole box and SKU list from an Excel file parsed by the server, then copies
        /// header fields from the same reply.
        /// </summary>
        public DelegateCommand PackingListImportCommand { get; private set; }
        /// <summary>
        /// Wired to ExportPackingListWeight in the constructor, the same handler as
        /// ExportPackingListWeightCommand, so both buttons produce the same box export.
        /// </summary>
        public DelegateCommand PackingListExportCommand { get; private set; }
        public DelegateCommand DownloadPackingListTemplateCommand { get; private set; }
        public DelegateCommand DownloadPackingListWeightTemplateCommand { get; private set; }
        public DelegateCommand PackingListWeightImportCommand { get; private set; }
        public DelegateCommand SelectWarehousingCodeCommand { get; private set; }
        public DelegateCommand ExpressModelSelectionChangedCommand { get; private set; }
        /// <summary>
        /// The parameter is an order status name; addOrderTrackingItem looks up its numeric value
        /// in EnumProvider before posting a tracking record.
        /// </summary>
        public DelegateCommand<string> UpdateOrderStatusCommand { get; private set; }
        public DelegateCommand ExportPackingListWeightCommand { get; private set; }

        /// <summary>
        /// Weighed weight of the order. CalculatedBillingWeight warns when it is zero or less and
        /// compares it with VolumetricWeight; Query copies Weight1 into it when the stored
        /// SCALE_WEIGHT is null, and nomalData sends it as scaleWeight.
        /// </summary>
        private decimal? _scaleWeight;
        public decimal? ScaleWeight
        {
            get { return _scaleWeight; }
            set{
                _scaleWeight = value;
                this.RaisePropertyChanged("ScaleWeight");
            }
        }
        /// <summary>
        /// Holds the rounded result of CalculatedBillingWeight or the stored VOLUMETRIC_WEIGHT.
        /// When it is larger than ScaleWeight it becomes the billing weight Weight1; it is saved as
        /// volumetricWeight.
        /// </summary>
        private decimal? _volumetricWeight;
        public decimal? VolumetricWeight
        {
            get { return _volumetricWeight; }
            set{
                _volumetricWeight = value;
                this.RaisePropertyChanged("VolumetricWeight");
            }
        }
        /// <summary>
        /// A percentage multiplier on the volumetric formula: 100 leaves the result unscaled, 80
        /// would cut it to four fifths. The constructor sets 100, and Query sets 100 again when a
        /// loaded order has no stored ratio.
        /// </summary>
        private decimal? _volumetricWeightRatio;
        public decimal? VolumetricWeightRatio
        {
            get { return _volumetricWeightRatio; }
            set{
                _volumetricWeightRatio = value;
                this.RaisePropertyChanged("VolumetricWeightRatio");
            }
        }
        /// <summary>
        /// Loaded from VOLUMETRIC_WEIGHT_TYPE and sent back as volumetricWeightType.
        /// CalculatedBillingWeight only warns when it is null; the formula itself never reads it.
        /// </summary>
        private int? _volumetricWeightType;
        public int? VolumetricWeightType
        {
            get { return _volumetricWeightType; }
            set{
                _volumetricWeightType = value;
                this.RaisePropertyChanged("VolumetricWeightType");
            }
        }
        /// <summary>
        /// Divisor of the volumetric formula: the volume in cubic centimetres, scaled by the ratio,
        /// is divided by this value. A zero makes the decimal division throw, which
        /// CalculatedBillingWeight catches and shows as a message.
        /// </summary>
        private int? _volumetricWeightMode;
        public int? VolumetricWeightMode
        {
            get { return _volumetricWeightMode; }
            set {
                _volumetricWeightMode = value;
                this.RaisePropertyChanged("VolumetricWeightMode");
            }
        }
       
        /// <summary>
        /// Loaded from VOLUMETRIC_WEIGHT_DESCRIPTION with an empty string in place of null, and
        /// rebuilt each time CalculatedBillingWeight succeeds, so it always matches the last
        /// volumetric weight calculated on screen.
        /// </summary>
        private string _volumetricWeightDescription;
        public string VolumetricWeightDescription
        {
            get { return _volumetricWeightDescription; }
            set {
                _volumetricWeightDescription = value;
                RaisePropertyChanged("VolumetricWeightDescription");
            }
        }
        
        /// <summary>
        /// Visibility name for the restricted fields. The constructor sets it visible, then
        /// collapses it for users holding the No_RestrictedField permission.
        /// </summary>
        private string _noDisplayRestrictedField;
        public string NoDisplayRestrictedField
        {
            get
            {
                return _noDisplayRestrictedField;
            }
            set
            {
                _noDisplayRestrictedField = value;
                RaisePropertyChanged("NoDisplayRestrictedField");
            }
        }

        /// <summary>
        /// Colour string for the memo tab title. The constructor sets opaque black;
        /// CheckMemoIsEmpty switches it to "Red" as soon as one memo field has text.
        /// </summary>
        private string _memoInfoTitleForeground;
        public string MemoInfoTitleForeground
        {
            get { return _memoInfoTitleForeground; }
            set
            {
                _memoInfoTitleForeground = value;
                RaisePropertyChanged("MemoInfoTitleForeground");
            }
        }
        /// <summary>
        /// Memo tab caption. It starts as the plain localized title and CheckMemoIsEmpty appends "
        /// +N" with the count of filled memos, for example " +3".
        /// </summary>
        private string _memoInfoTitle;
        public string MemoInfoTitle
        {
            get { return _memoInfoTitle; }
            set
            {
                _memoInfoTitle = value;
                RaisePropertyChanged("MemoInfoTitle");
            }
        }
        /// <summary>
        /// Colour string for the attachment tab title: black from the constructor, "Red" once
        /// QueryEnclosureList finds at least one attachment.
        /// </summary>
        private string _enclosureTitleForeground;
        public string EnclosureTitleForeground
        {
            get { return _enclosureTitleForeground; }
            set
            {
                _enclosureTitleForeground = value;
                RaisePropertyChanged("EnclosureTitleForeground");
            }
        }
        /// <summary>
        /// Attachment tab caption; QueryEnclosureList appends " +N" where N is the number of
        /// attachment rows loaded.
        /// </summary>
        private string _enclosureTitle;
        public string EnclosureTitle
        {
            get { return _enclosureTitle; }
            set
            {
                _enclosureTitle = value;
                RaisePropertyChanged("EnclosureTitle");
            }
        }

        /// <summary>
        /// Holds a Visibility name for the order-status buttons. The constructor starts it
        /// collapsed and shows it only for users with the add-tracking permission.
        /// </summary>
        private string _isHiddenOrderTrackCommand;
        public string IsHiddenOrderTrackCommand
        {
            get
            {
                return _isHiddenOrderTrackCommand;
            }
            set
            {
                _isHiddenOrderTrackCommand = value;
                RaisePropertyChanged("IsHiddenOrderTrackCommand");
            }
        }
        
        
        /// <summary>
        /// Product channels offered for the current destination. DesSelectionChanged replaces the
        /// whole collection on every destination change, and ExpressModelSelectionChanged searches
        /// it to copy the chosen channel's delivery type.
        /// </summary>
        private ObservableCollection<ProductModel> _expressModels;
        public ObservableCollection<ProductModel> ExpressModels
        {
            get
            {
                return _expressModels;
            }
            set
            {
                _expressModels = value;
                RaisePropertyChanged("ExpressModels");
            }
        }

        #endregion 

        #region Order Info
        /// <summary>
        /// Form mode set by Query: 1 for a new order, 2 for an existing one. The view reads it;
        /// nothing in this class branches on it after it is set.
        /// </summary>
        private int? _isUpdate;
        public int? IsUpdate
        {
            get{
                return _isUpdate;
            }
            set
            {
                _isUpdate = value;
                RaisePropertyChanged("IsUpdate");
            }
        }
        /// <summary>
        /// First of the two pick-up radio buttons. Query sets exactly one of IsPickUp1 and
        /// IsPickUp2 true; only IsPickUp1 is read on save, where true becomes 1 and anything else
        /// 0.
        /// </summary>
        private bool? _isPickUp1;
        public bool? IsPickUp1
        {
            get{return _isPickUp1;}
            set{
                _isPickUp1 = value;
                RaisePropertyChanged("IsPickUp1");
            }
        }

        /// <summary>
        /// Second pick-up option. It is only written by Query and never read back when saving, so
        /// its value matters only through the view's radio-button pairing with IsPickUp1.
        /// </summary>
        private bool? _isPickUp2;
        public bool? IsPickUp2
        {
            get{return _isPickUp2;}
            set
            {
                _isPickUp2 = value;
                RaisePropertyChanged("IsPickUp2");
            }
        }

        /// <summary>
        /// Client of the order, chosen through Client or loaded from CLIENT_ID. Add refuses to save
        /// while it is null, and GetRecipientInformation queries T_CLIENT by it.
        /// </summary>
        private int? _clientId;
        public int? ClientId
        {
            get{return _clientId;}
            set{
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }
        
        /// <summary>
        /// Display name of the client, set from the selection window or from the CLIENT_NAME join;
        /// it is not sent to the server.
        /// </summary>
        private string _clientName;
        public string ClientName
        {
            get{return _clientName;}
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// Box number of the SKU table last filed into SkuMap by saveOldSkuItems; it is written
        /// there and not read anywhere else in this class.
        /// </summary>
        private string _beforeBoxNum;
        public string BeforeBoxNum
        {
            get{return _beforeBoxNum;}
            set
            {
                _beforeBoxNum = value;
                RaisePropertyChanged("BeforeBoxNum");
            }
        }

        
        /// <summary>
        /// Database id of the order, null for a new one. Query, the attachment, log and tracking
        /// loaders, and new box rows all take it; queries use 0 in place of null.
        /// </summary>
        private long? _id;
        public long? Id
        {
            get{
                return _id;
            }
            set{
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// Shown as the creation date: loaded from CREATE_DATE, stamped by UpdateDate1, and saved
        /// as createDate in yyyy-MM-dd form only when it is not null.
        /// </summary>
        private DateTime? _checkInBeginDate;
        public DateTime? CheckInBeginDate
        {
            get{
                return _checkInBeginDate;
            }
            set{
                _checkInBeginDate = value;
                RaisePropertyChanged("CheckInBeginDate");
            }
        }
        /// <summary>
        /// Waybill number, loaded from WAYBILL_NUM or generated by WaybillNumlick. An import fills
        /// it only while it is still null, so a number already on screen is never replaced by the
        /// file.
        /// </summary>
        private string _waybillNumber;
        public string WaybillNumber
        {
            get { 
                return _waybillNumber; 
            }
            set{
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }
        /// <summary>
        /// FBA number loaded from FBA_NUM with an empty string for null; an import overwrites it
        /// only when the reply has a value.
        /// </summary>
        private string _fbaNum;
        public string FbaNum
        {
            get
            {
                return _fbaNum;
            }
            set
            {
                _fbaNum = value;
                RaisePropertyChanged("FbaNum");
            }
        }
        /// <summary>
        /// Text of the warehouse box. SelectWarehousingCode filters the drop-down by it, and
        /// WarehouseSelectionChanged looks it up in WarehouseDic to copy that warehouse's address
        /// into the consignee fields.
        /// </summary>
        private string _fbaWarehousingCode;
        public string FbaWarehousingCode
        {
            get{
                return _fbaWarehousingCode;
            }
            set{
                    _fbaWarehousingCode = value;
                    RaisePropertyChanged("FbaWarehousingCode");
            }
        }
        /// <summary>
        /// Maps warehouse code to its Warehouse object for the current destination. Both warehouse
        /// queries rebuild it, and because they use indexer assignment a repeated code keeps the
        /// last row read.
        /// </summary>
        private Dictionary<String,Object> _warehouseDic;
        public Dictionary<String, Object> WarehouseDic
        {
            get
            {
                return _warehouseDic;
            }
            set
            {
                _warehouseDic = value;
                // Raises the event under the field name, not the property name. Bindings on
                // WarehouseDic are therefore not notified.
                RaisePropertyChanged("_warehouseDic");
            }
        }
        /// <summary>
        /// Code of the chosen product channel, loaded through the PRODUCT_CHANNEL_CODE alias of
        /// EXPRESS_MODEL_CODE and saved as productChannelCode.
        /// </summary>
        private string _productChannelCode;
        public string ProductChannelCode
        {
            get{
                return _productChannelCode;
            }
            set{
                _productChannelCode = value;
                RaisePropertyChanged("ProductChannelCode");
            }
        }
        /// <summary>
        /// Reference number loaded from REFER_NUM with an empty string for null and saved as
        /// referNum.
        /// </summary>
        private string _referenceNo;
        public string ReferenceNo
        {
            get{
                return _referenceNo;
            }
            set{
                _referenceNo = value;
                RaisePropertyChanged("ReferenceNo");
            }
        }
        /// <summary>
        /// Storage date, loaded from STORAGE_DATE, stamped by UpdateDate2 and saved as storageDate
        /// only when set.
        /// </summary>
        private DateTime? _checkInDate;
        public DateTime? CheckInDate
        {
            get{
                return _checkInDate;
            }
            set{
                _checkInDate = value;
                RaisePropertyChanged("CheckInDate");
            }
        }
        /// <summary>
        /// Out date from OUT_DATE, saved as outDate only when set; nothing on this form stamps it.
        /// </summary>
        private DateTime? _outDate;
        public DateTime? OutDate
        {
            get{
                return _outDate;
            }

            set{
                _outDate = value;
                RaisePropertyChanged("OutDate");
            }
        }
        /// <summary>
        /// Departure station from DEPARTURE, saved as departure.
        /// </summary>
        private string _startStation;
        public string StartStation
        {
            get{
                return _startStation;
            }

            set{
                _startStation = value;
                RaisePropertyChanged("StartStation");
            }
        }

        /// <summary>
        /// Order status from STATUS, loaded for display only; nomalData does not write a status
        /// key, so this value never reaches the save payload.
        /// </summary>
        private int? _orderStatus;
        public int? OrderStatus
        {
            get{
                return _orderStatus;
            }
            set{
                _orderStatus = value;
                RaisePropertyChanged("OrderStatus");
            }
        }
        /// <summary>
        /// Actual piece count, loaded from ACTUAL_PIECES and saved as actualPieces.
        /// </summary>
        private int? _pieces1;
        public int? Pieces1
        {
            get{
                return _pieces1;
            }
            set{
                _pieces1 = value;
                RaisePropertyChanged("Pieces1");
            }
        }

        /// <summary>
        /// Declared piece count, loaded from PIECES, taken from an import when the reply has one,
        /// and required by Add before an order can be created.
        /// </summary>
        private int? _pieces2;
        public int? Pieces2
        {
            get{
                return _pieces2;
            }
            set{
                _pieces2 = value;
                RaisePropertyChanged("Pieces2");
            }
        }

        /// <summary>
        /// Billing weight. It is loaded from ACTUAL_WEIGHT, set by CalculatedBillingWeight to the
        /// larger of the two weights, and saved as actualWeight; Query also copies it into
        /// ScaleWeight when the scale weight is empty.
        /// </summary>
        private decimal? _weight1;
        public decimal? Weight1
        {
            get{
                return _weight1;
            }
            set{
                _weight1 = value;
                RaisePropertyChanged("Weight1");
            }
        }
        
        /// <summary>
        /// Declared weight from WEIGHT, overwritten by an import only when the reply carries a
        /// weight, and saved as weight.
        /// </summary>
        private decimal? _weight2 ;
        public decimal? Weight2
        {
            get{
                return _weight2;
            }
            set{
                _weight2 = value;
                RaisePropertyChanged("Weight2");
            }
        }
        /// <summary>
        /// Actual volume of the order. CalculatedBillingWeight multiplies it by 1000000 before the
        /// volumetric division; it is loaded from ACTUAL_VOLUME and saved as actualVolume.
        /// </summary>
        private decimal? _realOrderVolume;
        public decimal? RealOrderVolume
        {
            get{
                return _realOrderVolume;
            }
            set{
                _realOrderVolume = value;
                RaisePropertyChanged("RealOrderVolume");
            }
        }
        /// <summary>
        /// Length1, Width1 and Height1 are the actual sizes, loaded from the ACTUAL_ columns and
        /// saved as actualLength, actualWidth and actualHeight.
        /// </summary>
        private decimal? _length1;
        public decimal? Length1
        {
            get{
                return _length1;
            }
            set{
                _length1 = value;
                RaisePropertyChanged("Length1");
            }
        }
        private decimal? _width1;
        public decimal? Width1
        {
            get{
                return _width1;
            }
            set{
                _width1 = value;
                RaisePropertyChanged("Width1");
            }
        }
        private decimal? _height1;
        public decimal? Height1
        {
            get{
                return _height1;
            }
            set{
                _height1 = value;
                RaisePropertyChanged("Height1");
            }
        }
        /// <summary>
        /// Sent as the volume key when saving; Query selects a VOLUME column but does not assign it
        /// here.
        /// </summary>
        private decimal? _preOrderVolume;

        public decimal? PreOrderVolume
        {
            get{
                return _preOrderVolume;
            }
            set{
                _preOrderVolume = value;
                RaisePropertyChanged("PreOrderVolume");
            }
        }
        /// <summary>
        /// Length2, Width2 and Height2 are the declared sizes from LENGTH, WIDTH and HEIGHT; an
        /// import overwrites each only when the reply has a value. nomalData does not send these
        /// three.
        /// </summary>
        private decimal? _length2;
        public decimal? Length2
        {
            get{
                return _length2;
            }
            set{
                _length2 = value;
                RaisePropertyChanged("Length2");
            }
        }
        private decimal? _width2;
        public decimal? Width2
        {
            get{
                return _width2;
            }
            set{
                _width2 = value;
                RaisePropertyChanged("Width2");
            }
        }
        private decimal? _height2;
        public decimal? Height2
        {
            get{
                return _height2;
            }
            set{
                _height2 = value;
                RaisePropertyChanged("Height2");
            }
        }

        /// <summary>
        /// Unfiltered warehouse list for the current destination. Both warehouse queries point it
        /// at the collection they just built, and SelectWarehousingCode filters from it.
        /// </summary>
        private ObservableCollection<Warehouse> _saveDataWarehouse;
        public ObservableCollection<Warehouse> SaveDataWarehouse
        {
            get
            {
                return _saveDataWarehouse;
            }
            set
            {
                _saveDataWarehouse = value;
                RaisePropertyChanged("SaveDataWarehouse");
            }
        }

        /// <summary>
        /// Collection bound to the warehouse drop-down; it is either the full SaveDataWarehouse
        /// list or a new filtered collection built by SelectWarehousingCode.
        /// </summary>
        private ObservableCollection<Warehouse> _warehousingList;
        public ObservableCollection<Warehouse> WarehousingList
        {
            get
            {
                return _warehousingList;
            }
            set
            {
                _warehousingList = value;
                RaisePropertyChanged("WarehousingList");
            }
        }

        /// <summary>
        /// Goods-type options copied from EnumProvider in the constructor. Their IsSelected flags
        /// are the editable form of GoodsType.
        /// </summary>
        private ObservableCollection<GoodType> _goodsTypeList;
        public ObservableCollection<GoodType> GoodsTypeList
        {
            get
            {
                return _goodsTypeList;
            }
            set
            {
                _goodsTypeList = value;
                RaisePropertyChanged("GoodsTypeList");
            }
        }

        /// <summary>
        /// Bit-sum of ticked goods-type codes, loaded from ITEM_TYPE and saved as itemType; Add
        /// refuses to create an order while it stays null after UnConverGoodsType.
        /// </summary>
        private int? _goodsType;
        public int? GoodsType
        {
            get
            {
                return _goodsType;
            }
            set
            {
                _goodsType = value;
                RaisePropertyChanged("GoodsType");
            }
        }

        /// <summary>
        /// Special-product options copied from EnumProvider in the constructor; their IsSelected
        /// flags are the editable form of SpecialProducts.
        /// </summary>
        private ObservableCollection<SpecialProducts> _specialProductsList;
        public ObservableCollection<SpecialProducts> SpecialProductsList
        {
            get
            {
                return _specialProductsList;
            }
            set
            {
                _specialProductsList = value;
                RaisePropertyChanged("SpecialProductsList");
            }
        }
        /// <summary>
        /// Export format handed to ExportUtils.ToExcel by ExportPackingListWeight.
        /// </summary>
        private string _selectionFormat;
        public string SelectionFormat
        {
            get
            {
                return _selectionFormat;
            }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }
        /// <summary>
        /// Bit-sum of ticked special-product codes, loaded from SPECIAL_GOODS and saved as
        /// specialGoods.
        /// </summary>
        private int? _specialProducts;
        public int? SpecialProducts
        {
            get
            {
                return _specialProducts;
            }
            set
            {
                _specialProducts = value;
                RaisePropertyChanged("SpecialProducts");
            }
        }

        /// <summary>
        /// Tax code saved as isTax. Query loads it from IS_TAX, the IsIncludeTax1 and IsIncludeTax2
        /// getters overwrite it when read, and UnConverIsIncludeTax sets it from the radio buttons
        /// just before saving.
        /// </summary>
        private int? _isIncludeTax;
        public int? IsIncludeTax
        {
            get { return _isIncludeTax; }
            set
            {
                _isIncludeTax = value;
                RaisePropertyChanged("IsIncludeTax");
            }
        }
        /// <summary>
        /// Backing flag of the first tax radio button; ConverIsIncludeTax sets it true when the
        /// stored code is 1.
        /// </summary>
        private bool _isIncludeTax1;
        public bool IsIncludeTax1
        {
            // Reading this getter has side effects. While true, it sets the tax flag to 1, selects
            // DDP and disables the DDU option. A binding read is enough to apply these.
            get
            {
                if (_isIncludeTax1)
                {
                    IsIncludeTax = 1;
                    DeliveryClause1 = true;
                    DeliveryClause2IsEnabled = false;
                    DeliveryClause1IsEnabled = true;
                }
                return _isIncludeTax1;
            }
            set
            {
                _isIncludeTax1 = value;
                RaisePropertyChanged("IsIncludeTax1");
            }
        }
        private bool _isIncludeTax2;
        public bool IsIncludeTax2
        {
            get
            {
                // Reading this getter while true sets the tax flag to 2 and selects DDU. The write
                // path in UnConverIsIncludeTax stores 0 for the same choice.
                if (_isIncludeTax2)
                {
                    IsIncludeTax = 2; 
                    DeliveryClause2 = true;
                    DeliveryClause2IsEnabled = true;
                    DeliveryClause1IsEnabled = true;
                }
                return _isIncludeTax2;
            }
            set
            {
                _isIncludeTax2 = value;
                RaisePropertyChanged("IsIncludeTax2");
            }
        }
         
         
        /// <summary>
        /// Terms text loaded from TERMS and saved as terms. The DeliveryClause1 and DeliveryClause2
        /// getters and UnConverDeliveryClause set it to "DDP" or "DDU".
        /// </summary>
        private string _deliveryClause;
        public string DeliveryClause
        {
            get{
                return _deliveryClause;
            }
            set{ 
                _deliveryClause = value;
                RaisePropertyChanged("DeliveryClause");
            }
        }
        private bool _deliveryClause1;
        public bool DeliveryClause1
        {
            get {
                // Reading this getter while true sets DeliveryClause to "DDP". The text field
                // follows the radio button whenever the UI reads it.
                if (_deliveryClause1)
                {
                    DeliveryClause = "DDP";
                }
                return _deliveryClause1; 
            }
            set
            {
                _deliveryClause1 = value;
                RaisePropertyChanged("DeliveryClause1");
            }
        }
        private bool _deliveryClause2;
        public bool DeliveryClause2
        {
            get
            {
                // Reading this getter while true sets DeliveryClause to "DDU".
                if (_deliveryClause2)
                {
                    DeliveryClause = "DDU";
                }
                return _deliveryClause2;
            }
            set
            {
                _deliveryClause2 = value;
                RaisePropertyChanged("DeliveryClause2");
            }
        }

        /// <summary>
        /// The DDP option starts enabled, while the DDU option below starts disabled until the
        /// IsIncludeTax2 getter enables it.
        /// </summary>
        private bool _deliveryClause1IsEnabled = true;
        public bool DeliveryClause1IsEnabled
        {
            get { return _deliveryClause1IsEnabled; }
            set
            {
                _deliveryClause1IsEnabled = value;
                RaisePropertyChanged("DeliveryClause1IsEnabled");
            }
        }
        /// <summary>
        /// Starts false, so the DDU option is disabled on a new form; the IsIncludeTax1 getter
        /// keeps it disabled and the IsIncludeTax2 getter enables it.
        /// </summary>
        private bool _deliveryClause2IsEnabled;
        public bool DeliveryClause2IsEnabled
        {
            get { return _deliveryClause2IsEnabled; }
            set
            {
                _deliveryClause2IsEnabled = value;
                RaisePropertyChanged("DeliveryClause2IsEnabled");
            }
        }

        /// <summary>
        /// Customs code, loaded from IS_CUSTOMS and saved as isCustoms; 1 means declare. Add
        /// refuses to save while it is null after UnConverIsDeclareCustoms.
        /// </summary>
        private int? _isDeclareCustoms;
        public int? IsDeclareCustoms
        {
            get { return _isDeclareCustoms; }
            set { 
                _isDeclareCustoms = value;
                RaisePropertyChanged("IsDeclareCustoms"); 
            }
        }

        

        /// <summary>
        /// Customs number, saved as customsNum. The IsDeclareCustoms1 getter clears it to an empty
        /// string whenever the declare option is off and the getter is read.
        /// </summary>
        private string _customsNumber;
        public string CustomsNumber
        {
            get
            {
                return _customsNumber;
            }
            set
            {
                _customsNumber = value;
                RaisePropertyChanged("CustomsNumber");
            }
        }

        /// <summary>
        /// Stores a Visibility name as text. The valid values are "Visible" and "Collapsed".
        /// </summary>
        private string _isShowCustomsNumber = "Collapsed";
        public string IsShowCustomsNumber
        {
            get
            {
                return _isShowCustomsNumber;
            }
            set
            {
                _isShowCustomsNumber = value;
                RaisePropertyChanged("IsShowCustomsNumber");
            }
        }

        private bool _isDeclareCustoms1;
        public bool IsDeclareCustoms1
        {
            // Reading this getter has side effects. When true, it stores 1 and shows the
            // customs-number box. When false, it clears the customs number and hides the box. This
            // happens even when the other option is the one being read.
            get { 
               if (_isDeclareCustoms1)
                 {
                        IsDeclareCustoms = 1;
                        IsShowCustomsNumber = "Visible";
                 }
                 else
                 {
                        CustomsNumber= "";
                        IsShowCustomsNumber = "Collapsed";
                 }
                  return _isDeclareCustoms1;
            }
            set {
                _isDeclareCustoms1 = value;
                RaisePropertyChanged("IsDeclareCustoms1");
            }
        }
        private bool _isDeclareCustoms2;
        public bool IsDeclareCustoms2
        {
                get
                {
                    // Reading this getter while true stores 2. UnConverIsDeclareCustoms stores 0
                    // for this option before saving.
                    if (_isDeclareCustoms2)
                    {
                        IsDeclareCustoms = 2;
                    }
                    return _isDeclareCustoms2;
                }
                set
                {
                    _isDeclareCustoms2 = value;
                    RaisePropertyChanged("IsDeclareCustoms2");
                }
        }
        
        /// <summary>
        /// Order memo from MEMO, overwritten by an import only when the reply has one, and saved as
        /// memo.
        /// </summary>
        private string _memo;
        public string Memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
                          
            }
        }
        #endregion

        #region Receive Information
        /// <summary>
        /// Destination code. DesTypeSelectionChanged and DesSelectionChanged both need it
        /// non-empty: the first queries warehouses whose country equals it, the second queries
        /// channels for the country with that code.
        /// </summary>
        private string _consigneeDes;
        public string ConsigneeDes
        {
            get{
                return _consigneeDes;
            }
            set{
                _consigneeDes = value;
                RaisePropertyChanged("ConsigneeDes");
            }
        }
        /// <summary>
        /// Destination type from DES_TYPE, saved as desType; DesTypeSelectionChanged branches on it
        /// to choose which warehouse table to query.
        /// </summary>
        private int? _consigneeDesType;
        public int? ConsigneeDesType
        {
            get{
                return _consigneeDesType;
            }
            set{
                _consigneeDesType = value;
                RaisePropertyChanged("ConsigneeDesType");
            }
        }
        /// <summary>
        /// The consignee fields below are filled from the order row, from an import, or from the
        /// selected warehouse by WarehouseSelectionChanged, and cleared to empty strings by
        /// InitEmptyConsignee.
        /// </summary>
        private string _consigneeCompanyNameOrPerson;
        public string ConsigneeCompanyNameOrPerson
        {
            get{
                return _consigneeCompanyNameOrPerson;
            }
            set{
                _consigneeCompanyNameOrPerson = value;
                RaisePropertyChanged("ConsigneeCompanyNameOrPerson");
            }
        }
        /// <summary>
        /// Province is one of the four consignee fields Add requires, together with city, zipcode
        /// and address.
        /// </summary>
        private string _consigneeProvince;
        public string ConsigneeProvince
        {
            get{
                return _consigneeProvince;
            }
            set{
                _consigneeProvince = value;
                RaisePropertyChanged("ConsigneeProvince");
            }
        }
        private string _consigneeContactsUser;
        public string ConsigneeContactsUser
        {
            get{
                return _consigneeContactsUser;
            }
            set{
                _consigneeContactsUser = value;
                RaisePropertyChanged("ConsigneeContactsUser");
            }
        }
        private string _consigneeCity;
        public string ConsigneeCity
        {
            get{
                return _consigneeCity;
            }
            set{
                _consigneeCity = value;
                RaisePropertyChanged("ConsigneeCity");
            }
        }
        private string _consigneeContactPhone;
        public string ConsigneeContactPhone
        {
            get{
                return _consigneeContactPhone;
            }
            set{
                _consigneeContactPhone = value;
                RaisePropertyChanged("ConsigneeContactPhone");
            }
        }
        private string _consigneeZipcode;
        public string ConsigneeZipcode
        {
            get{
                return _consigneeZipcode;
            }
            set{
                _consigneeZipcode = value;
                RaisePropertyChanged("ConsigneeZipcode");
            }
        }
        private string _consigneeAddress;
        public string ConsigneeAddress
        {
            get{
                return _consigneeAddress;
            }
            set{
                _consigneeAddress = value;
                RaisePropertyChanged("ConsigneeAddress");
            }
        }


        #endregion

        #region SendData
        /// <summary>
        /// The sender fields are filled by GetRecipientInformation after a client is picked and are
        /// sent by SenderData under the sender keys.
        /// </summary>
        private string _senderName;
        public string SenderName
        {
            get{
                return _senderName;
            }
            set{
                _senderName = value;
                RaisePropertyChanged("SenderName");
            }
        }
        private string _senderUnit;
        public string SenderUnit
        {
            get{return
                _senderUnit;}
            set{
                _senderUnit = value;
                RaisePropertyChanged("SenderUnit");
            }
        }
        private string _senderEmail;
        public string SenderEmail
        {
            get{return
                _senderEmail;}
            set{
                _senderEmail = value;
                RaisePropertyChanged("SenderEmail");
            }
        }
        private string _senderContactPhone;
        public string SenderContactPhone
        {
            get{return
                _senderContactPhone;}
            set{
                _senderContactPhone = value;
                RaisePropertyChanged("SenderContactPhone");
            }
        }
        private string _senderZipcode;
        public string SenderZipcode
        {
            get{return
                _senderZipcode;}
            set{
                _senderZipcode = value;
                RaisePropertyChanged("SenderZipcode");
            }
        }
        private string _senderAddress;
        public string SenderAddress
        {
            get{
                return _senderAddress;
            }
            set{
                _senderAddress = value;
                RaisePropertyChanged("SenderAddress");
            }
        }

        #endregion

        #region BoxsItems
        /// <summary>
        /// Box grid table. Query replaces it with the T_PACKING_LIST rows for the order; the
        /// imports and the add and delete box actions then edit its rows in place rather than
        /// replacing the table.
        /// </summary>
        private DataTable _itemBoxsData;
        public DataTable ItemBoxsData
        {
            get{
                return _itemBoxsData;
            }
            set{
                _itemBoxsData = value;
                RaisePropertyChanged("ItemBoxsData");
            }
        }
        /// <summary>
        /// Selected box row. ClickBoxLine switches the SKU grid to this box, AddSKULine stamps its
        /// packing number on new SKU rows, and DeleteBoxsLine clears it when that box is removed.
        /// </summary>
        private DataRowView _boxRow;
        public DataRowView BoxRow
        {
            get{
                return _boxRow;
            }
            set{
                _boxRow = value;
                RaisePropertyChanged("BoxRow");
            }
        }
        #endregion

        #region SKUItems
        /// <summary>
        /// SKU grid of the box on screen. When it comes from querySkuByBoxId or from the cache in
        /// ClickBoxLine it is the same object as that box's SkuMap entry, so edits land in the
        /// cache directly.
        /// </summary>
        private DataTable _itemSKUData;
        public DataTable ItemSKUData
        {
            get{
                return _itemSKUData;
            }
            set{
                _itemSKUData = value;
                RaisePropertyChanged("ItemSKUData");
            }
        }
        /// <summary>
        /// Selected SKU row; ClickSkuLine is the only handler tied to SKU clicks and it does not
        /// read this value.
        /// </summary>
        private DataRowView _skuRow ;
        public DataRowView SkuRow
        {
            get{
                return _skuRow;
            }
            set{
                _skuRow = value;
                RaisePropertyChanged("SkuRow");
            }
        }


        #endregion

        #region Enclosures
        /// <summary>
        /// Attachment table with IsSelected and PATH_S added. QueryEnclosureList replaces it,
        /// addFile appends uploaded rows, and DeleteFile removes ticked ones.
        /// </summary>
        private DataTable _enclosureData;
        public DataTable EnclosureData
        {
            get{
                return _enclosureData;
            }
            set{
                _enclosureData = value;
                RaisePropertyChanged("EnclosureData");
            }
        }
        /// <summary>
        /// Selected attachment row; DownloadEnclosure reads its ID, NAME and PATH_S.
        /// </summary>
        private DataRowView _enclosureRow;
        public DataRowView EnclosureRow
        {
            get{
                return _enclosureRow;
            }
            set{
                _enclosureRow = value;
                RaisePropertyChanged("EnclosureRow");
            }
        }
        #endregion

        #region SkuMap

        /// <summary>
        /// Maps a box's packing number to that box's SKU table. It lets edits to several boxes
        /// survive while the user switches between boxes before saving.
        /// </summary>
        public Dictionary<string, DataTable> _skuMap  ;
        /// <summary>
        /// The SKU cache is created in the constructor and replaced with an empty dictionary by
        /// PackingListImport; other code adds, replaces and removes single entries.
        /// </summary>
        public Dictionary<string, DataTable> SkuMap
        {
            get{
                return _skuMap;
            }
            set{
                _skuMap = value;
                RaisePropertyChanged("SkuMap");
            }
        }

        #endregion 

        #region 权限

        /// <summary>
        /// The permission flags are Visibility names held as strings. Query sets them from the
        /// user's permissions, and they start collapsed.
        /// </summary>
        private string _isShowAdd = "Collapsed";
        /// <summary>
        /// Visibility of the add button; Query shows it only for a new order and only when the user
        /// holds the add-order permission.
        /// </summary>
        public string IsShowAdd
        {
            get
            {
                return _isShowAdd;
            }
            set
            {
                _isShowAdd = value;
                RaisePropertyChanged("IsShowAdd");
            }
        }
        private string _isShowImport = "Collapsed";
        /// <summary>
        /// Visibility of the import buttons; Query shows it when either the add or the modify
        /// button ended up visible.
        /// </summary>
        public string IsShowImport
        {
            get
            {
                return _isShowImport;
            }
            set
            {
                _isShowImport = value;
                RaisePropertyChanged("IsShowImport");
            }
        }

        private string _isShowModify = "Collapsed";
        /// <summary>
        /// Visibility of the update button; Query shows it only for an existing order when the user
        /// holds the update-order permission.
        /// </summary>
        public string IsShowModify
        {
            get
            {
                return _isShowModify;
            }
            set
            {
                _isShowModify = value;
                RaisePropertyChanged("IsShowModify");
            }
        }
        public string _isExportCommand;
        /// <summary>
        /// Visibility of the export button. It has no initial value, so Query collapses it first
        /// and shows it for existing orders when the user holds the export permission.
        /// </summary>
        public string IsExportCommand {
            get
            {
                return _isExportCommand ;
            }
            set
            { 
                _isExportCommand = value;
                RaisePropertyChanged("IsExportCommand");
            }
        }


        /// <summary>
        /// Holds "True" or "False" as text. WaybillNumlick refuses to generate a number while it is
        /// "False", which Query sets for existing orders.
        /// </summary>
        private string _isEnabled = "False";
        /// <summary>
        /// Text form of a boolean for the view. Query sets "False" for existing orders and "True"
        /// for new ones.
        /// </summary>
        public string IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        #endregion


        #region 下拉目的国 

        private List<Country> _dataDes;
        public List<Country> DataDes
        {
            get
            {
                return _dataDes;
            }
            set
            {
                _dataDes = value;
                RaisePropertyChanged("DataDes");
            }
        }

        /// <summary>
        /// Opened by SelectDes and SelectWarehousingCode after each filter pass so the user sees
        /// the filtered list while typing.
        /// </summary>
        private bool _isDropDownOpen;
        public bool IsDropDownOpen
        {
            get
            {
                return _isDropDownOpen;
            }
            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }

        private List<Country> _saveDataDes;
        public List<Country> SaveDataDes
        {
            get
            {
                return _saveDataDes;
            }
            set
            {
                _saveDataDes = value;
                RaisePropertyChanged("SaveDataDes");
            }
        }

        /// <summary>
        /// Search text of the destination box; SelectDes filters the country list by it.
        /// </summary>
        private string _des;
        public string Des
        {
            get
            {
                return _des;
            }
            set
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }

        #endregion

        #region
        /// <summary>
        /// Selected tab item. Export casts it to TabItem and compares its header with the localized
        /// operation-log title.
        /// </summary>
        private object _selectedItem;
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        #endregion

        #region  Tab操作日志
        /// <summary>
        /// Operation log rows for the order, newest first, as loaded by QueryOperLog.
        /// </summary>
        private DataTable _logListData;
        public DataTable LogListData
        {
            get
            {
                return _logListData;
            }
            set
            {
                _logListData = value;
                RaisePropertyChanged("LogListData");
            }
        }
        /// <summary>
        /// Selected log row; no handler in this class reads it.
        /// </summary>
        private DataRowView _logRow;
        public DataRowView LogRow
        {
            get { return _logRow; }
            set
            {
                _logRow = value;
                RaisePropertyChanged("LogRow");
            }
        }

        #endregion
    

        #region  Tab货物追踪

        /// <summary>
        /// Delivery type from DELIVERY_TYPE, saved as deliveryType. ExpressModelSelectionChanged
        /// overwrites it with the chosen channel's type.
        /// </summary>
        private int? _deliveryType;
        public int? DeliveryType
        {
            get
            {
                return _deliveryType;
            }
            set
            {
                _deliveryType = value;
                RaisePropertyChanged("DeliveryType");
            }
        }

        /// <summary>
        /// Memo1 to Memo5 are loaded by Query, counted by CheckMemoIsEmpty for the tab badge, and
        /// sent by MemoData, which only UpdateInformation calls.
        /// </summary>
        private string _memo1;
        public string Memo1
        {
            get
            {
                return _memo1;
            }
            set
            {
                _memo1 = value;
                RaisePropertyChanged("Memo1");
            }
        }
        private string _memo2;

        public string Memo2
        {
            get
            {
                return _memo2;
            }
            set
            {
                _memo2 = value;
                RaisePropertyChanged("Memo2");
            }
        }
        private string _memo3;
        public string Memo3
        {
            get
            {
                return _memo3;
            }
            set
            {
                _memo3 = value;
                RaisePropertyChanged("Memo3");
            }
        }
        private string _memo4;

        public string Memo4
        {
            get
            {
                return _memo4;
            }
            set
            {
                _memo4 = value;
                RaisePropertyChanged("Memo4");
            }
        }

        private string _memo5;

        public string Memo5
        {
            get
            {
                return _memo5;
            }
            set
            {
                _memo5 = value;
                RaisePropertyChanged("Memo5");
            }
        }
        /// <summary>
        /// Order-level reservation number from RESERVATION_NUM. Query later replaces it with the
        /// first box's value, new boxes copy it, and it is saved as reservationNum.
        /// </summary>
        private string  _fbaReservationNum;
        public string  FbaReservationNum { get { return _fbaReservationNum; }
            set { _fbaReservationNum = value;RaisePropertyChanged("FbaReservationNum"); } }
        #endregion

        #region "Tab订单备注"
        /// <summary>
        /// Id of the joined T_ORDER_TRACKING row, null when the order has none; sent as the id
        /// inside orderTracking on update.
        /// </summary>
        private long? _orderTrackingId;
        public long? OrderTrackingId
        {
            get
            {
                return _orderTrackingId;
            }
            set
            {
                _orderTrackingId = value;
                RaisePropertyChanged("OrderTrackingId");
            }
        }
        /// <summary>
        /// Loaded from the SERVICE_PROVIDER column through its alias and saved as serviceProvider
        /// in the order map, not in the tracking map.
        /// </summary>
        private string _serviceProviderName;
        public string ServiceProviderName
        {
            get
            {
                return _serviceProviderName;
            }
            set
            {
                _serviceProviderName = value;
                RaisePropertyChanged("ServiceProviderName");
            }
        }
        /// <summary>
        /// Tracking number from TRACKING_NUM, overwritten by an import when the reply has one, and
        /// saved as trackingNum.
        /// </summary>
        private string _trackNumber;
        public string TrackNumber
        {
            get
            {
                return _trackNumber;
            }
            set
            {
                _trackNumber = value;
                RaisePropertyChanged("TrackNumber");
            }
        }

       
        /// <summary>
        /// LadingNum through OrderTrackingMemo and the tracking dates below come from the
        /// T_ORDER_TRACKING join and are sent together by OrderTrackingData on update.
        /// </summary>
        private string _ladingNum;
        public string LadingNum
        {
            get
            {
                return _ladingNum;
            }
            set
            {
                _ladingNum = value;
                RaisePropertyChanged("LadingNum");
            }
        }
       
        private string _containerNum;
        public string ContainerNum
        {
            get
            {
                return _containerNum;
            }
            set
            {
                _containerNum = value;
                RaisePropertyChanged("ContainerNum");
            }
        }
        private string _twoCarrier;
        public string TwoCarrier
        {
            get
            {
                return _twoCarrier;
            }
            set
            {
                _twoCarrier = value;
                RaisePropertyChanged("TwoCarrier");
            }
        }
        private string _vessel;
        public string Vessel
        {
            get
            {
                return _vessel;
            }
            set
            {
                _vessel = value;
                RaisePropertyChanged("Vessel");
            }
        }
        private string _voyage;
        public string Voyage
        {
            get
            {
                return _voyage;
            }
            set
            {
                _voyage = value;
                RaisePropertyChanged("Voyage");
            }
        }
        private string _checkLink;
        public string CheckLink
        {
            get
            {
                return _checkLink;
            }
            set
            {
                _checkLink = value;
                RaisePropertyChanged("CheckLink");
            }
        }
        private string _orderTrackingMemo;
        public string OrderTrackingMemo
        {
            get
            {
                return _orderTrackingMemo;
            }
            set
            {
                _orderTrackingMemo = value;
                RaisePropertyChanged("OrderTrackingMemo");
            }
        }
        /// <summary>
        /// Etd and Eta, and their TwoEtd and TwoEta counterparts, are sent as yyyy-MM-dd text or
        /// null inside orderTracking.
        /// </summary>
        private DateTime? _etd;
        public DateTime? Etd
        {
            get
            {
                return _etd;
            }
            set
            {
                _etd = value;
                RaisePropertyChanged("Etd");
            }
        }
        private DateTime? _eta;
        public DateTime? Eta
        {
            get
            {
                return _eta;
            }
            set
            {
                _eta = value;
                RaisePropertyChanged("Eta");
            }
        }
        private DateTime? _twoEtd;
        public DateTime? TwoEtd
        {
            get
            {
                return _twoEtd;
            }
            set
            {
                _twoEtd = value;
                RaisePropertyChanged("TwoEtd");
            }
        }
        private DateTime? _twoEta;
        public DateTime? TwoEta
        {
            get
            {
                return _twoEta;
            }
            set
            {
                _twoEta = value;
                RaisePropertyChanged("TwoEta");
            }
        }
        /// <summary>
        /// PickupDate, DemolitionDate and DeliveryDate follow the same date handling as the other
        /// tracking dates.
        /// </summary>
        private DateTime? _pickupDate;
        public DateTime? PickupDate
        {
            get
            {
                return _pickupDate;
            }
            set
            {
                _pickupDate = value;
                RaisePropertyChanged("PickupDate");
            }
        }
        private DateTime? _demolitionDate;
        public DateTime? DemolitionDate
        {
            get
            {
                return _demolitionDate;
            }
            set
            {
                _demolitionDate = value;
                RaisePropertyChanged("DemolitionDate");
            }
        }
        private DateTime? _deliveryDate;
        public DateTime? DeliveryDate
        {
            get
            {
                return _deliveryDate;
            }
            set
            {
                _deliveryDate = value;
                RaisePropertyChanged("DeliveryDate");
            }
        }
        /// <summary>
        /// Tracking items of the order, newest time first; addOrderTrackingItem reloads it after a
        /// successful post.
        /// </summary>
        private DataTable _ordertrackingData;
        public DataTable OrdertrackingData
        {
            get
            {
                return _ordertrackingData;
            }
            set
            {
                _ordertrackingData = value;
                RaisePropertyChanged("OrdertrackingData");
            }
        }
        /// <summary>
        /// Selected tracking row; no handler in this class reads it.
        /// </summary>
        private DataRowView _ordertrackingRow;
        public DataRowView OrdertrackingRow
        {
            get
            {
                return _ordertrackingRow;
            }
            set
            {
                _ordertrackingRow = value;
                RaisePropertyChanged("OrdertrackingRow");
            }
        }

        /// <summary>
        /// Proof-of-delivery date from POD, sent in the order map rather than with the tracking
        /// dates.
        /// </summary>
        private DateTime? _pod;
        public DateTime? Pod
        {
            get
            {
                return _pod;
            }
            set
            {
                _pod = value;
                RaisePropertyChanged("Pod");
            }
        }

        /// <summary>
        /// Delivery express text from DELIVERY_EXPRESS, saved as deliveryExpress.
        /// </summary>
        private string _deliveryExpress;
        public string DeliveryExpress
        {
            get
            {
                return _deliveryExpress;
            }
            set
            {
                _deliveryExpress = value;
                RaisePropertyChanged("DeliveryExpress");
            }
        }
        #endregion
       
        /// <summary>
        /// Sets up everything that must exist before Query runs: an empty SKU cache, the visibility
        /// flags that depend only on permissions, every command, the option lists, the country
        /// lists and the tab captions. No order data is read here.
        /// </summary>
        public OrderDetailWindowViewModel()
        {
            // The ratio is a percentage. The default of 100 means the volumetric formula is not
            // scaled. Query applies the same default when the stored ratio is null.
            int DEFAULT_VOLUMETRIC_WEIGHT_RATIO = 100;
            // _skuMap has no initializer, so this check always creates the cache here, before any
            // handler can read it.
            if (SkuMap == null)
            {
                SkuMap = new Dictionary<string, DataTable>();
            }
            // Restricted fields start visible; the permission check near the end of the
            // constructor may collapse them again.
            NoDisplayRestrictedField = VisibilityModel.VISIBLE;
            IsHiddenOrderTrackCommand = VisibilityModel.COLLAPSED;
              // The track-order buttons stay hidden unless the user holds the add-tracking
              // permission.
              if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddTracking")))
              {
                   IsHiddenOrderTrackCommand = VisibilityModel.VISIBLE;
              }

            #region 命令
            // Each command wraps one handler; the generic ones pass the window so handlers can
            // close the dialog, or pass a status name or drag event.
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand<Window>(Add);
            ClientCommand = new DelegateCommand(Client);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            DateClickCommand1 = new DelegateCommand(UpdateDate1);
            DateClickCommand2 = new DelegateCommand(UpdateDate2);
            AddBoxsLineCommand = new DelegateCommand(AddBoxsLine);
            DeleteBoxsLineCommand = new DelegateCommand(DeleteBoxsLine);
            AddSKULineCommand = new DelegateCommand(AddSKULine);
            DeleteSKULineCommand = new DelegateCommand(DeleteSKULine);
            BoxClickCommand = new DelegateCommand(ClickBoxLine);
            SkuClickCommand = new DelegateCommand(ClickSkuLine);
            UpdateBasicInformationCommand = new DelegateCommand<Window>(UpdateInformation);
            ExportCommand = new DelegateCommand(this.Export);

            WaybillNumlickCommand = new DelegateCommand(WaybillNumlick);
            DesTypeSelectionChangedCommand = new DelegateCommand(DesTypeSelectionChanged);
            WarehouseSelectionChangedCommand = new DelegateCommand(WarehouseSelectionChanged);
            DesSelectionChangedCommand = new DelegateCommand(DesSelectionChanged);
            CalculatedBillingWeightCommand = new DelegateCommand(CalculatedBillingWeight);

            // The option lists are built once; Query ticks them from stored codes and saving sums
            // the ticked codes back.
            InitGoodsType();
            InitSpecialProductsList();

            // Starts as an empty collection so the channel drop-down has a source before
            // DesSelectionChanged fills it.
            ExpressModels = new ObservableCollection<ProductModel>();
            AddEnclosureCommand = new DelegateCommand(AddEnclosure);
            DelEnclosureCommand = new DelegateCommand(DelEnclosure);
            DownloadEnclosureCommand = new DelegateCommand(DownloadEnclosure);
            FileDragEnterCommand = new DelegateCommand<ExCommandParameter>(AddFileByDragEnter);
            CtrlVCommand = new DelegateCommand(AddFileByCtrlV);

            // Exports the box grid of the packing list.
            PackingListExportCommand = new DelegateCommand(ExportPackingListWeight);
            PackingListImportCommand = new DelegateCommand(PackingListImport);
            // Each status button passes its status name as the command parameter.
            UpdateOrderStatusCommand = new DelegateCommand<string>(addOrderTrackingItem);
            DownloadPackingListTemplateCommand = new DelegateCommand(DownloadPackingListTemplate);
            DownloadPackingListWeightTemplateCommand = new DelegateCommand(DownloadPackingListWeightTemplate);
            PackingListWeightImportCommand = new DelegateCommand(ImportPackingListWeightTemplate);
            ExportPackingListWeightCommand = new DelegateCommand(ExportPackingListWeight);

            // Both search commands filter from a full copy held aside and then open the drop-down.
            SelectDesCommand = new DelegateCommand(SelectDes);
            SelectWarehousingCodeCommand = new DelegateCommand(SelectWarehousingCode);

            ExpressModelSelectionChangedCommand = new DelegateCommand(ExpressModelSelectionChanged);
            #endregion
            // Two separate lists are fetched. DataDes is the filtered view bound to the drop-down,
            // and SaveDataDes stays the full source that SelectDes filters from.
            DataDes = new DynamicDataProvider().Country;
            SaveDataDes = new DynamicDataProvider().Country;


            // Tab captions start plain and black; CheckMemoIsEmpty and QueryEnclosureList badge
            // them when content exists.
            EnclosureTitle = Language.Get("Lang.EnclosureTitle");
            EnclosureTitleForeground = "#FF000000";
            MemoInfoTitle = Language.Get("Lang.MemoInfo");
            MemoInfoTitleForeground = "#FF000000";
            // Users with this permission see the restricted fields collapsed. This runs after the
            // default is set to visible, so it overrides that default.
            if (UserPermition.HasPermition("No_RestrictedField"))
            {
                NoDisplayRestrictedField  = VisibilityModel.COLLAPSED;
            }
            // A fresh form gets the neutral ratio so CalculatedBillingWeight can run before any
            // order is loaded.
            VolumetricWeightRatio = DEFAULT_VOLUMETRIC_WEIGHT_RATIO;
        }

        /// <summary>
        /// Computes the volumetric weight from the actual volume and sets the billing weight
        /// (Weight1) to the larger of the volumetric and scale weights. Any exception, such as a
        /// null value reaching a cast below, is caught and shown as a message.
        /// </summary>
        public void CalculatedBillingWeight()
        {
            // Every failure inside, including null casts and division by zero, ends in the single
            // catch below, which shows the exception text.
            try
            {

                // Lifted comparison: a null ScaleWeight makes this false, so only a zero or
                // negative value brings up the message. The method carries on either way.
                if (ScaleWeight <= 0)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.order.1"));
                }

                // As with the scale weight, a null volume skips this message and only zero or less
                // triggers it.
                if (RealOrderVolume <= 0)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.order.2"));
                }
                 
                // The null checks on ratio, type and mode only warn; the casts in the formula
                // below are where a null actually stops the calculation.
                if (VolumetricWeightRatio == null)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.order.3"));
                }

                if (VolumetricWeightType == null)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.order.4"));
                }
                if (VolumetricWeightMode == null)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.order.5"));
                }

                // Turns the actual volume from cubic metres into cubic centimetres. For example,
                // 0.5 becomes 500000.
                var CHANGE_RATE = 1000000;
                decimal CBM;
                // The cast throws InvalidOperationException when RealOrderVolume is null, which
                // the catch turns into a message and which leaves VolumetricWeight unchanged.
                CBM = (decimal)RealOrderVolume * CHANGE_RATE;
                // Worked example: volume 0.5, ratio 100 and mode 5000 give 500000 * (100 / 100) /
                // 5000 = 100.000. The ratio is a percentage, so 100 leaves the weight unchanged.
                // The result is rounded to 3 decimals.
                VolumetricWeight = decimal.Round(CBM * ((decimal)VolumetricWeightRatio / 100) / (decimal)VolumetricWeightMode, 3);
                 
                // Keeps the formula with its actual numbers so the saved order shows how the
                // volumetric weight was reached. It is sent to the server as
                // volumetricWeightDescription.
                VolumetricWeightDescription
                    = String.Format("=(({0}*{1})*({2}/{3}))/{4}",
                           RealOrderVolume,
                           CHANGE_RATE,
                           VolumetricWeightRatio,
                           100,
                           VolumetricWeightMode
                           );
                // Billing uses whichever weight is larger. When they are equal, or when either one
                // is null, the comparison is false and the scale weight is used.
                if (VolumetricWeight > ScaleWeight)
                {
                    // The billing weight takes the volumetric value when it is strictly larger,
                    // for example 100.000 against a scale weight of 80.
                    Weight1 = VolumetricWeight;
                }
                else
                {
                    Weight1 = ScaleWeight;
                }
            }
            catch (Exception e)
            {
                // Fields set before the failure keep their new values; nothing is rolled back.
                MessageBox.Show(e.Message);
            }
            
        }

        #region 导入箱子信息

        /// <summary>
        /// Sends the chosen Excel file to the server as base64 and rebuilds every box and SKU from
        /// the parsed reply. Any boxes already on screen are discarded.
        /// </summary>
        public void PackingListImport()
        {
            // Any exception from the dialog, the file read, the post or the reply parsing ends in
            // the catch at the bottom with its message.
            try
            {
                // The filter limits the dialog to .xls and .xlsx files.
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = "Excel文件|*.xls;*.xlsx"
                };
                // ShowDialog returns a nullable bool, so only an explicit true proceeds; cancel
                // and close both return without changes.
                if (openFileDialog.ShowDialog() == true)
                {
                    string path = openFileDialog.FileName;
                    if (string.IsNullOrEmpty(path)) return;
                    // File2Bytes returns an empty array for a missing file, so a vanished file is
                    // uploaded as empty content rather than failing here.
                    string base64String = Convert.ToBase64String(File2Bytes(path));
                    // The extension starts at the first dot of the file name, so "list.v2.xlsx"
                    // gives ".v2.xlsx".
                    string fileName = System.IO.Path.GetFileName(path);
                    var data = new
                    {
                        data = base64String,
                        filename = fileName,
                        ext = fileName.Substring(fileName.IndexOf("."))
                    };
                    // The anonymous object serializes with its property names data, filename and
                    // ext as JSON keys.
                    string json = JsonConvert.SerializeObject(data);

                    // The server parses the workbook; the reply carries the box list under
                    // packingLists and header fields under their own keys.
                    Result<Dictionary<string,Object>> result
                        = DataRequest.Post<Dictionary<string, Object>>("/order/fbaImportOrder", json, 300000, true);
                    // Only the exact status text "success" counts; any other status goes to the
                    // failure message with the server's text.
                    if (result.Status == "success")
                    {
                        Dictionary<string,Object> dic = result.Data;

                        // The JArray cast throws if packingLists is missing or not an array, which
                        // the outer catch reports.
                        List<Dictionary<string, Object>> packingList
                            =((JArray) dic["packingLists"]).ToObject<List<Dictionary<string, Object>>>();
                        // Old SKU tables and box rows are dropped before the import, so the result
                        // replaces the packing list rather than merging with it.
                        SkuMap = new Dictionary<string, DataTable>();
                        // Rows.Clear keeps the same DataTable and its columns, so the grid binding
                        // stays attached while the rows change.
                        ItemBoxsData.Rows.Clear();
                        // The SKU grid gets a fresh empty table. It is not placed in SkuMap, and
                        // saveOldSkuItems skips it while it has no rows.
                        ItemSKUData = InitSkuDataTable();
                        // Each entry becomes one box row plus one cargo table stored under its
                        // packing number.
                        foreach (Dictionary<string, Object> row in packingList)
                        {    
                            // NewRow gives a row with the grid's columns; values not set below
                            // keep their column defaults.
                            DataRow packingListRow = ItemBoxsData.NewRow();

                            // Imported boxes have no database id yet. The server treats them as
                            // new rows when the order is saved.
                            packingListRow["ID"] = null;
                            // For a new order Id is null, so ORDER_ID is left empty.
                            packingListRow["ORDER_ID"] = Id;
                            // A missing packing number becomes an empty string. The box is still
                            // added, and its cargo is stored in SkuMap under the empty key, where
                            // BoxItemData finds it again.
                            string packingNo = Converter.Convert<string>(row["packingNo"] == null ? "" : row["packingNo"]);
                            packingListRow["PACKING_NO"] = packingNo;
                            packingListRow["WEIGHT"] = Converter.Convert<decimal?>(row["weight"] == null ? null : row["weight"]);
                            packingListRow["ACTUAL_WEIGHT"] = Converter.Convert<decimal?>(row["actualWeight"] == null ? null : row["actualWeight"]);
                            packingListRow["LENGTH"] = Converter.Convert<decimal?>(row["length"] == null ? null : row["length"]);
                            packingListRow["WIDTH"] = Converter.Convert<decimal?>(row["width"] == null ? null : row["width"]);
                            packingListRow["HEIGHT"] = Converter.Convert<decimal?>(row["height"] == null ? null : row["height"]);
                            packingListRow["ACTUAL_LENGTH"] = Converter.Convert<decimal?>(row["actualLength"] == null ? null : row["actualLength"]);
                            packingListRow["ACTUAL_WIDTH"] = Converter.Convert<decimal?>(row["actualWidth"] == null ? null : row["actualWidth"]);
                            packingListRow["ACTUAL_HEIGHT"] = Converter.Convert<decimal?>(row["actualHeight"] == null ? null : row["actualHeight"]);
                            // Reservation and FBA numbers fall back to empty strings instead of
                            // null.
                            packingListRow["RESERVATION_NUM"] = Converter.Convert<string>(row["reservationNum"] == null ? "" : row["reservationNum"]);
                            packingListRow["AMAZON_FBA_NUM"] = Converter.Convert<string>(row["amazonFbaNum"] == null ? "" : row["amazonFbaNum"]);
                            // Missing flags default to "0", matching the NVL(...,0) defaults used
                            // when boxes are loaded from the database.
                            packingListRow["IS_CHARGED"] = Converter.Convert<int?>(row["isCharged"] == null ? "0" : row["isCharged"]);
                            packingListRow["IS_MAGNETIC"] = Converter.Convert<int?>(row["isMagnetic"] == null ? "0" : row["isMagnetic"]);
                            packingListRow["IS_DANGEROUS"] = Converter.Convert<int?>(row["isDangerous"] == null ? "0" : row["isDangerous"]);
                            // Imported boxes start with status 1. This value is what AddSKULine
                            // and DeleteBoxsLine compare against BoxStatus.NEW.
                            packingListRow["STATUS"] = Converter.Convert<int?>(1);
                            // The box row is added before its cargo is read, so a failure in the
                            // cargo list leaves this box in the grid without a cached table.
                            ItemBoxsData.Rows.Add(packingListRow);
                            // The JArray cast throws if cargoList is missing, ending the import in
                            // the catch with earlier boxes already added.
                            List<Dictionary<string, Object>> cargoList
                                = ((JArray) row["cargoList"]).ToObject<List<Dictionary<string, Object>>>();
                            // Each box gets its own table with the SKU grid's columns, so it can
                            // be shown in the grid later without conversion.
                            DataTable boxcargoList = InitSkuDataTable();
                            foreach (Dictionary<string, Object> c in cargoList)
                            {
                                DataRow cargoRow = boxcargoList.NewRow();
                                cargoRow["ID"] = null;
                                cargoRow["PACKING_LIST_ID"] = null;
                                // Text fields of a cargo line fall back to empty strings; numeric
                                // ones fall back to null, except IS_CHARGED which falls back to 0.
                                cargoRow["SKU"] = Converter.Convert<string>(c["sku"] == null ? "" : c["sku"]);
                                // Each cargo row carries its box's packing number. saveOldSkuItems
                                // relies on the first row's BOX_NUM to know which box a table
                                // belongs to.
                                cargoRow["BOX_NUM"] = packingNo;
                                cargoRow["ALIAS"] = Converter.Convert<string>(c["alias"] == null ? "" : c["alias"]);
                                cargoRow["NAME"] = Converter.Convert<string>(c["name"] == null ? "" : c["name"]);
                                cargoRow["HS_CODE"] = Converter.Convert<string>(c["hsCode"] == null ? "" : c["hsCode"]);
                                cargoRow["IS_CHARGED"] = Converter.Convert<int?>(c["isCharged"] == null ? 0 : c["isCharged"]);
                                // A missing quantity defaults to 1 in the import, whereas
                                // BoxItemData sends "0" for a null quantity.
                                cargoRow["QUANTITY"] = Converter.Convert<string>(c["quantity"] == null ? 1 : c["quantity"]);
                                // Unit and the remaining text fields follow the same empty-string
                                // fallback.
                                cargoRow["UNIT"] = Converter.Convert<string>(c["unit"] == null ? "" : c["unit"]);
                                cargoRow["VALUE"] = Converter.Convert<decimal?>(c["value"] == null ? null : c["value"]);
                                cargoRow["ACTUAL_QUANTITY"] = Converter.Convert<int?>(c["actualQuantity"] == null ? null : c["actualQuantity"]);
                                cargoRow["MODEL"] = Converter.Convert<string>(c["model"] == null ? "" : c["model"]);
                                cargoRow["BRAND"] = Converter.Convert<string>(c["brand"] == null ? "" : c["brand"]);
                                cargoRow["MATERIAL"] = Converter.Convert<string>(c["material"] == null ? "" : c["material"]);
                                cargoRow["MATERIAL_ALIAS"] = Converter.Convert<string>(c["materialAlias"] == null ? "" : c["materialAlias"]);
                                cargoRow["PURPOSE"] = Converter.Convert<string>(c["purpose"] == null ? "" : c["purpose"]);
                                cargoRow["PURPOSE_ALIAS"] = Converter.Convert<string>(c["purposeAlias"] == null ? "" : c["purposeAlias"]);
                                boxcargoList.Rows.Add(cargoRow);
                            }
                            // Indexer assignment, so a repeated packing number in the file keeps
                            // only the last box's cargo list.
                            SkuMap[packingNo] = boxcargoList;
                        }

                        // Header fields are copied after all boxes, so the destination refreshes
                        // run with the imported destination code.
                        ParsingBasicInformation(dic);
                        MessageBox.Show(Language.Get("Lang.DoSuccess"));
                    }
                    else
                    {
                        // The server message is appended straight after the localized failure
                        // text, with no separator.
                        MessageBox.Show(Language.Get("Lang.DoFailed") + result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text is shown alone; boxes already rebuilt before the failure stay
                // in the grid.
                MessageBox.Show(e.Message); 
            }
        }


        /// <summary>
        /// Copies header fields from the import reply. Each field is overwritten only when the
        /// reply has a non-null value, so the user's entries survive gaps in the file.
        /// </summary>
        private void ParsingBasicInformation(Dictionary<string, Object> dic)
        {
            // Indexing dic throws KeyNotFoundException when a key is absent from the reply, which
            // ends the import in PackingListImport's catch after the boxes were already replaced.
            string waybillNum=Converter.Convert<string>(dic["waybillNum"] == null ? null : dic["waybillNum"]);
            // The waybill number works the other way round: an existing number is kept, and the
            // imported one fills it only when it is empty.
            WaybillNumber = WaybillNumber == null? waybillNum:WaybillNumber;
            // Fields from here on take the imported value when it is not null and otherwise keep
            // what is on screen.
            string fbaNum = Converter.Convert<string>(dic["fbaNum"] == null ? null : dic["fbaNum"]);
            FbaNum = (fbaNum==null)? FbaNum : fbaNum;
            string trackingNum = Converter.Convert<string>(dic["trackingNum"] == null ? null : dic["trackingNum"]);
            TrackNumber = (trackingNum==null)? TrackNumber:trackingNum;
            string receiverName= Converter.Convert<string>(dic["receiverName"] == null ? null : dic["receiverName"]);
            ConsigneeContactsUser =(receiverName==null)? ConsigneeContactsUser:receiverName;

            string receiverUnit= Converter.Convert<string>(dic["receiverUnit"] == null ? null : dic["receiverUnit"]);
            ConsigneeCompanyNameOrPerson =( receiverUnit ==null)? ConsigneeCompanyNameOrPerson: receiverUnit;

            string receiverAddr = Converter.Convert<string>(dic["receiverAddr"] == null ? null : dic["receiverAddr"]);
            ConsigneeAddress = (receiverAddr==null)? ConsigneeAddress: receiverAddr;
            string receiverCity = Converter.Convert<string>(dic["receiverCity"] == null ? null : dic["receiverCity"]);
            ConsigneeCity =(receiverCity == null )?ConsigneeCity:receiverCity;
            string receiverPostcode= Converter.Convert<string>(dic["receiverPostcode"] == null ? null : dic["receiverPostcode"]);
            ConsigneeZipcode = (receiverPostcode == null )? ConsigneeZipcode:receiverPostcode;
            string receiverProvince = Converter.Convert<string>(dic["receiverProvince"] == null ? null : dic["receiverProvince"]);
            ConsigneeProvince = (receiverProvince==null)?ConsigneeProvince:receiverProvince;
            string receiverPhone = Converter.Convert<string>(dic["receiverPhone"] == null ? null : dic["receiverPhone"]);
            ConsigneeContactPhone = (receiverPhone==null)?ConsigneeContactPhone: receiverPhone;
            
            // The destination code is matched later against warehouse countries and country codes
            // in the refresh queries.
            string  des= Converter.Convert<string>(dic["des"] == null ? null : dic["des"]);
            ConsigneeDes = (des==null)? ConsigneeDes:des;

            // The destination type is set before the refresh below, so the right warehouse table
            // is queried.
            int? desType = Converter.Convert<int?>(dic["desType"] == null ? null : dic["desType"]);
            ConsigneeDesType= (desType == null) ? ConsigneeDesType: desType;
            // Reloads the warehouse list for the destination type. If the destination type is
            // neither 1 nor 2, this clears the consignee fields that were just filled.
            if (!string.IsNullOrWhiteSpace(ConsigneeDes) )
            {
                DesTypeSelectionChanged();
            }
            // The warehouse code is copied after the warehouse list reload, which does not touch
            // FbaWarehousingCode, so the imported code survives the refresh.
            string fbaWarehousingCode = Converter.Convert<string>(dic["fbaWarehousingCode"] == null ? null : dic["fbaWarehousingCode"]);

            FbaWarehousingCode = (fbaWarehousingCode == null) ? FbaWarehousingCode: fbaWarehousingCode;

            // Refreshes the product channels offered for the imported destination.
            DesSelectionChanged();
            // Memo follows the same keep-unless-supplied rule as the fields above.
            string memo = Converter.Convert<string>(dic["memo"] == null ? null : dic["memo"]);
            Memo = (memo == null) ? Memo : memo;
            // Unlike the other fields, this one is always overwritten. A missing value counts as
            // 0, meaning no customs declaration.
            IsDeclareCustoms = Converter.Convert<int>(dic["isCustoms"]== null ? 0 : dic["isCustoms"]);
            // ConverIsDeclareCustoms sets one of the two customs flags true and never sets the
            // other false, so a flag ticked earlier can stay ticked beside it.
            ConverIsDeclareCustoms();
            // Only declared sizes and weight come from the import; actual sizes come from
            // ImportPackingListWeightTemplate.
            decimal? weight = Converter.Convert<decimal?>(dic["weight"]==null? null : dic["weight"] );
            Weight2 = (weight == null)?Weight2 : weight;
            decimal? length = Converter.Convert<decimal?>(dic["length"]==null? null: dic["length"]);
            Length2 = (length==null)? Length2 : length;
            decimal? width = Converter.Convert<decimal?>(dic["width"]==null? null :dic["width"]);
            Width2 = (width==null)? Width2 :width ;
            decimal? height = Converter.Convert<decimal?>(dic["height"]== null? null : dic["height"]);
            Height2 = (height==null)? Height2 :height;

            // Declared pieces follow the same rule; actual pieces are never set by the import.
            int? pieces = Converter.Convert<int?>(dic["pieces"] == null ? null : dic["pieces"]);
            Pieces2 = (pieces == null) ? Pieces2 : pieces;
           
        }
        #endregion

        #region 箱子导出
        public void DownloadPackingListTemplate()
        {
            // The localized template name doubles as the target file name.
            string fileName = Language.Get("Lang.Template.6");
            // The template is written into the process's current directory under its localized
            // file name.
            string path = Environment.CurrentDirectory + string.Format("\\{0}", fileName);
            // ExportUtils writes the template to the path built above.
            ExportUtils.DownloadTemplate(fileName, path);
        }
        #endregion
        /// <summary>
        /// Builds an empty SKU table with the same columns the import and BoxItemData read. A
        /// column added elsewhere must be added here too.
        /// </summary>
        private DataTable InitSkuDataTable()
        {
            // IsSelected comes first so rows have a check box in the grid, followed by the columns
            // that PackingListImport fills.
            DataTable dt = new DataTable();
            dt.Columns.AddRange(
              new DataColumn[] {
                    DataColumnUtils.IsSelectedDefaultFalse,
                    DataColumnUtils.Create("ID", null),
                    DataColumnUtils.Create("BOX_NUM", ""),
                    DataColumnUtils.Create("PACKING_LIST_ID",null),
                    DataColumnUtils.Create("SKU",""),
                    DataColumnUtils.Create("ALIAS",""),
                    DataColumnUtils.Create("NAME", ""),
                    DataColumnUtils.Create("HS_CODE", ""),
                    DataColumnUtils.Create("IS_CHARGED", 0),
                    DataColumnUtils.Create("QUANTITY",  null),
                    DataColumnUtils.Create("UNIT", ""),
                    DataColumnUtils.Create("VALUE", null),
                    DataColumnUtils.Create("ACTUAL_QUANTITY", null),
                    DataColumnUtils.Create("MODEL", ""),
                    DataColumnUtils.Create("BRAND", ""),
                    DataColumnUtils.Create("MATERIAL", ""),
                    DataColumnUtils.Create("MATERIAL_ALIAS", ""),
                    DataColumnUtils.Create("PURPOSE", ""),
                    DataColumnUtils.Create("PURPOSE_ALIAS", "")
              }
                );
            // The table has no rows; callers add rows or store it as an empty box table.
            return dt;
        }

        #region 箱子重量导入
        public void DownloadPackingListWeightTemplate()
        {
            // Same pattern as DownloadPackingListTemplate with the weight template's localized
            // name.
            string fileName = Language.Get("Lang.Template.5");
            string path = Environment.CurrentDirectory + string.Format("\\{0}", fileName);
            ExportUtils.DownloadTemplate(fileName, path);
        }

        /// <summary>
        /// Reads actual box weights and sizes from Excel and writes them onto matching boxes. Boxes
        /// not found in the list are added as new rows.
        /// </summary>
        private void ImportPackingListWeightTemplate()
        {
            try
            {
                // The file filter string comes from a language resource.
                OpenFileDialog openfileDialog = new OpenFileDialog();
                // Same dialog as the packing list import, with a localized filter.
                openfileDialog.Filter = Language.Get("Lang.characters.3");
                // Only an explicit true from the dialog starts the import.
                if (openfileDialog.ShowDialog() == true)
                {
                    // The keys are the localized column headings expected in the sheet. Their
                    // values are the column names of the returned table.
                    Dictionary<string, string> FieldTitle = new Dictionary<string, string>();
                    FieldTitle.Add(Language.Get("Lang.BoxNum"), "BoxNum");
                    FieldTitle.Add(Language.Get("Lang.RealWeight2"), "RealWeight");
                    FieldTitle.Add(Language.Get("Lang.RealLength"), "RealLength");
                    FieldTitle.Add(Language.Get("Lang.RealWidth"), "RealWidth");
                    FieldTitle.Add(Language.Get("Lang.RealHeight"), "RealHeight");
                    // The loop below reads the returned table by the FieldTitle values, so the
                    // sheet's headings must match the localized keys.
                    DataTable packingListDataTable = ExcelHelper.ExcelToTable(openfileDialog.FileName, FieldTitle);
                    // Errors while applying rows are shown with the ExcelError prefix; errors
                    // before that, such as reading the file, reach the outer catch.
                    try
                    {
                        // Rows are applied one at a time, so a failure midway leaves the earlier
                        // rows' changes on the grid.
                        for (int j = 0; j < packingListDataTable.Rows.Count; j++)
                        {
                            DataRow packingListDataTableRow = packingListDataTable.Rows[j];
                            // A box number is required for every row; an empty one stops the
                            // import with a message.
                            string boxNum = Converter.Convert<string>(packingListDataTableRow["BoxNum"] == null ? "" : packingListDataTableRow["BoxNum"]);
                            // An empty cell reads as 0 rather than null, so an import can set a
                            // size to zero but can never clear it.
                            decimal? weight = Converter.Convert<decimal?>(packingListDataTableRow["RealWeight"] == null ? 0 : packingListDataTableRow["RealWeight"]);
                            decimal? length = Converter.Convert<decimal?>(packingListDataTableRow["RealLength"] == null ? 0 : packingListDataTableRow["RealLength"]);
                            decimal? width = Converter.Convert<decimal?>(packingListDataTableRow["RealWidth"] == null ? 0 : packingListDataTableRow["RealWidth"]);
                            decimal? height = Converter.Convert<decimal?>(packingListDataTableRow["RealHeight"] == null ? 0 : packingListDataTableRow["RealHeight"]);

                            // Validation stops at the first bad row. Rows before it have already
                            // been written to the grid and stay changed.
                            if (string.IsNullOrEmpty(boxNum))
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.BoxNum")));
                                return;
                            }

                            // Rejects negatives, and anything the regex does not read as plain
                            // digits with an optional fraction. Exponent forms are rejected too.
                            if (weight != null && (!REGEX_NUM.IsMatch(weight.ToString()) || weight < 0))
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.Weight")));
                                return;
                            }

                            if (length != null && (!REGEX_NUM.IsMatch(length.ToString()) || length < 0))
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.Length")));
                                return;
                            }

                            if (width != null && (!REGEX_NUM.IsMatch(width.ToString()) || width < 0))
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.Width")));
                                return;
                            }

                            if (height != null && (!REGEX_NUM.IsMatch(height.ToString()) || height < 0))
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.Height")));
                                return;
                            }

                            // count records how many grid rows took this sheet row's values.
                            int count = 0;
                            // Every box in the grid is compared; two grid boxes with the same
                            // number both receive the measurements.
                            foreach (DataRow dr in ItemBoxsData.Rows)
                            {
                                string t = dr["PACKING_NO"] == null ? "" : dr["PACKING_NO"].ToString();
                                // Box numbers match case-insensitively, and every matching box is
                                // updated, not just the first.
                                if (boxNum.ToLower().Equals(t.ToLower()))
                                {
                                    dr["ACTUAL_WEIGHT"] = weight;
                                    dr["ACTUAL_LENGTH"] = length;
                                    dr["ACTUAL_WIDTH"] = width;
                                    dr["ACTUAL_HEIGHT"] = height;
                                    count++;
                                }
                            }
                            // A box not in the list is added with only the actual measurements.
                            // Its pre-declared weight and size stay empty.
                            if (count == 0)
                            {
                                // The new row has no ID and no SkuMap entry, so saving sends it as
                                // a box with an empty cargo list.
                                DataRow packingListRow = ItemBoxsData.NewRow();
                                packingListRow["ORDER_ID"] = Id;
                                packingListRow["PACKING_NO"] = boxNum;
                                packingListRow["ACTUAL_WEIGHT"] = weight;
                                packingListRow["ACTUAL_LENGTH"] = length;
                                packingListRow["ACTUAL_WIDTH"] = width;
                                packingListRow["ACTUAL_HEIGHT"] = height;
                                ItemBoxsData.Rows.Add(packingListRow);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // The return here is the last statement anyway; it only makes the exit
                        // explicit.
                        MessageBox.Show(Language.Get("Lang.ExcelError") + exc.Message);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Dialog and file-reading errors are shown with their plain message.
                MessageBox.Show(e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Loads this order's operation log, newest first. Failures are silently swallowed, so the
        /// log tab can simply stay empty.
        /// </summary>
        private void QueryOperLog(long? orderId)
        {
            // Query passes 0 in place of a null id, so the formatted statement always holds a
            // number.
            try
            {
                //请求本订单的操作日志
                var sql = string.Format(" SELECT L.ID,\r\n"
                                               + "                                                L.SOURCE,\r\n"
                                               + "                                                L.STATUS,\r\n"
                                               + "                                                L.MEMO,\r\n"
                                               + "                                                L.PARAM,\r\n"
                                               + "                                                L.CREATE_DATE,\r\n"
                                               + "                                                L.CREATE_USER,\r\n"
                                               + "                                                L.TYPE,\r\n"
                                               + "                                                L.REF_ID,\r\n"
                                               + "                                                L.MODIFY_DATE,\r\n"
                                               + "                                                L.IP,\r\n"
                                               + "                                                L.MODIFY_USER\r\n"
                                               + "                                            FROM T_LOG L WHERE L.REF_ID = {0} ORDER BY L.ID DESC\r\n"
                                               + "                                    ", orderId);
                // The extra IsSelected column lets the grid show check boxes.
                LogListData = DataRequest.Query(sql,DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception)
            {

            }
        }


        #region 条件查询方法
        /// <summary>
        /// 选择仓库
        /// </summary>
        private void SelectWarehousingCode()
        {
            // Errors from filtering, such as a warehouse with a null name, are shown as messages.
            try
            { 
                // An empty or blank box restores the full list.
                if (string.IsNullOrWhiteSpace(FbaWarehousingCode))
                {
                    // Assigns the full collection object itself, not a copy.
                    WarehousingList = SaveDataWarehouse;
                }
                else
                {
                    // Each character reassigns the whole list, so only the last character decides
                    // which filter applies. Input ending in a Chinese character searches codes
                    // only. Any other input searches code in upper case or name.
                    char[] chars = FbaWarehousingCode.ToCharArray();
                    // The whole list is rebuilt once per character, so a ten-character search
                    // filters ten times and keeps only the last result.
                    foreach (var method in chars)
                    {

                        // This range is the CJK Unified Ideographs block.
                        if (method >= 0x4e00 && method <= 0x9fbb) //判断是否是中文字符
                        {
                            // Code.Contains is case-sensitive and uses the full typed text.
                            List<Warehouse> newList = SaveDataWarehouse.Where(p =>
                            {
                                return p.Code.Contains(FbaWarehousingCode);
                            }).ToList();
                            WarehousingList = new ObservableCollection<Warehouse>(newList);
                        }
                        else //不是中文字符，拼音查询
                        {
                            // The code is matched against the upper-cased, trimmed text, the name
                            // against the trimmed text as typed; for example "ab" finds code
                            // "XAB1" but a name only if it contains "ab".
                            WarehousingList = new ObservableCollection<Warehouse>(SaveDataWarehouse.Where(P =>
                            {
                                // Warehouses with an empty code are skipped even if their name
                                // matches.
                                return !String.IsNullOrEmpty(P.Code)
                                                     && (P.Code.Contains(FbaWarehousingCode.ToUpper().Trim())
                                                            || P.Name.Contains(FbaWarehousingCode.Trim())
                                                            );
                            }).ToList());
                        }
                    }
                }
                // The drop-down is opened even when the filter found nothing.
                IsDropDownOpen = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// 选择目的国
        /// </summary>
        private void SelectDes()
        {
            // Same filtering pattern as SelectWarehousingCode, applied to countries.
            try
            {
                // A blank search restores the full country list kept by the constructor.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    DataDes = SaveDataDes;
                }
                else
                {
                    // As with warehouses, the list is refiltered per character and only the last
                    // character's branch decides the result.
                    char[] chars = Des.ToCharArray();
                    foreach (var method in chars)
                    {

                        if (method >= 0x4e00 && method <= 0x9fbb)//判断是否是中文字符,中文字符范围0x4e00 ~ 0x9fbb
                        {
                            // A Chinese last character searches the Chinese names with the full
                            // text, case-sensitively.
                            DataDes = SaveDataDes.Where(p =>
                            {
                                return p.Cname.Contains(Des);
                            }).ToList();
                        }
                        else//不是中文字符，拼音查询
                        {
                            // Any other last character searches the upper-cased code or the
                            // English name, skipping countries without a code.
                            DataDes = SaveDataDes.Where(P =>
                            {
                                return !String.IsNullOrEmpty(P.Code) 
                                                      && (P.Code.Contains(Des.ToUpper().Trim())
                                                              || P.Ename.Contains(Des.Trim())
                                                              );
                            }).ToList();
                        }
                    }
                }
                // Opens the drop-down so the filtered countries show while typing.
                IsDropDownOpen = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 生成
        /// </summary>
        private void WaybillNumlick()
        {
            // Only new orders, where IsEnabled is "True", may request a waybill number from the
            // server.
            if (IsEnabled != null && "False".Equals(IsEnabled))
            {
                MessageBox.Show(Language.Get("Lang.Msg.orderMsg2"));
                return;
            }
            try
            {
                // An empty body is posted; on success the reply data is the new number as text.
                Result<string> rs
                    = DataRequest.Post<string>("/order/getWaybillNum", "", 300000, true);
                if (rs.Status == "success")
                {
                    // Overwrites any number already in the box.
                    WaybillNumber = rs.Data;
                }
                else
                {
                    // The server message follows a space after the localized failure text.
                    MessageBox.Show(Language.Get("Lang.DoFailed") + " " + rs.Message);
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(Language.Get("Lang.DoFailed") + " " + ex.Message);
            }

        }


        /// <summary>
        /// Copies the goods-type options into a bindable collection. ConverGoodsType and
        /// UnConverGoodsType later tick and sum these options.
        /// </summary>
        private void InitGoodsType()
        {
            // Starts from a new collection, so any earlier ticks are discarded.
            GoodsTypeList = new ObservableCollection<GoodType>();
            EnumProvider enumProvider = new EnumProvider();
            List<GoodType> goodType = enumProvider.GoodsType;
            // Copies the options one by one into the bindable collection; the GoodType objects
            // themselves are the ones EnumProvider returned.
            for (int inx = 0; inx < goodType.Count; inx++)
            {
                GoodsTypeList.Add(goodType[inx]);
            }
        }

        private void InitSpecialProductsList()
        {
            // Same copy as InitGoodsType for the special-product options.
            SpecialProductsList = new ObservableCollection<SpecialProducts>();
            EnumProvider enumProvider = new EnumProvider();
            List<SpecialProducts> specialProducts = enumProvider.SpecialProducts;
            for (int inx = 0; inx < specialProducts.Count; inx++)
            {
                SpecialProductsList.Add(specialProducts[inx]);
            }

        }
        #endregion

        #region 订单详情方法

        /// <summary>
        /// Loads the order when Id is set, or prepares an empty form when it is null, and sets
        /// button visibility from permissions. Attachments, logs, tracking and SKUs load on a
        /// background worker.
        /// </summary>
        void Query()
        {
            int DEFAULT_VOLUMETRIC_WEIGHT_RATIO = 100;
            // A failure before the background worker starts is shown here; failures inside the
            // worker are handled by its own catch.
            try
            {
                // Runs before the order is read, so it uses the destination already on the form.
                if (!string.IsNullOrEmpty(ConsigneeDes))
                {
                    DesTypeSelectionChanged();
                }
                // All four buttons are collapsed first and permissions reopen them, so a repeated
                // Query never keeps a stale visibility.
                IsShowAdd = VisibilityModel.COLLAPSED;
                IsShowModify = VisibilityModel.COLLAPSED;
                IsShowImport = VisibilityModel.COLLAPSED;
                IsExportCommand = VisibilityModel.COLLAPSED;
        
                // Id alone decides between edit mode and add mode.
                if (Id != null)
                {
                    // The permission name is looked up through a language key before the check.
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateOrder")))
                    {
                        IsShowModify = VisibilityModel.VISIBLE;
                    }

                    // Export is offered only on existing orders.
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ExportOrder")))
                    {
                        IsExportCommand = VisibilityModel.VISIBLE;
                    }

                    // Existing orders open read-only ("False") and in update mode (2). New orders
                    // are editable and in add mode (1).
                    IsEnabled = "False";
                
                    IsUpdate = 2;

                }
                else
                {
                    // Add is offered only for a new order and only with the add-order permission.
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddOrder")))
                    {
                        IsShowAdd = VisibilityModel.VISIBLE;
                    } 
                    // New orders are editable and may request a waybill number.
                    IsEnabled = "True";
                    IsUpdate = 1;                 
                    // Hides the customs number box on a new order until the declare option is
                    // chosen.
                    IsShowCustomsNumber = "Collapsed";
                    
                }
    

                // Import is offered only to users who may save the order in its current mode.
                if (VisibilityModel.VISIBLE.Equals(IsShowModify)  || VisibilityModel.VISIBLE.Equals(IsShowAdd))
                {
                    IsShowImport = VisibilityModel.VISIBLE;
                }

                /*请求本订单数据*/
                var sql = string.Format("SELECT\r\n"
                                           + "                                              O.ID,\r\n"
                                           + "                                              O.CLIENT_ID,\r\n"
                                           + "                                              O.DEPARTURE,\r\n"
                                           + "                                              O.REFER_NUM,\r\n"
                                           + "                                              O.FBA_WAREHOUSING_CODE,\r\n"
                                           + "                                              O.EXPRESS_MODEL_CODE AS PRODUCT_CHANNEL_CODE,\r\n"
                                           + "                                              PC.NAME AS PRODUCT_CHANNEL_NAME,\r\n"
                                           + "                                              O.SENDER_NAME,\r\n"
                                           + "                                              O.SENDER_ADDR,\r\n"
                                           + "                                              O.SENDER_EMAIL,\r\n"
                                           + "                                              O.SENDER_PHONE,\r\n"
                                           + "                                              O.SENDER_UNIT,\r\n"
                                           + "                                              O.DES,\r\n"
                                           + "                                              O.PIECES,\r\n"
                                           + "                                              O.ACTUAL_PIECES,\r\n"
                                           + "                                              O.WEIGHT,\r\n"
                                           + "                                              O.ACTUAL_WEIGHT,\r\n"
                                           + "                                              O.LENGTH,\r\n"
                                           + "                                              O.WIDTH,\r\n"
                                           + "                                              O.HEIGHT,\r\n"
                                           + "                                              O.ACTUAL_LENGTH,\r\n"
                                           + "                                              O.ACTUAL_WIDTH,\r\n"
                                           + "                                              O.ACTUAL_HEIGHT,\r\n"
                                           + "                                              O.VOLUME,\r\n"
                                           + "                                              O.ACTUAL_VOLUME,\r\n"
                                           + "                                              O.TOTAL_AMOUNT,\r\n"
                                           + "                                              \r\n"
                                           + "                                              O.IS_TAX,\r\n"
                                           + "                                              O.IS_CUSTOMS,\r\n"
                                           + "                                              O.CUSTOMS_NUM,\r\n"
                                           + "                                              O.RECEIVER_NAME,\r\n"
                                           + "                                              O.RECEIVER_UNIT,\r\n"
                                           + "                                              O.RECEIVER_ADDR,\r\n"
                                           + "                                              O.RECEIVER_CITY,\r\n"
                                           + "                                              O.RECEIVER_POSTCODE,\r\n"
                                           + "                                              O.RECEIVER_PROVINCE,\r\n"
                                           + "                                              O.RECEIVER_PHONE,\r\n"
                                           + "                                              O.RECEIVER_EMAIL,\r\n"
                                           + "                                              O.CREATE_USER,\r\n"
                                           + "                                              O.CREATE_DATE,\r\n"
                                           + "                                              O.MODIFY_USER,\r\n"
                                           + "                                              O.MODIFY_DATE,\r\n"
                                           + "                                              O.STATUS,\r\n"
                                           + "                                              O.MEMO,\r\n"
                                           + "                                              C.MANAGER_NAME,\r\n"
                                           + "                                              O.WAYBILL_NUM,\r\n"
                                           + "                                              O.TRACKING_NUM,\r\n"
                                           + "                                              O.DES_TYPE,\r\n"
                                           + "                                              O.TERMS,\r\n"
                                           + "                                              O.ITEM_TYPE,\r\n"
                                           + "                                              O.SPECIAL_GOODS,\r\n"
                                           + "                                              O.OUT_DATE,\r\n"
                                           + "                                              O.OPER_MEMO,\r\n"
                                           + "                                              O.FBA_NUM ,\r\n"
                                           + "                                              O.RESERVATION_NUM,\r\n"
                                           + "                                              O.DELIVERY_TYPE ,\r\n"
                                           + "                                              O.MEMO1 ,\r\n"
                                           + "                                              O.MEMO2 ,\r\n"
                                           + "                                              O.MEMO3 ,\r\n"
                                           + "                                              O.MEMO4 ,\r\n"
                                           + "                                              O.MEMO5 ,\r\n"
                                           + "                                              O.STORAGE_DATE ,\r\n"
                                           + "                                                 O.SERVICE_PROVIDER AS SERVICE_PROVIDER_NAME,\r\n"
                                           + "                                                O.POD,\r\n"
                                           + "                                                O.DELIVERY_EXPRESS,\r\n"
                                           + "                                                O.IS_PICK_UP,\r\n"
                                           + "                                                o.SCALE_WEIGHT,\r\n"
                                           + "                                                O.VOLUMETRIC_WEIGHT,\r\n"
                                           + "                                                O.VOLUMETRIC_WEIGHT_RATIO,\r\n"
                                           + "                                                O.VOLUMETRIC_WEIGHT_TYPE,\r\n"
                                           + "                                                O.VOLUMETRIC_WEIGHT_MODE,\r\n"
                                           + "                                                O.VOLUMETRIC_WEIGHT_DESCRIPTION,\r\n"
                                           + "                                              C.NAME AS CLIENT_NAME,\r\n"
                                           + "                                                OT.ID AS ORDER_TRACKING_ID,\r\n"
                                           + "                                                OT.LADING_NUM,\r\n"
                                           + "                                                       OT.CONTAINER_NUM,\r\n"
                                           + "                                                       OT.ETD, OT.ETA,\r\n"
                                           + "                                                       OT.TWO_ETD,\r\n"
                                           + "                                                       OT.TWO_ETA,\r\n"
                                           + "                                                       OT.TWO_CARRIER,\r\n"
                                           + "                                                  OT.PICKUP_DATE,\r\n"
                                           + "                                                       OT.DEMOLITION_DATE,\r\n"
                                           + "                                                       OT.DELIVERY_DATE,\r\n"
                                           + "                                                       OT.CHECK_LINK,\r\n"
                                           + "                                                       OT.VESSEL,\r\n"
                                           + "                                                       OT.VOYAGE,\r\n"
                                           + "                                                  OT.MEMO as ORDER_TRACKING_MEMO\r\n"
                                           + "                                                \r\n"
                                           + "                                            FROM\r\n"
                                           + "                                              T_ORDER O\r\n"
                                           + "                                                LEFT JOIN T_CLIENT C ON C.ID=O.CLIENT_ID\r\n"
                                           + "                                                LEFT JOIN T_PRODUCT_CHANNEL PC ON PC.CODE=O.EXPRESS_MODEL_CODE\r\n"
                                           + "                                                LEFT JOIN T_ORDER_TRACKING OT ON OT.ORDER_ID=O.ID\r\n"
                                           + "                                            WHERE 1=1 AND O.ID = {0}",Id == null ? 0 :Id);
                // The row comes back as a column-to-value dictionary; for a new order the id 0
                // finds no row and the header fields keep their current values.
                var data = DataRequest.QueryDictionary(sql,true); 
                // Everything in this block runs only when the order row exists.
                if (data != null && data.Count > 0)
                {
                    // Id is reassigned from the row, which also raises its change notification.
                    Id = Converter.Convert<long?>(data["ID"] == null ? null : data["ID"]);
                    ClientName = Converter.Convert<String>(data["CLIENT_NAME"] == null ? null : data["CLIENT_NAME"]);
                    ClientId = Converter.Convert<int?>(data["CLIENT_ID"] == null ? null : data["CLIENT_ID"]);
                    CheckInBeginDate = Converter.Convert<DateTime?>(data["CREATE_DATE"] == null ? null : data["CREATE_DATE"]);
                    // WaybillNumber is loaded as stored, including null.
                    WaybillNumber = Converter.Convert<String>(data["WAYBILL_NUM"] == null ? null : data["WAYBILL_NUM"]);
                    CheckInDate = Converter.Convert<DateTime?>(data["STORAGE_DATE"] == null ? null : data["STORAGE_DATE"]);
                    OutDate = Converter.Convert<DateTime?>(data["OUT_DATE"] == null ? null : data["OUT_DATE"]);
                    StartStation = Converter.Convert<String>(data["DEPARTURE"] == null ? null : data["DEPARTURE"]);
                    OrderStatus = Converter.Convert<int?>(data["STATUS"] == null ? null : data["STATUS"]);
                    // The warehouse code is loaded here and is not touched by the warehouse reload
                    // further down.
                    FbaWarehousingCode = Converter.Convert<String>(data["FBA_WAREHOUSING_CODE"] == null ? null : data["FBA_WAREHOUSING_CODE"]);
                    ConsigneeDes= Converter.Convert<String>(data["DES"] == null ? null : data["DES"]);
                    // The product channel list is loaded before ProductChannelCode is set, so the
                    // selected code can bind to a loaded item.
                    DesSelectionChanged();
                    ProductChannelCode = Converter.Convert<String>(data["PRODUCT_CHANNEL_CODE"] == null ? null : data["PRODUCT_CHANNEL_CODE"]);
                    // Reference, FBA and reservation numbers use empty strings for null; most
                    // other text fields below keep null.
                    ReferenceNo = Converter.Convert<String>(data["REFER_NUM"] == null ? "" : data["REFER_NUM"]);
                    FbaNum= Converter.Convert<String>(data["FBA_NUM"] == null ? "" : data["FBA_NUM"]);
                    FbaReservationNum = Converter.Convert<String>(data["RESERVATION_NUM"] == null ? "" : data["RESERVATION_NUM"]);
                    // The stored delivery type stands even when the loaded channel has a different
                    // one, since ExpressModelSelectionChanged is not called here.
                    DeliveryType = Converter.Convert<int?>(data["DELIVERY_TYPE"] == null ? null : data["DELIVERY_TYPE"]);


                    // Pieces1 is the actual count and Pieces2 the declared count.
                    Pieces1 = Converter.Convert<int?>(data["ACTUAL_PIECES"] == null ? null : data["ACTUAL_PIECES"]);
                    Pieces2= Converter.Convert<int?>(data["PIECES"] == null ? null : data["PIECES"]);
                    // Weight1 is loaded before ScaleWeight so the fallback below can copy it.
                    Weight1 = Converter.Convert<decimal?>(data["ACTUAL_WEIGHT"] == null ? null : data["ACTUAL_WEIGHT"]);
                    ScaleWeight = Converter.Convert<decimal?>(data["SCALE_WEIGHT"] == null ? null : data["SCALE_WEIGHT"]);
                    VolumetricWeight = Converter.Convert<decimal?>(data["VOLUMETRIC_WEIGHT"] == null ? null : data["VOLUMETRIC_WEIGHT"]);
                    // The ratio loads as null when absent and is defaulted just below.
                    VolumetricWeightRatio = Converter.Convert<decimal?>(data["VOLUMETRIC_WEIGHT_RATIO"] == null ? null : data["VOLUMETRIC_WEIGHT_RATIO"]);
                    // Orders saved without a scale weight fall back to the actual weight, so the
                    // billing calculation has a value to compare against.
                    if (ScaleWeight == null)
                    {
                        ScaleWeight = Weight1;
                    }
                    if (VolumetricWeightRatio == null)
                    {
                        VolumetricWeightRatio = DEFAULT_VOLUMETRIC_WEIGHT_RATIO;
                    }
                    // Type and mode are loaded as stored, possibly null, which
                    // CalculatedBillingWeight later warns about.
                    VolumetricWeightType = Converter.Convert<int?>(data["VOLUMETRIC_WEIGHT_TYPE"] == null ? null : data["VOLUMETRIC_WEIGHT_TYPE"]);
                    VolumetricWeightMode = Converter.Convert<int?>(data["VOLUMETRIC_WEIGHT_MODE"] == null ? null : data["VOLUMETRIC_WEIGHT_MODE"]);
                    VolumetricWeightDescription = Converter.Convert<string>(data["VOLUMETRIC_WEIGHT_DESCRIPTION"] == null ? "" : data["VOLUMETRIC_WEIGHT_DESCRIPTION"]); 
                    // Declared weight comes from WEIGHT; actual volume from ACTUAL_VOLUME.
                    Weight2 = Converter.Convert<decimal?>(data["WEIGHT"] == null ? null : data["WEIGHT"]);
                    // CalculatedBillingWeight reads this volume with no other conversion than the
                    // fixed multiplier.
                    RealOrderVolume = Converter.Convert<decimal?>(data["ACTUAL_VOLUME"] == null ? null : data["ACTUAL_VOLUME"]);

                    // Actual sizes come from the ACTUAL_ columns and declared ones from the plain
                    // columns below.
                    Length1 = Converter.Convert<decimal?>(data["ACTUAL_LENGTH"] == null ? null : data["ACTUAL_LENGTH"]);
                    Width1 = Converter.Convert<decimal?>(data["ACTUAL_WIDTH"] == null ? null : data["ACTUAL_WIDTH"]);
                    Height1 = Converter.Convert<decimal?>(data["ACTUAL_HEIGHT"] == null ? null : data["ACTUAL_HEIGHT"]);

                    Length2 = Converter.Convert<decimal?>(data["LENGTH"] == null ? null : data["LENGTH"]);
                    Width2 = Converter.Convert<decimal?>(data["WIDTH"] == null ? null : data["WIDTH"]);
                    Height2 = Converter.Convert<decimal?>(data["HEIGHT"] == null ? null : data["HEIGHT"]);

                    // The raw bit-sum is loaded before the options are ticked from it.
                    GoodsType = Converter.Convert<int?>(data["ITEM_TYPE"] == null ? null : data["ITEM_TYPE"]);
                    // Ticks the goods-type options whose bits are set in the stored value.
                    ConverGoodsType();
                    SpecialProducts = Converter.Convert<int?>(data["SPECIAL_GOODS"] == null ? null : data["SPECIAL_GOODS"]);
                    ConverSpecialProducts();
                    // Raw codes are loaded first; the radio buttons are set from them in the
                    // conversion block further down.
                    IsIncludeTax = Converter.Convert<int?>(data["IS_TAX"] == null ? null : data["IS_TAX"]);
                    // The terms text is loaded as an empty string when null, so
                    // ConverDeliveryClause selects neither button for it.
                    DeliveryClause = Converter.Convert<string>(data["TERMS"] == null ? "" : data["TERMS"]);
                    // A null customs code later selects the second customs option.
                    IsDeclareCustoms = Converter.Convert<int?>(data["IS_CUSTOMS"] == null ? null : data["IS_CUSTOMS"]);
                    // The customs number stays loaded only while the declare option is on, because
                    // the IsDeclareCustoms1 getter clears it otherwise.
                    CustomsNumber = Converter.Convert<string>(data["CUSTOMS_NUM"] == null ? null : data["CUSTOMS_NUM"]);
                    Memo = Converter.Convert<string>(data["MEMO"] == null ? null : data["MEMO"]);

                    Memo1 = Converter.Convert<string>(data["MEMO1"] == null ? null : data["MEMO1"]);
                    Memo2 = Converter.Convert<string>(data["MEMO2"] == null ? null : data["MEMO2"]);
                    Memo3 = Converter.Convert<string>(data["MEMO3"] == null ? null : data["MEMO3"]);
                    Memo4 = Converter.Convert<string>(data["MEMO4"] == null ? null : data["MEMO4"]);
                    Memo5 = Converter.Convert<string>(data["MEMO5"] == null ? null : data["MEMO5"]);
                    // Runs after all five memos are loaded so the badge count is complete.
                    CheckMemoIsEmpty();
                    
                    // Tracking fields come from the left-joined tracking row and are null when the
                    // order has none.
                    OrderTrackingId = Converter.Convert<long?>(data["ORDER_TRACKING_ID"] == null ? null : data["ORDER_TRACKING_ID"]);
                    ServiceProviderName= Converter.Convert<string>(data["SERVICE_PROVIDER_NAME"] == null ? null : data["SERVICE_PROVIDER_NAME"]);
                    // TrackNumber comes from the order row, not the tracking row.
                    TrackNumber= Converter.Convert<string>(data["TRACKING_NUM"] == null ? null : data["TRACKING_NUM"]);
                    LadingNum = Converter.Convert<string>(data["LADING_NUM"] == null ? null : data["LADING_NUM"]);
                    ContainerNum= Converter.Convert<string>(data["CONTAINER_NUM"] == null ? null : data["CONTAINER_NUM"]);
                    TwoCarrier= Converter.Convert<string>(data["TWO_CARRIER"] == null ? null : data["TWO_CARRIER"]);
                    Vessel= Converter.Convert<string>(data["VESSEL"] == null ? null : data["VESSEL"]);
                    Voyage= Converter.Convert<string>(data["VOYAGE"] == null ? null : data["VOYAGE"]);
                    CheckLink =Converter.Convert<string>(data["CHECK_LINK"] == null ? null : data["CHECK_LINK"]);
                    OrderTrackingMemo = Converter.Convert<string>(data["ORDER_TRACKING_MEMO"] == null ? null : data["ORDER_TRACKING_MEMO"]);
                    // Tracking dates load as nullable dates, null when the join found no tracking
                    // row.
                    Etd = Converter.Convert<DateTime?>(data["ETD"] == null ? null : data["ETD"]);
                    Eta = Converter.Convert<DateTime?>(data["ETA"] == null ? null : data["ETA"]);
                    TwoEtd = Converter.Convert<DateTime?>(data["TWO_ETD"] == null ? null : data["TWO_ETD"]);
                    TwoEta = Converter.Convert<DateTime?>(data["TWO_ETA"] == null ? null : data["TWO_ETA"]);
                    PickupDate = Converter.Convert<DateTime?>(data["PICKUP_DATE"] == null ? null : data["PICKUP_DATE"]);
                    DemolitionDate = Converter.Convert<DateTime?>(data["DEMOLITION_DATE"] == null ? null : data["DEMOLITION_DATE"]);
                    DeliveryDate = Converter.Convert<DateTime?>(data["DELIVERY_DATE"] == null ? null : data["DELIVERY_DATE"]);
                    // POD and delivery express are order columns loaded alongside the tracking
                    // fields.
                    Pod =Converter.Convert<DateTime?>(data["POD"] == null ? null : data["POD"]);
                    DeliveryExpress = Converter.Convert<string>(data["DELIVERY_EXPRESS"] == null ? null : data["DELIVERY_EXPRESS"]);

                    // A missing pick-up flag counts as 0. Exactly one of the two pick-up radio
                    // buttons is set true.
                    int? isPickUp = Converter.Convert<int?>(data["IS_PICK_UP"] == null ? 0 : data["IS_PICK_UP"]);
                    // The null check and the comparison give the same result; 1 selects the first
                    // option and every other value the second.
                    if (isPickUp != null &&  1 == isPickUp)
                    {
                        IsPickUp2 = false;
                        IsPickUp1 = true;
                    }
                    else
                    {
                        IsPickUp2 = true;
                        IsPickUp1 = false;
                    }


                    // These calls turn stored codes into the radio-button and check-box states.
                    // They must run after the raw values above are loaded.
                    ConverDeliveryClause();
                    ConverSpecialProducts();
                    ConverIsDeclareCustoms();
                    ConverIsIncludeTax();

                    // The destination type is loaded late, after the warehouse list query above
                    // ran with the earlier value. The query is repeated here with the loaded type.
                    ConsigneeDesType = Converter.Convert<int?>(data["DES_TYPE"] == null ? null : data["DES_TYPE"]);
                    if (!string.IsNullOrWhiteSpace(ConsigneeDes))
                    {
                        DesTypeSelectionChanged();
                    }
                    // The consignee is filled after DesTypeSelectionChanged, so a type outside 1
                    // and 2 cannot wipe these loaded values.
                    ConsigneeCompanyNameOrPerson = Converter.Convert<string>(data["RECEIVER_UNIT"] == null ? null : data["RECEIVER_UNIT"]);
                    ConsigneeProvince = Converter.Convert<string>(data["RECEIVER_PROVINCE"] == null ? null : data["RECEIVER_PROVINCE"]);
                    ConsigneeContactsUser = Converter.Convert<string>(data["RECEIVER_NAME"] == null ? null : data["RECEIVER_NAME"]);
                    ConsigneeCity = Converter.Convert<string>(data["RECEIVER_CITY"] == null ? null : data["RECEIVER_CITY"]);
                    ConsigneeContactPhone = Converter.Convert<string>(data["RECEIVER_PHONE"] == null ? null : data["RECEIVER_PHONE"]);
                    ConsigneeZipcode = Converter.Convert<string>(data["RECEIVER_POSTCODE"] == null ? null : data["RECEIVER_POSTCODE"]);
                    ConsigneeAddress = Converter.Convert<string>(data["RECEIVER_ADDR"] == null ? null : data["RECEIVER_ADDR"]);

                    SenderName = Converter.Convert<string>(data["SENDER_NAME"] == null ? null : data["SENDER_NAME"]);
                    SenderUnit = Converter.Convert<string>(data["SENDER_UNIT"] == null ? null : data["SENDER_UNIT"]);
                    SenderContactPhone = Converter.Convert<string>(data["SENDER_PHONE"] == null ? null : data["SENDER_PHONE"]);
                    SenderEmail = Converter.Convert<string>(data["SENDER_EMAIL"] == null ? null : data["SENDER_EMAIL"]);
                    SenderAddress = Converter.Convert<string>(data["SENDER_ADDR"] == null ? null : data["SENDER_ADDR"]);

                }
                // Boxes are ordered by packing number; NVL turns a missing status into 1 and
                // missing flags into 0 before they reach the grid.
                string boxSql = string.Format("SELECT   PL.ID,\r\n"
                                               + "                                                       PL.ORDER_ID,\r\n"
                                               + "                                                       PL.PACKING_NO,\r\n"
                                               + "                                                       PL.WEIGHT,\r\n"
                                               + "                                                       PL.LENGTH,\r\n"
                                               + "                                                       PL.WIDTH,\r\n"
                                               + "                                                       PL.HEIGHT,\r\n"
                                               + "                                                       NVL(PL.STATUS,1) AS STATUS,\r\n"
                                               + "                                                       PL.ACTUAL_WEIGHT,\r\n"
                                               + "                                                       PL.ACTUAL_LENGTH,\r\n"
                                               + "                                                       PL.ACTUAL_WIDTH,\r\n"
                                               + "                                                       PL.ACTUAL_HEIGHT,\r\n"
                                               + "                                                        PL.RESERVATION_NUM,\r\n"
                                               + "                                                        PL.AMAZON_FBA_NUM,\r\n"
                                               + "                                                        NVL(PL.IS_CHARGED,0) AS IS_CHARGED,\r\n"
                                               + "                                                        NVL(PL.IS_MAGNETIC,0) AS IS_MAGNETIC,\r\n"
                                               + "                                                        NVL(PL.IS_DANGEROUS,0) AS IS_DANGEROUS\r\n"
                                               + "                                                  FROM T_PACKING_LIST PL\r\n"
                                               + "                                                 WHERE 1=1\r\n"
                                               + "                                                   AND PL.ORDER_ID = {0} ORDER BY PL.PACKING_NO ",Id == null ? 0 : Id); 
                // Replacing ItemBoxsData drops any boxes that were on screen, and the IsSelected
                // column lets the grid tick rows.
                ItemBoxsData = DataRequest.Query(boxSql, DataColumnUtils.IsSelectedDefaultFalse);

                // Attachments, log, tracking and SKUs load on a worker so the window can appear
                // before they finish.
                BackgroundWorker work = new BackgroundWorker();
                // The anonymous delegate captures this view model, so the loaders below write
                // straight into its properties.
                work.DoWork += delegate (object sender, DoWorkEventArgs e)
                {
                    try
                    {
                        // Attachment, log and tracking loads run in this order; the tracking query
                        // has no catch of its own, so its failure lands in the catch below and
                        // skips the SKU load.
                        QueryEnclosureList(Id == null ? 0 : Id);
                        QueryOperLog(Id == null ? 0 : Id);
                        // Loads the tracking grid with the same id fallback as the other loaders.
                        queryOrderTrackinglist(Id == null ? 0 : Id);
                        // SKU loading is marshalled to the UI thread because it replaces
                        // ItemSKUData and reads the box grid that the view binds to.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                        // Boxes are read from the table loaded before the worker started.
                        if (ItemBoxsData != null && ItemBoxsData.Rows.Count > 0)
                        {
                            // Walks backwards so the last SKU query is for the first box, which is
                            // then marked selected and left showing in the SKU grid.
                            for (int i = ItemBoxsData.Rows.Count - 1; i >= 0; i--)
                            {
                                DataRow boxRow = ItemBoxsData.Rows[i];
                                if (i == 0)
                                {
                                    boxRow["IsSelected"] = true;
                                    // The order-level reservation number is taken from the first
                                    // box.
                                    FbaReservationNum = Converter.Convert<string>
                                                           (boxRow["RESERVATION_NUM"] == null ? "" : boxRow["RESERVATION_NUM"]); 
                                }
                                // Each saved box with a packing number gets its SkuMap entry here,
                                // so BoxItemData can send every box's cargo even when the user
                                // never clicks a box.
                                int? boxId = Converter.Convert<int?>(boxRow["ID"] == null ? null : boxRow["ID"]);
                                // Boxes without an id have not been saved and have no cargo to
                                // fetch.
                                if (boxId != null)
                                {
                                    string packNo = Converter.Convert<string>(boxRow["PACKING_NO"] == null ? null : boxRow["PACKING_NO"]);
                                    // A missing status counts as 1, the same default the SQL
                                    // applies.
                                    int? packStatus = Converter.Convert<int?>(boxRow["STATUS"] == null ? 1 : boxRow["STATUS"]);
                                    querySkuByBoxId(boxId, packNo, packStatus);
                                }
                            }
                        }
                        else
                        {
                            // With no boxes, this still builds an empty SKU table, so AddSKULine's
                            // null check does not block later edits.
                            querySkuByBoxId(0, "", null);
                        }
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Worker errors show their message; the loaders that already ran keep
                        // their results.
                        MessageBox.Show(ex.Message);
                    }

                };
                // The completion handler does nothing; results are already in the bound
                // properties.
                work.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                    return;
                };
                // Starts the worker and returns at once, so callers cannot rely on SKUs being
                // loaded when Query returns.
                work.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // Errors in the header or box load are shown here, and the worker is not started.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 检测备注是否为空
        /// </summary>
        private void CheckMemoIsEmpty()
        {
            // Counts filled memo fields to badge the tab title. For example, two filled memos give
            // the title "... +2" in red. With no memos, the title is left as it was.
            int count = 0;
            if(!string.IsNullOrWhiteSpace(Memo1))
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
            // With no filled memo the caption and colour keep whatever they were, so a badge from
            // an earlier load is not cleared.
            if (count > 0)
            {
                MemoInfoTitle = Language.Get("Lang.MemoInfo")+" +" + count;
                MemoInfoTitleForeground = "Red";
            }

        }


        /// <summary>
        /// Adds a tracking record for the chosen status name. First() throws if the name matches no
        /// known status.
        /// </summary>
        private void addOrderTrackingItem( string statusInfo)
        {
            // A new order has no id to attach a tracking record to, so the call returns silently.
            if (Id == null || string.IsNullOrWhiteSpace(statusInfo))
            {
                return;
            }
            // This OrderStatus is EnumProvider's list of named values, not the OrderStatus
            // property; First() takes the first value whose Name equals the parameter.
            int? status = new EnumProvider().OrderStatus.Where(i => statusInfo.Equals(i.Name)).Select(i => i.Value).First();
            // The anonymous object serializes to a body with the keys orderId and status.
            var dic = new
            {
                orderId=Id,
                status=status
            };
            string json = JsonConvert.SerializeObject(dic); 
            // The reply data is an int but is not read; only the status decides the message.
            Result<int?> result = DataRequest.Post<int?>("/tracking/addByOrderStatus", json, 300000, true);
            if (result.Status == "success")
            {
                MessageBox.Show(Language.Get("Lang.UpdateSuccess")); 
                // Refreshes the tracking grid so the new record appears without reopening the
                // window.
                queryOrderTrackinglist(Id); 
            }
            else
            {
                // The server message follows the localized failure text directly.
                MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
            }
        }
         

        void queryOrderTrackinglist(long? orderId)
        {
            // A null id is queried as 0, which loads an empty tracking list.
            if (orderId==null)
            {
                orderId = 0;
            } 
            // Loads every tracking item of the order, newest time first, with an IsSelected column
            // added.
            string sql = string.Format( "SELECT  TI.ID,\r\n"
                                           + "                                         TI.ORDER_ID,\r\n"
                                           + "                                         TI.SOURCE,\r\n"
                                           + "                                         TI.TIME,\r\n"
                                           + "                                         TI.LOCATION,\r\n"
                                           + "                                         TI.INFO,\r\n"
                                           + "                                         TI.LOCAL_INFO,\r\n"
                                           + "                                         TI.STANDARD_INFO,\r\n"
                                           + "                                         TI.STANDARD_LOCATION,\r\n"
                                           + "                                         TI.STATUS,\r\n"
                                           + "                                         TI.MEMO,\r\n"
                                           + "                                         TI.CREATE_USER,\r\n"
                                           + "                                         TI.CREATE_DATE,\r\n"
                                           + "                                         TI.MODIFY_USER,\r\n"
                                           + "                                         TI.MODIFY_DATE\r\n"
                                           + "                                            FROM T_TRACKING_ITEM TI \r\n"
                                           + "                                            WHERE TI.ORDER_ID = {0} ORDER BY TI.TIME DESC\r\n"
                                           + "                                        ", orderId ) ;
            // Any query failure propagates to the caller, which in Query is the worker's catch.
            OrdertrackingData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Setting DialogResult closes the dialog. False tells the caller that nothing was
            // saved.
            win.DialogResult = false;
        }



        /// <summary>
        /// 修改基本信息
        /// </summary>
        /// <param name="win"></param>
        public void UpdateInformation(Window win)
        {
            // A failure while building or serializing the payload is shown and nothing is posted.
            try
            {
                // Stores the SKU grid back into SkuMap first, so edits to the box shown last are
                // included in the payload.
                saveOldSkuItems();
                // Keys are added by the helpers below; each helper writes its own distinct set of
                // keys.
                Dictionary<String, Object> map = new Dictionary<string, object>();
                // nomalData also folds the radio-button and check-box states into codes, so its
                // values are the ones sent.
                nomalData(map);
                ReceiverData(map);
                SenderData(map);

                /*OrderTrackingData*/
                OrderTrackingData(map);
                /*Memo*/
                MemoData(map);

                /*装箱列表信息*/
                List<Object> boxItems = BoxItemData();
                // packingLists carries every box with its cached cargo lines.
                map["packingLists"] = boxItems;

                //附件信息
                List<Object> enclosures = OrderEnclosureData(); 
                // OrderEnclosureData returns null when there are no attachments, so the key is
                // sent with a null value.
                map.Add("orderAttachmentList", enclosures);

                // Newtonsoft writes null values as JSON null by default, so empty fields are still
                // sent as keys.
                string data = JsonConvert.SerializeObject(map);
                 // The dialog stays open when the update fails; only a success closes it.
                 Update(win, data);
                 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void Update(Window win, string data)
        {
            try
            { 
                // Posts the full order JSON to the update endpoint.
                Result<int?> result = DataRequest.Post<int?>("/order/update", data, 300000, true);
                // Only the status text "success" counts as saved.
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    // True tells the caller that the order changed and its list should refresh.
                    win.DialogResult = true;
                }
                else
                {
                    // On failure the window stays open with the user's edits intact.
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="win"></param>
        public void Add(Window win)
        {
            #region 单头数据验证

            try
            {
                // Must run before BoxItemData so the visible box's SKU edits reach SkuMap.
                saveOldSkuItems();
                // Checks stop at the first missing field, so the user sees one message at a time.
                if (ClientId == null)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.ClientMessage"));
                    return;
                }
                // The declared piece count is required; the actual count is not.
                if (Pieces2 == null)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.PrePieces"));
                    return;
                }
                // Check-box selections are folded into GoodsType before its null check, so ticking
                // any type satisfies it.
                UnConverGoodsType();
                if (GoodsType == null)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.GoodsType"));
                    return;
                }
                // Special products are folded in but not required.
                UnConverSpecialProducts();
                // IsDeclareCustoms is checked as loaded or set by the getters;
                // UnConverIsDeclareCustoms runs only later inside nomalData.
                if (IsDeclareCustoms == null)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.IsDeclareCustoms"));
                    return;
                }
                // The four address checks reject both null and empty strings, so values cleared by
                // InitEmptyConsignee fail them.
                if (string.IsNullOrEmpty(ConsigneeProvince))
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.Province/State"));
                    return;
                }
                if (string.IsNullOrEmpty(ConsigneeCity))
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.City"));
                    return;
                }
                if (string.IsNullOrEmpty(ConsigneeZipcode))
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.Zipcode"));
                    return;
                }
                if (string.IsNullOrEmpty(ConsigneeAddress))
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.Address"));
                    return;
                }
                // Only checks that a SKU table exists. It does not check that any box or SKU row
                // was entered.
                if (ItemSKUData == null)
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.Validate.Required", "Lang.PackingList"));
                    return;
                }
                #endregion

                // Unlike UpdateInformation, Add sends no orderTracking and no memo1 to memo5 keys.
                Dictionary<String, Object> map = new Dictionary<string, object>();
                nomalData(map);
                SenderData(map);
                ReceiverData(map);

                /*装箱列表信息*/
                List<Object> boxItems = BoxItemData();
                // Boxes and their cached SKUs are sent with the new order in one request.
                map.Add("packingLists", boxItems);

                //附件信息
                List<Object> enclosures = OrderEnclosureData();
                // Attachments uploaded before saving are linked here; the list is null when there
                // are none.
                map.Add("orderAttachmentList", enclosures);

                string data = JsonConvert.SerializeObject(map); 
                
                // Posts the new order to the add endpoint.
                Result<int?> result = DataRequest.Post<int?>("/order/add", data, 300000, true);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess")); 
                    // Closing with true tells the caller the order was created.
                    win.DialogResult = true;
                }
                else
                {
                    // The server message follows the localized failure text directly.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 选择客户
        /// </summary>
        public void Client()
        {
            try
            {
                // The selection window returns the picked client through its ClientId and
                // ClientName properties after a true result.
                ClientSelectWindow clientWindows = new ClientSelectWindow();
                // Only an explicit true result applies the selection.
                bool? isSuccess = clientWindows.ShowDialog();
                if (isSuccess == true)
                {
                    // The client id is converted to a nullable int before it is stored.
                    ClientId = Converter.Convert<int?>(clientWindows.ClientId);
                    ClientName = clientWindows.ClientName;
                    // Fills the sender fields from the chosen client's record.
                    GetRecipientInformation(ClientId);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 添加箱子下的Sku
        /// </summary>
        public void AddSKULine()
        {
            // Both a SKU table and a selected box are required, since the new row takes its box
            // number from BoxRow.
            if (ItemSKUData == null || BoxRow == null)
            {
                MessageBox.Show(Language.Get("Lang.Msg.packageMsg11"));
                return;
            }

            // New SKU rows go to the selected box. Their BOX_NUM ties them to that box when
            // saveOldSkuItems files the table.
            string boxNum = Converter.Convert<string>(BoxRow["PACKING_NO"]);
            // A null status counts as 1. Only boxes with the NEW status accept new SKUs.
            int? status = Converter.Convert<int?>(BoxRow["STATUS"] == null ? 1 : BoxRow["STATUS"]);
            // The status check runs only when a status was read.
            if (status != null)
            {
                if ((int)status != (int)BoxStatus.NEW)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.OrderDetailmsg1"));
                    return;
                }
            }
            // The new row keeps its column defaults except BOX_NUM.
            DataRow skuItem = ItemSKUData.NewRow();
            skuItem["BOX_NUM"] = boxNum;
            ItemSKUData.Rows.Add(skuItem);
        }

        

        /// <summary>
        /// 删除Sku行
        /// </summary>
        public void DeleteSKULine()
        {
            // Ticked rows are collected first and removed afterwards, because removing rows while
            // enumerating Rows throws.
            List<DataRow> rows = new List<DataRow>();
            // Walks every SKU row of the box on screen.
            foreach (DataRow dr in ItemSKUData.Rows)
            {
                // The IsSelected check box value is compared as the string "True".
                if (dr["IsSelected"].Equals("True"))
                {
                    rows.Add(dr);
                }
            }
            foreach (DataRow item in rows)
            {
                ItemSKUData.Rows.Remove(item);
            }
        }

        private string randomNum()
        {
            // A new Random is created on each call.
            var random = new Random();
            // Next(10000) gives 0 to 9999, padded to four digits; 42 becomes "0042".
            string result = random.Next(10000).ToString().PadLeft(4, '0');
            return result;

        }

        //若存在历史箱子信息，则生成的箱唛号依次递增
        private string GeneratingBoxNum()
        {

            // An empty or missing grid starts numbering at U000001.
            if (ItemBoxsData == null || ItemBoxsData.Rows.Count == 0)
            {
                return "U" + 1.ToString().PadLeft(6, '0');
            }
            // Collects the numeric part of every existing box number.
            List<int> nums = new List<int>();
            foreach (DataRow row in ItemBoxsData.Rows)
            {
                // Rows without a packing number are skipped.
                if (string.IsNullOrEmpty(row["PACKING_NO"] == null ? "" : row["PACKING_NO"].ToString()))
                {
                    continue;
                }
                // Only numbers with at least two characters lose their first character below.
                string str = row["PACKING_NO"].ToString();
                if (string.IsNullOrWhiteSpace(str))
                {
                    continue;
                }
                // Drops the first character, which is taken to be the prefix, and then the leading
                // zeros, so "U000012" becomes "12". Numbers with other prefixes are read the same
                // way.
                str = str.Length > 1 ? str.Substring(1).TrimStart(new char[] { '0' }) : str;
                // Numbers with letters after the prefix are ignored when finding the highest.
                if (STRVALIDINTEGERPATTERN.IsMatch(str))
                {
                    // The digits are converted to int for sorting.
                    nums.Add(Converter.Convert<int>(str));
                }
            }
            if (nums.Count > 0)
            {    //降序
                // Sorted descending so the first element is the highest; for example U000003 and
                // U000012 give 12 and the next box becomes U000013.
                nums.Sort((int s1, int s2) =>
                {
                    return s2.CompareTo(s1);
                });
                // Only the highest number matters; gaps below it are not reused.
                int num = nums[0];
                num++;
                // PadLeft pads to at least six digits; 1234567 stays seven digits long.
                return "U" + num.ToString().PadLeft(6, '0');
            }
            else
            {
                return "U" + 1.ToString().PadLeft(6, '0');
            }
        }
        /// <summary>
        /// 增加箱子行
        /// </summary>
        public void AddBoxsLine()
        {
             
                // Uses the grid table loaded by Query; the new row keeps its defaults except the
                // two fields set here.
                DataRow boxItem = ItemBoxsData.NewRow();
                // The generated number becomes the key under which this box's SKUs are filed in
                // SkuMap.
                boxItem["PACKING_NO"] = GeneratingBoxNum();
                // New boxes inherit the order's reservation number.
                boxItem["RESERVATION_NUM"] =FbaReservationNum;
                // The new box is added unselected and with no cached SKU table, so it saves with
                // an empty cargo list until SKUs are added.
                ItemBoxsData.Rows.Add(boxItem);
        }
        /// <summary>
        /// 删除箱子行
        /// </summary>
        public void DeleteBoxsLine()
        {
            // Iterates backwards so RemoveAt does not shift rows that have not been visited yet.
            for (int i = ItemBoxsData.Rows.Count - 1; i >= 0; i--)
            {
                // The row is read by index because removal later in this loop shifts later
                // indexes.
                DataRow dr = ItemBoxsData.Rows[i];
                // Only rows whose IsSelected value equals the string "True" are considered.
                if (dr["IsSelected"].Equals("True"))
                {
                    // The null-coalescing fallback gives 1 when the value is null.
                    int? status = Converter.Convert<int?>((dr["STATUS"] ?? 1));
                    if (status != null)
                    {
                        // Deletion stops at the first selected box that is not new. Selected boxes
                        // after it in the table, already visited, have been removed.
                        if ((int)status != (int)BoxStatus.NEW)
                        {
                            MessageBox.Show(Language.Get("Lang.Msg.OrderDetailmsg1"));
                            return;
                        }
                    }
                    // The box number links the row to its SkuMap entry and to the SKU grid.
                    string boxNum = Converter.Convert<string>(dr["PACKING_NO"]);
                    if (!string.IsNullOrEmpty(boxNum))
                    {
                        // The box's cached SKUs go with it. The SKU grid is cleared too if it was
                        // showing this box.
                        SkuMap.Remove(boxNum);
                        if (ItemSKUData != null && ItemSKUData.Rows.Count > 0)
                        {
                            string asdBoxNum = Converter.Convert<string>(ItemSKUData.Rows[0]["BOX_NUM"]);
                            if (boxNum.Equals(asdBoxNum))
                            {
                                ItemSKUData = null;
                            }
                        }
                    }
                    // BoxRow is cleared when it points at the removed box, so AddSKULine refuses
                    // until another box is clicked.
                    if (BoxRow != null && boxNum.Equals(Converter.Convert<string>(BoxRow["PACKING_NO"])))
                    {
                        BoxRow = null;
                    }
                    // Removes the box row itself after its cache entries are gone.
                    ItemBoxsData.Rows.RemoveAt(i);

                }
            }
        }

        /// <summary>
        /// 设置创建日期为当前时间
        /// </summary>
        public void UpdateDate1()
        {
            // Uses local time; only the date part is sent on save.
            CheckInBeginDate = DateTime.Now;
        }
        /// <summary>
        /// 设置入库日期为当前时间
        /// </summary>
        public void UpdateDate2()
        {
            // Same as UpdateDate1 for the storage date.
            CheckInDate = DateTime.Now;
        }


        /// <summary>
        /// Files the SKU grid under the box number from its first row, replacing any earlier table
        /// for that box. An empty grid cannot be filed because it has no row to name its box.
        /// </summary>
        private void saveOldSkuItems()
        {
            // An empty or missing grid is not filed, since no row names its box.
            if (ItemSKUData != null && ItemSKUData.Rows.Count > 0)
            {
                // The first row's BOX_NUM names the box the whole table belongs to.
                BeforeBoxNum = (string)ItemSKUData.Rows[0]["BOX_NUM"].ToString();
                // Remove then Add replaces the entry; Add alone would throw for an existing key.
                SkuMap.Remove(BeforeBoxNum);
                SkuMap.Add(BeforeBoxNum, ItemSKUData);
            }
        }
        /// <summary>
        /// 点击箱子行
        /// </summary>
        public void ClickBoxLine()
        {
            try
            {
                // Nothing happens when the click left no selected box.
                if (BoxRow == null)
                    return;

                // Files the outgoing box's SKUs before the grid switches to the clicked box.
                saveOldSkuItems();

                // Values are read through the underlying DataRow of the view row.
                string boxNum = Converter.Convert<string>(BoxRow.Row["PACKING_NO"]);
                // A null id becomes 0, which queries a cargo list that returns no rows.
                int? boxId = Converter.Convert<int?>(BoxRow.Row["ID"] == null ? 0 : BoxRow.Row["ID"]);
                // A missing status counts as 1, matching the other defaults for box status.
                int? boxStatus = Converter.Convert<int?>(BoxRow.Row["STATUS"] == null ? 1 : BoxRow.Row["STATUS"]);
                // A box without a number gets an empty grid from id 0 and is not cached.
                if (string.IsNullOrEmpty(boxNum))
                {
                    //设置空的列表
                    querySkuByBoxId(0, boxNum, boxStatus);
                    return;
                }

                // A cached table is shown as is, keeping unsaved edits.
                if (SkuMap.ContainsKey(boxNum))
                {
                    // The grid and the cache now share the same table object.
                    ItemSKUData = SkuMap[boxNum];
                }

                // Falls back to the database when nothing is cached, or when the cached table is
                // empty.
                if (!SkuMap.ContainsKey(boxNum) || ItemSKUData == null || ItemSKUData.Rows.Count == 0)
                {
                    querySkuByBoxId(boxId, boxNum, boxStatus);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void clearItemskuData()
        {
            ItemSKUData = null;
        }
        /// <summary>
        /// 点击SKU行
        /// </summary>
        public void ClickSkuLine()
        {

        }

        /// <summary>
        /// Loads the cargo rows of one box and tags every row with the box number and status. The
        /// table is cached in SkuMap when the box has a number.
        /// </summary>
        private void querySkuByBoxId(int? boxId, string boxNum, int? boxStatus)
        {
            try
            {
                // The id is quoted as a string literal in the SQL text.
                string sql = string.Format("\r\n"
                                               + "                        SELECT\r\n"
                                               + "                            ID,\r\n"
                                               + "                            PACKING_LIST_ID,\r\n"
                                               + "                            SKU,\r\n"
                                               + "                            NAME,\r\n"
                                               + "                            ALIAS,\r\n"
                                               + "                            HS_CODE,\r\n"
                                               + "                            IS_CHARGED,\r\n"
                                               + "                            QUANTITY,\r\n"
                                               + "                            UNIT,\r\n"
                                               + "                            VALUE,\r\n"
                                               + "                            STATUS,\r\n"
                                               + "                            CREATE_USER,\r\n"
                                               + "                            CREATE_DATE,\r\n"
                                               + "                            MODIFY_USER,\r\n"
                                               + "                            MODIFY_DATE,\r\n"
                                               + "                            ACTUAL_QUANTITY,\r\n"
                                               + "                            WEIGHT,\r\n"
                                               + "                            MODEL,\r\n"
                                               + "                            BRAND,\r\n"
                                               + "                            MATERIAL,\r\n"
                                               + "                            MATERIAL_ALIAS,\r\n"
                                               + "                            PURPOSE,\r\n"
                                               + "                            PURPOSE_ALIAS\r\n"
                                               + "                            FROM T_CARGO\r\n"
                                               + "                            WHERE PACKING_LIST_ID = '{0}'\r\n"
                                               + "                        ",boxId);
                // BOX_NUM and BOX_STATUS columns carry the arguments into the table, and
                // IsSelected lets DeleteSKULine find ticked rows.
                ItemSKUData = DataRequest.Query(sql, DataColumnUtils.Create("BOX_NUM", boxNum), DataColumnUtils.Create("BOX_STATUS", boxStatus),DataColumnUtils.IsSelectedDefaultFalse);
                // Only boxes with a number are cached; an empty number leaves the table on screen
                // but outside SkuMap.
                if (!string.IsNullOrEmpty(boxNum))
                {
                    SkuMap[boxNum] = ItemSKUData;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 常规数据
        /// </summary>
        /// <param name="map"></param>
        private void nomalData(Dictionary<String, Object> map)
        {
            // Folds all radio-button and check-box states back into stored codes before they are
            // written into the map.
            UnConverDeliveryClause();
            UnConverSpecialProducts();
            UnConverGoodsType();
            UnConverIsDeclareCustoms();
            UnConverIsIncludeTax();
            // Add throws on a duplicate key, so each key may be added only once per save.
            map.Add("id", Id);
            map.Add("clientId", ClientId);
            map.Add("departure", StartStation);
            map.Add("referNum", ReferenceNo);
            map.Add("fbaNum", FbaNum);
            map.Add("reservationNum", FbaReservationNum);
            map.Add("fbaWarehousingCode", FbaWarehousingCode);
            map.Add("productChannelCode", ProductChannelCode);
            // des is the destination code; desType is added further down.
            map.Add("des", ConsigneeDes);
            map.Add("trackingNum", TrackNumber);
            // pieces is the declared count and actualPieces the actual one.
            map.Add("pieces", Pieces2);
            map.Add("actualPieces", Pieces1);
            // Actual sizes are sent; the declared ones in Length2, Width2 and Height2 are not in
            // this map.
            map.Add("actualLength", Length1);
            map.Add("actualWidth", Width1);
            map.Add("actualHeight", Height1);
            // The declared volume goes out under volume, the actual one under actualVolume.
            map.Add("volume", PreOrderVolume);
            map.Add("actualVolume", RealOrderVolume);
            map.Add("weight", Weight2);
            // The weights and the volumetric inputs are sent as they stand; nothing is
            // recalculated on save.
            map.Add("scaleWeight", ScaleWeight);
            map.Add("volumetricWeight", VolumetricWeight);
            map.Add("volumetricWeightRatio", VolumetricWeightRatio);
            map.Add("volumetricWeightType", VolumetricWeightType);
            map.Add("volumetricWeightMode", VolumetricWeightMode);
            map.Add("volumetricWeightDescription", VolumetricWeightDescription);
            // Weight1 goes out as actualWeight, the billing weight.
            map.Add("actualWeight", Weight1);
            // These codes were just refreshed by the UnConver calls above.
            map.Add("isTax", IsIncludeTax);
            map.Add("isCustoms", IsDeclareCustoms);
            // A null or false pick-up flag both save as 0.
            map.Add("isPickUp", IsPickUp1 == true? 1 : 0);
            // The customs number is sent even when the declare option is off, as whatever the
            // getter left it.
            map.Add("customsNum", CustomsNumber);
            // The waybill number goes as it is, possibly null.
            map.Add("waybillNum", WaybillNumber);
            map.Add("desType", ConsigneeDesType);
            map.Add("specialGoods", SpecialProducts);
            // The terms text follows the DDP or DDU radio choice when one is ticked.
            map.Add("terms", DeliveryClause);
            map.Add("itemType", GoodsType);
            map.Add("memo", Memo);
            // Delivery type comes from the loaded order or the last channel chosen.
            map.Add("deliveryType", DeliveryType);


            if (CheckInBeginDate != null)
            {
                // Dates are sent as date-only text in the yyyy-MM-dd form. The time of day is
                // dropped. A null date leaves its key out of the map entirely.
                map.Add("createDate", ((DateTime)CheckInBeginDate).ToString("yyyy-MM-dd"));
            }

            if (CheckInDate != null)
            {
                map.Add("storageDate", ((DateTime)CheckInDate).ToString("yyyy-MM-dd"));

            }

            if (OutDate != null)
            {
                map.Add("outDate", ((DateTime)OutDate).ToString("yyyy-MM-dd"));
            }
            // The service provider rides in the order map, not in orderTracking.
            map.Add("serviceProvider", ServiceProviderName);
            // Unlike the dates above, a null POD is sent as an explicit null.
            map.Add("pod", Pod == null ? null : ((DateTime)Pod).ToString("yyyy-MM-dd"));
            // deliveryExpress is the last order-level key.
            map.Add("deliveryExpress",DeliveryExpress);
        }

        /// <summary>
        /// 寄件人数据
        /// </summary>
        /// <param name="map"></param>
        private void SenderData(Dictionary<String, Object> map)
        {
            // Each sender key is added once; a second call on the same map would throw.
            map.Add("senderName", SenderName);
            map.Add("senderAddr", SenderAddress);
            map.Add("senderEmail", SenderEmail);
            map.Add("senderPhone", SenderContactPhone);
            map.Add("senderUnit", SenderUnit);
        }

        /// <summary>
        /// 收件人数据 
        /// </summary>
        /// <param name="map"></param>
        private void ReceiverData(Dictionary<String, Object> map)
        {
            // Receiver keys map the consignee fields; receiverName is the contact person and
            // receiverUnit the company or person.
            map.Add("receiverName", ConsigneeContactsUser);
            map.Add("receiverUnit", ConsigneeCompanyNameOrPerson);
            map.Add("receiverAddr", ConsigneeAddress);
            map.Add("receiverCity", ConsigneeCity);
            map.Add("receiverPostcode", ConsigneeZipcode);
            map.Add("receiverProvince", ConsigneeProvince);
            map.Add("receiverPhone", ConsigneeContactPhone);
        }
        /// <summary>
        /// 订单备注数据 
        /// </summary>
        /// <param name="map"></param>
        private void OrderTrackingData(Dictionary<String, Object> map)
        {
            // Builds a nested object sent under orderTracking.
            Dictionary<String, Object> orderTrackingData = new Dictionary<string, object>();
            orderTrackingData.Add("id", OrderTrackingId);
            // The order id is left null here, and the server is expected to link the record
            // through the enclosing order.
            orderTrackingData.Add("orderId", null);
            orderTrackingData.Add("ladingNum", LadingNum);
            orderTrackingData.Add("containerNum", ContainerNum);
            // Tracking dates become yyyy-MM-dd text, and unlike the order dates a null date is
            // still sent as an explicit null key.
            orderTrackingData.Add("etd", Etd == null ? null : ((DateTime)Etd).ToString("yyyy-MM-dd"));
            orderTrackingData.Add("eta", Eta == null ? null : ((DateTime)Eta).ToString("yyyy-MM-dd"));
            orderTrackingData.Add("twoEtd", TwoEtd == null ? null : ((DateTime)TwoEtd).ToString("yyyy-MM-dd")); 
            orderTrackingData.Add("twoEta", TwoEta == null ? null : ((DateTime)TwoEta).ToString("yyyy-MM-dd")); 
            orderTrackingData.Add("twoCarrier",TwoCarrier);
            orderTrackingData.Add("pickupDate", PickupDate == null ? null : ((DateTime)PickupDate).ToString("yyyy-MM-dd"));
            orderTrackingData.Add("demolitionDate", DemolitionDate == null ? null : ((DateTime)DemolitionDate).ToString("yyyy-MM-dd"));
            orderTrackingData.Add("deliveryDate", DeliveryDate == null ? null : ((DateTime)DeliveryDate).ToString("yyyy-MM-dd"));
            orderTrackingData.Add("checkLink", CheckLink);
            orderTrackingData.Add("vessel", Vessel);
            orderTrackingData.Add("voyage", Voyage);
            orderTrackingData.Add("memo", OrderTrackingMemo);
            // The nested map is added once under its own key.
            map.Add("orderTracking", orderTrackingData);
        }

        /// <summary>
        /// 备注数据 
        /// </summary>
        /// <param name="map"></param>
        private void MemoData(Dictionary<String, Object> map)
        {
            // Memo keys are sent only by UpdateInformation.
            map.Add("memo1", Memo1);
            map.Add("memo2", Memo2);
            map.Add("memo3", Memo3);
            map.Add("memo4", Memo4);
            map.Add("memo5", Memo5);
        }
        /// <summary>
        /// 装箱列表数据
        /// </summary>
        /// <returns></returns>
        private List<Object> BoxItemData()
        {
            // One entry per grid row, in grid order.
            List<Object> boxItems = new List<Object>();
            // Every box in the grid is sent, including boxes added or imported on this form.
            foreach (DataRow boxRow in ItemBoxsData.Rows)
            {
                // Cargo rows with an empty SKU are dropped, so blank lines added in the grid are
                // never saved.
                List<object> packingListCargos = new List<Object>();
                #region Sku
                // Only boxes that were viewed or imported have a SkuMap entry. Other boxes are
                // sent with an empty cargo list.
                if (SkuMap.ContainsKey(boxRow["PACKING_NO"].ToString()))
                {
                    // The cached table is read by the same packing number used as its key.
                    DataTable skus = SkuMap[boxRow["PACKING_NO"].ToString()];
                    // An empty cached table sends an empty cargo list.
                    if (skus != null && skus.Rows.Count > 0)
                    {
                        foreach (DataRow skuRow in skus.Rows)
                        {

                            // Anonymous objects serialize with these property names as JSON keys.
                            var cargoRow = new
                            {
                                id = skuRow["ID"] == null ? null : skuRow["ID"],
                                packingListId = skuRow["PACKING_LIST_ID"] == null ? null : skuRow["PACKING_LIST_ID"],
                                sku = skuRow["SKU"] == null ? null : skuRow["SKU"].ToString(),
                                alias = skuRow["ALIAS"] == null ? null : skuRow["ALIAS"].ToString(),
                                name = skuRow["NAME"] == null ? null : skuRow["NAME"].ToString(),
                                hsCode = skuRow["HS_CODE"] == null ? null : skuRow["HS_CODE"].ToString(),
                                isCharged = skuRow["IS_CHARGED"] == null ? 0 : skuRow["IS_CHARGED"],
                                quantity = skuRow["QUANTITY"] == null ? "0" : skuRow["QUANTITY"],
                                unit = skuRow["UNIT"] == null ? null : skuRow["UNIT"],
                                value = skuRow["VALUE"] == null ? "0" : skuRow["VALUE"],
                                actualQuantity = skuRow["ACTUAL_QUANTITY"] == null ? "0" : skuRow["ACTUAL_QUANTITY"],
                                model = skuRow["MODEL"] == null ? null : skuRow["MODEL"],
                                brand = skuRow["BRAND"] == null ? null : skuRow["BRAND"],
                                material = skuRow["MATERIAL"] == null ? null : skuRow["MATERIAL"],
                                materialAlias = skuRow["MATERIAL_ALIAS"] == null ? null : skuRow["MATERIAL_ALIAS"],
                                purpose = skuRow["PURPOSE"] == null ? null : skuRow["PURPOSE"],
                                purposeAlias = skuRow["PURPOSE_ALIAS"] == null ? null : skuRow["PURPOSE_ALIAS"],
                                status = skuRow["STATUS"] == null ? null : skuRow["STATUS"]
                            };
                            // The sku property is typed string here, so the empty check applies to
                            // its text.
                            if (!string.IsNullOrEmpty(cargoRow.sku))
                            {
                                packingListCargos.Add(cargoRow);
                            }

                        }
                    }
                }

                #endregion
                // Sizes and weights default to the string "0"; ID, ORDER_ID and STATUS pass
                // through as read.
                var row = new
                {
                    id = boxRow["ID"] == null ? null : boxRow["ID"],
                    orderId = boxRow["ORDER_ID"] == null ? null : boxRow["ORDER_ID"],
                    packingNo = boxRow["PACKING_NO"] == null ? "" : boxRow["PACKING_NO"].ToString(),
                    weight = boxRow["WEIGHT"] == null ? "0" : boxRow["WEIGHT"],
                    actualWeight = boxRow["ACTUAL_WEIGHT"] == null ? "0" : boxRow["ACTUAL_WEIGHT"],
                    length = boxRow["LENGTH"] == null ? "0" : boxRow["LENGTH"],
                    width = boxRow["WIDTH"] == null ? "0" : boxRow["WIDTH"],
                    height = boxRow["HEIGHT"] == null ? "0" : boxRow["HEIGHT"],
                    actualLength = boxRow["ACTUAL_LENGTH"] == null ? "0" : boxRow["ACTUAL_LENGTH"],
                    actualWidth = boxRow["ACTUAL_WIDTH"] == null ? "0" : boxRow["ACTUAL_WIDTH"],
                    actualHeight = boxRow["ACTUAL_HEIGHT"] == null ? "0" : boxRow["ACTUAL_HEIGHT"],
                    reservationNum = boxRow["RESERVATION_NUM"] == null ? null : boxRow["RESERVATION_NUM"],
                    amazonFbaNum = boxRow["AMAZON_FBA_NUM"] == null ? null : boxRow["AMAZON_FBA_NUM"],
                    isCharged = boxRow["IS_CHARGED"] == null ? "0" : boxRow["IS_CHARGED"],
                    isMagnetic = boxRow["IS_MAGNETIC"] == null ? "0" : boxRow["IS_MAGNETIC"],
                    isDangerous = boxRow["IS_DANGEROUS"] == null ? "0" : boxRow["IS_DANGEROUS"],
                    status = boxRow["STATUS"] == null ? null : boxRow["STATUS"],
                    cargoList = packingListCargos
                };
                // Each box carries its cargo list inside it.
                boxItems.Add(row);
            }
            // An empty grid gives an empty list, not null.
            return boxItems;
        }


        /// <summary>
        /// 订单附件
        /// </summary>
        /// <returns></returns>
        private List<Object> OrderEnclosureData()
        {
            // An order with no attachments returns null.
            if (EnclosureData == null || EnclosureData.Rows.Count == 0)
            {
                return null;
            }
            // One entry per attachment row, in grid order.
            List<Object> enclosures = new List<Object>();
            foreach (DataRow encloasureRow in EnclosureData.Rows)
            {
                // Rows added by addFile carry no ID, since only NAME, PATH, ORDER_ID and PATH_S
                // are set there.
                var enclosure = new
                {
                    id = encloasureRow["ID"] == null ? null : encloasureRow["ID"],
                    orderId = encloasureRow["ORDER_ID"] == null ? null : encloasureRow["ORDER_ID"],
                    name = encloasureRow["NAME"] == null ? "" : encloasureRow["NAME"],
                    path = encloasureRow["PATH"] == null ? "" : encloasureRow["PATH"],
                    memo = encloasureRow["MEMO"] == null ? "" : encloasureRow["MEMO"],
                };
                enclosures.Add(enclosure);
            }
            return enclosures;
        }


        #region 类型转换

        /// <summary>
        /// Maps the stored tax code to the radio buttons: 1 selects the first option, and any other
        /// value, including null, selects the second.
        /// </summary>
        private void ConverIsIncludeTax()
        {
            // A stored 1 ticks the first option, whose getter then locks in DDP.
            if (IsIncludeTax == 1)
            {
                IsIncludeTax1 = true;
            }
            else if (IsIncludeTax == 0)
            {
                // A stored 0 ticks the second option.
                IsIncludeTax2 = true;
            }
            else
            {
                // Any other value, including null and 2, also ticks the second option.
                IsIncludeTax2 = true;
            }
        }

        /// <summary>
        /// The write direction stores 0 for the second option, so an order loaded with 2 is saved
        /// back as 0.
        /// </summary>
        private void UnConverIsIncludeTax()
        {
            // The first option is checked first, so if both flags were true the first one wins.
            if (IsIncludeTax1)
            {
                IsIncludeTax = 1;
            }
            else if (IsIncludeTax2)
            {
                // With neither option ticked, IsIncludeTax keeps its current value.
                IsIncludeTax = 0;
            }
        }

        /// <summary>
        /// Only "DDP" and "DDU" select a button. Any other term leaves both buttons unchanged.
        /// </summary>
        private void ConverDeliveryClause()
        {
            // Ordinal, case-sensitive compare: "ddp" selects neither button.
            if ("DDP".Equals(DeliveryClause))
            {
                DeliveryClause1 = true;
            }
            else if ("DDU".Equals(DeliveryClause))
            {
                DeliveryClause2 = true;
            }
        }

        private void UnConverDeliveryClause()
        {
            // With neither flag set, DeliveryClause keeps its loaded text.
            if (DeliveryClause1)
            {
                DeliveryClause = "DDP";

            }
            else if (DeliveryClause2)
            {
                // Same precedence as the tax conversion: the first flag wins.
                DeliveryClause = "DDU";
            }
        }
        /// <summary>
        /// 1 ticks the declare option, and anything else, including null, ticks the second option.
        /// </summary>
        private void ConverIsDeclareCustoms()
        {
            // A stored 1 ticks the first option and, through its getter, shows the customs number
            // box.
            if (IsDeclareCustoms == 1)
            {
                IsDeclareCustoms1 = true;
            }
            else if (IsDeclareCustoms == 0)
            {
                IsDeclareCustoms2 = true;
            }
            else
            {
                IsDeclareCustoms2 = true;
            }
        }
        private void UnConverIsDeclareCustoms()
        {
            // Same precedence as the tax conversion: the first option wins, and with neither
            // ticked the code keeps its value.
            if (IsDeclareCustoms1)
            {
                IsDeclareCustoms = 1;
            }
            else if (IsDeclareCustoms2)
            {
                // The second option saves as 0.
                IsDeclareCustoms = 0;
            }
        }
        /// <summary>
        /// The stored value is a sum of power-of-two codes. Each set bit ticks the option with that
        /// code. For example, 5 is binary 101 and ticks the options coded 4 and 1.
        /// </summary>
        private void ConverSpecialProducts()
        {
            // A null sum ticks nothing and leaves every option as it was.
            if (SpecialProducts == null)
            {
                return;
            }
            // Base-2 text comes without leading zeros, most significant bit first; 6 gives "110".
            string binaryString = Convert.ToString((int)SpecialProducts, 2);
            // Collects one binary string per set bit.
            List<string> resultList = new List<string>();
            // For each "1" in the binary string, the bit is rebuilt by padding zeros for its
            // position. For example, in "101" the first digit gives "100", which is 4.
            for (int inx = 0; inx < binaryString.Length; inx++)
            {
                string item = "";
                // Only "1" digits produce a code; "0" digits are skipped.
                if ("1".Equals(binaryString[inx].ToString()))
                {
                    item = "1";
                    for (int leftInx = (inx + 1); leftInx < binaryString.Length; leftInx++)
                    {
                        item += "0";
                    }
                }
                if (!string.IsNullOrEmpty(item))
                {
                    resultList.Add(item);
                }

            }
            // A value of 0 produces no codes, so nothing is ticked.
            if (resultList.Count > 0)
            {
                foreach (string item in resultList)
                {
                    // Parses the padded string back as base 2, so "100" gives 4.
                    int code = Convert.ToInt32(item, 2);
                    foreach (SpecialProducts goods in SpecialProductsList)
                    {
                        // A code with no matching option ticks nothing.
                        if (code == goods.Code)
                        {
                            // Only ticks options. Options already ticked stay ticked, so loading
                            // never clears an earlier selection.
                            goods.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }
        private void UnConverSpecialProducts()
        {
            // With no options to sum, the code is cleared.
            if (SpecialProductsList == null || SpecialProductsList.Count == 0)
            {
                SpecialProducts = null;
                return;
            }
            // Adds the codes of the ticked options. For example, codes 1 and 4 save as 5.
            int sum = 0;
            // Sums the codes of the ticked options.
            foreach (SpecialProducts goods in SpecialProductsList)
            {
                if (goods.IsSelected)
                {
                    sum += (int)goods.Code;
                }
            }
            // With nothing ticked, the previous value is kept rather than set to null or 0.
            if (sum != 0)
            {
                // Keeps the earlier value when the sum is 0.
                SpecialProducts = sum;
            }
        }
        private void UnConverGoodsType()
        {
            // Same summing as UnConverSpecialProducts; ticked codes 2 and 8 give 10.
            if (GoodsTypeList == null || GoodsTypeList.Count() == 0)
            {
                GoodsType = null;
                return;
            }
            int sum = 0;
            // Walks every goods-type option.
            foreach (GoodType goods in GoodsTypeList)
            {
                if (goods.IsSelected)
                {
                    sum += (int)goods.Code;
                }
            }
            // With nothing ticked GoodsType keeps its earlier value, which Add's null check then
            // sees.
            if (sum != 0)
            {
                GoodsType = sum;
            }
        }
        /// <summary>
        /// Same bit decoding as ConverSpecialProducts, applied to the goods types.
        /// </summary>
        private void ConverGoodsType()
        {
            // A null goods type ticks nothing.
            if (GoodsType == null)
            {
                return;
            }
            // Same base-2 decoding as ConverSpecialProducts.
            string binaryString = Convert.ToString((int)GoodsType, 2);
            List<string> resultList = new List<string>();
            for (int inx = 0; inx < binaryString.Length; inx++)
            {
                string item = "";
                if ("1".Equals(binaryString[inx].ToString()))
                {
                    item = "1";
                    for (int leftInx = (inx + 1); leftInx < binaryString.Length; leftInx++)
                    {
                        item += "0";
                    }
                }
                if (!string.IsNullOrEmpty(item))
                {
                    resultList.Add(item);
                }

            }
            if (resultList.Count > 0)
            {
                foreach (string item in resultList)
                {
                    int code = Convert.ToInt32(item, 2);
                    // Ticks the first option whose code equals the bit value.
                    foreach (GoodType goods in GoodsTypeList)
                    {
                        if (code == goods.Code)
                        {
                            goods.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region 导出

        /// <summary>
        /// Only the operation-log tab is exported; any other selected tab does nothing.
        /// </summary>
        public void Export()
        {
            // Tab操作日志
            if ((SelectedItem as TabItem).Header.ToString() == Language.Get("Lang.OperLog"))
            {
                // A table without columns counts as no data; an empty table with columns still
                // opens the export window.
                if (LogListData == null || LogListData.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.QueryEmpty"));
                    return;
                }
                // Four columns are exported, each with a localized heading and a source column.
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Modifier"), "MODIFY_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModificationTime"), "MODIFY_DATE"));
                // Log type values are translated through the LogType resource as they are written.
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperLogType"), "TYPE", delegate (object value) { return ResourceUtils.Enum("LogType", value); }));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperLogParam"), "PARAM"));

                // The export window's view model receives the data, columns and title before it is
                // shown.
                ExportWindow exportWindow = new ExportWindow();
                (exportWindow.DataContext as ExportViewModel).DataSouce = LogListData;
                (exportWindow.DataContext as ExportViewModel).Columns = columns;
                (exportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.OperLog");

                // Show opens it without blocking, so the detail window stays usable.
                exportWindow.Show();
            }
        }
        #endregion
        #region 联动 
        /// <summary>
        ///  仓库
        /// </summary>
        /// <param name="des"></param>

        private void QueryWarehouseByDes(string des)
        {
            try
            {
                // Single quotes in the destination are doubled so the value stays inside its
                // string literal; O'X becomes O''X.
                DataTable dt = DataRequest.Query(string.Format("select   w.id,\r\n"
                                               + "                                                       w.code,\r\n"
                                               + "                                                       w.name,\r\n"
                                               + "                                                       w.country,\r\n"
                                               + "                                                       w.state,\r\n"
                                               + "                                                       w.city,\r\n"
                                               + "                                                       w.address,\r\n"
                                               + "                                                       w.zip_code,\r\n"
                                               + "                                                       w.status,\r\n"
                                               + "                                                       w.memo,\r\n"
                                               + "                                                       w.contact_person,\r\n"
                                               + "                                                       w.contact_phone\r\n"
                                               + "                                                  from t_warehouse w\r\n"
                                               + "                                                 where w.country = '{0}'",(des ?? "").Replace("'", "''")));
                // List and dictionary are replaced even when the query finds nothing, so a
                // destination without warehouses empties the drop-down.
                WarehousingList = new ObservableCollection<Warehouse>();
                // A new dictionary replaces the old one, so codes from the previous destination
                // are gone.
                WarehouseDic = new Dictionary<string, object>();
                // Only a non-empty result adds warehouses.
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        Warehouse Warehouse = new Warehouse();
                        // Text fields fall back to empty strings; Id and Status fall back to null.
                        Warehouse.Id =Converter.Convert<long?>(row["ID"] ==null ? null :row["ID"] );
                        Warehouse.Code = Converter.Convert<string>(row["CODE"] == null ? "" : row["CODE"]);
                        Warehouse.Name = Converter.Convert<string>(row["NAME"] == null ? "" : row["NAME"]);
                        Warehouse.Country = Converter.Convert<string>(row["COUNTRY"] == null ? "" : row["COUNTRY"]);
                        Warehouse.State = Converter.Convert<string>(row["STATE"] == null ? "" : row["STATE"]);
                        Warehouse.City = Converter.Convert<string>(row["CITY"] == null ? "" : row["CITY"]);
                        Warehouse.Address = Converter.Convert<string>(row["ADDRESS"] == null ? "" : row["ADDRESS"]);
                        Warehouse.ZipCode = Converter.Convert<string>(row["ZIP_CODE"] == null ? "" : row["ZIP_CODE"]);
                        Warehouse.Memo =Converter.Convert<string>(row["MEMO"] == null ? "" : row["MEMO"]);
                        Warehouse.ContactPerson = Converter.Convert<string>(row["CONTACT_PERSON"] == null ? "" : row["CONTACT_PERSON"]);
                        Warehouse.ContactPhone = Converter.Convert<string>(row["CONTACT_PHONE"] == null ? "" : row["CONTACT_PHONE"]);
                        Warehouse.Status = Converter.Convert<int?>(row["STATUS"] == null ? null : row["STATUS"]);
                         
                        // Every row is listed, even without a code.
                        WarehousingList.Add(Warehouse);
                        if (!string.IsNullOrEmpty(Warehouse.Code))
                        {
                            // Only warehouses with a code can be looked up by
                            // WarehouseSelectionChanged.
                            WarehouseDic[Warehouse.Code] = Warehouse;
                        }
                    }
                }
                // Both names refer to the same collection object. SelectWarehousingCode later
                // assigns new filtered collections to WarehousingList, leaving this one whole.
                SaveDataWarehouse = WarehousingList;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        ///   亚马逊仓库
        /// </summary>
        /// <param name="des"></param>
        private void QueryAmazonWarehouseByDes(string des)
        {
            try
            {
                // Unlike QueryWarehouseByDes, an empty destination returns early and keeps the
                // previous list.
                if (string.IsNullOrEmpty(des))
                {
                    return;
                }
                // Same columns as QueryWarehouseByDes, read from the t_amazon_warehouse table.
                DataTable dt = DataRequest.Query(string.Format("select   w.id,\r\n"
                                               + "                                                       w.code,\r\n"
                                               + "                                                       w.name,\r\n"
                                               + "                                                       w.country,\r\n"
                                               + "                                                       w.state,\r\n"
                                               + "                                                       w.city,\r\n"
                                               + "                                                       w.address,\r\n"
                                               + "                                                       w.zip_code,\r\n"
                                               + "                                                       w.status,\r\n"
                                               + "                                                       w.memo,\r\n"
                                               + "                                                       w.contact_person,\r\n"
                                               + "                                                       w.contact_phone\r\n"
                                               + "                                                  from t_amazon_warehouse w\r\n"
                                               + "                                                 where w.country = '{0}'",des.Replace("'", "''")));
                // Replaced even for an empty result, as in QueryWarehouseByDes.
                WarehousingList = new ObservableCollection<Warehouse>();
                WarehouseDic = new Dictionary<string, object>();
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        Warehouse Warehouse = new Warehouse();
                        Warehouse.Id = Converter.Convert<long?>(row["ID"] == null ? null : row["ID"]);
                        Warehouse.Code = Converter.Convert<string>(row["CODE"] == null ? "" : row["CODE"]);
                        Warehouse.Name = Converter.Convert<string>(row["NAME"] == null ? "" : row["NAME"]);
                        Warehouse.Country = Converter.Convert<string>(row["COUNTRY"] == null ? "" : row["COUNTRY"]);
                        Warehouse.State = Converter.Convert<string>(row["STATE"] == null ? "" : row["STATE"]);
                        Warehouse.City = Converter.Convert<string>(row["CITY"] == null ? "" : row["CITY"]);
                        Warehouse.Address = Converter.Convert<string>(row["ADDRESS"] == null ? "" : row["ADDRESS"]);
                        Warehouse.ZipCode = Converter.Convert<string>(row["ZIP_CODE"] == null ? "" : row["ZIP_CODE"]);
                        Warehouse.Memo = Converter.Convert<string>(row["MEMO"] == null ? "" : row["MEMO"]);
                        Warehouse.Status = Converter.Convert<int?>(row["STATUS"] == null ? null : row["STATUS"]);
                        Warehouse.ContactPerson = Converter.Convert<string>(row["CONTACT_PERSON"] == null ? "" : row["CONTACT_PERSON"]);
                        Warehouse.ContactPhone = Converter.Convert<string>(row["CONTACT_PHONE"] == null ? "" : row["CONTACT_PHONE"]);
                        

                        WarehousingList.Add(Warehouse);
                        if (!string.IsNullOrEmpty(Warehouse.Code))
                        {
                            WarehouseDic[Warehouse.Code] = Warehouse;
                        }
                    }
                }
                // Full list kept for SelectWarehousingCode to filter from.
                SaveDataWarehouse = WarehousingList;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Fills the consignee fields from the chosen warehouse. Codes not in WarehouseDic leave
        /// the fields alone.
        /// </summary>
        private void WarehouseSelectionChanged()
        {
            // An empty code leaves the consignee fields alone.
            if (string.IsNullOrEmpty(FbaWarehousingCode))
            {
                return;
            }
            // Before any warehouse query the dictionary is null and the method does nothing.
            if (WarehouseDic != null)
            {
                if (!WarehouseDic.ContainsKey(FbaWarehousingCode))
                {
                    return;
                }
                // The dictionary stores objects, so the value is cast back to Warehouse.
                Warehouse Warehouse = (Warehouse)WarehouseDic[FbaWarehousingCode];
                if (Warehouse != null)
                {
                    // All seven consignee fields are overwritten, including with empty strings
                    // from the warehouse row.
                    ConsigneeCompanyNameOrPerson = Warehouse.Name;
                    ConsigneeProvince = Warehouse.State;
                    ConsigneeContactsUser = Warehouse.ContactPerson;
                    ConsigneeCity = Warehouse.City;
                    ConsigneeContactPhone = Warehouse.ContactPhone;
                    ConsigneeZipcode = Warehouse.ZipCode;
                    ConsigneeAddress = Warehouse.Address;
                }
            }
        }

        /// <summary>
        /// Destination type 1 lists Amazon warehouses and type 2 lists own warehouses. Any other
        /// type clears the consignee.
        /// </summary>
        private void DesTypeSelectionChanged()
        {
            // Without a destination it warns and leaves lists and consignee as they are.
            if (string.IsNullOrEmpty(ConsigneeDes))
            {
                MessageBox.Show(Language.Get("Lang.Des") + Language.Get("Lang.Msg.Empty"));
                return;
            }

            // Type 1 queries t_amazon_warehouse, type 2 t_warehouse.
            if (ConsigneeDesType == 1)
            {
                QueryAmazonWarehouseByDes(ConsigneeDes);
            }
            else if (ConsigneeDesType == 2)
            {
                QueryWarehouseByDes(ConsigneeDes);
            }
            else
            {
                InitEmptyConsignee();
            }
        }
        private void DesSelectionChanged()
        {
            // Returns silently without a destination, unlike DesTypeSelectionChanged which warns.
            if (string.IsNullOrEmpty(ConsigneeDes))
            {
                return;
            }
            try
            {
                // Lists active product channels that serve the destination's country code through
                // an active country link.
                DataTable dt = DataRequest.Query(string.Format("SELECT T.ID,\r\n"
                                                   + "                            T.CODE,\r\n"
                                                   + "                            T.NAME,\r\n"
                                                   + "                            T.DELIVERY_TYPE\r\n"
                                                   + "                        FROM T_PRODUCT_CHANNEL T\r\n"
                                                   + "                        WHERE T.STATUS=1 AND T.ID IN\r\n"
                                                   + "                         (SELECT DISTINCT PC.PRODUCT_CHANNEL_ID FROM T_PRODUCT_CHANNEL_COUNTRY PC\r\n"
                                                   + "                         LEFT JOIN T_COUNTRY C ON  C.ID=PC.COUNTRY_ID WHERE PC.STATUS=1 AND  C.CODE = '{0}' ) ",ConsigneeDes.Replace("'", "''")));
       
                // A non-empty result rebuilds the channel list.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // A new collection replaces the old one, so the previous destination's
                    // channels are gone.
                    ExpressModels = new ObservableCollection<ProductModel>();
                    foreach (DataRow row in dt.Rows)
                    {
                        ProductModel model = new ProductModel();
                        model.Id = Converter.Convert<int?>(row["ID"] == null ? null : row["ID"]);
                        model.Code = Converter.Convert<string>(row["CODE"] == null ? "" : row["CODE"]);
                        model.Name = Converter.Convert<string>(row["NAME"] == null ? "" : row["NAME"]);
                        // A channel without a delivery type defaults to 1.
                        model.DeliveryType = Converter.Convert<int?>(row["DELIVERY_TYPE"] == null ? 1 : row["DELIVERY_TYPE"]);
                  
                        ExpressModels.Add(model);
                    }
                }
                else
                {
                    // An empty result still replaces the list, then warns that no channel serves
                    // this destination.
                    ExpressModels = new ObservableCollection<ProductModel>(); 
                    // The warning comes after the list is cleared.
                    MessageBox.Show(Language.Get("Lang.Msg.ExpressModelIsEmpty"));
                }
  
            }
               
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void ExpressModelSelectionChanged()
        {
            // Without a chosen channel the delivery type is left alone.
            if (string.IsNullOrWhiteSpace(ProductChannelCode))
            {
                return;
            }
            // Copies the delivery type of the channel matching the chosen code.
            foreach (ProductModel productModel in ExpressModels)
            {
                // The loop does not break, so with duplicate codes the last match sets
                // DeliveryType.
                if (ProductChannelCode.Equals(productModel.Code))
                {
                    DeliveryType = productModel.DeliveryType;   
                }
            }

        }
        /// <summary>
        ///  置空收件人信息
        /// </summary>
        private void InitEmptyConsignee()
        {
            // Empty strings rather than null, so Add's address checks still reject them.
            ConsigneeCompanyNameOrPerson = "";
            ConsigneeProvince = "";
            ConsigneeContactsUser = ""; 
            ConsigneeCity = ""; 
            ConsigneeContactPhone = ""; 
            ConsigneeZipcode = "";
            ConsigneeAddress = ""; 
        }
        #endregion

        #region 预知附件管理
        /// <summary>
        /// Loads attachments and builds each download link from the file server base in
        /// Fs.Server.Url plus the stored relative path.
        /// </summary>
        private void QueryEnclosureList(long? orderId)
        {
            try
            {
                // Query passes 0 for a new order, which finds no attachments.
                string sql
                    = string.Format("select id,name,path,memo,order_id from T_ORDER_ATTACHMENT where order_id={0}",orderId);
                // IsSelected lets DelEnclosure find ticked rows; PATH_S holds the full download
                // link.
                EnclosureData = DataRequest.Query(sql,
                    DataColumnUtils.IsSelectedDefaultFalse, 
                     DataColumnUtils.Create("PATH_S", ""));
                // Captions change only when attachments exist.
                if (EnclosureData != null && EnclosureData.Rows.Count > 0)
                {
                    foreach (DataRow row in EnclosureData.Rows)
                    {
                        if (row["PATH"] != null && !string.IsNullOrEmpty(row["PATH"].ToString()))
                        {
                            // Plain concatenation, so any slash between base and path has to come
                            // from one of the two values.
                            row["PATH_S"] = ConfigurationManager.AppSettings["Fs.Server.Url"] + Converter.Convert<string>(row["PATH"]);
                        }else
                        {
                            row["PATH_S"] = "";
                        }
                    }
                    // Badges the tab title with the attachment count in red. For example, three
                    // files show "... +3".
                    EnclosureTitle = Language.Get("Lang.EnclosureTitle")+ " +"+  EnclosureData.Rows.Count;
                    EnclosureTitleForeground = "Red";
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns an empty array for a missing file and null when reading fails.
        /// </summary>
        private static byte[] File2Bytes(string path)
        {
            // A path that does not exist gives an empty array.
            if (!System.IO.File.Exists(path))
            {
                return new byte[0];
            }

            // Declared outside the try so the finally block can close it.
            FileStream fs = null;
            try
            {
                // The file length is read before opening.
                FileInfo fi = new FileInfo(path);
                // The buffer is sized to the whole file.
                byte[] buff = new byte[fi.Length];
                fs = fi.OpenRead();
                // One Read call is trusted to fill the whole buffer. The file length must fit in
                // an int.
                fs.Read(buff, 0, Convert.ToInt32(fs.Length));

                return buff;
            }
            catch (Exception)
            {
                // Any read error gives null to the caller.
                return null;
            }
            finally
            {
                if (fs != null)
                {
                    // Closes the stream on every path after it was opened.
                    fs.Close();
                }
            }

        }

        /// <summary>
        /// Uploads the file first and adds a grid row only after the server returns its stored
        /// path. A failed upload adds nothing.
        /// </summary>
        private void addFile(string fileName)
        {
            // An empty path adds nothing.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            // The whole file is read into memory and base64-encoded, which grows it by about a
            // third.
            string base64String = Convert.ToBase64String(File2Bytes(fileName));
            // Only the file name, without its folder, is sent and shown.
            string name = System.IO.Path.GetFileName(fileName);

            // The limit of 200 is counted in bytes of the system default code page, not in
            // characters.
            if (Encoding.Default.GetByteCount(name.Trim()) > 200)
            {
                MessageBox.Show(Language.Get("Lang.Msg.FileNameLength"));
                return;
            }
            // The anonymous object serializes with the keys content and name.
            var data = new
            {
                content = base64String,
                name = name
            };
            string json = JsonConvert.SerializeObject(data);
            // On success the reply data is the stored path on the file server.
            Result<string> result =
              DataRequest.Post<string>("/order/attachment/add", json, 300000, true);
            if (result.Status == "success")
            {
                // The new row has no ID until the order is saved.
                DataRow row = EnclosureData.NewRow();
                row["NAME"] = name;
                // The path returned by the server is stored as given.
                string path = Converter.Convert<string>(result.Data);
                row["PATH"] = path;
                // A new order has a null Id here, so its attachment rows are linked when the order
                // itself is saved.
                row["ORDER_ID"] = Id;
                if (!string.IsNullOrEmpty(path))
                {
                    row["PATH_S"] = ConfigurationManager.AppSettings["Fs.Server.Url"] + path;
                }
                else
                {
                    row["PATH_S"] = "";
                }
                EnclosureData.Rows.Add(row);
            }
            else
            {
                // The server message follows the localized failure text directly.
                MessageBox.Show(Language.Get("Lang.AddFailed") + result.Message);
            }
        }

        private void AddEnclosure()
        {
            try
            {
                // No filter is set, so any file type can be attached.
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string path = openFileDialog.FileName;
                    addFile(path);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void AddFileByDragEnter(ExCommandParameter p)
        {
            try
            {
                // The command parameter wraps the drop event.
                DragEventArgs es = p.EventArgs as DragEventArgs;
                // Tells the drop source that the drop copies the files rather than moving them.
                es.Effects = DragDropEffects.Copy;

                // The true argument lets GetData convert the dropped data to the FileDrop format.
                string[] filePaths = (string[])es.Data.GetData(DataFormats.FileDrop, true);
                if (filePaths == null || filePaths.Length == 0)
                {
                    return;
                }
                // A failed upload shows a message and the loop moves on; an exception stops the
                // remaining files.
                foreach (string file in filePaths)
                {
                    if (!string.IsNullOrWhiteSpace(file))
                    {
                        addFile(file);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void AddFileByCtrlV()
        {
            try
            {
                // Only file lists on the clipboard are handled; copied text or images are ignored.
                if(Clipboard.GetFileDropList().Count > 0)
                {
                    foreach (string file in Clipboard.GetFileDropList())
                    {
                        if (!string.IsNullOrWhiteSpace(file))
                        {
                            addFile(file);
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void DelEnclosure()
        {
            try
            {
                // An empty table needs no delete.
                if (EnclosureData == null || EnclosureData.Rows.Count == 0)
                {
                    return;
                }
                // Only the ids of ticked rows are sent for deletion.
                List<string> ids =
                    EnclosureData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                    .Select(i => i["ID"].ToString()).ToList();
                // Nothing is sent when no row is ticked.
                if (ids.Count > 0)
                {
                    // Asks for confirmation before deleting.
                    if (System.Windows.MessageBox.Show(Language.Get("Lang.ConfirmDeleteSelected", "Lang.Enclosure"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Each id is wrapped in its own object, giving a JSON array such as
                        // [{"id":5}].
                        List<object> parseIds = new List<object>();
                        foreach (string id in ids)
                        {
                            // Blank ids, such as rows never saved, are left out of the request.
                            if (id != null && !string.IsNullOrWhiteSpace(id.ToString()))
                            {
                                Dictionary<String, long> param = new Dictionary<string, long>();
                                param.Add("id", long.Parse(id.ToString()));
                                parseIds.Add(param);
                            }
                        }
                        // The array is the whole request body.
                        string json = JsonConvert.SerializeObject(parseIds); 
                        Result<int?> result =
                        DataRequest.Post<int?>("/order/attachment/delete", json,300000,true);
                       
                        // The ticked rows leave the grid whatever the server answers. Only the
                        // success message depends on the result.
                        DeleteFile();   
                        // A failed delete shows no message.
                        if (result.Status == "success")
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void DeleteFile()
        {
          
                // Collected first, then removed, as in DeleteSKULine.
                List<DataRow> rows = new List<DataRow>();
                foreach (DataRow dr in EnclosureData.Rows)
                {
                    // IsSelected is compared as the string "True", as in the other grids.
                    if (dr["IsSelected"].Equals("True"))
                    {
                        rows.Add(dr);
                    }
                }
                foreach (DataRow item in rows)
                {
                    EnclosureData.Rows.Remove(item);
                }
           
        }

        private void DownloadEnclosure()
        {
            try
            {
                // A selected attachment is required.
                if (EnclosureRow == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Only saved attachments with an id can be downloaded.
                long? id = Converter.Convert<long?>(EnclosureRow["ID"]);
                if (!id.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // PATH_S holds the full link built by QueryEnclosureList or addFile.
                string path = Converter.Convert<string>(EnclosureRow["PATH_S"]);
                // The display name supplies the base name and extension of the suggested file
                // name.
                string url = Converter.Convert<string>(EnclosureRow["NAME"]);
                // Splits at the first dot, so "a.b.pdf" saves as "a-<date>.b.pdf".
                int dotIndex = url.IndexOf(".");
                string ext = dotIndex >= 0 ? url.Substring(dotIndex) : "";
                string name = dotIndex >= 0 ? url.Substring(0, dotIndex) : url; 
                // A WinForms dialog is used; RestoreDirectory puts the working directory back
                // after the dialog closes.
                System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.RestoreDirectory = true;
                // The date suffix keeps the same file downloaded on different days under separate
                // names.
                dialog.FileName = name + "-" + DateTime.Now.ToString("yyyyMMdd") + ext;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {                    
                    // The old file is deleted before the download, so a failed download leaves no
                    // file at that path.
                    if (System.IO.File.Exists(dialog.FileName))
                    {
                        System.IO.File.Delete(dialog.FileName);
                    }
                    // DownloadFile blocks the UI thread until the file has been written.
                    WebClient webClient = new WebClient();
                    webClient.DownloadFile(path, dialog.FileName);
                    // Asks whether to open the downloaded file at once.
                    if (System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Process.Start(dialog.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Copies the client's sender defaults into the sender fields. The sender unit is filled
        /// from the sender name.
        /// </summary>
        private void GetRecipientInformation(int? clientId)
        {
            // The query runs on the ClientId property, set by Client just before this call.
            if (ClientId == null)
            {
                return;
            }

            // QueryDictionary is indexed directly, so a client id with no row fails here.
            Dictionary<String, Object> data = DataRequest.QueryDictionary(string.Format("SELECT U.ID,\r\n"
                                                       + "                           U.NAME,\r\n"
                                                       + "                           U.SENDER_NAME,\r\n"
                                                       + "                           U.SENDER_COUNTRY,\r\n"
                                                       + "                           U.SENDER_PROVINCE,\r\n"
                                                       + "                           U.SENDER_CITY,\r\n"
                                                       + "                           U.SENDER_ADDRESS,\r\n"
                                                       + "                           U.SENDER_POSTCODE,\r\n"
                                                       + "                           U.SENDER_SMS,\r\n"
                                                       + "                           U.SENDER_PHONE,\r\n"
                                                       + "                            U.EMAIL\r\n"
                                                       + "                      FROM T_CLIENT U where U.ID={0}",ClientId) );
            // The sender name comes from SENDER_NAME.
            SenderName = Converter.Convert<string>(data["SENDER_NAME"] == null ? null : data["SENDER_NAME"]);
            SenderAddress = Converter.Convert<string>(data["SENDER_ADDRESS"] == null ? null : data["SENDER_ADDRESS"]);
            SenderEmail = Converter.Convert<string>(data["EMAIL"] == null ? null : data["EMAIL"]);
            // The contact phone is taken from SENDER_SMS.
            SenderContactPhone = Converter.Convert<string>(data["SENDER_SMS"] == null ? null : data["SENDER_SMS"]);
            SenderUnit = Converter.Convert<string>(data["SENDER_NAME"] == null ? null : data["SENDER_NAME"]);

        }
        /// <summary>
        /// 导出箱子重量信息
        /// </summary>
        private void ExportPackingListWeight()
        {
            // Actual values are exported before the pre-declared ones.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BoxNum"), "PACKING_NO"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RealWeight2"), "ACTUAL_WEIGHT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Length2"), "ACTUAL_LENGTH"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Width2"), "ACTUAL_WIDTH"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Height2"), "ACTUAL_HEIGHT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.PreWeight2"), "WEIGHT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Length1"), "LENGTH"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Width1"), "WIDTH"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Height1"), "HEIGHT"));
            // Flag columns are written through the Public resource.
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IsCharged"), "IS_CHARGED", delegate (object value) { return ResourceUtils.Enum("Public", value); }));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IsMagnetic"), "IS_MAGNETIC", delegate (object value) { return ResourceUtils.Enum("Public", value); }));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IsDangerous"), "IS_DANGEROUS", delegate (object value) { return ResourceUtils.Enum("Public", value); }));
            // Box status is written through the PackingList status resource.
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", delegate (object value) { return ResourceUtils.Status("PackingList", value); }));
            // Exports the box grid, pre-declared and actual sizes together, in the format chosen
            // in SelectionFormat.
            ExportUtils.ToExcel(ItemBoxsData, columns, Language.Get("Lang.BoxsInf"), SelectionFormat);
        } 
        #endregion 
    }
}
