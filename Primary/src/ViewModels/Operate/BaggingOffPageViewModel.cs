/*
 * Drives a bagging page where an operator scans codes of the form "order-box" and groups the
 * scanned boxes into bags. Each scan goes through ParsingInputBoxNumber and QueryByBoxNum, which
 * set the current OrderId. For a new order, QueryAllBoxNumByOrder loads its boxes into BoxNumsList
 * and AllBoxNumList, then QueryIsScanBoxNum and UpdateBoxslist drop boxes already saved in
 * packages. ConfirmationSave turns the scanned (selected) boxes into a new bag row of DataTable.
 * Save posts all rows to the server, PushData forwards the order, and PrintLabel2 turns a server
 * reply into a PDF. Excel import and export, label printing and TipAndSpeech feedback work on the
 * same shared fields.
 */
using BRIVABEX.Models.Settings;
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.Operate
{
    /// <summary>
    /// 装袋下架
    /// </summary>
    class BaggingOffPageViewModel : NotificationObject
    {
        #region 命令定义
        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand UpdateCommand { private set; get; }
        /// <summary>
        /// 输入或扫描SKU/Box命令
        /// </summary>
        public DelegateCommand ScanBoxCommand { private set; get; }
        /// <summary>
        /// 输入或扫描扫描标签命令
        /// </summary>
        public DelegateCommand PrintLabelCommand { private set; get; }
        /// <summary>
        /// 装袋命令
        /// </summary>
        public DelegateCommand ConfirmationBagCommand { private set; get; }
        /// <summary>
        /// 取消装袋命令
        /// </summary>
        public DelegateCommand CancelBagCommand { private set; get; }
        /// <summary>
        ///导入ExcelCommand 
        /// </summary>
        public DelegateCommand ImportExeclCommand { private set; get; }
        /// <summary>
        ///下载ExcelTemplate模板
        /// </summary>
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        /// <summary>
        /// 保存命令
        /// </summary>
        public DelegateCommand SaveCommand { private set; get; }
        /// <summary>
        /// 快速装袋命令
        /// </summary>
        public DelegateCommand BaggingQuickCommand { private set; get; }
        /// <summary>
        /// 推送
        /// </summary>
        public DelegateCommand PushCommand { private set; get; }
        /// <summary>
        /// 导出
        /// </summary>
        public DelegateCommand ExportDataCommand { get; private set; }

        /// <summary>
        /// CalculateBilldWeightCommand
        /// </summary>
        public DelegateCommand CalculateBilldWeightCommand { get; private set; }
        #endregion

        #region 绑定的属性
        /// <summary>
        /// 打印库存选择器格式
        /// </summary>
        private string _selectionFormat;
        /// <summary>
        /// Bindable text; the setter only stores the value and raises a change notification.
        /// </summary>
        public string SelectionFormat
        {
            get { return this._selectionFormat; }
            set
            {
                this._selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }


        /// <summary>
        /// 播音配置
        /// </summary>
        private SpeechSettingModel _speechSettingModel;
        /// <summary>
        /// Loaded from serialized settings in the constructor; supplies the spoken and written
        /// texts, including the Bagging message set, passed to every TipAndSpeech call.
        /// </summary>
        public SpeechSettingModel SpeechSettingModel
        {
            get { return this._speechSettingModel; }
            set
            {
                this._speechSettingModel = value;
                RaisePropertyChanged("SpeechSettingModel");
            }
        }


        /// <summary>
        /// 打印机设置
        /// </summary>
        private PrinterSetting _printerSetting;
        /// <summary>
        /// AutoPrint reads PrinterName and PageSize from here; a blank PrinterName makes AutoPrint
        /// return without printing.
        /// </summary>
        public PrinterSetting PrinterSetting
        {
            get { return this._printerSetting; }
            set
            {
                this._printerSetting = value;
                RaisePropertyChanged("PrinterSetting");
            }
        }


        /// <summary>
        /// Starts as false; null stands for the indeterminate state of a select-all checkbox.
        /// </summary>
        private bool? _IsSelectAll = false;
        public bool? IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                // A null value leaves the rows as they are, so the indeterminate state never
                // overwrites individual selections; true or false is copied into the IsSelected
                // cell of every row.
                if (_IsSelectAll != null && DataTable != null)
                {
                    foreach (DataRow r in DataTable.Rows)
                    {
                        r["IsSelected"] = value;
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }

        }


        /// <summary>
        /// 添加装箱按钮的显示与隐藏
        /// </summary>
        private string _isHiddenAddBagCommand;
        /// <summary>
        /// Holds a VisibilityModel string rather than a bool; the constructor sets it from the
        /// AddPackage permission.
        /// </summary>
        public string IsHiddenAddBagCommand
        {
            get { return this._isHiddenAddBagCommand; }
            set
            {
                this._isHiddenAddBagCommand = value;
                this.RaisePropertyChanged("IsHiddenAddBagCommand");
            }
        }

        /// <summary>
        /// 导入Excel按钮的显示与隐藏
        /// </summary>
        private string _isHiddenImportExeclCommand;
        /// <summary>
        /// Set from the ImportPackage permission in the constructor.
        /// </summary>
        public string IsHiddenImportExeclCommand
        {
            get { return this._isHiddenImportExeclCommand; }
            set
            {
                this._isHiddenImportExeclCommand = value;
                this.RaisePropertyChanged("IsHiddenImportExeclCommand");
            }
        }

        /// <summary>
        /// 打印标示的按钮的显示与隐藏
        /// </summary>
        private string _isHiddenPrintLabelCommand;
        /// <summary>
        /// Set from the PrintPackage permission in the constructor.
        /// </summary>
        public string IsHiddenPrintLabelCommand
        {
            get { return this._isHiddenPrintLabelCommand; }
            set
            {
                this._isHiddenPrintLabelCommand = value;
                this.RaisePropertyChanged("IsHiddenPrintLabelCommand");
            }
        }


        /// <summary>
        /// 推送按钮的显示与隐藏
        /// </summary>
        private string _isHiddenPushCommand;
        /// <summary>
        /// Set from the PushPackage permission in the constructor.
        /// </summary>
        public string IsHiddenPushCommand
        {

            get { return this._isHiddenPushCommand; }
            set
            {
                this._isHiddenPushCommand = value;
                this.RaisePropertyChanged("IsHiddenPushCommand");

            }
        }





        /// <summary>
        /// 客户Id
        /// </summary>
        private int? _clientId;
        /// <summary>
        /// QueryByBoxNum assigns this only while it is still null, so once set it keeps the first
        /// client looked up; it is written into new bag rows.
        /// </summary>
        public int? ClientId
        {
            get { return this._clientId; }
            set
            {
                this._clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// 订单Id
        /// </summary>
        private long? _orderId;
        /// <summary>
        /// The order being bagged. When QueryByBoxNum finds a different order, the box lists and
        /// DataTable are cleared first. Save, PushData, ExportData and the weight dialog all key on
        /// this value.
        /// </summary>
        public long? OrderId
        {
            get { return this._orderId; }
            set
            {
                this._orderId = value;
                this.RaisePropertyChanged("OrderId");
            }
        }

        /// <summary>
        /// 订单编号
        /// </summary>
        private string _orderNum;
        /// <summary>
        /// QueryByBoxNum fills this with the order's WAYBILL_NUM; ConfirmationSave writes it into
        /// the WAYBILL_NUM column of new bag rows and uses it as the message subject.
        /// </summary>
        public string OrderNum
        {
            get { return this._orderNum; }
            set
            {
                this._orderNum = value;
                this.RaisePropertyChanged("OrderNum");
            }
        }



        /// <summary>
        /// 跟踪号
        /// </summary>
        private string _trackingNum;
        public string TrackingNum
        {
            get { return this._trackingNum; }
            set
            {
                this._trackingNum = value;
                this.RaisePropertyChanged("TrackingNum");
            }
        }


        /// <summary>
        /// 参考单号
        /// </summary>
        private string _referNum;
        public string ReferNum
        {
            get { return this._referNum; }
            set
            {
                this._referNum = value;
                this.RaisePropertyChanged("ReferNum");
            }
        }


        /// <summary>
        /// 箱号
        /// </summary>
        private string _boxNum;
        /// <summary>
        /// Raw scanner or keyboard input. ScanBox copies it and then clears it, so the field is
        /// empty for the next scan even when the current one fails.
        /// </summary>
        public string BoxNum
        {
            get { return this._boxNum; }
            set
            {
                this._boxNum = value;
                this.RaisePropertyChanged("BoxNum");
            }
        }
        private string _boxNum2;
        /// <summary>
        /// The box part of the last scan that found an order, e.g. "2" from "E8-2"; the scan checks
        /// that follow read it.
        /// </summary>
        public string BoxNum2
        {
            get { return this._boxNum2; }
            set
            {
                this._boxNum2 = value;
                this.RaisePropertyChanged("BoxNum2");
            }
        }


        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNumber;
        /// <summary>
        /// ExportData reads this only as the prefix of the export window's name.
        /// </summary>
        public string WaybillNumber
        {
            get { return this._waybillNumber; }
            set
            {
                this._waybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }


        /// <summary>
        /// 输入框显示的运单号或参考单号
        /// </summary>
        private string _waybillNumOrReferNum;
        /// <summary>
        /// Set as a side effect of ParsingInputBoxNumber to the upper-cased text before the hyphen;
        /// QueryByBoxNum then matches it against the order's refer, waybill and tracking numbers.
        /// </summary>
        public string WaybillNumOrReferNum
        {
            get { return this._waybillNumOrReferNum; }
            set
            {
                this._waybillNumOrReferNum = value;
                this.RaisePropertyChanged("WaybillNumOrReferNum");
            }
        }


        /// <summary>
        /// 文本提示
        /// </summary>
        private OperationMessage _textTip;
        /// <summary>
        /// The most recent message; ScanBox resets it to an empty success message at the start of
        /// each scan.
        /// </summary>
        public OperationMessage TextTip
        {
            get { return this._textTip; }
            set
            {
                this._textTip = value;
                this.RaisePropertyChanged("TextTip");
            }
        }

        private ObservableCollection<BoxNumber> _boxNumsList;
        /// <summary>
        /// Boxes of the current order not yet put in a bag. IsSelected marks a box as scanned,
        /// ConfirmationSave removes the selected ones when it builds a bag, and CancelBag adds the
        /// boxes of cancelled bags back unselected.
        /// </summary>
        public ObservableCollection<BoxNumber> BoxNumsList
        {
            get { return this._boxNumsList; }
            set
            {
                this._boxNumsList = value;
                this.RaisePropertyChanged("BoxNumsList");
            }
        }


        private Dictionary<long, ObservableCollection<BoxNumber>> _dic;
        /// <summary>
        /// Maps an order id to the box list loaded for it; QueryAllBoxNumByOrder replaces the entry
        /// on every load.
        /// </summary>
        public Dictionary<long, ObservableCollection<BoxNumber>> Dic
        {
            get { return this._dic; }
            set
            {
                this._dic = value;
                this.RaisePropertyChanged("Dic");
            }
        }


        private List<string> _allBoxNumList;
        /// <summary>
        /// Every box number loaded for the order. Unlike BoxNumsList it does not shrink as boxes
        /// are bagged, so BoolBoxNumIsTrue can tell "box of this order" apart from "box still
        /// free".
        /// </summary>
        public List<string> AllBoxNumList
        {
            get { return this._allBoxNumList; }
            set
            {
                this._allBoxNumList = value;
                this.RaisePropertyChanged("AllBoxNumList");
            }
        }

        /// <summary>
        /// 明细数据
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// One row per bag. PACKAGE_NO holds a label like "B3", BOXES holds a comma-separated list
        /// such as "1,4,7", and IsSelected drives printing and cancelling.
        /// </summary>
        public DataTable DataTable
        {

            get { return this._dataTable; }
            set
            {
                this._dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }


        /// <summary>
        /// 选中行
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// The grid row currently selected in the view.
        /// </summary>
        public DataRowView Row
        {

            get { return this._row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }


        /// <summary>
        /// 是否打印标签
        /// </summary>
        private bool _isPrintLabel;
        /// <summary>
        /// When true, ConfirmationSave prints the label of each new bag right away through
        /// PrintLabel2 and AutoPrint.
        /// </summary>
        public bool IsPrintLabel
        {
            get { return this._isPrintLabel; }
            set
            {
                this._isPrintLabel = value;
                this.RaisePropertyChanged("IsPrintLabel");
            }
        }

        /// <summary>
        /// savebutton是否可用
        /// </summary>
        private bool _saveBtnIsEnabled = true;
        /// <summary>
        /// Save sets this to false while it runs and back to true in its finally block, which
        /// blocks repeated clicks during the server call.
        /// </summary>
        public bool SaveBtnIsEnabled
        {
            get { return this._saveBtnIsEnabled; }
            set
            {
                this._saveBtnIsEnabled = value;
                this.RaisePropertyChanged("SaveBtnIsEnabled");
            }
        }

        /// <summary>
        /// PushBtnIsEnabled是否可用
        /// </summary>
        private bool _pushBtnIsEnabled = true;
        /// <summary>
        /// PushData turns this off while it runs and back on in its finally block.
        /// </summary>
        public bool PushBtnIsEnabled
        {
            get { return this._pushBtnIsEnabled; }
            set
            {
                this._pushBtnIsEnabled = value;
                this.RaisePropertyChanged("PushBtnIsEnabled");
            }
        }

        /// <summary>
        /// Log of every message. TipAndSpeech appends to it and then re-sorts it by time.
        /// </summary>
        private ObservableCollection<OperationMessage> _operationMessageList;

        public ObservableCollection<OperationMessage> OperationMessageList
        {
            get { return this._operationMessageList; }
            set
            {
                this._operationMessageList = value;
                this.RaisePropertyChanged("OperationMessageList");
            }
        }


        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public BaggingOffPageViewModel()
        {
            // Created first because TipAndSpeech adds to this list and may be reached from any
            // later step.
            OperationMessageList = new ObservableCollection<OperationMessage>();
            SpeechSettingModel = SerializeUtils.Get<SpeechSettingModel>();

            PrinterSetting = SerializeUtils.Get<PrinterSetting>();


            // Every button is hidden first, and each permission check below can only reveal one,
            // so a user without a permission never sees that button.
            IsHiddenAddBagCommand = VisibilityModel.COLLAPSED;
            IsHiddenImportExeclCommand = VisibilityModel.COLLAPSED;
            IsHiddenPrintLabelCommand = VisibilityModel.COLLAPSED;
            IsHiddenPushCommand = VisibilityModel.COLLAPSED;
            if (UserPermition.HasPermition("AddPackage"))
            {
                IsHiddenAddBagCommand = VisibilityModel.VISIBLE;
            }

            if (UserPermition.HasPermition("ImportPackage"))
            {
                IsHiddenImportExeclCommand = VisibilityModel.VISIBLE;
            }

            if (UserPermition.HasPermition("PrintPackage"))
            {
                IsHiddenPrintLabelCommand = VisibilityModel.VISIBLE;
            }
            if (UserPermition.HasPermition("PushPackage"))
            {
                IsHiddenPushCommand = VisibilityModel.VISIBLE;
            }

            IsPrintLabel = false;
            PrintLabelCommand = new DelegateCommand(PrintLabel);
            ConfirmationBagCommand = new DelegateCommand(ConfirmationSave);
            CancelBagCommand = new DelegateCommand(CancelBag);
            ScanBoxCommand = new DelegateCommand(ScanBox);
            SaveCommand = new DelegateCommand(Save);
            BaggingQuickCommand = new DelegateCommand(BaggingQuick);
            ImportExeclCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            PushCommand = new DelegateCommand(PushData);
            ExportDataCommand = new DelegateCommand(ExportData);

            // Gives the grid an empty table with the full column set before any scan or import.
            InitDataTable();
            Dic = new Dictionary<long, ObservableCollection<BoxNumber>>();

            CalculateBilldWeightCommand = new DelegateCommand(CalculateBilldWeight);


        }


        /// <summary>
        /// 计算订单的体积重量和实际重量
        /// </summary>
        public void CalculateBilldWeight()
        {
            /**
             * 订单 的总重量
             * 订单的总体积
             */
            try
            {
                // With no current order there are no packages to total, so the dialog is not
                // opened.
                if (!this.OrderId.HasValue)
                {
                    return;
                }
                // LWH is the product of each package's dimensions with nulls read as 0, e.g. 50 ×
                // 40 × 30 gives 60000; a package with a missing side contributes 0 volume.
                string sql = $@"select p.PACKAGE_NO,   nvl(p.LENGTH,0)*nvl(p.WIDTH,0)*nvl(p.HEIGHT,0) as lwh,nvl(WEIGHT,0) as WEIGHT
                                from T_PACKAGE p where p.ORDER_ID={this.OrderId}";
                // Each row is one saved package of the order; an empty result skips the dialog.
                DataTable dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return;
                }
                decimal weight = 0;
                decimal volumn = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    // Weight and volume are summed over every package of the order.
                    weight += Converter.Convert<decimal?>(dr["WEIGHT"] == null ? (object)0 : dr["WEIGHT"]).Value;
                    volumn += Converter.Convert<decimal?>(dr["LWH"] == null ? (object)0 : dr["LWH"]).Value;
                }
                if (volumn > 0)
                {
                    // The summed product is divided by one million and rounded to six places, e.g.
                    // 60000 + 120000 = 180000 becomes 0.18.
                    volumn = Math.Round(volumn / 1000 / 1000, 6);
                }

                if (weight > 0)
                {
                    // Total weight is rounded to three places, e.g. 12.34567 becomes 12.346.
                    weight = Math.Round(weight, 3);
                }
                long? orderId = this.OrderId;
                // The totals are copied into the window's view model before it is shown as a modal
                // dialog, so this method returns only when the dialog closes.
                CalculateVolumeWeightWindow c = new CalculateVolumeWeightWindow();
                (c.DataContext as CalculateVolumeWeightWindowViewModel).OrderId = orderId;
                (c.DataContext as CalculateVolumeWeightWindowViewModel).RealOrderVolume = volumn;
                (c.DataContext as CalculateVolumeWeightWindowViewModel).ScaleWeight = weight;
                c.ShowDialog();

            }
            catch (Exception)
            {

                // Unlike the other handlers, exceptions here are re-thrown to the caller instead
                // of being reported through TipAndSpeech.
                throw;
            }
        }



        /// <summary>
        /// 文字提示并播音
        /// </summary>
        /// <param name="boxNumOrSku">SKU或箱属性</param>
        /// <param name="speakMessage">希望播音信息，可能无法做到及时播出</param>
        /// <param name="message">实际写入的信息</param>
        /// <param name="status">写入状态是否成功(成功: true, 失败: false)</param>
        private void TipAndSpeech(string boxNumOrSku, string speakMessage, string message, bool status)
        {
            //播音
            Speech.SpeakAsync(SpeechSettingModel, speakMessage);

            // Speech is started asynchronously first, so the text and log update right away. The
            // status flag picks success or error forms of both the tip and the log entry.
            if (status)
            {
                TextTip = OperationMessage.SuccessMsg(boxNumOrSku, message);
                OperationMessageList.Add(OperationMessage.SuccessOperationMessage(boxNumOrSku, message));
            }
            else
            {
                TextTip = OperationMessage.ErrorMsg(boxNumOrSku, message);
                OperationMessageList.Add(OperationMessage.ErrorOperationMessage(boxNumOrSku, message));
            }
            // Re-sorting after each add keeps the log ordered by the comparison in
            // OperationMessage.DateTimeCom.
            ListSortUtil.Sort(OperationMessageList, OperationMessage.DateTimeCom);
        }

        /// <summary>
        /// 文字提示并播音
        /// </summary>
        /// <param name="boxNumOrSku">SKU或箱属性</param>
        /// <param name="message">要播音的信息</param>
        /// <param name="status">写入状态是否成功(成功: true, 失败: false)</param>
        private void TipAndSpeech(string boxNumOrSku, string message, bool status)
        {
            // Speaks and displays the same text.
            TipAndSpeech(boxNumOrSku, message, message, status);
        }




        /// <summary>
        /// 分析扫描枪中输入字符
        /// </summary>
        /// <param name="keycode">字符串</param>
        /// <returns></returns>
        private bool Analysis(String keycode)
        {
            // ScanKeyCodeUtils maps a scanned control code to an action number: 1 saves, 2 prints
            // labels, 3 confirms the bag and 4 pushes. A true result tells ScanBox the input was a
            // command, not a box.
            int? byt = ScanKeyCodeUtils.AnalysisScanKeycode(keycode);
            if (byt == null)
            {
                return false;
            }
            else if (byt == 1)
            {
                Save();
                return true;
            }
            else if (byt == 2)
            {
                PrintLabel();
                return true;
            }
            else if (byt == 3)
            {
                ConfirmationSave();
                return true;
            }
            else if (byt == 4)
            {
                PushData();
                return true;
            }
            // Any other number is treated like an ordinary box scan.
            return false;
        }

        /// <summary>
        /// Label printing from the button or a scanner code; the PDF is opened in the default
        /// viewer.
        /// </summary>
        public void PrintLabel()
        {
            PrintLabel2(true);
        }





        /// <summary>
        /// 打印装箱标签
        /// 返回的是下载的文件的路径
        /// </summary>
        public string PrintLabel2(bool isOpenFile)
        {
            try
            {
                // Without a table there is nothing to print; the failure is announced and an empty
                // path returned, which callers treat as "no file".
                if (DataTable == null)
                {
                    TipAndSpeech("",
                        SpeechSettingModel.Bagging.PrintFail,
                        false);
                    return "";
                }
                // Boolean.Parse needs each IsSelected value to read as "True" or "False". The ids
                // are collected only to test whether any row is selected.
                List<string> orderIds = DataTable.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString()))
                   .Select(i => i["ORDER_ID"].ToString()).ToList();

                if (orderIds == null || orderIds.Count == 0)
                {
                    // With nothing selected, the user may choose to select every row; declining
                    // cancels with an empty path.
                    if (MessageBox.Show(Language.Get("Lang.Print.Msg4"), Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        foreach (DataRow r in DataTable.Rows)
                        {
                            r["IsSelected"] = true;
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                // Only selected rows become label entries, each carrying bag number, boxes, weight
                // and dimensions.
                List<object> packingLists = new List<object>();
                // The count covers all rows, selected or not, and is sent as the total number of
                // bags, so a label can show e.g. bag 2 of 5.
                int sum = DataTable.Rows.Count;
                foreach (DataRow i in DataTable.Rows)
                {

                    if (Boolean.Parse(i["IsSelected"].ToString()))
                    {
                        var t = new
                        {
                            bagNo = Converter.Convert<string>(i["PACKAGE_NO"]),
                            boxNo = Converter.Convert<string>(i["BOXES"]),
                            weight = Converter.Convert<decimal?>(i["WEIGHT"]),
                            length = Converter.Convert<decimal?>(i["LENGTH"]),
                            width = Converter.Convert<decimal?>(i["WIDTH"]),
                            height = Converter.Convert<decimal?>(i["HEIGHT"]),
                        };
                        packingLists.Add(t);
                    }
                }
                // The waybill is taken from the first row, so every row is assumed to belong to
                // the same order.
                var source = new
                {
                    packages = packingLists,
                    wayBill = Converter.Convert<string>(DataTable.Rows[0]["WAYBILL_NUM"]),
                    unitCode = "",
                    unitText = Language.Get("Lang.characters.1"),
                    sum = sum
                };
                // The server renders the labels and returns the PDF as a base64 string; the
                // timeout is 300 seconds.
                var result = DataRequest.Post<string>("/label/bag", JsonConvert.SerializeObject(source), 300*1000);


                // A file is written only when the call succeeded and returned content.
                if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                {
                    //文件保存目录 
                    string dirPath = Environment.CurrentDirectory + "\\DownloadTemplate";
                    // The file name ends in a timestamp to the second under a DownloadTemplate
                    // folder of the working directory.
                    string pirntLabelPath = dirPath + "\\" + Language.Get("Lang.characters.2") + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                    //解析服务端返回的base64信息，存入pdf文件
                    result.Data = result.Data.Replace(' ', '+');
                    // After spaces are mapped back to '+', the text is decoded as base64. Invalid
                    // base64 throws into the outer catch, which reports a generic exception
                    // message.
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(result.Data));
                    byte[] bytebase64 = stream.ToArray();

                    try
                    {
                        // The folder is created on first use.
                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }
                        //创建并写入pdf文件
                        File.Create(pirntLabelPath).Close();
                        // FileMode.Create truncates whatever the previous line created, then the
                        // decoded PDF bytes are written.
                        using (FileStream fs = new FileStream(pirntLabelPath, FileMode.Create, FileAccess.Write))
                        {
                            fs.Write(bytebase64, 0, bytebase64.Length);
                            fs.Flush();
                        }

                        // With isOpenFile the PDF is opened and success announced here. Without
                        // it, only the path is returned, and ConfirmationSave prints and announces
                        // it itself.
                        if (isOpenFile)
                        {
                            //调用电脑默认软件打开pdf文件
                            Process.Start(pirntLabelPath);
                            TipAndSpeech("",
                            SpeechSettingModel.Bagging.PrintSuccess,
                            true);
                            return pirntLabelPath;
                        }
                        else
                        {
                            return pirntLabelPath;
                        }

                    }
                    catch (Exception ex)
                    {
                        // File-system errors are reported with the exception text and give an
                        // empty path.
                        TipAndSpeech("",
                        SpeechSettingModel.Exception, ex.Message,
                        false);
                        return "";
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, so the memory stream is closed on
                        // both success and failure.
                        stream.Close();
                    }
                }
                else
                {
                    // A server failure is only spoken; TextTip and the log stay unchanged.
                    Speech.SpeakAsync(SpeechSettingModel, SpeechSettingModel.Bagging.PrintFail);
                    return "";
                }
            }
            catch (Exception)
            {
                // Failures such as a missing column or a failed request end here with the generic
                // exception message.
                TipAndSpeech("",
                    SpeechSettingModel.Exception,
                    false);
                return "";
            }
        }

        /// <summary>
        /// Accepts an unsigned integer or decimal such as "12" or "12.50"; "-1", "1e3" and ".5" do
        /// not match.
        /// </summary>
        private static System.Text.RegularExpressions.Regex REGEX_NUM = new System.Text.RegularExpressions.Regex(@"^\d+(\.\d+)?$");


        /// <summary>
        /// 解析输入的箱号
        /// </summary>
        /// <param name="boxnum2"></param>
        /// <returns></returns>
        private string ParsingInputBoxNumber(string boxnum2)
        {
            // Empty input gives an empty box number, which ScanBox reports as a required-field
            // error.
            if (String.IsNullOrEmpty(boxnum2))
            {
                return "";
            }
            else
            {
                // The input is trimmed and upper-cased before splitting on '-', e.g. "e8-2" gives
                // ["E8", "2"].
                string[] strs = System.Text.RegularExpressions.Regex.Split(boxnum2.Trim().ToUpper(), "-",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Exactly one hyphen is needed. "E8-2" sets WaybillNumOrReferNum to "E8" and
                // returns "2", while "E8" or "A-B-C" return "" and leave WaybillNumOrReferNum
                // unchanged.
                if (strs.Length == 2)
                {
                    WaybillNumOrReferNum = Converter.Convert<string>(String.IsNullOrEmpty(strs[0]) ? "" : strs[0]);
                    return Converter.Convert<string>(String.IsNullOrEmpty(strs[1]) ? "" : strs[1]);
                }
                else
                {
                    return "";
                }
            }
        }

        public void ScanBox()
        {
            // Keeps the raw input so every message names exactly what was scanned, even after
            // BoxNum is cleared.
            String boxNum2 = "";
            try
            {
                //每次操作都要把文本信息清空
                TextTip = OperationMessage.SuccessMsg("", "");
                // Without input only the required-field message is given.
                if (String.IsNullOrEmpty(BoxNum))
                {
                    TipAndSpeech(BoxNum,
                         SpeechSettingModel.Bagging.OrderBoxNumRequired,
                         false);
                    return;
                }
                // Input is copied and cleared before anything can fail, so the scanner field is
                // always ready for the next scan.
                boxNum2 = BoxNum;
                BoxNum = "";
                // Control codes run their action and end the scan here.
                if (Analysis(boxNum2))
                {
                    return;
                }
                //示例 E8-2
                String boxNum = ParsingInputBoxNumber(boxNum2);

                // A scan without the "order-box" shape is rejected before any database query.
                if (String.IsNullOrEmpty(boxNum))
                {
                    TipAndSpeech(boxNum2,
                         SpeechSettingModel.Bagging.OrderBoxNumRequired,
                         false);
                    return;
                }
                // If no packing-list row matches the order and box, all shown data is cleared so
                // boxes of an earlier order are not bagged by mistake.
                if (!QueryByBoxNum(WaybillNumOrReferNum, boxNum))
                {
                    this.BoxNumsList = null;
                    this.AllBoxNumList = null;
                    this.DataTable = null;
                    TipAndSpeech(boxNum2,
                        SpeechSettingModel.Bagging.OrderBoxNumRequired,
                        false);
                    return;
                }
                //赋值
                this.BoxNum2 = boxNum;
                // First check against the loaded list. It marks the box selected if it is free and
                // fails if it was already scanned or already sits in a bag row.
                if (!BoolBoxNumIsTrueScan(BoxNum2))
                {
                    TipAndSpeech(boxNum2,
                       SpeechSettingModel.Bagging.OrderProcessed,
                       false);
                    return;
                }
                // The box is not in the loaded list when the order has just changed or was never
                // loaded, so the order's boxes are fetched before checking again.
                if (!BoolBoxNumIsTrue(BoxNum2))
                {
                    // An order with no box whose status is above 1 cannot be bagged.
                    if (!QueryAllBoxNumByOrder(OrderId))
                    {
                        TipAndSpeech(boxNum2,
                            Language.Get("Lang.NotCheck"),
                            false);
                        return;
                    }


                    //更新已扫描的箱-更新清单
                    QueryIsScanBoxNum(OrderId);

                    //目的是为了方便操作员操作，把当前已扫描的箱都去掉
                    UpdateBoxslist();
                    // The previous steps replaced DataTable with the order's saved packages and
                    // dropped their boxes from the list. This second check therefore fails for a
                    // box already saved in a package and otherwise marks it selected.
                    if (!BoolBoxNumIsTrueScan(BoxNum2))
                    {
                        TipAndSpeech(boxNum2,
                           SpeechSettingModel.Bagging.OrderProcessed,
                           false);
                        return;
                    }
                    // A box scanned for a newly loaded order is accepted.
                    TipAndSpeech(boxNum2,
                          SpeechSettingModel.Bagging.InputSuccess,
                          true);
                }
                else
                {
                    // The box was already known for this order and has now been marked as scanned.
                    TipAndSpeech(boxNum2,
                          SpeechSettingModel.Bagging.InputSuccess,
                          true);
                }
            }
            catch (Exception)
            {
                // Any exception is reported against the raw input.
                TipAndSpeech(boxNum2, SpeechSettingModel.Exception,
                    false);
            }
        }


        /// <summary>
        /// 判断这个箱有没有被扫描过
        /// </summary>
        /// <param name="boxNum"></param>
        /// <returns></returns>
        private bool BoxNumIsScaned(string boxNum)
        {
            // With no bag rows, no box can be in a bag.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                return false;
            }

            // Gathers the distinct non-empty BOXES strings of all bag rows.
            List<string> boxs = DataTable.AsEnumerable().Where(i => i["BOXES"] != null && i["BOXES"].ToString() != "")
                    .Select(i => i["BOXES"].ToString()).Distinct().ToList();
            if (boxs != null && boxs.Count > 0)
            {
                foreach (string strs in boxs)
                {
                    // Exact match per comma-separated item, e.g. "2" is found in "1,2,3" but "1"
                    // does not match "12".
                    foreach (string str in strs.Split(new char[] { ',' }))
                    {
                        if (!String.IsNullOrEmpty(str) && str.Equals(boxNum))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 更新箱号列表
        /// </summary>
        private void UpdateBoxslist()
        {

            // Nothing to remove when no bags exist.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                return;
            }
            // Same gathering of BOXES strings as BoxNumIsScaned.
            List<string> boxs = DataTable.AsEnumerable().Where(i => i["BOXES"] != null && i["BOXES"].ToString() != "")
                .Select(i => i["BOXES"].ToString()).Distinct().ToList();
            foreach (String strs in boxs)
            {
                foreach (String str in strs.Split(new char[] { ',' }))
                {
                    if (!String.IsNullOrEmpty(str))
                    {
                        // BoxNumsList must already be loaded here; callers run this only after
                        // QueryAllBoxNumByOrder succeeded.
                        for (int i = 0; i < BoxNumsList.Count; i++)
                        {
                            var box = BoxNumsList[i];
                            if (box.BoxNo.Equals(str))
                            {
                                // Removes only the first box with that number and stops, which
                                // avoids continuing the loop over a collection that was just
                                // changed.
                                BoxNumsList.Remove(box);
                                break;
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// 根据运单号/参考编号以及箱号查询
        /// </summary>
        /// <param name="waybillNumOrReferNum">运单号/参考单号</param>
        /// <param name="boxNum">箱号</param>
        /// <returns></returns>
        private bool QueryByBoxNum(string waybillNumOrReferNum, string boxNum)
        {
            try
            {
                // Both parts of the scan are needed; without them the lookup fails without a
                // query.
                if (String.IsNullOrEmpty(waybillNumOrReferNum) || String.IsNullOrEmpty(boxNum))
                {
                    return false;
                }

                // Single quotes are doubled because the values are embedded as SQL string
                // literals.
                string sqlWaybillNumOrReferNum = waybillNumOrReferNum.Replace("'", "''");
                string sqlBoxNum = boxNum.Replace("'", "''");
                // The order part may be the refer, waybill or tracking number. Columns are
                // upper-cased to match input that ParsingInputBoxNumber already upper-cased, and
                // the box must match PACKING_NO of the same order.
                string sql = $@"
                                    SELECT
                                    PL.PACKING_NO,
                                    O.WAYBILL_NUM,
                                    O.CLIENT_ID,
                                    O.ID AS ORDER_ID
                                    FROM T_PACKING_LIST PL
                                    LEFT JOIN T_ORDER O ON O.ID = PL.ORDER_ID
                                    WHERE (UPPER(O.REFER_NUM) ='{sqlWaybillNumOrReferNum}' OR UPPER(O.WAYBILL_NUM) ='{sqlWaybillNumOrReferNum}'
                                    
                                    OR UPPER(O.TRACKING_NUM) = '{sqlWaybillNumOrReferNum}'
                                    ) AND UPPER(PL.PACKING_NO) ='{sqlBoxNum}'
                                    ";


                // The result is read as one row; an empty result means no such box for that order.
                var dic = DataRequest.QueryDictionary(sql);

                if (dic == null || dic.Count == 0)
                {
                    return false;
                };
                // OrderNum holds the waybill number whatever identifier was scanned.
                string wayBillNum = Converter.Convert<string>(dic["WAYBILL_NUM"]);
                OrderNum = wayBillNum;
                int? clientId = Converter.Convert<int?>(dic["CLIENT_ID"]);
                long? orderId = Converter.Convert<long?>(dic["ORDER_ID"]);
                // On a change of order, the box lists and bag rows of the previous order are
                // dropped before OrderId moves on.
                if (OrderId != orderId)
                {
                    this.BoxNumsList = null;
                    this.AllBoxNumList = null;
                    this.DataTable = null;
                }
                OrderId = orderId;
                // Only the first client found is kept.
                if (ClientId == null)
                {
                    ClientId = clientId;
                }
                return true;
            }
            catch (Exception)
            {
                // Errors are reported under the re-joined "order-box" text.
                TipAndSpeech(waybillNumOrReferNum + "-" + boxNum,
                        SpeechSettingModel.Exception,
                        false);
                return false;
            }
        }



        /// <summary>
        /// 生成袋号
        /// </summary>
        /// <returns></returns>
        private string GeneratingBagNumber(string wayNum)
        {
            /**
             *最好不要每次装袋都要生成新袋？真正的袋子可能是好多订单装袋
             * 而且如果是每次扫描都要生成新袋更加不合理
             * 应该是同一订单重复就不会生成新的？
             */
            string bagNumber = "";
            // The first bag of an empty table is "B1".
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                bagNumber = "B" + 1;
            }
            else
            {
                // Collects the distinct non-empty bag numbers already in the table.
                List<string> weight = DataTable.AsEnumerable().Where(i => i["PACKAGE_NO"] != null && i["PACKAGE_NO"].ToString() != "")
                .Select(i => i["PACKAGE_NO"].ToString()).Distinct().ToList();
                if (weight == null || weight.Count == 0)
                {
                    bagNumber = "B" + 1;
                }
                else
                {
                    List<int> weightNos = new List<int>();
                    foreach (string str in weight)
                    {
                        // Each bag number must become an integer once "B" is removed; anything
                        // else throws FormatException, which ConfirmationSave reports.
                        weightNos.Add(Convert.ToInt32(str.Replace("B", "")));
                    }

                    // Sorted descending so the first item is the highest, and the new bag is one
                    // more: with B1 and B3 present the result is B4, and the gap at B2 is not
                    // reused.
                    weightNos.Sort((s1, s2) => s2.CompareTo(s1));
                    int num = weightNos[0];
                    num++;
                    bagNumber = "B" + num;
                }
            }
            return bagNumber;
        }



        /// <summary>
        /// Replaces DataTable with a new empty table, so any existing rows are dropped. IsSelected
        /// comes first and the other columns match those read and written elsewhere here.
        /// </summary>
        private void InitDataTable()
        {
            DataTable = new DataTable();
            DataTable.Columns.AddRange(new DataColumn[]{
                DataColumnUtils.IsSelectedDefaultFalse,
                DataColumnUtils.Create("ID", null),//数据ID
                DataColumnUtils.Create("WAYBILL_NUM", ""),
                  DataColumnUtils.Create("REFER_NUM", ""),
                  DataColumnUtils.Create("TRACKING_NUM", ""),
                DataColumnUtils.Create("CLIENT_ID", null),//客户ID
                DataColumnUtils.Create("ORDER_ID", null),//订单ID
                DataColumnUtils.Create("PACKAGE_NO", ""),//包裹号
                DataColumnUtils.Create("BOXES", ""),//箱号组
                DataColumnUtils.Create("WEIGHT", null),//重量
                DataColumnUtils.Create("LENGTH", null),//长
                DataColumnUtils.Create("WIDTH", null),//宽
                DataColumnUtils.Create("HEIGHT", null),//高
                DataColumnUtils.Create("MEMO", ""),//备注
            });
        }



        /// <summary>
        /// 将已经选择的箱添加数据集合
        /// </summary>
        /// <param name="orderId">订单Id</param>
        /// <param name="packageNo">袋号</param>
        /// <param name="boxNum">箱号</param>
        private void UpdateBxoNums(long? orderId,
            string packageNo, string boxNum)
        {
            // When no rows exist, a fresh table gets a single row for this bag and box.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                InitDataTable();
                AddDataTable(null,
                    ClientId, OrderNum, orderId,
                    packageNo, boxNum,
                    null, null, null, null, "");
                return;
            }
            // Otherwise the box is appended to BOXES of each row with this bag number, e.g. "1,2"
            // becomes "1,2,5". If no row has the bag number, nothing is added. packageNo must not
            // be null because Equals is called on it.
            foreach (DataRow dr in DataTable.Rows)
            {
                string packNum = Converter.Convert<string>(dr["PACKAGE_NO"]);
                if (packageNo.Equals(packNum))
                {
                    string boxs = Converter.Convert<string>(dr["BOXES"]);
                    if (String.IsNullOrEmpty(boxs))
                    {
                        dr["BOXES"] = boxNum;
                    }
                    else
                    {
                        dr["BOXES"] = boxs + "," + boxNum;
                    }
                }
            }
        }


        /// <summary>
        /// 向DataTable数据集添加数据
        /// </summary>
        /// <param name="id">用于更新数据的Id： 可空</param>
        /// <param name="clientId">客户Id</param>
        /// <param name="waybillNum">运单号</param>
        /// <param name="orderId">订单Id</param>
        /// <param name="packageNum">包裹号</param>
        /// <param name="boxNum">箱号（可为空）</param>
        /// <param name="weight">重量（可为空）</param>
        /// <param name="length">长(可为空)</param>
        /// <param name="width">宽(可为空)</param>
        /// <param name="height">高(可为空)</param>
        /// <param name="memo">备注(可为空)</param>
        private void AddDataTable(long? id, int? clientId, string waybillNum, long? orderId, string packageNum, string boxNum, decimal? weight, decimal? length, decimal? width, decimal? height, string memo)
        {
            // IsSelected is not assigned, so the new row takes that column's default.
            DataRow dataRow = DataTable.NewRow();
            dataRow["ORDER_ID"] = orderId;
            dataRow["PACKAGE_NO"] = packageNum;
            dataRow["BOXES"] = boxNum;
            dataRow["WEIGHT"] = weight;
            dataRow["LENGTH"] = length;
            dataRow["WIDTH"] = width;
            dataRow["HEIGHT"] = height;
            dataRow["MEMO"] = memo;
            dataRow["ID"] = id;
            dataRow["CLIENT_ID"] = clientId;
            dataRow["WAYBILL_NUM"] = waybillNum;
            DataTable.Rows.Add(dataRow);
        }







        /// <summary>
        /// 保存装箱信息
        /// </summary>
        private void ConfirmationSave()
        {
            try
            {
                // With no box list loaded, there is nothing to bag.
                if (BoxNumsList == null)
                {
                    TipAndSpeech(OrderNum,
                        Language.Get("Lang.Speech.Bagging.BaggingFail.BoxIsNull"),
                      false);
                    return;
                }
                // The number is computed before the new row is added, so it is one more than the
                // highest existing bag.
                string bagNumber = GeneratingBagNumber(OrderNum);
                string boxs = "";
                // Selected boxes are joined with a leading comma, e.g. boxes 3 and 5 give ",3,5",
                // which the Substring below turns into "3,5".
                foreach (BoxNumber boxNumber in BoxNumsList)
                {
                    if (boxNumber.IsSelected)
                    {
                        boxs += ("," + boxNumber.BoxNo);
                    }
                }
                // Iterating backwards keeps indexes valid while removing the bagged boxes from the
                // free list.
                for (int i = BoxNumsList.Count - 1; i >= 0; i--)
                {
                    if (BoxNumsList[i].IsSelected)
                    {
                        BoxNumsList.RemoveAt(i);

                    }
                }
                // No selected box means no bag is created.
                if (String.IsNullOrEmpty(boxs))
                {
                    TipAndSpeech(OrderNum,
                        SpeechSettingModel.Bagging.BaggingFail,
                        false);
                    return;
                }
                else
                {
                    boxs = boxs.Substring(1);
                    // The table may have been cleared by a failed scan or a change of order, so it
                    // is rebuilt before adding the row.
                    if (DataTable == null)
                    {
                        InitDataTable();
                    }
                    AddDataTable(null,
                        ClientId,
                        OrderNum,
                        OrderId,
                        bagNumber, boxs,
                        null, null, null, null, "");
                    TipAndSpeech(OrderNum,
                        SpeechSettingModel.Bagging.BaggingSuccess,
                        true);
                    // Automatic printing selects the new bag's rows, prints every selected row,
                    // then unselects only the new bag. Rows selected earlier stay selected and are
                    // printed as well.
                    if (IsPrintLabel)
                    {


                        foreach (DataRow r in DataTable.Rows)
                        {
                            // Compares the stored PACKAGE_NO value with the new bag number.
                            if (r["PACKAGE_NO"].Equals(bagNumber))
                            {
                                r["IsSelected"] = true;
                            }
                        }

                        // false keeps the PDF from opening; an empty path means generating it
                        // failed and nothing is printed.
                        string path = PrintLabel2(false);
                        if (!String.IsNullOrWhiteSpace(path))
                        {
                            // Sends the file to the configured printer before success is
                            // announced.
                            AutoPrint(path);
                            TipAndSpeech("",
                                SpeechSettingModel.Bagging.PrintSuccess,
                                true);
                        }

                        foreach (DataRow r in DataTable.Rows)
                        {
                            if (r["PACKAGE_NO"].Equals(bagNumber))
                            {
                                r["IsSelected"] = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TipAndSpeech(OrderNum,
                    SpeechSettingModel.Exception, ex.Message,
                    false);
            }
        }

        /// <summary>
        /// 打印pdf
        /// </summary>
        /// <param name="path"></param>
        private void AutoPrint(string path)
        {
            //加载文件到实例化的Spire.PDF
            PdfDocument print = new PdfDocument();
            // Spire.Pdf loads the label PDF written by PrintLabel2.
            print.LoadFromFile(path);
            // Uses the printer chosen in settings; if none is set the method returns and nothing
            // is printed.
            print.PrinterName = PrinterSetting.PrinterName;
            if (String.IsNullOrWhiteSpace(print.PrinterName))
            {
                //没有设置打印机
                return;
            }
            PrintDocument p = new PrintDocument();
            foreach (PaperSize paperSize in p.PrinterSettings.PaperSizes)
            {

                if (paperSize.PaperName.Equals(PrinterSetting.PageSize))
                {
                    break;
                }
            }
            // Prints through Spire's PrintDocument on the printer named above.
            print.PrintDocument.Print();
        }


        /// <summary>
        /// 取消装袋
        /// </summary>
        private void CancelBag()
        {
            try
            {
                // Nothing to cancel without rows.
                if (DataTable == null || DataTable.Rows.Count == 0)
                {
                    return;
                }
                List<DataRow> filters = new List<DataRow>();

                foreach (DataRow drinfo in DataTable.Rows)
                {
                    // Rows whose IsSelected value equals the string "True" are collected for
                    // removal.
                    if (drinfo["IsSelected"].Equals("True"))
                    {
                        filters.Add(drinfo);
                        String boxs = drinfo["BOXES"] == null ? "" : drinfo["BOXES"].ToString();
                        if (!String.IsNullOrEmpty(boxs))
                        {
                            // Every box of a cancelled bag goes back to the free list unselected,
                            // so it can be scanned and bagged again; BoxNumsList must be loaded.
                            foreach (String str in boxs.Split(new char[] { ',' }))
                            {
                                if (!String.IsNullOrEmpty(str))
                                {
                                    BoxNumber boxNumber = new Primary.Models.BoxNumber()
                                    {
                                        BoxNo = str,
                                        IsSelected = false
                                    };
                                    BoxNumsList.Add(boxNumber);
                                }
                            }
                        }
                    }
                }
                // Rows are removed after the loop because changing Rows while enumerating it
                // throws.
                foreach (DataRow info in filters)
                {
                    DataTable.Rows.Remove(info);
                }
                TipAndSpeech("",
                    SpeechSettingModel.Bagging.CancelBaggingFail,
                    false);
            }
            catch (Exception ex)
            {
                TipAndSpeech("",
                    SpeechSettingModel.Exception, ex.Message,
                    false);
            }
        }


        /// <summary>
        /// 根据订单Id查询所有的箱子，并将其添加到装载箱子的集合
        /// </summary>
        /// <param name="orderId">订单Id</param>
        /// <returns></returns>
        private bool QueryAllBoxNumByOrder(long? orderId)
        {
            try
            {
                // Fetches the order's distinct box numbers whose status is above 1, ordered by the
                // number padded to four digits (7 becomes 0007), so "2" sorts before "10".
                string sql = $@"
                                    select
                                    distinct
                                    pl.packing_no
                                    from t_packing_list pl
                                    left join t_cargo c on c.packing_list_id = pl.id
                                    where pl.order_id ={orderId} and pl.status >1 order by to_char(pl.packing_no,'FM0000')";
                // Each result is one box number as a string.
                var packings = DataRequest.QueryList<string>(sql);
                if (packings != null && packings.Count > 0)
                {
                    // Both lists are rebuilt from scratch, so scan marks for the previous load are
                    // lost.
                    BoxNumsList = new ObservableCollection<BoxNumber>();
                    AllBoxNumList = new List<string>();
                    foreach (string boxNum in packings)
                    {
                        BoxNumber boxNumber = new Primary.Models.BoxNumber()
                        {
                            BoxNo = boxNum
                        };
                        BoxNumsList.Add(boxNumber);
                        AllBoxNumList.Add(boxNum);
                    }
                    // The order's entry in Dic is replaced with the new list; a null orderId
                    // throws here and is reported by the catch.
                    if (Dic.ContainsKey(orderId.Value))
                    {
                        Dic[orderId.Value] = null;
                    }
                    Dic[orderId.Value] = BoxNumsList;
                    return true;
                }
                // An order without qualifying boxes returns false and leaves both lists as they
                // were.
                return false;
            }
            catch (Exception)
            {
                TipAndSpeech(orderId + "",
                       SpeechSettingModel.Exception,
                       false);
                return false;
            }
        }



        /// <summary>
        /// 判断箱子存不存在
        /// </summary>
        /// <param name="boxNum"></param>
        /// <returns></returns>
        private bool BoolBoxNumIsTrue(string boxNum)
        {
            // An empty or unloaded list counts as "not found", which makes ScanBox load the
            // order's boxes.
            if (AllBoxNumList == null || AllBoxNumList.Count == 0)
            {
                return false;
            }
            foreach (string str in AllBoxNumList)
            {
                if (boxNum.Equals(str))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 判断箱子是否通过扫描
        /// </summary>
        /// <param name="boxNum">箱号</param>
        /// <returns></returns>
        private bool BoolBoxNumIsTrueScan(string boxNum)
        {
            // A free box is marked as scanned as a side effect; scanning the same box again
            // returns false.
            if (BoxNumsList != null && BoxNumsList.Count > 0)
            {
                for (int i = 0; i < BoxNumsList.Count; i++)
                {
                    var box = BoxNumsList[i];
                    if (boxNum.Equals(box.BoxNo) && (box.IsSelected))
                    {
                        return false;
                    }
                    else if (boxNum.Equals(box.BoxNo) && (!box.IsSelected))
                    {
                        box.IsSelected = true;
                        return true;
                    }
                }
            }
            // A box missing from the free list is accepted only if no bag row holds it. For
            // example, box 2 with BOXES "1,2" is rejected, and an unknown box in no bag is
            // accepted.
            if (!BoxNumIsScaned(boxNum))
            {
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// 根据订单Id查询已经扫描的箱
        /// </summary>
        /// <param name="orderId">订单Id</param>

        private void QueryIsScanBoxNum(long? orderId)
        {
            try
            {
                // Loads the order's saved packages with their order numbers. The result replaces
                // DataTable, so unsaved bag rows in memory are discarded.
                string sql = $@"
                                    select
                                     p.id,
                                     o.client_id,
                                     o.waybill_num,
                                     o.TRACKING_NUM,
                                     o.REFER_NUM,
                                     p.order_id,
                                     p.boxes,
                                     p.package_no,
                                     p.weight,
                                     p.length,
                                     p.width,
                                     p.height,
                                     p.memo
                                    from t_package p
                                    left join t_order o on o.id = p.order_id
                                    where p.order_id ='{orderId}'
                                   
                                    ";
                // The new table gets an IsSelected column alongside the queried columns.
                DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception)
            {
                TipAndSpeech(orderId + "", SpeechSettingModel.Exception,
                    false);
            }
        }







        /// <summary>
        /// 保存
        /// </summary>
        private void Save()
        {
            try
            {
                // Disabled first; the finally block turns it back on after every early return.
                SaveBtnIsEnabled = false;
                // Saving without bag rows is refused.
                if (DataTable == null || DataTable.Rows.Count == 0)
                {
                    TipAndSpeech("", Language.Get("Lang.Msg.packageMsg6"),
                               Language.Get("Lang.Msg.packageMsg6"), false);
                    return;
                }
                // Every row needs a positive weight; the first row with a missing, zero or
                // negative weight stops the whole save.
                foreach (DataRow dr in DataTable.Rows)
                {
                    decimal? weight = Converter.Convert<decimal?>(dr["WEIGHT"] == null ? 0 : dr["WEIGHT"]);
                    if (weight != null && weight > 0)
                    {
                        continue;
                    }
                    TipAndSpeech("", Language.Get("Lang.Msg.packageMsg10"),
                      Language.Get("Lang.Msg.packageMsg10"), false);
                    return;
                }
                // AssData sends every row of the table, not only the selected ones.
                string json = AssData();
                // Posts all bags of the order with a 300-second timeout.
                var result = DataRequest.Post<int?>("/package/add", json, 300*1000);
                if (result.Status == "success")
                {
                    TipAndSpeech("",
                        SpeechSettingModel.Bagging.SaveSuccess,
                        true);
                    // Tracking is added only after a successful save.
                    AddTrack();

                    // After saving, the operator can push the order at once.
                    if (MessageBox.Show(Language.Get("Lang.PleasePushSata"), Language.Get("Lang.Title.Hint"),
                        MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        PushData();
                    }
                }
                else
                {
                    TipAndSpeech("",
                        SpeechSettingModel.Bagging.SaveFail,
                        false);
                }
            }
            catch (Exception)
            {
                TipAndSpeech("",
                    SpeechSettingModel.Exception,
                    false);
            }
            finally
            {
                // Runs after both success and failure, so the button is never left disabled.
                SaveBtnIsEnabled = true;
            }
        }

        /// <summary>
        /// 保存后添加跟踪  获取跟踪数据
        /// </summary>
        private void AddTrack()
        {
            // Tracking needs configuration cached by DataCache; without it nothing is recorded.
            List<OrderAutoTrack> orderAutoTracks = DataCache.OrderAutoTrack;

            if (orderAutoTracks == null)
            {
                return;
            }
            // Only the entry with action "BAGGING" is used.
            OrderAutoTrack orderAutoTrack = orderAutoTracks.Find(o => "BAGGING".Equals(o.Action));
            if (orderAutoTrack == null)
            {
                return;
            }
            // A null or false AutoAdd means tracking is not added automatically.
            if (orderAutoTrack.AutoAdd == null || !((bool)orderAutoTrack.AutoAdd))
            {
                return;
            }
            // The tracking title and details come from the cached entry and the order from
            // OrderId.
            string data = JsonConvert.SerializeObject(new
            {
                orderId = OrderId,
                title = orderAutoTrack.TrackingAlias,
                details = orderAutoTrack.TrackingName,
                type = 12
            });
            // The reply is not checked, so a failed tracking call does not change the save result.
            DataRequest.Post<int?>("/tracking/add", data, 300 * 1000);

        }

        /// <summary>
        /// 装袋一键重扫装袋
        /// </summary>
        private void BaggingQuick()
        {
        }

        /// <summary>
        /// 推送数据
        /// </summary>
        private void PushData()
        {
            try
            {
                PushBtnIsEnabled = false;
                // Pushing requires a current order.
                if (OrderId == null)
                {
                    TipAndSpeech("",
                         SpeechSettingModel.Bagging.ForwardFail,
                         false);
                    return;
                }
                // The order id is sent as a one-element JSON array.
                string data = JsonConvert.SerializeObject(new List<long?>() { OrderId });
                Result<int?> result = DataRequest.Post<int?>("/package/pushPackageDataToServer", data, 300 * 1000);
                if (result.Status == "success")
                {
                    TipAndSpeech("",
                        SpeechSettingModel.Bagging.ForwardSuccess,
                        true);
                }
                else
                {
                    TipAndSpeech("",
                       SpeechSettingModel.Bagging.ForwardFail,
                       false);
                    // On failure the server's message is also shown in a message box.
                    MessageBox.Show(result.Message);
                }
            }
            catch (Exception ex)
            {
                TipAndSpeech("",
                    SpeechSettingModel.Exception, ex.Message,
                    false);
            }
            finally
            {
                // Re-enabled whatever the outcome.
                PushBtnIsEnabled = true;
            }
        }
        /// <summary>
        /// 组装数据
        /// </summary>
        /// <returns></returns>
        private string AssData()
        {
            // DataTable must be non-null; Save checks this before calling. Each row becomes one
            // object whose orderId is taken from OrderId, not from the row's ORDER_ID.
            List<Object> packages = new List<Object>();
            foreach (DataRow dr in DataTable.Rows)
            {
                var package = new
                {
                    orderId = OrderId,
                    packageNo = Converter.Convert<string>(dr["PACKAGE_NO"] == null ? "" : dr["PACKAGE_NO"]),
                    boxes = Converter.Convert<string>(dr["BOXES"] == null ? "" : dr["BOXES"]),
                    weight = Converter.Convert<decimal?>(dr["WEIGHT"] == null ? 0 : dr["WEIGHT"]),
                    length = Converter.Convert<decimal?>(dr["LENGTH"] == null ? 0 : dr["LENGTH"]),
                    width = Converter.Convert<decimal?>(dr["WIDTH"] == null ? 0 : dr["WIDTH"]),
                    height = Converter.Convert<decimal?>(dr["HEIGHT"] == null ? 0 : dr["HEIGHT"]),
                    memo = Converter.Convert<string>(dr["MEMO"] == null ? "" : dr["MEMO"]),
                };
                packages.Add(package);
            }
            // Serialized as a JSON array of package objects.
            return JsonConvert.SerializeObject(packages);
        }




        /// <summary>
        /// Excel导入
        /// </summary>         
        private void Import()
        {
            // The file filter text comes from the language resources.
            var openFileDialog = new OpenFileDialog { Filter = Language.Get("Lang.characters.3") };
            if (openFileDialog.ShowDialog() == true)
            {
                // Maps the localized column headers of the sheet to the internal names read below,
                // so the sheet's header row must use the current language's labels.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add(Language.Get("Lang.WaybillNumber"), "waybillNum");
                dic.Add(Language.Get("Lang.BagNumber"), "BagNumber");
                dic.Add(Language.Get("Lang.BoxNum"), "BoxNum");
                dic.Add(Language.Get("Lang.Weight2"), "Weight");
                dic.Add(Language.Get("Lang.Length"), "Length");
                dic.Add(Language.Get("Lang.Width"), "Width");
                dic.Add(Language.Get("Lang.Height"), "Height");
                dic.Add(Language.Get("Lang.Memo"), "Memo");
                try
                {
                    // A sheet that cannot be read throws into the catch below.
                    DataTable dt = ExcelHelper.ExcelToTable(openFileDialog.FileName, dic);
                    // Existing bag rows are discarded; the import fully replaces the table.
                    InitDataTable();
                    String waybillNum = "";

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        DataRow dataRow = DataTable.NewRow();
                        // Only the first row's waybill resolves the order; the waybill column of
                        // later rows is not read.
                        if (i == 0)
                        {
                            waybillNum = Converter.Convert<string>(dr["waybillNum"]);
                            string orderIdSql = $@"
                                            SELECT
                                                T.ID AS ORDER_ID
                                                FROM T_ORDER T
                                                WHERE T.WAYBILL_NUM = '{waybillNum.Trim().ToUpper().Replace("'", "''")}'";
                            // The waybill is trimmed, upper-cased and quote-escaped before the
                            // lookup.
                            var dictionary = DataRequest.QueryDictionary(orderIdSql);
                            if (dictionary == null || dictionary.Count == 0)
                            {
                                // An unknown waybill ends the import with only the freshly emptied
                                // table.
                                TipAndSpeech(waybillNum,
                                    Language.Get("Lang.Validate.NoExist"),
                                    Language.Get("Lang.Validate.NoExist"),
                                    false);
                                return;
                            }

                            if (dictionary != null && dictionary.Count > 0)
                            {
                                OrderId = Converter.Convert<long?>(dictionary["ORDER_ID"]);
                                // ORDER_ID is written only into the first imported row.
                                dataRow["ORDER_ID"] = OrderId;
                                // The order's box list must load so UpdateBoxslist can drop the
                                // imported boxes afterwards.
                                if (!QueryAllBoxNumByOrder(OrderId))
                                {
                                    TipAndSpeech("",
                                        Language.Get("Lang.NotCheck"),
                                      false);
                                    return;
                                }
                            }

                        }

                        // Missing cells become "" or 0 before checking.
                        string boxNum = Converter.Convert<string>(dr["BoxNum"] == null ? "" : dr["BoxNum"]);
                        string bagNumber = Converter.Convert<string>(dr["BagNumber"] == null ? "" : dr["BagNumber"]);
                        decimal? weight = Converter.Convert<decimal?>(dr["Weight"] == null ? 0 : dr["Weight"]);
                        decimal? length = Converter.Convert<decimal?>(dr["Length"] == null ? 0 : dr["Length"]);
                        decimal? width = Converter.Convert<decimal?>(dr["Width"] == null ? 0 : dr["Width"]);
                        decimal? height = Converter.Convert<decimal?>(dr["Height"] == null ? 0 : dr["Height"]);
                        string memo = Converter.Convert<string>(dr["Memo"] == null ? "" : dr["Memo"]);
                        // Checks the first row's waybill, so an empty waybill on row one stops the
                        // import.
                        if (String.IsNullOrEmpty(waybillNum))
                        {
                            TipAndSpeech("",
                                Language.Get("Lang.Validate.Required", "Lang.waybillNum"),
                                false);
                            return;
                        }
                        // Each row needs a box number; a failing row ends the import, and rows
                        // added before it stay in the table.
                        if (String.IsNullOrEmpty(boxNum))
                        {
                            TipAndSpeech("",
                                Language.Get("Lang.Validate.Required", "Lang.BoxNum"),
                                false);
                            return;
                        }

                        if (weight != null)
                        {
                            // The decimal's text must match REGEX_NUM and not be negative, e.g.
                            // 12.5 passes and -3 fails.
                            if (!REGEX_NUM.IsMatch(weight + "") || weight < 0)
                            {
                                TipAndSpeech((weight + ""),
                                 Language.Get("Lang.Validate.InvalidFormat", "Lang.Weight"),
                                 false);
                                return;
                            }
                        }
                        if (length != null)
                        {
                            if (!REGEX_NUM.IsMatch(length + "") || length < 0)
                            {
                                TipAndSpeech((length + ""),
                                    Language.Get("Lang.Validate.InvalidFormat", "Lang.Length"),
                                    false);
                                return;
                            }
                        }
                        if (width != null)
                        {
                            if (!REGEX_NUM.IsMatch(width + "") || width < 0)
                            {
                                TipAndSpeech((width + ""),
                                    Language.Get("Lang.Validate.InvalidFormat", "Lang.Width"),
                                    false);
                                return;
                            }
                        }
                        if (height != null)
                        {
                            if (!REGEX_NUM.IsMatch(height + "") || height < 0)
                            {
                                TipAndSpeech((height + ""),
                                    Language.Get("Lang.Validate.InvalidFormat", "Lang.Height"),
                                    false);
                                return;
                            }
                        }
                        // Imported rows start unselected.
                        dataRow["IsSelected"] = false;
                        dataRow["BOXES"] = (boxNum == null ? "" : boxNum);
                        dataRow["WEIGHT"] = (weight == null ? 0 : weight);
                        dataRow["LENGTH"] = (length == null ? 0 : length);
                        dataRow["WIDTH"] = (width == null ? 0 : width);
                        dataRow["HEIGHT"] = (height == null ? 0 : height);
                        dataRow["MEMO"] = (memo == null ? "" : memo);
                        // A row without a bag number gets "B" plus its one-based row position,
                        // e.g. the third row becomes "B3".
                        if (String.IsNullOrEmpty(bagNumber))
                        {
                            dataRow["PACKAGE_NO"] = "B" + (i + 1);

                        }
                        else
                        {
                            dataRow["PACKAGE_NO"] = bagNumber;

                        }
                        DataTable.Rows.Add(dataRow);

                    }
                    // Boxes named in the imported rows are dropped from the free list, as after a
                    // scan.
                    UpdateBoxslist();


                }
                catch (Exception ex)
                {
                    TipAndSpeech("",
                        SpeechSettingModel.Exception, ex.Message,
                        false);
                }
            }
        }

        /// <summary>
        /// 下载模板
        /// </summary>
        public void DownloadTemplate()
        {
            try
            {
                // The suggested file name matches the template's localized name.
                var saveFileDialog = new System.Windows.Forms.SaveFileDialog { Filter = Language.Get("Lang.characters.3"), RestoreDirectory = true, FileName = Language.Get("Lang.Template.2") };
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The target is deleted first because File.Copy without overwrite throws when
                    // the target exists.
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        File.Delete(saveFileDialog.FileName);
                    }
                    // Copies the template shipped in the application's base directory.
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + String.Format("\\{0}", Language.Get("Lang.Template.2")), saveFileDialog.FileName);
                    // The user may open the copied file immediately.
                    if (MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Process.Start(saveFileDialog.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                TipAndSpeech("",
                    SpeechSettingModel.Exception, ex.Message,
                    false);
            }
        }




        /// <summary>
        /// 导出
        /// </summary>
        private void ExportData()
        {
            // Export needs a current order.
            if (OrderId == null)
            {
                return;
            }
            try
            {
                // Exports the packages saved on the server, not the unsaved rows in memory.
                string sql = $@"
                                    select
                                     p.id,
                                     o.client_id,
                                     o.waybill_num,
                                     p.order_id,
                                     p.boxes,
                                     p.package_no,
                                     p.weight,
                                     p.length,
                                     p.width,
                                     p.height,
                                     p.memo
                                    from t_package p
                                    left join t_order o on o.id = p.order_id
                                    where p.order_id ='{OrderId}'
                                    ";
                DataTable dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                List<ExcelGridTextColumn> addss = new List<ExcelGridTextColumn>();
                // A result without columns is treated as no data and only a message is shown.
                if (dt == null || dt.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                // MEMO and the ids are queried but not exported; only these seven columns go into
                // the sheet.
                addss.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                addss.Add(new ExcelGridTextColumn(Language.Get("Lang.BagNumber"), "PACKAGE_NO"));
                addss.Add(new ExcelGridTextColumn(Language.Get("Lang.BoxNum"), "BOXES"));
                addss.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight2"), "WEIGHT"));
                addss.Add(new ExcelGridTextColumn(Language.Get("Lang.Length"), "LENGTH"));
                addss.Add(new ExcelGridTextColumn(Language.Get("Lang.Width"), "WIDTH"));
                addss.Add(new ExcelGridTextColumn(Language.Get("Lang.Height"), "HEIGHT"));
                ExportWindow window = new ExportWindow();
                (window.DataContext as ExportViewModel).DataSouce = dt;
                (window.DataContext as ExportViewModel).Columns = addss;
                (window.DataContext as ExportViewModel).Name = WaybillNumber + Language.Get("Lang.PackageInf");
                // Opened without blocking, unlike the weight dialog.
                window.Show();
            }
            catch (Exception)
            {
            }
        }




    }
}
