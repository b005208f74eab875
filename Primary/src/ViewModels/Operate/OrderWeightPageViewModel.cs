/*
 * Backs a box-weighing screen where an operator scans either one box number or an order-level
 * number, looks it up in the packing-list and order tables through DataRequest, and saves actual
 * weight and dimensions back through the order service. Box scans run ScanBox, then
 * ParsingInputBoxNumber, then QueryOrderByBoxNum, then InitBoxData, and results are cached per
 * scanned text in Dictionary and BoxDictionary. Order scans run ScanOrderNumIc, then
 * QueryAllBoxByOrderNum, loading every box row into ItemWeightData for SaveBoxsWeight. Both scan
 * paths first let Analysis turn a scanned control code into a save or confirm action, and both can
 * open a dialog to add a missing order. A successful save moves the order status forward through
 * UpdateOrderStatus, and results and errors are reported through TipAndSpeech.
 */
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Primary.ViewModels.Operate
{
    class OrderWeightPageViewModel : NotificationObject
    {
        /// <summary>
        /// Accepts unsigned decimal text only: "12" and "12.50" match, while "-1", ".5", "12." and
        /// "1e3" do not. The import check applies it to the string form of each parsed value.
        /// </summary>
        private static Regex REGEX_NUM = new Regex("^\\d+(\\.\\d+)?$");
        public DelegateCommand SettingCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand PrintLabelCommand { get; private set; }
        public DelegateCommand ScanBoxCommand { get; private set; }
        public DelegateCommand ScanWeightCommand { get; private set; }
        public DelegateCommand CopyBoxNumCommand { get; private set; }
        public DelegateCommand SaveBoxsCommand { get; private set; }
        public DelegateCommand ScanOrderNumCommand { get; private set; }
        public DelegateCommand UpdateWeightCommand { get; private set; }


        public DelegateCommand WeighingConfirmCommand { get; private set; }
        public DelegateCommand ChackScanOrderNumOrBoxNumCommand { get; private set; }

        public DelegateCommand DownloadPackingListWeightTemplateCommand { get; private set; }


        public DelegateCommand PackingListWeightImportCommand { get; private set; }

        public DelegateCommand AddBoxsLineCommand { get; private set; }
        public DelegateCommand CalculateBilldWeightCommand { get; private set; }

        /// <summary>
        /// ScanBox sets this true after loading a box from a fresh query, but not on its cache-hit
        /// path. Nothing in this class sets it back to false, and each set raises the change
        /// notification even when the value is already true.
        /// </summary>
        private bool _isSizeFocus;
        public bool IsSizeFocus
        {
            get { return _isSizeFocus; }
            set
            {
                this._isSizeFocus = value;
                this.RaisePropertyChanged("IsSizeFocus");
            }
        }




        #region 参数设定
        /// <summary>
        /// Calls SerializeUtils.Get on every read instead of keeping the result in a field.
        /// </summary>
        private OrderInputPreSettingModel SettingValue
        {
            get
            {
                return Core.Proxy.SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }
        /// <summary>
        /// CheckConfirm passes this on to the confirmation window; this class never assigns it, so
        /// it holds whatever the view binds into it.
        /// </summary>
        private string _numberType;
        public string NumberType
        {
            get
            {
                return this._numberType;
            }
            set
            {
                this._numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
        }
        /// <summary>
        /// Loaded once in the constructor and not reloaded later. Its CheckWeight texts supply most
        /// spoken and shown messages, so it must be non-null before ScanBox or any save runs, or
        /// reading those texts throws.
        /// </summary>
        private SpeechSettingModel _speechSettingModel;
        public SpeechSettingModel SpeechSettingModel
        {
            get { return _speechSettingModel; }
            set
            {
                this._speechSettingModel = value;
                this.RaisePropertyChanged("SpeechSettingModel");
            }
        }
        #endregion

        #region 称重参数
        /// <summary>
        /// Set from the first row of an order query or from a box lookup. It is display state only
        /// and is not sent in any request here.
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
        /// Packing-list row id of the currently loaded box, sent as boxId by UpdateWeight.
        /// QueryOrderByBoxNum clears it on every failed lookup, so a later UpdateWeight does not
        /// carry the previous box's id.
        /// </summary>
        private long? _boxId;
        public long? BoxId
        {
            get { return _boxId; }
            set
            {
                this._boxId = value;
                this.RaisePropertyChanged("BoxId");
            }
        }

        /// <summary>
        /// Order id shared by both scan modes. CalculateBilldWeight,
        /// ImportPackingListWeightTemplate and CheckConfirm stop or warn while it is null.
        /// SaveBoxsWeight sends it as orderId for every row, whatever each row's own ORDER_ID
        /// holds.
        /// </summary>
        private long? _orderId;
        public long? OrderId
        {
            get { return _orderId; }
            set
            {
                this._orderId = value;
                this.RaisePropertyChanged("OrderId");
            }
        }
        /// <summary>
        /// Raw text typed or scanned into the box field. ScanBox copies it and clears it straight
        /// away so the next scan starts from an empty field.
        /// </summary>
        private string _boxNum;
        public string BoxNum
        {
            get { return _boxNum; }
            set
            {
                this._boxNum = value;
                this.RaisePropertyChanged("BoxNum");
            }
        }
        /// <summary>
        /// Last accepted box scan, exactly as scanned and not trimmed or upper-cased. It is the key
        /// for both Dictionary and BoxDictionary, so "abc-1" and "ABC-1" are cached separately even
        /// though they find the same box.
        /// </summary>
        private string _boxNum2;
        public string BoxNum2
        {
            get { return _boxNum2; }
            set
            {
                this._boxNum2 = value;
                this.RaisePropertyChanged("BoxNum2");
            }
        }

        /// <summary>
        /// Raw text of the order input. ScanOrderNumIc empties it after copying, just as ScanBox
        /// does with BoxNum.
        /// </summary>
        private string _orderNum;
        public string OrderNum
        {
            get { return _orderNum; }
            set
            {
                this._orderNum = value;
                this.RaisePropertyChanged("OrderNum");
            }
        }
        /// <summary>
        /// Trimmed, upper-cased copy of the last order scan. Messages use it after OrderNum has
        /// been emptied, including in the exception handlers.
        /// </summary>
        private string _orderNum2;
        public string OrderNum2
        {
            get { return _orderNum2; }
            set
            {
                this._orderNum2 = value;
                this.RaisePropertyChanged("OrderNum2");
            }
        }


        /// <summary>
        /// Latest message shown on the page. OperationMessage.ErrorMsg("", "") is used throughout
        /// to blank it before a new action.
        /// </summary>
        private OperationMessage _textTip;
        public OperationMessage TextTip
        {
            get { return _textTip; }
            set
            {
                this._textTip = value;
                this.RaisePropertyChanged("TextTip");
            }
        }

        /// <summary>
        /// Editable actual weight of the loaded box. InitBoxData fills it and the other three New*
        /// values from the ACTUAL_* columns, and UpdateWeight posts all four exactly as they stand,
        /// nulls included.
        /// </summary>
        private decimal? _newWeight;
        public decimal? NewWeight
        {
            get { return _newWeight; }
            set
            {
                this._newWeight = value;
                this.RaisePropertyChanged("NewWeight");
            }
        }

        private decimal? _newLength;
        public decimal? NewLength
        {
            get { return _newLength; }
            set
            {
                this._newLength = value;
                this.RaisePropertyChanged("NewLength");
            }
        }

        private decimal? _newWidth;
        public decimal? NewWidth
        {
            get { return _newWidth; }
            set
            {
                this._newWidth = value;
                this.RaisePropertyChanged("NewWidth");
            }
        }

        private decimal? _newHeight;
        public decimal? NewHeight
        {
            get { return _newHeight; }
            set
            {
                this._newHeight = value;
                this.RaisePropertyChanged("NewHeight");
            }
        }

        private string _waybillNumber;
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                this._waybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }

        /// <summary>
        /// Numeric status of the last looked-up order. UpdateOrderStatus only acts when this is
        /// known and below 12, so a null here skips the status update entirely.
        /// </summary>
        private int? _orderStatus;
        public int? OrderStatus
        {
            get
            {
                return _orderStatus;
            }
            set
            {
                this._orderStatus = value;
                this.RaisePropertyChanged("OrderStatus");
            }
        }

        /// <summary>
        /// Filled as a side effect of ParsingInputBoxNumber with the order-level part of a box
        /// scan. A scan that parses to "" leaves the previous value in place.
        /// </summary>
        private string _waybillNumOrReferNum;
        public string WaybillNumOrReferNum
        {
            get { return _waybillNumOrReferNum; }
            set
            {
                this._waybillNumOrReferNum = value;
                this.RaisePropertyChanged("WaybillNumOrReferNum");
            }
        }

        /// <summary>
        /// Grid rows being edited. Box mode holds one row for the current box, order mode holds
        /// every active box row of the order, and the import holds the rows read from the sheet.
        /// Most paths replace the table rather than clear it, so the bound grid must follow the
        /// change notification.
        /// </summary>
        private DataTable _itemWeightData;
        public DataTable ItemWeightData
        {
            get { return _itemWeightData; }
            set
            {
                this._itemWeightData = value;
                this.RaisePropertyChanged("ItemWeightData");
            }
        }
        private DataRowView _itemBoxRow;
        public DataRowView ItemBoxRow
        {
            get { return _itemBoxRow; }
            set
            {
                this._itemBoxRow = value;
                this.RaisePropertyChanged("ItemBoxRow");
            }
        }
        /// <summary>
        /// Cache from BoxNum2 to the one-row table built for that box. The cached table is the same
        /// object that UpdateItemBoxData later edits, so rescanning the same text shows the values
        /// already saved in this session.
        /// </summary>
        private Dictionary<string, DataTable> _dictionary;
        public Dictionary<string, DataTable> Dictionary
        {
            get { return _dictionary; }
            set
            {
                this._dictionary = value;
                this.RaisePropertyChanged("Dictionary");
            }
        }
        /// <summary>
        /// Cache from BoxNum2 to the column dictionary returned by the box query. UpdateCacheData
        /// writes saved actual values into it, and ScanBox prefers it over the fresh query result.
        /// A failed lookup sets it to null, and the next ScanBox creates a new empty one, dropping
        /// all cached boxes.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> _boxDictionary;
        public Dictionary<string, Dictionary<string, object>> BoxDictionary
        {
            get { return _boxDictionary; }
            set
            {
                this._boxDictionary = value;
                this.RaisePropertyChanged("BoxDictionary");
            }
        }
        /// <summary>
        /// Holds a visibility name rather than a bool. The constructor makes it visible only when
        /// the weight-confirmation permission check passes.
        /// </summary>
        private string _isHiddenWeighingConfirmCommand;
        public string IsHiddenWeighingConfirmCommand
        {
            get { return _isHiddenWeighingConfirmCommand; }
            set
            {
                this._isHiddenWeighingConfirmCommand = value;
                this.RaisePropertyChanged("IsHiddenWeighingConfirmCommand");
            }
        }

        /// <summary>
        /// IsShowBoxText and IsShowOrderNumText hold visibility names that are always set to
        /// opposite values, so only one of the two inputs is shown. ChackScanOrderNumOrBoxNum
        /// switches them.
        /// </summary>
        public string IsShowBoxText
        {
            get { return _isShowBoxText; }
            set
            {
                this._isShowBoxText = value;
                this.RaisePropertyChanged("IsShowBoxText");
            }
        }
        public string IsShowOrderNumText
        {
            get { return _isShowOrderNumText; }
            set
            {
                this._isShowOrderNumText = value;
                this.RaisePropertyChanged("IsShowOrderNumText");
            }
        }

        /// <summary>
        /// Mode flags for the two scan inputs. Analysis reads them to choose batch save in order
        /// mode or single-box save in box mode. Box mode wins when both flags are true.
        /// </summary>
        private bool _scanOrderNum;
        public bool ScanOrderNum
        {
            get { return _scanOrderNum; }
            set
            {
                this._scanOrderNum = value;
                this.RaisePropertyChanged("ScanOrderNum");
            }
        }
        private bool _scanBoxNum;
        public bool ScanBoxNum
        {
            get { return _scanBoxNum; }
            set
            {
                this._scanBoxNum = value;
                this.RaisePropertyChanged("ScanBoxNum");
            }
        }

        /// <summary>
        /// Label/value pairs for the order summary, keyed by localized label text. If two labels in
        /// an initializer translate to the same text, the initializer throws on the duplicate key.
        /// </summary>
        private Dictionary<string, object> _attributes;
        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
            set
            {
                this._attributes = value;
                this.RaisePropertyChanged("Attributes");
            }
        }

        /// <summary>
        /// Operation log. The constructor creates it first because TipAndSpeech appends to it and
        /// re-sorts it after every message.
        /// </summary>
        private ObservableCollection<OperationMessage> _operationMessageList;
        public ObservableCollection<OperationMessage> OperationMessageList
        {
            get { return _operationMessageList; }
            set
            {
                this._operationMessageList = value;
                this.RaisePropertyChanged("OperationMessageList");
            }
        }

        /// <summary>
        /// These field initializers run before the constructor body even though they appear after
        /// the properties. The visibility properties therefore hold values before the constructor
        /// sets them again.
        /// </summary>
        private string _isShowBoxText = "Visible";
        private string _isShowOrderNumText = "Collapsed";
        /// <summary>
        /// Order matters here. The message list and speech settings exist before anything can
        /// report, the caches exist before any scan, and InitItemBoxData gives AddBoxsLine and the
        /// import a table with the expected columns before the first scan.
        /// </summary>
        public OrderWeightPageViewModel()
        {

            OperationMessageList = new ObservableCollection<OperationMessage>();

            SpeechSettingModel = SerializeUtils.Get<SpeechSettingModel>();

            IsHiddenWeighingConfirmCommand = VisibilityModel.COLLAPSED;
            IsShowBoxText = VisibilityModel.VISIBLE;
            IsShowOrderNumText = VisibilityModel.COLLAPSED;
            // HasPermition receives the translated text for the permission key, not the key
            // itself.
            if (Core.Proxy.UserPermition.HasPermition(Core.Proxy.Language.TryGet("Lang.RolePermissionsSetting.WeightConfirmation")))
            {
                IsHiddenWeighingConfirmCommand = VisibilityModel.VISIBLE;
            }
            AddBoxsLineCommand = new DelegateCommand(AddBoxsLine);
            WeighingConfirmCommand = new DelegateCommand(CheckConfirm);
            ScanBoxCommand = new DelegateCommand(ScanBox);
            ScanWeightCommand = new DelegateCommand(ScanWeight);
            ScanOrderNumCommand = new DelegateCommand(ScanOrderNumIc);
            UpdateWeightCommand = new DelegateCommand(UpdateWeight);
            SaveBoxsCommand = new DelegateCommand(SaveBoxsWeight);
            Dictionary = new Dictionary<string, DataTable>();
            BoxDictionary = new Dictionary<string, Dictionary<string, object>>();
            ChackScanOrderNumOrBoxNumCommand = new DelegateCommand(ChackScanOrderNumOrBoxNum);
            DownloadPackingListWeightTemplateCommand = new DelegateCommand(DownloadPackingListWeightTemplate);
            PackingListWeightImportCommand = new DelegateCommand(ImportPackingListWeightTemplate);
            CopyBoxNumCommand = new DelegateCommand(CopyBoxNum);
            CalculateBilldWeightCommand = new DelegateCommand(CalculateBilldWeight);
            SettingCommand = new DelegateCommand(Setting);
            InitItemBoxData();
            ScanBoxNum = true;
            ScanOrderNum = false;
        }

        /// <summary>
        /// Opens the settings dialog modally. Its result is not read, and SpeechSettingModel is not
        /// reloaded after it closes.
        /// </summary>
        private void Setting()
        {
            var window = new OutSettingWindow();
            window.ShowDialog();
        }
        #endregion

        /// <summary>
        /// 计算收费重量
        /// </summary>
        public void CalculateBilldWeight()
        {
            try
            {
                // Without a loaded order there is nothing to total, so the dialog is not opened at
                // all.
                if (!OrderId.HasValue)
                {
                    return;
                }


                // Returns one row per box of the order. NVL turns any missing dimension or weight
                // into 0, so a box with no measured height adds 0 volume instead of making the
                // product null. OrderId has a value here, so it is interpolated as plain digits.
                var dt = Core.Proxy.DataRequest.Query($@"select p.PACKING_NO,   nvl(p.ACTUAL_LENGTH,0)*nvl(p.ACTUAL_WIDTH,0)*nvl(p.ACTUAL_HEIGHT,0) as lwh,nvl(ACTUAL_WEIGHT,0) as WEIGHT
                            from T_PACKING_LIST p where p.ORDER_ID={OrderId}", DataColumnUtils.IsSelectedDefaultFalse);

                if (dt == null || dt.Rows.Count == 0)
                {
                    return;
                }

                // Sums actual weight and length×width×height over all boxes. Example: boxes of
                // 50×40×30 weighing 12.5 and 100×50×20 weighing 20.25 give volume 60000 + 100000 =
                // 160000 and weight 32.75. Below, the volume becomes 160000 / 1000000 = 0.16.
                decimal scaleWeight = 0;
                decimal orderVolume = 0m;
                foreach (DataRow row in dt.Rows)
                {
                    scaleWeight = scaleWeight + Core.Proxy.Converter.Convert<decimal?>(row["WEIGHT"] == null ? 0 : row["WEIGHT"]).Value;
                    orderVolume = orderVolume + Core.Proxy.Converter.Convert<decimal?>(row["LWH"] == null ? 0 : row["LWH"]).Value;

                }

                // Volume is divided by 1,000,000 and rounded to 6 places, and weight is rounded to
                // 3 places. Both stay 0 when no box has values, and the dialog still opens with
                // those zeros.
                if (orderVolume > decimal.Zero)
                {
                    orderVolume = Math.Round((orderVolume / 1000000), 6);
                }

                if (scaleWeight > decimal.Zero)
                {
                    scaleWeight = Math.Round(scaleWeight, 3);
                }


                var orderId = OrderId;




                // The view model is reached by casting DataContext, so it must be a
                // CalculateVolumeWeightWindowViewModel, or the property sets throw. The values are
                // set before ShowDialog because the modal call blocks until the dialog closes.
                var win = new CalculateVolumeWeightWindow();

                (win.DataContext as CalculateVolumeWeightWindowViewModel).OrderId = orderId;
                (win.DataContext as CalculateVolumeWeightWindowViewModel).RealOrderVolume = orderVolume;
                (win.DataContext as CalculateVolumeWeightWindowViewModel).ScaleWeight = scaleWeight;
                if (win.ShowDialog() == true)
                {
                }



            }
            catch (Exception)
            {

                throw;
            }
        }




        /// <summary>
        /// 复制箱子编号
        /// </summary>
        public void CopyBoxNum()
        {
            // Needs at least one grid row and all four edited values. The copied data comes from
            // the first grid row, not from the New* properties, so those properties only serve as
            // a check that the box has been measured.
            if (ItemWeightData == null || ItemWeightData.Rows.Count == 0)
            {
                return;
            }
            if (!NewWeight.HasValue || !NewLength.HasValue || !NewWidth.HasValue || !NewHeight.HasValue)
            {
                TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg9"), false);
                return;
            }
            // Passes both the actual values and the WEIGHT, LENGTH, WIDTH and HEIGHT values of the
            // first row to the copy dialog under fixed map keys.
            var firstData = ItemWeightData.Rows[0];
            var map = new Dictionary<string, object>();
            map.Add("id", firstData["ID"]);
            map.Add("packingNo", firstData["PACKING_NO"]);
            map.Add("actualWeight", firstData["ACTUAL_WEIGHT"]);
            map.Add("actualLength", firstData["ACTUAL_LENGTH"]);
            map.Add("actualWidth", firstData["ACTUAL_WIDTH"]);
            map.Add("actualHeight", firstData["ACTUAL_HEIGHT"]);
            map.Add("preWeight", firstData["WEIGHT"]);
            map.Add("preLength", firstData["LENGTH"]);
            map.Add("preWidth", firstData["WIDTH"]);
            map.Add("preHeight", firstData["HEIGHT"]);

            // Only the box part of the packing number goes to the dialog. For example, "abc-003"
            // is upper-cased to "ABC-003" and split into "ABC" and "003", giving "003". A number
            // without exactly one hyphen, such as "003" or "A-B-3", is passed on whole in upper
            // case.
            var packingNo = Core.Proxy.Converter.Convert<string>(firstData["PACKING_NO"] == null ? "" : firstData["PACKING_NO"]);
            if (string.IsNullOrWhiteSpace(packingNo))
            {
                return;
            }
            packingNo = packingNo.Trim().ToUpper();
            var packingNoArrays = Regex.Split(packingNo, "-", RegexOptions.IgnoreCase);
            if (packingNoArrays.Length == 2)
            {
                packingNo = Core.Proxy.Converter.Convert<string>(string.IsNullOrEmpty(packingNoArrays[1]) ? "" : packingNoArrays[1]);
            }

            var view = new CopyBoxWeightWindow();
            (view.DataContext as CopyBoxWeightWindowViewModel).OrderId = OrderId;
            (view.DataContext as CopyBoxWeightWindowViewModel).BoxNum = packingNo;
            (view.DataContext as CopyBoxWeightWindowViewModel).Map = map;
            if (view.ShowDialog() == true)
            {

            }
        }
        /// <summary>
        /// 下载装箱重量模板
        /// </summary>
        public void DownloadPackingListWeightTemplate()
        {
            // The file name is a localized resource, so the copy is saved in the process's current
            // working directory under that translated name. ExportUtils.DownloadTemplate receives
            // both the name and the full path.
            var templateFileName = Core.Proxy.Language.Get("Lang.Template.5");
            var exportFilePath = System.IO.Directory.GetCurrentDirectory() + string.Format("\\{0}", templateFileName);
            ExportUtils.DownloadTemplate(templateFileName, exportFilePath);
        }

        /// <summary>
        /// Reads an Excel sheet of box weights chosen by the user into the grid. The rows are only
        /// loaded locally and are saved later through SaveBoxsWeight.
        /// </summary>
        private void ImportPackingListWeightTemplate()
        {
            try
            {
                if (!OrderId.HasValue)
                {
                    return;
                }
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = Language.Get("Lang.characters.3");
                if (openFileDialog.ShowDialog() == true)
                {
                    // Maps the sheet's localized column headings to fixed column names, so the
                    // headings in the sheet must match the current language's texts for these
                    // keys.
                    var colsNames = new Dictionary<string, string>();
                    colsNames.Add(Core.Proxy.Language.Get("Lang.BoxNum"), "BoxNum");
                    colsNames.Add(Core.Proxy.Language.Get("Lang.RealWeight2"), "RealWeight");
                    colsNames.Add(Core.Proxy.Language.Get("Lang.RealLength"), "RealLength");
                    colsNames.Add(Core.Proxy.Language.Get("Lang.RealWidth"), "RealWidth");
                    colsNames.Add(Core.Proxy.Language.Get("Lang.RealHeight"), "RealHeight");
                    var table = ExcelHelper.ExcelToTable(openFileDialog.FileName, colsNames);
                    try
                    {
                        // The grid is emptied before any row is checked. A sheet that fails on its
                        // third row therefore leaves the first two rows loaded and the earlier
                        // grid contents gone.
                        ItemWeightData.Clear();
                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            var r = table.Rows[i];
                            var boxNum = Core.Proxy.Converter.Convert<string>(r["BoxNum"] == null ? "" : r["BoxNum"]);
                            var realWeight = Core.Proxy.Converter.Convert<decimal?>(r["RealWeight"] == null ? 0 : r["RealWeight"]);
                            var realLength = Core.Proxy.Converter.Convert<decimal?>(r["RealLength"] == null ? 0 : r["RealLength"]);
                            var realWidth = Core.Proxy.Converter.Convert<decimal?>(r["RealWidth"] == null ? 0 : r["RealWidth"]);
                            var realHeight = Core.Proxy.Converter.Convert<decimal?>(r["RealHeight"] == null ? 0 : r["RealHeight"]);
                            // Every row must have a box number. The first row without one stops
                            // the import with a required-field message.
                            if (string.IsNullOrEmpty(boxNum))
                            {
                                TipAndSpeech("", Language.Get("Lang.Validate.Required", "Lang.BoxNum"), Language.Get("Lang.Validate.Required", "Lang.BoxNum"), false);
                                return;
                            }
                            // Empty cells convert to null and skip these checks. A present value
                            // must match REGEX_NUM and be non-negative, so a value of -2 stops the
                            // import at that row.
                            if (realWeight.HasValue && (!REGEX_NUM.IsMatch(realWeight.ToString()) || realWeight < 0))
                            {
                                TipAndSpeech(realWeight + "", Language.Get("Lang.Validate.InvalidFormat", "Lang.Weight"), Language.Get("Lang.Validate.InvalidFormat", "Lang.Weight"), false);
                                return;
                            }
                            if (realLength.HasValue && (!REGEX_NUM.IsMatch(realLength.ToString()) || realLength < 0))
                            {
                                TipAndSpeech(realLength + "", Language.Get("Lang.Validate.InvalidFormat", "Lang.Length"), Language.Get("Lang.Validate.InvalidFormat", "Lang.Length"), false);
                                return;
                            }
                            if (realWidth.HasValue && (!REGEX_NUM.IsMatch(realWidth.ToString()) || realWidth < 0))
                            {
                                TipAndSpeech(realWidth + "", Language.Get("Lang.Validate.InvalidFormat", "Lang.Width"), Language.Get("Lang.Validate.InvalidFormat", "Lang.Width"), false);
                                return;
                            }
                            if (realHeight.HasValue && (!REGEX_NUM.IsMatch(realHeight.ToString()) || realHeight < 0))
                            {
                                TipAndSpeech(realHeight + "", Language.Get("Lang.Validate.InvalidFormat", "Lang.Height"), Language.Get("Lang.Validate.InvalidFormat", "Lang.Height"), false);
                                return;
                            }

                            // Imported rows get only the order id, packing number and actual
                            // values. ID stays empty, so SaveBoxsWeight later sends id as null
                            // together with packingNO for these rows.
                            var dr = ItemWeightData.NewRow();
                            dr["ORDER_ID"] = OrderId;
                            dr["PACKING_NO"] = boxNum;
                            dr["ACTUAL_WEIGHT"] = realWeight;
                            dr["ACTUAL_LENGTH"] = realLength;
                            dr["ACTUAL_WIDTH"] = realWidth;
                            dr["ACTUAL_HEIGHT"] = realHeight;
                            ItemWeightData.Rows.Add(dr);
                        }
                    }
                    catch (Exception ex)
                    {

                        TipAndSpeech("", Language.Get("Lang.Error"), ex.Message, false);
                        return;

                    }


                }
            }
            catch (Exception ex)
            {
                TipAndSpeech("", Language.Get("Lang.Error"), ex.Message, false);
            }
        }



        /// <summary>
        /// Makes the two scan-mode flags consistent after the user toggles one. Box mode wins when
        /// both are set, order mode applies only when box mode is off, and with neither set it
        /// falls back to box mode. Each branch also switches which input is visible.
        /// </summary>
        private void ChackScanOrderNumOrBoxNum()
        {
            if (ScanBoxNum == true)
            {
                ScanOrderNum = false;
                IsShowBoxText = "Visible";
                IsShowOrderNumText = "Collapsed";
            }
            else if (ScanOrderNum == true)
            {
                ScanBoxNum = false;
                IsShowBoxText = "Collapsed";
                IsShowOrderNumText = "Visible";
            }
            else
            {
                ScanBoxNum = true;
                ScanOrderNum = false;
                IsShowBoxText = "Visible";
                IsShowOrderNumText = "Collapsed";
            }
        }
        /// <summary>
        /// Lets a scanned text act as a command instead of a number.
        /// ScanKeyCodeUtils.AnalysisScanKeycode maps it to a code, and only codes 1 and 3 are acted
        /// on here. True tells the caller the text was consumed; false, which covers null, 2, 4 and
        /// any other code, means it is treated as a box or order number.
        /// </summary>
        private bool Analysis(string keycode)
        {
            var switchVar = ScanKeyCodeUtils.AnalysisScanKeycode(keycode);

            if (switchVar == null)
            {
                return false;
            }
            else if (switchVar == 1)
            {
                // Code 1 saves in the current mode: order mode posts every grid row through
                // SaveBoxsWeight, and box mode posts the single loaded box through UpdateWeight.
                // With neither flag set, the text falls through as a number.
                if (ScanOrderNum == true)
                {
                    SaveBoxsWeight();
                    return true;
                }
                else if (ScanBoxNum == true)
                {
                    UpdateWeight();
                    return true;
                }
                return false;

            }
            else if (switchVar == 2)
            {
                return false;

            }
            else if (switchVar == 3)//确认称重信息
            {
                CheckConfirm();
                return true;
            }
            else if (switchVar == 4)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Builds a new empty table rather than clearing the old one, so tables already cached in
        /// Dictionary keep their rows. The column names match those read by the save, copy and
        /// update methods.
        /// </summary>
        private void InitItemBoxData()
        {
            ItemWeightData = new DataTable();
            ItemWeightData.Columns.AddRange(new DataColumn[]{
              DataColumnUtils.IsSelectedDefaultFalse,
              DataColumnUtils.Create("ID", null),
              DataColumnUtils.Create("PACKING_LIST_ID", null),
              DataColumnUtils.Create("ORDER_ID", null),
              DataColumnUtils.Create("PACKING_NO", ""),
              DataColumnUtils.Create("WEIGHT",null),
              DataColumnUtils.Create("ACTUAL_WEIGHT", null),
              DataColumnUtils.Create("LENGTH", null),
              DataColumnUtils.Create("WIDTH", null),
              DataColumnUtils.Create("HEIGHT",null),
              DataColumnUtils.Create("ACTUAL_LENGTH", null),
              DataColumnUtils.Create("ACTUAL_WIDTH", null),
              DataColumnUtils.Create("ACTUAL_HEIGHT", null),
              DataColumnUtils.Create("VOLUME",""),
              DataColumnUtils.Create("ACTUAL_VOLUME","")

            }
            );
        }

        /// <summary>
        /// 添加箱子明细信息
        /// </summary>
        private void AddItemBoxData(long? packingListId, long? orderId, string boxNum, decimal? weight, decimal? length, decimal? width, decimal? height, decimal? actual_weight, decimal? actual_length, decimal? actual_width, decimal? actual_height)
        {
            // Builds display strings for the grid, with missing sizes shown as 0: length 50, width
            // null and height 30 give "50*0*30".
            var vol = (length ?? 0) + "*" + (width ?? 0) + "*" + (height ?? 0);
            var actualVol = (actual_length ?? 0) + "*" + (actual_width ?? 0) + "*" + (actual_height ?? 0);
            // Replaces ItemWeightData with a fresh table before adding, so in box mode the grid
            // holds only the scanned box, and InitBoxData caches this new table right after. The
            // box id goes into PACKING_LIST_ID while ID stays empty.
            InitItemBoxData();
            var dr = ItemWeightData.NewRow();
            dr["PACKING_LIST_ID"] = packingListId;
            dr["ORDER_ID"] = orderId;
            dr["PACKING_NO"] = boxNum;
            dr["WEIGHT"] = weight;
            dr["ACTUAL_WEIGHT"] = actual_weight;
            dr["LENGTH"] = length;
            dr["WIDTH"] = width;
            dr["HEIGHT"] = height;
            dr["ACTUAL_LENGTH"] = actual_length;
            dr["ACTUAL_WIDTH"] = actual_width;
            dr["ACTUAL_HEIGHT"] = actual_height;
            dr["VOLUME"] = vol;
            dr["ACTUAL_VOLUME"] = actualVol;
            ItemWeightData.Rows.Add(dr);
        }

        /// <summary>
        /// Appends an empty row carrying the current OrderId for manual entry. It needs
        /// ItemWeightData to be non-null, which holds after the constructor but not after an order
        /// query that returned nothing. SaveBoxsWeight rejects the row until all four actual values
        /// are filled.
        /// </summary>
        public void AddBoxsLine()
        {
            var dr = ItemWeightData.NewRow();
            dr["ORDER_ID"] = OrderId;
            dr["PACKING_NO"] = "";
            dr["ACTUAL_WEIGHT"] = null;
            dr["ACTUAL_LENGTH"] = null;
            dr["ACTUAL_WIDTH"] = null;
            dr["ACTUAL_HEIGHT"] = null;
            ItemWeightData.Rows.Add(dr);

        }

        /// <summary>
        /// Writes saved values into the first row only, which matches box mode, where
        /// AddItemBoxData leaves exactly one row. dt must have at least one row. ACTUAL_VOLUME is
        /// rebuilt as in AddItemBoxData, so 40, 30 and null give "40*30*0".
        /// </summary>
        private void UpdateItemBoxData(DataTable dt, decimal? actual_weight, decimal? actual_length, decimal? actual_width, decimal? actual_height)
        {
            var row = dt.Rows[0];
            row["ACTUAL_WEIGHT"] = actual_weight;
            row["ACTUAL_LENGTH"] = actual_length;
            row["ACTUAL_WIDTH"] = actual_width;
            row["ACTUAL_HEIGHT"] = actual_height;
            var actualVol = (actual_length ?? 0) + "*" + (actual_width ?? 0) + "*" + (actual_height ?? 0);
            row["ACTUAL_VOLUME"] = actualVol;
        }

        /// <summary>
        /// Opens the weighing confirmation dialog for the loaded order and passes NumberType along.
        /// When the dialog returns true, the tip area is blanked. It runs from its command or from
        /// scan code 3 in Analysis.
        /// </summary>
        public void CheckConfirm()
        {
            try
            {
                if (!OrderId.HasValue)
                {
                    TipAndSpeech("", Language.Get("Lang.Msg.CheckOrderMsg6"), Language.Get("Lang.Msg.CheckOrderMsg6"), false);
                    return;
                }
                var win = new ConfirmationBoxWeightWindow();
                (win.DataContext as ConfirmationBoxWeightWindowViewModel).OrderId = OrderId;
                (win.DataContext as ConfirmationBoxWeightWindowViewModel).NumberType = NumberType;
                if (win.ShowDialog() == true)
                {
                    this.TextTip = OperationMessage.ErrorMsg("", "");
                }
            }
            catch (Exception ex)
            {
                TipAndSpeech("", Language.Get("Lang.Error"), ex.Message, false);
            }

        }

        /// <summary>
        /// 判断输入的箱子编号是否合法
        /// </summary>
        private string ParsingInputBoxNumber(string boxnum2)
        {
            // Splits a box scan into an order-level number, stored in WaybillNumOrReferNum, and a
            // box number, which is returned. A return of "" means the scan is not a usable box
            // number.
            if (string.IsNullOrEmpty(boxnum2))
            {
                return "";
            }
            boxnum2 = boxnum2.Trim().ToUpper();
            var array = Regex.Split(boxnum2.Trim().ToUpper(), "-", RegexOptions.IgnoreCase);
            // With exactly one hyphen, "abc-001" gives order number "ABC" and box number "001".
            // "-001" gives "" for the order number, which QueryOrderByBoxNum then rejects. "A-B-C"
            // has three parts and only passes if it fits the FBA rule below.
            if (array.Length == 2)
            {
                WaybillNumOrReferNum = Core.Proxy.Converter.Convert<string>(string.IsNullOrEmpty(array[0]) ? "" : array[0]);
                return Core.Proxy.Converter.Convert<string>(string.IsNullOrEmpty(array[1]) ? "" : array[1]);
            }
            else if (boxnum2.StartsWith("FBA") && boxnum2.Length > 12)
            {
                // Text that starts with "FBA" and is longer than 12 characters uses its first 12
                // characters as the order number and the whole text as the box number. For
                // example, "FBA123456789U001" gives "FBA123456789" and "FBA123456789U001".
                WaybillNumOrReferNum = Core.Proxy.Converter.Convert<string>(boxnum2.Substring(0, 12));
                return boxnum2;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reports one outcome in three ways: it speaks speakMessage with the current speech
        /// settings, shows errorMessage in TextTip, and appends a success or error entry chosen by
        /// status. The spoken and shown texts can differ, as in the exception paths that speak the
        /// error text and show another message.
        /// </summary>
        private void TipAndSpeech(string boxNumOrSku, string speakMessage, string errorMessage, bool status)
        {
            Primary.Utils.Speech.SpeakAsync(SpeechSettingModel, speakMessage);
            if (status)
            {
                TextTip = OperationMessage.SuccessMsg(boxNumOrSku, errorMessage);
                OperationMessageList.Add(OperationMessage.SuccessOperationMessage(boxNumOrSku, errorMessage));

            }
            else
            {
                TextTip = OperationMessage.ErrorMsg(boxNumOrSku, errorMessage);
                OperationMessageList.Add(OperationMessage.ErrorOperationMessage(boxNumOrSku, errorMessage));

            }

            // The list is re-sorted after every addition using OperationMessage.DateTimeCom, so a
            // new entry's position depends on that comparison, not on insertion order.
            ListSortUtil.Sort<OperationMessage>(OperationMessageList, OperationMessage.DateTimeCom);
        }

        /// <summary>
        /// Overload for messages whose spoken and shown text are the same.
        /// </summary>
        private void TipAndSpeech(string boxNumOrSku, string message, bool status)
        {
            TipAndSpeech(boxNumOrSku, message, message, status);
        }

        /// <summary>
        /// Doubles single quotes before text is placed inside a quoted SQL literal, so AB'C becomes
        /// AB''C. A null value is returned unchanged and interpolates as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }

        //扫描箱子号
        public void ScanBox()
        {
            // Handles a box scan. The field is cleared, and the text may be consumed as a command
            // by Analysis; otherwise it is parsed, looked up, shown and cached. Exceptions are
            // reported and written to debug output instead of reaching the command.
            if (string.IsNullOrEmpty(BoxNum))
            {
                TipAndSpeech(BoxNum, SpeechSettingModel.CheckWeight.OrderBoxNumRequired, false);
                return;
            }
            // The text is kept in num and the field cleared before any lookup, so even a failed
            // scan leaves the input empty for the next one.
            var num = BoxNum;
            BoxNum = "";

            try
            {
                if (Analysis(num))
                {
                    return;
                }
                var packingNo = ParsingInputBoxNumber(num);

                if (string.IsNullOrEmpty(packingNo))
                {
                    TipAndSpeech(num, SpeechSettingModel.CheckWeight.OrderBoxNumRequired, false);
                    return;
                }

                // Set only after parsing succeeds. InitBoxData and both caches use it as their
                // key.
                BoxNum2 = num;

                // The query runs even when the scan is already cached. A box that cannot be found
                // or added therefore fails here before the cache is consulted.
                var dicc = QueryOrderByBoxNum(WaybillNumOrReferNum, packingNo);

                // A failed lookup throws away the whole box cache. QueryOrderByBoxNum has already
                // reported why.
                if (dicc == null)
                {
                    BoxDictionary = null;
                    return;
                }
                if (BoxDictionary == null)
                {
                    BoxDictionary = new Dictionary<string, Dictionary<string, object>>();
                }
                // A non-empty cached entry wins over the fresh query result because
                // UpdateCacheData keeps saved actual values in it. This path reports success but
                // does not set IsSizeFocus.
                if (BoxDictionary.ContainsKey(BoxNum2))
                {
                    var cacheData = BoxDictionary[BoxNum2];
                    if (cacheData != null && cacheData.Count > 0)
                    {
                        InitBoxData(cacheData);
                        TipAndSpeech(num, SpeechSettingModel.CheckWeight.InputSuccess, true);
                        return;
                    }
                }
                InitBoxData(dicc);
                IsSizeFocus = true;
                TipAndSpeech(BoxNum2, SpeechSettingModel.CheckWeight.InputSuccess, true);

                // Stores the fresh query result. Removing first and then adding keeps exactly one
                // entry per scanned text, for example when an earlier entry was empty.
                if (BoxDictionary.ContainsKey(BoxNum2))
                {
                    BoxDictionary.Remove(BoxNum2);
                    BoxDictionary.Add(BoxNum2, dicc);
                }
                else
                {
                    BoxDictionary.Add(BoxNum2, dicc);
                }
            }
            catch (Exception ex)
            {
                TipAndSpeech(num, Core.Proxy.Language.Get("Lang.Error"), SpeechSettingModel.Exception, false);
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 扫描称重单
        /// </summary>
        private void ScanOrderNumIc()
        {
            // Handles an order-level scan. It blanks the tip, normalizes the text into OrderNum2,
            // empties the input, lets Analysis consume command codes, and then loads every box of
            // the matching order.
            try
            {
                this.TextTip = OperationMessage.ErrorMsg("", "");
                if (string.IsNullOrEmpty(OrderNum))
                {
                    TipAndSpeech(OrderNum, SpeechSettingModel.CheckWeight.OrderRequired, false);
                    return;
                }

                OrderNum2 = OrderNum.Trim().ToUpper();

                OrderNum = "";
                if (Analysis(OrderNum2))
                {
                    return;
                }

                QueryAllBoxByOrderNum(OrderNum2);

            }
            catch (Exception)
            {
                TipAndSpeech(OrderNum2, Core.Proxy.Language.Get("Lang.Error"), SpeechSettingModel.Exception, false);
            }
        }

        /// <summary>
        /// Loads all active box rows of the order matching the scanned number and fills the order
        /// fields and summary from the first row. Nothing is loaded unless the order already exists
        /// or the user adds it through the auto-add dialog.
        /// </summary>
        private void QueryAllBoxByOrderNum(string orderNum)
        {
            try
            {
                if (string.IsNullOrEmpty(orderNum))
                {
                    return;
                }
                // The grid is dropped first, so a failure below leaves it null instead of showing
                // the previous order's rows.
                this.ItemWeightData = null;
                orderNum = orderNum.ToUpper();

                // With no packing number, AutoAddOrder only checks that an order with this number
                // exists and otherwise offers the dialog. A refusal clears Attributes and OrderId.
                if (!AutoAddOrder(orderNum, null))
                {
                    TipAndSpeech(OrderNum2, SpeechSettingModel.CheckWeight.OrderRequired, false);
                    Attributes = null;
                    OrderId = null;
                    return;
                }

                // Only rows whose PL.STATUS is not 0 are returned; a null status also fails that
                // comparison. The number may match REFER_NUM, FBA_NUM, WAYBILL_NUM or
                // TRACKING_NUM, compared in upper case. If it matches several orders, all their
                // rows are loaded while OrderId comes from the first row.
                string sql = $@"
                                              SELECT PL.ID,
                                                   PL.ORDER_ID,
                                                   PL.PACKING_NO,
                                                   PL.WEIGHT,
                                                   PL.LENGTH,
                                                   PL.WIDTH,
                                                   PL.HEIGHT,
                                                   NVL(PL.LENGTH,0) || '*' || NVL(PL.WIDTH,0) || '*' || NVL(PL.HEIGHT,0) AS VOLUME,
                                                   PL.ACTUAL_WEIGHT,
                                                   PL.ACTUAL_LENGTH,
                                                   PL.ACTUAL_WIDTH,
                                                   PL.ACTUAL_HEIGHT,
                                                   O.DEPARTURE,
                                                   O.REFER_NUM,
                                                   O.FBA_WAREHOUSING_CODE,
                                                   O.EXPRESS_MODEL_CODE AS PRODUCT_CHANNEL_CODE,

                                                   O.DES,
                                                   O.PIECES AS ORDER_PIECES,
                                                   O.WEIGHT AS ORDER_WEIGHT,
                                                   O.VOLUME AS ORDER_VOLUME,
                                                   O.TOTAL_AMOUNT,
                                                   O.IS_TAX,
                                                   O.IS_CUSTOMS,
                                                   O.CUSTOMS_NUM,
                                                   O.CREATE_DATE AS ORDER_CREATE_DATE,
                                                   O.MODIFY_DATE AS ORDER_MODIFY_DATE,
                                                   O.STATUS AS ORDER_STATUS,
                                                   O.MEMO,
                                                   O.MANAGER_NAME,
                                                   O.WAYBILL_NUM,
                                                   O.FBA_NUM,
                                                   O.DES_TYPE,
                                                   O.TERMS,
                                                   O.ITEM_TYPE,
                                                   O.SPECIAL_GOODS,
                                                   O.OUT_DATE,
                                                   O.OPER_MEMO,
                                                   C.NAME AS CLIENT_NAME,
                                                   C.ID AS CLIENT_ID
                                                   FROM T_PACKING_LIST PL
                                                   LEFT JOIN T_ORDER O ON O.ID= PL.ORDER_ID
                                                   LEFT JOIN T_CLIENT C
                                                    ON C.ID = O.CLIENT_ID
                                                   WHERE   PL.STATUS <> 0
                                                    AND  (UPPER(O.REFER_NUM) = '{EscapeSql(orderNum.ToUpper())}' 
                                                        OR UPPER(O.FBA_NUM) = '{EscapeSql(orderNum.ToUpper())}'
                                                        OR UPPER(O.WAYBILL_NUM) = '{EscapeSql(orderNum.ToUpper())}'  
                                                        OR UPPER(O.TRACKING_NUM) = '{EscapeSql(orderNum.ToUpper())}') 
                                            ";
                this.ItemWeightData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                if (ItemWeightData != null && ItemWeightData.Rows.Count > 0)
                {
                    // The first row supplies the order id, client, waybill and status for the
                    // whole page; the other rows only feed the grid.
                    var firstData = ItemWeightData.Rows[0];
                    OrderId = Core.Proxy.Converter.Convert<long?>(firstData["ORDER_ID"]);
                    ClientId = Core.Proxy.Converter.Convert<int?>(firstData["CLIENT_ID"]);
                    ClientName = Core.Proxy.Converter.Convert<string>(firstData["CLIENT_NAME"]);
                    WaybillNumber = Core.Proxy.Converter.Convert<string>(firstData["WAYBILL_NUM"]);
                    OrderStatus = Core.Proxy.Converter.Convert<int?>(firstData["ORDER_STATUS"]);

                    var creatTime = Core.Proxy.Converter.Convert<DateTime?>(firstData["ORDER_CREATE_DATE"]);
                    string creatDate = "";
                    if (creatTime != null)
                    {
                        creatDate = ((System.DateTime)creatTime).ToString("yyyy-MM-dd HH:mm");
                    }

                    // A null DES_TYPE is shown as destination type 1 here, whereas InitOrderData
                    // shows empty text for it.
                    var desType = Core.Proxy.Converter.Convert<int?>(firstData["DES_TYPE"] == null ? null : firstData["DES_TYPE"]);

                    var attributes = new Dictionary<string, object>
                    {
                        {Core.Proxy.Language.Get("Lang.WaybillNumber"), Core.Proxy.Converter.Convert<string>(firstData["WAYBILL_NUM"])},
                        {Core.Proxy.Language.Get("Lang.AmazonFbaNum"), Core.Proxy.Converter.Convert<string>(firstData["FBA_NUM"])},
                        {Core.Proxy.Language.Get("Lang.Cleint"), Core.Proxy.Converter.Convert<string>(firstData["CLIENT_NAME"])},
                        {Core.Proxy.Language.Get("Lang.StartStation"), Core.Proxy.Converter.Convert<string>(firstData["DEPARTURE"])},
                        {Core.Proxy.Language.Get("Lang.DesCoutry"), Core.Proxy.Converter.Convert<string>(firstData["DES"])},
                        {Core.Proxy.Language.Get("Lang.DesType"), Core.Proxy.Language.Get("Lang.Enum.DesType."+(desType==null?1:desType))},
                        {Core.Proxy.Language.Get("Lang.TotalDeclarePrice"),  Core.Proxy.Converter.Convert<decimal?>(firstData["TOTAL_AMOUNT"])},
                        {Core.Proxy.Language.Get("Lang.PreWeight2"), Core.Proxy.Converter.Convert<decimal?>(firstData["ORDER_WEIGHT"])},
                        {Core.Proxy.Language.Get("Lang.PreVolume"), Core.Proxy.Converter.Convert<decimal?>(firstData["ORDER_VOLUME"])},
                        {Core.Proxy.Language.Get("Lang.PrePieces"), Core.Proxy.Converter.Convert<int?>(firstData["ORDER_PIECES"])},
                        {Core.Proxy.Language.Get("Lang.ForecastDate"), creatDate},
                        {Core.Proxy.Language.Get("Lang.GoodsType"),TransformationValue(Core.Proxy.Converter.Convert<int?>(firstData["ITEM_TYPE"]),"GoodsType")},
                        {Core.Proxy.Language.Get("Lang.SpecialProducts"), TransformationValue(Core.Proxy.Converter.Convert<int?>(firstData["SPECIAL_GOODS"]),"SpecialProducts")}
                    };
                    // Attributes is set to null and then to the new dictionary, which raises two
                    // change notifications.
                    this.Attributes = null;
                    this.Attributes = attributes;
                    TipAndSpeech(OrderNum2, SpeechSettingModel.CheckWeight.InputSuccess, true);
                }
                else
                {
                    TipAndSpeech(OrderNum2, SpeechSettingModel.CheckWeight.OrderRequired, false);
                    this.Attributes = null;
                }
            }
            catch (Exception)
            {
                TipAndSpeech(OrderNum2, Language.Get("Lang.Error"), SpeechSettingModel.Exception, false);
            }
        }

        /// <summary>
        /// Only blanks the tip area; no weight is read or stored here.
        /// </summary>
        public void ScanWeight()
        {
            this.TextTip = OperationMessage.ErrorMsg("", "");
        }

        /// <summary>
        /// Saves the single loaded box. It posts the box's ids and the four edited values, and on
        /// success mirrors them into the grid's first row and the BoxDictionary cache, then
        /// advances the order status. Null values are not checked here and are posted as they
        /// stand.
        /// </summary>
        private void UpdateWeight()
        {

            this.TextTip = OperationMessage.ErrorMsg("", "");
            var dataList = new List<object>();
            try
            {
                // The anonymous property names become the JSON keys, so renaming them changes the
                // request body. The box is wrapped in a list, so the body is a JSON array with one
                // element.
                var box = new { boxId = BoxId, orderId = OrderId, actualWeight = NewWeight, actualLength = NewLength, actualWidth = NewWidth, actualHeight = NewHeight };
                dataList.Add(box);
                var param = JsonConvert.SerializeObject(dataList);
                // Only the exact status text "success" counts as saved; any other value is
                // reported as a failure.
                var response = DataRequest.Post<int?>("/order/batchUpdateBox", param);
                if (response.Status == "success")
                {

                    // Local state is updated only after the service reports success, so a failed
                    // save leaves the grid and cache showing the previously saved values.
                    UpdateItemBoxData(ItemWeightData, NewWeight, NewLength, NewWidth, NewHeight);
                    UpdateCacheData(BoxNum2, NewWeight, NewLength, NewWidth, NewHeight);
                    TipAndSpeech("", SpeechSettingModel.CheckWeight.SaveSuccess, true);
                    UpdateOrderStatus();
                }
                else
                {
                    TipAndSpeech("", SpeechSettingModel.CheckWeight.SaveFail, false);
                }

            }
            catch (Exception)
            {
                TipAndSpeech("", Language.Get("Lang.Error"), SpeechSettingModel.Exception, false);
            }
        }
        /// <summary>
        /// Advances the order to status 12 when its known status is lower. If the cached auto-track
        /// settings have a "CHECK_IN" entry with AutoAdd true, it also posts a tracking record. All
        /// exceptions are swallowed, so a weight save already reported as successful is not
        /// followed by an error.
        /// </summary>
        private void UpdateOrderStatus()
        {
            try
            {
                // A null status, or one of 12 or more, skips the update. For example, status 5
                // becomes 12, while status 15 stays 15.
                if (OrderStatus != null && OrderStatus < 12)
                {
                    var param2 = JsonConvert.SerializeObject(new { id = OrderId, status = 12 });
                    var response = DataRequest.Post<int?>("/order/update", param2);
                    if (response.Status == "success")
                    {
                        OrderStatus = 12;
                        // The tracking post runs only after the status update succeeded, and its
                        // response is not checked.
                        var olv = DataCache.OrderAutoTrack;
                        if (olv == null)
                        {
                            return;
                        }

                        var oa = olv.Find(o => "CHECK_IN".Equals(o.Action));
                        if (oa == null)
                        {
                            return;
                        }
                        if (oa.AutoAdd == null || oa.AutoAdd != true)
                        {
                            return;
                        }

                        var trackingParam = JsonConvert.SerializeObject(new { orderId = OrderId, trackingAlias = oa.TrackingAlias, trackingName = oa.TrackingName, status = 12 });
                        DataRequest.Post<int?>("/tracking/add", trackingParam);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns true when the order (and the box, if a packing number is given) exists or was
        /// added automatically. Otherwise it announces this and opens the add-order dialog with the
        /// scanned number as both FBA and reference number. It then returns true only if the dialog
        /// closes with true and reports IsAutoAdd.
        /// </summary>
        private bool AutoAddOrder(string fbaNum, string packingListNum)
        {

            if (IsAutoAddPackingNo(fbaNum, packingListNum))
            {
                return true;
            }
            else
            {
                TipAndSpeech("", SpeechSettingModel.CheckWeight.IsAutoAddOrder, false);
                var view = new AutoAddOrderWindow();
                (view.DataContext as AutoAddOrderWindowViewModel).OrderId = null;
                (view.DataContext as AutoAddOrderWindowViewModel).FbaNum = fbaNum;
                (view.DataContext as AutoAddOrderWindowViewModel).ReferenceNo = fbaNum;
                (view.DataContext as AutoAddOrderWindowViewModel).PackingListNum = packingListNum;

                if (view.ShowDialog() == true && view.IsAutoAdd == true)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Looks up an order by any of its four numbers. With a packing number, it also asks
        /// AutoAddOrderWindowViewModel.AutoAddFbaOrder to add that box to the order. Any exception
        /// gives false, which sends AutoAddOrder on to the dialog.
        /// </summary>
        private bool IsAutoAddPackingNo(string num, string packingNo)
        {
            if (string.IsNullOrWhiteSpace(num))
            {
                return false;
            }

            try
            {
                // The query compares UPPER of each column with the text as given, so callers must
                // pass upper-cased numbers; both callers here do.
                var safeNum = EscapeSql(num);
                var orderDicc = DataRequest.QueryDictionary($"SELECT O.ID\r\n                                                    FROM T_ORDER O\r\n                                                    WHERE 1 = 1\r\n                                                   AND(UPPER(O.REFER_NUM) = '{safeNum}'\r\n                                                        OR UPPER(O.WAYBILL_NUM) = '{safeNum}'\r\n                                                        OR UPPER(O.FBA_NUM) = '{safeNum}'\r\n                                                        OR UPPER(O.TRACKING_NUM) = '{safeNum}' )");
                if (orderDicc == null || !Core.Proxy.Converter.Convert<long?>(orderDicc["ID"]).HasValue)
                {
                    return false;
                }
                var orderId = Core.Proxy.Converter.Convert<long?>(orderDicc["ID"] == null ? null : orderDicc["ID"]);

                // Without a packing number, finding the order is enough. With one, the result
                // depends on whether the box could be added.
                if (!string.IsNullOrWhiteSpace(packingNo))
                {

                    if (AutoAddOrderWindowViewModel.AutoAddFbaOrder(orderId, null, null, null, null, null, packingNo))
                    {
                        TipAndSpeech(num + "-" + packingNo, SpeechSettingModel.CheckWeight.IsAutoAddOrderPackingNo,
                     SpeechSettingModel.CheckWeight.IsAutoAddOrderPackingNo, false);
                        return true;
                    }
                    return false;
                }


                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds one packing-list row by order number and box number, offers to add the order or
        /// box when missing, and re-queries once after a successful add. It returns the row as a
        /// column dictionary and sets OrderStatus from it. Every failure returns null, clears BoxId
        /// and shows a message.
        /// </summary>
        private Dictionary<string, object> QueryOrderByBoxNum(string waybillNumOrReferNum, string boxNum)
        {
            if (string.IsNullOrEmpty(boxNum) || string.IsNullOrEmpty(waybillNumOrReferNum))
            {
                TipAndSpeech(waybillNumOrReferNum + "-" + boxNum, Language.Get("Lang.Msg.CheckOrderMsg2"), false);
                BoxId = null;
                return null;
            }
            var safeReferNum = EscapeSql(waybillNumOrReferNum);
            var safeBoxNum = EscapeSql(boxNum);
            // The order number must equal REFER_NUM, WAYBILL_NUM or TRACKING_NUM in upper case, or
            // appear anywhere inside FBA_NUM. The box number must equal PACKING_NO in upper case.
            // Unlike the order query, there is no PL.STATUS filter; the status comes back as
            // BOX_STATUS, and O.VOLUME comes back as VOLUME.
            string sql2 = $@"SELECT   PL.ID,
                                                   PL.ORDER_ID,
                                                   PL.PACKING_NO,
                                                   PL.WEIGHT,
                                                   PL.LENGTH,
                                                   PL.WIDTH,
                                                   PL.HEIGHT,
                                                   PL.ACTUAL_WEIGHT,
                                                   PL.ACTUAL_LENGTH,
                                                   PL.ACTUAL_WIDTH,
                                                   PL.STATUS AS BOX_STATUS,
                                                   PL.ACTUAL_HEIGHT,
                                                   C.NAME AS CLIENT_NAME,
                                                   C.ID AS CLIENT_ID,
                                                   O.DEPARTURE,
                                                   O.REFER_NUM,
                                                   O.FBA_WAREHOUSING_CODE,
                                                   O.EXPRESS_MODEL_CODE AS PRODUCT_CHANNEL_CODE,
                                                   O.DES,
                                                   O.PIECES AS ORDER_PIECES,
                                                   O.WEIGHT AS ORDER_WEIGHT,
                                                   O.VOLUME,
                                                   O.TOTAL_AMOUNT,
                                                  
                                                   O.IS_TAX,
                                                   O.IS_CUSTOMS,
                                                   O.CUSTOMS_NUM,
                                                  
                                                   O.CREATE_DATE AS ORDER_CREATE_DATE,
                                                   O.MODIFY_DATE AS ORDER_MODIFY_DATE,
                                                   O.STATUS AS ORDER_STATUS,
                                                   O.MEMO,
                                                   O.MANAGER_NAME,
                                                   O.WAYBILL_NUM,
                                                   O.DES_TYPE,
                                                   O.TERMS,
                                                   O.ITEM_TYPE,
                                                   O.SPECIAL_GOODS,
                                                   O.OUT_DATE,
                                                   O.OPER_MEMO
                                                  FROM T_PACKING_LIST PL
                                                  LEFT JOIN T_ORDER O
                                                    ON O.ID = PL.ORDER_ID
                                                  LEFT JOIN T_CLIENT C
                                                    ON C.ID = O.CLIENT_ID
                                                 WHERE 1 = 1
                                                   AND (UPPER(O.REFER_NUM) = '{safeReferNum}' 
                                                        OR UPPER(O.WAYBILL_NUM) = '{safeReferNum}'
                                                        OR instr(UPPER(O.FBA_NUM),'{safeReferNum}')>0
                                                        OR UPPER(O.TRACKING_NUM) = '{safeReferNum}'
                                                ) AND UPPER(PL.PACKING_NO) = '{safeBoxNum}'";
            var dicc = DataRequest.QueryDictionary(sql2);
            if (dicc == null || !Core.Proxy.Converter.Convert<long?>(dicc["ORDER_ID"]).HasValue)
            {

                // Only this path passes a box number to AutoAddOrder, so a missing box of an
                // existing order can be added without the dialog.
                if (!AutoAddOrder(waybillNumOrReferNum, boxNum))
                {
                    TipAndSpeech(waybillNumOrReferNum + "-" + boxNum, Language.Get("Lang.Msg.CheckOrderMsg1"), false);
                    BoxId = null;
                    return null;
                }
                else
                {
                    // Runs the same SQL again. If the add produced no matching row, the check
                    // below reports it.
                    dicc = DataRequest.QueryDictionary(sql2);
                }

            }

            if (dicc == null || !Core.Proxy.Converter.Convert<long?>(dicc["ORDER_ID"]).HasValue)
            {
                TipAndSpeech(waybillNumOrReferNum + "-" + boxNum, Language.Get("Lang.Msg.CheckOrderMsg1"), false);
                BoxId = null;
                return null;
            }

            // OrderStatus is taken from this row before InitBoxData runs, so a following save
            // compares against the status of this box's order.
            this.OrderStatus = Core.Proxy.Converter.Convert<int?>(dicc["ORDER_STATUS"]);
            return dicc;
        }



        /// <summary>
        /// Copies order fields from a box query row into the bound properties and rebuilds the
        /// summary. Exceptions while building it are written to debug output and rethrown to
        /// ScanBox's handler.
        /// </summary>
        private void InitOrderData(Dictionary<string, object> dicc)
        {
            OrderId = Core.Proxy.Converter.Convert<long?>(dicc["ORDER_ID"]);
            ClientId = Core.Proxy.Converter.Convert<int?>(dicc["CLIENT_ID"]);
            ClientName = Core.Proxy.Converter.Convert<string>(dicc["CLIENT_NAME"]);
            WaybillNumber = Core.Proxy.Converter.Convert<string>(dicc["WAYBILL_NUM"]);

            var creatTime = Core.Proxy.Converter.Convert<DateTime?>(dicc["ORDER_CREATE_DATE"]);
            string creatDate = "";
            if (creatTime != null)
            {
                creatDate = ((System.DateTime)creatTime).ToString("yyyy-MM-dd HH:mm");
            }
            // A null DES_TYPE gives empty text here. This summary has no FBA number row, unlike
            // the order query's, because the box query does not select FBA_NUM.
            var desType = Core.Proxy.Converter.Convert<int?>(dicc["DES_TYPE"]);
            string desTypeStr = "";
            if (desType != null)
            {
                desTypeStr = Core.Proxy.Language.Get("Lang.Enum.DesType." + desType);
            }
            try
            {
                var attributes = new Dictionary<string, object>
                    {
                        {Core.Proxy.Language.Get("Lang.WaybillNumber"), Core.Proxy.Converter.Convert<string>(dicc["WAYBILL_NUM"])},
                        {Core.Proxy.Language.Get("Lang.Cleint"), Core.Proxy.Converter.Convert<string>(dicc["CLIENT_NAME"])},
                        {Core.Proxy.Language.Get("Lang.StartStation"), Core.Proxy.Converter.Convert<string>(dicc["DEPARTURE"])},
                        {Core.Proxy.Language.Get("Lang.DesCoutry"), Core.Proxy.Converter.Convert<string>(dicc["DES"])},
                        {Core.Proxy.Language.Get("Lang.DesType"), desTypeStr},
                        {Core.Proxy.Language.Get("Lang.TotalDeclarePrice"),  Core.Proxy.Converter.Convert<decimal?>(dicc["TOTAL_AMOUNT"])},
                        {Core.Proxy.Language.Get("Lang.PreWeight2"), Core.Proxy.Converter.Convert<decimal?>(dicc["ORDER_WEIGHT"])},
                        {Core.Proxy.Language.Get("Lang.PreVolume"), Core.Proxy.Converter.Convert<decimal?>(dicc["VOLUME"])},
                        {Core.Proxy.Language.Get("Lang.PrePieces"), Core.Proxy.Converter.Convert<int?>(dicc["ORDER_PIECES"])},
                        {Core.Proxy.Language.Get("Lang.ForecastDate"), creatDate},
                        {Core.Proxy.Language.Get("Lang.GoodsType"),TransformationValue(Core.Proxy.Converter.Convert<int?>(dicc["ITEM_TYPE"]),"GoodsType")},
                        {Core.Proxy.Language.Get("Lang.SpecialProducts"), TransformationValue(Core.Proxy.Converter.Convert<int?>(dicc["SPECIAL_GOODS"]),"SpecialProducts")}
                    };
                this.Attributes = null;
                this.Attributes = attributes;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Loads one box into the page. Order data comes first so OrderId is set before the grid
        /// row is built; then come the box id and the edited values from the ACTUAL_* columns.
        /// </summary>
        private void InitBoxData(Dictionary<string, object> dicc)
        {

            InitOrderData(dicc);
            BoxId = Core.Proxy.Converter.Convert<long?>(dicc["ID"]);
            var weight = Core.Proxy.Converter.Convert<decimal?>(dicc["WEIGHT"]);
            var length = Core.Proxy.Converter.Convert<decimal?>(dicc["LENGTH"]);
            var width = Core.Proxy.Converter.Convert<decimal?>(dicc["WIDTH"]);
            var height = Core.Proxy.Converter.Convert<decimal?>(dicc["HEIGHT"]);

            NewWeight = Core.Proxy.Converter.Convert<decimal?>(dicc["ACTUAL_WEIGHT"]);
            NewLength = Core.Proxy.Converter.Convert<decimal?>(dicc["ACTUAL_LENGTH"]);
            NewWidth = Core.Proxy.Converter.Convert<decimal?>(dicc["ACTUAL_WIDTH"]);
            NewHeight = Core.Proxy.Converter.Convert<decimal?>(dicc["ACTUAL_HEIGHT"]);

            // A table cached under BoxNum2 is reused as it is, so its row keeps values saved
            // earlier in the session even when the query dictionary holds older ones. Only a first
            // scan builds a new one-row table and caches it.
            if (Dictionary.ContainsKey(BoxNum2))
            {
                ItemWeightData = Dictionary[BoxNum2];
            }
            else
            {
                AddItemBoxData(BoxId, OrderId, BoxNum2, weight, length, width, height, NewWeight, NewLength, NewWidth, NewHeight);
                Dictionary.Add(BoxNum2, ItemWeightData);
            }

        }

        /// <summary>
        /// Writes saved actual values into the cached query row for a box so that a rescan shows
        /// them. Nothing happens when the key is not present.
        /// </summary>
        private void UpdateCacheData(string boxNum, decimal? actual_weight, decimal? actual_length, decimal? actual_width, decimal? actual_height)
        {
            if (BoxDictionary.ContainsKey(boxNum))
            {
                var cacheData = BoxDictionary[boxNum];
                cacheData["ACTUAL_WEIGHT"] = actual_weight;
                cacheData["ACTUAL_LENGTH"] = actual_length;
                cacheData["ACTUAL_WIDTH"] = actual_width;
                cacheData["ACTUAL_HEIGHT"] = actual_height;
                // The same dictionary object is removed and stored again under the same key, so
                // the entry count does not change.
                BoxDictionary.Remove(boxNum);
                BoxDictionary[boxNum] = cacheData;
            }
        }


        /// <summary>
        /// 批量保存称重信息
        /// </summary>
        private void SaveBoxsWeight()
        {
            // Saves every grid row in one request. Rows are checked in order, and the first one
            // with a missing or negative actual weight, length, width or height stops the save
            // with that field's message, so nothing is posted unless all rows pass. For example,
            // three rows where the second has no width produce the width message and no request.
            try
            {
                if (ItemWeightData == null || ItemWeightData.Rows.Count == 0)
                {
                    TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg3"), false);
                    return;
                }

                var dataList = new List<object>();
                foreach (DataRow dr in ItemWeightData.Rows)
                {
                    var actuallWight = Core.Proxy.Converter.Convert<decimal?>(dr["ACTUAL_WEIGHT"]);
                    var actualLength = Core.Proxy.Converter.Convert<decimal?>(dr["ACTUAL_LENGTH"]);
                    var actualWidth = Core.Proxy.Converter.Convert<decimal?>(dr["ACTUAL_WIDTH"]);
                    var actualHeight = Core.Proxy.Converter.Convert<decimal?>(dr["ACTUAL_HEIGHT"]);

                    if (actuallWight == null || actuallWight < 0)
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg4"), false);
                        return;
                    }
                    if (actualLength == null || actualLength < 0)
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg5"), false);
                        return;
                    }
                    if (actualWidth == null || actualWidth < 0)
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg6"), false);
                        return;
                    }
                    if (actualHeight == null || actualHeight < 0)
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg7"), false);
                        return;
                    }
                    // Each row is sent with its own ID and PACKING_NO but with the page's OrderId,
                    // not the row's ORDER_ID. The property names become the JSON keys.
                    var d = new
                    {
                        id = Core.Proxy.Converter.Convert<long?>(dr["ID"]),
                        orderId = Core.Proxy.Converter.Convert<long?>(OrderId),
                        packingNO = Core.Proxy.Converter.Convert<string>(dr["PACKING_NO"]),
                        actualWeight = actuallWight,
                        actualLength = actualLength,
                        actualWidth = actualWidth,
                        actualHeight = actualHeight
                    };

                    dataList.Add(d);
                }

                var param = JsonConvert.SerializeObject(dataList);
                var response = DataRequest.Post<int?>("/order/batchUpdateBoxWeight", param);
                // On success the grid is not reloaded; only the tip and the order status change.
                if (response.Status == "success")
                {
                    TipAndSpeech("", SpeechSettingModel.CheckWeight.SaveSuccess, true);
                    UpdateOrderStatus();
                }
                else
                {
                    TipAndSpeech("", SpeechSettingModel.CheckWeight.SaveFail, false);
                }


            }
            catch (Exception)
            {
                TipAndSpeech("", Language.Get("Lang.Error"), SpeechSettingModel.Exception, false);
            }
        }
        /// <summary>
        /// Turns a bit-flag value into a comma-separated list of localized names, one per set bit,
        /// looked up as application resources named "Lang.Enum." plus parameter plus the bit value.
        /// Null or 0 gives "". For example, 5 yields the resources for 4 and then 1. FindResource
        /// throws when a resource key is missing.
        /// </summary>
        private string TransformationValue(int? value, string parameter)
        {
            if (value == null)
            {
                return "";
            }
            var valueList = ConverValue(value.Value);
            if (valueList != null && valueList.Count > 0)
            {
                var goodsTypeVal = "";
                foreach (int v in valueList)
                {
                    goodsTypeVal += "," + Application.Current.FindResource("Lang.Enum." + parameter + "." + v);
                }
                // Each name is added with a leading comma, and Substring(1) removes the first one.
                return goodsTypeVal.Substring(1);
            }
            return "";
        }

        /// <summary>
        /// Splits a number into its set bits, highest first. It writes the number in binary and
        /// turns each "1" digit into 1 followed by as many zeros as digits remain. For example, 13
        /// is "1101", which gives "1000", "100" and "1", that is 8, 4 and 1.
        /// </summary>
        private List<int> ConverValue(int value)
        {
            string inStr = Convert.ToString(value, 2);
            List<int> newValList = new List<int>();
            for (int i = 0; i < inStr.Length; i++)
            {
                string s = "";
                if ("1".Equals((inStr[i].ToString())))
                {
                    s = "1";
                    for (int j = i + 1; j < inStr.Length; j++)
                    {
                        s = s + "0";
                    }
                }

                if (!string.IsNullOrEmpty(s))
                {
                    int newVal = Convert.ToInt32(s, 2);
                    newValList.Add(newVal);
                }
            }
            return newValList;
        }
    }
}
