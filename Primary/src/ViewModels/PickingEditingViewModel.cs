/*
 * Holds the state of one picking list for an editing window and runs its server calls. Query reads
 * the list header for Id into Dic, copies Id and CreatDate back out of it, then calls Info, which
 * reads that list's item lines into Data with the optional PackageNumberOrsku filter. Modify and
 * Remove post changes and then reload through Query or Info. Dic, Data and Id are the state these
 * methods share: Modify sends nothing until Dic is loaded, and Info returns lines only once Id is
 * set. AddLine and DeleteLine change only the local Data table, and most remaining properties are
 * bindable values that this class stores without reading or deriving them.
 */
using System;
using System.Data;
using Core.Proxy;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using BaseCommand = Microsoft.Practices.Prism.Commands.DelegateCommand;
using StringCommand = Microsoft.Practices.Prism.Commands.DelegateCommand<string>;
using TextBoxCommand = Microsoft.Practices.Prism.Commands.DelegateCommand<System.Windows.Controls.TextBox>;
using WindowCommand = Microsoft.Practices.Prism.Commands.DelegateCommand<System.Windows.Window>;
using Primary.Models;
using Primary.Views;
using Primary.Utils;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using NLog;
using System.Timers;
using System.Windows.Controls.Primitives;
using Controls;
using Newtonsoft.Json.Linq;

namespace Primary.ViewModels
{
    /// <summary>
    /// View model for one picking list: its header, its item lines and the commands of the editing
    /// window. All properties raise change notification when set, with no equality check.
    /// </summary>
    public class PickingEditingViewModel : NotificationObject
    {
        /// <summary>
        /// Lists of choices for the editing window, kept in Data and Save pairs per kind. The
        /// property setters replace the whole list, so a binding sees a change only when a new list
        /// is assigned, not when items are added to or removed from the existing list.
        /// </summary>
        private List<IntEntry> _dataOrderStatus;
        private List<IntEntry> _saveOrderStatus;
        private List<ServiceType> _saveServiceType;
        private List<ServiceType> _dataServiceType;
        private List<Models.ServiceProvider> _dataServiceProvider;
        private List<ExpressModel> _dataLine;
        private List<ExpressModel> _saveLine;
        private bool _isDisplayM;
        private string _packageNumberOrsku;
        private string _feeVisi;
        private string _changeOrderAuth;
        private string _transferNum;
        private int? _serviceProviderId;
        private int? _serviceTypeId;
        private int? _saveNum;
        private decimal? _billAmount;
        private decimal? _totalAmount;
        private decimal? _totalArrears;
        private string _accountBalance;
        private string _paymentAccount;
        private bool _isLoadingImage;
        private string _imageStr;
        /// <summary>
        /// Unlike the List fields, this is an ObservableCollection, so adding or removing pictures
        /// notifies bindings without a new collection being assigned through Pictures.
        /// </summary>
        private ObservableCollection<ImageParamter> _pictures;
        private string _volumetricRule;
        private List<Destination> _saveDes;
        private List<Destination> _desList;
        private bool _isDropDownOpen;
        /// <summary>
        /// DataLog, DataOperationLog and the tables further down are ADO.NET DataTables. Edits to
        /// their rows reach bound grids through the table's own change events, while assigning a
        /// whole new table goes through the property setter and its notification.
        /// </summary>
        private DataTable _dataLog;
        private DataTable _dataOperationLog;
        /// <summary>
        /// Each charge below has a plain, an Old and a Save field, and the matching Compute fields
        /// follow further down. The sets are independent: every setter only assigns its own field,
        /// so nothing copies a value from one set into another.
        /// </summary>
        private decimal? _baseFee;
        private decimal? _oldBaseFee;
        private decimal? _saveBaseFee;
        private decimal? _fuelFee;
        private decimal? _oldFuelFee;
        private decimal? _saveFuelFee;
        private decimal? _customsFee;
        private decimal? _oldCustomsFee;
        private decimal? _saveCustomsFee;
        private decimal? _pickFee;
        private decimal? _oldPickFee;
        private decimal? _SavePickFee;
        private decimal? _shipFee;
        private decimal? _oldShipFee;
        private decimal? _saveShipFee;
        private decimal? _tariffFee;
        private decimal? _oldTariffFee;
        private decimal? _saveTariffFee;
        private decimal? _nonStandardFee;
        private decimal? _oldNonStandardFee;
        private decimal? _saveNonStandardFee;
        private decimal? _packFee;
        private decimal? _oldPackFee;
        private decimal? _savePackFee;
        private decimal? _checkFee;
        private decimal? _oldCheckFee;
        private decimal? _saveCheckFee;
        private decimal? _remoteFee;
        private decimal? _oldRemoteFee;
        private decimal? _saveRemoteFee;
        private decimal? _otherFee;
        private decimal? _oldOtherFee;
        private decimal? _saveOtherFee;
        private decimal? _insuranceFee;
        private decimal? _oldInsuranceFee;
        private decimal? _saveInsuranceFee;
        private decimal? _discount;
        private decimal? _oldDiscount;
        private decimal? _saveDiscount;
        /// <summary>
        /// The memo text for the base fee follows the same plain, Old, Compute and Save pattern as
        /// the amounts, but as a string rather than a decimal.
        /// </summary>
        private string _baseFeeMemo;
        private string _oldBaseFeeMemo;
        private string _expressModeCode;
        private string _trackingNetwork;
        /// <summary>
        /// num does not follow the underscore naming of the other fields, but it backs Num in the
        /// same way as any other field.
        /// </summary>
        private string num;
        private string _waybillNumber;
        private int? _pieceNum;
        /// <summary>
        /// _isShowC holds text, unlike the two bool flags beside it, so any code that sets IsShowC
        /// passes a string, as the constructor does.
        /// </summary>
        private bool _isShowV;
        private string _isShowC;
        private bool _isShowS;
        /// <summary>
        /// Key of the loaded picking list. Query and Info filter by it, and Query overwrites it
        /// with the ID read back from the header row.
        /// </summary>
        private int? _id;
        private int? _clientId;
        private string _clientName;
        /// <summary>
        /// Header row from Query, keyed by upper-case column names, which is how both Query and
        /// Modify read it.
        /// </summary>
        private Dictionary<string, object> _dic;
        private DataTable _dataPiece;
        /// <summary>
        /// Item-line table from Info. AddLine, DeleteLine and Remove all work on whatever table is
        /// held here, so when Info replaces it, rows that were added or removed only locally are
        /// lost.
        /// </summary>
        private DataTable _data;
        private DataTable _dataTrack;
        /// <summary>
        /// The currently selected row view. Its setter raises two change notices, not one.
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// The volumetric and weight values come in plain, Old, Compute and Save variants like the
        /// fees. Each is a decimal? where null means no value, not zero.
        /// </summary>
        private decimal? _volume;
        private string _preSize;
        private decimal? _volumetricMethod;
        private decimal? _volumetricRatio;
        private decimal? _volumetricType;
        private decimal? _volumetricWeight;
        private decimal? _oldVolumetricWeight;
        private decimal? _oldVolumetricMethod;
        private decimal? _computeVolumetricMethod;
        private decimal? _saveVolumetricMethod;
        private decimal? _saveVolumetricWeight;
        private decimal? _computeVolumetricWeight;
        private decimal? _weight;
        private decimal? _saveWeight;
        private decimal? _oldWeight;
        private decimal? _computeWeight;
        private decimal? _totalFee;
        private decimal? _computeBaseFee;
        private decimal? _computeCheckFee;
        private decimal? _computeDiscount;
        private decimal? _computeCustomsFee;
        private decimal? _computeFuelFee;
        private decimal? _computeInsuranceFee;
        private decimal? _computeOtherFee;
        private decimal? _computePackFee;
        private decimal? _computePickFee;
        private decimal? _computeRemoteFee;
        private decimal? _computeTariffFee;
        private decimal? _computeNonStandardFee;
        private decimal? _computeShipFee;
        private string _computeBaseFeeMemo;
        private decimal? _computeTotalFee;
        private decimal? _oldTotalFee;
        private decimal? _saveTotalFee;
        private string _saveBaseFeeMemo;
        private string _address;
        /// <summary>
        /// Credit limit, balance and unsettled balance are separate nullable amounts. No setter
        /// keeps them consistent with one another or with AccountBalance.
        /// </summary>
        private decimal? _creditLimit;
        private decimal? _balance;
        private decimal? _unsettledBalance;
        /// <summary>
        /// The scale weight and the Pre dimensions are decimal?, so they can carry fractions.
        /// </summary>
        private decimal? _scaleWeight;
        private decimal? _preScaleWeight;
        private decimal? _preLength;
        private decimal? _preWidth;
        private decimal? _preHeight;
        /// <summary>
        /// Length, Width and Height are whole numbers (int?), while the Pre dimensions above are
        /// decimal?, so copying a Pre value into them needs an explicit conversion that drops or
        /// rounds the fraction.
        /// </summary>
        private int? _length;
        private int? _width;
        private int? _height;
        /// <summary>
        /// Nullable dates: null means the date has not been set. Only CreatDate is filled by Query.
        /// </summary>
        private DateTime? _orderDate;
        private DateTime? _creatDate;
        private DateTime? _outDate;
        private DateTime? _signDate;
        private decimal? _weighing;
        /// <summary>
        /// The P-suffixed size and weight fields mirror Length, Width, Height, VolumetricWeight and
        /// Weight and use the same types, int? for the sizes and decimal? for the weights.
        /// </summary>
        private int? _lengthP;
        private int? _widthP;
        private int? _heightP;
        private decimal? _volumetricWeightP;
        private decimal? _weightP;

        /// <summary>
        /// StringCommand, TextBoxCommand and WindowCommand are Prism DelegateCommand aliases
        /// declared at the top of the file. The generic argument is the type the view's
        /// CommandParameter has to supply.
        /// </summary>
        public StringCommand SelectOrderStatusCommand { get; set; }
        public StringCommand SelectServiceTypeCommand { get; set; }
        public StringCommand SelectLineCommand { get; set; }
        public TextBoxCommand TextBoxGotFocusCommand { get; set; }
        public BaseCommand ModifyCommand { get; set; }
        public BaseCommand RemoveCommand { get; set; }
        public BaseCommand QueryCommand { get; set; }
        public BaseCommand QueryByNumberOrskuCommand { get; set; }
        /// <summary>
        /// Commands with a private setter can only be assigned inside this class, unlike the ones
        /// above them, which any caller can replace.
        /// </summary>
        public BaseCommand SelectDesCommand { get; private set; }
        public WindowCommand UpdateCommand { get; private set; }
        public WindowCommand CloseCommand { get; private set; }
        public BaseCommand AddLineCommand { get; private set; }
        public BaseCommand DeleteLineCommand { get; private set; }
        public BaseCommand CloseSenderCommand { get; private set; }
        public BaseCommand AddPieceCommand { get; private set; }
        public BaseCommand DeletePieceCommand { get; private set; }
        public BaseCommand SelectCommand { get; private set; }
        public BaseCommand SelectNetworkCommand { get; private set; }
        /// <summary>
        /// CargoTypeChangeCommand has a public setter, so, like the first group, it can be assigned
        /// from outside.
        /// </summary>
        public BaseCommand CargoTypeChangeCommand { get; set; }

        public List<IntEntry> SaveOrderStatus
        {
            get { return _saveOrderStatus; }
            set
            {
                _saveOrderStatus = value;
                RaisePropertyChanged("SaveOrderStatus");
            }
        }

        public List<IntEntry> DataOrderStatus
        {
            get { return _dataOrderStatus; }
            set
            {
                _dataOrderStatus = value;
                RaisePropertyChanged("DataOrderStatus");
            }
        }

        public List<ServiceType> SaveServiceType
        {
            get { return _saveServiceType; }
            set
            {
                _saveServiceType = value;
                RaisePropertyChanged("SaveServiceType");
            }
        }

        public List<ServiceType> DataServiceType
        {
            get { return _dataServiceType; }
            set
            {
                _dataServiceType = value;
                RaisePropertyChanged("DataServiceType");
            }
        }

        public List<Models.ServiceProvider> DataServiceProvider
        {
            get { return _dataServiceProvider; }
            set
            {
                _dataServiceProvider = value;
                RaisePropertyChanged("DataServiceProvider");
            }
        }

        public List<ExpressModel> SaveLine
        {
            get { return _saveLine; }
            set
            {
                _saveLine = value;
                RaisePropertyChanged("SaveLine");
            }
        }

        public List<ExpressModel> DataLine
        {
            get { return _dataLine; }
            set
            {
                _dataLine = value;
                RaisePropertyChanged("DataLine");
            }
        }

        /// <summary>
        /// Every bool property here starts as false, the default for bool, because the constructor
        /// does not set any of them.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// Info turns this text into its substring filter. Leaving it null is the only way to load
        /// every line of the list.
        /// </summary>
        public string PackageNumberOrsku
        {
            get { return _packageNumberOrsku; }
            set
            {
                _packageNumberOrsku = value;
                RaisePropertyChanged("PackageNumberOrsku");
            }
        }

        /// <summary>
        /// FeeVisi is a string rather than a Visibility value, so any text assigned here reaches
        /// the binding unchecked.
        /// </summary>
        public string FeeVisi
        {
            get { return _feeVisi; }
            set
            {
                _feeVisi = value;
                RaisePropertyChanged("FeeVisi");
            }
        }

        public string ChangeOrderAuth
        {
            get { return _changeOrderAuth; }
            set
            {
                _changeOrderAuth = value;
                RaisePropertyChanged("ChangeOrderAuth");
            }
        }

        public string TransferNum
        {
            get { return _transferNum; }
            set
            {
                _transferNum = value;
                RaisePropertyChanged("TransferNum");
            }
        }

        /// <summary>
        /// ServiceProviderId and ServiceTypeId are nullable, so null stands for no choice having
        /// been made rather than for id zero.
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }

        public int? ServiceTypeId
        {
            get { return _serviceTypeId; }
            set
            {
                _serviceTypeId = value;
                RaisePropertyChanged("ServiceTypeId");
            }
        }

        public int? SaveNum
        {
            get { return _saveNum; }
            set
            {
                _saveNum = value;
                RaisePropertyChanged("SaveNum");
            }
        }

        /// <summary>
        /// Bill, total and arrears amounts are stored as given. No setter derives one from another.
        /// </summary>
        public decimal? BillAmount
        {
            get { return _billAmount; }
            set
            {
                _billAmount = value;
                RaisePropertyChanged("BillAmount");
            }
        }

        public decimal? TotalAmount
        {
            get { return _totalAmount; }
            set
            {
                _totalAmount = value;
                RaisePropertyChanged("TotalAmount");
            }
        }

        public decimal? TotalArrears
        {
            get { return _totalArrears; }
            set
            {
                _totalArrears = value;
                RaisePropertyChanged("TotalArrears");
            }
        }

        /// <summary>
        /// AccountBalance is text, separate from the decimal Balance further down. Setting one does
        /// not update the other.
        /// </summary>
        public string AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                _accountBalance = value;
                RaisePropertyChanged("AccountBalance");
            }
        }

        public string PaymentAccount
        {
            get { return _paymentAccount; }
            set
            {
                _paymentAccount = value;
                RaisePropertyChanged("PaymentAccount");
            }
        }

        /// <summary>
        /// IsLoadingImage is a plain flag. Nothing in this class sets it around ImageStr or
        /// Pictures.
        /// </summary>
        public bool IsLoadingImage
        {
            get { return _isLoadingImage; }
            set
            {
                _isLoadingImage = value;
                RaisePropertyChanged("IsLoadingImage");
            }
        }

        public string ImageStr
        {
            get { return _imageStr; }
            set
            {
                _imageStr = value;
                RaisePropertyChanged("ImageStr");
            }
        }

        public ObservableCollection<ImageParamter> Pictures
        {
            get { return _pictures; }
            set
            {
                _pictures = value;
                RaisePropertyChanged("Pictures");
            }
        }

        public string VolumetricRule
        {
            get { return _volumetricRule; }
            set
            {
                _volumetricRule = value;
                RaisePropertyChanged("VolumetricRule");
            }
        }

        public List<Destination> SaveDes
        {
            get { return _saveDes; }
            set
            {
                _saveDes = value;
                RaisePropertyChanged("SaveDes");
            }
        }

        public List<Destination> DesList
        {
            get { return _desList; }
            set
            {
                _desList = value;
                RaisePropertyChanged("DesList");
            }
        }

        /// <summary>
        /// Setting IsDropDownOpen raises the notice even when the value is unchanged, so a two-way
        /// binding that writes back the same value still fires.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }

        public DataTable DataLog
        {
            get { return _dataLog; }
            set
            {
                _dataLog = value;
                RaisePropertyChanged("DataLog");
            }
        }

        public DataTable DataOperationLog
        {
            get { return _dataOperationLog; }
            set
            {
                _dataOperationLog = value;
                RaisePropertyChanged("DataOperationLog");
            }
        }

        /// <summary>
        /// Setting a fee notifies only its own name. TotalFee and the Compute values are neither
        /// recalculated nor re-raised when a fee changes.
        /// </summary>
        public decimal? BaseFee
        {
            get { return _baseFee; }
            set
            {
                _baseFee = value;
                RaisePropertyChanged("BaseFee");
            }
        }

        public decimal? OldBaseFee
        {
            get { return _oldBaseFee; }
            set
            {
                _oldBaseFee = value;
                RaisePropertyChanged("OldBaseFee");
            }
        }

        public decimal? SaveBaseFee
        {
            get { return _saveBaseFee; }
            set
            {
                _saveBaseFee = value;
                RaisePropertyChanged("SaveBaseFee");
            }
        }

        public decimal? FuelFee
        {
            get { return _fuelFee; }
            set
            {
                _fuelFee = value;
                RaisePropertyChanged("FuelFee");
            }
        }

        public decimal? OldFuelFee
        {
            get { return _oldFuelFee; }
            set
            {
                _oldFuelFee = value;
                RaisePropertyChanged("OldFuelFee");
            }
        }

        public decimal? SaveFuelFee
        {
            get { return _saveFuelFee; }
            set
            {
                _saveFuelFee = value;
                RaisePropertyChanged("SaveFuelFee");
            }
        }

        public decimal? CustomsFee
        {
            get { return _customsFee; }
            set
            {
                _customsFee = value;
                RaisePropertyChanged("CustomsFee");
            }
        }

        public decimal? OldCustomsFee
        {
            get { return _oldCustomsFee; }
            set
            {
                _oldCustomsFee = value;
                RaisePropertyChanged("OldCustomsFee");
            }
        }

        public decimal? SaveCustomsFee
        {
            get { return _saveCustomsFee; }
            set
            {
                _saveCustomsFee = value;
                RaisePropertyChanged("SaveCustomsFee");
            }
        }

        public decimal? PickFee
        {
            get { return _pickFee; }
            set
            {
                _pickFee = value;
                RaisePropertyChanged("PickFee");
            }
        }

        public decimal? OldPickFee
        {
            get { return _oldPickFee; }
            set
            {
                _oldPickFee = value;
                RaisePropertyChanged("OldPickFee");
            }
        }

        /// <summary>
        /// Backed by _SavePickFee, whose capital S differs from the other Save fields, so a search
        /// for _savePickFee will not find it.
        /// </summary>
        public decimal? SavePickFee
        {
            get { return _SavePickFee; }
            set
            {
                _SavePickFee = value;
                RaisePropertyChanged("SavePickFee");
            }
        }

        public decimal? ShipFee
        {
            get { return _shipFee; }
            set
            {
                _shipFee = value;
                RaisePropertyChanged("ShipFee");
            }
        }

        public decimal? OldShipFee
        {
            get { return _oldShipFee; }
            set
            {
                _oldShipFee = value;
                RaisePropertyChanged("OldShipFee");
            }
        }

        public decimal? SaveShipFee
        {
            get { return _saveShipFee; }
            set
            {
                _saveShipFee = value;
                RaisePropertyChanged("SaveShipFee");
            }
        }

        public decimal? TariffFee
        {
            get { return _tariffFee; }
            set
            {
                _tariffFee = value;
                RaisePropertyChanged("TariffFee");
            }
        }

        public decimal? OldTariffFee
        {
            get { return _oldTariffFee; }
            set
            {
                _oldTariffFee = value;
                RaisePropertyChanged("OldTariffFee");
            }
        }

        public decimal? SaveTariffFee
        {
            get { return _saveTariffFee; }
            set
            {
                _saveTariffFee = value;
                RaisePropertyChanged("SaveTariffFee");
            }
        }

        public decimal? NonStandardFee
        {
            get { return _nonStandardFee; }
            set
            {
                _nonStandardFee = value;
                RaisePropertyChanged("NonStandardFee");
            }
        }

        public decimal? OldNonStandardFee
        {
            get { return _oldNonStandardFee; }
            set
            {
                _oldNonStandardFee = value;
                RaisePropertyChanged("OldNonStandardFee");
            }
        }

        public decimal? SaveNonStandardFee
        {
            get { return _saveNonStandardFee; }
            set
            {
                _saveNonStandardFee = value;
                RaisePropertyChanged("SaveNonStandardFee");
            }
        }

        public decimal? PackFee
        {
            get { return _packFee; }
            set
            {
                _packFee = value;
                RaisePropertyChanged("PackFee");
            }
        }

        public decimal? OldPackFee
        {
            get { return _oldPackFee; }
            set
            {
                _oldPackFee = value;
                RaisePropertyChanged("OldPackFee");
            }
        }

        public decimal? SavePackFee
        {
            get { return _savePackFee; }
            set
            {
                _savePackFee = value;
                RaisePropertyChanged("SavePackFee");
            }
        }

        public decimal? CheckFee
        {
            get { return _checkFee; }
            set
            {
                _checkFee = value;
                RaisePropertyChanged("CheckFee");
            }
        }

        public decimal? OldCheckFee
        {
            get { return _oldCheckFee; }
            set
            {
                _oldCheckFee = value;
                RaisePropertyChanged("OldCheckFee");
            }
        }

        public decimal? SaveCheckFee
        {
            get { return _saveCheckFee; }
            set
            {
                _saveCheckFee = value;
                RaisePropertyChanged("SaveCheckFee");
            }
        }

        public decimal? RemoteFee
        {
            get { return _remoteFee; }
            set
            {
                _remoteFee = value;
                RaisePropertyChanged("RemoteFee");
            }
        }

        public decimal? OldRemoteFee
        {
            get { return _oldRemoteFee; }
            set
            {
                _oldRemoteFee = value;
                RaisePropertyChanged("OldRemoteFee");
            }
        }

        public decimal? SaveRemoteFee
        {
            get { return _saveRemoteFee; }
            set
            {
                _saveRemoteFee = value;
                RaisePropertyChanged("SaveRemoteFee");
            }
        }

        public decimal? OtherFee
        {
            get { return _otherFee; }
            set
            {
                _otherFee = value;
                RaisePropertyChanged("OtherFee");
            }
        }

        public decimal? OldOtherFee
        {
            get { return _oldOtherFee; }
            set
            {
                _oldOtherFee = value;
                RaisePropertyChanged("OldOtherFee");
            }
        }

        public decimal? SaveOtherFee
        {
            get { return _saveOtherFee; }
            set
            {
                _saveOtherFee = value;
                RaisePropertyChanged("SaveOtherFee");
            }
        }

        public decimal? InsuranceFee
        {
            get { return _insuranceFee; }
            set
            {
                _insuranceFee = value;
                RaisePropertyChanged("InsuranceFee");
            }
        }

        public decimal? OldInsuranceFee
        {
            get { return _oldInsuranceFee; }
            set
            {
                _oldInsuranceFee = value;
                RaisePropertyChanged("OldInsuranceFee");
            }
        }

        public decimal? SaveInsuranceFee
        {
            get { return _saveInsuranceFee; }
            set
            {
                _saveInsuranceFee = value;
                RaisePropertyChanged("SaveInsuranceFee");
            }
        }

        public decimal? Discount
        {
            get { return _discount; }
            set
            {
                _discount = value;
                RaisePropertyChanged("Discount");
            }
        }

        public decimal? OldDiscount
        {
            get { return _oldDiscount; }
            set
            {
                _oldDiscount = value;
                RaisePropertyChanged("OldDiscount");
            }
        }

        public decimal? SaveDiscount
        {
            get { return _saveDiscount; }
            set
            {
                _saveDiscount = value;
                RaisePropertyChanged("SaveDiscount");
            }
        }

        public string BaseFeeMemo
        {
            get { return _baseFeeMemo; }
            set
            {
                _baseFeeMemo = value;
                RaisePropertyChanged("BaseFeeMemo");
            }
        }

        public string OldBaseFeeMemo
        {
            get { return _oldBaseFeeMemo; }
            set
            {
                _oldBaseFeeMemo = value;
                RaisePropertyChanged("OldBaseFeeMemo");
            }
        }

        public string ExpressModeCode
        {
            get { return _expressModeCode; }
            set
            {
                _expressModeCode = value;
                RaisePropertyChanged("ExpressModeCode");
            }
        }

        public string TrackingNetwork
        {
            get { return _trackingNetwork; }
            set
            {
                _trackingNetwork = value;
                RaisePropertyChanged("TrackingNetwork");
            }
        }

        /// <summary>
        /// Num and WaybillNumber are independent strings. Neither is read by Query, Info, Modify or
        /// Remove.
        /// </summary>
        public string Num
        {
            get { return num; }
            set
            {
                num = value;
                RaisePropertyChanged("Num");
            }
        }

        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }

        /// <summary>
        /// PieceNum is int?, so a count that has not been loaded shows as empty rather than 0.
        /// </summary>
        public int? PieceNum
        {
            get { return _pieceNum; }
            set
            {
                _pieceNum = value;
                RaisePropertyChanged("PieceNum");
            }
        }

        public bool IsShowV
        {
            get { return _isShowV; }
            set
            {
                _isShowV = value;
                RaisePropertyChanged("IsShowV");
            }
        }

        public string IsShowC
        {
            get { return _isShowC; }
            set
            {
                _isShowC = value;
                RaisePropertyChanged("IsShowC");
            }
        }

        public bool IsShowS
        {
            get { return _isShowS; }
            set
            {
                _isShowS = value;
                RaisePropertyChanged("IsShowS");
            }
        }

        /// <summary>
        /// Setting Id loads nothing by itself. Query, or QueryByNumberOrskuCommand for the lines
        /// alone, has to run to load data for the new value.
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

        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// Modify sends nothing while Dic is null. Query assigns it from the header query each time
        /// it runs.
        /// </summary>
        public Dictionary<string, object> Dic
        {
            get { return _dic; }
            set
            {
                _dic = value;
                RaisePropertyChanged("Dic");
            }
        }

        public DataTable DataPiece
        {
            get { return _dataPiece; }
            set
            {
                _dataPiece = value;
                RaisePropertyChanged("DataPiece");
            }
        }

        /// <summary>
        /// Remove does nothing while Data is null, but AddLine and DeleteLine use Data without a
        /// null check, so a table has to be loaded before either of them is called.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public DataTable DataTrack
        {
            get { return _dataTrack; }
            set
            {
                _dataTrack = value;
                RaisePropertyChanged("DataTrack");
            }
        }

        /// <summary>
        /// Setting Row also notifies the name Editable, so anything bound to that name re-reads its
        /// value whenever the selected row changes.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
                RaisePropertyChanged("Editable");
            }
        }

        public decimal? Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                RaisePropertyChanged("Volume");
            }
        }

        public string PreSize
        {
            get { return _preSize; }
            set
            {
                _preSize = value;
                RaisePropertyChanged("PreSize");
            }
        }

        public decimal? VolumetricMethod
        {
            get { return _volumetricMethod; }
            set
            {
                _volumetricMethod = value;
                RaisePropertyChanged("VolumetricMethod");
            }
        }

        /// <summary>
        /// Starts at 0 from the constructor rather than null, so a binding shows 0 before any value
        /// is loaded.
        /// </summary>
        public decimal? VolumetricRatio
        {
            get { return _volumetricRatio; }
            set
            {
                _volumetricRatio = value;
                RaisePropertyChanged("VolumetricRatio");
            }
        }

        public decimal? VolumetricType
        {
            get { return _volumetricType; }
            set
            {
                _volumetricType = value;
                RaisePropertyChanged("VolumetricType");
            }
        }

        public decimal? VolumetricWeight
        {
            get { return _volumetricWeight; }
            set
            {
                _volumetricWeight = value;
                RaisePropertyChanged("VolumetricWeight");
            }
        }

        public decimal? OldVolumetricWeight
        {
            get { return _oldVolumetricWeight; }
            set
            {
                _oldVolumetricWeight = value;
                RaisePropertyChanged("OldVolumetricWeight");
            }
        }

        public decimal? OldVolumetricMethod
        {
            get { return _oldVolumetricMethod; }
            set
            {
                _oldVolumetricMethod = value;
                RaisePropertyChanged("OldVolumetricMethod");
            }
        }

        public decimal? ComputeVolumetricMethod
        {
            get { return _computeVolumetricMethod; }
            set
            {
                _computeVolumetricMethod = value;
                RaisePropertyChanged("ComputeVolumetricMethod");
            }
        }

        public decimal? SaveVolumetricMethod
        {
            get { return _saveVolumetricMethod; }
            set
            {
                _saveVolumetricMethod = value;
                RaisePropertyChanged("SaveVolumetricMethod");
            }
        }

        public decimal? SaveVolumetricWeight
        {
            get { return _saveVolumetricWeight; }
            set
            {
                _saveVolumetricWeight = value;
                RaisePropertyChanged("SaveVolumetricWeight");
            }
        }

        public decimal? ComputeVolumetricWeight
        {
            get { return _computeVolumetricWeight; }
            set
            {
                _computeVolumetricWeight = value;
                RaisePropertyChanged("ComputeVolumetricWeight");
            }
        }

        public decimal? Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                RaisePropertyChanged("Weight");
            }
        }

        public decimal? SaveWeight
        {
            get { return _saveWeight; }
            set
            {
                _saveWeight = value;
                RaisePropertyChanged("SaveWeight");
            }
        }

        public decimal? OldWeight
        {
            get { return _oldWeight; }
            set
            {
                _oldWeight = value;
                RaisePropertyChanged("OldWeight");
            }
        }

        public decimal? ComputeWeight
        {
            get { return _computeWeight; }
            set
            {
                _computeWeight = value;
                RaisePropertyChanged("ComputeWeight");
            }
        }

        /// <summary>
        /// TotalFee is stored, not summed: it changes only when assigned and does not follow the
        /// individual fees.
        /// </summary>
        public decimal? TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                RaisePropertyChanged("TotalFee");
            }
        }

        public decimal? ComputeBaseFee
        {
            get { return _computeBaseFee; }
            set
            {
                _computeBaseFee = value;
                RaisePropertyChanged("ComputeBaseFee");
            }
        }

        public decimal? ComputeCheckFee
        {
            get { return _computeCheckFee; }
            set
            {
                _computeCheckFee = value;
                RaisePropertyChanged("ComputeCheckFee");
            }
        }

        public decimal? ComputeDiscount
        {
            get { return _computeDiscount; }
            set
            {
                _computeDiscount = value;
                RaisePropertyChanged("ComputeDiscount");
            }
        }

        public decimal? ComputeCustomsFee
        {
            get { return _computeCustomsFee; }
            set
            {
                _computeCustomsFee = value;
                RaisePropertyChanged("ComputeCustomsFee");
            }
        }

        public decimal? ComputeFuelFee
        {
            get { return _computeFuelFee; }
            set
            {
                _computeFuelFee = value;
                RaisePropertyChanged("ComputeFuelFee");
            }
        }

        public decimal? ComputeInsuranceFee
        {
            get { return _computeInsuranceFee; }
            set
            {
                _computeInsuranceFee = value;
                RaisePropertyChanged("ComputeInsuranceFee");
            }
        }

        public decimal? ComputeOtherFee
        {
            get { return _computeOtherFee; }
            set
            {
                _computeOtherFee = value;
                RaisePropertyChanged("ComputeOtherFee");
            }
        }

        public decimal? ComputePackFee
        {
            get { return _computePackFee; }
            set
            {
                _computePackFee = value;
                RaisePropertyChanged("ComputePackFee");
            }
        }

        public decimal? ComputePickFee
        {
            get { return _computePickFee; }
            set
            {
                _computePickFee = value;
                RaisePropertyChanged("ComputePickFee");
            }
        }

        public decimal? ComputeRemoteFee
        {
            get { return _computeRemoteFee; }
            set
            {
                _computeRemoteFee = value;
                RaisePropertyChanged("ComputeRemoteFee");
            }
        }

        public decimal? ComputeTariffFee
        {
            get { return _computeTariffFee; }
            set
            {
                _computeTariffFee = value;
                RaisePropertyChanged("ComputeTariffFee");
            }
        }

        public decimal? ComputeNonStandardFee
        {
            get { return _computeNonStandardFee; }
            set
            {
                _computeNonStandardFee = value;
                RaisePropertyChanged("ComputeNonStandardFee");
            }
        }

        public decimal? ComputeShipFee
        {
            get { return _computeShipFee; }
            set
            {
                _computeShipFee = value;
                RaisePropertyChanged("ComputeShipFee");
            }
        }

        public string ComputeBaseFeeMemo
        {
            get { return _computeBaseFeeMemo; }
            set
            {
                _computeBaseFeeMemo = value;
                RaisePropertyChanged("ComputeBaseFeeMemo");
            }
        }

        public decimal? ComputeTotalFee
        {
            get { return _computeTotalFee; }
            set
            {
                _computeTotalFee = value;
                RaisePropertyChanged("ComputeTotalFee");
            }
        }

        public decimal? OldTotalFee
        {
            get { return _oldTotalFee; }
            set
            {
                _oldTotalFee = value;
                RaisePropertyChanged("OldTotalFee");
            }
        }

        public decimal? SaveTotalFee
        {
            get { return _saveTotalFee; }
            set
            {
                _saveTotalFee = value;
                RaisePropertyChanged("SaveTotalFee");
            }
        }

        public string SaveBaseFeeMemo
        {
            get { return _saveBaseFeeMemo; }
            set
            {
                _saveBaseFeeMemo = value;
                RaisePropertyChanged("SaveBaseFeeMemo");
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                RaisePropertyChanged("Address");
            }
        }

        public decimal? CreditLimit
        {
            get { return _creditLimit; }
            set
            {
                _creditLimit = value;
                RaisePropertyChanged("CreditLimit");
            }
        }

        public decimal? Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                RaisePropertyChanged("Balance");
            }
        }

        public decimal? UnsettledBalance
        {
            get { return _unsettledBalance; }
            set
            {
                _unsettledBalance = value;
                RaisePropertyChanged("UnsettledBalance");
            }
        }

        /// <summary>
        /// The scale reading has its own property apart from Weight and Weighing. Setting it
        /// changes neither of them.
        /// </summary>
        public decimal? ScaleWeight
        {
            get { return _scaleWeight; }
            set
            {
                _scaleWeight = value;
                RaisePropertyChanged("ScaleWeight");
            }
        }

        public decimal? PreScaleWeight
        {
            get { return _preScaleWeight; }
            set
            {
                _preScaleWeight = value;
                RaisePropertyChanged("PreScaleWeight");
            }
        }

        public decimal? PreLength
        {
            get { return _preLength; }
            set
            {
                _preLength = value;
                RaisePropertyChanged("PreLength");
            }
        }

        public decimal? PreWidth
        {
            get { return _preWidth; }
            set
            {
                _preWidth = value;
                RaisePropertyChanged("PreWidth");
            }
        }

        public decimal? PreHeight
        {
            get { return _preHeight; }
            set
            {
                _preHeight = value;
                RaisePropertyChanged("PreHeight");
            }
        }

        /// <summary>
        /// The setters accept any int, including zero or negative values. No range check is made
        /// here.
        /// </summary>
        public int? Length
        {
            get { return _length; }
            set
            {
                _length = value;
                RaisePropertyChanged("Length");
            }
        }

        public int? Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        public int? Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        public DateTime? OrderDate
        {
            get { return _orderDate; }
            set
            {
                _orderDate = value;
                RaisePropertyChanged("OrderDate");
            }
        }

        /// <summary>
        /// Query sets CreatDate from the header's CREATE_DATE column every time it runs. The other
        /// date properties are not touched by it.
        /// </summary>
        public DateTime? CreatDate
        {
            get { return _creatDate; }
            set
            {
                _creatDate = value;
                RaisePropertyChanged("CreatDate");
            }
        }

        public DateTime? OutDate
        {
            get { return _outDate; }
            set
            {
                _outDate = value;
                RaisePropertyChanged("OutDate");
            }
        }

        public DateTime? SignDate
        {
            get { return _signDate; }
            set
            {
                _signDate = value;
                RaisePropertyChanged("SignDate");
            }
        }

        public decimal? Weighing
        {
            get { return _weighing; }
            set
            {
                _weighing = value;
                RaisePropertyChanged("Weighing");
            }
        }

        /// <summary>
        /// The P-suffixed setters notify only their own names, so changing LengthP does not raise
        /// Length, and the reverse is also true.
        /// </summary>
        public int? LengthP
        {
            get { return _lengthP; }
            set
            {
                _lengthP = value;
                RaisePropertyChanged("LengthP");
            }
        }

        public int? WidthP
        {
            get { return _widthP; }
            set
            {
                _widthP = value;
                RaisePropertyChanged("WidthP");
            }
        }

        public int? HeightP
        {
            get { return _heightP; }
            set
            {
                _heightP = value;
                RaisePropertyChanged("HeightP");
            }
        }

        public decimal? VolumetricWeightP
        {
            get { return _volumetricWeightP; }
            set
            {
                _volumetricWeightP = value;
                RaisePropertyChanged("VolumetricWeightP");
            }
        }

        public decimal? WeightP
        {
            get { return _weightP; }
            set
            {
                _weightP = value;
                RaisePropertyChanged("WeightP");
            }
        }

        /// <summary>
        /// Nothing is loaded here: Dic and Data stay null until Query or Info runs.
        /// </summary>
        public PickingEditingViewModel()
        {
            // These are the string names of WPF Visibility values, so the bound views can use them
            // directly as visibility settings.
            FeeVisi = "Visible";
            IsShowC = "Collapsed";
   
            // new decimal() is 0, so the ratio and type start at zero rather than null.
            VolumetricRatio = new decimal();
            VolumetricType = new decimal();

            // Only these commands are created here; command properties not assigned in the
            // constructor stay null.
            TextBoxGotFocusCommand = new TextBoxCommand(GotFocus);
            ModifyCommand = new BaseCommand(Modify);
            RemoveCommand = new BaseCommand(Remove);
            QueryCommand = new BaseCommand(Query);
            // QueryByNumberOrskuCommand runs Info alone, so it re-filters the lines by the current
            // PackageNumberOrsku without re-reading the header.
            QueryByNumberOrskuCommand = new BaseCommand(Info);
            // UpdateCommand and CloseCommand receive the window as their parameter. CloseWindown
            // calls Close on it directly, so the view has to pass a non-null window.
            UpdateCommand = new WindowCommand(update);
            CloseCommand = new WindowCommand(CloseWindown);
        }

        /// <summary>
        /// Marks the loaded picking list as finished on the server, then reloads it. Nothing is
        /// sent when no header has been loaded into Dic.
        /// </summary>
        public void Modify()
        {
            try
            {
                if (Dic != null)
                {
                    // Finishing a list sends status 2 with the current time as the end time.
                    // Batch, user and begin time are sent back unchanged from the loaded header.
                    // The Dic key lookups throw if the header was loaded without those columns.
                    var obj = new { Id = Dic["ID"], batch = Dic["BATCH"], user = Dic["PICKING_USER"], begin = Dic["PICKING_BEGIN_TIME"], end = DateTime.Now, status = 2 };
                    // The anonymous object's property names become the JSON keys, so the body has
                    // the keys Id, batch, user, begin, end and status, with status 2. Renaming a
                    // property changes what the server receives. Json.NET's default settings write
                    // end as an ISO 8601 date string.
                    string objectStr = JsonConvert.SerializeObject(obj);
                    // The request timeout is 5 * 60 * 1000 ms = 300000 ms, which is five minutes.
                    var result = DataRequest.Post<int?>("/picking/update", objectStr, 5 * 60 * 1000, true);
                    // Only the exact text "success" counts. Any other status, including the same
                    // word in different casing, takes the failure branch.
                    if (result.Status == "success")
                    {
                        Utils.Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        // Query reloads both the header and the lines, so the derived status shown
                        // on screen reflects the update.
                        Query();
                    }
                    else
                    {
                        // The server message is appended directly after the localized text, with
                        // no separator between them.
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
                    }
                }
            }
            catch (Exception)
            {
               
            }
           
        }
        /// <summary>
        /// Deletes the selected item lines on the server, then reloads the lines with the current
        /// filter.
        /// </summary>
        public void Remove()
        {
            try
            {
                // Selection is read from the rows currently in Data, so rows added locally by
                // AddLine can be selected too and are posted with whatever ID cell they hold.
                if (Data != null)
                {

                    // Only rows whose IsSelected text parses as a boolean "True" are sent. A value
                    // that does not parse throws, and the catch below reports it.
                    var dataRow = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    var con = new List<object>();

                    // Each selected line becomes an object carrying only its ID, so the body is a
                    // JSON array such as [{"Id":7},{"Id":9}]. With nothing selected, an empty
                    // array is sent.
                    foreach (DataRow Items in dataRow)
                    {
                        var obj = new
                        {
                            Id = Converter.Convert<int>(Items["ID"])
                        };
                        con.Add(obj);
                    }
                    string ob = JsonConvert.SerializeObject(con);
                    // The delete uses the same five-minute timeout and the same exact "success"
                    // check as Modify.
                    var posts = DataRequest.Post<int?>("/picking/deleteItem", ob, 5 * 60 * 1000, true);
                    if (posts.Status == "success")
                    {
                        Utils.Toast.Show(Language.Get("Lang.RemoveSucess"));
                        // After a delete only the lines are reloaded; the header, including its
                        // derived status, is not re-queried.
                        Info();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.RemoveFail") + posts.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while collecting the selection or posting it is shown in full to the
                // user.
                MessageBox.Show(ex.ToString());
            }


        }
        /// <summary>
        /// Loads the header for Id into Dic, then loads its item lines.
        /// </summary>
        public void Query()
        {
            try
            {
                // dic is a local variable, and the chained assignment below makes it and Dic the
                // same dictionary object.
                var dic = new Dictionary<string, object>();
                string sql = "";
                List<object> pr = new List<object>();
                // The Id is passed as a bound parameter ('?') so its value never becomes part of
                // the SQL text.
                if (Id != null)
                {
                    // The fragment starts with "and" because the base query ends in "where 1 = 1",
                    // which lets every condition be appended the same way.
                    sql += string.Format(@"and o.id=? ");
                    // pr collects parameter values in the order their '?' markers appear in the
                    // SQL. Here there is only one marker, for the list id.
                    pr.Add(Id);
                }
                else
                {
                    // Comparing a column to null is never true in SQL, so without an Id this query
                    // returns no header row.
                    sql += "and o.id=null";
                }

                // The header status is derived, not read as stored. A list stored with status 1
                // that has at least one item line with status 2 is reported as 3. Any other list
                // keeps its stored status. For example, stored 1 with two of five lines at status
                // 2 gives 3; stored 2 stays 2.
                string queryWaybillDetails = String.Format(@"
                                                    select   
                                                             o.id,
                                                             o.batch, 
                                                             o.create_date,
                                                             o.picking_user,
                                                             o.picking_begin_time,
                                                            (case
                                                             when o.status = 1 and (select count(i.id)
                                                                                      from t_picking_list_item i
                                                                                     where i.picking_list_id = o.id
                                                                                       and i.status = 2) > 0 then
                                                              3
                                                             else
                                                              o.status
                                                           end) status from t_picking_list o  where 1 = 1 {0}", sql);
                // The result is kept in Dic because Modify reads the ID, BATCH, PICKING_USER and
                // PICKING_BEGIN_TIME keys back out of it when it sends the update.
                Dic = dic = DataRequest.QueryDictionary(queryWaybillDetails, pr.ToArray());

                // Id is refreshed from the loaded header before Info runs, so the item lines are
                // always filtered by the list that was just read.
                Id = Converter.Convert<int?>(Dic["ID"]);
                // Id and CreatDate are the only header values copied into properties. Batch, user
                // and begin time remain only in Dic.
                CreatDate = Converter.Convert<DateTime?>(Dic["CREATE_DATE"]);

                // Item lines are loaded only after the header, because Info depends on the Id set
                // above.
                Info();
            }
            catch (Exception e)
            {

                // A failed header or line load is shown in a dialog instead of propagating to the
                // command.
                new Controls.TextWindow
                {
                    Text = e.Message
                }.ShowDialog();
            }



        }
        /// <summary>
        /// Loads the item lines of the current list into Data, applying the optional
        /// package-number-or-SKU filter, ordered by creation date.
        /// </summary>
        private void Info()
        {
            // sql and pr are built in step: each '?' added to sql has its value added to pr right
            // after it, so their order must stay matched.
            string sql = "";
            List<object> pr = new List<object>();

            // The filter is added whenever the text is not null, so text that was typed and then
            // cleared still adds the condition.
            if (PackageNumberOrsku != null)
            {
                // This is a substring match on the package number, or on the SKU when the line has
                // no package number. For example, "A12" matches package "XA123".
                sql += string.Format(@"and nvl(t.package_number, t.sku) like '%'||?||'%' ");
                // The text is passed as a parameter and joined with '%' inside SQL, so a '%' or
                // '_' the user types still acts as a LIKE wildcard. For example, "A_1" matches
                // "AB1".
                pr.Add(PackageNumberOrsku);
            }

     

            // Without an Id no list can be selected, and the null comparison returns no lines
            // rather than every line.
            if (Id == null)
            {
                // This condition is on t.id while the other branch uses t.picking_list_id. Either
                // way, comparing to null matches no row.
                sql += string.Format(@"and t.id=null");
            }
            else
            {
                // Lines belong to a list through picking_list_id. The left join keeps a line even
                // when it has no matching out order; its tracking number and order status then
                // come back empty.
                sql += string.Format(@"and t.picking_list_id= ? ");
                pr.Add(Id);
            }

            // The line status is returned as display text: status 1 and 2 each map to a label, and
            // any other value gives null.
            string queryCustomer = string.Format(@"select nvl(t.package_number, t.sku) package_number,t.id,
                                                       o.tracking_number,
                                                       t.location,
                                                         t.quantity,
                                                        o.status orderstatus,
                                                        (case when t.status=1 then '未核对' when t.status=2 then '已核对' end)status,
                                                          --0.quantity out_quantity,
                                                       t.create_date
                                                  from t_picking_list_item t
                                                  left join t_out_order o
                                                    on t.out_order_id = o.id where 1=1  {0} order by t.create_date ", sql);
             // DataColumnUtils.IsSelectedDefaultFalse is passed with the query so the table
             // carries the IsSelected column that Remove and DeleteLine read.
             Data = DataRequest.Query(queryCustomer, pr.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);

        }


        /// <summary>
        /// Shows a question box with OK and Cancel, using the localized SaveConfirm text and the
        /// alert title. The window parameter is not used.
        /// </summary>
        public void update(Window win)
        {
            // The confirmation result is not read, and no save follows it in this method.
            MessageBox.Show(Language.Get("Lang.SaveConfirm"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>
        /// txt is the focused TextBox passed by the view as the command parameter. A null parameter
        /// would throw here.
        /// </summary>
        public void GotFocus(TextBox txt)
        {
            // Selecting all text on focus lets a typed value replace the old one instead of being
            // appended to it.
            txt.SelectAll();
        }


        /// <summary>
        /// Closing the window that was passed in also ends a ShowDialog call that opened it,
        /// returning control to the code that showed it.
        /// </summary>
        public void CloseWindown(Window win)
        {
            // The window is passed in as the command parameter, so the view model holds no
            // reference to it.
            win.Close();
        }

        /// <summary>
        /// Appends an empty local row. Nothing is sent to the server.
        /// </summary>
        public void AddLine()
        {

            // NewRow creates a detached row with the table's columns and their default values. The
            // row is not part of the table until it is added.
            DataRow newRow = Data.NewRow();

            // The new row has no column values set; it must be added to Rows before the copy
            // below, or it would not appear in the copy.
            Data.Rows.Add(newRow);
            // Replacing Data with a new table makes the setter raise change notification, so
            // bindings refresh. The copy follows the default view's current sort and filter.
            Data = Data.DefaultView.ToTable();
        }

        /// <summary>
        /// Removes selected rows from the local table only. Nothing is sent to the server.
        /// </summary>
        public void DeleteLine()
        {
            // Selected rows are first gathered into a separate list, because removing rows from
            // Data.Rows while enumerating it would invalidate the enumeration.
            var li = new List<DataRow>();
            // Every row currently in Data is checked, including rows added locally by AddLine.
            foreach (DataRow li3 in Data.Rows)
            {
                // The comparison is with the string "True", so it only matches when IsSelected
                // holds text.
                if (li3["IsSelected"].Equals("True"))
                {
                    li.Add(li3);
                }
            }
            // The second loop works over the separate list li, so Data.Rows can be changed safely
            // inside it.
            foreach (DataRow li2 in li)
            {

                // Removing a row here drops it from the local table only. A row that exists on the
                // server comes back the next time Info runs.
                Data.Rows.Remove(li2);
            }
        }

        /// <summary>
        /// Sender changes only IsShowS, and each call raises that notice exactly once.
        /// </summary>
        public void Sender()
        {
            // This toggles IsShowS: one call flips it from true to false, the next flips it back
            // to true.
            if (this.IsShowS)
            {
                this.IsShowS = false;
                // The early return stops the assignment below from setting IsShowS straight back
                // to true.
                return;
            }
            this.IsShowS = true;
        }
    }
}
