/*
 * Drives a scanning screen that builds a list of waybills for one master waybill, optionally
 * grouped under a scanned bag number, and keeps running package and overall totals of pieces and
 * weight. Query is the main path: it checks the inputs, in package mode first tries to read the
 * scanned text as a bag, then looks the number up in t_order, posts it to /mainwaybill/addItem and
 * adds a row to the DataTable in Data according to the status code the server returns. Import runs
 * the same lookup and post for every number in an Excel sheet on a BackgroundWorker, filling a
 * copy of Data that replaces it when the worker finishes. Delete, Save and Export act on that list
 * or on the master waybill. After Query, Delete and Import the same six totals are recomputed from
 * Data.
 */
using Controls;
using Controls.ViewModels;
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.OM;
using Primary.Views.WIN;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels.OM
{
    /// <summary>
    /// Holds the screen state as change-notifying properties for WPF binding. The DataTable in Data
    /// is the only store of scanned rows, and PackageNum, SavePackageNum, WeightLimit and the
    /// totals are either derived from it or checked against it. Id and MwbNum are only reset here,
    /// by Clear, so their values reach this class through the binding before Query, Save or Export
    /// will do any work.
    /// </summary>
    public class OrderCheckOutAddItemViewModel : NotificationObject
    {
        #region 属性变更

        /// <summary>
        /// 属性变更
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// 属性变更
        /// </summary>
        private bool _playVoice;
        /// <summary>
        /// 属性变更
        /// </summary>
        private DataTable _data;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _scanNumberText = Language.Get("Lang.WaybillNumber");

        /// <summary>
        /// 属性变更
        /// </summary>
        private DataRowView _row;

        /// <summary>
        /// 属性变更
        /// </summary>
        private bool _isChecked = true;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _visi;

        /// <summary>
        /// 属性变更
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// 属性变更
        /// </summary>
        private Nullable<int> _selectedIndex;

        /// <summary>
        /// 属性变更
        /// </summary>
        private Nullable<int> _id;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _waybillNum;

        /// <summary>
        /// 属性变更
        /// </summary>
        private Nullable<decimal> _weight;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _memo;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _message;

        /// <summary>
        /// 属性变更
        /// </summary>
        private Nullable<bool> _isSuccess;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _mwbNum;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _savePackageNum;

        /// <summary>
        /// 属性变更
        /// </summary>
        private string _packageNum;

        /// <summary>
        /// 属性变更
        /// </summary>
        private decimal _weightLimit;

        /// <summary>
        /// 属性变更
        /// </summary>
        private decimal _packageWeight;

        /// <summary>
        /// 属性变更
        /// </summary>
        private int _packagePieces;

        /// <summary>
        /// 属性变更
        /// </summary>
        private int _packageWaybillNum;

        /// <summary>
        /// 属性变更
        /// </summary>
        private decimal _totalWeight;

        /// <summary>
        /// 属性变更
        /// </summary>
        private int _totalPieces;

        /// <summary>
        /// 属性变更
        /// </summary>
        private int _totalWaybillNum;

        /// <summary>
        /// 属性变更
        /// </summary>
        private bool _isPackageFocus;

        /// <summary>
        /// 属性变更
        /// </summary>
        private bool _isWaybillnumberFocus;
        #region IsLoading load

        /// <summary>
        /// IsLoading 是否正在加载
        /// </summary>
        public bool IsLoading
        {
            get
            {

                return _isLoading;
            }
            // Import sets this to true inside the background worker and back to false in the
            // completion handler, so it covers the whole Excel import, including the time the
            // report window stays open.
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        #endregion
        /// <summary>
        /// PlayVoice 是否播放语音
        /// </summary>
        public bool PlayVoice
        {
            get
            {
                return _playVoice;
            }
            set
            {
                _playVoice = value;
                this.RaisePropertyChanged("PlayVoice");
            }
        }

        /// <summary>
        /// Data 提供数据的数据表
        /// </summary>
        public DataTable Data
        {
            get
            {
                return _data;
            }
            // Assigning a new table is what raises the Data notification. Query and Import rely on
            // this by reassigning DefaultView.ToTable() after adding rows, while Delete and Clear
            // change the existing table in place and raise no Data notification.
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// ScanNumberText 扫描号码提示文本
        /// </summary>
        public string ScanNumberText
        {
            get
            {
                return _scanNumberText;
            }
            set
            {
                _scanNumberText = value;
                this.RaisePropertyChanged("ScanNumberText");
            }
        }

        /// <summary>
        /// Row 选中的行
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            // Delete only checks that this is non-null; which rows it removes is decided by each
            // row's IsSelected column, not by this row.
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// IsChecked 是否按包扫描
        /// </summary>
        public bool IsChecked
        {
            // Reading the flag also updates Visi, so Visi holds "Collapsed" when package scanning
            // is off and "Visible" when it is on. Visi is refreshed only when something reads
            // IsChecked, such as the binding after the setter's notification, or Query and Import.
            get
            {
                if (!_isChecked)
                {
                    this.Visi = "Collapsed";
                }
                else
                {
                    this.Visi = "Visible";
                }
                return _isChecked;
            }
            // True means package mode: Query tries to treat each scan as a bag number before
            // looking it up as a waybill, and Import demands a current PackageNum. The field
            // starts as true and Clear sets it back to true.
            set
            {
                _isChecked = value;
                this.RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Visi 可视性
        /// </summary>
        public string Visi
        {
            get
            {
                return _visi;
            }
            set
            {
                _visi = value;
                this.RaisePropertyChanged("Visi");
            }
        }

        /// <summary>
        /// IsEnabled 是否禁用区域
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// SelectedIndex 选择的下标
        /// </summary>
        public Nullable<int> SelectedIndex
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

        /// <summary>
        /// Id 批量添加主运单明细Id
        /// </summary>
        public Nullable<int> Id
        {
            get
            {
                return _id;
            }
            // Sent as Id in every addItem and addBatchItem payload; Clear resets it to null.
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// WaybillNumber 批量添加主运单明细运单号
        /// </summary>
        public string WaybillNum
        {
            get
            {
                return _waybillNum;
            }
            // Holds the text of the current scan. Query sets it to an empty string after handling
            // a scan on most of its paths, so the next scan starts from an empty box.
            set
            {
                _waybillNum = value;
                this.RaisePropertyChanged("WaybillNum");
            }
        }

        /// <summary>
        /// Weight 批量添加主运单明细总体积重量
        /// </summary>
        public Nullable<decimal> Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                _weight = value;
                this.RaisePropertyChanged("Weight");
            }
        }

        /// <summary>
        /// Memo 批量添加主运单明细备注
        /// </summary>
        public string Memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Message 批量添加主运单错误信息
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            // Shown as the result text, and on many paths also passed to Speech.SpeakAsync, so its
            // value is both displayed and spoken.
            set
            {
                _message = value;
                this.RaisePropertyChanged("Message");
            }
        }

        /// <summary>
        /// Successful 批量添加主运单成功
        /// </summary>
        public Nullable<bool> IsSuccess
        {
            get
            {
                return _isSuccess;
            }
            // Starts as null and is set to true or false by the outcome of each Query or Save.
            set
            {
                _isSuccess = value;
                this.RaisePropertyChanged("IsSuccess");
            }
        }
        /// <summary>
        /// MwbNum 主运单号
        /// </summary>
        public string MwbNum
        {
            get
            {
                return _mwbNum;
            }
            // Query, Save and Export refuse to proceed while this is empty; Import needs it only
            // when IsChecked is false.
            set
            {
                _mwbNum = value;
                this.RaisePropertyChanged("MwbNum");
            }
        }
        /// <summary>
        /// SavePackageNum 保存的扫描的包号
        /// </summary>
        public string SavePackageNum
        {
            get
            {
                return _savePackageNum;
            }
            // Remembers the last bag Query accepted. When a different bag is scanned, WeightLimit
            // is reset to 0 before this value is overwritten, and while it is blank Query in
            // package mode asks for a bag instead of accepting waybills.
            set
            {
                _savePackageNum = value;
                this.RaisePropertyChanged("SavePackageNum");
            }
        }
        /// <summary>
        /// PackageNum 包号
        /// </summary>
        public string PackageNum
        {
            get
            {
                return _packageNum;
            }
            // The bag new rows are stamped with and the bag the package totals are filtered by.
            // Query sets it to the accepted bag text, and it is sent in each addItem payload.
            set
            {
                _packageNum = value;
                this.RaisePropertyChanged("PackageNum");
            }
        }

        /// <summary>
        /// WeightLimit 重量限制
        /// </summary>
        public decimal WeightLimit
        {
            get
            {
                return _weightLimit;
            }
            // Zero means no limit: Query rejects a waybill as overweight only when this is
            // positive and lower than the package weight plus the new order's scale weight. Clear
            // resets it to 0, and so does scanning a bag other than SavePackageNum.
            set
            {
                _weightLimit = value;
                this.RaisePropertyChanged("WeightLimit");
            }
        }

        /// <summary>
        /// PackageWeight 包的重量
        /// </summary>
        public decimal PackageWeight
        {
            get
            {
                return _packageWeight;
            }
            // Sum of the Weight column over rows whose PackageNum equals the current PackageNum,
            // recomputed after Query, Delete and Import. Query adds the next order's scale weight
            // to it for the limit check.
            set
            {
                _packageWeight = value;
                this.RaisePropertyChanged("PackageWeight");
            }
        }
        /// <summary>
        /// PackagePieces 包的件数
        /// </summary>
        public int PackagePieces
        {
            get
            {
                return _packagePieces;
            }
            // Number of rows in the current package; each row counts as one, whatever its Pieces
            // value.
            set
            {
                _packagePieces = value;
                this.RaisePropertyChanged("PackagePieces");
            }
        }

        /// <summary>
        /// PackageWaybillNum 包的个数
        /// </summary>
        public int PackageWaybillNum
        {
            get
            {
                return _packageWaybillNum;
            }
            // Counts distinct (WaybillNum, PackageNum, Weight) combinations in the current
            // package, so repeated rows for the same waybill with equal weight count once.
            set
            {
                _packageWaybillNum = value;
                this.RaisePropertyChanged("PackageWaybillNum");
            }
        }

        /// <summary>
        /// TotalWeight 总重量
        /// </summary>
        public decimal TotalWeight
        {
            get
            {
                return _totalWeight;
            }
            // Sum of the Weight column over every row, across all packages.
            set
            {
                _totalWeight = value;
                this.RaisePropertyChanged("TotalWeight");
            }
        }

        /// <summary>
        /// TotlePieces 总件数
        /// </summary>
        public int TotalPieces
        {
            get
            {
                return _totalPieces;
            }
            // Number of rows in Data, across all packages.
            set
            {
                _totalPieces = value;
                this.RaisePropertyChanged("TotalPieces");
            }
        }

        /// <summary>
        /// TotalWaybillNum 总个数
        /// </summary>
        public int TotalWaybillNum
        {
            get
            {
                return _totalWaybillNum;
            }
            // Number of distinct (WaybillNum, PackageNum, Weight) combinations across all rows.
            // For rows A/B1/2.0, A/B1/2.0 and C/B1/1.5 this gives 2, while TotalPieces gives 3.
            set
            {
                _totalWaybillNum = value;
                this.RaisePropertyChanged("TotalWaybillNum");
            }
        }
        /// <summary>
        /// IsPackageFocus 是否获取焦点
        /// </summary>
        public bool IsPackageFocus
        {
            get
            {
                return _isPackageFocus;
            }
            // Import sets this to true when it refuses to start, to move focus to the bag entry.
            set
            {
                _isPackageFocus = value;
                this.RaisePropertyChanged("IsPackageFocus");
            }
        }
        /// <summary>
        /// IsWaybillnumberFocus 运单号是否获取焦点
        /// </summary>
        public bool IsWaybillnumberFocus
        {
            get
            {
                return _isWaybillnumberFocus;
            }
            // Query sets it to true after handling a looked-up number so focus returns to the
            // waybill box. Nothing here sets it back to false, and the setter raises a
            // notification on every assignment, even when the value is already true.
            set
            {
                _isWaybillnumberFocus = value;
                this.RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }

        /// <summary>
        /// VolumetricMethod
        /// </summary>
        public Nullable<int> VolumetricMethod { get; set; }

        /// <summary>
        /// VolumetricRate
        /// </summary>
        public Nullable<decimal> VolumetricRate { get; set; }
        #endregion
        #region 命令委托申明

        /// <summary>
        /// 命令委托申明
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// 命令委托申明
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }
        /// <summary>
        /// ClearCommand 清楚当前列表的数据
        /// </summary>
        public DelegateCommand ClearCommand { get; private set; }
        /// <summary>
        /// ScanWayBillNumberCommand 扫描输入运单号
        /// </summary>
        public DelegateCommand ScanWayBillNumberCommand { get; private set; }
        /// <summary>
        /// ExportCommand 批量添加运单号 Excel导出
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// ImportCommand 批量导入运单号
        /// </summary>
        public DelegateCommand ImportCommand { get; private set; }
        /// <summary>
        /// DownloadTemplateCommand 下载批量导入模板
        /// </summary>
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        /// <summary>
        /// SettingCommand 打开设置界面
        /// </summary>
        public DelegateCommand SettingCommand { get; private set; }
        /// <summary>
        /// No copy of the settings is kept. Each access calls SerializeUtils.Get again, so one
        /// Query can read the settings several times, and each read reflects whatever that call
        /// returns at that moment.
        /// </summary>
        private OrderInputPreSettingModel SettingValue
        {
            get
            {
                return SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }
        #endregion

        #region 功能函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public OrderCheckOutAddItemViewModel()
        {
            //设置变量
            this.Data = new DataTable();
            // The column set is fixed here, and every row built by Query and Import fills all of
            // these columns except TransferNum. MultiplePieces is 1 for a single-piece order, 2
            // for a multi-piece order, and 3 once a code 5 reply has marked every row of that
            // waybill. Package scanning is refused while any row still holds 2. Idx is the row
            // count plus one at insert time and is not renumbered after Delete.
            this.Data.Columns.Add("IsSelected", typeof(bool));
            this.Data.Columns.Add("MultiplePieces", typeof(int));
            this.Data.Columns.Add("Idx", typeof(int));
            this.Data.Columns.Add("ID", typeof(int));
            this.Data.Columns.Add("OperatingTime", typeof(DateTime));
            this.Data.Columns.Add("WaybillNum", typeof(string));
            this.Data.Columns.Add("TransferNum", typeof(string));
            this.Data.Columns.Add("PackageNum", typeof(string));
            this.Data.Columns.Add("Pieces", typeof(int));
            this.Data.Columns.Add("Weight", typeof(decimal));
            // No canExecute delegate is given, so every command stays enabled and each method does
            // its own input checks. All of them run on the UI thread, except Import, which hands
            // the per-row work to a BackgroundWorker.
            this.ScanWayBillNumberCommand = new DelegateCommand(this.Query);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.SaveCommand = new DelegateCommand(this.Save);
            this.ExportCommand = new DelegateCommand(this.Export);
            this.ImportCommand = new DelegateCommand(this.Import);
            this.DownloadTemplateCommand = new DelegateCommand(this.DownloadTemplate);
            this.ClearCommand = new DelegateCommand(this.Clear);
            this.SettingCommand = new DelegateCommand(this.Setting);
        }

        /// <summary>
        /// EscapeSql 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal built
            // with String.Format; for example AB'12 becomes AB''12. A null value is returned as
            // null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// VerifyTheData 校验输入的运单号
        /// </summary>
        /// <returns></returns>
        public string VerifyTheDataWaybillNum(string WaybillNum)
        {
            // Returns an empty string when the number is not yet in t_main_waybill_item, and
            // otherwise the number followed by the Lang.OrderCheckOut text. Save stops at the
            // first non-empty result. The query does not filter by master waybill, so a row in
            // that table under any master waybill counts.
            string Message = "";
            Dictionary<string, object> dictionarie = new Dictionary<string, object>();
            var parameters = String.Format(@" select t.waybill_num from t_main_waybill_item t where t.waybill_num='{0}'", EscapeSql(WaybillNum));
            dictionarie = DataRequest.QueryDictionary(parameters, true);
            // A null WAYBILL_NUM value is taken to mean that no row matched.
            if (dictionarie["WAYBILL_NUM"] != null)
            {
                Message = WaybillNum + Language.Get("Lang.OrderCheckOut");
            }
            return Message;
        }

        /// <summary>
        /// Query 扫描输入运单号查询
        /// </summary>
        public void Query()
        {
            // Handles one scanned entry. It first requires a master waybill and a scan. In package
            // mode it may accept the scan as a bag and stop there. Otherwise it finds the order by
            // waybill or transfer number, checks the weight limit, posts the item and acts on the
            // status code the server returns. Only an added row or an unlisted code goes on to the
            // totals.
            Dictionary<string, object> dictionarie = new Dictionary<string, object>();
            // Both checks run before any settings or database access. A missing master waybill
            // also clears the scan box, while a missing scan leaves it as it is.
            if (string.IsNullOrEmpty(this.MwbNum))
            {
                this.WaybillNum = "";
                this.IsSuccess = false;
                this.Message = Language.Get("Lang.ChooseMwbNum");
                Speech.SpeakAsync(Message);
                return;
            }
            else if (string.IsNullOrEmpty(this.WaybillNum))
            {
                this.IsSuccess = false;
                this.Message = Language.Get("Lang.PleaseScanningBarcode");
                Speech.SpeakAsync(Message);
                return;
            }
            else
            {
                // Package mode: the scan is first tested as a bag. A match on either a rule or the
                // bag list makes it the current package and ends the call. Otherwise, if a package
                // is already set, the scan falls through to the waybill lookup below as an item of
                // that bag.
                if (IsChecked)
                {
                    try
                    {
                        //包/运单同一个组件处理
                        if (SettingValue.BagNumData == null && this.SettingValue.BagRuleData == null)
                        {
                            // With neither bag rules nor a bag list configured, package mode
                            // cannot accept any scan, so the call stops here with a spoken prompt.
                            Speech.SpeakAsync(Language.Get("Lang.BagDoesNotExist"));
                            WaybillNum = "";
                            return;
                        }
                        // Rules are tried in table order, and only rows whose BagType is "Out" and
                        // whose BagRule is not blank; the first regex that matches the trimmed
                        // scan wins. IsMatch is not anchored, so a rule such as [0-9]{6} also
                        // matches a longer code that merely contains six digits in a row.
                        if (this.SettingValue.BagRuleData != null)
                        foreach (DataRow dataRow in this.SettingValue.BagRuleData.Rows)
                        {
                            string BagRule = Converter.Convert<string>(dataRow["BagRule"]);
                            if (!string.IsNullOrWhiteSpace(BagRule) && Converter.Convert<string>(dataRow["BagType"]) == "Out")
                            {
                                Regex reg = new Regex(BagRule);
                                if (reg.IsMatch(WaybillNum.ToString().Trim()))//符合规则
                                {
                                    // Any row still marked 2, meaning a multi-piece waybill not
                                    // yet marked 3 by a code 5 reply, blocks scanning a bag,
                                    // whether it is a new bag or the same one again. The user is
                                    // asked to check the list, and the scan is discarded.
                                    List<string> waybillNumRepetition = this.Data.AsEnumerable().Where(i => (int.Parse(i["MultiplePieces"].ToString()) == 2)).Select(i => i["WaybillNum"].ToString()).ToList();
                                    if (waybillNumRepetition.Count > 0)
                                    {
                                        Message = Language.Get("Lang.PleaseCheck");
                                        IsSuccess = false;
                                        Speech.SpeakAsync(Message);
                                        WaybillNum = "";
                                        return;
                                    }
                                    // The scan becomes the current bag. Scanning a bag other than
                                    // the last accepted one drops the weight limit to 0, while
                                    // scanning the same bag again keeps it. For example, with
                                    // SavePackageNum B1, scanning B2 sets WeightLimit to 0 and
                                    // then SavePackageNum to B2.
                                    this.PackageNum = WaybillNum;
                                    if (!string.IsNullOrWhiteSpace(this.SavePackageNum) && this.SavePackageNum != this.PackageNum)
                                    {
                                        this.WeightLimit = 0;
                                    }
                                    this.SavePackageNum = WaybillNum;
                                    Message = Language.Get("Lang.ScanSuccess");
                                    IsSuccess = true;
                                    Speech.SpeakAsync(Speech.Setting.CheckOut.InputSuccess);
                                    WaybillNum = "";
                                    return;
                                }

                            }
                        }
                        //按包号查询
                        if (SettingValue.BagNumData != null)
                        {
                            // Exact match against the configured bag list, again only for rows
                            // whose BagType is "Out". The scan is trimmed, but the BagNum cell is
                            // compared as stored.
                            List<DataRow> list = SettingValue.BagNumData.AsEnumerable().Where(i => i["BagNum"].ToString() == WaybillNum.ToString().Trim() && i["BagType"].ToString() == "Out").ToList();
                            if (list.Count > 0)
                            {
                                // Same multi-piece block and bag switch as in the rule path above,
                                // so both ways of recognising a bag leave the same state behind.
                                List<string> waybillNumRepetition = this.Data.AsEnumerable().Where(i => (int.Parse(i["MultiplePieces"].ToString()) == 2)).Select(i => i["WaybillNum"].ToString()).ToList();
                                if (waybillNumRepetition.Count > 0)
                                {
                                    Message = Language.Get("Lang.PleaseCheck");
                                    IsSuccess = false;
                                    Speech.SpeakAsync(Message);
                                    WaybillNum = "";
                                    return;
                                }
                                this.PackageNum = WaybillNum;
                                if (!string.IsNullOrWhiteSpace(this.SavePackageNum) && this.SavePackageNum != this.PackageNum)
                                {
                                    this.WeightLimit = 0;
                                }
                                this.SavePackageNum = WaybillNum;
                                Message = Language.Get("Lang.ScanSuccess");
                                IsSuccess = true;
                                Speech.SpeakAsync(Speech.Setting.CheckOut.InputSuccess);
                                WaybillNum = "";
                                return;
                            }
                        }
                        // Reaching here means the scan is not a bag. With no bag accepted yet, the
                        // scan is dropped with a prompt to scan a bag first, although IsSuccess is
                        // set to true.
                        if (string.IsNullOrWhiteSpace(this.SavePackageNum))
                        {
                            Message = Language.Get("Lang.ScanPackage");
                            IsSuccess = true;
                            Speech.SpeakAsync(Message);
                            this.WaybillNum = "";
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the bag checks, such as an invalid regular expression
                        // in a BagRule cell, ends the call with a prompt to check the settings,
                        // and the scan text stays in the box.
                        string ExMessage = ex.Message;
                        MessageBox.Show(Language.Get("Lang.PleaseCheckSetting"));
                        return;
                    }
                }
                try
                {
                    IList waybillNum = null;
                    string waybill_num = "";
                    waybillNum = this.Data.AsEnumerable().Where(i => i["WaybillNum"].ToString() == this.WaybillNum).ToList();
                    // The order is looked up by either its waybill number or its transfer number,
                    // using the trimmed scan for both comparisons.
                    waybill_num = string.Format(@"
                                            select t.scale_weight, t.waybill_num,t.transfer_num,t.pieces
                                                from t_order t
                                                where t.waybill_num = '{0}' or t.transfer_num='{1}'", EscapeSql(this.WaybillNum.Trim()), EscapeSql(this.WaybillNum.Trim()));

                    dictionarie = DataRequest.QueryDictionary(waybill_num, true);
                    #region 校验
                    // A null PIECES value means no order was found. The scan is cleared and focus
                    // returns to the waybill box.
                    if (dictionarie["PIECES"] == null)
                    {
                        this.IsSuccess = false;
                        this.Message = Language.Get("Lang.Alert.NoShip", "Lang.Number");
                        Speech.SpeakAsync(Speech.Setting.CheckOut.OrderRequired);
                        WaybillNum = "";
                        this.IsWaybillnumberFocus = true;
                        return;
                    }
                    // Weight check: the package total plus this order's scale weight, rounded to
                    // three decimals, must not exceed a positive WeightLimit. Example:
                    // PackageWeight 12.500 and scale weight 3.2004 give sumWeight 15.700, which a
                    // WeightLimit of 15 rejects; with WeightLimit 0 the order is accepted whatever
                    // the sum.
                    decimal sumWeight = Math.Round(this.PackageWeight + Converter.Convert<decimal>(dictionarie["SCALE_WEIGHT"]), 3);
                    if (this.WeightLimit > 0 && this.WeightLimit < sumWeight)
                    {
                        WaybillNum = "";
                        this.IsSuccess = false;
                        this.Message = Language.Get("Lang.Overweight");
                        Speech.SpeakAsync(this.Message);
                        return;
                    }
                    // The payload carries the order's own WAYBILL_NUM from t_order, so a scanned
                    // transfer number is posted as its waybill number. MultiplePieces is always
                    // sent as the string "2".
                    var data = new { Id = Converter.Convert<int?>(this.Id), PackageNum = Converter.Convert<string>(this.PackageNum), WaybillNum = Converter.Convert<string>(dictionarie["WAYBILL_NUM"]), MultiplePieces = "2" };
                    string orderJson = JsonConvert.SerializeObject(data);
                    var result = DataRequest.Post<int?>("/mainwaybill/addItem", orderJson);
                    #endregion

                    // On success, the returned Data is a status code that selects the outcome.
                    // Codes 100 and 5 add a row; codes 1, 2, 3, 4, 6 and 7 turn the scan away with
                    // their own message and return. Only 100, 5 or a code not listed here reach
                    // the totals at the end.
                    if (result.Status == "success")
                    {
                        // Code 100: the order is added as a new row stamped with the current
                        // PackageNum and the local time, and ID receives the returned code. The
                        // row keeps the scan as entered, while the lookup used the trimmed text.
                        if (result.Data == 100)
                        {
                            DataRow row = this.Data.NewRow();
                            row["IsSelected"] = false;
                            row["Idx"] = this.Data.Rows.Count + 1;
                            row["ID"] = result.Data;
                            row["OperatingTime"] = DateTime.Now;
                            row["WaybillNum"] = this.WaybillNum;
                            row["PackageNum"] = this.PackageNum;
                            row["Pieces"] = Converter.Convert<int>(dictionarie["PIECES"]);
                            // A single-piece order speaks the input-success text. A multi-piece
                            // order is marked 2 and, when IsReadOutVoice is on, announces
                            // Lang.MoreThanOneTicket. When it is off, Message keeps its earlier
                            // text, and that is what gets spoken.
                            if (Converter.Convert<int>(dictionarie["PIECES"]) == 1)
                            {
                                row["MultiplePieces"] = 1;
                                Message = Speech.Setting.CheckOut.InputSuccess;
                            }
                            else
                            {
                                if (this.SettingValue.IsReadOutVoice)
                                {
                                    Message = Language.Get("Lang.MoreThanOneTicket");
                                }
                                row["MultiplePieces"] = 2;
                            }
                            row["Weight"] = Converter.Convert<decimal>(dictionarie["SCALE_WEIGHT"]);
                            this.Data.Rows.Add(row);
                            // Copying through DefaultView and reassigning Data raises the Data
                            // notification, so the bound grid shows the new row.
                            this.Data = this.Data.DefaultView.ToTable();
                            this.IsSuccess = true;
                            Speech.SpeakAsync(Message);
                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                        }
                        // Codes 1 to 4, 6 and 7 follow one pattern. With IsReadOutVoice on, the
                        // matching text is set as Message and spoken and IsSuccess becomes false;
                        // with it off, nothing is shown or spoken, and only the scan box is
                        // cleared and refocused.
                        if (result.Data == 1)
                        {
                            if (this.SettingValue.IsReadOutVoice)
                            {
                                this.IsSuccess = false;
                                Message = Speech.Setting.CheckOut.MoneyRequired;
                                Speech.SpeakAsync(Speech.Setting.CheckOut.MoneyRequired);
                            }
                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                            return;
                        }
                        if (result.Data == 2)
                        {
                            if (this.SettingValue.IsReadOutVoice)
                            {
                                this.IsSuccess = false;
                                Message = Speech.Setting.CheckOut.PassRequired;
                                Speech.SpeakAsync(Speech.Setting.CheckOut.PassRequired);
                            }
                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                            return;
                        }
                        if (result.Data == 3)
                        {
                            if (this.SettingValue.IsReadOutVoice)
                            {
                                this.IsSuccess = false;
                                Message = Speech.Setting.CheckOut.OrderRepeated;
                                Speech.SpeakAsync(Speech.Setting.CheckOut.OrderRepeated);
                            }

                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                            return;
                        }
                        if (result.Data == 4)
                        {
                            if (this.SettingValue.IsReadOutVoice)
                            {
                                this.IsSuccess = false;
                                Message = Speech.Setting.CheckOut.OrderProcessed;
                                Speech.SpeakAsync(Speech.Setting.CheckOut.OrderProcessed);
                            }

                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                            return;
                        }
                        // Code 5: the row is added exactly as for code 100, except that no text
                        // depends on the piece count and the input-success text is always spoken.
                        if (result.Data == 5)
                        {
                            DataRow row = this.Data.NewRow();
                            row["IsSelected"] = false;
                            row["Idx"] = this.Data.Rows.Count + 1;
                            row["ID"] = result.Data;
                            row["OperatingTime"] = DateTime.Now;
                            row["WaybillNum"] = this.WaybillNum;
                            row["PackageNum"] = this.PackageNum;
                            row["Pieces"] = Converter.Convert<int>(dictionarie["PIECES"]);
                            if (Converter.Convert<int>(dictionarie["PIECES"]) == 1)
                            {
                                row["MultiplePieces"] = 1;
                            }
                            else
                            {
                                row["MultiplePieces"] = 2;
                            }
                            row["Weight"] = Converter.Convert<decimal>(dictionarie["SCALE_WEIGHT"]);
                            this.Data.Rows.Add(row);
                            this.Data = this.Data.DefaultView.ToTable();
                            // After the copy is assigned to Data, every row in it whose WaybillNum
                            // equals this scan is set to 3, including rows added earlier. This
                            // lifts the multi-piece block on bag scanning for that waybill.
                            foreach (DataRow dataRow in this.Data.Rows)
                            {
                                if (Converter.Convert<string>(dataRow["WaybillNum"]) == this.WaybillNum)
                                {
                                    dataRow["MultiplePieces"] = 3;
                                }
                            }
                            this.IsSuccess = true;
                            Message = Speech.Setting.CheckOut.InputSuccess;
                            Speech.SpeakAsync(Speech.Setting.CheckOut.InputSuccess);
                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                        }
                        if (result.Data == 6)
                        {
                            if (this.SettingValue.IsReadOutVoice)
                            {
                                this.IsSuccess = false;
                                Message = Speech.Setting.CheckOut.ServiceReject;
                                Speech.SpeakAsync(Speech.Setting.CheckOut.ServiceReject);
                            }
                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                            return;
                        }
                        if (result.Data == 7)
                        {
                            if (this.SettingValue.IsReadOutVoice)
                            {
                                this.IsSuccess = false;
                                Message = Language.Get("Lang.CannotBeAdded");
                                Speech.SpeakAsync(Message);
                            }
                            this.WaybillNum = "";
                            this.IsWaybillnumberFocus = true;
                            return;
                        }
                    }
                    else
                    {
                        // A failed post shows Lang.SaveFailed followed by the server's message and
                        // returns before the totals.
                        this.IsSuccess = false;
                        this.Message = Language.Get("Lang.SaveFailed") + " " + result.Message;
                        Speech.SpeakAsync(this.Message);
                        WaybillNum = "";
                        this.IsWaybillnumberFocus = true;
                        return;
                    }
                    // Totals: WaybillDt keeps the distinct (WaybillNum, PackageNum, Weight)
                    // triples, so waybill counts come from it while piece counts and weights come
                    // from all rows. Example: rows A/B1/2.0, A/B1/2.0 and C/B2/1.5 with PackageNum
                    // B1 give PackagePieces 2, PackageWeight 4.0, PackageWaybillNum 1, TotalPieces
                    // 3, TotalWeight 5.5 and TotalWaybillNum 2.
                    DataView view = new DataView(this.Data);
                    DataTable WaybillDt = view.ToTable(true, "WaybillNum", "PackageNum", "Weight");
                    //扫描输入的总体积重量
                    this.PackagePieces = this.Data.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Count();
                    this.PackageWeight = this.Data.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Select(i => Converter.Convert<decimal>(i["Weight"])).Sum();
                    this.PackageWaybillNum = WaybillDt.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Count();
                    this.TotalPieces = this.Data.AsEnumerable().Count();
                    this.TotalWeight = this.Data.AsEnumerable().Select(i => Converter.Convert<decimal>(i["Weight"])).Sum();
                    this.TotalWaybillNum = WaybillDt.AsEnumerable().Count();
                }
                catch (Exception ex)
                {
                    // Exceptions from the lookup, the post or the totals are shown in a message
                    // box, and the scan text is left in place.
                    MessageBox.Show(Language.Get("Lang.ScanFailed") + ex.Message);
                }
            }
        }

        /// <summary>
        /// Delete 删除
        /// </summary>
        public void Delete()
        {
            // Deletion needs a current Row but acts on every row whose IsSelected is true. The
            // WaybillNum values of those rows are sent to /mainwaybill/deleteItem as a list of
            // objects, each with an id key.
            if (this.Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // bool.Parse needs each IsSelected cell to read True or False; every row built in this
            // class starts as false.
            List<string> list = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WaybillNum"].ToString()).ToList();
            if (list == null)
            {
                return;
            }
            MessageBoxResult res = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            // Rows leave the local table only after the server reports success. A failed call
            // keeps the list as it was and shows the server's message.
            if (res == MessageBoxResult.OK)
            {
                List<object> param = new List<object>();
                foreach (string item in list)
                {
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("id", item.ToString());
                    param.Add(data);
                }
                string orderJson = JsonConvert.SerializeObject(param);
                var result = DataRequest.Post<int?>("/mainwaybill/deleteItem", orderJson);
                if (result.Status == "success")
                {
                    // Removing a row shifts every later row down one index, so i is stepped back
                    // to re-check the slot. Example: with rows 0 and 1 both selected, removing row
                    // 0 moves the old row 1 to index 0, and i-- makes the next pass look at index
                    // 0 again.
                    for (int i = 0; i < this.Data.Rows.Count; i++)
                    {
                        DataRow row = this.Data.Rows[i];
                        if (row["IsSelected"].ToString() == "True")
                        {
                            this.Data.Rows.Remove(row);
                            i--;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(result.Message);
                }
            }
            // Totals are recomputed on every path past the Row check, even when the user cancels,
            // by the same rules as in Query. Data is changed in place rather than reassigned here.
            DataView view = new DataView(this.Data);
            DataTable WaybillDt = view.ToTable(true, "WaybillNum", "PackageNum", "Weight");
            //扫描输入的总体积重量
            this.PackagePieces = this.Data.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Count();
            this.PackageWeight = this.Data.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Select(i => Converter.Convert<decimal>(i["Weight"])).Sum();
            this.PackageWaybillNum = WaybillDt.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Count();
            this.TotalPieces = this.Data.AsEnumerable().Count();
            this.TotalWeight = this.Data.AsEnumerable().Select(i => Converter.Convert<decimal>(i["Weight"])).Sum();
            this.TotalWaybillNum = WaybillDt.AsEnumerable().Count();
        }
        /// <summary>
        /// VerifyTheData 校验输入的主运单号
        /// </summary>
        /// <returns></returns>
        public string VerifyTheData(string MwbNum)
        {
            // Returns a non-empty message only when the master waybill's STATUS reads "2". The
            // STATUS value must be present and non-null for the ToString calls.
            string Message = "";
            Dictionary<string, object> dictionarie = new Dictionary<string, object>();
            var parameters = String.Format(@"select t.status from t_main_waybill t where t.mwb_num='{0}'", EscapeSql(MwbNum));
            dictionarie = DataRequest.QueryDictionary(parameters);
            if (!string.IsNullOrEmpty(dictionarie["STATUS"].ToString()) && dictionarie["STATUS"].ToString() == "2")
            {
                Message = WaybillNum + Language.Get("Lang.CompletedOrder");  //已完成的主运单不允许增加明细
            }
            return Message;
        }
        /// <summary>
        /// Clear 清楚当前列表的数据
        /// </summary>
        public void Clear()
        {
            // Resets the scan session: removes the rows but keeps the columns, clears the bag,
            // master waybill and Id, turns package mode back on, and sets the limit and totals to
            // zero. WaybillNum and IsSuccess are left as they are.
            this.Data.Clear();
            this.Message = "";
            this.PackageNum = "";
            this.Id = null;
            this.MwbNum = "";
            this.IsChecked = true;
            this.WeightLimit = 0;
            this.SavePackageNum = "";
            this.PackagePieces = 0;
            this.PackageWaybillNum = 0;
            this.PackageWeight = 0;
            this.TotalPieces = 0;
            this.TotalWaybillNum = 0;
            this.TotalWeight = 0;
        }
        /// <summary>
        /// Setting
        /// </summary>
        public void Setting()
        {
            // Opens OutSettingWindow modally. Only a result of true raises a change notification,
            // under the name IsElectronicBalanceWeight. Query reads the settings through
            // SettingValue on each use, so it needs no reload here.
            OutSettingWindow set = new OutSettingWindow();
            bool? result = set.ShowDialog();
            if (result == true)
            {
                this.RaisePropertyChanged("IsElectronicBalanceWeight");
            }
        }
        /// <summary>
        /// Save 保存批量运单号
        /// </summary>
        public void Save()
        {
            // Needs a master waybill and at least one row; an empty list returns without any
            // message.
            if (string.IsNullOrEmpty(MwbNum))
            {
                MessageBox.Show(Language.Get("Lang.ChooseMwbNum"));
                return;
            }
            else if (!string.IsNullOrEmpty(MwbNum))
            {
                if (this.Data.Rows.Count == 0)
                {
                    return;
                }
                List<object> param = new List<object>();
                // Every row is checked with VerifyTheDataWaybillNum before anything is posted, so
                // a single number already in t_main_waybill_item stops the whole batch and nothing
                // is sent. Otherwise the batch goes in one call to /mainwaybill/addBatchItem, with
                // Id, PackageNum and WaybillNum for each row.
                foreach (DataRow dataRow in Data.Rows)
                {
                    string Message = VerifyTheDataWaybillNum(dataRow["WaybillNum"].ToString());
                    if (Message != "")
                    {
                        this.IsSuccess = false;
                        this.Message = Message;
                        Speech.SpeakAsync(this.Message);
                        WaybillNum = "";
                        return;
                    }
                    var pa = new { Id = Converter.Convert<int?>(this.Id), PackageNum = Converter.Convert<string>(dataRow["PackageNum"].ToString()), WaybillNum = Converter.Convert<string>(dataRow["WaybillNum"].ToString()) };
                    param.Add(pa);
                }
                string orderJson = JsonConvert.SerializeObject(param);
                var result = DataRequest.Post<int?>("/mainwaybill/addBatchItem", orderJson);
                // Success only shows a toast; the list and the totals are left unchanged.
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                    return;
                }
            }

        }
        /// <summary>
        /// Export Excel导出
        /// </summary>
        public void Export()
        {
            // Reads the master waybill's header joined with its items and its service type. The
            // left joins keep a single row, with empty item columns, for a master waybill that has
            // no items.
            if (string.IsNullOrEmpty(MwbNum))
            {
                MessageBox.Show(Language.Get("Lang.ChooseMwbNum"));
                return;
            }
            else
            {
                string sql = String.Format(@"
                                        select m.mwb_num,
                                               m.out_date,
                                               m.out_site,
                                               t.name,
                                               i.package_num,
                                               i.waybill_num,
                                               i.transfer_num
                                          from t_main_waybill m
                                          left join t_main_waybill_item i
                                            on m.id = i.mwb_id
                                          left join t_service_type t
                                            on m.service_type_id = t.id
                                         where m.mwb_num = '{0}'", EscapeSql(MwbNum));
                // A null result is reported as missing data, while an empty table still opens the
                // export window.
                DataTable dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                if (dt == null)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                // Only five of the selected columns go into the export, looked up by their
                // upper-case result names and given localised headers.
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MainWaybill"), "MWB_NUM"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CheckOutDate"), "OUT_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CheckOutSide"), "OUT_SITE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BagNumber"), "PACKAGE_NUM"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Number"), "WAYBILL_NUM"));
                // The window's DataContext is cast to ExportViewModel and filled before Show. The
                // window is modeless, so Export returns at once.
                var export = new ExportWindow();
                ((ExportViewModel)export.DataContext).DataSouce = dt;
                ((ExportViewModel)export.DataContext).Columns = columns;
                ((ExportViewModel)export.DataContext).Name = Language.Get("Lang.CheckOutMainWayBill");
                export.Show();
            }

        }

        /// <summary>
        /// Import 批量导入批量运单号
        /// </summary>
        public void Import()
        {
            // Collects one line for each row that was not added, or that the server answered with
            // a rejection code, and is shown at the end when it is not blank.
            string ImportMessage = "";
            // Package mode needs a current bag, since every imported row is stamped with
            // PackageNum; otherwise a master waybill is required. Both refusals move focus to the
            // bag entry.
            if (IsChecked)
            {
                if (string.IsNullOrEmpty(this.PackageNum))
                {
                    MessageBox.Show(Language.Get("Lang.ScanPackage"));
                    this.IsPackageFocus = true;
                    return;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.MwbNum))
                {
                    MessageBox.Show(Language.Get("Lang.ChooseMwbNum"));
                    this.IsPackageFocus = true;
                    return;
                }
            }
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                // The sheet column headed with the Lang.Number text is read into a column named
                // waybillNum. DownloadTemplate writes that same header.
                Dictionary<string, string> mapping = new Dictionary<string, string>();
                mapping.Add(Language.Get("Lang.Number"), "waybillNum");
                // The worker fills a copy of Data rather than the bound table. The copy replaces
                // Data only in RunWorkerCompleted.
                DataTable table = this.Data.Copy();
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        this.IsLoading = true;
                        DataTable Wb = ExcelHelper.ExcelToTable(openFileDialog.FileName, mapping);
                        for (int i = 0; i < Wb.Rows.Count; i++)
                        {
                            string waybill_num = string.Empty;
                            Dictionary<string, object> dictionarie = new Dictionary<string, object>();
                            // A blank cell leaves waybill_num empty, and it still goes through the
                            // lookup.
                            if (!string.IsNullOrWhiteSpace(Wb.Rows[i]["waybillNum"].ToString()))
                            {
                                waybill_num = Wb.Rows[i]["waybillNum"].ToString().Trim();
                            }
                            var parameters = string.Format(@"
                                             select t.scale_weight,
                                                   t.transfer_num,
                                                   t.waybill_num,
                                                   t.pieces
                                              from t_order t
                                             where t.waybill_num =
                                                   '{0}' or t.transfer_num ='{1}'", EscapeSql(waybill_num), EscapeSql(waybill_num));
                            dictionarie = DataRequest.QueryDictionary(parameters, true);
                            if (dictionarie["PIECES"] != null)
                            {
                                // Unlike Query, the payload sends the cell text as read rather
                                // than the order's WAYBILL_NUM, together with Id and PackageNum as
                                // they are held. Rows for codes 100 and 5 are built as in Query,
                                // but with the UTC time.
                                var data = new { Id = Id, PackageNum = PackageNum, WaybillNum = Wb.Rows[i]["waybillNum"] == null ? "" : Wb.Rows[i]["waybillNum"].ToString(), MultiplePieces = "2" };
                                string orderJson = JsonConvert.SerializeObject(data);
                                var result = DataRequest.Post<int?>("/mainwaybill/addItem", orderJson);
                                if (result.Status == "success")
                                {
                                    if (result.Data == 100)
                                    {
                                        DataRow row = table.NewRow();
                                        row["IsSelected"] = false;
                                        row["Idx"] = table.Rows.Count + 1;
                                        row["ID"] = result.Data;
                                        row["OperatingTime"] = DateTime.UtcNow;
                                        row["WaybillNum"] = Wb.Rows[i]["waybillNum"] == null ? "" : Wb.Rows[i]["waybillNum"].ToString();
                                        row["PackageNum"] = this.PackageNum;
                                        row["Pieces"] = Converter.Convert<int>(dictionarie["PIECES"]);
                                        if (Converter.Convert<int>(dictionarie["PIECES"]) == 1)
                                        {
                                            row["MultiplePieces"] = 1;
                                        }
                                        else
                                        {
                                            row["MultiplePieces"] = 2;
                                        }
                                        row["Weight"] = Converter.Convert<decimal>(dictionarie["SCALE_WEIGHT"]);
                                        table.Rows.Add(row);
                                    }
                                    // Codes 1, 2, 3, 4, 6 and 7 and failed posts each add a line
                                    // made of the number and a reason, and codes 3 and 4 share the
                                    // Lang.Bagged text. Unlike Query, the loop goes on to the next
                                    // row.
                                    if (result.Data == 1)//需要扣款
                                    {
                                        ImportMessage += waybill_num + Language.Get("Lang.Speech.CheckOut.MoneyRequired") + "\r\n";
                                    }
                                    if (result.Data == 2)//护照校验
                                    {
                                        ImportMessage += waybill_num + Language.Get("Lang.Speech.CheckOut.PassRequired") + "\r\n";
                                    }
                                    if (result.Data == 4 || result.Data == 3)
                                    {
                                        ImportMessage += waybill_num + Language.Get("Lang.Bagged") + "\r\n";
                                    }
                                    // As in Query, the row is added and then every row in the copy
                                    // whose WaybillNum equals the trimmed cell text is set to 3.
                                    if (result.Data == 5)
                                    {
                                        DataRow row = table.NewRow();
                                        row["IsSelected"] = false;
                                        row["Idx"] = table.Rows.Count + 1;
                                        row["ID"] = result.Data;
                                        row["OperatingTime"] = DateTime.UtcNow;
                                        row["WaybillNum"] = Wb.Rows[i]["waybillNum"] == null ? "" : Wb.Rows[i]["waybillNum"].ToString();
                                        row["PackageNum"] = this.PackageNum;
                                        row["Pieces"] = Converter.Convert<int>(dictionarie["PIECES"]);
                                        if (Converter.Convert<int>(dictionarie["PIECES"]) == 1)
                                        {
                                            row["MultiplePieces"] = 1;
                                        }
                                        else
                                        {
                                            row["MultiplePieces"] = 2;
                                        }
                                        row["Weight"] = Converter.Convert<decimal>(dictionarie["SCALE_WEIGHT"]);
                                        table.Rows.Add(row);
                                        foreach (DataRow dataRow in table.Rows)
                                        {
                                            if (Converter.Convert<string>(dataRow["WaybillNum"]) == waybill_num)
                                            {
                                                dataRow["MultiplePieces"] = 3;
                                            }
                                        }

                                    }
                                    // Codes 6 and 7 also update Message, IsSuccess, WaybillNum and
                                    // focus as Query does, besides adding a report line.
                                    if (result.Data == 6)
                                    {
                                        if (this.SettingValue.IsReadOutVoice)
                                        {
                                            this.IsSuccess = false;
                                            Message = Speech.Setting.CheckOut.ServiceReject;
                                            Speech.SpeakAsync(Speech.Setting.CheckOut.ServiceReject);
                                        }
                                        this.WaybillNum = "";
                                        this.IsWaybillnumberFocus = true;
                                        ImportMessage += waybill_num + Speech.Setting.CheckOut.ServiceReject + "\r\n";
                                    }
                                    if (result.Data == 7)
                                    {
                                        if (this.SettingValue.IsReadOutVoice)
                                        {
                                            this.IsSuccess = false;
                                            Message = Language.Get("Lang.CannotBeAdded");
                                            Speech.SpeakAsync(Message);
                                        }
                                        this.WaybillNum = "";
                                        this.IsWaybillnumberFocus = true;
                                        ImportMessage += waybill_num + Language.Get("Lang.CannotBeAdded") + "\r\n";
                                    }
                                }
                                else
                                {
                                    ImportMessage += waybill_num + result.Message + "\r\n";
                                }
                            }
                            else
                            {
                                // With no matching order in t_order, nothing is posted and the
                                // number is reported with the Lang.Alert.NotExist text.
                                ImportMessage += waybill_num + Language.Get("Lang.Alert.NotExist", "Lang.Order") + "\r\n";
                            }
                        }
                        // The report also stays in the captured ImportMessage, which the
                        // completion handler reads directly when filling the window.
                        e.Result = ImportMessage;
                    }
                    catch (Exception ex)
                    {
                        // An exception stops the remaining rows and leaves e.Result null, so no
                        // report window opens. Rows already added to the copy are still applied in
                        // the completion handler.
                        MessageBox.Show(ex.Message);
                        return;
                    }
                };
                bw.RunWorkerCompleted += (sender, e) =>
                {
                    // The report window opens modally only when the text is not blank. IsLoading,
                    // the new Data and the totals are set only after that window closes.
                    if (e.Result != null && !string.IsNullOrWhiteSpace(e.Result.ToString().Trim()))
                    {
                        TextWindow win = new TextWindow();
                        win.TextLanguage = "c#";
                        win.ShowLineNumbers = true;
                        win.Width = 800;
                        win.Height = 500;
                        win.IsEditable = true;
                        win.Text = ImportMessage;
                        win.ShowDialog();
                    }
                    this.IsLoading = false;
                    // Assigning the copy through DefaultView.ToTable raises the Data notification;
                    // the totals follow the same rules as in Query.
                    this.Data = table.DefaultView.ToTable();
                    DataView view = new DataView(this.Data);
                    DataTable WaybillDt = view.ToTable(true, "WaybillNum", "PackageNum", "Weight");
                    //扫描输入的总体积重量
                    this.PackagePieces = this.Data.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Count();
                    this.PackageWeight = this.Data.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Select(i => Converter.Convert<decimal>(i["Weight"])).Sum();
                    this.PackageWaybillNum = WaybillDt.AsEnumerable().Where(i => i["PackageNum"].ToString() == this.PackageNum).Count();
                    this.TotalPieces = this.Data.AsEnumerable().Count();
                    this.TotalWeight = this.Data.AsEnumerable().Select(i => Converter.Convert<decimal>(i["Weight"])).Sum();
                    this.TotalWaybillNum = WaybillDt.Rows.Count;
                };
                // RunWorkerAsync returns immediately, so Import ends while the sheet is still
                // being processed.
                bw.RunWorkerAsync();
            }
        }
        /// <summary>
        /// DownloadTemplate 下载批量导入模板
        /// </summary>
        public void DownloadTemplate()
        {
            // Builds a one-column template whose header is the Lang.Number text, the same header
            // Import maps to waybillNum, and passes it to ExportUtils.DownloadTemplate under the
            // Lang.BatchImportNumberTemplate name.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Number"), "WaybillNum"));
            ExportUtils.DownloadTemplate(columns, Language.Get("Lang.BatchImportNumberTemplate"));
        }
        #endregion
    }
}
