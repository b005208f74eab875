/*
 * Backs a WPF order-editing window. Query loads one order, by Id or by waybill number, plus its
 * client's account figures with two SQL queries, merges both rows into Dic and spreads the columns
 * over bindable properties. Selecting a tab loads cargo lines, weighed pieces, logs or tracking on
 * demand, and the piece editor fields feed AddPiece and DeletePiece. Fees live in four parallel
 * sets: the order values GetParam sends on save, Compute* working copies shown in the fee window,
 * Old* values priced by the server in LoadFee, and Save* snapshots taken by ReBilling and restored
 * by CancelFee. Query must run before GetParam, AddPiece or Send, because they index Dic, and the
 * goods and pieces tabs must be opened before their rows are included in a save.
 */
namespace Primary.ViewModels
{
    using Controls;
    using Core.Proxy;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Primary.Data;
    using Primary.Models;
    using Primary.Utils;
    using Primary.Views.CS;
    using Primary.Views.WIN;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Prism's NotificationObject supplies RaisePropertyChanged. Each setter below passes its own
    /// property name as a string, so renaming a property also means changing that string, or its
    /// bindings stop refreshing.
    /// </summary>
    public class OrderEditingViewModel : NotificationObject
    {
        /// <summary>
        /// Receives the text typed into the order status box and runs SelectOrderStatus, which
        /// filters DataOrderStatus against the full SaveOrderStatus list.
        /// </summary>
        public DelegateCommand<string> SelectOrderStatusCommand { get; set; }

        /// <summary>
        /// Receives the typed service type text and runs SelectServiceType, which narrows
        /// DataServiceType from the full SaveServiceType list.
        /// </summary>
        public DelegateCommand<string> SelectServiceTypeCommand { get; set; }

        /// <summary>
        /// The full, unfiltered order status list. The filter methods always search this list and
        /// never change it, so it stays a complete source.
        /// </summary>
        private List<IntEntry> _saveOrderStatus;

        public List<IntEntry> SaveOrderStatus
        {
            get { return _saveOrderStatus; }
            set
            {
                _saveOrderStatus = value;
                this.RaisePropertyChanged("SaveOrderStatus");
            }
        }

        /// <summary>
        /// The order status list actually shown. It is either the full list or a filtered copy
        /// built from SaveOrderStatus on each keystroke.
        /// </summary>
        private List<IntEntry> _dataOrderStatus;

        public List<IntEntry> DataOrderStatus
        {
            get { return _dataOrderStatus; }
            set
            {
                _dataOrderStatus = value;
                this.RaisePropertyChanged("DataOrderStatus");
            }
        }
        /// <summary>
        /// The full service type list that SelectServiceType searches. DataServiceType holds the
        /// filtered result that is shown.
        /// </summary>
        private List<ServiceType> _saveServiceType;

        public List<ServiceType> SaveServiceType
        {
            get { return _saveServiceType; }
            set
            {
                _saveServiceType = value;
                this.RaisePropertyChanged("SaveServiceType");
            }
        }

        /// <summary>
        /// The service types shown in the selector. They are replaced whole on each filter, and the
        /// setter raises a change so the drop-down rebinds.
        /// </summary>
        private List<ServiceType> _dataServiceType;

        public List<ServiceType> DataServiceType
        {
            get { return _dataServiceType; }
            set
            {
                _dataServiceType = value;
                this.RaisePropertyChanged("DataServiceType");
            }
        }

        /// <summary>
        /// The service providers for the provider selector. No filter in this class touches it;
        /// SelectedChange and SelectedChangeServiceType only change the selected ServiceProviderId.
        /// </summary>
        private List<Models.ServiceProvider> _dataServiceProvider;

        public List<Models.ServiceProvider> DataServiceProvider
        {
            get { return _dataServiceProvider; }
            set
            {
                _dataServiceProvider = value;
                this.RaisePropertyChanged("DataServiceProvider");
            }
        }

        /// <summary>
        /// The express models (transport lines) shown in the line selector. SelectLine reassigns it
        /// from SaveLine.
        /// </summary>
        private List<ExpressModel> _dataLine;

        public List<ExpressModel> DataLine
        {
            get { return _dataLine; }
            set
            {
                _dataLine = value;
                this.RaisePropertyChanged("DataLine");
            }
        }

        /// <summary>
        /// The full express model list that SelectLine filters by name.
        /// </summary>
        private List<ExpressModel> _saveLine;

        public List<ExpressModel> SaveLine
        {
            get { return _saveLine; }
            set
            {
                _saveLine = value;
                this.RaisePropertyChanged("SaveLine");
            }
        }

        /// <summary>
        /// Receives the typed line text and runs SelectLine.
        /// </summary>
        public DelegateCommand<string> SelectLineCommand { get; set; }

        /// <summary>
        /// Bound to text boxes so that GotFocus can select their whole content when they get focus.
        /// </summary>
        public DelegateCommand<TextBox> TextBoxGotFocusCommand { get; set; }

        /// <summary>
        /// The tab control's current item. The setter casts it to TabItem and reads its Header, so
        /// any other non-null value would fail in the setter.
        /// </summary>
        private object _selectedItem;
        public object SelectedItem
        {
            get { return _selectedItem; }

            set
            {
                _selectedItem = value;
                // Selecting a tab loads that tab's data. The value is assumed to be a TabItem.
                if (_selectedItem != null)
                {
                    // 当选中页签时，加载对应的页签数据
                    this.SelectTabControl((_selectedItem as TabItem).Header.ToString());
                }
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Runs Query, which reloads the whole order from the database into Dic and every bound
        /// property.
        /// </summary>
        public DelegateCommand QueryCommand { get; set; }

        /// <summary>
        /// Runs SelectDes, which filters the destination list from the text in Des and opens the
        /// drop-down.
        /// </summary>
        public DelegateCommand SelectDesCommand { get; private set; }

        /// <summary>
        /// Takes the window as its parameter, so that update can set its DialogResult after a
        /// successful save.
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        /// <summary>
        /// Closes the passed window directly, with no confirmation and no save.
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// Runs AddLine. That needs the goods table already loaded, which opening the goods tab
        /// does.
        /// </summary>
        public DelegateCommand AddLineCommand { get; private set; }

        public DelegateCommand DeleteLineCommand { get; private set; }

        /// <summary>
        /// Runs Sender, which flips IsShowS to show or hide the sender section.
        /// </summary>
        public DelegateCommand CloseSenderCommand { get; private set; }

        /// <summary>
        /// Runs AddPiece, which either edits the piece row whose Num equals PieceNum or appends a
        /// new piece row.
        /// </summary>
        public DelegateCommand AddPieceCommand { get; private set; }

        /// <summary>
        /// Runs DeletePiece, which removes every checked piece row and remembers a freed number in
        /// SaveNum.
        /// </summary>
        public DelegateCommand DeletePieceCommand { get; private set; }

        /// <summary>
        /// Runs SelectChange, which copies the selected piece row into the piece editor fields.
        /// </summary>
        public DelegateCommand SelectCommand { get; private set; }

        /// <summary>
        /// Opens the tracking network dialog and appends its result to TrackingNetwork.
        /// </summary>
        public DelegateCommand SelectNetworkCommand { get; private set; }

        public DelegateCommand CargoTypeChangeCommand { get; set; }

        /// <summary>
        /// Runs FeeChange, which recomputes ComputeTotalFee from the twelve Compute* fee parts
        /// whenever one of them is edited.
        /// </summary>
        public DelegateCommand TextChangeCommand { get; private set; }

        /// <summary>
        /// Opens the fee window on this same instance after LoadFee fills the Old* and Compute*
        /// sets.
        /// </summary>
        public DelegateCommand FeeDetailCommand { get; private set; }

        /// <summary>
        /// Runs Print, which asks for a template and paper size and then downloads an invoice PDF.
        /// </summary>
        public DelegateCommand PrintCommand { get; private set; }

        /// <summary>
        /// Runs PrintTransNum, which downloads the label for TransferNum. It does nothing when
        /// TransferNum is empty.
        /// </summary>
        public DelegateCommand PrintTransNumCommand { get; private set; }

        /// <summary>
        /// Runs PrintOrder, which downloads the waybill label PDF for WaybillNumber.
        /// </summary>
        public DelegateCommand PrintOrderCommand { get; private set; }

        /// <summary>
        /// Runs Send, which posts the waybill to the transfer endpoint and stores the returned
        /// transfer number.
        /// </summary>
        public DelegateCommand SendCommand { get; private set; }

        /// <summary>
        /// Fired when the express model selection changes; SelectedChange looks up the matching
        /// service type and provider.
        /// </summary>
        public DelegateCommand SelectedChangeCommand { get; private set; }

        /// <summary>
        /// Fired when the service type changes; SelectedChangeServiceType looks up that type's
        /// provider.
        /// </summary>
        public DelegateCommand SelectedChangeServiceTypeCommand { get; private set; }

        /// <summary>
        /// Runs ReBilling, which snapshots the working fees into Save* and replaces them with the
        /// server-priced Old* values.
        /// </summary>
        public DelegateCommand ReBillingCommand { get; private set; }

        /// <summary>
        /// Runs CancelFee, which may restore the ReBilling snapshot and then closes the fee window
        /// with a false result.
        /// </summary>
        public DelegateCommand<Window> CancelFeeCommand { get; private set; }

        /// <summary>
        /// Closes the volume dialog with a false result, leaving Volume as it was.
        /// </summary>
        public DelegateCommand<Window> CancelVolumCommand { get; set; }

        /// <summary>
        /// Recomputes Volume from Length, Width and Height, then closes the volume dialog with a
        /// true result.
        /// </summary>
        public DelegateCommand<Window> SaveVolumCommand { get; set; }

        /// <summary>
        /// Opens a file picker and uploads the chosen image for this order on a background thread.
        /// </summary>
        public DelegateCommand ImageAddCommand { get; private set; }

        /// <summary>
        /// Deletes the image whose id is in ImageStr, then reloads the picture list.
        /// </summary>
        public DelegateCommand ImageDeleteCommand { get; private set; }

        /// <summary>
        /// Runs Confirm, which copies the fee window's Compute* values into the order fields and
        /// closes the window.
        /// </summary>
        public DelegateCommand<Window> ConfirmCommand { get; private set; }

        /// <summary>
        /// True when the current user has the W_Order permission. The constructor sets it, and it
        /// decides both visibility strings below.
        /// </summary>
        private bool _isDisplayM;
        public bool IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// A visibility name as text, either "Visible" or "Collapsed", that WPF converts to
        /// Visibility when bound. It is Visible only with W_Order.
        /// </summary>
        private string _orderAuth;

        public string OrderAuth
        {
            get
            {
                return _orderAuth;
            }
            set
            {
                _orderAuth = value;
                this.RaisePropertyChanged("OrderAuth");
            }
        }

        /// <summary>
        /// Visibility text for the fee area. It starts as "Visible", and no method in this class
        /// changes it.
        /// </summary>
        private string _feeVisi;

        public string FeeVisi
        {
            get
            {
                return _feeVisi;
            }
            set
            {
                _feeVisi = value;
                this.RaisePropertyChanged("FeeVisi");
            }
        }

        /// <summary>
        /// Visibility text for the change controls. It is Visible with either W_Order or
        /// Q_ChangeOrder, and Collapsed otherwise.
        /// </summary>
        private string _changeOrderAuth;

        public string ChangeOrderAuth
        {
            get
            {
                return _changeOrderAuth;
            }
            set
            {
                _changeOrderAuth = value;
                this.RaisePropertyChanged("ChangeOrderAuth");
            }
        }
        /// <summary>
        /// Loaded from TRANSFER_NUM. Send replaces it with the server's value, GetParam sends it,
        /// and PrintTransNum requires it to be non-empty.
        /// </summary>
        private string _transferNum;

        public string TransferNum
        {
            get { return _transferNum; }
            set
            {
                _transferNum = value;
                this.RaisePropertyChanged("TransferNum");
            }
        }

        /// <summary>
        /// Loaded from the provider behind the order's own service type. SelectedChange and
        /// SelectedChangeServiceType overwrite it only with non-null lookups.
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
        /// Sent by GetParam and Send, and required by AddPiece. The two SelectedChange methods
        /// refresh it from the express model or the service type table.
        /// </summary>
        private int? _serviceTypeId;

        public int? ServiceTypeId
        {
            get { return _serviceTypeId; }
            set
            {
                _serviceTypeId = value;
                this.RaisePropertyChanged("ServiceTypeId");
            }
        }

        /// <summary>
        /// A piece number freed by DeletePiece. AddPiece gives it to the next new row while other
        /// rows remain, then clears it to null.
        /// </summary>
        private int? _saveNum;

        public int? SaveNum
        {
            get { return _saveNum; }
            set
            {
                _saveNum = value;
                this.RaisePropertyChanged("SaveNum");
            }
        }

        /// <summary>
        /// The client's open bill item total (BILL_AMOUNT) from the client query. It is never a DB
        /// null when a client row exists, because the SQL wraps it in nvl.
        /// </summary>
        private decimal? _billAmount;

        public decimal? BillAmount
        {
            get { return _billAmount; }
            set
            {
                _billAmount = value;
                this.RaisePropertyChanged("BillAmount");
            }
        }

        /// <summary>
        /// The sum of the client's order totals not yet on a live bill (CLIENT_TOTAL_AMOUNT). It is
        /// 0 when there are none, because of nvl.
        /// </summary>
        private decimal? _totalAmount;

        public decimal? TotalAmount
        {
            get { return _totalAmount; }
            set
            {
                _totalAmount = value;
                this.RaisePropertyChanged("TotalAmount");
            }
        }

        private decimal? _totalArrears;

        public decimal? TotalArrears
        {
            get { return _totalArrears; }
            set
            {
                _totalArrears = value;
                this.RaisePropertyChanged("TotalArrears");
            }
        }

        private string _accountBalance;

        public string AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                _accountBalance = value;
                this.RaisePropertyChanged("AccountBalance");
            }
        }

        private string _paymentAccount;

        public string PaymentAccount
        {
            get { return _paymentAccount; }
            set
            {
                _paymentAccount = value;
                this.RaisePropertyChanged("PaymentAccount");
            }
        }


        /// <summary>
        /// Reset to false by LoadPicture's completion handler once every image download has been
        /// tried.
        /// </summary>
        private bool _isLoadingImage;

        public bool IsLoadingImage
        {
            get { return _isLoadingImage; }
            set
            {
                this._isLoadingImage = value;
                this.RaisePropertyChanged("IsLoadingImage");
            }
        }

        /// <summary>
        /// The image id chosen for deletion. ImageDelete refuses to post when it is null or empty.
        /// </summary>
        private string _imageStr;

        public string ImageStr
        {
            get
            {
                return _imageStr;
            }
            set
            {
                _imageStr = value;
                this.RaisePropertyChanged("ImageStr");
            }
        }

        /// <summary>
        /// Replaced with a new collection after each picture load, so the view rebinds once, not
        /// once per image.
        /// </summary>
        private ObservableCollection<ImageParamter> _pictures;

        public ObservableCollection<ImageParamter> Pictures
        {
            get
            {
                return _pictures;
            }
            set
            {
                _pictures = value;
                this.RaisePropertyChanged("Pictures");
            }
        }

        /// <summary>
        /// The express model's volumetric rule text, shown as loaded from VOLUMETRIC_RULE.
        /// </summary>
        private string _volumetricRule;

        public string VolumetricRule
        {
            get { return _volumetricRule; }
            set
            {
                _volumetricRule = value;
                this.RaisePropertyChanged("VolumetricRule");
            }
        }

        /// <summary>
        /// The full destination list from DynamicDataProvider. SelectDes filters from it and
        /// restores it when the input is blank.
        /// </summary>
        private List<Destination> _saveDes;

        public List<Destination> SaveDes
        {
            get { return _saveDes; }
            set
            {
                _saveDes = value;
                this.RaisePropertyChanged("SaveDes");
            }
        }

        /// <summary>
        /// The destinations shown in the drop-down, either SaveDes itself or a filtered copy.
        /// </summary>
        private List<Destination> _desList;

        public List<Destination> DesList
        {
            get { return _desList; }
            set
            {
                _desList = value;
                this.RaisePropertyChanged("DesList");
            }
        }

        /// <summary>
        /// Set to true by SelectDes after each filter, so that the drop-down shows the matches
        /// while the user types.
        /// </summary>
        private bool _isDropDownOpen;

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }

        /// <summary>
        /// Order and pre-order log rows, reloaded by Log each time the log tab is selected.
        /// </summary>
        private DataTable _dataLog;

        public DataTable DataLog
        {
            get { return _dataLog; }
            set
            {
                _dataLog = value;
                this.RaisePropertyChanged("DataLog");
            }
        }

        /// <summary>
        /// The order's base fee as stored, or as last confirmed in the fee window. Each fee has
        /// four copies: this value, which GetParam sends; Old*, priced by the server in LoadFee;
        /// Compute*, the working value the fee window edits; and Save*, the snapshot ReBilling
        /// takes and CancelFee may restore.
        /// </summary>
        private decimal? _baseFee;

        public decimal? BaseFee
        {
            get
            {
                return _baseFee;
            }
            set
            {
                _baseFee = value;
                this.RaisePropertyChanged("BaseFee");
            }
        }

        /// <summary>
        /// The server-priced base fee from the last successful LoadFee. ReBilling copies it into
        /// ComputeBaseFee.
        /// </summary>
        private decimal? _oldBaseFee;

        public decimal? OldBaseFee
        {
            get
            {
                return _oldBaseFee;
            }
            set
            {
                _oldBaseFee = value;
                this.RaisePropertyChanged("OldBaseFee");
            }
        }
        /// <summary>
        /// ComputeBaseFee as it was just before ReBilling replaced it. CancelFee can restore it.
        /// </summary>
        private decimal? _saveBaseFee;

        public decimal? SaveBaseFee
        {
            get
            {
                return _saveBaseFee;
            }
            set
            {
                _saveBaseFee = value;
                this.RaisePropertyChanged("SaveBaseFee");
            }
        }

        /// <summary>
        /// The order's fuel fee, read as 0 when the column is DB null. Confirm overwrites it from
        /// ComputeFuelFee.
        /// </summary>
        private decimal? _fuelFee;

        public decimal? FuelFee
        {
            get
            {
                return _fuelFee;
            }
            set
            {
                _fuelFee = value;
                this.RaisePropertyChanged("FuelFee");
            }
        }

        private decimal? _oldFuelFee;

        public decimal? OldFuelFee
        {
            get
            {
                return _oldFuelFee;
            }
            set
            {
                _oldFuelFee = value;
                this.RaisePropertyChanged("OldFuelFee");
            }
        }

        private decimal? _saveFuelFee;

        public decimal? SaveFuelFee
        {
            get
            {
                return _saveFuelFee;
            }
            set
            {
                _saveFuelFee = value;
                this.RaisePropertyChanged("SaveFuelFee");
            }
        }

        /// <summary>
        /// The order's customs fee. It follows the same load, price, edit and confirm cycle as the
        /// base fee.
        /// </summary>
        private decimal? _customsFee;

        public decimal? CustomsFee
        {
            get
            {
                return _customsFee;
            }
            set
            {
                _customsFee = value;
                this.RaisePropertyChanged("CustomsFee");
            }
        }

        private decimal? _oldCustomsFee;

        public decimal? OldCustomsFee
        {
            get
            {
                return _oldCustomsFee;
            }
            set
            {
                _oldCustomsFee = value;
                this.RaisePropertyChanged("OldCustomsFee");
            }
        }

        private decimal? _saveCustomsFee;

        public decimal? SaveCustomsFee
        {
            get
            {
                return _saveCustomsFee;
            }
            set
            {
                _saveCustomsFee = value;
                this.RaisePropertyChanged("SaveCustomsFee");
            }
        }

        /// <summary>
        /// The order's pick-up fee. A DB null loads as 0, so it never makes FeeChange's sum null at
        /// load time.
        /// </summary>
        private decimal? _pickFee;

        public decimal? PickFee
        {
            get
            {
                return _pickFee;
            }
            set
            {
                _pickFee = value;
                this.RaisePropertyChanged("PickFee");
            }
        }

        private decimal? _oldPickFee;

        public decimal? OldPickFee
        {
            get
            {
                return _oldPickFee;
            }
            set
            {
                _oldPickFee = value;
                this.RaisePropertyChanged("OldPickFee");
            }
        }

        private decimal? _SavePickFee;

        public decimal? SavePickFee
        {
            get
            {
                return _SavePickFee;
            }
            set
            {
                _SavePickFee = value;
                this.RaisePropertyChanged("SavePickFee");
            }
        }

        /// <summary>
        /// The order's shipping fee, sent by GetParam as shipFee.
        /// </summary>
        private decimal? _shipFee;

        public decimal? ShipFee
        {
            get
            {
                return _shipFee;
            }
            set
            {
                _shipFee = value;
                this.RaisePropertyChanged("ShipFee");
            }
        }

        private decimal? _oldShipFee;

        public decimal? OldShipFee
        {
            get
            {
                return _oldShipFee;
            }
            set
            {
                _oldShipFee = value;
                this.RaisePropertyChanged("OldShipFee");
            }
        }

        private decimal? _saveShipFee;

        public decimal? SaveShipFee
        {
            get
            {
                return _saveShipFee;
            }
            set
            {
                _saveShipFee = value;
                this.RaisePropertyChanged("SaveShipFee");
            }
        }

        /// <summary>
        /// The order's tariff fee. It is one of the twelve parts that FeeChange and LoadFee add up.
        /// </summary>
        private decimal? _tariffFee;

        public decimal? TariffFee
        {
            get
            {
                return _tariffFee;
            }
            set
            {
                _tariffFee = value;
                this.RaisePropertyChanged("TariffFee");
            }
        }

        private decimal? _oldTariffFee;

        public decimal? OldTariffFee
        {
            get
            {
                return _oldTariffFee;
            }
            set
            {
                _oldTariffFee = value;
                this.RaisePropertyChanged("OldTariffFee");
            }
        }

        private decimal? _saveTariffFee;

        public decimal? SaveTariffFee
        {
            get
            {
                return _saveTariffFee;
            }
            set
            {
                _saveTariffFee = value;
                this.RaisePropertyChanged("SaveTariffFee");
            }
        }

        /// <summary>
        /// The order's non-standard fee, loaded from NON_STANDARD_FEE with a 0 fallback.
        /// </summary>
        private decimal? _nonStandardFee;

        public decimal? NonStandardFee
        {
            get { return _nonStandardFee; }
            set
            {
                _nonStandardFee = value;
                this.RaisePropertyChanged("NonStandardFee");
            }
        }

        private decimal? _oldNonStandardFee;

        public decimal? OldNonStandardFee
        {
            get { return _oldNonStandardFee; }
            set
            {
                _oldNonStandardFee = value;
                this.RaisePropertyChanged("OldNonStandardFee");
            }
        }

        private decimal? _saveNonStandardFee;

        public decimal? SaveNonStandardFee
        {
            get { return _saveNonStandardFee; }
            set
            {
                _saveNonStandardFee = value;
                this.RaisePropertyChanged("SaveNonStandardFee");
            }
        }

        /// <summary>
        /// The order's packing fee. Confirm replaces it with ComputePackFee.
        /// </summary>
        private decimal? _packFee;

        public decimal? PackFee
        {
            get
            {
                return _packFee;
            }
            set
            {
                _packFee = value;
                this.RaisePropertyChanged("PackFee");
            }
        }

        private decimal? _oldPackFee;

        public decimal? OldPackFee
        {
            get
            {
                return _oldPackFee;
            }
            set
            {
                _oldPackFee = value;
                this.RaisePropertyChanged("OldPackFee");
            }
        }

        private decimal? _savePackFee;

        public decimal? SavePackFee
        {
            get
            {
                return _savePackFee;
            }
            set
            {
                _savePackFee = value;
                this.RaisePropertyChanged("SavePackFee");
            }
        }

        /// <summary>
        /// The order's check fee. Its Old, Save and Compute copies below follow the same pattern.
        /// </summary>
        private decimal? _checkFee;

        public decimal? CheckFee
        {
            get
            {
                return _checkFee;
            }
            set
            {
                _checkFee = value;
                this.RaisePropertyChanged("CheckFee");
            }
        }

        private decimal? _oldCheckFee;

        public decimal? OldCheckFee
        {
            get
            {
                return _oldCheckFee;
            }
            set
            {
                _oldCheckFee = value;
                this.RaisePropertyChanged("OldCheckFee");
            }
        }

        private decimal? _saveCheckFee;

        public decimal? SaveCheckFee
        {
            get
            {
                return _saveCheckFee;
            }
            set
            {
                _saveCheckFee = value;
                this.RaisePropertyChanged("SaveCheckFee");
            }
        }

        /// <summary>
        /// The order's remote-area fee, one of the twelve summed parts.
        /// </summary>
        private decimal? _remoteFee;

        public decimal? RemoteFee
        {
            get
            {
                return _remoteFee;
            }
            set
            {
                _remoteFee = value;
                this.RaisePropertyChanged("RemoteFee");
            }
        }

        private decimal? _oldRemoteFee;

        public decimal? OldRemoteFee
        {
            get
            {
                return _oldRemoteFee;
            }
            set
            {
                _oldRemoteFee = value;
                this.RaisePropertyChanged("OldRemoteFee");
            }
        }

        private decimal? _saveRemoteFee;

        public decimal? SaveRemoteFee
        {
            get
            {
                return _saveRemoteFee;
            }
            set
            {
                _saveRemoteFee = value;
                this.RaisePropertyChanged("SaveRemoteFee");
            }
        }

        /// <summary>
        /// The order's other fee, one of the twelve summed parts.
        /// </summary>
        private decimal? _otherFee;

        public decimal? OtherFee
        {
            get
            {
                return _otherFee;
            }
            set
            {
                _otherFee = value;
                this.RaisePropertyChanged("OtherFee");
            }
        }

        private decimal? _oldOtherFee;

        public decimal? OldOtherFee
        {
            get
            {
                return _oldOtherFee;
            }
            set
            {
                _oldOtherFee = value;
                this.RaisePropertyChanged("OldOtherFee");
            }
        }

        private decimal? _saveOtherFee;

        public decimal? SaveOtherFee
        {
            get
            {
                return _saveOtherFee;
            }
            set
            {
                _saveOtherFee = value;
                this.RaisePropertyChanged("SaveOtherFee");
            }
        }

        /// <summary>
        /// The order's insurance fee, one of the twelve summed parts.
        /// </summary>
        private decimal? _insuranceFee;

        public decimal? InsuranceFee
        {
            get
            {
                return _insuranceFee;
            }
            set
            {
                _insuranceFee = value;
                this.RaisePropertyChanged("InsuranceFee");
            }
        }

        private decimal? _oldInsuranceFee;

        public decimal? OldInsuranceFee
        {
            get
            {
                return _oldInsuranceFee;
            }
            set
            {
                _oldInsuranceFee = value;
                this.RaisePropertyChanged("OldInsuranceFee");
            }
        }

        private decimal? _saveInsuranceFee;

        public decimal? SaveInsuranceFee
        {
            get
            {
                return _saveInsuranceFee;
            }
            set
            {
                _saveInsuranceFee = value;
                this.RaisePropertyChanged("SaveInsuranceFee");
            }
        }

        /// <summary>
        /// The order's discount, rounded to three places at load. It is sent on save, but it is
        /// left out of every total computed in this class.
        /// </summary>
        private decimal? _discount;

        public decimal? Discount
        {
            get
            {
                return _discount;
            }
            set
            {
                _discount = value;
                this.RaisePropertyChanged("Discount");
            }
        }

        /// <summary>
        /// The discount the server returned in the last successful LoadFee. ReBilling puts it into
        /// ComputeDiscount.
        /// </summary>
        private decimal? _oldDiscount;

        public decimal? OldDiscount
        {
            get
            {
                return _oldDiscount;
            }
            set
            {
                _oldDiscount = value;
                this.RaisePropertyChanged("OldDiscount");
            }
        }

        private decimal? _saveDiscount;

        public decimal? SaveDiscount
        {
            get
            {
                return _saveDiscount;
            }
            set
            {
                _saveDiscount = value;
                this.RaisePropertyChanged("SaveDiscount");
            }
        }

        /// <summary>
        /// The order's base fee memo. It travels with the fees through LoadFee, ReBilling and
        /// Confirm.
        /// </summary>
        private string _baseFeeMemo;

        public string BaseFeeMemo
        {
            get
            {
                return _baseFeeMemo;
            }
            set
            {
                _baseFeeMemo = value;
                this.RaisePropertyChanged("BaseFeeMemo");
            }
        }

        private string _oldBaseFeeMemo;

        public string OldBaseFeeMemo
        {
            get
            {
                return _oldBaseFeeMemo;
            }
            set
            {
                _oldBaseFeeMemo = value;
                this.RaisePropertyChanged("OldBaseFeeMemo");
            }
        }

        /// <summary>
        /// The selected express model code. GetParam stops with a prompt when it is null, AddPiece
        /// when it is null or empty, and SelectedChange only acts when it is non-empty.
        /// </summary>
        private string _expressModeCode;

        public string ExpressModeCode
        {
            get { return _expressModeCode; }
            set
            {
                _expressModeCode = value;
                this.RaisePropertyChanged("ExpressModeCode");
            }
        }

        /// <summary>
        /// A comma-separated list of tracking network names. Query sets it from the express model,
        /// and SelectNetwork adds to it.
        /// </summary>
        private string _trackingNetwork;

        public string TrackingNetwork
        {
            get { return _trackingNetwork; }
            set
            {
                _trackingNetwork = value;
                this.RaisePropertyChanged("TrackingNetwork");
            }
        }

        /// <summary>
        /// The waybill number used as the lookup key when Id is null. Query ignores it whenever Id
        /// has a value.
        /// </summary>
        private String num;

        public String Num
        {
            get { return num; }
            set
            {
                num = value;
                this.RaisePropertyChanged("Num");
            }
        }

        /// <summary>
        /// The loaded waybill number. Print, PrintOrder and Send all use it, and GetParam sends it
        /// as waybillNum.
        /// </summary>
        private string _waybillNumber;

        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }

        /// <summary>
        /// The Num of the piece row being edited. Null or 0 puts AddPiece on its add path, and any
        /// other value on its edit path. SelectChange sets it, and AddPiece and DeletePiece reset
        /// it to 0.
        /// </summary>
        private int? _pieceNum;

        public int? PieceNum
        {
            get { return _pieceNum; }
            set
            {
                _pieceNum = value;
                this.RaisePropertyChanged("PieceNum");
            }
        }

        /// <summary>
        /// Starts false, and no method here changes it.
        /// </summary>
        private bool _isShowV;

        public bool IsShowV
        {
            get { return _isShowV; }
            set
            {
                _isShowV = value;
                this.RaisePropertyChanged("IsShowV");
            }
        }

        /// <summary>
        /// Visibility text set by the constructor.
        /// </summary>
        private string _isShowC;

        public string IsShowC
        {
            get { return _isShowC; }
            set
            {
                _isShowC = value;
                this.RaisePropertyChanged("IsShowC");
            }
        }

        /// <summary>
        /// Toggled by Sender. It starts false through the field's default.
        /// </summary>
        private bool _isShowS;

        public bool IsShowS
        {
            get { return _isShowS; }
            set
            {
                _isShowS = value;
                this.RaisePropertyChanged("IsShowS");
            }
        }

        /// <summary>
        /// The order id that Query, Log, Goods, OrderPieces, Track and LoadPicture all filter on.
        /// It must be set before Query for an order to load by id.
        /// </summary>
        private int? _id;

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// The client to load account figures for. It must be set before Query, which then
        /// overwrites it with the client query's CLIENTID.
        /// </summary>
        private int? _clientId;

        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        private string _clientName;

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// The merged order and client row from Query, keyed by upper-case column name. GetParam,
        /// AddPiece and Send read fields from it that no property holds.
        /// </summary>
        private Dictionary<string, object> _dic;

        public Dictionary<string, object> Dic
        {
            get { return _dic; }
            set
            {
                _dic = value;
                this.RaisePropertyChanged("Dic");
            }
        }

        /// <summary>
        /// The order's weighed pieces plus the added text column Num. It stays null until the
        /// pieces tab is first selected.
        /// </summary>
        private DataTable _dataPiece;

        public DataTable DataPiece
        {
            get { return _dataPiece; }
            set
            {
                _dataPiece = value;
                this.RaisePropertyChanged("DataPiece");
            }
        }

        /// <summary>
        /// The order's cargo lines. They stay null until the goods tab is first selected, and
        /// GetParam sends a cargo list only once they are loaded.
        /// </summary>
        private DataTable _data;

        public DataTable Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Tracking items with the day-gap column computed in Track, reloaded on each selection of
        /// the tracking tab.
        /// </summary>
        private DataTable _dataTrack;

        public DataTable DataTrack
        {
            get { return _dataTrack; }
            set
            {
                _dataTrack = value;
                this.RaisePropertyChanged("DataTrack");
            }
        }

        /// <summary>
        /// The selected row view in the pieces grid. SelectChange reads it.
        /// </summary>
        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
                // Editable is raised with Row, so bindings re-evaluate it whenever the selected
                // row changes.
                this.RaisePropertyChanged("Editable");
            }
        }

        /// <summary>
        /// The order volume. Query sets it from VOLUME, then replaces it with Length × Width ×
        /// Height when all three are present. SaveVolum recomputes it the same way.
        /// </summary>
        private decimal? _volume;

        public decimal? Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                this.RaisePropertyChanged("Volume");
            }
        }

        /// <summary>
        /// The pre-order size as "L*W*H" text. Query sets it only when at least one pre-order
        /// dimension is positive.
        /// </summary>
        private string _preSize;

        public string PreSize
        {
            get { return _preSize; }
            set
            {
                _preSize = value;
                this.RaisePropertyChanged("PreSize");
            }
        }

        /// <summary>
        /// The volumetric method. Query first sets it from the express model, then from the order's
        /// own VOLUMETRIC_WEIGHT_MODE, or 0 when that key holds null.
        /// </summary>
        private decimal? _volumetricMethod;

        public decimal? VolumetricMethod
        {
            get
            {
                return _volumetricMethod;
            }
            set
            {
                _volumetricMethod = value;
                this.RaisePropertyChanged("VolumetricMethod");
            }
        }
        /// <summary>
        /// The order's volumetric ratio. It starts at 0 and Query fills it from
        /// VOLUMETRIC_WEIGHT_RATIO, but GetParam sends the express model's ratio instead.
        /// </summary>
        private decimal? _volumetricRatio;

        public decimal? VolumetricRatio
        {
            get
            {
                return _volumetricRatio;
            }
            set
            {
                _volumetricRatio = value;
                this.RaisePropertyChanged("VolumetricRatio");
            }
        }
        /// <summary>
        /// The order's volumetric type. It starts at 0, and GetParam sends the express model's
        /// value, not this one.
        /// </summary>
        private decimal? _volumetricType;

        public decimal? VolumetricType
        {
            get
            {
                return _volumetricType;
            }
            set
            {
                _volumetricType = value;
                this.RaisePropertyChanged("VolumetricType");
            }
        }

        /// <summary>
        /// The order's volumetric weight, 0 when the DB value is null. Confirm replaces it with
        /// ComputeVolumetricWeight.
        /// </summary>
        private decimal? _volumetricWeight;

        public decimal? VolumetricWeight
        {
            get { return _volumetricWeight; }
            set
            {
                _volumetricWeight = value;
                this.RaisePropertyChanged("VolumetricWeight");
            }
        }

        /// <summary>
        /// The volumetric weight returned by the last successful price call.
        /// </summary>
        private decimal? _oldVolumetricWeight;

        public decimal? OldVolumetricWeight
        {
            get { return _oldVolumetricWeight; }
            set
            {
                _oldVolumetricWeight = value;
                this.RaisePropertyChanged("OldVolumetricWeight");
            }
        }

        private decimal? _oldVolumetricMethod;

        public decimal? OldVolumetricMethod
        {
            get { return _oldVolumetricMethod; }
            set
            {
                _oldVolumetricMethod = value;
                this.RaisePropertyChanged("OldVolumetricMethod");
            }
        }

        /// <summary>
        /// The working volumetric method in the fee window. LoadFee seeds it from VolumetricMethod.
        /// </summary>
        private decimal? _computeVolumetricMethod;

        public decimal? ComputeVolumetricMethod
        {
            get
            {
                return _computeVolumetricMethod;
            }
            set
            {
                _computeVolumetricMethod = value;
                this.RaisePropertyChanged("ComputeVolumetricMethod");
            }
        }

        private decimal? _saveVolumetricMethod;

        public decimal? SaveVolumetricMethod
        {
            get
            {
                return _saveVolumetricMethod;
            }
            set
            {
                _saveVolumetricMethod = value;
                this.RaisePropertyChanged("SaveVolumetricMethod");
            }
        }

        private decimal? _saveVolumetricWeight;

        public decimal? SaveVolumetricWeight
        {
            get
            {
                return _saveVolumetricWeight;
            }
            set
            {
                _saveVolumetricWeight = value;
                this.RaisePropertyChanged("SaveVolumetricWeight");
            }
        }

        /// <summary>
        /// The working volumetric weight. Query and LoadFee both seed it from the order value.
        /// </summary>
        private decimal? _computeVolumetricWeight;

        public decimal? ComputeVolumetricWeight
        {
            get
            {
                return _computeVolumetricWeight;
            }
            set
            {
                _computeVolumetricWeight = value;
                this.RaisePropertyChanged("ComputeVolumetricWeight");
            }
        }

        /// <summary>
        /// The order's chargeable weight, 0 when the DB value is null. AddPiece also writes it into
        /// each piece row's WEIGHT.
        /// </summary>
        private decimal? _weight;

        public decimal? Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                this.RaisePropertyChanged("Weight");
            }
        }

        /// <summary>
        /// ComputeWeight as ReBilling found it, kept for CancelFee.
        /// </summary>
        private decimal? _saveWeight;

        public decimal? SaveWeight
        {
            get
            {
                return _saveWeight;
            }
            set
            {
                _saveWeight = value;
                this.RaisePropertyChanged("SaveWeight");
            }
        }

        private decimal? _oldWeight;

        public decimal? OldWeight
        {
            get { return _oldWeight; }
            set
            {
                _oldWeight = value;
                this.RaisePropertyChanged("OldWeight");
            }
        }

        /// <summary>
        /// The working weight in the fee window. Confirm copies it back to Weight.
        /// </summary>
        private decimal? _computeWeight;

        public decimal? ComputeWeight
        {
            get { return _computeWeight; }
            set
            {
                _computeWeight = value;
                this.RaisePropertyChanged("ComputeWeight");
            }
        }

        /// <summary>
        /// The order total from TOTAL_AMOUNT, with no 0 fallback, so it can be null. GetParam sends
        /// it as totalAmount.
        /// </summary>
        private decimal? _totalFee;

        public decimal? TotalFee
        {
            get
            {
                return _totalFee;
            }
            set
            {
                _totalFee = value;
                this.RaisePropertyChanged("TotalFee");
            }
        }

        private decimal? _computeBaseFee;

        public decimal? ComputeBaseFee
        {
            get
            {
                return _computeBaseFee;
            }
            set
            {
                _computeBaseFee = value;
                this.RaisePropertyChanged("ComputeBaseFee");
            }
        }

        private decimal? _computeCheckFee;

        public decimal? ComputeCheckFee
        {
            get
            {
                return _computeCheckFee;
            }
            set
            {
                _computeCheckFee = value;
                this.RaisePropertyChanged("ComputeCheckFee");
            }
        }

        private decimal? _computeDiscount;

        public decimal? ComputeDiscount
        {
            get
            {
                return _computeDiscount;
            }
            set
            {
                _computeDiscount = value;
                this.RaisePropertyChanged("ComputeDiscount");
            }
        }

        private decimal? _computeCustomsFee;

        public decimal? ComputeCustomsFee
        {
            get
            {
                return _computeCustomsFee;
            }
            set
            {
                _computeCustomsFee = value;
                this.RaisePropertyChanged("ComputeCustomsFee");
            }
        }

        private decimal? _computeFuelFee;

        public decimal? ComputeFuelFee
        {
            get
            {
                return _computeFuelFee;
            }
            set
            {
                _computeFuelFee = value;
                this.RaisePropertyChanged("ComputeFuelFee");
            }
        }

        private decimal? _computeInsuranceFee;

        public decimal? ComputeInsuranceFee
        {
            get
            {
                return _computeInsuranceFee;
            }
            set
            {
                _computeInsuranceFee = value;
                this.RaisePropertyChanged("ComputeInsuranceFee");
            }
        }

        private decimal? _computeOtherFee;

        public decimal? ComputeOtherFee
        {
            get
            {
                return _computeOtherFee;
            }
            set
            {
                _computeOtherFee = value;
                this.RaisePropertyChanged("ComputeOtherFee");
            }
        }

        private decimal? _computePackFee;

        public decimal? ComputePackFee
        {
            get
            {
                return _computePackFee;
            }
            set
            {
                _computePackFee = value;
                this.RaisePropertyChanged("ComputePackFee");
            }
        }

        private decimal? _computePickFee;

        public decimal? ComputePickFee
        {
            get
            {
                return _computePickFee;
            }
            set
            {
                _computePickFee = value;
                this.RaisePropertyChanged("ComputePickFee");
            }
        }

        private decimal? _computeRemoteFee;

        public decimal? ComputeRemoteFee
        {
            get
            {
                return _computeRemoteFee;
            }
            set
            {
                _computeRemoteFee = value;
                this.RaisePropertyChanged("ComputeRemoteFee");
            }
        }

        private decimal? _computeTariffFee;

        public decimal? ComputeTariffFee
        {
            get
            {
                return _computeTariffFee;
            }
            set
            {
                _computeTariffFee = value;
                this.RaisePropertyChanged("ComputeTariffFee");
            }
        }

        private decimal? _computeNonStandardFee;

        public decimal? ComputeNonStandardFee
        {
            get
            {
                return _computeNonStandardFee;
            }
            set
            {
                _computeNonStandardFee = value;
                this.RaisePropertyChanged("ComputeNonStandardFee");
            }
        }

        private decimal? _computeShipFee;

        public decimal? ComputeShipFee
        {
            get
            {
                return _computeShipFee;
            }
            set
            {
                _computeShipFee = value;
                this.RaisePropertyChanged("ComputeShipFee");
            }
        }

        private string _computeBaseFeeMemo;

        public string ComputeBaseFeeMemo
        {
            get
            {
                return _computeBaseFeeMemo;
            }
            set
            {
                _computeBaseFeeMemo = value;
                this.RaisePropertyChanged("ComputeBaseFeeMemo");
            }
        }

        /// <summary>
        /// The working total. FeeChange recomputes it from the twelve Compute* parts, and LoadFee
        /// resets it to TotalFee.
        /// </summary>
        private decimal? _computeTotalFee;

        public decimal? ComputeTotalFee
        {
            get
            {
                return _computeTotalFee;
            }
            set
            {
                _computeTotalFee = value;
                this.RaisePropertyChanged("ComputeTotalFee");
            }
        }

        /// <summary>
        /// The sum of the twelve server-priced Old* parts, computed in LoadFee.
        /// </summary>
        private decimal? _oldTotalFee;


        public decimal? OldTotalFee
        {
            get
            {
                return _oldTotalFee;
            }
            set
            {
                _oldTotalFee = value;
                this.RaisePropertyChanged("OldTotalFee");
            }
        }

        /// <summary>
        /// The working total as ReBilling saved it. CancelFee restores the snapshot only when this
        /// is above 0.
        /// </summary>
        private decimal? _saveTotalFee;


        public decimal? SaveTotalFee
        {
            get
            {
                return _saveTotalFee;
            }
            set
            {
                _saveTotalFee = value;
                this.RaisePropertyChanged("SaveTotalFee");
            }
        }

        private String _saveBaseFeeMemo;

        public String SaveBaseFeeMemo
        {
            get
            {
                return _saveBaseFeeMemo;
            }
            set
            {
                _saveBaseFeeMemo = value;
                this.RaisePropertyChanged("SaveBaseFeeMemo");
            }
        }

        private string _address;

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                this.RaisePropertyChanged("Address");
            }
        }

        /// <summary>
        /// The client's credit limit. The value comes only from the client query, because the order
        /// query has no CREDIT_LIMIT column.
        /// </summary>
        private decimal? _creditLimit;

        public decimal? CreditLimit
        {
            get { return _creditLimit; }
            set
            {
                _creditLimit = value;
                this.RaisePropertyChanged("CreditLimit");
            }
        }

        private decimal? _balance;

        public decimal? Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                this.RaisePropertyChanged("Balance");
            }
        }

        private decimal? _unsettledBalance;

        public decimal? UnsettledBalance
        {
            get { return _unsettledBalance; }
            set
            {
                _unsettledBalance = value;
                this.RaisePropertyChanged("UnsettledBalance");
            }
        }

        /// <summary>
        /// The scale weight of the whole order, 0 when the DB value is null.
        /// </summary>
        private decimal? _scaleWeight;

        public decimal? ScaleWeight
        {
            get { return _scaleWeight; }
            set
            {
                _scaleWeight = value;
                this.RaisePropertyChanged("ScaleWeight");
            }
        }

        /// <summary>
        /// The weight from the pre-order row (PRE_WEIGHT), 0 when it is null.
        /// </summary>
        private decimal? _preScaleWeight;

        public decimal? PreScaleWeight
        {
            get { return _preScaleWeight; }
            set
            {
                _preScaleWeight = value;
                this.RaisePropertyChanged("PreScaleWeight");
            }
        }

        /// <summary>
        /// The pre-order length, with PreWidth and PreHeight below. Together they build PreSize.
        /// </summary>
        private decimal? _preLength;

        public decimal? PreLength
        {
            get
            {
                return _preLength;
            }
            set
            {
                _preLength = value;
                this.RaisePropertyChanged("PreLength");
            }
        }

        private decimal? _preWidth;

        public decimal? PreWidth
        {
            get
            {
                return _preWidth;
            }
            set
            {
                _preWidth = value;
                this.RaisePropertyChanged("PreWidth");
            }
        }

        private decimal? _preHeight;

        public decimal? PreHeight
        {
            get
            {
                return _preHeight;
            }
            set
            {
                _preHeight = value;
                this.RaisePropertyChanged("PreHeight");
            }
        }

        /// <summary>
        /// Integer order dimensions. They set Volume in Query and SaveVolum and are sent to the
        /// server as decimals.
        /// </summary>
        private int? _length;

        public int? Length
        {
            get { return _length; }
            set
            {
                _length = value;
                this.RaisePropertyChanged("Length");
            }
        }

        private int? _width;

        public int? Width
        {
            get { return _width; }
            set
            {
                _width = value;
                this.RaisePropertyChanged("Width");
            }
        }

        private int? _height;

        public int? Height
        {
            get { return _height; }
            set
            {
                _height = value;
                this.RaisePropertyChanged("Height");
            }
        }

        /// <summary>
        /// The creation date of the pre-order row joined to this order, not the order's own
        /// creation date.
        /// </summary>
        private DateTime? _orderDate;

        public DateTime? OrderDate
        {
            get { return _orderDate; }
            set
            {
                _orderDate = value;
                this.RaisePropertyChanged("OrderDate");
            }
        }

        /// <summary>
        /// The order row's own creation date.
        /// </summary>
        private DateTime? _creatDate;

        public DateTime? CreatDate
        {
            get { return _creatDate; }
            set
            {
                _creatDate = value;
                this.RaisePropertyChanged("CreatDate");
            }
        }

        /// <summary>
        /// The out date of the main waybill this order's waybill number belongs to. It is null when
        /// the order is on no main waybill.
        /// </summary>
        private DateTime? _outDate;

        public DateTime? OutDate
        {
            get { return _outDate; }
            set
            {
                _outDate = value;
                this.RaisePropertyChanged("OutDate");
            }
        }

        /// <summary>
        /// The order's sign date, sent back unchanged by GetParam unless edited.
        /// </summary>
        private DateTime? _signDate;

        public DateTime? SignDate
        {
            get { return _signDate; }
            set
            {
                _signDate = value;
                this.RaisePropertyChanged("SignDate");
            }
        }

        /// <summary>
        /// The scanned weight for the piece being added or edited. AddPiece refuses to go on while
        /// it is 0 or null.
        /// </summary>
        private decimal? _weighing;

        public decimal? Weighing
        {
            get { return _weighing; }
            set
            {
                _weighing = value;
                this.RaisePropertyChanged("Weighing");
            }
        }

        /// <summary>
        /// Piece editor dimensions. AddPiece writes them to the row as 0 when they are null, and
        /// resets them to 0 afterwards.
        /// </summary>
        private int? _lengthP;

        public int? LengthP
        {
            get { return _lengthP; }
            set
            {
                _lengthP = value;
                this.RaisePropertyChanged("LengthP");
            }
        }

        private int? _widthP;

        public int? WidthP
        {
            get { return _widthP; }
            set
            {
                _widthP = value;
                this.RaisePropertyChanged("WidthP");
            }
        }

        private int? _heightP;

        public int? HeightP
        {
            get { return _heightP; }
            set
            {
                _heightP = value;
                this.RaisePropertyChanged("HeightP");
            }
        }

        /// <summary>
        /// The selected piece row's volumetric weight, copied in by SelectChange.
        /// </summary>
        private decimal? _volumetricWeightP;

        public decimal? VolumetricWeightP
        {
            get { return _volumetricWeightP; }
            set
            {
                _volumetricWeightP = value;
                this.RaisePropertyChanged("VolumetricWeightP");
            }
        }

        /// <summary>
        /// The selected piece row's weight, copied in by SelectChange.
        /// </summary>
        private decimal? _weightP;

        public decimal? WeightP
        {
            get { return _weightP; }
            set
            {
                _weightP = value;
                this.RaisePropertyChanged("WeightP");
            }
        }

        /// <summary>
        /// The destination text. SelectDes filters the drop-down from it, AddPiece requires it, and
        /// GetParam sends it.
        /// </summary>
        private string _des;

        public string Des
        {
            get { return _des; }
            set
            {
                _des = value;
                this.RaisePropertyChanged(nameof(Des));
            }
        }

        /// <summary>
        /// The cargo type code, read from CARGO_TYPE. AddPiece refuses to go on while it is null.
        /// </summary>
        private int? _cargType;
        public int? CargType
        {
            get
            {
                return _cargType;
            }
            set
            {
                _cargType = value;
                this.RaisePropertyChanged("CargType");
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public OrderEditingViewModel()
        {
            // Initial values are written to the backing fields, so no change notification fires
            // while the window is still being built.
            _feeVisi = "Visible";

            _isLoadingImage = false;

            _isDropDownOpen = false;

            // IsShowV and IsShowC start hidden.
            _isShowV = false;
            _isShowC = "Collapsed";
            // Ratio and type start at 0, so they are never null before Query runs.
            _volumetricRatio = 0M;
            _volumetricType = 0M;

            // 判断下订单操作权限
            if (Id.HasValue)
            {
                IsShowC = "Visibility";
            }
            else
            {
                IsShowC = "Collapsed";
            }
            // W_Order shows all order controls. Otherwise Q_ChangeOrder alone shows only the
            // change controls.
            this.IsDisplayM = UserPermition.HasPermition("W_Order");
            if (this.IsDisplayM)
            {
                this.OrderAuth = "Visible";
                this.ChangeOrderAuth = "Visible";
            }
            else
            {
                // Without W_Order, Q_ChangeOrder alone decides whether the change controls show.
                // The full order controls stay collapsed either way.
                if (UserPermition.HasPermition("Q_ChangeOrder"))
                {
                    this.ChangeOrderAuth = "Visible";
                }
                else
                {
                    this.ChangeOrderAuth = "Collapsed";
                }
                this.OrderAuth = "Collapsed";
            }

            // 注册事件
            this.TextBoxGotFocusCommand = new DelegateCommand<TextBox>(GotFocus);

            //初始化下拉列表数据
            DataOrderStatus = new EnumProvider().OrderStatus;
            // A new provider builds each list. After the first empty-text filter, the Data list
            // property refers to the same list object as the Save list.
            SaveOrderStatus = new EnumProvider().OrderStatus;
            //初始化下拉列表数据
            DataServiceProvider = new DynamicDataProvider(true).ServiceProvider;
            // Providers, service types and lines come from separate provider instances, so the
            // displayed list and the saved list start as distinct objects.
            DataServiceType = new DynamicDataProvider(true).ServiceType;
            SaveServiceType = new DynamicDataProvider(true).ServiceType;
            DataLine = new DynamicDataProvider(true).ExpressModel;
            SaveLine = new DynamicDataProvider(true).ExpressModel;

            // Wired to Query. The caller sets Id or Num, and ClientId, before running this.
            QueryCommand = new DelegateCommand(Query);
            // The destination lists use the parameterless provider, unlike the lists above.
            SaveDes = new DynamicDataProvider().Destination;
            DesList = new DynamicDataProvider().Destination;
            SelectDesCommand = new DelegateCommand(SelectDes);

            // The commands typed with Window take the window as their CommandParameter. Their
            // methods then close it or set its DialogResult.
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            CloseSenderCommand = new DelegateCommand(Sender);
            AddPieceCommand = new DelegateCommand(AddPiece);
            DeletePieceCommand = new DelegateCommand(DeletePiece);
            SelectCommand = new DelegateCommand(SelectChange);
            SelectNetworkCommand = new DelegateCommand(SelectNetwork);
            CargoTypeChangeCommand = new DelegateCommand(CarTypeChange);
            TextChangeCommand = new DelegateCommand(FeeChange);
            FeeDetailCommand = new DelegateCommand(FeeDetail);
            PrintCommand = new DelegateCommand(Print);
            PrintTransNumCommand = new DelegateCommand(PrintTransNum);
            PrintOrderCommand = new DelegateCommand(PrintOrder);
            SendCommand = new DelegateCommand(Send);
            SelectedChangeCommand = new DelegateCommand(SelectedChange);
            SelectedChangeServiceTypeCommand = new DelegateCommand(SelectedChangeServiceType);
            ReBillingCommand = new DelegateCommand(ReBilling);
            CancelFeeCommand = new DelegateCommand<Window>(CancelFee);

            CancelVolumCommand = new DelegateCommand<Window>(CancelVolum);
            SaveVolumCommand = new DelegateCommand<Window>(SaveVolum);

            ImageAddCommand = new DelegateCommand(ImageAdd);
            ImageDeleteCommand = new DelegateCommand(ImageDelete);
            ConfirmCommand = new DelegateCommand<Window>(Confirm);
            // The three string commands receive the combo text on each change. Each one filters
            // its display list from the saved list.
            SelectLineCommand = new DelegateCommand<string>(SelectLine);
            SelectServiceTypeCommand = new DelegateCommand<string>(SelectServiceType);
            SelectOrderStatusCommand = new DelegateCommand<string>(SelectOrderStatus);
        }

        /// <summary>
        /// 选中TabContriol
        /// </summary>
        /// <param name="item"></param>
        private void SelectTabControl(String item)
        {
            // Tab headers are compared with localized texts, so each tab's data loads only when
            // that tab is selected. Goods and pieces load once, so unsaved edits are kept.
            if (item == Core.Proxy.Language.Get("Lang.Log"))
            {
                Log();//获取日志信息
            }
            if (item == Core.Proxy.Language.Get("Lang.GoodsInfo") && Data == null)
            {
                Goods();//获取物品信息
            }
            if (item == Core.Proxy.Language.Get("Lang.MoreThanOneTicket") && DataPiece == null)
            {
                OrderPieces();//获取多件件记录信息
            }
            // Logs and tracking are queried again on every selection, while goods and pieces are
            // not, because editing happens only in the latter two.
            if (item == Core.Proxy.Language.Get("Lang.TrackContent"))
            {
                Track();//获取轨迹信息
            }

        }

        /// <summary>
        /// 根据订单状态的enName查询
        /// </summary>
        /// <param name="name"></param>
        private void SelectOrderStatus(String name)
        {
            // Any exception from the filter is shown in a message box, not passed on to the
            // command. That includes a null argument or an entry whose Name is null.
            try
            {
                // An empty filter restores the full list. Otherwise names are matched by
                // case-sensitive substring.
                if (string.IsNullOrEmpty(name.ToString()))
                {
                    DataOrderStatus = SaveOrderStatus;
                }
                else
                {
                    // Filtering always starts from the full saved list, so deleting characters
                    // widens the result again. For example, "Del" then "De" matches more.
                    DataOrderStatus = SaveOrderStatus.Where(p => p.Name.Contains(name)).ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 根据服务类型的enName查询
        /// </summary>
        /// <param name="name"></param>
        private void SelectServiceType(String name)
        {
            // Same pattern as the order status filter, applied to service types.
            try
            {
                if (string.IsNullOrEmpty(name.ToString()))
                {
                    DataServiceType = SaveServiceType;
                }
                else
                {
                    // Rebuilt from the full list on every call. Contains uses ordinal comparison,
                    // so "air" does not match "Air".
                    DataServiceType = SaveServiceType.Where(p => p.Name.Contains(name)).ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 根据运输线路的enName查询
        /// </summary>
        /// <param name="text"></param>
        private void SelectLine(String text)
        {
            // Same pattern again, for express models (lines).
            try
            {
                if (string.IsNullOrEmpty(text.ToString()))
                {
                    DataLine = SaveLine;
                }
                else
                {
                    // A new list is assigned, not the old one changed, so the combo box receives a
                    // change notification.
                    DataLine = SaveLine.Where(p => p.Name.Contains(text)).ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 切换称重行
        /// </summary>
        public void SelectChange()
        {
            // Without a selected row nothing is copied, and the editor keeps its values.
            if (this.Row != null)
            {
                // This copies the selected piece row into the *P editing fields. PieceNum set here
                // puts AddPiece on its edit path.
                PieceNum = Converter.Convert<int>(this.Row["Num"]);
                // Each grid column is read by its upper-case name as OrderPieces selected it.
                this.Weighing = Converter.Convert<decimal?>(this.Row["SCALE_WEIGHT"]);
                this.LengthP = Converter.Convert<int?>(this.Row["LENGTH"]);
                this.WidthP = Converter.Convert<int?>(this.Row["WIDTH"]);
                this.HeightP = Converter.Convert<int?>(this.Row["HEIGHT"]);
                this.VolumetricWeightP = Converter.Convert<decimal?>(this.Row["VOLUMETRIC_WEIGHT"]);
                this.WeightP = Converter.Convert<decimal?>(this.Row["WEIGHT"]);
            }
        }

        /// <summary>
        /// 选择跟踪网络
        /// </summary>
        public void SelectNetwork()
        {
            // The dialog is modal. ShowDialog returns true only when the dialog set a true
            // DialogResult.
            TrackNetworkSelectWindow window = new TrackNetworkSelectWindow();
            var result = window.ShowDialog();
            if (result == true)
            {
                // A chosen network is appended with a comma. For example, "A" plus "B" gives
                // "A,B". An empty value is replaced instead.
                if (TrackingNetwork != "")
                {
                    // The chosen network is read from the dialog's DataContext, cast to its view
                    // model.
                    TrackingNetwork = TrackingNetwork + "," + (window.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;
                }
                else
                {
                    TrackingNetwork = (window.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;
                }
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Any failure in either query or in the property mapping ends in one text window
            // showing the message. Properties already assigned keep their new values.
            try
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                Dictionary<string, object> dic1 = new Dictionary<string, object>();
                Dictionary<string, object> dic2 = new Dictionary<string, object>();
                // The filter text goes after "where 1 = 1" in the order query. It holds either a
                // parameterised id, a parameterised waybill number, or a clause that matches
                // nothing.
                string waylineWeight = "";
                var paras = new List<object>();

                //根据订单ID
                if (this.Id != null)
                {
                    // Id takes precedence over Num. When both are set, only the order id is used.
                    waylineWeight += string.Format(@"and o.id=? ");
                    // The "?" placeholders are bound in the order the values sit in paras.
                    paras.Add(Id);
                }
                //根据运单号
                else if (!string.IsNullOrEmpty(this.Num))
                {
                    waylineWeight += string.Format(@"and o.waybill_num=?");
                    paras.Add(Num);
                }
                //该查询查不出来数据
                else
                {
                    // With neither Id nor Num, "o.id=null" matches nothing, so the order query
                    // returns no row.
                    waylineWeight += "and o.id=null";
                }

                // ============================查询订单信息===================================
                String sql = string.Format(@"
                                                    select o.id,
                                                           o.pieces,
                                                           o.scale_weight,
                                                           o.weight,
                                                           o.volume,
                                                           o.length,
                                                           o.width,
                                                           o.height,
                                                           o.volumetric_weight,
                                                           o.total_amount,
                                                           o.base_fee,
                                                           o.fuel_fee,
                                                           o.customs_fee,
                                                           o.pick_fee,
                                                           o.ship_fee,
                                                           o.pack_fee,
                                                           o.check_fee,
                                                           o.remote_fee,
                                                           o.other_fee,
                                                           o.insurance_fee,
                                                           o.tariff_fee,
                                                           o.non_standard_fee,
                                                           o.discount,
                                                           o.base_fee_memo,
                                                           c.settlement_mode,
                                                           o.express_model_code,
                                                           o.cargo_type,
                                                           s.service_provider_id,
                                                           o.service_type_id,
                                                           o.des,
                                                           o.waybill_num,
                                                           o.transfer_num,
                                                           o.refer_num,
                                                           o.customs_num,
                                                           o.status,
                                                           o.receiver_name,
                                                           o.receiver_phone,
                                                           o.receiver_id_number,
                                                           o.receiver_sms,
                                                           o.receiver_tax_number,
                                                           o.receiver_email,
                                                           o.receiver_unit,
                                                           o.receiver_addr,
                                                           o.receiver_country,
                                                           o.receiver_province,
                                                           o.receiver_city,
                                                           o.receiver_postcode,
                                                           o.client_id,
                                                           o.sender_name,
                                                           o.sender_addr,
                                                           o.sender_city,
                                                           o.sender_province,
                                                           o.sender_country,
                                                           o.sender_postcode,
                                                           o.sender_phone,
                                                           o.sender_sms,
                                                           o.sender_email,
                                                           o.sender_unit,
                                                           o.check_in_site,
                                                           c.name sender,
                                                           c.service_user_name,
                                                           o.memo,
                                                           o.memo1,
                                                           o.memo2,
                                                           o.memo3,
                                                           o.memo4,
                                                           o.memo5,
                                                           o.manager_name,
                                                           o.tracking_network,
                                                           o.create_date,
                                                           --o.out_date,
                                                           o.sign_date,
                                                           o.source,
                                                           o.oper_memo,
                                                           o.volumetric_weight_mode,
                                                           o.volumetric_weight_ratio,
                                                           o.volumetric_weight_type,
                                                           op.create_date order_date,
                                                           e.volumetric_rule,
                                                           e.volumetric_method,
                                                           e.service_type_id e_service_type_id,
                                                           e.tracking_network e_tracking_network,
                                                           p.weight pre_weight,
                                                           p.volume pre_volume,
                                                           p.length pre_length,
                                                           p.width pre_width,
                                                           p.height pre_height,
                                                           oa.DESCRIPTION,
                                                           i.reason,
                                                           ch.memo check_memo,
                                                           mm.mwb_num,
                                                           mm.main_waybill_status,
                                                           mm.package_num,
                                                           mm.out_date,
                                                           mm.create_user main_create_user,
                                                           mm.create_date main_create_date,
                                                           mm.modify_user main_modify_user,
                                                           mm.modify_date main_modify_date,
                                                             mm.operatorUser,
                                                           mm.bagWeightTime
                                              from t_order o left join t_order_pre op on o.id=op.order_id
                                                            left join (select m.mwb_num,
                                                                     decode( m.status,0,'删除',1,'新建',2,'完成') main_waybill_status,
                                                                   mi.package_num,
                                                                   m.create_user,
                                                                   m.create_date,
                                                                   m.modify_user,
                                                                   m.modify_date,
                                                                   mi.waybill_num,
                                                                   mi.create_user as operatorUser,
                                                                   mi.create_date as bagWeightTime,
                                                                    m.out_date
                                                              from t_main_waybill m, t_main_waybill_item mi
                                                             where m.id = mi.mwb_id) mm on o.waybill_num=mm.waybill_num
                                                left join(select t.id service_type_id, s.id service_provider_id
                                                  from t_service_type t
                                                  left join t_service_provider s
                                                    on s.id = t.service_provider_id
                                                ) s on o.service_type_id=s.service_type_id
                                              left join (select t.weight,
                                                                t.length,
                                                                t.width,
                                                                t.height,
                                                                t.volume,
                                                                t.order_id
                                                           from T_ORDER_PRE t) p
                                                on o.id = p.order_id
                                                      left join t_client c
                                                        on o.client_id = c.id
                                                      left join t_express_model e
                                                        on o.express_model_code = e.code
                                                      left join (SELECT oc.waybill_num,
                                    listagg(oc.description, ',') within group(order by oc.waybill_num) description
                               FROM t_order_abnormal oc
                              group by oc.waybill_num) oa
                                                        on o.waybill_num = oa.waybill_num
                                                      left join t_order_intercept i
                                                        on o.waybill_num = i.waybill_num
                                                      left join t_order_check ch
                                                        on o.waybill_num = ch.waybill_num     
                                                     where 1 = 1
                                                     {0}",
                                     waylineWeight);

                // ============================查询客户信息===================================
                String sqlWeight = "";
                // The client query has its own parameter list, because its placeholder is bound to
                // ClientId, not to the order key.
                var paras1 = new List<object> { };
                // The client filter uses the ClientId set before Query runs. With no ClientId,
                // "c.id=null" is never true in SQL, so the client query returns no row and the
                // client figures come only from whatever the order row supplies.
                if (ClientId == null)
                {
                    sqlWeight += string.Format(@"and c.id=null");
                }
                else
                {
                    sqlWeight += string.Format(@"and c.id=? ");
                    paras1.Add(ClientId);
                }
                // total_arrears is open bill items plus unbilled order totals minus the cached
                // account amount, floored at zero. For example, 100 + 50 - 30 gives 120, and 20 +
                // 10 - 50 gives 0. remaining_amount is the credit limit minus unbilled order
                // totals only.
                String sqlCustomer = string.Format(@"
                                                                            select *
                                  from (select c. id as clientid,
                                               c.address,
                                               c. name as clientname,
                                               c.status,
                                               c. type,
                                               c.settlement_mode,
                                               c.create_date,
                                               c.credit_limit,
                                               c.manager_name,
                                               c.settler_name,
                                               p.pay_account,
                                               nvl(ca.amount, 0) Customer_Balance,
                                               ca.update_date,
                                               nvl(bi.bill_amount, 0) bill_amount,
                                               nvl(ob.total_amount, 0) client_total_amount,
                                               nvl(c.credit_limit, 0) - nvl(ob.total_amount, 0) remaining_amount,
                                               nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) total_arrears_Two,
                                               (case
                                                 when nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) -
                                                      nvl(ca.amount, 0) < 0 then
                                                  0
                                                 else
                                                  nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) -
                                                  nvl(ca.amount, 0)
                                               end) total_arrears
                                          from t_client c
        
                                         inner join t_client_payment p
                                            on c.id = p.client_id
                                           and p.bill_type is null
                                          left join t_cache_amount ca
                                            on p.pay_account = ca.pay_account
                                          left join (select nvl(sum(i.amount), 0) bill_amount, t.client_id
                                                      from t_client_bill t, t_client_bill_item i
                                                     where t.id = i.bill_id
                                                       and t.payment_status <> 1
                                                       and t.status <> 0
                                                     group by t.client_id) bi
                                            on bi.client_id = c. id
                                          left join (select sum(o.total_amount) total_amount, o.client_id
                                                      from t_order o
                                                     where not exists
                                                     (select 1
                                                              from t_client_bill b, t_client_bill_item i
                                                             where b.id = i.bill_id
                                                               and i.waybill_num = o.waybill_num
                                                               and b.status <> 0)
                                                     group by o.client_id) ob
                                            on ob.client_id = c. id
                                         where 1 = 1 {0}
                                         order by c.create_date desc)
                                 where rownum <= 5000
                                ", sqlWeight);

                // The order query uses left joins for the pre-order, main-waybill, service-type,
                // client, express-model, abnormal, intercept and check tables. An order with none
                // of those related rows still returns its own columns, with nulls for the rest.
                // Abnormal descriptions are joined into one comma-separated string per waybill.
                dic = DataRequest.QueryDictionary(sql, paras.ToArray(), true);

                // The client query inner-joins t_client_payment with a null bill_type. A client
                // without such a payment row returns nothing, even when ClientId is set.
                dic2 = DataRequest.QueryDictionary(sqlCustomer, paras1.ToArray(), true);

                // The merge order matters: the order query's columns take precedence over the
                // client query's columns of the same name. CLIENTID, CLIENTNAME, ADDRESS,
                // BILL_AMOUNT and CLIENT_TOTAL_AMOUNT come only from the client query.
                this.Dic = MergeDictionary(dic, dic2);

                // Values are read by upper-case column name from the merged dictionary. A key that
                // neither query returned throws, and that ends Query.
                Des = Converter.Convert<string>(Dic["DES"]);
                CargType = Converter.Convert<int?>(Dic["CARGO_TYPE"]);
                WaybillNumber = Converter.Convert<string>(Dic["WAYBILL_NUM"]);
                TransferNum = Converter.Convert<string>(Dic["TRANSFER_NUM"]);
                OrderDate = Converter.Convert<DateTime?>(Dic["ORDER_DATE"]);
                CreatDate = Converter.Convert<DateTime?>(Dic["CREATE_DATE"]);
                OutDate = Converter.Convert<DateTime?>(Dic["OUT_DATE"]);
                // SignDate and OutDate are shown and sent back by GetParam. OutDate here is the
                // main waybill's out date, not the order's.
                SignDate = Converter.Convert<DateTime?>(Dic["SIGN_DATE"]);
                VolumetricMethod = Converter.Convert<decimal?>(Dic["VOLUMETRIC_METHOD"]);
                VolumetricRule = Converter.Convert<string>(Dic["VOLUMETRIC_RULE"]);
                // ClientId is overwritten from the client query result, so a missing client row
                // can change it here.
                ClientId = Converter.Convert<int?>(Dic["CLIENTID"]);
                // A DB null is DBNull, not null, so it takes the ToString branch, and DBNull's
                // ToString gives an empty string.
                ClientName = Dic["CLIENTNAME"] == null ? "" : Dic["CLIENTNAME"].ToString();
                Address = Dic["ADDRESS"] == null ? "" : Dic["ADDRESS"].ToString();
                // BILL_AMOUNT and CLIENT_TOTAL_AMOUNT come from nvl expressions, so they are 0
                // rather than null when a client row exists.
                BillAmount = Converter.Convert<decimal?>(Dic["BILL_AMOUNT"]);
                TotalAmount = Converter.Convert<decimal?>(Dic["CLIENT_TOTAL_AMOUNT"]);
                CreditLimit = Converter.Convert<decimal?>(Dic["CREDIT_LIMIT"]);
                // The stored VOLUME is set first, so the value survives when any dimension is
                // missing.
                Volume = Converter.Convert<decimal?>(Dic["VOLUME"]);
                // A DB null volumetric weight or weight is shown and computed as 0, not left
                // empty.
                VolumetricWeight = Dic["VOLUMETRIC_WEIGHT"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["VOLUMETRIC_WEIGHT"]) : 0M;
                ComputeVolumetricWeight = Dic["VOLUMETRIC_WEIGHT"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["VOLUMETRIC_WEIGHT"]) : 0M;
                Weight = Dic["WEIGHT"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["WEIGHT"]) : 0M;
                ComputeWeight = Dic["WEIGHT"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["WEIGHT"]) : 0M;
                // Integer dimensions feed the volume product below, so a fractional DB value
                // arrives here already as an int.
                Length = Converter.Convert<int?>(Dic["LENGTH"]);
                Width = Converter.Convert<int?>(Dic["WIDTH"]);
                Height = Converter.Convert<int?>(Dic["HEIGHT"]);
                int? i, j;
                // Volume is recomputed from the integer dimensions only when all three are
                // present. For example, 30 × 20 × 10 gives 6000. Otherwise the stored VOLUME from
                // the order row stays in place.
                if (Length != null && Width != null)
                {
                    // Nullable int multiplication gives null when either side is null. The two
                    // steps keep that null through to p.
                    i = Length * Width;
                }
                else
                {
                    i = null;
                }
                if (i != null && Height != null)
                {
                    j = i * Height;
                }
                else
                {
                    j = null;
                }
                decimal? p = Converter.Convert<decimal?>(j);
                if (p != null)
                {
                    this.Volume = Math.Round(Converter.Convert<decimal>(p), 3);
                }
                // A missing scale weight shows as 0, not blank.
                this.ScaleWeight = Dic["SCALE_WEIGHT"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["SCALE_WEIGHT"]) : 0M;
                this.PreLength = Converter.Convert<decimal?>(Dic["PRE_LENGTH"]);
                this.PreWidth = Converter.Convert<decimal?>(Dic["PRE_WIDTH"]);
                this.PreHeight = Converter.Convert<decimal?>(Dic["PRE_HEIGHT"]);
                // PreSize is set only when at least one pre-order dimension is positive. For
                // example, 30, 20 and 10 give "30*20*10". Otherwise it keeps its earlier value.
                if (Converter.Convert<decimal?>(PreLength) > 0 || Converter.Convert<decimal?>(PreWidth) > 0 || Converter.Convert<decimal?>(PreHeight) > 0)
                {
                    this.PreSize = string.Format("{0}*{1}*{2}", Converter.Convert<decimal?>(PreLength), Converter.Convert<decimal?>(PreWidth), Converter.Convert<decimal?>(PreHeight));
                }
                this.PreScaleWeight = Dic["PRE_WEIGHT"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["PRE_WEIGHT"]) : 0M;

                // The tracking network comes from the express model (E_TRACKING_NETWORK), not from
                // the order's own tracking_network column.
                this.TrackingNetwork = Dic["E_TRACKING_NETWORK"] == null ? "" : Dic["E_TRACKING_NETWORK"].ToString();

                // Every fee falls back to 0 on a DB null, so FeeChange's sum of freshly loaded
                // Compute* values is never null.
                this.BaseFee = Dic["BASE_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["BASE_FEE"]) : 0M;
                this.CustomsFee = Dic["CUSTOMS_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["CUSTOMS_FEE"]) : 0M;
                this.FuelFee = Dic["FUEL_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["FUEL_FEE"]) : 0M;
                this.PickFee = Dic["PICK_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["PICK_FEE"]) : 0M;
                this.ShipFee = Dic["SHIP_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["SHIP_FEE"]) : 0M;
                this.PackFee = Dic["PACK_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["PACK_FEE"]) : 0M;
                this.CheckFee = Dic["CHECK_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["CHECK_FEE"]) : 0M;
                this.RemoteFee = Dic["REMOTE_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["REMOTE_FEE"]) : 0M;
                this.InsuranceFee = Dic["INSURANCE_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["INSURANCE_FEE"]) : 0M;
                this.OtherFee = Dic["OTHER_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["OTHER_FEE"]) : 0M;
                this.TariffFee = Dic["TARIFF_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["TARIFF_FEE"]) : 0M;
                this.NonStandardFee = Dic["NON_STANDARD_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["NON_STANDARD_FEE"]) : 0M;
                // Math.Round with three places rounds a midpoint to even. For example, 0.1235
                // becomes 0.124 and 0.1245 becomes 0.124.
                decimal? discount = Dic["DISCOUNT"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["DISCOUNT"]) : 0M;
                // The cast is to a non-nullable decimal. discount already has the 0 fallback for
                // DB nulls.
                this.Discount = Math.Round((decimal)discount, 3);
                // The total keeps its stored value and is not recomputed from the fees. It can
                // differ from their sum, for example when a discount was applied on the server.
                this.TotalFee = Converter.Convert<decimal?>(Dic["TOTAL_AMOUNT"]);

                this.BaseFeeMemo = Converter.Convert<string>(Dic["BASE_FEE_MEMO"]);

                // The Compute* copies start equal to the stored fees, so the fee window opens with
                // the saved values until LoadFee runs.
                this.ComputeBaseFee = Dic["BASE_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["BASE_FEE"]) : 0M;
                this.ComputeCustomsFee = Dic["CUSTOMS_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["CUSTOMS_FEE"]) : 0M;
                this.ComputeFuelFee = Dic["FUEL_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["FUEL_FEE"]) : 0M;
                this.ComputePickFee = Dic["PICK_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["PICK_FEE"]) : 0M;
                this.ComputeShipFee = Dic["SHIP_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["SHIP_FEE"]) : 0M;
                this.ComputePackFee = Dic["PACK_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["PACK_FEE"]) : 0M;
                this.ComputeCheckFee = Dic["CHECK_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["CHECK_FEE"]) : 0M;
                this.ComputeRemoteFee = Dic["REMOTE_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["REMOTE_FEE"]) : 0M;
                this.ComputeInsuranceFee = Dic["INSURANCE_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["INSURANCE_FEE"]) : 0M;
                this.ComputeOtherFee = Dic["OTHER_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["OTHER_FEE"]) : 0M;
                this.ComputeTariffFee = Dic["TARIFF_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["TARIFF_FEE"]) : 0M;
                this.ComputeNonStandardFee = Dic["NON_STANDARD_FEE"] != DBNull.Value ? Converter.Convert<decimal?>(Dic["NON_STANDARD_FEE"]) : 0M;
                // The working discount starts as the same rounded value as Discount.
                this.ComputeDiscount = Math.Round((decimal)discount, 3);
                this.ComputeTotalFee = Converter.Convert<decimal?>(Dic["TOTAL_AMOUNT"]);
                // The working memo starts as the stored memo, so the fee window shows it before
                // LoadFee runs.
                this.ComputeBaseFeeMemo = Converter.Convert<string>(Dic["BASE_FEE_MEMO"]);

                // A DB null code becomes an empty string through DBNull.ToString.
                ExpressModeCode = Dic["EXPRESS_MODEL_CODE"] == null ? "" : Dic["EXPRESS_MODEL_CODE"].ToString();

                // The provider comes from the order's own service type through the nested join,
                // while ServiceTypeId below comes from the express model. The two may differ.
                this.ServiceProviderId = Converter.Convert<int?>(Dic["SERVICE_PROVIDER_ID"]);
                // ServiceTypeId is taken from the express model's service type, not from the
                // order's own service_type_id.
                this.ServiceTypeId = Converter.Convert<int?>(Dic["E_SERVICE_TYPE_ID"]);
                // These order-level volumetric settings replace the express model's
                // VOLUMETRIC_METHOD read a few lines above.
                if (Dic["VOLUMETRIC_WEIGHT_MODE"] == null)
                {
                    this.VolumetricMethod = 0M;
                }
                else
                {
                    this.VolumetricMethod = Converter.Convert<decimal?>(Dic["VOLUMETRIC_WEIGHT_MODE"]);
                }
                // Ratio and type are compared with C# null. A DBNull value goes through Converter
                // instead.
                if (Dic["VOLUMETRIC_WEIGHT_RATIO"] == null)
                {
                    this.VolumetricRatio = 0M;
                }
                else
                {
                    this.VolumetricRatio = Converter.Convert<decimal?>(Dic["VOLUMETRIC_WEIGHT_RATIO"]);
                }
                if (Dic["VOLUMETRIC_WEIGHT_TYPE"] == null)
                {
                    this.VolumetricType = 0M;
                }
                else
                {
                    this.VolumetricType = Converter.Convert<decimal?>(Dic["VOLUMETRIC_WEIGHT_TYPE"]);
                }
                // Pictures load asynchronously after the order fields are set, because LoadPicture
                // needs Id.
                LoadPicture();
            }
            catch (Exception e)
            {
                // Errors are shown in a modal text window instead of a message box, so long SQL or
                // server messages stay readable.
                TextWindow window = new TextWindow();
                window.Text = e.Message;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// 获取日志信息
        /// </summary>
        private void Log()
        {
            // The log rows for the order and its pre-order are listed together. modify_date sorts
            // across both sources.
            var paras = new List<object>() { };
            // Both order logs and pre-order logs are listed, newest first. Id fills both
            // placeholders.
            String wsql = string.Format(@"select *
                                                      from (select *
                                                              from t_log l
                                                             where l.ref_id =?
                                                               and l.source = 'order'
                                                            union all
                                                            select *
                                                              from t_log l
                                                             where l.ref_id =
                                                                   (select p.id from t_order_pre p where p.order_id =?)
                                                               and l.source = 'orderPre') s
                                                     order by s.modify_date desc");
            paras.Add(Id);
            paras.Add(Id);
            // Each call replaces DataLog with a fresh table, so the grid rebinds to the current
            // log.
            DataLog = DataRequest.Query(wsql, paras.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
        }

        /// <summary>
        /// 商品信息
        /// </summary>
        private void Goods()
        {
            // The tail is the where clause added to the fixed cargo select.
            String tail = "";
            var paras = new List<object>();
            //根据订单ID
            if (Id == null)
            {
                // Without an Id, "t.order_id=null" matches no row. Data becomes an empty table
                // rather than staying null, so AddLine can still add rows.
                tail += "where t.order_id=null";
            }
            else
            {
                tail += string.Format("where t.order_id= ? ");
                paras.Add(Id);
            }
            String sql = string.Format(@"
                                                    select t.id,
                                                           t.order_id,
                                                           t.name,
                                                           t.alias,
                                                           t.hs_code,
                                                           t.sku,
                                                           t.declare_value,
                                                           t.weight,
                                                           t.quantity,
                                                           t.url,
                                                           t.create_user,
                                                           t.create_date,
                                                           t.modify_user,
                                                           t.modify_date,
                                                           t.status,
                                                           t.memo,
                                                           t.unit,
                                                           t.attribute
                                                      from T_ORDER_CARGO t {0}", tail);
            // Once Data is non-null, SelectTabControl stops reloading it, and GetParam starts
            // sending a cargo list.
            Data = DataRequest.Query(sql, paras.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
        }

        /// <summary>
        /// 多件件记录
        /// </summary>
        private void OrderPieces()
        {
            // Same tail pattern as Goods, against t_order_pieces.
            String tail = "";
            var paras = new List<object>();
            //根据订单ID
            if (Id == null)
            {
                tail += "where t.order_id=null";
            }
            else
            {
                tail += string.Format("where t.order_id= ? ");
                paras.Add(Id);
            }
            String sql = string.Format(@"
                                                select t.order_id,
                                                        t.length,
                                                        t.width,
                                                        t.height,
                                                        t.weight,
                                                        t.volumetric_weight,
                                                        t.scale_weight,
                                                        t.volumetric_weight_description,
                                                        t.memo
                                                    from t_order_pieces t {0}", tail);
            // Assigning DataPiece raises its change, and the Num column is added to this same
            // table right after.
            DataPiece = DataRequest.Query(sql, paras.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
            // Num is a display-only, one-based column added after loading. For example, three rows
            // get 1, 2 and 3. AddPiece uses it to locate rows.
            DataPiece.Columns.Add("Num");
            if (DataPiece.Rows.Count > 0 && DataPiece.Rows != null)
            {
                // Adding a column by name alone gives it the string type, so i + 1 is stored as
                // text such as "1". AddPiece reads it back with int.Parse.
                for (int i = 0; i < DataPiece.Rows.Count; i++)
                {
                    DataPiece.Rows[i]["Num"] = i + 1;
                }
            }
        }

        /// <summary>
        /// 轨迹
        /// </summary>
        private void Track()
        {
            // day is the whole number of days since the previous tracking item; the first item
            // shows 0.
            String sql = string.Format(@"
                                                   select nvl(trunc(tmp.time - atime), 0) day, tmp.*
                                                        from (select lag(i.time, 1, null) over(order by i.time, id) as atime,
                                                                     i.*
                                                                from t_tracking_item i
                                                               where order_id = {0}
                                                               order by i.time) tmp", Id);

            // Oracle date subtraction yields days with a fraction, and trunc drops the fraction.
            // For example, a gap of 1 day 23 hours shows 1, and nvl turns the first item's null
            // gap into 0.
            DataTrack = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
        }

        /// <summary>
        /// 目的地查询
        /// </summary>
        private void SelectDes()
        {
            try
            {
                // Empty or whitespace input restores the full destination list.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    DesList = SaveDes;
                    return;
                }
                // The characters are checked one by one. Input such as "北A" therefore ends on a
                // non-Chinese character and uses the code filter.
                char[] a = this.Des.ToCharArray();
                for (int i = 0; i < a.Length; i++)
                {
                    // Characters in 0x4E00–0x9FBB filter destinations by name; any other character
                    // filters by upper-cased, trimmed code. Each character overwrites the previous
                    // result, so the last character decides which filter applies.
                    if (a[i] >= 0x4e00 && a[i] <= 0x9fbb)
                    {
                        // The name filter uses Des exactly as typed, so extra spaces stay part of
                        // the search text.
                        DesList = SaveDes.Where(p => p.Name.Contains(Des)).ToList();
                    }
                    else
                    {
                        // The code filter upper-cases and trims the input, so "us " matches a code
                        // containing "US". Entries with no code are skipped.
                        DesList = SaveDes.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                    }
                    IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void update(Window win)
        {
            try
            {
                // Nothing is saved unless the user picks OK. Cancel returns with no message.
                MessageBoxResult result = MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveConfirm"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    // GetParam shows its own prompt before returning null, so nothing more is
                    // shown here.
                    OrderUpdateParam param = GetParam();
                    if (param == null)
                    {
                        return;
                    }
                    // The JSON carries the field names of OrderUpdateParam as declared.
                    var json = JsonConvert.SerializeObject(param);//得到需要保存或修改的信息
                    // The save request allows up to five minutes: 5 × 60 × 1000 ms.
                    Result<int?> res = DataRequest.Post<int?>("/order/update", json, 5 * 60 * 1000);//调用接口
                    // Success is decided only by the Status text "success". Any other status shows
                    // the server's message after the failure text.
                    if (res.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));

                        // Setting DialogResult closes the dialog and reports success to whoever
                        // opened it.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + res.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from serialization, the request or the window are shown instead of
                // reaching the command.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 文本框获取焦点
        /// </summary>
        public void GotFocus(TextBox txt)
        {
            // Selecting all text on focus lets a new value overwrite the old one when typed.
            txt.SelectAll();
        }

        /// <summary>
        /// 获取保存参数
        /// </summary>
        public OrderUpdateParam GetParam()
        {
            // Builds the save and price payload from the bound properties and from Dic. It must
            // run after Query, because Dic is indexed without checks.
            OrderUpdateParam param = new OrderUpdateParam();

            Dictionary<string, object> dicpara = new Dictionary<string, object>();
            //判断是否选择运单类型
            if (ExpressModeCode != null)
            {
                var paras = new List<object>() { };
                // The volumetric ratio, type and method that are saved always come from the
                // express model's current settings, not from the values shown on screen.
                String wsql = string.Format(@"
                                                    select 
                                                    t.volumetric_method, 
                                                    t.volumetric_ratio,
                                                    t.volumetric_type
                                                    from t_express_model t where t.code = ? ");
                paras.Add(ExpressModeCode);
                // The express model's current volumetric settings are read anew on every call.
                dicpara = DataRequest.QueryDictionary(wsql, paras.ToArray(), true);
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.ChooseExpressCode"));
                // A null return tells update to stop and makes LoadFee post "null". The prompt has
                // already been shown.
                return null;
            }

            //获取基本信息
            param.id = Converter.Convert<int?>(Id);
            param.clientId = this.ClientId;
            param.expressModelCode = ExpressModeCode;
            param.cargoType = Converter.Convert<int?>(CargType);
            param.serviceProviderId = ServiceProviderId;

            //体积相关
            param.length = Converter.Convert<decimal?>(this.Length);
            param.width = Converter.Convert<decimal?>(this.Width);
            param.height = Converter.Convert<decimal?>(this.Height);
            param.volume = Converter.Convert<decimal?>(Volume);

            //重量相关
            param.scaleWeight = Converter.Convert<decimal?>(ScaleWeight);
            // The weights sent are the order-level properties, which Confirm may have replaced
            // from the fee window.
            param.volumetricWeight = Converter.Convert<decimal?>(VolumetricWeight);
            param.weight = Converter.Convert<decimal?>(Weight);

            //取运单类型的体积重量相关计算参数
            param.volumetricWeightRatio = Converter.Convert<decimal?>(dicpara["VOLUMETRIC_RATIO"]);
            param.volumetricWeightType = Converter.Convert<decimal?>(dicpara["VOLUMETRIC_TYPE"]);
            param.volumetricWeightMode = Converter.Convert<int?>(dicpara["VOLUMETRIC_METHOD"]);

            //运单计费总价
            param.totalAmount = Converter.Convert<decimal?>(TotalFee);

            //各项费用
            param.baseFee = Converter.Convert<decimal?>(BaseFee);
            param.fuelFee = Converter.Convert<decimal?>(FuelFee);
            param.customsFee = Converter.Convert<decimal?>(CustomsFee);
            param.pickFee = Converter.Convert<decimal?>(PickFee);
            param.shipFee = Converter.Convert<decimal?>(ShipFee);
            param.packFee = Converter.Convert<decimal?>(PackFee);
            param.checkFee = Converter.Convert<decimal?>(CheckFee);
            param.remoteFee = Converter.Convert<decimal?>(RemoteFee);
            param.otherFee = Converter.Convert<decimal?>(OtherFee);
            param.insuranceFee = Converter.Convert<decimal?>(InsuranceFee);
            param.tariffFee = Converter.Convert<decimal?>(TariffFee);
            param.nonStandardFee = Converter.Convert<decimal?>(NonStandardFee);

            //运单折扣
            param.discount = Converter.Convert<decimal?>(Discount);

            //获取目的地信息
            param.des = Converter.Convert<string>(Des);

            //收件人信息
            param.receiverName = Converter.Convert<string>(Dic["RECEIVER_NAME"]);
            param.receiverUnit = Converter.Convert<string>(Dic["RECEIVER_UNIT"]);
            // The receiver address is the only field checked here. A null address stops the save
            // with a prompt.
            if (Dic["RECEIVER_ADDR"] == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "收件人地址"));
                return null;
            }
            // The address reaches this point only when the Dic value is not null. A DBNull value
            // is not null and also gets here.
            param.receiverAddr = Converter.Convert<string>(Dic["RECEIVER_ADDR"]);
            param.receiverCity = Converter.Convert<string>(Dic["RECEIVER_CITY"]);
            param.receiverPostcode = Converter.Convert<string>(Dic["RECEIVER_POSTCODE"]);
            param.receiverProvince = Converter.Convert<string>(Dic["RECEIVER_PROVINCE"]);
            param.receiverCountry = Converter.Convert<string>(Dic["RECEIVER_COUNTRY"]);
            param.receiverPhone = Converter.Convert<string>(Dic["RECEIVER_PHONE"]);
            param.receiverSms = Converter.Convert<string>(Dic["RECEIVER_SMS"]);
            param.receiverEmail = Converter.Convert<string>(Dic["RECEIVER_EMAIL"]);
            param.receiverIdNumber = Converter.Convert<string>(Dic["RECEIVER_ID_NUMBER"]);
            param.receiverTaxNumber = Converter.Convert<string>(Dic["RECEIVER_TAX_NUMBER"]);

            //发件人信息
            param.senderName = Converter.Convert<string>(Dic["SENDER_NAME"]);
            param.senderUnit = Converter.Convert<string>(Dic["SENDER_UNIT"]);
            param.senderAddr = Converter.Convert<string>(Dic["SENDER_ADDR"]);
            param.senderCity = Converter.Convert<string>(Dic["SENDER_CITY"]);
            param.senderPostcode = Converter.Convert<string>(Dic["SENDER_POSTCODE"]);
            param.senderProvince = Converter.Convert<string>(Dic["SENDER_PROVINCE"]);
            param.senderCountry = Converter.Convert<string>(Dic["SENDER_COUNTRY"]);
            param.senderPhone = Converter.Convert<string>(Dic["SENDER_PHONE"]);
            param.senderSms = Converter.Convert<string>(Dic["SENDER_SMS"]);
            param.senderEmail = Converter.Convert<string>(Dic["SENDER_EMAIL"]);
            param.checkinSite = Converter.Convert<string>(Dic["CHECK_IN_SITE"]);

            //运单基本信息
            param.waybillNum = this.WaybillNumber;
            param.referNum = Converter.Convert<string>(Dic["REFER_NUM"]);
            param.transferNum = this.TransferNum;
            param.customsNum = Converter.Convert<string>(Dic["CUSTOMS_NUM"]);
            // The piece count comes from the loaded row and is never recomputed from DataPiece.
            param.pieces = Converter.Convert<int?>(Dic["PIECES"]);
            param.outDate = this.OutDate;
            param.signDate = this.SignDate;
            // The status is sent back as loaded. Nothing in this class changes it.
            param.status = Converter.Convert<int?>(Dic["STATUS"]);

            // A null source is replaced by a fixed default, so the server always receives a
            // source.
            if (Dic["SOURCE"] == null)
            {
                param.source = "SOLNEVOApp";
            }
            else
            {
                param.source = Dic["SOURCE"].ToString();
            }

            param.memo = Converter.Convert<string>(Dic["MEMO"]);
            param.memo1 = Converter.Convert<string>(Dic["MEMO1"]);
            param.memo2 = Converter.Convert<string>(Dic["MEMO2"]);
            param.memo3 = Converter.Convert<string>(Dic["MEMO3"]);
            param.memo4 = Converter.Convert<string>(Dic["MEMO4"]);
            param.memo5 = Converter.Convert<string>(Dic["MEMO5"]);
            param.checkinSite = Converter.Convert<string>(Dic["CHECK_IN_SITE"]);
            param.managerName = Converter.Convert<string>(Dic["MANAGER_NAME"]);
            // The tracking network is sent as currently edited, including anything SelectNetwork
            // appended.
            param.trackingNetwork = this.TrackingNetwork;
            param.serviceTypeId = this.ServiceTypeId;
            param.operMemo = Converter.Convert<string>(Dic["OPER_MEMO"]);

            //获取物品信息
            if (this.Data != null)
            {
                param.cargoList = new List<OrderCargoAddParam>();
                foreach (DataRow i in this.Data.Rows)
                {
                    OrderCargoAddParam a = new OrderCargoAddParam();
                    // Every cargo line and piece is stamped with this order's Id.
                    a.orderId = Converter.Convert<int>(Id);
                    a.name = Converter.Convert<string>(i["NAME"]);
                    a.alias = Converter.Convert<string>(i["ALIAS"]);
                    a.hsCode = Converter.Convert<string>(i["HS_CODE"]);
                    a.sku = Converter.Convert<string>(i["SKU"]);
                    a.declareValue = Converter.Convert<decimal?>(i["DECLARE_VALUE"]);
                    a.weight = Converter.Convert<decimal?>(i["WEIGHT"]);
                    a.quantity = Converter.Convert<int?>(i["QUANTITY"]);
                    a.url = Converter.Convert<string>(i["URL"]);
                    a.memo = Converter.Convert<string>(i["MEMO"]);
                    a.unit = Converter.Convert<string>(i["UNIT"]);
                    a.attribute = Converter.Convert<string>(i["ATTRIBUTE"]);
                    param.cargoList.Add(a);
                }
            }

            //获取多件件信息
            if (DataPiece != null)
            {
                param.orderPiecesList = new List<OrderPieces>();
                foreach (DataRow i in DataPiece.Rows)
                {
                    OrderPieces orderPieces = new OrderPieces();
                    orderPieces.orderId = Converter.Convert<Int32>(Id);
                    orderPieces.length = Converter.Convert<decimal?>(i["LENGTH"]);
                    orderPieces.width = Converter.Convert<decimal?>(i["WIDTH"]);
                    orderPieces.height = Converter.Convert<decimal?>(i["HEIGHT"]);
                    orderPieces.scaleWeight = Converter.Convert<decimal?>(i["SCALE_WEIGHT"]);
                    orderPieces.volumetricWeight = Converter.Convert<decimal?>(i["VOLUMETRIC_WEIGHT"]);
                    orderPieces.weight = Converter.Convert<decimal?>(i["WEIGHT"]);
                    // ToString on a DBNull gives an empty string, so a null description or memo is
                    // sent as "".
                    orderPieces.volumetricWeightDescription = i["VOLUMETRIC_WEIGHT_DESCRIPTION"].ToString();
                    orderPieces.memo = i["MEMO"].ToString();
                    param.orderPiecesList.Add(orderPieces);
                }
            }
            return param;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseWindown(Window win)
        {
            // The window closes with no prompt, and unsaved edits stay only in this instance.
            win.Close();
        }

        /// <summary>
        /// 新增物品信息
        /// </summary>
        public void AddLine()
        {
            // The goods table must be loaded first. The new row has every column empty.
            DataRow row = this.Data.NewRow();
            this.Data.Rows.Add(row);
            // Data is replaced with a copy, so the grid rebinds and shows the new empty row.
            this.Data = this.Data.DefaultView.ToTable();
        }

        /// <summary>
        /// 删除物品信息
        /// </summary>
        public void DeleteLine()
        {
            // The rows to remove are gathered first and removed in a second loop.
            var rowsToDelete = new List<DataRow>();
            foreach (DataRow d in this.Data.Rows)
            {
                // The selection flag is compared with the string "True", so only rows holding that
                // exact text are removed.
                if (d["IsSelected"].Equals("True"))
                {
                    rowsToDelete.Add(d);
                }
            }
            foreach (DataRow row in rowsToDelete)
            {
                // Rows are collected first and removed afterwards, because removing rows while
                // enumerating Rows would break the loop.
                this.Data.Rows.Remove(row);
            }
        }

        /// <summary>
        /// 伸缩
        /// </summary>
        public void Sender()
        {
            // This toggles the sender section open or closed.
            if (IsShowS)
            {
                IsShowS = false;
            }
            else
            {
                IsShowS = true;
            }
        }

        /// <summary>
        /// 货物类型切换
        /// </summary>
        public void CarTypeChange()
        {
            // An empty handler for the cargo type command. Any exception it raised would be shown
            // in a message box.
            try
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 计算标准费、燃油费、总费用
        /// </summary>
        public void FeeChange()
        {
            try
            {
                // The result passes through double before being rounded back to a decimal.
                double fee = 0.0;
                // Twelve fee parts are summed; the discount is not included. Because the parts are
                // decimal?, a single null part makes the whole sum null. The result is rounded to
                // three places.
                decimal? fee1 = ComputeBaseFee + ComputeCheckFee + ComputeCustomsFee + ComputeTariffFee + ComputeNonStandardFee + ComputeFuelFee + ComputeInsuranceFee + ComputeOtherFee + ComputePackFee + ComputePickFee + ComputeRemoteFee + ComputeShipFee;
                // For example, 10.1 + 5.25 sums to 15.35, which converts to double and back to
                // 15.35.
                fee = Converter.Convert<double>(fee1);
                this.ComputeTotalFee = Math.Round(Converter.Convert<decimal>(fee), 3);

            }
            catch (Exception e)
            {
                MessageBox.Show("FeeChange():" + e.Message);
            }
        }

        /// <summary>
        /// 添加称重信息
        /// </summary>
        public void AddPiece()
        {
            try
            {

                // The order's declared piece count is required before any piece row can be added
                // or edited.
                if (Dic["PIECES"] == null || Converter.Convert<int>(Dic["PIECES"]) == 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseEnterTheNumberOfPieces"));
                    return;
                }
                #region 添加的时候验证  不能超标件数 // 只验证新添加的 不验证修改的
                // The piece-count limit is checked here only for new rows, where PieceNum is null.
                // Edits to an existing row skip it.
                if (PieceNum == null)
                {
                    // For example, with PIECES = 3 and three rows loaded, adding a new row is
                    // refused.
                    if (DataPiece.Rows.Count == Converter.Convert<int>(Dic["PIECES"]))
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.ExceededPieces"));
                        return;
                    }
                }
                #endregion
                // Pieces, a scanned weight, express model, service type, destination and cargo
                // type are all required before a piece is recorded.
                if (Weighing == 0 || Weighing == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ScanWeight"));
                    return;
                }
                if (String.IsNullOrEmpty(ExpressModeCode))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ChooseExpressCode"));
                    return;
                }
                if (ServiceTypeId == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ChooseServiceType"));
                    return;
                }
                if (String.IsNullOrEmpty(Des))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ChooseDes"));
                    return;
                }
                if (CargType == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ChooseCargoType"));
                    return;
                }

                // PieceNum is 0, not null, after every add or delete, so this second check is the
                // one that enforces the limit after the first add.
                if ((PieceNum == null || PieceNum == 0) && Converter.Convert<int>(Dic["PIECES"]) == DataPiece.Rows.Count)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ExceededPieces"));
                    return;
                }

                if (PieceNum != null && PieceNum != 0)
                {

                    // Rows are matched by parsing the text Num column. A row with an empty Num
                    // would throw here.
                    var a = DataPiece.AsEnumerable().Where(i =>
                    {
                        int num = int.Parse(i["Num"].ToString());
                        return num == PieceNum;
                    });
                    if (a.Any())
                    {
                        // The row is located by its Num value, not by its position.
                        DataRow row = a.First();
                        row.BeginEdit();
                        row["Num"] = PieceNum;
                        // Null dimensions are stored as 0, so each piece row always has numbers.
                        row["LENGTH"] = LengthP == null ? 0 : LengthP;
                        row["WIDTH"] = WidthP == null ? 0 : WidthP;
                        row["HEIGHT"] = HeightP == null ? 0 : HeightP;
                        // SCALE_WEIGHT takes the scanned Weighing value, and WEIGHT takes the
                        // order-level Weight, not WeightP.
                        row["SCALE_WEIGHT"] = Weighing;
                        row["WEIGHT"] = Weight;
                        // The edited row is unchecked, so a following DeletePiece leaves it alone.
                        row["IsSelected"] = false;
                        row.EndEdit();
                    }
                }
                else
                {
                    DataRow row = DataPiece.NewRow();
                    // A number freed by DeletePiece is reused for the next new row while other
                    // rows remain. Otherwise the new row gets the count + 1.
                    if (SaveNum != null && DataPiece.Rows.Count > 0)
                    {
                        // For example, rows 1, 2 and 3 with row 2 deleted leave SaveNum = 2, so
                        // the next new row gets 2 instead of 3.
                        row["Num"] = SaveNum;
                    }
                    else
                    {
                        // For example, two remaining rows give the new row number 3.
                        row["Num"] = DataPiece.Rows.Count + 1;
                    }
                    row["LENGTH"] = LengthP == null ? 0 : LengthP;
                    row["WIDTH"] = WidthP == null ? 0 : WidthP;
                    row["HEIGHT"] = HeightP == null ? 0 : HeightP;
                    row["SCALE_WEIGHT"] = Weighing;
                    row["WEIGHT"] = Weight;
                    row["IsSelected"] = false;
                    DataPiece.Rows.Add(row);
                    // The view sort keeps a reused lower number in its place among the displayed
                    // rows.
                    DataPiece.DefaultView.Sort = "Num asc";

                    // Clearing SaveNum stops the same number from being given out twice.
                    SaveNum = null;
                }
                // The input fields are cleared and PieceNum is set to 0, so the next call takes
                // the add path, not the edit path.
                Weighing = 0;
                LengthP = 0;
                WidthP = 0;
                HeightP = 0;
                PieceNum = 0;

            }
            catch (Exception ex)
            {
                // Any exception ends the call without a prompt, and the editor fields keep their
                // values.
                string message = ex.Message;
            }
        }

        /// <summary>
        /// 删除称重信息
        /// </summary>
        public void DeletePiece()
        {
            // Checked rows are gathered first and removed afterwards, as in DeleteLine.
            var rowsToDelete = new List<DataRow>();
            foreach (DataRow d in DataPiece.Rows)
            {
                if (Convert.ToBoolean(d["IsSelected"]))
                {
                    // When several rows are selected, SaveNum keeps the Num of the last one
                    // visited.
                    SaveNum = Converter.Convert<int>(d["NUM"]);
                    rowsToDelete.Add(d);
                }
            }

            foreach (DataRow row in rowsToDelete)
            {
                DataPiece.Rows.Remove(row);
            }
            // The editor is cleared and PieceNum set to 0, so the next AddPiece adds a row rather
            // than editing one.
            Weighing = 0;
            LengthP = 0;
            WidthP = 0;
            HeightP = 0;
            PieceNum = 0;
        }

        /// <summary>
        /// 打开费用
        /// </summary>
        public void FeeDetail()
        {
            // The fee window shares this instance, so its edits change Compute* here directly.
            OrderFeeWindow window = new OrderFeeWindow();
            // LoadFee must run before ShowDialog, because ShowDialog blocks until the window
            // closes. The window binds to this same instance.
            window.DataContext = this;
            // LoadFee calls GetParam and then posts to the price endpoint. The server round trip
            // happens before the window appears.
            this.LoadFee();
            window.ShowDialog();
        }

        /// <summary>
        /// 查看图片
        /// </summary>
        public void ImageView(string source)
        {

        }

        /// <summary>
        /// 打印转单号
        /// </summary>
        private void PrintTransNum()
        {
            // An empty transfer number returns silently, with no prompt.
            if (String.IsNullOrEmpty(TransferNum))
            {
                return;
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The request body is {"source":"ORDER","transferNum":...}.
            dic.Add("source", "ORDER");//标签来源
            dic.Add("transferNum", TransferNum);//订单转单号
            var json = JsonConvert.SerializeObject(dic);
            // Label requests allow up to five minutes, the same as the save request.
            Result<string> result = DataRequest.Post<string>("/label/transferNum", json, 5 * 60 * 1000);
            if (result.Status == "success" && !String.IsNullOrEmpty(result.Data))
            {
                // The folder sits under the process's current directory, which can differ from the
                // program folder.
                string str = System.Environment.CurrentDirectory;
                string directoryPath = str + @"\DownloadTemplate";
                // The file name carries a timestamp to the second, so repeated prints usually do
                // not overwrite each other. The file opens with the default PDF handler.
                string path = directoryPath + @"\转单号-" + TransferNum + @"" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                // Spaces in the returned Base64 are turned back into '+', the form-encoding
                // substitution, before decoding.
                result.Data = result.Data.Replace(' ', '+');
                // The decoded bytes are the PDF content written below.
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(result.Data));
                var bytes = ms.ToArray();
                try
                {
                    bool exists = Directory.Exists(directoryPath);
                    if (!exists)
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    // File.Create makes an empty file and closes it. FileMode.Create then
                    // truncates it and writes the bytes.
                    FileStream fs = File.Create(path);
                    fs.Close();
                    using (FileStream fsa = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        fsa.Write(bytes, 0, bytes.Length);
                        fsa.Flush();
                        fsa.Close();
                    }
                    Process.Start(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // A failed status or empty data shows the failure text followed by the server
                // message.
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PrintFail") + result.Message);
            }
        }

        /// <summary>
        /// 打印发票
        /// </summary>
        private void Print()
        {
            try
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // The print dialog's view model is set up through DataContext before the dialog is
                // shown.
                PrintWindow window = new PrintWindow();
                (window.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (window.DataContext as PrintViewModel).Type = "INVOICE";
                // Nothing is requested unless the print dialog returns true.
                var result = window.ShowDialog();
                if (result == true)
                {
                    // Paper size and template name come from the dialog. The chosen source is
                    // read, but the invoice request always sends ORDER.
                    string size = (window.DataContext as PrintViewModel).PaperSize;
                    string source = (window.DataContext as PrintViewModel).OrderSource;
                    string labelName = (window.DataContext as PrintViewModel).LableName;

                    // The invoice body has the keys waybillNum, size, type, source and labelName.
                    dic.Add("waybillNum", WaybillNumber);//订单号
                    dic.Add("size", size);//纸张
                    dic.Add("type", "PDF");//pdf或image
                    dic.Add("source", "ORDER");//订单来源
                    dic.Add("labelName", labelName);//模版名称
                    var json = JsonConvert.SerializeObject(dic);

                    // The same five-minute limit as the other label requests.
                    Result<string> res = DataRequest.Post<string>("/label/invoice", json, 5 * 60 * 1000);
                    if (res.Status == "success" && !String.IsNullOrEmpty(res.Data))
                    {
                        string str = System.Environment.CurrentDirectory;
                        string directoryPath = str + @"\DownloadTemplate";
                        // The invoice file name includes the waybill number and a timestamp to the
                        // second.
                        string path = directoryPath + @"\发票-" + WaybillNumber + @"" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        // Spaces are turned back into '+' before the Base64 decode, as for
                        // transfer labels.
                        res.Data = res.Data.Replace(' ', '+');

                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(res.Data));

                        var bytes = ms.ToArray();
                        try
                        {
                            bool exists = Directory.Exists(directoryPath);
                            if (!exists)
                            {
                                Directory.CreateDirectory(directoryPath);
                            }
                            // The write pattern here matches the transfer label: create empty,
                            // then overwrite with the bytes.
                            FileStream fs = File.Create(path);
                            fs.Close();
                            using (FileStream fsa = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                fsa.Write(bytes, 0, bytes.Length);
                                fsa.Flush();
                                fsa.Close();
                            }
                            Process.Start(path);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        // The failure text is followed by the server message.
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.PrintFail") + res.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 打印运单
        /// </summary>
        private void PrintOrder()
        {
            try
            {
                // A waybill number is required. Without it no dialog opens.
                if (String.IsNullOrEmpty(WaybillNumber))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                    return;
                }
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Paper size, order source and template choices are all shown for the waybill
                // label.
                PrintWindow window = new PrintWindow();
                (window.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (window.DataContext as PrintViewModel).OrderVisi = "Visible";
                (window.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (window.DataContext as PrintViewModel).Type = "ORDER";
                (window.DataContext as PrintViewModel).OfficialOrder = true;//只有在企业订单页签主界面的打印有正式标签
                // The label request is posted only after the dialog returns true.
                var result = window.ShowDialog();
                if (result == true)
                {
                    string size = (window.DataContext as PrintViewModel).PaperSize;
                    string source = (window.DataContext as PrintViewModel).OrderSource;
                    string labelName = (window.DataContext as PrintViewModel).LableName;

                    dic.Add("waybillNum", WaybillNumber);//订单号
                    dic.Add("size", size);//纸张
                    dic.Add("type", "PDF");//pdf或image
                    // The label source comes from the print dialog, unlike the invoice, which
                    // always sends ORDER.
                    dic.Add("source", source);//订单或其他来源
                    dic.Add("labelName", labelName);//模版名称
                    var json = JsonConvert.SerializeObject(dic);
                    // The waybill label uses the /label endpoint, not the invoice one.
                    Result<string> res = DataRequest.Post<string>("/label", json, 5 * 60 * 1000);
                    if (res.Status == "success" && !String.IsNullOrEmpty(res.Data))
                    {
                        string str = System.Environment.CurrentDirectory;
                        string directoryPath = str + @"\DownloadTemplate";
                        // The label file name includes the waybill number and a timestamp to the
                        // second.
                        string path = directoryPath + @"\面单-" + WaybillNumber + @"" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        res.Data = res.Data.Replace(' ', '+');
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(res.Data));
                        var bytes = ms.ToArray();
                        try
                        {
                            bool exists = Directory.Exists(directoryPath);
                            if (!exists)
                            {
                                Directory.CreateDirectory(directoryPath);
                            }
                            // The same create-then-overwrite sequence as the other label
                            // downloads.
                            FileStream fs = File.Create(path);
                            fs.Close();
                            using (FileStream fsa = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                fsa.Write(bytes, 0, bytes.Length);
                                fsa.Flush();
                                fsa.Close();
                            }
                            Process.Start(path);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.PrintFail") + res.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 发送
        /// </summary>
        public void Send()
        {
            // Nothing is sent unless the user confirms.
            MessageBoxResult result = MessageBox.Show(Core.Proxy.Language.Get("Lang.SendNextConfirm"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                try
                {
                    //只有已上传或已拦截的订单才能发送
                    if (Converter.Convert<int>(Dic["STATUS"]) == 10 || Converter.Convert<int>(Dic["STATUS"]) == 12)
                    {
                        // The service type sent is the one currently on screen. The carrier's
                        // transfer number returned replaces TransferNum.
                        var param = new { waybillNum = WaybillNumber, serviceTypeId = ServiceTypeId };
                        // Both the waybill number and the service type must be present before the
                        // request is posted.
                        if (string.IsNullOrEmpty(param.waybillNum))
                        {
                            MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.ServiceType"));
                            return;
                        }
                        if (!ServiceTypeId.HasValue)
                        {
                            MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.ServiceType"));
                            return;
                        }
                        var para = JsonConvert.SerializeObject(param);
                        // The response data is a dictionary, and its transferNum entry is read on
                        // success.
                        Result<Dictionary<string, object>> res = DataRequest.Post<Dictionary<string, object>>("/orderTransfer", para, 5 * 60 * 1000);
                        if (res.Status == "success")
                        {
                            Toast.Show(Core.Proxy.Language.Get("Lang.SendCompleted"));
                            // The new transfer number replaces the shown one, and a following save
                            // sends it.
                            this.TransferNum = Converter.Convert<string>(res.Data["transferNum"]);
                        }
                        else
                        {
                            // A failed status shows the server's message after the send-failed
                            // text.
                            MessageBox.Show(Core.Proxy.Language.Get("Lang.SendFaild") + ":" + res.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.UnableSendData"));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, such as a missing STATUS key in Dic, show the run-failed text
                    // with the exception message.
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.RunFailed") + ex.Message);
                }
            }
        }
        /// <summary>
        /// 根据运单类型选择服务商和服务类型
        /// </summary>
        public void SelectedChange()
        {
            //当运单类型不为空时根据运单类型自动匹配服务商和服务类型
            if (!String.IsNullOrEmpty(ExpressModeCode))
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // The express model code is the only parameter.
                var paras = new List<object>() { ExpressModeCode };
                string hsquery = string.Format(@"select e.service_type_id, s.service_provider_id
                                          from t_express_model e left join t_service_type s
                                            on e.service_type_id = s.id
                                         where e.code=?");
                // The express model drives both the provider and the service type. A null column
                // leaves the current selection unchanged.
                dic = DataRequest.QueryDictionary(hsquery, paras.ToArray(), true);
                // A null lookup value leaves the current provider selection in place.
                if (Converter.Convert<int?>(dic["SERVICE_PROVIDER_ID"]) != null)
                {
                    ServiceProviderId = Converter.Convert<int?>(dic["SERVICE_PROVIDER_ID"]);
                }
                // The same rule applies to the service type. For example, a model with no service
                // type keeps the current ServiceTypeId.
                if (Converter.Convert<int?>(dic["SERVICE_TYPE_ID"]) != null)
                {
                    ServiceTypeId = Converter.Convert<int?>(dic["SERVICE_TYPE_ID"]);
                }
            }
        }
        /// <summary>
        /// 根据服务类型选择服务商
        /// </summary>
        public void SelectedChangeServiceType()
        {
            //当服务类型不为空时根据服务类型自动匹配服务商
            if (ServiceTypeId != null)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // The id is written into the SQL text, inside quotes, instead of being bound as a
                // parameter.
                string hsquery = string.Format(@"select s.id, s.service_provider_id
                                          from t_service_type s
                                            where s.id ='{0}'", ServiceTypeId);
                dic = DataRequest.QueryDictionary(hsquery, true);
                // Only a non-null provider id replaces ServiceProviderId.
                if (Converter.Convert<int?>(dic["SERVICE_PROVIDER_ID"]) != null)
                {
                    ServiceProviderId = Converter.Convert<int?>(dic["SERVICE_PROVIDER_ID"]);
                }
                if (Converter.Convert<int?>(dic["ID"]) != null)
                {
                    // Reassigning ServiceTypeId raises its change notification again, even when
                    // the value is the same.
                    ServiceTypeId = Converter.Convert<int?>(dic["ID"]);
                }
            }
        }

        /// <summary>
        /// 费用
        /// </summary>
        public void LoadFee()
        {
            // The price request is built from the screen's current values through GetParam. If
            // GetParam shows a prompt and returns null, "null" is sent.
            var json = JsonConvert.SerializeObject(GetParam());
            // The price call uses the same five-minute limit. Its input is the order as currently
            // shown.
            Result<Dictionary<string, object>> res = DataRequest.Post<Dictionary<string, object>>("/order/price", json, 5 * 60 * 1000);
            //保存旧值
            if (res.Status == "success")
            {
                // Old* values are updated only on success. On failure they keep whatever the
                // previous price call returned.
                this.OldBaseFee = Converter.Convert<decimal?>(res.Data["baseFee"]);
                this.OldCheckFee = Converter.Convert<decimal?>(res.Data["checkFee"]);
                this.OldCustomsFee = Converter.Convert<decimal?>(res.Data["customsFee"]);
                this.OldDiscount = Converter.Convert<decimal?>(res.Data["discount"]);
                this.OldFuelFee = Converter.Convert<decimal?>(res.Data["fuelFee"]);
                this.OldInsuranceFee = Converter.Convert<decimal?>(res.Data["insuranceFee"]);
                this.OldOtherFee = Converter.Convert<decimal?>(res.Data["otherFee"]);
                this.OldPackFee = Converter.Convert<decimal?>(res.Data["packFee"]);
                this.OldPickFee = Converter.Convert<decimal?>(res.Data["pickFee"]);
                this.OldRemoteFee = Converter.Convert<decimal?>(res.Data["remoteFee"]);
                this.OldTariffFee = Converter.Convert<decimal?>(res.Data["tariffFee"]);
                this.OldNonStandardFee = Converter.Convert<decimal?>(res.Data["nonStandardFee"]);
                this.OldShipFee = Converter.Convert<decimal?>(res.Data["shipFee"]);
                this.OldBaseFeeMemo = Converter.Convert<string>(res.Data["baseFeeMemo"]);
                this.OldVolumetricWeight = Converter.Convert<decimal?>(res.Data["volumetricWeight"]);
                this.OldVolumetricMethod = Converter.Convert<decimal?>(res.Data["volumetricMethod"]);
                this.OldWeight = Converter.Convert<decimal?>(res.Data["weight"]);

                // The server's reference total uses the same twelve parts and also excludes
                // discount. It is null if any returned part is null.
                this.OldTotalFee = OldBaseFee + OldCheckFee + OldCustomsFee + OldTariffFee + OldNonStandardFee + OldFuelFee + OldInsuranceFee + OldOtherFee + OldPackFee + OldPickFee + OldRemoteFee + OldShipFee;
            }
            //保存新值
            this.ComputeBaseFee = BaseFee;
            this.ComputeCheckFee = CheckFee;
            this.ComputeCustomsFee = CustomsFee;
            this.ComputeDiscount = Discount;
            this.ComputeFuelFee = FuelFee;
            this.ComputeInsuranceFee = InsuranceFee;
            this.ComputeOtherFee = OtherFee;
            this.ComputePackFee = PackFee;
            this.ComputePickFee = PickFee;
            this.ComputeRemoteFee = RemoteFee;
            this.ComputeTariffFee = TariffFee;
            this.ComputeNonStandardFee = NonStandardFee;
            this.ComputeShipFee = ShipFee;
            this.ComputeBaseFeeMemo = BaseFeeMemo;
            this.ComputeTotalFee = TotalFee;
            this.ComputeVolumetricWeight = VolumetricWeight;
            this.ComputeVolumetricMethod = VolumetricMethod;
            this.ComputeWeight = Weight;
        }

        /// <summary>
        /// 重新计费
        /// </summary>
        public void ReBilling()
        {
            //先保存
            this.SaveBaseFee = this.ComputeBaseFee;
            this.SaveCheckFee = this.ComputeCheckFee;
            this.SaveCustomsFee = this.ComputeCustomsFee;
            this.SaveDiscount = this.ComputeDiscount;
            this.SaveFuelFee = this.ComputeFuelFee;
            this.SaveInsuranceFee = this.ComputeInsuranceFee;
            this.SaveOtherFee = this.ComputeOtherFee;
            this.SavePackFee = this.ComputePackFee;
            this.SavePickFee = this.ComputePickFee;
            this.SaveRemoteFee = this.ComputeRemoteFee;
            this.SaveTariffFee = this.ComputeTariffFee;
            this.SaveNonStandardFee = this.ComputeNonStandardFee;
            this.SaveShipFee = this.ComputeShipFee;
            this.SaveBaseFeeMemo = this.ComputeBaseFeeMemo;
            this.SaveTotalFee = this.ComputeTotalFee;
            this.SaveVolumetricWeight = this.ComputeVolumetricWeight;
            this.SaveVolumetricMethod = this.ComputeVolumetricMethod;
            this.SaveWeight = this.ComputeWeight;
            //换旧值
            this.ComputeBaseFee = OldBaseFee;
            this.ComputeCheckFee = OldCheckFee;
            this.ComputeCustomsFee = OldCustomsFee;
            this.ComputeDiscount = OldDiscount;
            this.ComputeFuelFee = OldFuelFee;
            this.ComputeInsuranceFee = OldInsuranceFee;
            this.ComputeOtherFee = OldOtherFee;
            this.ComputePackFee = OldPackFee;
            this.ComputePickFee = OldPickFee;
            this.ComputeRemoteFee = OldRemoteFee;
            this.ComputeTariffFee = OldTariffFee;
            this.ComputeNonStandardFee = OldNonStandardFee;
            this.ComputeShipFee = OldShipFee;
            this.ComputeBaseFeeMemo = OldBaseFeeMemo;
            this.ComputeTotalFee = OldTotalFee;
            this.ComputeVolumetricWeight = OldVolumetricWeight;
            this.ComputeVolumetricMethod = OldVolumetricMethod;
            this.ComputeWeight = OldWeight;
        }

        /// <summary>
        /// 关闭费用页面保存原先的值
        /// </summary>
        /// <param name="win"></param>
        public void Confirm(Window win)
        {
            // Only Confirm copies the working Compute* values back to the order fields that
            // GetParam sends on save.
            this.BaseFee = ComputeBaseFee;
            this.CheckFee = ComputeCheckFee;
            this.CustomsFee = ComputeCustomsFee;
            this.Discount = ComputeDiscount;
            this.FuelFee = ComputeFuelFee;
            this.InsuranceFee = ComputeInsuranceFee;
            this.OtherFee = ComputeOtherFee;
            this.PackFee = ComputePackFee;
            this.PickFee = ComputePickFee;
            this.RemoteFee = ComputeRemoteFee;
            this.TariffFee = ComputeTariffFee;
            this.NonStandardFee = ComputeNonStandardFee;
            this.ShipFee = ComputeShipFee;
            this.BaseFeeMemo = ComputeBaseFeeMemo;
            this.TotalFee = ComputeTotalFee;
            this.VolumetricWeight = ComputeVolumetricWeight;
            this.VolumetricMethod = ComputeVolumetricMethod;
            this.Weight = ComputeWeight;
            // The window is closed directly, not through DialogResult.
            win.Close();
        }

        /// <summary>
        /// 取消费用界面
        /// </summary>
        /// <param name="win"></param>
        public void CancelFee(Window win)
        {
            // The snapshot is restored only when its total is greater than zero. A null or zero
            // SaveTotalFee leaves the working values as they are.
            if (SaveTotalFee > 0)
            {
                // Each working fee, weight, method and the total go back to their ReBilling
                // snapshot.
                this.ComputeBaseFee = SaveBaseFee;
                this.ComputeCheckFee = SaveCheckFee;
                this.ComputeCustomsFee = SaveCustomsFee;
                this.ComputeDiscount = SaveDiscount;
                this.ComputeFuelFee = SaveFuelFee;
                this.ComputeInsuranceFee = SaveInsuranceFee;
                this.ComputeOtherFee = SaveOtherFee;
                this.ComputePackFee = SavePackFee;
                this.ComputePickFee = SavePickFee;
                this.ComputeRemoteFee = SaveRemoteFee;
                this.ComputeShipFee = SaveShipFee;
                this.ComputeTariffFee = SaveTariffFee;
                this.ComputeNonStandardFee = SaveNonStandardFee;
                this.ComputeVolumetricWeight = SaveVolumetricWeight;
                this.ComputeVolumetricMethod = SaveVolumetricMethod;
                this.ComputeWeight = SaveWeight;
                this.ComputeTotalFee = SaveTotalFee;
            }
            // A false DialogResult closes the dialog and tells its opener the fees were cancelled.
            win.DialogResult = false;
        }

        /// <summary>
        ///取消体积编辑页面
        /// </summary>
        public void CancelVolum(Window win)
        {
            // Volume and the dimensions are left as they are, though the dialog may already have
            // changed Length, Width and Height through binding.
            win.DialogResult = false;
        }

        /// <summary>
        /// 保存体积编辑页面的内容
        /// </summary>
        public void SaveVolum(Window win)
        {
            // The same null-propagating product as in Query.
            int? I, J;
            if (Length != null && Width != null)
            {

                I = Length * Width;
            }
            else
            {
                I = null;
            }
            if (I != null && Height != null)
            {
                J = I * Height;
            }
            else
            {
                J = null;
            }
            // Volume is the integer product of the three dimensions, rounded to three places. For
            // example, 30 × 20 × 10 gives 6000.
            this.Volume = Math.Round(Converter.Convert<decimal>(J), 3);
            // A true DialogResult closes the dialog and reports the volume as saved.
            win.DialogResult = true;
        }

        /// <summary>
        /// 图片添加
        /// </summary>
        public void ImageAdd()
        {
            var paModels = new ObservableCollection<string>();
            // The picker shows common image types by default, but "all files" lets any file
            // through.
            OpenFileDialog openFileDialog = new OpenFileDialog() { Filter = @"图像文件|*.jpg;*.png;*.jpeg;*.bmp;*.gif|所有文件|*.*" };
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                // The whole file is read and Base64-encoded, which grows its size by about a
                // third. For example, 3 MB becomes 4 MB of text.
                String base64 = Convert.ToBase64String(File.ReadAllBytes(openFileDialog.FileName));

                // The image is tied to this order by Id.
                var param = new { orderId = Converter.Convert<int>(Id), image = base64 };
                var json = JsonConvert.SerializeObject(param);//得到添加图片的信息
                //如果上传失败则重新请求
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    int i = 0;
                    // At most two attempts are made. A failed status shows a message and tries
                    // again, and an exception waits 500 ms before the next try.
                    while (i < 2)
                    {
                        try
                        {
                            Result<int?> res = DataRequest.Post<int?>("/order/addImage", json, 5 * 60 * 1000);
                            if (res.Status == "success")
                            {
                                // LoadPicture is called from the upload thread on success, then
                                // the loop stops.
                                LoadPicture();
                                break;
                            }
                            else
                            {

                                MessageBox.Show(Core.Proxy.Language.Get("Lang.RunFailed") + ":" + res.Message);
                            }
                        }
                        catch (Exception)
                        {

                            // The pause only follows an exception, not a failed status.
                            Thread.Sleep(500);
                        }
                        i += 1;
                    }
                }));
                // As a background thread, it does not keep the application running if the window's
                // process exits.
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// 图片删除
        /// </summary>
        public void ImageDelete()
        {
            try
            {
                // The request body is {"image": ImageStr}.
                var param1 = new { image = ImageStr };
                if (string.IsNullOrEmpty(param1.image))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var json = JsonConvert.SerializeObject(param1);//得到删除图片的信息
                // Deletion allows one minute, shorter than the other requests in this class.
                Result<int?> res = DataRequest.Post<int?>("/order/deleteImage", json, 60 * 1000, false);
                if (res.Status == "success")
                {
                    // The picture list is reloaded from the server, not edited in place.
                    LoadPicture();
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + ":" + res.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + ":" + ex.Message);
            }
        }

        /// <summary>
        /// 图片信息
        /// </summary>
        public void LoadPicture()
        {
            try
            {
                // Without an Id nothing loads, and Pictures keeps its previous value.
                if (Id != null)
                {
                    // The worker fills this collection, which becomes Pictures only in the
                    // completion handler.
                    ObservableCollection<ImageParamter> pm = new ObservableCollection<ImageParamter>();
                    // The file server's base address is read through Language.Get with the key
                    // server.file.url.
                    string FileServerURL = Core.Proxy.Language.Get("server.file.url");
                    // Downloaded images are cached under a cache folder in the application's base
                    // directory.
                    string dir = AppDomain.CurrentDomain.BaseDirectory + "cache\\";
                    // Image ids are read for this order only. The inner ordering is by newest
                    // first.
                    var sql = string.Format(@"select distinct ot.image_id from (select distinct t.image_id,t.create_date from t_order_image t where t.order_id = {0} order by t.create_date desc) ot", Id);
                    // The image ids are fetched on the calling thread, before the worker starts.
                    var imageList = DataRequest.QueryList<string>(sql);
                    BackgroundWorker bgw = new BackgroundWorker();
                    // Downloads run on a BackgroundWorker thread. One failed image shows a message
                    // and the rest still load.
                    bgw.DoWork += (a, b) =>
                    {
                        // Each id is downloaded in turn. An error on one image is shown, and the
                        // loop goes on to the next.
                        foreach (var i in imageList)
                        {
                            try
                            {
                                // Each download gets a millisecond timestamp as its cache file
                                // name under the application's cache folder.
                                string path = dir + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                                if ((!Directory.Exists(dir)))
                                {
                                    Directory.CreateDirectory(dir);
                                }
                                WebClient web = new WebClient();
                                // The image URL is the server address, a slash, and the image id.
                                web.DownloadFile(FileServerURL + "/" + i, path);

                                ImageParamter imageParamter = new ImageParamter();
                                imageParamter.ImageUrl = path;
                                imageParamter.ImageId = i;
                                // Each entry pairs the local cache path with the server image id,
                                // which ImageDelete needs.
                                pm.Add(imageParamter);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                    };
                    // BackgroundWorker raises RunWorkerCompleted on the thread's synchronization
                    // context, so when it is started from the UI thread, Pictures is assigned on
                    // the UI thread.
                    bgw.RunWorkerCompleted += (c, d) =>
                    {
                        // Pictures is replaced only after every download has been attempted.
                        Pictures = pm;
                        this.IsLoadingImage = false;
                    };
                    // RunWorkerAsync returns at once, so Query and the upload thread continue
                    // before any image has loaded.
                    bgw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 合并两个Dictionary  将Second加到first中  相同的key保留first中的值。
        /// </summary>
        public Dictionary<string, object> MergeDictionary(Dictionary<string, object> first,
                                                       Dictionary<string, object> second)
        {
            // A null first becomes an empty dictionary, and a null second returns first unchanged.
            // The result is always non-null.
            if (first == null)
                first = new Dictionary<string, object>();
            if (second == null)
                return first;

            // The loop only reads second, so the client dictionary itself is not changed.
            foreach (var pair in second)
            {
                // Keys already in first win. Query passes the order row first, so shared column
                // names such as STATUS, SETTLEMENT_MODE, CREATE_DATE and MANAGER_NAME keep the
                // order's values, not the client's. Send and GetParam read Dic["STATUS"] as the
                // order status because of this.
                if (!first.ContainsKey(pair.Key))
                    first.Add(pair.Key, pair.Value);
            }

            // first is modified in place and returned. In Query, the order query's dictionary
            // becomes Dic itself.
            return first;
        }
    }
}
