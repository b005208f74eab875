/*
 * Drives an outbound check-out screen that attaches scanned bag codes and waybill numbers to a
 * selected main waybill. Scans arrive through Query. In bag mode it first decides whether the code
 * names a bag; otherwise it looks the parcel up in t_order, checks the bag weight limit and posts
 * it to /mainwaybill/addItem, adding a grid row to Data when the server accepts it. Import runs
 * the same lookup-and-post for every row of an Excel file on a background worker, while Delete,
 * Complete, Clear and Export act on the gathered rows and main waybill. Query refuses to scan
 * until SelectMainNumber has set MwbNum, and in bag mode it waits for a bag code to set
 * SavePackageNum. Paths that add or remove rows then recompute the package and total counters from
 * Data.
 */
using Controls;
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Export;
using Newtonsoft.Json;
using NLog;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.OM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels {
    public class OrderCheckOutViewModel : NotificationObject {
        #region 字段
        /// <summary>
        /// Grid rows for this session. Query and Import replace the table with
        /// DefaultView.ToTable() copies, so a reference to an earlier table no longer sees later
        /// rows.
        /// </summary>
        private DataTable _data;
        private DataRowView _row;
        private bool _isLoading = false;
        /// <summary>
        /// Bag mode starts on, so a bag code must be scanned before waybills are accepted.
        /// </summary>
        private bool _isChecked = true;
        private string _visi;
        private int? _id;
        private string _waybillNum;
        private string _message;
        private bool? _isSuccess;
        /// <summary>
        /// Set only after VerifyTheData passes. Query and Export, and Import outside bag mode,
        /// refuse to run while it is empty.
        /// </summary>
        private string _mwbNum;
        /// <summary>
        /// Last accepted bag code. It is compared with the new PackageNum so that WeightLimit is
        /// reset only when the bag changes. While it is blank, Query asks for a bag scan instead of
        /// accepting waybills.
        /// </summary>
        private string _savePackageNum;
        private string _packageNum;
        /// <summary>
        /// Maximum bag weight checked in Query; a value of 0 disables the overweight check.
        /// </summary>
        private decimal _weightLimit;
        private decimal _packageWeight;
        /// <summary>
        /// The Package counters cover rows whose PackageNum equals the current bag; the Total
        /// counters cover every row in Data.
        /// </summary>
        private int _packagePieces;
        private int _packageWaybillNum;
        private decimal _totalWeight;
        private int _totalPieces;
        private int _totalWaybillNum;
        private bool _isPackageFocus;
        private bool _isWaybillnumberFocus;
        private Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region 声明
        public DelegateCommand SelectMainNumberCommand { get; private set; }
        public DelegateCommand ScanWayBillNumberCommand { get; private set; }
        public DelegateCommand CompleteCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand SettingCommand { get; private set; }

        /// <summary>
        /// Each read calls SerializeUtils.Get again. Settings saved through the Setting dialog
        /// therefore apply to the next scan without recreating this view model, and one Query call
        /// may read the settings several times.
        /// </summary>
        private OrderInputPreSettingModel SettingValue {
            get { return SerializeUtils.Get<OrderInputPreSettingModel>(); }
        }
        public bool IsLoading {
            get { return _isLoading; }
            set {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        public DataTable Data {
            get { return _data; }
            set {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public DataRowView Row {
            get { return _row; }
            set {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        /// <summary>
        /// Reading the flag also rewrites Visi. Visi therefore changes only when IsChecked is read,
        /// normally by the binding right after the IsChecked change notification.
        /// </summary>
        public bool IsChecked {
            get {
                if (!_isChecked)
                    Visi = "Collapsed";
                else
                    Visi = "Visible";
                return _isChecked;
            }
            set {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        /// <summary>
        /// Holds the string Collapsed or Visible and is written only by the IsChecked getter.
        /// </summary>
        public string Visi {
            get { return _visi; }
            set {
                _visi = value;
                RaisePropertyChanged("Visi");
            }
        }
        /// <summary>
        /// Main waybill id chosen in SelectMainNumber and sent as id with every addItem and finish
        /// request; null means no main waybill is selected.
        /// </summary>
        public int? Id {
            get { return _id; }
            set {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        public string WaybillNum {
            get { return _waybillNum; }
            set {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }
        public string Message {
            get { return _message; }
            set {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }
        public bool? IsSuccess {
            get { return _isSuccess; }
            set {
                _isSuccess = value;
                RaisePropertyChanged("IsSuccess");
            }
        }
        public string MwbNum {
            get { return _mwbNum; }
            set {
                _mwbNum = value;
                RaisePropertyChanged("MwbNum");
            }
        }
        public string SavePackageNum {
            get { return _savePackageNum; }
            set {
                _savePackageNum = value;
                RaisePropertyChanged("SavePackageNum");
            }
        }
        public string PackageNum {
            get { return _packageNum; }
            set {
                _packageNum = value;
                RaisePropertyChanged("PackageNum");
            }
        }
        public decimal WeightLimit {
            get { return _weightLimit; }
            set {
                _weightLimit = value;
                RaisePropertyChanged("WeightLimit");
            }
        }
        public decimal PackageWeight {
            get { return _packageWeight; }
            set {
                _packageWeight = value;
                RaisePropertyChanged("PackageWeight");
            }
        }
        public int PackagePieces {
            get { return _packagePieces; }
            set {
                _packagePieces = value;
                RaisePropertyChanged("PackagePieces");
            }
        }
        public int PackageWaybillNum {
            get { return _packageWaybillNum; }
            set {
                _packageWaybillNum = value;
                RaisePropertyChanged("PackageWaybillNum");
            }
        }
        public decimal TotalWeight {
            get { return _totalWeight; }
            set {
                _totalWeight = value;
                RaisePropertyChanged("TotalWeight");
            }
        }
        public int TotalPieces {
            get { return _totalPieces; }
            set {
                _totalPieces = value;
                RaisePropertyChanged("TotalPieces");
            }
        }
        public int TotalWaybillNum {
            get { return _totalWaybillNum; }
            set {
                _totalWaybillNum = value;
                RaisePropertyChanged("TotalWaybillNum");
            }
        }

        /// <summary>
        /// The setter raises a change notification even when the value is unchanged, so setting
        /// true again after each scan still notifies listeners.
        /// </summary>
        public bool IsPackageFocus {
            get { return _isPackageFocus; }
            set {
                _isPackageFocus = value;
                RaisePropertyChanged("IsPackageFocus");
            }
        }
        public bool IsWaybillnumberFocus {
            get { return _isWaybillnumberFocus; }
            set {
                _isWaybillnumberFocus = value;
                RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }
        #endregion

        #region 初始化
        /// <summary>
        /// Builds the grid schema before any command can run. These column names are the keys used
        /// by every row-building and counting query below, and IsSelected holds the per-row
        /// selection that Delete reads.
        /// </summary>
        public OrderCheckOutViewModel() {
            Data = new DataTable();
            Data.Columns.Add("IsSelected", typeof(bool));
            // Values written here are 1 for a single-piece order, 2 for a multi-piece order and 3
            // for rows marked by server code 5. Query refuses a new bag while any row still holds
            // 2.
            Data.Columns.Add("MultiplePieces", typeof(int));
            Data.Columns.Add("Idx", typeof(int));
            Data.Columns.Add("ID", typeof(int));
            Data.Columns.Add("OperatingTime", typeof(DateTime));
            Data.Columns.Add("WaybillNum", typeof(string));
            Data.Columns.Add("TransferNum", typeof(string));
            Data.Columns.Add("PackageNum", typeof(string));
            Data.Columns.Add("Pieces", typeof(int));
            Data.Columns.Add("Weight", typeof(decimal));

            SelectMainNumberCommand = new DelegateCommand(new Action(SelectMainNumber));
            // The scan command is bound to Query, which handles bag codes and waybill numbers
            // alike.
            ScanWayBillNumberCommand = new DelegateCommand(Query);
            DeleteCommand = new DelegateCommand(Delete);
            CompleteCommand = new DelegateCommand(Complete);
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            ClearCommand = new DelegateCommand(Clear);
            SettingCommand = new DelegateCommand(Setting);
        }
        #endregion

        #region 方法
        /// <summary>
        /// Handles one scanned code held in WaybillNum; most exits clear it so the next scan starts
        /// empty. Checks run in this order: main waybill chosen, code present, bag rules in bag
        /// mode, then the t_order lookup, weight limit and server post. Only server codes 100 and 5
        /// add rows. The counter block at the end runs after those codes and after unlisted ones,
        /// while every reject path returns before it.
        /// </summary>
        public void Query() {
            var item = new Dictionary<string, object>();
            // Without a main waybill the scan is discarded, and the prompt is both shown and
            // spoken.
            if (string.IsNullOrEmpty(MwbNum)) {
                WaybillNum = "";
                IsSuccess = false;
                Message = Language.Get("Lang.ChooseMwbNum");
                Speech.SpeakAsync(Message);

            } else if (string.IsNullOrEmpty(WaybillNum)) {
                IsSuccess = false;
                Message = Language.Get("Lang.PleaseScanningBarcode");
                Speech.SpeakAsync(Message);

            } else {
                // In bag mode, first decide whether the code is a bag. Any exception while reading
                // settings or rules lands in the catch below, which shows a settings prompt
                // instead of scanning.
                if (IsChecked) {
                    try {
                        // With neither bag source configured, bag mode cannot accept anything, so
                        // the code is dropped.
                        if (SettingValue.BagNumData == null && SettingValue.BagRuleData == null) {
                            Speech.SpeakAsync(Language.Get("Lang.BagDoesNotExist"));
                            WaybillNum = "";
                            return;
                        }
                        // Rules come from BagRuleData rows. Only non-blank rules whose BagType is
                        // Out are tried, in table order, and the first regex match wins. An
                        // invalid pattern makes the Regex constructor throw, which ends in the
                        // settings prompt.
                        foreach (DataRow item1 in (SettingValue.BagRuleData ?? new DataTable()).Rows) {
                            string rule = Converter.Convert<string>(item1["BagRule"]);
                            if (!string.IsNullOrWhiteSpace(rule) && Converter.Convert<string>(item1["BagType"]) == "Out") {
                                Regex re;
                                re = new Regex(rule);
                                // IsMatch finds the pattern anywhere in the trimmed code unless
                                // the rule itself is anchored. For example, the rule ^B\d+$
                                // matches B123 but not XB123.
                                if (re.IsMatch(WaybillNum.ToString().Trim())) {
                                    // Switching bags is refused while any row is multi-piece
                                    // (MultiplePieces 2), and the operator is asked to check those
                                    // rows first.
                                    var repeatToExam = (from i in this.Data.AsEnumerable()
                                                        where int.Parse(i["MultiplePieces"].ToString()) == 2
                                                        select i["WaybillNum"].ToString()).ToList();
                                    if (repeatToExam.Count > 0) {
                                        Message = Language.Get("Lang.PleaseCheck");
                                        IsSuccess = false;
                                        Speech.SpeakAsync(Message);
                                        WaybillNum = "";
                                        return;
                                    }
                                    // The matched code becomes the active bag. WeightLimit is
                                    // reset only when a different bag was already saved: saved B1
                                    // and scan B2 gives a limit of 0, while saved B1 and scan B1
                                    // keeps the limit.
                                    PackageNum = WaybillNum;
                                    if (!string.IsNullOrWhiteSpace(SavePackageNum) && SavePackageNum != PackageNum) {
                                        WeightLimit = 0;
                                    }
                                    SavePackageNum = WaybillNum;
                                    Message = Language.Get("Lang.ScanSuccess");
                                    IsSuccess = true;
                                    Speech.SpeakAsync(Speech.Setting.CheckOut.InputSuccess);
                                    WaybillNum = "";
                                    return;
                                }
                            }
                        }
                        // Fallback to exact matches in BagNumData, comparing the trimmed code with
                        // BagNum on Out rows. The same multi-piece guard and bag-switch steps
                        // follow.
                        if (SettingValue.BagNumData != null) {
                        var BagItem = (from i in (SettingValue.BagNumData ?? new DataTable()).AsEnumerable()
                                       where i["BagNum"].ToString() == WaybillNum.ToString().Trim() && i["BagType"].ToString() == "Out"
                                       select i).ToList();
                        if (BagItem.Count > 0) {
                            var repeatToExam = (from i in this.Data.AsEnumerable()
                                                where int.Parse(i["MultiplePieces"].ToString()) == 2
                                                select i["WaybillNum"].ToString()).ToList();
                            if (repeatToExam.Count > 0) {
                                Message = Language.Get("Lang.PleaseCheck");
                                IsSuccess = false;
                                Speech.SpeakAsync(Message);
                                WaybillNum = "";
                                return;
                            }
                            PackageNum = WaybillNum;

                            if (!string.IsNullOrWhiteSpace(SavePackageNum) && SavePackageNum != PackageNum) {
                                WeightLimit = 0;
                            }
                            SavePackageNum = WaybillNum;
                            Message = Language.Get("Lang.ScanSuccess");
                            IsSuccess = true;
                            Speech.SpeakAsync(Speech.Setting.CheckOut.InputSuccess);
                            WaybillNum = "";
                            return;
                        }
                        }
                        // A code that is not a bag, scanned while no bag is saved, gets a prompt
                        // to scan a bag. IsSuccess is set true here even though nothing was added.
                        if (string.IsNullOrWhiteSpace(SavePackageNum)) {
                            Message = Language.Get("Lang.ScanPackage");
                            IsSuccess = true;
                            Speech.SpeakAsync(Message);
                            WaybillNum = "";
                            return;
                        }
                    } catch {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckSetting"));
                        return;
                    }
                }
                // Waybill path: reached in bag mode only once a bag is saved, and directly when
                // bag mode is off.
                try {
                    string queryDbPath = "";
                    // ReturnNo may rewrite the scanned text. A non-empty result replaces
                    // WaybillNum, which is then used in the SQL and later in the code-5 marking
                    // loop.
                    string waybillNumber = WaybillNumberRule.ReturnNo(WaybillNum);
                    if (!string.IsNullOrEmpty(waybillNumber)) {
                        WaybillNum = @waybillNumber;
                    }
                    // Matches either the waybill number or the transfer number. Single quotes are
                    // doubled before formatting into the SQL literal, so O'12 becomes 'O''12'.
                    queryDbPath = string.Format(@"
                                            select t.scale_weight, t.waybill_num,t.transfer_num,t.pieces,t.des
                                                from t_order t
                                                where t.waybill_num = '{0}' or t.transfer_num='{1}'", WaybillNum.Trim().Replace("'", "''"), WaybillNum.Trim().Replace("'", "''"));
                    item = DataRequest.QueryDictionary(queryDbPath, null, true);
                    // The result is read by upper-case column keys, and a null PIECES is treated
                    // as no matching order.
                    if (item["PIECES"] == null) {
                        IsSuccess = false;
                        Message = Language.Get("Lang.Alert.NoShip", "Lang.Number");
                        Speech.SpeakAsync(Speech.Setting.CheckOut.OrderRequired);
                        WaybillNum = "";
                        IsWaybillnumberFocus = true;
                        return;
                    }

                    // Projected bag weight, rounded to three decimals. PackageWeight 9.5 plus
                    // SCALE_WEIGHT 0.75 gives 10.25, which a WeightLimit of 10 rejects; a limit of
                    // 0 skips the check. A rejection clears the code but leaves the focus flag
                    // alone.
                    decimal amountSum = Math.Round(PackageWeight + Converter.Convert<decimal>(item["SCALE_WEIGHT"]), 3);
                    if (WeightLimit > 0 && WeightLimit < amountSum) {
                        WaybillNum = "";
                        IsSuccess = false;
                        Message = Language.Get("Lang.Overweight");
                        Speech.SpeakAsync(Message);
                        return;
                    }

                    // The post carries the waybill number returned by t_order, not the scanned
                    // text, so a scanned transfer number is submitted as its waybill number.
                    var saveSendData = new {
                        id = Converter.Convert<int?>(Id),
                        packageNum = Converter.Convert<string>(PackageNum),
                        waybillNum = Converter.Convert<string>(item["WAYBILL_NUM"]),
                    };
                    var saveSendDataJson = JsonConvert.SerializeObject(saveSendData);
                    var res = DataRequest.Post<int?>("/mainwaybill/addItem", saveSendDataJson, 300000);

                    // The status string must be exactly success; anything else shows the server
                    // message and stops.
                    if (res.Status == "success") {
                        // res.Data is a server result code, not a record id. Codes 100 and 5 add a
                        // row. The other listed codes reject the scan and speak a message only
                        // when IsReadOutVoice is on. An unlisted code, including null, adds
                        // nothing but still reaches the counter update.
                        switch (res.Data) {
                            // 发货成功
                            case 100:
                                // Idx is the 1-based position, taken before the add. ID receives
                                // res.Data, which is 100 on this branch.
                                DataRow row = this.Data.NewRow();
                                row["IsSelected"] = false;
                                row["Idx"] = this.Data.Rows.Count + 1;
                                row["ID"] = res.Data;
                                row["OperatingTime"] = DateTime.Now;
                                row["WaybillNum"] = Converter.Convert<string>(item["WAYBILL_NUM"]);
                                row["TransferNum"] = Converter.Convert<string>(item["TRANSFER_NUM"]);
                                row["PackageNum"] = PackageNum;
                                row["Pieces"] = Converter.Convert<int>(item["PIECES"]);
                                // Single-piece orders set Message to the success phrase.
                                // Multi-piece orders change Message only when IsReadOutVoice is
                                // on; otherwise the previous Message is spoken after DES.
                                if (Converter.Convert<int>(item["PIECES"]) == 1) {
                                    row["MultiplePieces"] = 1;
                                    Message = Speech.Setting.CheckOut.InputSuccess;
                                } else {
                                    if (SettingValue.IsReadOutVoice) {
                                        Message = Language.Get("Lang.MoreThanOneTicket");
                                    }
                                    row["MultiplePieces"] = 2;
                                }
                                row["Weight"] = Converter.Convert<decimal>(item["SCALE_WEIGHT"]);
                                this.Data.Rows.Add(row);
                                // Replacing Data with a copy of its default view raises the Data
                                // change so the grid rebinds. Later rows go into the new copy.
                                this.Data = this.Data.DefaultView.ToTable();
                                IsSuccess = true;
                                Speech.SpeakAsync(item["DES"].ToString() + Message);
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                break;
                            // 欠费
                            case 1:
                                // The debug log line is written only when voice is on, together
                                // with the spoken text.
                                if (SettingValue.IsReadOutVoice) {
                                    IsSuccess = false;
                                    Message = Speech.Setting.CheckOut.MoneyRequired;
                                    _logger.Debug("出货扫描，欠费数据：" + Message);
                                    Speech.SpeakAsync(Message);
                                }
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                return;
                            // 到件未到港
                            case 2:
                                if (SettingValue.IsReadOutVoice) {
                                    IsSuccess = false;
                                    Message = Speech.Setting.CheckOut.PassRequired;
                                    Speech.SpeakAsync(Message);
                                }
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                return;

                            case 3:
                                if (SettingValue.IsReadOutVoice) {
                                    IsSuccess = false;
                                    Message = Speech.Setting.CheckOut.OrderRepeated;
                                    Speech.SpeakAsync(Message);
                                }
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                return;

                            case 4:
                                if (SettingValue.IsReadOutVoice) {
                                    IsSuccess = false;
                                    Message = Speech.Setting.CheckOut.OrderProcessed;
                                    Speech.SpeakAsync(Message);
                                }
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                return;
                            // 到件未领取, 到港未领取
                            case 5:
                                // Builds the row as for code 100, but without the voice-dependent
                                // message. It then marks every row whose WaybillNum equals the
                                // current WaybillNum with MultiplePieces 3, which also takes those
                                // rows out of the multi-piece guard. The comparison uses the
                                // scanned value, so a stored row is marked only when its waybill
                                // number was the one scanned.
                                DataRow row1 = this.Data.NewRow();
                                row1["IsSelected"] = false;
                                row1["Idx"] = this.Data.Rows.Count + 1;
                                row1["ID"] = res.Data;
                                row1["OperatingTime"] = DateTime.Now;
                                row1["WaybillNum"] = Converter.Convert<string>(item["WAYBILL_NUM"]);
                                row1["TransferNum"] = Converter.Convert<string>(item["TRANSFER_NUM"]);
                                row1["PackageNum"] = PackageNum;
                                row1["Pieces"] = Converter.Convert<int>(item["PIECES"]);
                                if (Converter.Convert<int>(item["PIECES"]) == 1) {
                                    row1["MultiplePieces"] = 1;
                                } else {
                                    row1["MultiplePieces"] = 2;
                                }
                                row1["Weight"] = Converter.Convert<decimal>(item["SCALE_WEIGHT"]);
                                this.Data.Rows.Add(row1);
                                this.Data = this.Data.DefaultView.ToTable();
                                foreach (DataRow row2 in this.Data.Rows) {
                                    if (Converter.Convert<string>(row2["WaybillNum"]) == WaybillNum) {
                                        row2["MultiplePieces"] = 3;
                                    }
                                }
                                IsSuccess = true;
                                Message = Speech.Setting.CheckOut.InputSuccess;
                                Speech.SpeakAsync(Message);
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                break;

                            case 6:
                                if (SettingValue.IsReadOutVoice) {
                                    IsSuccess = false;
                                    Message = Speech.Setting.CheckOut.ServiceReject;
                                    Speech.SpeakAsync(Message);
                                }
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                return;
                            // 不能重复发货出库
                            case 7:
                                if (SettingValue.IsReadOutVoice) {
                                    IsSuccess = false;
                                    Message = Language.Get("Lang.CannotBeAdded");
                                    Speech.SpeakAsync(Message);
                                }
                                WaybillNum = "";
                                IsWaybillnumberFocus = true;
                                return;
                            default:
                                break;
                        }
                    } else {
                        IsSuccess = false;
                        Message = Language.Get("Lang.SaveFailed") + " " + res.Message;
                        Speech.SpeakAsync(Message);
                        WaybillNum = "";
                        IsWaybillnumberFocus = true;
                        return;
                    }
                    // Counters are recomputed from the whole table. The distinct view keeps one
                    // row per WaybillNum, PackageNum and Weight triple. Two rows for waybill W1 in
                    // bag B1 at 1.2 each give PackagePieces 2, PackageWeight 2.4 and
                    // PackageWaybillNum 1.
                    var result3 = new DataView(this.Data);
                    var result = result3.ToTable(true, new string[] { "WaybillNum", "PackageNum", "Weight" });
                    PackagePieces = (from i in this.Data.AsEnumerable()
                                     where i["PackageNum"].ToString() == PackageNum
                                     select i["PackageNum"].ToString()).Count();
                    PackageWeight = (from i in this.Data.AsEnumerable()
                                     where i["PackageNum"].ToString() == PackageNum
                                     select Converter.Convert<decimal>(i["Weight"])).Sum();

                    PackageWaybillNum = (from i in result.AsEnumerable()
                                         where i["PackageNum"].ToString() == PackageNum
                                         select i["PackageNum"].ToString()).Count();

                    // Totals ignore the bag. TotalPieces counts rows rather than summing the
                    // Pieces column, and TotalWaybillNum counts distinct triples across all bags.
                    TotalPieces = (from i in this.Data.AsEnumerable()
                                   select i).Count();

                    TotalWeight = (from i in this.Data.AsEnumerable()
                                   select Converter.Convert<decimal>(i["Weight"])).Sum();
                    TotalWaybillNum = (from i in result.AsEnumerable()
                                       select i).Count();
                } catch (Exception ex) {
                    MessageBox.Show(Language.Get("Lang.ScanFailed") + ex.Message);
                }
            }
        }
        /// <summary>
        /// Opens the main waybill picker modally with MainNumberState 1. On OK, Id is taken from
        /// the picker before VerifyTheData runs, so Id changes even when the number is rejected and
        /// MwbNum keeps its earlier value.
        /// </summary>
        public void SelectMainNumber() {
            MainNumberSelectWindow window = new MainNumberSelectWindow();
            MainNumberSelectViewModel _vm = (window.DataContext as MainNumberSelectViewModel);
            _vm.MainNumberState = 1;
            window.ShowDialog();
            if (window.DialogResult == true) {
                MainNumberSelectViewModel viewModel = window.DataContext as MainNumberSelectViewModel;
                Id = viewModel.Id;
                var verifyData = VerifyTheData(viewModel.Num);
                if (verifyData != "") {
                    MessageBox.Show(verifyData);
                } else
                    MwbNum = viewModel.Num;
            }
        }
        /// <summary>
        /// Returns an empty string when t_main_waybill_item has no row with this waybill number,
        /// otherwise the number followed by a localized notice. A null argument is queried as an
        /// empty string, and the parameter hides the WaybillNum property inside this method.
        /// </summary>
        public string VerifyTheDataWaybillNum(string WaybillNum) {
            var result = "";
            var dic = new Dictionary<string, object>();
            var sql = string.Format(@"select t.waybill_num from t_main_waybill_item t where t.waybill_num='{0}'", (WaybillNum ?? "").Replace("'", "''"));
            dic = DataRequest.QueryDictionary(sql, null, true);
            if (dic["WAYBILL_NUM"] != null) {
                result = WaybillNum + Language.Get("Lang.OrderCheckOut");
            }
            return result;
        }
        /// <summary>
        /// Returns a notice when the main waybill's status is exactly the string 2, and an empty
        /// string otherwise; SelectMainNumber treats any non-empty result as a rejection. The
        /// notice is prefixed with the WaybillNum property, because the parameter hides only
        /// MwbNum.
        /// </summary>
        public string VerifyTheData(string MwbNum) {
            var result = "";
            var dic = new Dictionary<string, object>();
            var sql = string.Format(@"select t.status from t_main_waybill t where t.mwb_num='{0}'", (MwbNum ?? "").Replace("'", "''"));
            dic = DataRequest.QueryDictionary(sql, null, true);
            if (!string.IsNullOrEmpty(dic["STATUS"].ToString()) && dic["STATUS"].ToString() == "2") {
                result = WaybillNum + Language.Get("Lang.CompletedOrder");
            }
            return result;
        }
        /// <summary>
        /// Finishes the selected main waybill after an OK/Cancel confirmation. Server codes 2 and 3
        /// leave everything as is and show a message. Any other code, including null, counts as
        /// success and calls Clear, which empties the grid and deselects the main waybill.
        /// </summary>
        public void Complete() {
            if (Converter.Convert<int?>(Id) == null) {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.MainWayBill"));
                return;
            }
            try {
                var value = new {
                    id = Converter.Convert<int?>(Id)
                };
                MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.CompletedOrder"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK) {
                    var valueJson = JsonConvert.SerializeObject(value);
                    var url = "/mainwaybill/finish";
                    var res = DataRequest.Post<int?>(url, valueJson, 300000);
                    //日志
                    _logger.Debug("完成总单接口：" + url + "参数:" + valueJson);
                    if (res.Status == "success") {
                        switch (res.Data) {
                            // 舱单有数据
                            case 2:
                                MessageBox.Show(Language.Get("Lang.PleaseCheck"));
                                break;
                            // 已完成
                            case 3:
                                MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.CompletedOrder"));
                                break;
                            default:
                                Primary.Utils.Toast.Show(Language.Get("Lang.UpdateSuccess"));
                                Clear();
                                break;
                        }
                    } else {
                        MessageBox.Show(Language.Get("Lang.RunFailed") + " " + res.Message);
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(Language.Get("Lang.DoFailed") + ex.Message);
            }

        }
        /// <summary>
        /// Requires a current Row, but it deletes every row whose IsSelected is true, and that set
        /// may not include Row. ToList never returns null, so the confirmation appears even when
        /// nothing is checked; an empty list is then posted.
        /// </summary>
        public void Delete() {
            if (Row == null) {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            var collect = (from i in this.Data.AsEnumerable()
                           where bool.Parse(i["IsSelected"].ToString())
                           select i["WaybillNum"].ToString()).ToList();
            if (collect != null) {
                MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK) {
                    // Each request entry carries the row's WaybillNum under the key id, for
                    // example [{"id":"W1"}].
                    List<object> items = new List<object>();
                    foreach (var item1 in collect) {
                        Dictionary<string, string> waybill = new Dictionary<string, string>();
                        waybill.Add("id", item1.ToString());
                        items.Add(waybill);
                    }
                    var deleteData = JsonConvert.SerializeObject(items);
                    var res = DataRequest.Post<int?>("/mainwaybill/deleteItem", deleteData, 300000);

                    if (res.Status == "success") {
                        // Rows are removed only after the server reports success. The index steps
                        // back after each removal so the row that slides into slot i is not
                        // skipped. The Idx values of the remaining rows are not renumbered.
                        for (int i = 0; i < this.Data.Rows.Count; i++) {
                            DataRow item = this.Data.Rows[i];
                            if (item["IsSelected"].ToString() == "True") {
                                this.Data.Rows.Remove(item);
                                i--;
                            }
                        }
                    } else {
                        MessageBox.Show(res.Message);
                    }
                }
                // Counters are recomputed even when the user cancels or the server fails, using
                // the same rules as in Query.
                var result2 = new DataView(this.Data);
                var table = result2.ToTable(true, new string[] { "WaybillNum", "PackageNum", "Weight" });
                PackagePieces = (from i in this.Data.AsEnumerable()
                                 where i["PackageNum"].ToString() == PackageNum
                                 select i["PackageNum"].ToString()).Count();
                PackageWeight = (from i in this.Data.AsEnumerable()
                                 where i["PackageNum"].ToString() == PackageNum
                                 select Converter.Convert<decimal>(i["Weight"])).Sum();

                PackageWaybillNum = (from i in table.AsEnumerable()
                                     where i["PackageNum"].ToString() == PackageNum
                                     select i["PackageNum"].ToString()).Count();

                TotalPieces = (from i in this.Data.AsEnumerable()
                               select i).Count();

                TotalWeight = (from i in this.Data.AsEnumerable()
                               select Converter.Convert<decimal>(i["Weight"])).Sum();
                TotalWaybillNum = (from i in table.AsEnumerable()
                                   select i).Count();
            }
        }
        /// <summary>
        /// Resets the session to its starting state: the grid is emptied in place, the main waybill
        /// and bag are forgotten, bag mode is turned back on and every counter is zeroed.
        /// Data.Clear keeps the same table object and columns, and WaybillNum and IsSuccess are not
        /// touched.
        /// </summary>
        public void Clear() {
            this.Data.Clear();
            Message = "";
            PackageNum = "";
            Id = null;
            MwbNum = "";
            IsChecked = true;
            WeightLimit = 0;
            SavePackageNum = "";
            PackagePieces = 0;
            PackageWaybillNum = 0;
            PackageWeight = 0;
            TotalPieces = 0;
            TotalWaybillNum = 0;
            TotalWeight = 0;
        }
        /// <summary>
        /// Shows the outbound settings dialog and, on a true result, raises a change notification
        /// named IsElectronicBalanceWeight. New bag rules reach Query through SettingValue, which
        /// is re-read on each access.
        /// </summary>
        public void Setting() {
            OutSettingWindow settingWindow = new OutSettingWindow();
            if (settingWindow.ShowDialog()==true) {
                RaisePropertyChanged("IsElectronicBalanceWeight");
            }
        }

        /// <summary>
        /// Reads the main waybill's bag and waybill lines from the database rather than from Data,
        /// so the export does not depend on what the grid currently holds.
        /// </summary>
        public void Export() {
            if (string.IsNullOrEmpty(MwbNum)) {
                MessageBox.Show(Language.Get("Lang.ChooseMwbNum"));
                return;
            }
            DataTable exportData;
            // The left joins keep the main waybill row even when it has no items, with null item
            // columns. The query also returns NAME and TRANSFER_NUM, which the header list below
            // does not include.
            var sql = string.Format(@"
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
                                         where m.mwb_num = '{0}'", MwbNum.Replace("'", "''"));
            // A null result means nothing came back, and the export stops with a notice.
            exportData = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            if (exportData == null) {
                System.Windows.MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> headers = new List<ExcelGridTextColumn>() {
                new ExcelGridTextColumn(Language.Get("Lang.MainWaybill"), "MWB_NUM"),
                new ExcelGridTextColumn(Language.Get("Lang.CheckOutDate"), "OUT_DATE"),
                new ExcelGridTextColumn(Language.Get("Lang.CheckOutSide"), "OUT_SITE"),
                new ExcelGridTextColumn(Language.Get("Lang.BagNumber"), "PACKAGE_NUM"),
                new ExcelGridTextColumn(Language.Get("Lang.Number"), "WAYBILL_NUM")
            };

            // The export window is shown modelessly and receives the table, headers and a
            // localized name through its view model.
            var export = new ExportWindow();
            (export.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = exportData;
            (export.DataContext as Controls.ViewModels.ExportViewModel).Columns = headers;
            (export.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.CheckOutMainWayBill");
            export.Show();


        }

        /// <summary>
        /// The template's single header text is the same localized label that Import maps to
        /// waybillNum, so a filled-in template can be read back by Import.
        /// </summary>
        public void DownloadTemplate() {
            List<ExcelGridTextColumn> headers = new List<ExcelGridTextColumn>() {
                new ExcelGridTextColumn(Language.Get("Lang.Number"), "WaybillNum")
            };
            ExportUtils.DownloadTemplate(headers, Language.Get("Lang.BatchImportNumberTemplate"));
        }

        /// <summary>
        /// The precondition depends on the mode: bag mode needs an active PackageNum, otherwise a
        /// selected MwbNum. Unlike Query, Import applies no bag rules or weight limit.
        /// </summary>
        public void Import() {
            string ImportMessage = "";
            if (IsChecked) {
                if (string.IsNullOrEmpty(PackageNum)) {
                    MessageBox.Show(Language.Get("Lang.ScanPackage"));
                    IsPackageFocus = true;
                    return;
                }
            } else {
                if (string.IsNullOrEmpty(MwbNum)) {
                    MessageBox.Show(Language.Get("Lang.ChooseMwbNum"));
                    IsPackageFocus = true;
                    return;
                }
            }
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Excel文件|*.xls;*.xlsx"; //设置要选择的文件的类型
            if (openFileDialog1.ShowDialog() == true) {

                // Maps the localized Number header to the column name waybillNum that the loop
                // reads.
                Dictionary<string, string> mapping = new Dictionary<string, string>();
                mapping.Add(Language.Get("Lang.Number"), "waybillNum");
                // Rows are processed on a BackgroundWorker, and Data rows are added inside
                // Dispatcher.Invoke because the grid is bound to that table. Per-row outcomes
                // accumulate in ImportMessage, which both handlers capture.
                var bg = new BackgroundWorker();
                bg.DoWork += (object sender, DoWorkEventArgs e) => {
                    try {
                        IsLoading = true;
                        var resultData = Primary.Utils.ExcelHelper.ExcelToTable(openFileDialog1.FileName, mapping, "");
                        for (int i = 0; i < resultData.Rows.Count; i++) {
                            string waybillNum = string.Empty;
                            var item = new Dictionary<string, object>();
                            // A blank cell leaves waybillNum empty, and the lookup still runs with
                            // an empty string.
                            if (!string.IsNullOrWhiteSpace(resultData.Rows[i]["waybillNum"].ToString())) {
                                waybillNum = resultData.Rows[i]["waybillNum"].ToString().Trim();
                            };
                            var queryDbPath = string.Format(@"
                                             select t.scale_weight,
                                                   t.transfer_num,
                                                   t.waybill_num,
                                                   t.pieces
                                              from t_order t
                                             where t.waybill_num =
                                                   '{0}' or t.transfer_num ='{1}'", waybillNum.Replace("'", "''"), waybillNum.Replace("'", "''"));


                            item = DataRequest.QueryDictionary(queryDbPath, null, true);
                            if (item["PIECES"] != null) {
                                // Sends Id and PackageNum as they stand and the untrimmed cell
                                // text as waybillNum, not the number returned by t_order.
                                var saveSendData = new {
                                    id = Id,
                                    packageNum = PackageNum,
                                    waybillNum = resultData.Rows[i]["waybillNum"] == null ? "" : resultData.Rows[i]["waybillNum"].ToString(),
                                };
                                var saveSendDataJson = JsonConvert.SerializeObject(saveSendData);
                                var res = DataRequest.Post<int?>("/mainwaybill/addItem", saveSendDataJson, 300000);
                                if (res.Status == "success") {
                                    switch (res.Data) {
                                        // 发货成功
                                        case 100:
                                            // Same row shape as Query's code 100 branch, but
                                            // OperatingTime uses DateTime.UtcNow and no message is
                                            // set. A success appends nothing to ImportMessage.
                                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                            DataRow row = this.Data.NewRow();
                                            row["IsSelected"] = false;
                                            row["Idx"] = this.Data.Rows.Count + 1;
                                            row["ID"] = res.Data;
                                            row["OperatingTime"] = DateTime.UtcNow;
                                            row["WaybillNum"] = Converter.Convert<string>(item["WAYBILL_NUM"]);
                                            row["TransferNum"] = Converter.Convert<string>(item["TRANSFER_NUM"]);
                                            row["PackageNum"] = PackageNum;
                                            row["Pieces"] = Converter.Convert<int>(item["PIECES"]);
                                            if (Converter.Convert<int>(item["PIECES"]) == 1) {
                                                row["MultiplePieces"] = 1;
                                            } else {
                                                row["MultiplePieces"] = 2;
                                            }
                                            row["Weight"] = Converter.Convert<decimal>(item["SCALE_WEIGHT"]);
                                            this.Data.Rows.Add(row);
                                            }));
                                            break;
                                        // 欠费
                                        case 1:
                                            ImportMessage = ImportMessage + waybillNum + Language.Get("Lang.Speech.CheckOut.MoneyRequired") + "\r\n";
                                            break;
                                        // 到件未到港
                                        case 2:
                                            ImportMessage = ImportMessage + waybillNum + Language.Get("Lang.Speech.CheckOut.PassRequired") + "\r\n";
                                            break;
                                        // 之前出舱,之前发货出库
                                        case 4:
                                        // Codes 3 and 4 share one message here, while Query speaks
                                        // a different text for each.
                                        case 3:
                                            ImportMessage = ImportMessage + waybillNum + Language.Get("Lang.Bagged") + "\r\n";
                                            break;
                                        // 到件未领取, 到港未领取
                                        case 5:
                                            // Adds the row and marks rows matching this trimmed
                                            // cell value as MultiplePieces 3. It then appends the
                                            // success phrase with no line break, so the next entry
                                            // continues on the same line.
                                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                            DataRow row1 = this.Data.NewRow();
                                            row1["IsSelected"] = false;
                                            row1["Idx"] = this.Data.Rows.Count + 1;
                                            row1["ID"] = res.Data;
                                            row1["OperatingTime"] = DateTime.UtcNow;
                                            row1["WaybillNum"] = Converter.Convert<string>(item["WAYBILL_NUM"]);
                                            row1["TransferNum"] = Converter.Convert<string>(item["TRANSFER_NUM"]);
                                            row1["PackageNum"] = PackageNum;
                                            row1["Pieces"] = Converter.Convert<int>(item["PIECES"]);
                                            if (Converter.Convert<int>(item["PIECES"]) == 1) {
                                                row1["MultiplePieces"] = 1;
                                            } else {
                                                row1["MultiplePieces"] = 2;
                                            }
                                            row1["Weight"] = Converter.Convert<decimal>(item["SCALE_WEIGHT"]);
                                            this.Data.Rows.Add(row1);

                                            foreach (DataRow row2 in this.Data.Rows) {
                                                if (Converter.Convert<string>(row2["WaybillNum"]) == waybillNum) {
                                                    row2["MultiplePieces"] = 3;
                                                }
                                            }
                                            }));
                                            Message = Speech.Setting.CheckOut.InputSuccess;
                                            ImportMessage = ImportMessage + waybillNum + Message;
                                            break;
                                        // For codes 6 and 7, Message changes only when
                                        // IsReadOutVoice is on; otherwise the previous Message is
                                        // appended. These branches also add no line break, and
                                        // only code 7 speaks.
                                        case 6:
                                            if (SettingValue.IsReadOutVoice) {
                                                IsSuccess = false;
                                                Message = Speech.Setting.CheckOut.ServiceReject;
                                            }
                                            ImportMessage = ImportMessage + waybillNum + Message;
                                            break;
                                        case 7:
                                            if (SettingValue.IsReadOutVoice) {
                                                IsSuccess = false;
                                                Message = Language.Get("Lang.CannotBeAdded");
                                                Speech.SpeakAsync(Message);
                                            }
                                            ImportMessage = ImportMessage + waybillNum + Message;
                                            break;
                                        default:
                                            break;
                                    }
                                } else {
                                    ImportMessage = ImportMessage + waybillNum + res.Message + "\r\n";
                                }
                            } else {
                                // Orders not found are listed with a not-exist notice, and the
                                // loop moves on to the next row.
                                ImportMessage = ImportMessage + waybillNum + Language.Get("Lang.Alert.NotExist", "Lang.Order") + "\r\n";
                                continue;
                            }
                        }
                        // e.Result is set only when the whole loop finishes. An exception shows
                        // its message box from the worker and leaves e.Result null, which
                        // suppresses the summary window.
                        e.Result = ImportMessage;
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message);
                    }
                };
                // Runs after the worker finishes. It displays ImportMessage through the closure
                // and uses e.Result only to decide whether anything was reported.
                bg.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) => {
                    if (e.Result != null && !string.IsNullOrWhiteSpace(e.Result.ToString().Trim())) {
                        var text = new TextWindow();
                        text.TextLanguage = "c#";
                        text.ShowLineNumbers = true;
                        text.Width = 800;
                        text.Height = 500;
                        text.IsEditable = true;
                        text.Text = ImportMessage;
                        text.ShowDialog();
                    }
                    IsLoading = false;
                    // Publishes a fresh copy of Data to the grid, then rebuilds the counters as in
                    // Query; table.Rows.Count gives the same number as the Count used there.
                    this.Data = this.Data.DefaultView.ToTable();
                    var view = new DataView(this.Data);
                    var table = view.ToTable(true, new string[] { "WaybillNum", "PackageNum", "Weight" });
                    PackagePieces = (from i in this.Data.AsEnumerable()
                                     where i["PackageNum"].ToString() == PackageNum
                                     select i["PackageNum"].ToString()).Count();
                    PackageWeight = (from i in this.Data.AsEnumerable()
                                     where i["PackageNum"].ToString() == PackageNum
                                     select Core.Proxy.Converter.Convert<decimal>(i["Weight"])).Sum();
                    PackageWaybillNum = (from i in table.AsEnumerable()
                                         where i["PackageNum"].ToString() == PackageNum
                                         select i["PackageNum"].ToString()).Count();

                    TotalPieces = (from i in this.Data.AsEnumerable()
                                   select i).Count();
                    TotalWeight = (from i in this.Data.AsEnumerable()
                                   select Core.Proxy.Converter.Convert<decimal>(i["Weight"])).Sum();
                    TotalWaybillNum = table.Rows.Count;
                };
                bg.RunWorkerAsync();
            }
        }
        #endregion
    }
}
