/*
 * Runs a scan-and-count page for checking the cargo of packed boxes against an order's forecast
 * and posting the counts to the server. Every scan enters through ScanBoxOrSku. Control codes are
 * run by Analysis. checkIsBoxNum decides whether the text is a box label, then ScanBox and
 * QueryOrderByBoxNum load the order and QueryItemSkuByBoxId fills SkuDataTable. Each later SKU
 * scan adds one to a row's ACTUAL_QUANTITY until SaveBoxs posts the table. In AutoAdd mode,
 * AutoAdd or ImportPrePackingList stage rows for several boxes in TemporarySKU, and SaveBoxs posts
 * them box by box. BoxId, OrderId, OrderType, Type, TypeMode and ScanCount carry the state between
 * these calls.
 */
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Primary.ViewModels.Operate
{
    /// <summary>
    /// Gets change notification from NotificationObject. Every bindable property below stores its
    /// value and then raises PropertyChanged under its own name, so assigning a new table or
    /// collection object makes the bound view pick it up.
    /// </summary>
    class CheckBoxsPageViewModel : NotificationObject
    {
        #region Propertys
        /// <summary>
        /// Each command that the constructor assigns runs the method named there with no argument.
        /// Its outcome reaches the view only through the bound properties and through TipAndSpeech
        /// messages, not through a return value.
        /// </summary>
        public DelegateCommand DownLoadPrePackingListCommand { get; private set; }
        public DelegateCommand ImportPrePackingListCommand { get; private set; }
        public DelegateCommand AutoAddCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteSKULineCommand { get; private set; }
        public DelegateCommand QuerySkuDataCommand { get; private set; }
        public DelegateCommand SaveBoxsCommand { get; private set; }
        public DelegateCommand CheckConfirmCommand { get; private set; }
        public DelegateCommand CheckBoxsQuickCommand { get; private set; }
        public DelegateCommand ScanBoxCommand { get; private set; }
        public DelegateCommand ScanSKUCommand { get; private set; }
        public DelegateCommand EditSkuNumCommand { get; private set; }
        public DelegateCommand ExportDataCommand { get; private set; }
        public DelegateCommand ExportPreDataCommand { get; private set; }

        public DelegateCommand PrintSkuCommand { get; private set; }

        public DelegateCommand PrintWlmsPackingCommand { get; private set; }

        /// <summary>
        /// When true, which is the default, QueryOrderByBoxNum rejects a type "1" box whose order
        /// departure text does not contain the current organization name. This check never runs in
        /// AutoAdd mode.
        /// </summary>
        public bool IsCheck { get => _isCheck; set { _isCheck = value; RaisePropertyChanged("IsCheck"); } }
        private bool _isCheck = true;

        /// <summary>
        /// Counts the SKU scans made since the current box was loaded or saved. A null value is
        /// treated as 0 when the next SKU is counted, so the first scan makes it 1.
        /// </summary>
        private int? _scanCount;


        /// <summary>
        /// A value above zero makes the next box scan only warn and reset the count to 0. The scan
        /// after that does switch boxes and reloads the SKU table from the server.
        /// </summary>
        public int? ScanCount
        {
            get { return _scanCount; }
            set
            {
                _scanCount = value;
                RaisePropertyChanged("ScanCount");
            }
        }
        /// <summary>
        /// Loaded once in the constructor. The scan and save messages come from its CheckIn texts
        /// and the print messages from Bagging. The same object also carries the settings that
        /// Speech.SpeakAsync receives.
        /// </summary>
        private SpeechSettingModel _speechSettingModel;
        /// <summary>
        /// 语音设置
        /// </summary>
        public SpeechSettingModel SpeechSettingModel
        {
            get { return _speechSettingModel; }
            set
            {
                _speechSettingModel = value;
                RaisePropertyChanged("SpeechSettingModel");
            }
        }

        /// <summary>
        /// Set once in the constructor to a localized hint. No other method in this class assigns
        /// it.
        /// </summary>
        private string _scanHintInfo;
        /// <summary>
        /// 提示信息
        /// </summary>
        public string ScanHintInfo
        {
            get { return _scanHintInfo; }
            set
            {
                _scanHintInfo = value;
                RaisePropertyChanged("ScanHintInfo");
            }
        }

        private string _checkOkStatus = "";

        /// <summary>
        /// 确认操作后的订单状态，在箱单"已验货"操作后，需要更改为"已验货"，点击"已装箱"按钮，还原""
        /// </summary>
        public string CheckOkStatus
        {
            get => _checkOkStatus;
            set
            {
                _checkOkStatus = value;
                RaisePropertyChanged("CheckOkStatus");
            }
        }

        /// <summary>
        /// ExportData passes this value to ExportUtils.ToExcel as the export format.
        /// DownloadPackingList passes the fixed text "excel" instead.
        /// </summary>
        private string _selectionFormat;
        /// <summary>
        /// 导出种类 "xlsx" 类型excel 2007及以上
        /// </summary>
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }

        /// <summary>
        /// Holds a VisibilityModel value. It starts COLLAPSED, and the constructor makes it VISIBLE
        /// only for users who hold the check-confirmation permission.
        /// </summary>
        private string _isHiddenCheckConfirmCommand;
        /// <summary>
        /// 扫码确认按钮是否隐藏
        /// </summary>
        public string IsHiddenCheckConfirmCommand
        {
            get { return _isHiddenCheckConfirmCommand; }
            set
            {
                _isHiddenCheckConfirmCommand = value;
                RaisePropertyChanged("IsHiddenCheckConfirmCommand");
            }
        }

        /// <summary>
        /// Holds a VisibilityModel value. It starts COLLAPSED and becomes VISIBLE only when the
        /// user holds the check-box permission.
        /// </summary>
        private string _isHiddenSaveBoxsCommand;
        /// <summary>
        /// 验货按钮是否隐藏
        /// </summary>
        public string IsHiddenSaveBoxsCommand
        {
            get { return _isHiddenSaveBoxsCommand; }
            set
            {
                _isHiddenSaveBoxsCommand = value;
                RaisePropertyChanged("IsHiddenSaveBoxsCommand");
            }
        }

        /// <summary>
        /// In this class it is either "AutoAdd" or empty/null. "AutoAdd" has four effects:
        /// QueryItemSkuByBoxId stages forecast rows in TemporarySKU, the station check is skipped,
        /// checkIsBoxNum no longer creates missing packing lists, and SaveBoxs takes its multi-box
        /// path. A fully successful save sets it back to "".
        /// </summary>
        private string _typeMode;
        /// <summary>
        /// 操作类型
        /// </summary>
        public string TypeMode
        {
            get { return _typeMode; }
            set { _typeMode = value; RaisePropertyChanged("TypeMode"); }
        }

        /// <summary>
        /// Copied from PresentWaybillNumber after a successful save. ScanBox compares the two and
        /// asks before it loads a box from a different waybill. While it is still null, no prompt
        /// appears.
        /// </summary>
        private string _beforeWaybillNumber;
        /// <summary>
        /// 前一票运单号
        /// </summary>
        public string BeforeWaybillNumber
        {
            get { return _beforeWaybillNumber; }
            set { _beforeWaybillNumber = value; RaisePropertyChanged("BeforeWaybillNumber"); }
        }

        /// <summary>
        /// The waybill part of the box label that QueryOrderByBoxNum last accepted on a ScanBox
        /// path.
        /// </summary>
        private string _presentWaybillNumber;
        /// <summary>
        /// 现在的运单号
        /// </summary>
        public string PresentWaybillNumber
        {
            get { return _presentWaybillNumber; }
            set { _presentWaybillNumber = value; RaisePropertyChanged("PresentWaybillNumber"); }
        }

        private int? _clientId;




        /// <summary>
        /// 客户Id
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }

        private string _clientName;
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }

        /// <summary>
        /// Collapsed by default. The constructor shows the automatic-creation button only when the
        /// user has the autoAddPackingList permission.
        /// </summary>
        public Visibility _isAutoAdd = Visibility.Collapsed;
        /// <summary>
        /// 自动新建按钮权限是否显示
        /// </summary>
        public Visibility IsAutoAdd
        {
            get { return _isAutoAdd; }
            set
            {
                _isAutoAdd = value;
                RaisePropertyChanged("IsAutoAdd");
            }
        }

        /// <summary>
        /// Collapsed by default. It becomes visible only when the constructor's permission check
        /// passes.
        /// </summary>
        public Visibility _isCheckBoxsQuick = Visibility.Collapsed;
        /// <summary>
        /// 查看箱单快捷页面权限是否显示
        /// </summary>
        public Visibility IsCheckBoxsQuick
        {
            get { return _isCheckBoxsQuick; }
            set
            {
                _isCheckBoxsQuick = value;
                RaisePropertyChanged("IsCheckBoxsQuick");
            }
        }

        /// <summary>
        /// Set by QueryOrderByBoxNum. CheckConfirm, QuerySkuScanData, IsExistBox, the AutoAdd
        /// forecast query, the status update in SaveBoxs, ExportData and ExportPreData all work
        /// from this order ID.
        /// </summary>
        private long? _orderId;
        /// <summary>
        /// 订单Id
        /// </summary>
        public long? OrderId
        {
            get { return _orderId; }
            set { _orderId = value; RaisePropertyChanged("OrderId"); }
        }

        /// <summary>
        /// Null means no box is loaded, and ScanBoxOrSku then accepts only box labels.
        /// QueryOrderByBoxNum sets it to the packing list ID, or to null when the lookup fails. A
        /// successful save clears it again.
        /// </summary>
        private long? _boxId;
        /// <summary>
        /// 箱单Id
        /// </summary>
        public long? BoxId
        {
            get { return _boxId; }
            set { _boxId = value; RaisePropertyChanged("BoxId"); }
        }

        /// <summary>
        /// Usually holds the packing number of the loaded box, which is the part of the label after
        /// the hyphen. In AutoAdd mode it holds the number of boxes instead: AutoAdd copies it from
        /// its dialog, ImportPrePackingList raises it to the highest box number in the sheet, and
        /// SaveBoxs loops that many times.
        /// </summary>
        private string _boxNum;
        /// <summary>
        /// 箱单号
        /// </summary>
        public string BoxNum
        {
            get { return _boxNum; }
            set { _boxNum = value; RaisePropertyChanged("BoxNum"); }
        }

        /// <summary>
        /// Bound to the scan input. ScanBoxOrSku reads it and empties it at once, so the next scan
        /// starts from a blank field.
        /// </summary>
        private string _boxNumOrSku;
        /// <summary>
        /// 待处理的箱单或SKU
        /// </summary>
        public string BoxNumOrSku
        {
            get { return _boxNumOrSku; }
            set { _boxNumOrSku = value; RaisePropertyChanged("BoxNumOrSku"); }
        }

        /// <summary>
        /// 临时存储SKU
        /// </summary>
        private DataTable _temporarySKU;
        /// <summary>
        /// Staging table for AutoAdd and the spreadsheet import, holding one row per SKU per box.
        /// It has BOXID and PRELISTID columns, which SkuDataTable's own layout lacks. Its rows
        /// reach the grid only when this table, or a sorted copy of it, is assigned to
        /// SkuDataTable.
        /// </summary>
        public DataTable TemporarySKU
        {
            get { return _temporarySKU; }
            set { _temporarySKU = value; RaisePropertyChanged("TemporarySKU"); }
        }

        /// <summary>
        /// 预报箱号list
        /// </summary>
        private DataTable _preBoxList;
        /// <summary>
        /// Filled by IsExistBox with the pre-packing-list IDs of the current order.
        /// ImportPrePackingList reads PRELISTID from it for each imported row.
        /// </summary>
        public DataTable PreBoxList
        {
            get { return _preBoxList; }
            set { _preBoxList = value; RaisePropertyChanged("PreBoxList"); }
        }

        /// <summary>
        /// 预报箱单信息
        /// </summary>
        private DataTable _forecastPackingList;
        /// <summary>
        /// Holds one row per packing list of a waybill, with ID, PACKING_NO and ORDERID, as loaded
        /// by QueryByWaybillNum. SaveBoxs reloads it for each box in AutoAdd mode to find that
        /// box's packing list ID.
        /// </summary>
        public DataTable ForecastPackingList
        {
            get { return _forecastPackingList; }
            set { _forecastPackingList = value; RaisePropertyChanged("ForecastPackingList"); }
        }

        /// <summary>
        /// Holds only the latest message. OperationMessageList keeps the full history.
        /// </summary>
        private OperationMessage _textTip;
        /// <summary>
        /// 提示消息  
        /// </summary>
        public OperationMessage TextTip
        {
            get { return _textTip; }
            set { _textTip = value; RaisePropertyChanged("TextTip"); }
        }

        private string _waybillNumber;
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set { _waybillNumber = value; RaisePropertyChanged("WaybillNumber"); }
        }


        private int? _orderStatus;

        /// <summary>
        /// 运单状态
        /// </summary>
        public int? OrderStatus
        {
            get { return _orderStatus; }
            set
            {
                _orderStatus = value;
                RaisePropertyChanged("OrderStatus");
            }
        }

        private string _referenceNo;
        public string ReferenceNo
        {
            get { return _referenceNo; }
            set { _referenceNo = value; RaisePropertyChanged("ReferenceNo"); }
        }

        /// <summary>
        /// The single row read from the product channel of the scanned waybill, used through its
        /// TYPE key. checkIsBoxNum replaces it on every scan that reaches it, so it can become null
        /// after a scan whose prefix matches no waybill. ScanBox and QueryOrderByBoxNum read TYPE
        /// on the assumption that a successful checkIsBoxNum has just loaded it.
        /// </summary>
        private Dictionary<string, object> _orderType;
        /// <summary>
        /// 出货方式：内运，外运
        /// </summary>
        public Dictionary<string, object> OrderType
        {
            get { return _orderType; }
            set { _orderType = value; RaisePropertyChanged("OrderType"); }
        }

        /// <summary>
        /// A text copy of OrderType's TYPE; the branches in this class test for "1" and "2". It is
        /// reassigned only when the channel lookup returns a row. After a SKU scan it therefore
        /// still holds the value of the loaded box, and that value is what ScanSKU branches on.
        /// </summary>
        private string _type;
        /// <summary>
        /// 类型
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; RaisePropertyChanged("Type"); }
        }

        /// <summary>
        /// 预报Sku集合
        /// </summary>
        private DataTable _skuDataTable;
        /// <summary>
        /// The grid of the current box. It can have two layouts. InitSkuItemData and the t_cargo
        /// query give PACKING_LIST_ID, ID, QUANTITY, ACTUAL_QUANTITY and WEIGHT. After AutoAdd or
        /// an import it has the TemporarySKU layout with BOXID and PRELISTID. SaveBoxs reads
        /// PRELISTID only on its AutoAdd path and PACKING_LIST_ID only on the other path, so
        /// TypeMode has to match the layout.
        /// </summary>
        public DataTable SkuDataTable
        {
            get { return _skuDataTable; }
            set { _skuDataTable = value; RaisePropertyChanged("SkuDataTable"); }
        }

        /// <summary>
        /// 当前行
        /// </summary>
        private DataRowView _itemSkuRow;

        /// <summary>
        /// The selected grid row. EditSkuNum reads its SKU cell, so a row must be selected before
        /// that command runs.
        /// </summary>
        public DataRowView ItemSkuRow
        {
            get { return _itemSkuRow; }
            set { _itemSkuRow = value; RaisePropertyChanged("ItemSkuRow"); }
        }


        /// <summary>
        /// 运单相关额外信息
        /// </summary>
        private Dictionary<string, object> _attributes;
        /// <summary>
        /// 运单相关额外信息
        /// </summary>
        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; RaisePropertyChanged("Attributes"); }
        }


        /// <summary>
        /// 消息提示集合，显示所有验货后消息     
        /// </summary>
        private ObservableCollection<OperationMessage> _operationMessageList;
        /// <summary>
        /// 消息提示集合，显示所有验货后消息
        /// </summary>
        public ObservableCollection<OperationMessage> OperationMessageList
        {
            get { return _operationMessageList; }
            set { _operationMessageList = value; RaisePropertyChanged("OperationMessageList"); }
        }

        private Dictionary<string, Dictionary<string, object>> _skuSetMap;
        /// <summary>
        /// sku集合
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> SkuSetMap
        {
            get { return _skuSetMap; }
            set { _skuSetMap = value; RaisePropertyChanged("SkuSetMap"); }
        }

        private HashSet<Dictionary<string, object>> _skuWeighedSet;
        /// <summary>
        /// sku集合
        /// </summary>
        public HashSet<Dictionary<string, object>> SkuWeighedSet
        {
            get { return _skuWeighedSet; }
            set { _skuWeighedSet = value; RaisePropertyChanged("SkuWeighedSet"); }
        }

        #endregion

        /// <summary>
        /// Sets button visibility from permissions, creates the message list and both caches, loads
        /// the speech settings, wires the commands and builds the two tables. The tables must exist
        /// before any command runs, because AutoAdd, AddLine and the scan methods use SkuDataTable
        /// and TemporarySKU without creating them.
        /// </summary>
        public CheckBoxsPageViewModel()
        {
            if (Proxy.UserPermition.HasPermition("autoAddPackingList"))
            {
                IsAutoAdd = Visibility.Visible;
            }

            if (Proxy.UserPermition.HasPermition("checkBoxsQuick "))
            {
                IsCheckBoxsQuick = Visibility.Visible;
            }

            OperationMessageList = new ObservableCollection<OperationMessage>();

            SkuSetMap = new Dictionary<string, Dictionary<string, object>>();

            SkuWeighedSet = new HashSet<Dictionary<string, object>>();

            // Must yield an object. TipAndSpeech and every scan branch read
            // SpeechSettingModel.CheckIn directly.
            SpeechSettingModel = SerializeUtils.Get<SpeechSettingModel>();
            ScanHintInfo = Proxy.Language.Get("Lang.BoxNumHintInfo");
            IsHiddenCheckConfirmCommand = VisibilityModel.COLLAPSED;
            IsHiddenSaveBoxsCommand = VisibilityModel.COLLAPSED;
            QuerySkuDataCommand = new DelegateCommand(QuerySkuScanData);
            SaveBoxsCommand = new DelegateCommand(SaveBoxs);
            CheckBoxsQuickCommand = new DelegateCommand(CheckBoxsQuick);
            CheckConfirmCommand = new DelegateCommand(CheckConfirm);
            ScanBoxCommand = new DelegateCommand(ScanBoxOrSku);
            EditSkuNumCommand = new DelegateCommand(EditSkuNum);
            // A blank SKU gives SkuDataTable its columns and no rows, which is the starting grid
            // before any box is scanned.
            InitSkuItemData(null, null, null, "", "", 0, 0, 0);
            ExportDataCommand = new DelegateCommand(ExportData);
            DeleteSKULineCommand = new DelegateCommand(DeleteSKULine);
            AddLineCommand = new DelegateCommand(AddLine);
            AutoAddCommand = new DelegateCommand(AutoAdd);
            ImportPrePackingListCommand = new DelegateCommand(ImportPrePackingList);
            DownLoadPrePackingListCommand = new DelegateCommand(DownLoadPrePakingList);
            ExportPreDataCommand = new DelegateCommand(ExportPreData);
            PrintSkuCommand = new DelegateCommand(PrintSku);
            PrintWlmsPackingCommand = new DelegateCommand(PrintWlmsPacking);

            // The permission names are looked up as language resources, so the check uses the
            // localized text of these keys.
            if (Proxy.UserPermition.HasPermition(Proxy.Language.TryGet("Lang.RolePermissionsSetting.CheckBox")))
            {
                IsHiddenSaveBoxsCommand = VisibilityModel.VISIBLE;
            }

            if (Proxy.UserPermition.HasPermition(Proxy.Language.TryGet("Lang.RolePermissionsSetting.CheckConfirmation")))
            {
                IsHiddenCheckConfirmCommand = VisibilityModel.VISIBLE;
            }

            // TemporarySKU gets its AutoAdd layout only here. AutoAdd and the import only clear
            // its rows, so its columns stay in place.
            TemporarySKU = new DataTable();
            TemporarySKU.Columns.AddRange(new[]{
                        DataColumnUtils.IsSelectedDefaultFalse,
                        DataColumnUtils.Create("BOXID"),
                        DataColumnUtils.Create("PRELISTID"),
                        DataColumnUtils.Create("ID", ""),
                        DataColumnUtils.Create("BOX_NUM"),
                        DataColumnUtils.Create("SKU", ""),
                        DataColumnUtils.Create("NAME",""),
                        DataColumnUtils.Create("ACTUAL_QUANTITY", ""),
                        DataColumnUtils.Create("WEIGHT", ""),
                        DataColumnUtils.Create("QUANTITY", ""),
            });

        }

        #region commands

        /// <summary>
        /// Builds a multi-box check from the order's forecast. The dialog supplies a waybill and a
        /// box count. Box 1 of the order is loaded, and every box number from 1 to the count gets
        /// one staged row per forecast SKU. Example: a count of "3" with two forecast SKUs gives
        /// six rows. Box 1 carries the forecast quantities and boxes 2 and 3 carry zeros; these
        /// rows become SkuDataTable.
        /// </summary>
        private void AutoAdd()
        {
            // Clears the previous grid, the order attributes and the staged rows so that data from
            // an earlier box cannot mix into the new rows.
            SkuDataTable.Clear(); ///清除缓存
            if (Attributes != null)
            {
                Attributes.Clear();
            }
            if (TemporarySKU != null)
            {
                TemporarySKU.Clear();
            }
            AutoAddWindow autoAddWindow = new AutoAddWindow();
            if (autoAddWindow.ShowDialog() == true)
            {
                WaybillNumber = autoAddWindow.WaybillNumber;
                BoxNum = autoAddWindow.BoxNum;
                // Set before the lookup so that QueryOrderByBoxNum skips the station check and
                // QueryItemSkuByBoxId appends to TemporarySKU instead of replacing SkuDataTable.
                TypeMode = "AutoAdd";
                /// 箱子数量
                QueryOrderByBoxNum(WaybillNumber, "1");
                // Proxy.Converter turns the dialog's count text into the loop bound. Box numbers
                // are passed on as text starting from "1".
                for (int i = 0; i < Proxy.Converter.Convert<int>(BoxNum); i++)
                {
                    QueryItemSkuByBoxId(BoxId, (i + 1).ToString());
                }
                // SkuDataTable now refers to the same table object as TemporarySKU, so a later
                // clear of either one empties both.
                SkuDataTable = TemporarySKU;
            }
        }

        /// <summary>
        /// Appends a copy of the last row's values, with the same box, SKU and quantities. On an
        /// empty grid it adds a blank row instead. Any exception is shown in a message box and adds
        /// nothing.
        /// </summary>
        private void AddLine() ///批量新增
        {
            if (SkuDataTable.Rows.Count > 0)
            {
                try
                {
                    DataRow row = SkuDataTable.Rows[SkuDataTable.Rows.Count - 1];
                    SkuDataTable.Rows.Add(row.ItemArray);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                try
                {
                    var row = SkuDataTable.NewRow();
                    SkuDataTable.Rows.Add(row);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Removes every row whose IsSelected cell equals "True". The rows are collected first
        /// because removing from Rows while enumerating it throws.
        /// </summary>
        public void DeleteSKULine()  ///删除
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow rc in SkuDataTable.Rows)
            {
                if (rc["IsSelected"].Equals("True"))
                {
                    rows.Add(rc);
                }
            }
            foreach (DataRow cons in rows)
            {
                SkuDataTable.Rows.Remove(cons);
            }
        }

        /// <summary>
        /// 快捷键扫描记录
        /// </summary>
        public void QuerySkuScanData()
        {
            try
            {
                // Without a loaded order there is no scan record to show, so the shortcut does
                // nothing.
                if (!OrderId.HasValue)
                {
                    return;
                }
                // Opens the scan record window for the current order. Nothing follows when the
                // dialog closes.
                var checkSkuListWindow = new ChackSkuListWindow();
                ((ChackSkuListWindowViewModel)checkSkuListWindow.DataContext).OrderId = OrderId;
                if (checkSkuListWindow.ShowDialog() == true)
                {

                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// 语音提示信息
        /// </summary>
        /// <param name="boxNumOrSku"></param>
        /// <param name="message"></param>
        /// <param name="errorMeg"></param>
        /// <param name="status"></param>
        private void TipAndSpeech(string boxNumOrSku, string message, string errorMeg, bool status)
        {
            // Always speaks message. On success, message also becomes the tip and the history
            // entry. On failure, the tip shows errorMeg while the history entry and the speech
            // still use message. Example: ScanBox passes CheckOrderMsg12 as message and
            // CheckOrderMsg13 as errorMeg, so the first is spoken and logged and the second is
            // displayed.
            Speech.SpeakAsync(SpeechSettingModel, message);
            if (status)
            {
                TextTip = OperationMessage.SuccessMsg(boxNumOrSku, message);
                OperationMessageList.Add(OperationMessage.SuccessOperationMessage(boxNumOrSku, message));
            }
            else
            {
                TextTip = OperationMessage.ErrorMsg(boxNumOrSku, errorMeg);
                OperationMessageList.Add(OperationMessage.ErrorOperationMessage(boxNumOrSku, message));
            }
            // Sorting after each add keeps the history in OperationMessage.DateTimeCom order,
            // whatever order the messages arrive in.
            ListSortUtil.Sort(OperationMessageList, OperationMessage.DateTimeCom);
        }


        /// <summary>
        /// 语音提示信息
        /// </summary>
        /// <param name="boxNumOrSku"></param>
        /// <param name="message"></param>
        /// <param name="status"></param>
        private void TipAndSpeech(string boxNumOrSku, string message, bool status)
        {
            // Uses one text for the speech, the tip and the history entry.
            TipAndSpeech(boxNumOrSku, message, message, status);
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays inside the quoted literals of the SQL
            // strings built in this class; for example, A'B becomes A''B. Null is returned as
            // null, and interpolating null into the SQL text yields an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns true only when the scanned text was a control code that ran an action. Mode 1
        /// saves the box and mode 3 opens the check confirmation. A null mode, mode 4 and every
        /// other value return false, so ScanBoxOrSku goes on to treat the text as a box label or a
        /// SKU.
        /// </summary>
        private bool Analysis(string keycode)
        {
            int? mode = ScanKeyCodeUtils.AnalysisScanKeycode(keycode);

            if (mode == null)
            {
                return false;
            }


            if (1 == mode)
            {
                SaveBoxs();
                return true;
            }
            else if (3 == mode)
            {
                CheckConfirm();
                return true;
            }
            else if (4 == mode)
            {
                //cancel
                return false;
            }



            return false;
        }

        /// <summary>
        /// 初始化箱子对应的sku信息
        /// </summary>
        /// <param name="packingListId"></param>
        /// <param name="id"></param>
        /// <param name="sku"></param>
        /// <param name="name"></param>
        /// <param name="quantity"></param>
        /// <param name="actualQuantity"></param>
        /// <param name="weight"></param>
        /// <returns></returns>
        private void InitSkuItemData(long? packingListId, string boxNum, long? id, string sku, string name, int? quantity, int? actualQuantity, decimal? weight)
        {
            // Replaces SkuDataTable with a new table in the non-AutoAdd layout and, when sku is
            // not blank, adds one row built from the arguments. Example: UpdateSkuDataTable on an
            // empty grid passes ID 0, quantity 0, actual 1 and the weight, which gives a single
            // row for the first scanned SKU. The new object is raised through the property, so the
            // grid rebinds to it.
            SkuDataTable = new DataTable();
            SkuDataTable.Columns.AddRange(new[]{
                        DataColumnUtils.IsSelectedDefaultFalse,
                        DataColumnUtils.Create("PACKING_LIST_ID"),
                        DataColumnUtils.Create("BOX_NUM", ""),
                        DataColumnUtils.Create("ID"),
                        DataColumnUtils.Create("SKU", ""),
                        DataColumnUtils.Create("NAME",""),
                        DataColumnUtils.Create("QUANTITY"),
                        DataColumnUtils.Create("ACTUAL_QUANTITY"),
                        DataColumnUtils.Create("WEIGHT")
            });
            // A blank SKU, as passed by the constructor, leaves a table with columns and no rows.
            if (!string.IsNullOrWhiteSpace(sku))
            {
                DataRow row = SkuDataTable.NewRow();
                row["PACKING_LIST_ID"] = packingListId;
                row["BOX_NUM"] = boxNum;
                row["ID"] = id;
                row["SKU"] = sku;
                row["NAME"] = name;
                row["QUANTITY"] = quantity;
                row["ACTUAL_QUANTITY"] = actualQuantity;
                row["WEIGHT"] = weight;
                SkuDataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// 预下载清单
        /// </summary>
        public void DownloadPackingList()
        {
            try
            {
                // A missing or column-less table is reported as an empty result. A table that has
                // columns but no rows is still exported.
                if (SkuDataTable == null || SkuDataTable.Columns.Count == 0)
                {
                    TipAndSpeech("", Proxy.Language.Get("Lang.QueryEmpty"), false);
                    return;
                }

                // Exports box number, SKU and forecast quantity under localized headers.
                List<ExcelGridTextColumn> excelGridColumns = new List<ExcelGridTextColumn>()
                {
                    new ExcelGridTextColumn(Proxy.Language.Get("Lang.BoxNum"), "BOX_NUM"),
                    new ExcelGridTextColumn(Proxy.Language.Get("Lang.SKU"), "SKU"),
                    new ExcelGridTextColumn(Proxy.Language.Get("Lang.ForecastQuantity"), "quantity"),
                };

                ExportUtils.ToExcel(SkuDataTable, excelGridColumns, Proxy.Language.Get("Lang.BoxsInf"), "excel");

            }
            catch (Exception ex)
            {
                TipAndSpeech("", Proxy.Language.Get("Lang.Error"), ex.Message, false);
            }
        }

        /// <summary>
        /// 检查箱单快捷页面
        /// </summary>
        public void CheckBoxsQuick()
        {
            // Opens the quick check window modally; its result is not read.
            var boxs = new CheckBoxsQuickPage();
            boxs.ShowDialog();
        }

        /// <summary>
        /// 验货确认
        /// </summary>
        public void CheckConfirm()
        {
            try
            {
                // Confirmation needs a loaded order, so it stops with WeightOrderMsg3 until a box
                // scan has set OrderId.
                if (!OrderId.HasValue)
                {
                    TipAndSpeech("", Proxy.Language.Get("Lang.Msg.WeightOrderMsg3"), false);
                    return;
                }
                // The confirmation window receives the order ID and, only in AutoAdd mode, the
                // mode as well.
                var checkConfirmationPage = new ConfirmationOrderWindow();

                ((ConfirmationOrderWindowViewModel)checkConfirmationPage.DataContext).OrderId = OrderId;

                if (TypeMode == "AutoAdd")
                {
                    ((ConfirmationOrderWindowViewModel)checkConfirmationPage.DataContext).TypeMode = "AutoAdd";
                }

                if (checkConfirmationPage.ShowDialog() == true)
                {
                    // After a confirmed dialog only the waybill number is blanked. BoxId, OrderId
                    // and the grid keep their values.
                    WaybillNumber = "";
                }

            }
            catch (Exception ex)
            {
                TipAndSpeech("", Proxy.Language.Get("Lang.Error"), ex.Message, false);
            }

        }


        /// <summary>
        /// 扫描箱子或者料号
        /// </summary>
        private void ScanBoxOrSku()
        {

            // Entry point for every scan. The text is trimmed and upper-cased and the input field
            // is cleared. Control codes go to Analysis. The text is then handled as a box label
            // when checkIsBoxNum accepts it, and as a SKU of the loaded box otherwise. With no box
            // loaded, a SKU is refused with OrderBoxNumRequired. checkIsBoxNum queries the server
            // on every scan, SKUs included.
            if (string.IsNullOrEmpty(BoxNumOrSku))
            {
                return;
            }

            //判断扫描的是箱号还是sku
            string boxNumOrSku = BoxNumOrSku.Trim().ToUpper();
            //清空
            BoxNumOrSku = "";

            // Control codes are checked before any lookup, so a command label never reaches the
            // database queries below.
            var isAnalysisResult = Analysis(boxNumOrSku);
            if (isAnalysisResult)
            {
                //是特殊指令
                return;
            }

            // BoxId is null at the start, after a failed lookup and after a save. In each of these
            // cases only a box label is accepted.
            if (BoxId == null)
            {
                ///判断是否有对应的箱单
                if (!checkIsBoxNum(boxNumOrSku))
                {
                    TipAndSpeech(boxNumOrSku, SpeechSettingModel.CheckIn.OrderBoxNumRequired, false);
                    return;
                }

                ScanBox(boxNumOrSku);


            }
            else
            {
                //已经有箱子对应的信息

                if (checkIsBoxNum(boxNumOrSku))
                {
                    // A new box label while a box is loaded switches boxes. ScanBox then applies
                    // the unsaved-scan warning and the waybill switch prompt.
                    ScanBox(boxNumOrSku);
                }
                else
                {
                    // Any other text is counted as a SKU of the loaded box.
                    ScanSKU(boxNumOrSku, BoxNum);
                }

            }
        }

        /// <summary>
        /// 国际单的处理
        /// </summary>
        /// <param name="boxNumOrSku"></param>
        /// <returns></returns>
        private bool CheckIsFbaBoxNum(string boxNumOrSku)
        {
            // Tests for a label that starts with JNTF, followed by at least nine digits, a hyphen
            // and one to four digits. JNTF123456789-12 matches and JNTF12345-1 does not. Only the
            // start is anchored, so anything after the box digits is ignored. A regex failure is
            // reported and returns false.
            try
            {
                Regex r = new Regex("^JNTF[0-9]{9,}-[0-9]{1,4}");
                if (r.Matches(boxNumOrSku).Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                TipAndSpeech("", Proxy.Language.Get("Lang.Error"), ex.Message, false);
                return false;
            }
        }

        /// <summary>
        /// 箱单或者单号已经存在
        /// </summary>
        /// <param name="boxNumOrSku"></param>
        /// <returns></returns>
        private bool checkIsBoxNum(string boxNumOrSku)
        {

            // Takes the text before the first hyphen as a waybill number and reads the type of its
            // product channel. A prefix that matches no waybill leaves OrderType null and returns
            // false. A SKU is therefore taken for a box label only when its prefix is also a
            // waybill number and the rest fits that type's pattern.
            var waybillNum = boxNumOrSku.Split('-')[0];
            var sql = $@" SELECT PC.type FROM t_product_channel PC where
                                          PC.code = (SELECT t.express_model_code FROM T_ORDER t 
                                        WHERE T.WAYBILL_NUM = '{EscapeSql(waybillNum)}')";
            OrderType = Proxy.DataRequest.QueryDictionary(sql);
            if (OrderType == null)
            {
                return false;
            }
            // Reading TYPE here also sets Type, which ScanSKU branches on later.
            Type = OrderType["TYPE"].ToString();

            //是运单号
            if (OrderType != null)
            {
                //1外运、 出口
                if (Type == "1")
                {
                    try
                    {
                        // A type "1" label must be JNTF, at least one digit, a hyphen and one to
                        // four digits, such as JNTF1234-2. This branch does not ask the database
                        // whether that packing list exists.
                        Regex r = new Regex("^JNTF[0-9]{1,}-[0-9]{1,4}");
                        if (r.Matches(boxNumOrSku).Count > 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        TipAndSpeech("", Proxy.Language.Get("Lang.Error"), ex.Message, false);
                        return false;
                    }
                }
                //2内运、或国际
                else if (Type == "2")
                {
                    try
                    {
                        // A type "2" label is two letters, then two or more letters or digits,
                        // then two letters, a hyphen and one to four digits, such as AB1234CD-3.
                        // The input is already upper-cased, so lower-case letters do not reach
                        // this pattern.
                        Regex r = new Regex("^[A-Za-z]{2}[A-Za-z0-9]{2,}[A-Za-z]{2}-[0-9]{1,4}");
                        if (r.Matches(boxNumOrSku).Count > 0)
                        {

                            // The pattern has guaranteed a hyphen followed by digits, so index 1
                            // exists. For AB1234CD-3 the parts are AB1234CD and 3.
                            string[] wayBillNum = System.Text.RegularExpressions.Regex.Split(boxNumOrSku.Trim().ToUpper(), "-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            string waybillNumber = Proxy.Converter.Convert<string>((string.IsNullOrEmpty(wayBillNum[0]) ? "" : wayBillNum[0]));
                            string packingNo = Proxy.Converter.Convert<string>((string.IsNullOrEmpty(wayBillNum[1]) ? "" : wayBillNum[1]));

                            //检查运单是否已存在  并且  箱单已经存在

                            Dictionary<string, object> dics = Proxy.DataRequest.QueryDictionary($@"SELECT   PL.ID
                                                FROM T_PACKING_LIST PL
                                                  LEFT JOIN T_ORDER O
                                                    ON O.ID = PL.ORDER_ID
                                                 WHERE 1 = 1
                                                   AND (UPPER(O.REFER_NUM) = '{EscapeSql(waybillNumber)}' OR UPPER(O.WAYBILL_NUM) = '{EscapeSql(waybillNumber)}'  
                                                        OR UPPER(O.TRACKING_NUM) = '{EscapeSql(waybillNumber)}') 
                                                    AND UPPER(PL.PACKING_NO) = '{EscapeSql(packingNo)}'
                                        ");
                            // Outside AutoAdd, a type "2" label whose packing list does not exist
                            // yet goes to IsAutoAddPackingNo, which may create it. In AutoAdd mode
                            // the label is accepted without this existence check.
                            if (TypeMode != "AutoAdd")
                            {
                                if (dics == null || !Proxy.Converter.Convert<long?>(dics["ID"]).HasValue)
                                {
                                    return IsAutoAddPackingNo(waybillNumber, packingNo);
                                }
                            }

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        TipAndSpeech("", Proxy.Language.Get("Lang.Error"), ex.Message, false);
                        return false;
                    }

                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        private void ScanFbaBox(string boxnum)
        {
        }

        /// <summary>
        /// 扫描箱子
        /// </summary>
        /// <param name="boxnum"></param>
        private void ScanBox(string boxnum)
        {
            // Loads the box named by a waybill-hyphen-packing label. It has two near-identical
            // branches, chosen by the channel type. Both refuse to switch while ScanCount is above
            // zero, split the label, look the box up with QueryOrderByBoxNum and ask before
            // loading when the waybill differs from the last saved one. Loading the SKU list
            // resets ScanCount to 0.
            if (OrderType["TYPE"].ToString() == "1") ///外运单号
            {
                try
                {
                    // Unsaved SKU scans exist on the current box. The method warns once and resets
                    // the count, so scanning the same label again does switch boxes and reloads
                    // the list from the server, which drops the unsaved counts in the grid.
                    if (ScanCount != null && ScanCount > 0)
                    {
                        TipAndSpeech("", Proxy.Language.Get("Lang.Msg.CheckOrderMsg12"), Proxy.Language.Get("Lang.Msg.CheckOrderMsg13"), false);
                        ScanCount = 0;

                        return;
                    }
                    if (string.IsNullOrEmpty(boxnum))
                    {
                        return;
                    }
                    string waybillNumber = "";
                    string packingNo = "";
                    //转换大写
                    var wayBillNum = Regex.Split(boxnum.Trim().ToUpper(), "-", RegexOptions.IgnoreCase);
                    // Exactly one hyphen is required. JNTF1234-2 gives waybill JNTF1234 and
                    // packing 2. JNTF1234-2-1 splits into three parts, leaves both values empty
                    // and is refused with CheckOrderMsg1.
                    if (wayBillNum.Length == 2)
                    {
                        waybillNumber = Proxy.Converter.Convert<string>((string.IsNullOrEmpty(wayBillNum[0]) ? "" : wayBillNum[0]));
                        packingNo = Proxy.Converter.Convert<string>((string.IsNullOrEmpty(wayBillNum[1]) ? "" : wayBillNum[1]));

                    }

                    if (string.IsNullOrEmpty(packingNo) || string.IsNullOrEmpty(waybillNumber))
                    {
                        TipAndSpeech(boxnum, Proxy.Language.Get("Lang.Msg.CheckOrderMsg1"), false);
                        return;
                    }
                    // In this branch BoxNum takes the new packing number before the lookup, so it
                    // changes even when the lookup fails or the switch is cancelled. The other
                    // branch assigns it only when the SKU list is actually loaded.
                    BoxNum = packingNo;
                    if (QueryOrderByBoxNum(waybillNumber, packingNo))
                    {
                        PresentWaybillNumber = waybillNumber;
                        // No save has happened yet in this session, so there is no earlier waybill
                        // to compare with and the box loads directly.
                        if (BeforeWaybillNumber == null)
                        {
                            //存储sku列表
                            QueryItemSkuByBoxId(BoxId, packingNo);
                            TipAndSpeech(boxnum, SpeechSettingModel.CheckIn.InputSuccess, true);
                            ScanCount = 0;
                        }
                        else
                        {
                            if (PresentWaybillNumber == BeforeWaybillNumber)
                            {
                                //存储sku列表
                                QueryItemSkuByBoxId(BoxId, packingNo);
                                TipAndSpeech(boxnum, SpeechSettingModel.CheckIn.InputSuccess, true);
                                ScanCount = 0;
                            }
                            else
                            {
                                // QueryOrderByBoxNum has already moved OrderId, BoxId and
                                // Attributes to the new box at this point. Answering Cancel only
                                // skips loading its SKU list.
                                TipAndSpeech("", SpeechSettingModel.CheckIn.IsSwitchingNumber, false);
                                if (MessageBox.Show(Proxy.Language.Get("Lang.IsSwitchingNumber"), Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                                {
                                    //存储sku列表
                                    QueryItemSkuByBoxId(BoxId, packingNo);
                                    TipAndSpeech(boxnum, SpeechSettingModel.CheckIn.InputSuccess, true);
                                    ScanCount = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else///国内单
            {
                try
                {
                    // Same guard, split and empty-part check as the type "1" branch.
                    if (ScanCount != null && ScanCount > 0)
                    {
                        TipAndSpeech("", Proxy.Language.Get("Lang.Msg.CheckOrderMsg12"), Proxy.Language.Get("Lang.Msg.CheckOrderMsg13"), false);
                        ScanCount = 0;

                        return;
                    }
                    if (string.IsNullOrEmpty(boxnum))
                    {
                        return;
                    }
                    string waybillNumber = "";
                    string packingNo = "";
                    //转换大写
                    var wayBillNum = Regex.Split(boxnum.Trim().ToUpper(), "-", RegexOptions.IgnoreCase);
                    if (wayBillNum.Length == 2)
                    {
                        waybillNumber = Proxy.Converter.Convert<string>((string.IsNullOrEmpty(wayBillNum[0]) ? "" : wayBillNum[0]));
                        packingNo = Proxy.Converter.Convert<string>((string.IsNullOrEmpty(wayBillNum[1]) ? "" : wayBillNum[1]));
                    }
                    if (string.IsNullOrEmpty(packingNo) || string.IsNullOrEmpty(waybillNumber))
                    {
                        TipAndSpeech(boxnum, Proxy.Language.Get("Lang.Msg.CheckOrderMsg1"), false);
                        return;
                    }
                    if (this.QueryOrderByBoxNum(waybillNumber, packingNo))
                    {
                        PresentWaybillNumber = waybillNumber;
                        // In this branch BoxNum is assigned only in the three cases that load the
                        // SKU list.
                        if (BeforeWaybillNumber == null)
                        {
                            BoxNum = packingNo;
                            //存储sku列表
                            QueryItemSkuByBoxId(BoxId, packingNo);
                            TipAndSpeech(boxnum, SpeechSettingModel.CheckIn.InputSuccess, true);
                            ScanCount = 0;
                        }
                        else if (PresentWaybillNumber == BeforeWaybillNumber)
                        {
                            BoxNum = packingNo;
                            //存储sku列表
                            QueryItemSkuByBoxId(BoxId, packingNo);
                            TipAndSpeech(boxnum, SpeechSettingModel.CheckIn.InputSuccess, true);
                            ScanCount = 0;
                        }
                        else
                        {
                            TipAndSpeech("", SpeechSettingModel.CheckIn.IsSwitchingNumber, false);
                            if (MessageBox.Show(Proxy.Language.Get("Lang.IsSwitchingNumber"), Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                            {
                                BoxNum = packingNo;
                                //存储sku列表
                                QueryItemSkuByBoxId(BoxId, packingNo);
                                TipAndSpeech(boxnum, SpeechSettingModel.CheckIn.InputSuccess, true);
                                ScanCount = 0;
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    // In this branch any exception is reported as OrderBoxNumRequired, whereas the
                    // type "1" branch ends silently.
                    TipAndSpeech(boxnum, SpeechSettingModel.CheckIn.OrderBoxNumRequired, false);
                }

            }
        }

        /// <summary>
        /// 状态依据录入单号查询预报箱码表
        /// </summary>
        /// <param name="waybillNum">录入单号</param>
        /// <returns></returns>
        private DataTable QueryByWaybillNum(string waybillNum)
        {
            // Lists the packing lists of an order matched by waybill number only, not by reference
            // or tracking number. Because of the left join, an order without packing lists yields
            // one row with null ID and PACKING_NO. The result is stored in ForecastPackingList and
            // also returned.
            var sql = string.Format(@"SELECT p.id,p.packing_no,o.id as orderid FROM t_order o left join t_packing_list p  on  p.order_id=o.id where o.waybill_num='{0}'", EscapeSql(waybillNum));
            ForecastPackingList = DataRequest.Query(sql);
            return ForecastPackingList;
        }

        /// <summary>
        /// 扫描订单
        /// </summary>
        /// <param name="waybillNumOrReferNum"></param>
        private bool QueryOrderByBoxNum(string waybillNumOrReferNum, string boxNum)
        {
            //同时获取检查的顺序是否跨站点验货
            var sql = $@"SELECT   PL.ID,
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
                                                   PL.CREATE_USER,
                                                   PL.CREATE_DATE,
                                                   PL.MODIFY_USER,
                                                   PL.MODIFY_DATE,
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
                                                   O.CREATE_DATE AS ORDER_CREATE_DATE,
                                                   O.MODIFY_DATE AS ORDER_MODIFY_DATE,
                                                   O.STATUS AS ORDER_STATUS,
                                                   O.MEMO,
                                                   O.MANAGER_NAME,
                                                   O.WAYBILL_NUM,
                                                   O.FBA_NUM,
                                                   O.DES_TYPE,
                                                   O.OUT_DATE
                                                  FROM T_PACKING_LIST PL
                                                  LEFT JOIN T_ORDER O
                                                    ON O.ID = PL.ORDER_ID
                                                  LEFT JOIN T_CLIENT C
                                                    ON C.ID = O.CLIENT_ID
                                                 WHERE 1 = 1
                                                   AND (UPPER(O.REFER_NUM) = '{EscapeSql(waybillNumOrReferNum)}' OR UPPER(O.WAYBILL_NUM) = '{EscapeSql(waybillNumOrReferNum)}'
                                                  
                                                        OR UPPER(O.TRACKING_NUM) = '{EscapeSql(waybillNumOrReferNum)}'
    ) AND UPPER(PL.PACKING_NO) = '{EscapeSql(boxNum)}' ";
            // Reads the packing list whose PACKING_NO equals boxNum on an order whose reference,
            // waybill or tracking number equals the given text. The columns are compared in upper
            // case, which matches the upper-cased scan. The row is read as a dictionary keyed by
            // column alias.
            var order = DataRequest.QueryDictionary(sql);



            // No row, or a row with no order ID: the method reports it, clears BoxId so the next
            // scan must be a box label, and stops before any order state changes.
            if (order == null || !Proxy.Converter.Convert<long?>(order["ORDER_ID"]).HasValue)
            {
                TipAndSpeech(waybillNumOrReferNum + "-" + boxNum, Proxy.Language.Get("Lang.Msg.CheckOrderMsg1"), false);
                BoxId = null;
                return false;
            }

            //开启按站点检查
            if (IsCheck)
            {
                // The station check runs only when IsCheck is on, outside AutoAdd mode and for
                // type "1". The order's departure text must contain the current organization name;
                // for example, departure "North Hub" passes for organization "North". A rejected
                // box leaves the previously loaded order in place.
                var station = Proxy.Converter.Convert<string>(order["DEPARTURE"]);

                if (TypeMode != "AutoAdd")
                {
                    if (OrderType["TYPE"].ToString() == "1")
                    {
                        if (!station.Contains(Proxy.Environmental.OrganizationName))
                        {
                            TipAndSpeech(waybillNumOrReferNum + "-" + boxNum, Proxy.Language.Get("Lang.Msg.SiteDoesNotSupport"), false);
                            return false;
                        }
                    }

                }

            }




            // From here on, this order is the loaded one. These values drive confirmation, saving
            // and the exports.
            OrderId = Proxy.Converter.Convert<long?>(order["ORDER_ID"]);
            BoxId = Proxy.Converter.Convert<long?>(order["ID"]);
            ClientId = Proxy.Converter.Convert<int?>(order["CLIENT_ID"]);
            ClientName = Proxy.Converter.Convert<string>(order["CLIENT_NAME"]);
            WaybillNumber = Proxy.Converter.Convert<string>(order["WAYBILL_NUM"]);
            OrderStatus = Proxy.Converter.Convert<int?>(order["ORDER_STATUS"]);
            // The creation date is shown as yyyy-MM-dd HH:mm, or as an empty string when it is
            // null.
            DateTime? createDate = Proxy.Converter.Convert<DateTime?>(order["ORDER_CREATE_DATE"]);
            string date = "";
            if (createDate.HasValue)
            {
                date = createDate.Value.ToString("yyyy-MM-dd HH:mm");
            }

            // A destination type of 2, for example, is shown through the resource
            // Lang.Enum.DesType.2. A null type shows as an empty string.
            int? desType = Proxy.Converter.Convert<int?>(order["DES_TYPE"]);
            // The keys are localized captions and the values are the converted order fields.
            // ImportPrePackingList later treats a non-null Attributes as proof that an order was
            // scanned.
            var orderInfo = new Dictionary<string, object>
            {
                {Proxy.Language.Get("Lang.WaybillNumber"),Proxy.Converter.Convert<string>(order["WAYBILL_NUM"])},
                {Proxy.Language.Get("Lang.AmazonFbaNum"),Proxy.Converter.Convert<string>(order["FBA_NUM"])},
                {Proxy.Language.Get("Lang.Cleint"),Proxy.Converter.Convert<string>(order["CLIENT_NAME"]) },
                {Proxy.Language.Get("Lang.StartStation"),Proxy.Converter.Convert<string>(order["DEPARTURE"]) },
                {Proxy.Language.Get("Lang.DesCoutry"),Proxy.Converter.Convert<string>(order["DES"]) },
                {Proxy.Language.Get("Lang.DesType"),desType.HasValue?Proxy.Language.Get("Lang.Enum.DesType."+desType):"" },
                {Proxy.Language.Get("Lang.TotalDeclarePrice"),Proxy.Converter.Convert<decimal?>(order["TOTAL_AMOUNT"]) },
                {Proxy.Language.Get("Lang.PreWeight2"),Proxy.Converter.Convert<decimal?>(order["ORDER_WEIGHT"]) },
                {Proxy.Language.Get("Lang.PreVolume"),Proxy.Converter.Convert<decimal?>(order["VOLUME"])},
                {Proxy.Language.Get("Lang.PrePieces"),Proxy.Converter.Convert<int?>(order["ORDER_PIECES"]) },
                {Proxy.Language.Get("Lang.ForecastDate"),date},
            };
            Attributes = orderInfo;
            return true;
        }

        /// <summary>
        /// 自动建单 操作指定的箱子
        /// </summary>
        /// <param name="num"></param>
        /// <param name="packingNo"></param>
        /// <returns></returns>
        private bool IsAutoAddPackingNo(string num, string packingNo)
        {
            // Handles a type "2" label whose order exists but whose packing list does not. A blank
            // number returns false, and so does a number that matches no order. With an order and
            // a packing number, it asks AutoAddOrderWindowViewModel.AutoAddFbaOrder to add the box
            // and returns that result. Any exception returns false.
            if (string.IsNullOrWhiteSpace(num))
            {
                return false;
            }

            try
            {
                var sql = $@"SELECT O.ID
                                                    FROM T_ORDER O
                                                    WHERE 1 = 1
                                                   AND(UPPER(O.REFER_NUM) = '{EscapeSql(num)}'
                                                        OR UPPER(O.WAYBILL_NUM) = '{EscapeSql(num)}'
                                                        OR UPPER(O.TRACKING_NUM) = '{EscapeSql(num)}' )";
                var dic = DataRequest.QueryDictionary(sql);
                if (dic == null || !Proxy.Converter.Convert<long?>(dic["ID"]).HasValue)
                {
                    return false;
                }



                long? orderId = Proxy.Converter.Convert<long?>(dic == null ? null : dic["ID"]);
                // With a blank packing number, the existing order alone is enough to return true.
                if (!string.IsNullOrWhiteSpace(packingNo))
                {
                    if (AutoAddOrderWindowViewModel.AutoAddFbaOrder(orderId: orderId, packingNo: packingNo))
                    {
                        // Announced with status false, so it appears as an error-style tip and
                        // history entry even though the box was added.
                        TipAndSpeech($"{num}-{packingNo}", SpeechSettingModel.CheckIn.IsAutoAddOrderPackingNo, SpeechSettingModel.CheckIn.IsAutoAddOrderPackingNo, false);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// 检查该运单的箱号是否存在预报清单
        /// </summary>
        /// <param name="boxId"></param>
        /// <param name="boxNum"></param>
        private void IsExistBox(long? boxId, string boxNum)
        {
            //检查该箱子是否已经装箱
            if (!boxId.HasValue)
            {
                // Without a box ID nothing is queried and PreBoxList keeps its previous value.
                TipAndSpeech("", Proxy.Language.Get("Lang.Msg.CheckOrderMsg2"), false);
                return;
            }
            // Lists the pre-packing lists of the current OrderId that have pre-cargo rows; boxId
            // only gates the call. Each row gets a BOX_NUM column for boxNum and an IsSelected
            // column, which is the form ImportPrePackingList compares against.
            string sql = $@"select t.id as prelistid from t_cargo_pre c,T_PACKING_LIST_PRE t where c.packing_list_id=t.id
                                and t.order_id = '{OrderId}' group by t.id";
            PreBoxList = DataRequest.Query(sql, DataColumnUtils.Create("BOX_NUM", boxNum), DataColumnUtils.IsSelectedDefaultFalse);
        }

        /// <summary>
        /// 根据箱子id获取箱子对应的货物信息
        /// </summary>
        /// <param name="boxId"></param>
        /// <param name="boxNum"></param>
        private void QueryItemSkuByBoxId(long? boxId, string boxNum)
        {
            //检查该箱子是否已经装箱
            if (!boxId.HasValue)
            {
                // Without a box ID no rows are loaded or staged.
                TipAndSpeech("", Proxy.Language.Get("Lang.Msg.CheckOrderMsg2"), false);
                return;
            }
            // Cargo of one packing list, with null quantities read as 0 through nvl so that
            // counting starts from a number.
            string sql = $@"select c.id,
                                               c.packing_list_id,
                                               c.sku,
                                               c.name,
                                               c.weight,
                                               nvl(c.quantity,0) as quantity,
                                               nvl(c.actual_quantity,0)as actual_quantity
                                          from t_cargo c
                                         where c.packing_list_id =  '{boxId}'";
            // In AutoAdd mode the forecast of the whole order is staged instead of the box's
            // cargo. There is one row per SKU, weight and pre-list, with the quantities summed.
            // Calling this for boxes 1, 2 and 3 appends three copies of that set to TemporarySKU.
            if (TypeMode == "AutoAdd")
            {
                /// 预报清单
                var dt = DataRequest.Query($@"select sum(c.quantity) as quantity,t.id as prelistid,c.sku,c.weight from t_cargo_pre c,T_PACKING_LIST_PRE t where c.packing_list_id=t.id
                                and t.order_id = '{OrderId}' group by c.sku,c.name,c.weight,t.id", DataColumnUtils.Create("BOX_NUM", boxNum), DataColumnUtils.IsSelectedDefaultFalse);
                foreach (DataRow dr in dt.Rows)
                {
                    /// 录入的数量
                    if (dr["BOX_NUM"].ToString() == "1")
                    {
                        // Box 1 takes the forecast quantity as both actual and forecast and keeps
                        // the pre-list ID, so the forecast totals are counted only once.
                        DataRow row = TemporarySKU.NewRow();

                        row["BOX_NUM"] = dr["BOX_NUM"].ToString();
                        row["BOXID"] = BoxId;
                        row["SKU"] = dr["SKU"].ToString();
                        row["ACTUAL_QUANTITY"] = dr["QUANTITY"].ToString();
                        row["WEIGHT"] = dr["WEIGHT"].ToString();
                        row["QUANTITY"] = dr["QUANTITY"].ToString();
                        row["PRELISTID"] = dr["PRELISTID"].ToString();
                        TemporarySKU.Rows.Add(row);
                    }
                    else
                    {
                        // Later boxes start at zero for both quantities and carry no pre-list ID.
                        DataRow row = TemporarySKU.NewRow();
                        row["BOXID"] = BoxId;
                        row["BOX_NUM"] = dr["BOX_NUM"].ToString();
                        row["SKU"] = dr["SKU"].ToString();
                        row["ACTUAL_QUANTITY"] = 0;
                        row["WEIGHT"] = dr["WEIGHT"].ToString();
                        row["QUANTITY"] = 0;
                        TemporarySKU.Rows.Add(row);
                    }
                }
            }
            else
            {
                // Normal mode replaces the whole grid with the box's cargo, so any unsaved counts
                // in the previous table are gone.
                SkuDataTable = DataRequest.Query(sql, DataColumnUtils.Create("BOX_NUM", boxNum), DataColumnUtils.IsSelectedDefaultFalse);
            }

        }

        private void ScanFbaSKU(string boxId, string sku)
        {
        }

        /// <summary>
        /// Counts one scan of sku for type "1" boxes. The first row whose SKU matches, ignoring
        /// case, gets ACTUAL_QUANTITY plus one, so 4 becomes 5. An empty cell stays empty, because
        /// null plus one is null. An unknown SKU gets a new row with forecast 0 and actual 1,
        /// announced as NewSku.
        /// </summary>
        private bool UpdateFbaSkuDataTable(string sku)
        {
            if (SkuDataTable != null && SkuDataTable.Rows.Count > 0)
            {

                foreach (DataRow row in SkuDataTable.Rows)
                {
                    //检查SKU是否存在
                    string _sku = Proxy.Converter.Convert<string>(row["SKU"]);
                    if (!string.IsNullOrWhiteSpace(_sku) && sku.ToUpper().Equals(_sku.ToUpper()))
                    {
                        int? num = Proxy.Converter.Convert<int?>(row["ACTUAL_QUANTITY"]);
                        num = num == null ? (int?)null : num + 1;
                        row["ACTUAL_QUANTITY"] = num;

                        TipAndSpeech(sku, SpeechSettingModel.CheckIn.InputSuccess, true);
                        return true;

                    }

                }
                //无SKU创建一个
                DataRow _row = SkuDataTable.NewRow();
                _row["PACKING_LIST_ID"] = Proxy.Converter.Convert<long?>(BoxId);
                _row["BOX_NUM"] = BoxNum;
                _row["ID"] = Proxy.Converter.Convert<long?>(0);
                _row["SKU"] = sku;
                _row["NAME"] = "";
                _row["QUANTITY"] = Proxy.Converter.Convert<int?>(0);
                _row["ACTUAL_QUANTITY"] = Proxy.Converter.Convert<int?>(1);
                SkuDataTable.Rows.Add(_row);

                TipAndSpeech(sku, SpeechSettingModel.CheckIn.NewSku, true);
                return true;

            }
            else
            {
                // On an empty grid the row is added without an announcement. Its QUANTITY is the
                // current ScanCount, which ScanSKU increments only after this call.
                DataRow _row = SkuDataTable.NewRow();
                _row["PACKING_LIST_ID"] = Proxy.Converter.Convert<long?>(BoxId);
                _row["BOX_NUM"] = BoxNum;
                _row["ID"] = "";
                _row["SKU"] = sku;
                _row["NAME"] = "";
                _row["QUANTITY"] = Proxy.Converter.Convert<int?>(ScanCount);
                _row["ACTUAL_QUANTITY"] = Proxy.Converter.Convert<int?>(1);
                _row["WEIGHT"] = "";
                SkuDataTable.Rows.Add(_row);
                return true;
            }
        }

        /// <summary>
        /// 扫描sku
        /// </summary>
        /// <param name="sku"></param>
        public void ScanSKU(string sku, string boxNum)
        {
            /// 国际单
            if (Type == "1")
            {
                //在箱子已经装箱的情况下 执行查询sku操作
                var dt1 = DataRequest.Query($@"select c.id,
                                               c.packing_list_id,
                                               c.sku,
                                               c.name,
                                               c.weight,
                                               nvl(c.quantity,0) as quantity,
                                               nvl(c.actual_quantity,0)as actual_quantity
                                          from t_cargo c
                                         where c.packing_list_id =  '{BoxId}'");
                if (dt1 != null)
                {
                    // For type "1" the scan is counted with UpdateFbaSkuDataTable without a
                    // catalogue check or a weight prompt. ScanCount then goes up by one, with null
                    // counted as 0.
                    UpdateFbaSkuDataTable(sku);
                    if (ScanCount == null)
                        ScanCount = 0;
                    ScanCount = ScanCount == null ? (int?)null : ScanCount + 1;
                    return;
                }
                else
                {
                    UpdateFbaSkuDataTable(sku);
                    if (ScanCount == null)
                        ScanCount = 0;
                    ScanCount = ScanCount == null ? (int?)null : ScanCount + 1;
                    return;
                }
               
            }
            else
            {
                // Other types need the SKU to be in the catalogue. CheckSku caches it in SkuSetMap
                // under the same key that the next lookup uses.
                if (!this.CheckSku(sku))
                {
                    TipAndSpeech(sku, SpeechSettingModel.CheckIn.SkuNoExist, false);
                    return;
                }

                var skuItem = SkuSetMap[sku];

                decimal? weight = Proxy.Converter.Convert<decimal?>(skuItem["weight"]);
                var isHasWeight = Proxy.Converter.Convert<int?>(skuItem["isHasWeight"]);
                decimal? _weight = weight;

                // A weight is asked for when the catalogue weight is missing or not positive, or
                // when isHasWeight is missing or 0. Example: weight 0.35 with isHasWeight 1 is
                // used as it is. Weight 0.35 with isHasWeight 0 opens the dialog, unless the SKU
                // was already weighed this session.
                if (!weight.HasValue || weight <= 0 || !isHasWeight.HasValue || isHasWeight == 0)
                {
                    _weight = checkSkuWeight(sku, weight);
                }

                // Counting happens after weighing, so a cancelled weight dialog still counts the
                // scan, using the weight that checkSkuWeight returned.
                UpdateSkuDataTable(sku, _weight);

                if (ScanCount == null)
                    ScanCount = 0;
                ScanCount = ScanCount == null ? (int?)null : ScanCount + 1;
            }
        }

        private void EditSkuNum()
        {
            // Counts one more scan of the selected row's SKU through the normal ScanSKU path,
            // including its ScanCount increment and any weight prompt.
            string sku = Proxy.Converter.Convert<string>(ItemSkuRow["SKU"]);
            ScanSKU(sku, BoxNum);

        }

        /// <summary>
        /// Uses the same counting rule as UpdateFbaSkuDataTable, but the matched or new row also
        /// takes the given weight, overwriting any weight already in that row.
        /// </summary>
        private bool UpdateSkuDataTable(string sku, decimal? weight)
        {
            if (SkuDataTable != null && SkuDataTable.Rows.Count > 0)
            {

                foreach (DataRow row in SkuDataTable.Rows)
                {
                    //检查SKU是否存在
                    string _sku = Proxy.Converter.Convert<string>(row["SKU"]);
                    if (!string.IsNullOrWhiteSpace(_sku) && sku.ToUpper().Equals(_sku.ToUpper()))
                    {
                        int? num = Proxy.Converter.Convert<int?>(row["ACTUAL_QUANTITY"]);
                        num = num == null ? (int?)null : num + 1;
                        row["ACTUAL_QUANTITY"] = num;
                        row["WEIGHT"] = weight;
                        TipAndSpeech(sku, SpeechSettingModel.CheckIn.InputSuccess, true);
                        return true;

                    }

                }

                //无SKU创建一个
                DataRow _row = SkuDataTable.NewRow();
                _row["PACKING_LIST_ID"] = Proxy.Converter.Convert<long?>(BoxId);
                _row["BOX_NUM"] = BoxNum;
                _row["ID"] = Proxy.Converter.Convert<long?>(0);
                _row["SKU"] = sku;
                _row["NAME"] = "";
                _row["QUANTITY"] = Proxy.Converter.Convert<int?>(0);
                _row["ACTUAL_QUANTITY"] = Proxy.Converter.Convert<int?>(1);
                _row["WEIGHT"] = weight;
                SkuDataTable.Rows.Add(_row);

                TipAndSpeech(sku, SpeechSettingModel.CheckIn.NewSku, true);

                return true;

            }
            else
            {
                // An empty grid is rebuilt by InitSkuItemData with a single row: ID 0, forecast 0,
                // actual 1 and the weight. No announcement is made.
                InitSkuItemData(BoxId, BoxNum, 0, sku, "", 0, 1, weight);
                return true;
            }
        }


        /// <summary>
        /// 保存
        /// </summary>
        public void SaveBoxs()
        {
            // Posts the checked quantities to /order/checkCargoQty. In AutoAdd mode it sends one
            // request per box number from 1 to BoxNum; otherwise it sends one request for the
            // loaded box. After a successful post, an order whose status is below 12 is set to 12.
            // When the cached CHECK_IN track is flagged for automatic adding, that tracking event
            // is posted too.
            try
            {
                // There is nothing to save without a box number or with an empty grid.
                if (string.IsNullOrEmpty(BoxNum))
                {
                    TipAndSpeech("", SpeechSettingModel.CheckIn.SaveFail, false);
                    return;
                }
                if (SkuDataTable == null || SkuDataTable.Rows.Count == 0)
                {
                    TipAndSpeech(BoxNum, SpeechSettingModel.CheckIn.SaveFail, false);
                    return;
                }

                #region  自动建单
                // On this path BoxNum is the number of boxes, and each grid row's BOX_NUM says
                // which box the row belongs to.
                if (this.TypeMode == "AutoAdd")
                {
                    // These containers are reused for every box, so their keys are removed after
                    // each successful post. Dictionary.Add throws on a key left over from the
                    // previous box, and the keys are removed only on success.
                    Dictionary<string, object> cargoNum = new Dictionary<string, object>();
                    List<object> cargoList = new List<object>();
                    List<object> cargoPreList = new List<object>();
                    Dictionary<string, object> packingListPre = new Dictionary<string, object>();
                    object preid = "";
                    string id = null;
                    string orderid = null;
                    // Each pass handles box k+1, so BoxNum "3" posts boxes 1, 2 and 3 in that
                    // order.
                    for (int k = 0; k < Proxy.Converter.Convert<int>(BoxNum); k++)///箱子数量
                    {
                        // Reloads the order's packing lists on every pass. The ID of the packing
                        // list whose PACKING_NO equals the box number becomes the request id, or
                        // null if there is none. orderid comes from the last row examined.
                        var sqla = QueryByWaybillNum(this.WaybillNumber);
                        //转换提交格式
                        foreach (DataRow dr in ForecastPackingList.Rows)
                        {
                            orderid = dr["ORDERID"].ToString();
                            if (dr["PACKING_NO"].ToString() == (k + 1).ToString())
                            {
                                id = dr["ID"].ToString();
                                break;
                            }
                            else
                            {
                                id = null;
                            }
                        }
                        // Rows whose BOX_NUM converts to the current box number go into both the
                        // cargo list, which includes the actual quantity, and the pre-cargo list,
                        // which has the forecast only. preid keeps the PRELISTID of the last such
                        // row.
                        foreach (DataRow dr in SkuDataTable.Rows)
                        {
                            if (Proxy.Converter.Convert<int>(dr["BOX_NUM"].ToString()) == (k + 1))/// 顺延
                            {
                                var form = new { sku = dr["SKU"] == null ? null : dr["SKU"].ToString(), actualQuantity = dr["ACTUAL_QUANTITY"] == null ? null : dr["ACTUAL_QUANTITY"], quantity = dr["QUANTITY"] == null ? null : dr["QUANTITY"], weight = dr["WEIGHT"] == null ? null : dr["WEIGHT"] };
                                var num = dr["BOX_NUM"] == null ? null : dr["BOX_NUM"];
                                cargoList.Add(form);
                                preid = dr["PRELISTID"] == null ? null : dr["PRELISTID"];
                                var pre = new { sku = dr["SKU"] == null ? null : dr["SKU"].ToString(), quantity = dr["QUANTITY"] == null ? null : dr["QUANTITY"], weight = dr["WEIGHT"] == null ? null : dr["WEIGHT"] };
                                cargoPreList.Add(pre);
                            }
                        }
                        // The pre-packing list for this box carries its pre-list ID, order, box
                        // number and the forecast-only cargo.
                        packingListPre.Add("id", preid);
                        packingListPre.Add("orderId", orderid);
                        packingListPre.Add("packingNo", (k + 1));
                        packingListPre.Add("cargoPreList", cargoPreList);

                        // The request combines the order, the packing list id, the box number, the
                        // cargo, a fixed memo text and the pre-packing list.
                        cargoNum.Add("orderId", orderid); cargoNum.Add("id", id); cargoNum.Add("cargoList", cargoList); cargoNum.Add("packingListPre", packingListPre);
                        cargoNum.Add("packingNo", (k + 1));
                        cargoNum.Add("memo", "国内不清点");
                        var postData = JsonConvert.SerializeObject(cargoNum);
                        var data = DataRequest.Post<int?>("/order/checkCargoQty", postData);

                        //清理缓存
                        if (data.Status == "success")
                        {
                            cargoNum.Remove("orderId");
                            packingListPre.Clear();
                            cargoNum.Remove("cargoList");
                            cargoNum.Remove("packingListPre");
                            cargoNum.Remove("cargoPreList");
                            cargoNum.Remove("id");
                            cargoNum.Remove("memo");
                            cargoList.Clear();
                            cargoPreList.Clear();
                            cargoNum.Remove("packingNo");

                            TipAndSpeech(WaybillNumber + "-" + (k + 1), SpeechSettingModel.CheckIn.SaveSuccess, true);
                            BeforeWaybillNumber = PresentWaybillNumber;

                            //更改订单的操作状态
                            //记录订单变更日志

                            Result<int?> rs = null;
                            // The status update and the track event are handled once, after the
                            // last box.
                            if ((k + 1) == Proxy.Converter.Convert<int>(BoxNum))
                            {


                                //如果状态小于12则更新状态
                                if (this.OrderStatus != null && this.OrderStatus < 12)
                                {
                                    //创建更改订单的数据
                                    var orderData = JsonConvert.SerializeObject(new
                                    {
                                        id = OrderId,
                                        status = 12
                                    });
                                    rs = DataRequest.Post<int?>("/order/update", orderData);

                                    if (rs.Status == "success")
                                    {
                                        this.OrderStatus = 12;
                                        // The automatic track needs the cached track settings, a
                                        // CHECK_IN entry and a set AutoAdd flag. If any of these
                                        // is missing, continue ends the loop because this is the
                                        // last box, and the state reset below is skipped.
                                        List<OrderAutoTrack> items = DataCache.OrderAutoTrack;
                                        if (items == null)
                                        {
                                            continue;
                                        }

                                        var track = items.Find(o => "CHECK_IN".Equals(o.Action));
                                        if (track == null)
                                        {
                                            continue;
                                        } if (track.AutoAdd == null)
                                        {
                                            continue;
                                        }
                                        if (!track.AutoAdd.Value)
                                        {
                                            continue;
                                        }
                                        var orderTrackData = JsonConvert.SerializeObject(new
                                        {
                                            orderId = OrderId,
                                            trackingAlias = track.TrackingAlias,
                                            trackingName = track.TrackingName,
                                            status = 12
                                        });
                                        //创建自动入库的轨迹
                                        var result = DataRequest.Post<int?>("/tracking/add", orderTrackData);
                                    }
                                }
                                else
                                {
                                    TipAndSpeech(Proxy.Language.Get("Lang.OrderHasWarehousing"), SpeechSettingModel.CheckIn.SaveFail, false);
                                }
                                // The page state is reset only when both the box post and the
                                // status update succeeded. BoxId and BoxNum then become null, so
                                // the next scan must be a box label.
                                if (data.Status == "success" && rs != null && rs.Status == "success")
                                {
                                    ScanCount = 0;
                                    this.TypeMode = "";

                                    BoxId = null;
                                    BoxNum = null;
                                    return;
                                }

                            }


                        }


                    }
                    return;
                }
                #endregion

                #region  保存箱子sku信息
                // Normal path: one request for the loaded box, listing each row's cargo ID,
                // packing list ID, SKU, actual quantity and weight. Rows added by scanning carry
                // ID 0, or an empty ID on a grid rebuilt by UpdateFbaSkuDataTable.
                Dictionary<string, object> cargoNums = new Dictionary<string, object>() { { "id", BoxId } };
                List<object> cargoListN = new List<object>();
                object packingNo = "";
                // Any TypeMode other than null, empty or AutoAdd posts nothing.
                if (this.TypeMode == "" || this.TypeMode == null)
                {
                    foreach (DataRow dr in SkuDataTable.Rows)
                    {
                        var cargofmt = new { id = dr["ID"] == null ? null : dr["ID"], packingListId = dr["PACKING_LIST_ID"] == null ? null : dr["PACKING_LIST_ID"], sku = dr["SKU"] == null ? null : dr["SKU"].ToString(), actualQuantity = dr["ACTUAL_QUANTITY"] == null ? null : dr["ACTUAL_QUANTITY"], weight = dr["WEIGHT"] == null ? null : dr["WEIGHT"] };
                        // packingNo ends up as the BOX_NUM of the last row in the grid.
                        packingNo = dr["BOX_NUM"] == null ? null : dr["BOX_NUM"];
                        cargoListN.Add(cargofmt);
                    }
                    cargoNums.Add("cargoList", cargoListN); cargoNums.Add("packingNo", packingNo);
                    var boxData = JsonConvert.SerializeObject(cargoNums);
                    var boxResult = DataRequest.Post<int?>("/order/checkCargoQty", boxData);
                    // On success the scan counter and mode are reset, the waybill is remembered
                    // for the switch prompt and BoxId is cleared, so the next scan must be a box
                    // label. BoxNum and the grid keep their values.
                    if (boxResult.Status == "success")
                    {
                        ScanCount = 0;
                        this.TypeMode = "";
                        this.BeforeWaybillNumber = PresentWaybillNumber;
                        TipAndSpeech(WaybillNumber + "-" + BoxNum, SpeechSettingModel.CheckIn.SaveSuccess, true);
                        this.BoxId = null;
                        // Same status rule as the AutoAdd path: a status below 12 becomes 12,
                        // followed by the optional CHECK_IN track. An order already at 12 or above
                        // is saved with no status change and no tip.
                        if (this.OrderStatus != null && this.OrderStatus < 12)//待出库，已出库的订单永近不会自动入库
                        {
                            //创建更改订单的数据
                            var orderData = JsonConvert.SerializeObject(new
                            {
                                id = OrderId,
                                status = 12
                            });
                            var result = DataRequest.Post<int?>("/order/update", orderData);
                            if (result.Status == "success")
                            {
                                this.OrderStatus = 12;
                                ///这写死了 自动添加状态类型
                                List<OrderAutoTrack> items = DataCache.OrderAutoTrack;
                                if (items == null)
                                {
                                    return;
                                }

                                var track = items.Find(o => "CHECK_IN".Equals(o.Action));
                                if (track == null)
                                {
                                    return;
                                } if (track.AutoAdd == null)
                                {
                                    return;
                                }
                                if (!track.AutoAdd.Value)
                                {
                                    return;
                                }
                                var orderTrackData = JsonConvert.SerializeObject(new
                                {
                                    orderId = OrderId,
                                    trackingAlias = track.TrackingAlias,
                                    trackingName = track.TrackingName,
                                    status = 12
                                });
                                //创建自动入库的轨迹
                                DataRequest.Post<int?>("/tracking/add", orderTrackData);

                            }
                        }

                        return;
                    }
                    else
                    {
                        // A failed post is reported with the OrderHasWarehousing text as the label
                        // and SaveFail as the message. BoxId and ScanCount are kept, so the same
                        // box can be saved again.
                        TipAndSpeech(Proxy.Language.Get("Lang.OrderHasWarehousing"), SpeechSettingModel.CheckIn.SaveFail, false);
                    }

                }

                #endregion

            }

            catch (Exception)
            {
                // Any exception on either path ends in a SaveFail tip labelled with the current
                // BoxNum.
                TipAndSpeech(BoxNum, SpeechSettingModel.CheckIn.SaveFail, false);
            }
        }

        /// <summary>
        /// Turns a bit-flag value into a comma-separated list of localized names. Example: for
        /// parameter X and value 5, ConverValue gives 4 and 1, so the result joins resources
        /// Lang.Enum.X.4 and Lang.Enum.X.1 with a comma. Null and 0 both give an empty string.
        /// FindResource throws when a resource is missing.
        /// </summary>
        private string TransformationValue(int? value, string parameter)
        {
            if (value == null)
            {
                return "";
            }
            //转换二进制  找到对应的数
            List<int> prv = ConverValue(value.Value);
            // The leading comma added before each name is cut off by Substring(1).
            if (prv != null && prv.Count > 0)
            {
                string str = "";
                foreach (int item in prv)
                {
                    str += "," + Application.Current.FindResource($"Lang.Enum.{parameter}.{item}");
                }
                return str.Substring(1);
            }
            return "";
        }

        /// <summary>
        /// Splits a value into its set powers of two, highest first. The value is written in base
        /// 2, and each 1 digit is turned into that digit followed by as many zeros as there are
        /// digits to its right. Example: 13 is 1101, which gives 1000, 100 and 1, that is 8, 4 and
        /// 1.
        /// </summary>
        private List<int> ConverValue(int value)
        {
            string toBase2 = Convert.ToString(value, 2);
            List<int> result = new List<int>();
            for (int i = 0; i < toBase2.Length; i++)
            {
                string isStr = "";
                if ("1".Equals(toBase2[i].ToString()))
                {
                    isStr = "1";
                    for (int j = i + 1; j < toBase2.Length; j++)
                    {
                        isStr = isStr + "0";
                    }
                }
                if (!string.IsNullOrEmpty(isStr))
                {
                    int val = Convert.ToInt32(isStr, 2);
                    result.Add(val);
                }
            }

            return result;
        }
        #endregion


        /// <summary>
        /// 检查sku值
        /// </summary>
        /// <returns></returns>
        private bool CheckSku(string sku)
        {
            // A cached SKU passes without a request. Otherwise /good/checkSku is asked. Only a
            // success whose record has a non-blank sku field is cached, under the text as passed
            // in, and returns true. Failures are not cached, so an unknown SKU goes to the server
            // again on every scan.
            if (!string.IsNullOrWhiteSpace(sku) && SkuSetMap.ContainsKey(sku))
            {
                return true;
            }
            var postData = JsonConvert.SerializeObject(new
            {
                sku = sku,
            });
            var skuResult = DataRequest.Post<Dictionary<string, object>>("/good/checkSku", postData);

            if (skuResult.Status == "success")
            {
                Dictionary<string, object> item = skuResult.Data;
                if (item == null)
                {
                    return false;
                }

                string _sku = item["sku"] == null ? "" : item["sku"].ToString();
                if (string.IsNullOrWhiteSpace(_sku))
                {
                    return false;
                }
                SkuSetMap[sku] = item;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// /检查sku重量
        /// </summary>
        /// <param name="weight"></param>
        /// <param name="sku"></param>
        /// <returns></returns>
        private decimal? checkSkuWeight(string sku, decimal? weight)
        {
            // Returns a weight typed earlier this session for the SKU, matching
            // case-insensitively. Otherwise it announces SkuWeight, opens the weight dialog
            // prefilled with the catalogue weight (0 when that is null) and remembers the weight
            // entered. Cancelling returns the prefilled value, for example 0 for a SKU with no
            // catalogue weight.
            if (SkuWeighedSet != null && SkuWeighedSet.Count > 0)
            {
                foreach (var item in SkuWeighedSet)
                {
                    if (sku.ToUpper().Equals(item["sku"].ToString().ToUpper()))
                    {
                        return Proxy.Converter.Convert<decimal?>(item["weight"]);
                    }
                }

            }
            weight = weight == null ? new decimal() : weight;
            TipAndSpeech(sku, SpeechSettingModel.CheckIn.SkuWeight, true);
            var updateSkuWeightWindow = new UpdateSkuWeightWindow();
            ((UpdateSkuWeightWindowViewModel)updateSkuWeightWindow.DataContext).Sku = sku;
            ((UpdateSkuWeightWindowViewModel)updateSkuWeightWindow.DataContext).Weight = weight;


            if (updateSkuWeightWindow.ShowDialog() == true)
            {
                // The dialog's own Weight property is the value stored and returned, not the view
                // model value set above.
                weight = updateSkuWeightWindow.Weight;
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["sku"] = sku;
                item["weight"] = weight;
                SkuWeighedSet.Add(item);
            }

            return weight;
        }

        /// <summary>
        /// 导出
        /// </summary>
        private void ExportData()
        {
            // Needs a loaded box, although the export covers the whole order.
            if (string.IsNullOrWhiteSpace(BoxNum) || !BoxId.HasValue)
            {
                return;
            }

            try
            {
                // Sums forecast and scanned quantities per SKU over every cargo row of the order
                // with a scanned quantity above 0, and lists those rows' boxes. Example: SKU A in
                // box 1 (forecast 5, scanned 4) and box 3 (forecast 2, scanned 2) gives PRE_NUM 7,
                // SCAN_NUM 6 and PACKING_NO_LIST 1,3. A box where SKU A was scanned 0 times adds
                // nothing, forecast included. Any exception ends the export with no message.
                var data = DataRequest.Query($@"SELECT CC.SKU,
                                            nvl(SUM(CC.quantity),0) as PRE_NUM,
                                            nvl(sum(cc.actual_quantity),0)  as SCAN_NUM,
                                    cc.WAYBILL_NUM,cc.REFER_NUM,
                    LISTAGG(cc.PACKING_NO, ',') WITHIN GROUP (ORDER BY cc.PACKING_NO) PACKING_NO_LIST
                                            FROM (select c.SKU,c.actual_quantity as actual_quantity,c.QUANTITY as quantity,
                                            pl.PACKING_NO,o.WAYBILL_NUM,o.REFER_NUM
                                            from T_CARGO c left join T_PACKING_LIST pl on pl.ID=c.PACKING_LIST_ID
        
                                            left join T_ORDER o on o.ID=pl.ORDER_ID where 1=1 and c.actual_quantity>0 and   o.id = {OrderId} )
                        cc group by cc.SKU,cc.WAYBILL_NUM,cc.REFER_NUM", DataColumnUtils.IsSelectedDefaultFalse);

                var items = new List<ExcelGridTextColumn>();
                items.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                items.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReferenceNo"), "REFER_NUM"));
                items.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.SKU"), "SKU"));
                items.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ForecastQuantity"), "PRE_NUM"));
                items.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ActualQuantity"), "SCAN_NUM"));
                items.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.BoxNum"), "PACKING_NO_LIST"));
                // The random suffix makes repeated exports of the same box produce different file
                // names.
                string filename = BoxNum + Proxy.Language.Get("Lang.BoxsInf") + new Random().Next();
                ExportUtils.ToExcel(data, items, filename, SelectionFormat);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 导出预报箱单
        /// </summary>
        private void ExportPreData()
        {
            // Like ExportData, it needs a loaded box even though the request is made per order.
            if (string.IsNullOrWhiteSpace(BoxNum) || !BoxId.HasValue)
            {
                return;
            }

            try
            {
                // The server returns the workbook as base64 text in Data.
                var result = DataRequest.Post<string>("/order/downloadPreBoxItem/" + OrderId, "", 300000);

                if (result.Status == "success")
                {
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Filter = Core.Proxy.Language.Get("Lang.characters.3");
                    saveFileDialog.RestoreDirectory = true;
                    saveFileDialog.FileName = $"OrderPreData-{DateTime.Now.ToString("yyyyMMdd")}.xlsx";
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The base64 text is decoded to bytes, and any existing file with the
                        // chosen name is deleted and replaced.
                        byte[] arr = Convert.FromBase64String(result.Data);
                        if (File.Exists(saveFileDialog.FileName))
                        {
                            File.Delete(saveFileDialog.FileName);
                        }
                        File.WriteAllBytes(saveFileDialog.FileName, arr);
                        if (MessageBox.Show(Proxy.Language.Get("Lang.DownloadCompletedOpenNow"), Proxy.Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // Process.Start on a file path opens the file with its associated
                            // program.
                            System.Diagnostics.Process.Start(saveFileDialog.FileName);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            catch (Exception)
            {
            }
        }

        private void PrintSku()
        {
            try
            {
                // Gets base64 PDF text from the print dialog, writes it to a DownloadTemplate
                // folder under the working directory as SKUyyyyMMddHHmmss.pdf and opens it. A
                // blank result stops without a message.
                var printSkuWindow = new PrintSkuWindow();

                if (printSkuWindow.ShowDialog() == true)
                {
                    var printSkuData = ((PrintSkuWindowViewModel)printSkuWindow.DataContext).PrintSkuData;

                    if (string.IsNullOrWhiteSpace(printSkuData))
                    {
                        return;
                    }
                    string folderPath = System.Environment.CurrentDirectory + @"\DownloadTemplate";
                    var path = folderPath + @"\SKU" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                    // A space is never valid base64, so each one is turned back into '+', a
                    // character that text transports can turn into a space.
                    printSkuData = printSkuData.Replace(' ', '+');

                    using (var stream = new MemoryStream(Convert.FromBase64String(printSkuData)))
                    {
                        byte[] arr = stream.ToArray();
                        try
                        {
                            if (!Directory.Exists(folderPath))
                            {
                                Directory.CreateDirectory(folderPath);

                            }
                            // Both File.Create and FileMode.Create truncate, so an older file with
                            // the same name is replaced.
                            File.Create(path).Close();
                            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(arr, 0, arr.Length);
                                fs.Flush();
                            }
                            System.Diagnostics.Process.Start(path);
                            TipAndSpeech("", this.SpeechSettingModel.Bagging.PrintSuccess, true);

                        }
                        catch (Exception ex)
                        {
                            TipAndSpeech("", this.SpeechSettingModel.Exception, ex.Message, false);
                        }


                    }
                    return;

                }
                // A cancelled dialog, or any exception outside the file write, only speaks
                // PrintFail. No tip or history entry is added.
                Speech.SpeakAsync(this.SpeechSettingModel, this.SpeechSettingModel.Bagging.PrintFail);
            }
            catch (Exception)
            {
                Speech.SpeakAsync(this.SpeechSettingModel, this.SpeechSettingModel.Bagging.PrintFail);
            }
        }

        private void DownLoadPrePakingList()
        {
            // Writes the import template from the current grid, with box number, SKU and actual
            // quantity headers. ImportPrePackingList maps these same localized captions back to
            // columns.
            List<ExcelGridTextColumn> excelGridColumns = new List<ExcelGridTextColumn>()
                {
                    new ExcelGridTextColumn(Proxy.Language.Get("Lang.BoxNum"), "BOX_NUM"),
                    new ExcelGridTextColumn(Proxy.Language.Get("Lang.SKU"), "SKU"),
                    new ExcelGridTextColumn(Proxy.Language.Get("Lang.ScanActualQuantity"), "ACTUAL_QUANTITY"),
                };
            string filename = Proxy.Language.Get("Lang.PrePackingListTemplate") + new Random().Next();
            ExportUtils.DownTemplate(SkuDataTable, excelGridColumns, filename);
        }

        private void ImportPrePackingList()
        {
            try
            {
                // The import needs an order from a scanned box. Attributes is set by
                // QueryOrderByBoxNum, and the sheet's box numbers are joined to WaybillNumber.
                if (Attributes == null || WaybillNumber == "")
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseEnterBoxNum"));
                    return;
                }
                Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
                openFileDialog1.Filter = "Excel文件|*.xls;*.xlsx";
                if (openFileDialog1.ShowDialog() == true)
                {
                    // Maps header captions to columns, so the sheet's headers must match these
                    // localized texts. Weight and forecast quantity are mapped as well.
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add(Proxy.Language.Get("Lang.BoxNum"), "BOX_NUM");
                    dictionary.Add(Proxy.Language.Get("Lang.SKU"), "SKU");
                    dictionary.Add(Proxy.Language.Get("Lang.ScanActualQuantity"), "ACTUAL_QUANTITY");
                    dictionary.Add(Proxy.Language.Get("Lang.Weight2"), "WEIGHT");
                    dictionary.Add(Proxy.Language.Get("Lang.ForecastQuantity"), "QUANTITY"); ;
                    DataTable temporaryDataTable = Utils.ExcelHelper.ExcelToTable(openFileDialog1.FileName, dictionary);
                    try
                    {
                        // Both tables are emptied first; after AutoAdd they may be the same table
                        // object.
                        TemporarySKU?.Clear();
                        SkuDataTable?.Clear();
                        for (int i = 0; i < temporaryDataTable.Rows.Count; i++)
                        {
                            DataRow row = TemporarySKU.NewRow();
                            // Each sheet row must name a catalogue SKU. An unknown SKU is
                            // announced and skipped. CheckSku's cache makes the SkuSetMap lookup
                            // further down valid.
                            if (!CheckSku(temporaryDataTable.Rows[i]["SKU"] == null ? "" : temporaryDataTable.Rows[i]["SKU"].ToString()))
                            {
                                TipAndSpeech(temporaryDataTable.Rows[i]["SKU"] == null ? "" : temporaryDataTable.Rows[i]["SKU"].ToString(), SpeechSettingModel.CheckIn.SkuNoExist, false);
                                continue;
                            }
                            row["BOX_NUM"] = temporaryDataTable.Rows[i]["BOX_NUM"] == null ? "" : temporaryDataTable.Rows[i]["BOX_NUM"].ToString();
                            row["SKU"] = temporaryDataTable.Rows[i]["SKU"] == null ? "" : temporaryDataTable.Rows[i]["SKU"].ToString();
                            row["ACTUAL_QUANTITY"] = temporaryDataTable.Rows[i]["ACTUAL_QUANTITY"] == null ? "" : temporaryDataTable.Rows[i]["ACTUAL_QUANTITY"].ToString();
                            // QUANTITY is filled from the sheet's actual quantity, so each
                            // imported row starts with its forecast equal to its actual count.
                            row["QUANTITY"] = temporaryDataTable.Rows[i]["ACTUAL_QUANTITY"] == null ? "" : temporaryDataTable.Rows[i]["ACTUAL_QUANTITY"].ToString();
                            // Setting AutoAdd before checkIsBoxNum lets a missing type "2" packing
                            // list through without creating it, and skips the station check in
                            // QueryOrderByBoxNum.
                            this.TypeMode = "AutoAdd";
                            if (!checkIsBoxNum(WaybillNumber + "-" + row["BOX_NUM"].ToString()))
                            {
                                TipAndSpeech(WaybillNumber + "-" + row["BOX_NUM"].ToString(), SpeechSettingModel.CheckIn.OrderBoxNumRequired, false);
                                continue;
                            }
                            // Loads the order and sets BoxId for this row's box. The row records
                            // that BoxId.
                            QueryOrderByBoxNum(WaybillNumber, row["BOX_NUM"].ToString()); ///此处有坑 箱子号  
                            row["BOXID"] = BoxId;
                            // PreBoxList receives the order's pre-packing lists, tagged with this
                            // row's box number.
                            this.IsExistBox(BoxId, temporaryDataTable.Rows[i]["BOX_NUM"] == null ? "" : temporaryDataTable.Rows[i]["BOX_NUM"].ToString());
                            // Each PreBoxList row sets PRELISTID, to its ID when the box numbers
                            // are equal and to null otherwise.
                            if (this.PreBoxList.Rows.Count > 0)
                            {
                                foreach (DataRow dr3 in this.PreBoxList.Rows)///预报清单copy
                                {
                                    if (dr3["BOX_NUM"].ToString() == temporaryDataTable.Rows[i]["BOX_NUM"].ToString())
                                    {
                                        row["PRELISTID"] = dr3["PRELISTID"];
                                    }
                                    else
                                    {
                                        row["PRELISTID"] = null;
                                    }
                                }
                            }
                            TemporarySKU.Rows.Add(row);
                            this.TypeMode = "AutoAdd";
                            // BoxNum ends as the largest box number in the sheet, compared as
                            // integers, or as a larger value left by an earlier scan. SaveBoxs
                            // loops over that many boxes. Example: rows for boxes 1, 3 and 2 with
                            // BoxNum null give 1, then 3.
                            if (this.BoxNum == null)
                            {
                                this.BoxNum = row["BOX_NUM"].ToString();
                            }
                            var skuItem = SkuSetMap[temporaryDataTable.Rows[i]["SKU"] == null ? "" : temporaryDataTable.Rows[i]["SKU"].ToString()];

                            decimal? weight = Proxy.Converter.Convert<decimal?>(skuItem["weight"]);
                            var isHasWeight = Proxy.Converter.Convert<int?>(skuItem["isHasWeight"]);
                            decimal? _weight = weight;

                            // Uses the same weight rule as ScanSKU: a missing or non-positive
                            // weight, or a missing or zero isHasWeight, opens the weight dialog.
                            if (!weight.HasValue || weight <= 0 || !isHasWeight.HasValue || isHasWeight == 0)
                            {
                                _weight = checkSkuWeight(temporaryDataTable.Rows[i]["SKU"] == null ? "" : temporaryDataTable.Rows[i]["SKU"].ToString(), weight);
                                row["WEIGHT"] = _weight;
                            }
                            else
                            {
                                row["WEIGHT"] = weight;
                            }
                            if (Proxy.Converter.Convert<int>(row["BOX_NUM"].ToString()) > Proxy.Converter.Convert<int>(BoxNum))
                            {
                                BoxNum = row["BOX_NUM"].ToString();
                            }
                        }
                        /// 序列化
                        DataTable dt = TemporarySKU.Clone();
                        // If every row was skipped, the grid stays empty and the mode stays
                        // AutoAdd.
                        if (TemporarySKU.Rows.Count < 1) ///为空直接返回
                        {
                            return;
                        }
                        // Rows are sorted by box number as integers and copied into a new table,
                        // which becomes the grid. TemporarySKU keeps the unsorted originals.
                        dt = TemporarySKU.Rows.Cast<DataRow>().OrderBy(r => Proxy.Converter.Convert<int>(r["BOX_NUM"])).CopyToDataTable();
                        SkuDataTable = dt;
                        ///导入表格只能一次  
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the row loop are shown with the TemplateError prefix.
                        // Errors before it, such as a failing sheet read, are swallowed by the
                        // outer catch.
                        MessageBox.Show(Proxy.Language.Get("Lang.TemplateError") + ex.Message.ToString());
                        return;
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// 下载WlmsPacking
        /// </summary>
        private void PrintWlmsPacking()
        {
            try
            {
                // Follows the same decode, save and open steps as PrintSku, but the dialog
                // receives the current WaybillNumber and the file gets a different name prefix.
                var printWlmsPackingWindow = new PrintWlmsPackingWindow();
                ((PrintWlmsPackingWindowViewModel)printWlmsPackingWindow.DataContext).WaybillNum = this.WaybillNumber;
                if (printWlmsPackingWindow.ShowDialog() == true)
                {
                    var printData = ((PrintWlmsPackingWindowViewModel)printWlmsPackingWindow.DataContext).PrintData;

                    if (string.IsNullOrWhiteSpace(printData))
                    {
                        return;
                    }
                    string folderPath = System.Environment.CurrentDirectory + @"\DownloadTemplate";
                    var path = folderPath + @"\wlms装箱单" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                    // Spaces are turned back into '+' before decoding, as in PrintSku.
                    printData = printData.Replace(' ', '+');

                    using (var stream = new MemoryStream(Convert.FromBase64String(printData)))
                    {
                        byte[] arr = stream.ToArray();
                        try
                        {
                            if (!Directory.Exists(folderPath))
                            {
                                Directory.CreateDirectory(folderPath);

                            }
                            File.Create(path).Close();
                            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(arr, 0, arr.Length);
                                fs.Flush();
                            }
                            System.Diagnostics.Process.Start(path);
                            TipAndSpeech("", this.SpeechSettingModel.Bagging.PrintSuccess, true);

                        }
                        catch (Exception ex)
                        {
                            TipAndSpeech("", this.SpeechSettingModel.Exception, ex.Message, false);
                        }


                    }
                    return;

                }
                // A cancelled dialog, or any exception outside the file write, only speaks
                // PrintFail.
                Speech.SpeakAsync(this.SpeechSettingModel, this.SpeechSettingModel.Bagging.PrintFail);
            }
            catch (Exception)
            {
                Speech.SpeakAsync(this.SpeechSettingModel, this.SpeechSettingModel.Bagging.PrintFail);
            }
        }


    }
}
