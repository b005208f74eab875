/*
 * Runs a transit site's receiving screen, where bags are scanned first and then the waybills
 * inside the current bag. Scan sorts each input. A bag the server knows loads its detail rows and
 * batch, a number matching an outgoing bag rule asks for a batch in a dialog, and anything else
 * counts as a waybill of the bag last accepted in SaveBagNumber. DataTableBag lists the bags,
 * DataTableBagDetail shows one bag's rows, and SaveData keeps rows of bags switched away from,
 * merged again as the user moves between bags. Save turns every listed bag and its rows into one
 * JSON post and closes the window on success.
 */
using BRIVABEX.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.WIN;
using Primary.ViewModels.WIN;


namespace Primary.ViewModels
{
    ///<summary>
    ///中转站点配载_按袋号扫描
    /// </summary>
    public class SiteForwardingScanReceptionViewModel : NotificationObject
    {
        /// <summary>
        /// Batch of the bag being accepted. It is set from the server lookup or from the batch
        /// dialog, and DataTableBagAdd copies it into each new bag row.
        /// </summary>
        private string _batchNum;

        /// <summary>
        ///上传批次
        /// </summary>
        public string BatchNum
        {
            get { return _batchNum; }
            set
            {
                _batchNum = value;
                this.RaisePropertyChanged(() => this.BatchNum);
            }
        }

        /// <summary>
        /// Distinct batches seen so far, kept unique by Name. Scan appends to it and hands the same
        /// list to the batch dialog. Adding items raises no notification; only replacing the whole
        /// list does.
        /// </summary>
        private List<StringEntry> _batchData;

        /// <summary>
        ///上传批次
        /// </summary>
        public List<StringEntry> BatchData
        {
            get { return _batchData; }
            set
            {
                _batchData = value;
                this.RaisePropertyChanged(() => this.BatchData);
            }

        }

        /// <summary>
        /// Reads the stored pre-setting model again on every access, so changed bag rules take
        /// effect on the next scan.
        /// </summary>
        private OrderInputPreSettingModel SettingValue
        {
            get
            {
                return SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }

        /// <summary>
        /// When true, scanning a waybill takes one received piece off instead of adding one, and
        /// waybills not in the bag are refused.
        /// </summary>
        private bool _isCheckded = false;
        public bool IsCheckded
        {
            get { return _isCheckded; }
            set
            {
                _isCheckded = value;
                this.RaisePropertyChanged(() => this.IsCheckded);
            }
        }

        private DataRowView _bagRow;

        /// <summary>
        ///袋列表数据
        /// </summary>
        public DataRowView BagRow
        {
            get { return _bagRow; }
            set
            {
                _bagRow = value;
                this.RaisePropertyChanged(() => this.BagRow);
            }
        }

        /// <summary>
        /// Text of the scan box. IsBag and DataTableBagAdd read it again after Scan has chosen the
        /// bag path, so it must still hold the bag number until IsBag clears it at the end.
        /// </summary>
        private string _wayBillNumber;

        /// <summary>
        ///扫描单号
        /// </summary>
        public string WayBillNumber
        {
            get { return _wayBillNumber; }
            set
            {
                _wayBillNumber = value;
                this.RaisePropertyChanged(() => this.WayBillNumber);
            }
        }

        /// <summary>
        /// Bag number last accepted by IsBag. Later waybill scans are filed under this bag, and
        /// scanning the same number again straight away is refused.
        /// </summary>
        private string _saveBagNumber;

        /// <summary>
        ///中转站点发货_袋号
        /// </summary>
        public string SaveBagNumber
        {
            get { return _saveBagNumber; }
            set
            {
                _saveBagNumber = value;
                this.RaisePropertyChanged(() => this.SaveBagNumber);
            }
        }

        /// <summary>
        /// Save and Close take the window from the command parameter; Save sets its DialogResult on
        /// success and Close closes it.
        /// </summary>
        public DelegateCommand<Window> SavaCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand DetailedCommand { get; private set; }
        public DelegateCommand ChooseCommand { get; private set; }
        public DelegateCommand ScanWayBillNumberCommand { get; private set; }
        public DelegateCommand SelectedChangeCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedDetailCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }

        /// <summary>
        /// Result of the last ScanByBagNum call, one row per waybill of that bag. IsBag copies it
        /// into the visible detail or appends it to SaveData.
        /// </summary>
        private DataTable _scanData;

        /// <summary>
        ///扫描的数据
        /// </summary>
        public DataTable ScanData
        {
            get { return _scanData; }
            set
            {
                _scanData = value;
                this.RaisePropertyChanged(() => this.ScanData);
            }
        }

        /// <summary>
        /// One row per accepted bag, with the columns defined in the constructor. After
        /// DataTableBagAdd or SelectBagByBagNum, only rows with the chosen bag number stay checked.
        /// </summary>
        private DataTable _dataTableBag;

        /// <summary>
        ///袋数据
        /// </summary>
        public DataTable DataTableBag
        {
            get { return _dataTableBag; }
            set
            {
                _dataTableBag = value;
                this.RaisePropertyChanged(() => this.DataTableBag);
            }
        }

        /// <summary>
        /// Rows of the bag now on screen, with BAG_NUM, WAYBILL_NUM, SEND_PIECES, RECEIVE_PIECES
        /// and MATCH_STATUS. Scan edits piece counts here directly, and IsBag and SelectBagByBagNum
        /// replace the whole table when the bag changes.
        /// </summary>
        private DataTable _dataTableBagDetail;

        /// <summary>
        ///袋明细数据
        /// </summary>
        public DataTable DataTableBagDetail
        {
            get { return _dataTableBagDetail; }
            set
            {
                _dataTableBagDetail = value;
                this.RaisePropertyChanged(() => this.DataTableBagDetail);
            }
        }

        /// <summary>
        /// Null until a second bag is accepted. From then on it holds detail rows of every bag
        /// scanned so far, and it is rebuilt from a copy each time shown rows are merged into it.
        /// When IsBag first sets it, it is the same table object that was shown as the detail.
        /// </summary>
        private DataTable _saveData;

        /// <summary>
        ///保存数据
        /// </summary>
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                this.RaisePropertyChanged(() => this.SaveData);
            }
        }

        private string _receiveMemo;

        /// <summary>
        ///收货备注
        /// </summary>
        public string ReceiveMemo
        {
            get { return _receiveMemo; }
            set
            {
                _receiveMemo = value;
                this.RaisePropertyChanged(() => this.ReceiveMemo);
            }
        }

        /// <summary>
        /// The setter raises the change notification on every assignment, even of an unchanged
        /// value, so each reset to true after a scan signals the view again.
        /// </summary>
        private bool _isWaybillnumberFocus;
        public bool IsWaybillnumberFocus
        {
            get { return _isWaybillnumberFocus; }
            set
            {
                _isWaybillnumberFocus = value;
                this.RaisePropertyChanged(() => IsWaybillnumberFocus);
            }
        }

        private string _receive;

        /// <summary>
        ///收货人
        /// </summary>
        public string Receive
        {
            get { return _receive; }
            set
            {
                _receive = value;
                this.RaisePropertyChanged(() => this.Receive);
            }
        }

        private string _receiveSite;

        /// <summary>
        ///收货人站点
        /// </summary>
        public string ReceiveSite
        {
            get { return _receiveSite; }
            set
            {
                _receiveSite = value;
                this.RaisePropertyChanged(() => this.ReceiveSite);
            }
        }


        /// <summary>
        /// Wires the scan, selection, removal, save and close commands and defines the bag table's
        /// columns, which Scan, DataTableBagAdd and Save read by name.
        /// </summary>
        public SiteForwardingScanReceptionViewModel()
        {
            ScanWayBillNumberCommand = new DelegateCommand(Scan);
            SelectedChangeCommand = new DelegateCommand(SelectedRowChange);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            RemoveSelectedDetailCommand = new DelegateCommand(RemoveSelectedDetail);
            SavaCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            BatchData = new List<StringEntry>();
            DataTableBag = new DataTable();
            DataTableBag.Columns.Add("IsSelected", typeof(bool));//状态
            DataTableBag.Columns.Add("BatchNum", typeof(string));//上传批次
            DataTableBag.Columns.Add("BagNum", typeof(string));//袋号
            DataTableBag.Columns.Add("TotalCount", typeof(int));//总数
            DataTableBag.Columns.Add("MatchNumber", typeof(int));//符合数量
            DataTableBag.Columns.Add("Match", typeof(int));//是否符合 0未知/1符合/2不符合
            DataTableBag.Columns.Add("ReceivingMemo", typeof(string));//备注
                                                                      //默认填充收货人姓名
            Receive = Core.Proxy.Environmental.Name;
            //默认填充收货人站点
            ReceiveSite = Core.Proxy.Environmental.OrganizationName;
        }

        /// <summary>
        /// Handles one entry from the scan box as a bag or as a waybill. Known bags have their
        /// batch recorded and go through IsBag. Unknown numbers that match an outgoing bag rule get
        /// a batch from GetBatchNumberWindow. Everything else changes piece counts in the current
        /// bag's detail.
        /// </summary>
        public void Scan()
        {
            // Blank input is answered with a spoken prompt and reset, and no lookup is made.
            if (string.IsNullOrWhiteSpace(this.WayBillNumber))
            {
                WayBillNumber = "";
                Speech.SpeakAsync(Language.Get("Lang.PleaseScanningBarcode"));
                return;

            }

            // Repeating the bag just accepted is refused before any query, so the same bag is not
            // loaded twice in a row.
            if (SaveBagNumber == WayBillNumber.Trim())
            {
                Speech.SpeakAsync(Language.Get("Lang.Alert.Scanned", "Lang.Bag"));
                WayBillNumber = "";
                IsWaybillnumberFocus = true;
                return;
            }
            // A non-empty result means the number is a bag the server has marked as sent
            // (send_status 2). An empty result falls through to the bag-rule and waybill handling.
            ScanData = ScanByBagNum(WayBillNumber.Trim());
            if (ScanData.Rows.Count > 0)
            {
                string sql =
                @"select distinct (t.batch_num) batch_num
                                                  from t_site_forwarding t
                                                 where t.bag_num = ?
                                                ";
                // Looks up the batch of this bag with a bound parameter; the result is read
                // through the upper-case BATCH_NUM key.
                Dictionary<string, object> dic1 = Core.Proxy.DataRequest.QueryDictionary(sql, new object[] { WayBillNumber.Trim() }, true);
                if (dic1["BATCH_NUM"] != null)
                {
                    // Batches are kept distinct by Name. The first one is added directly, and
                    // later ones only when no entry has the same Name. For example, bags in
                    // batches B1, B1 and B2 leave two entries.
                    if (BatchData.Count == 0)
                    {
                        StringEntry batch = new StringEntry();
                        batch.Name = dic1["BATCH_NUM"].ToString();
                        batch.Value = dic1["BATCH_NUM"].ToString();
                        BatchData.Add(batch);   //新增批次

                    }
                    else
                    {
                        bool a = false;
                        foreach (StringEntry item in BatchData)
                        {
                            if (item.Name == dic1["BATCH_NUM"].ToString())
                            {

                                a = true;
                                break;
                            }
                        }
                        if (!a)//没有相同批次
                        {
                            StringEntry batch = new StringEntry();
                            batch.Name = dic1["BATCH_NUM"].ToString();
                            batch.Value = dic1["BATCH_NUM"].ToString();
                            BatchData.Add(batch);    //新增批次
                        }
                    }

                }
                // BatchNum has to be set before IsBag runs, because DataTableBagAdd copies it into
                // the new bag row.
                BatchNum = dic1["BATCH_NUM"] == null ? null : dic1["BATCH_NUM"].ToString();
                IsBag();
            }
            else
            {

                // A number the server does not know may still be a bag if it matches an outgoing
                // bag rule; in that case the batch is chosen by hand.
                if (BagRuleByBagNum(WayBillNumber.Trim()))
                {

                    GetBatchNumberWindow getBatchNumberWindow = new GetBatchNumberWindow();
                    (getBatchNumberWindow.DataContext as GetBatchNumberViewModel).BatchData = BatchData;
                    // Only a confirmed dialog goes on to IsBag with the chosen batch. Closing the
                    // dialog any other way drops the scan and clears the box.
                    if (getBatchNumberWindow.ShowDialog() == true)
                    {
                        // ScanData is empty on this path, so IsBag accepts the bag with no detail
                        // rows and its bag row gets a TotalCount of 0.
                        BatchNum = (getBatchNumberWindow.DataContext as GetBatchNumberViewModel).BatchNumber;

                        IsBag();
                        return;
                    }
                    WayBillNumber = "";
                    IsWaybillnumberFocus = true;
                    return;
                }
                else
                {
                    // Without an accepted bag a waybill has nowhere to go, so it is refused with a
                    // spoken hint and the scan box keeps its text.
                    if (string.IsNullOrEmpty(this.SaveBagNumber))
                    {
                        Speech.SpeakAsync(Language.Get("Lang.ScanPackage"));
                        return;
                    }

                }
                try
                {

                    // WaybillNumberRule may map the scanned code to another number. When it
                    // returns one, that number replaces the input and is used for every later
                    // lookup in this scan.
                    var returnNo = WaybillNumberRule.ReturnNo(this.WayBillNumber.Trim());
                    if (!string.IsNullOrEmpty(returnNo))
                    {
                        WayBillNumber = returnNo;
                    }
                    // Only presence matters here; the loop below applies the change to every row
                    // that carries this waybill.
                    List<DataRow> row = DataTableBagDetail.AsEnumerable().Where(i => i["WAYBILL_NUM"].ToString() == WayBillNumber.Trim()).ToList();

                    if (row.Count > 0)
                    {
                        for (int i = 0; i < DataTableBagDetail.Rows.Count; i++)
                        {
                            if (Converter.Convert<string>(DataTableBagDetail.Rows[i]["WAYBILL_NUM"]) == WayBillNumber.Trim())
                            {
                                // A missing RECEIVE_PIECES value counts as 0.
                                var pieces = Converter.Convert<int?>(DataTableBagDetail.Rows[i]["RECEIVE_PIECES"]) == null ? 0 : Converter.Convert<int?>(DataTableBagDetail.Rows[i]["RECEIVE_PIECES"]);

                                // In removal mode the count goes down by one and never below zero:
                                // 3 becomes 2, 1 becomes 0, and 0 is refused with a spoken
                                // warning. Otherwise the count goes up by one.
                                if (IsCheckded)
                                {
                                    if (pieces == 0)
                                    {
                                        Speech.SpeakAsync(Language.Get("Lang.canNotScanning"));
                                        WayBillNumber = "";
                                        IsWaybillnumberFocus = true;
                                        return;
                                    }
                                    else if (pieces == 1)
                                    {
                                        DataTableBagDetail.Rows[i]["RECEIVE_PIECES"] = 0;
                                    }
                                    else
                                    {
                                        DataTableBagDetail.Rows[i]["RECEIVE_PIECES"] = pieces - 1;
                                    }

                                }
                                else
                                {
                                    DataTableBagDetail.Rows[i]["RECEIVE_PIECES"] = pieces + 1;

                                }
                            }
                        }

                    }
                    else
                    {
                        // A waybill that is not in the bag cannot be taken off, so removal mode
                        // rejects it. Otherwise it joins the current bag as an extra row with 0
                        // sent and 1 received.
                        if (IsCheckded)
                        {
                            Speech.SpeakAsync(Language.Get("Lang.ScanFailed") + Language.Get("Lang.NoData"));
                            WayBillNumber = "";
                            IsWaybillnumberFocus = true;
                            return;
                        }
                        DataRow dr = DataTableBagDetail.NewRow();
                        dr["BAG_NUM"] = SaveBagNumber;
                        dr["WAYBILL_NUM"] = WayBillNumber.Trim();
                        dr["SEND_PIECES"] = 0;
                        dr["RECEIVE_PIECES"] = 1;
                        DataTableBagDetail.Rows.Add(dr);
                    }

                    string sql;
                    sql = string.Format(
                    @"select o.des from t_order o where o.waybill_num=?");
                    // Reads the order's DES text for the spoken confirmation; a null value gives
                    // the plain success message.
                    Dictionary<string, object> dic = Core.Proxy.DataRequest.QueryDictionary(sql, new object[] { WayBillNumber.Trim() }, true);
                    if (dic["DES"] != null)
                    {
                        Speech.SpeakAsync(dic["DES"].ToString() + Language.Get("Lang.ScanSuccess"));
                    }
                    else
                    {
                        Speech.SpeakAsync(Language.Get("Lang.ScanSuccess"));
                    }
                    // Match status is worked out again for every row after each scan: 1 when sent
                    // equals received pieces, otherwise 2. A waybill sent 2 and received 1 shows 2
                    // until its second piece is scanned.
                    foreach (DataRow item in DataTableBagDetail.Rows)
                    {
                        if (Converter.Convert<int>(item["SEND_PIECES"]) == Converter.Convert<int>(item["RECEIVE_PIECES"]))
                        {
                            item["MATCH_STATUS"] = 1;
                        }
                        else
                        {
                            item["MATCH_STATUS"] = 2;
                        }
                    }
                    //对应袋表字段赋值
                    foreach (DataRow item in DataTableBag.Rows)
                    {
                        if (Converter.Convert<bool>(item["IsSelected"]))
                        {
                            // MatchNumber becomes the number of detail rows, not the number of
                            // matched rows, so Match turns to 2 only when the row count differs
                            // from TotalCount. For example, a bag with TotalCount 3 that gains an
                            // extra scanned waybill has 4 rows and gets Match 2.
                            item["MatchNumber"] = DataTableBagDetail.Rows.Count;
                            if (Converter.Convert<int>(item["TotalCount"]) == Converter.Convert<int>(item["MatchNumber"]))
                            {
                                item["Match"] = 1;
                            }
                            else
                            {
                                item["Match"] = 2;
                            }
                        }
                    }
                    // Clearing and refocusing prepare the box for the next waybill.
                    WayBillNumber = "";
                    IsWaybillnumberFocus = true;
                }
                catch (Exception e1)
                {
                    // Any failure during waybill handling is shown as a message, and the input box
                    // is cleared.
                    string s = e1.Message;
                    MessageBox.Show(s);
                    WayBillNumber = "";
                    IsWaybillnumberFocus = true;

                }
            }
        }

        //录入袋号获取对应数据
        public void IsBag()
        {

            //判断表格中是否还有数据-----扫描第二个袋号
            if (DataTableBag.Rows.Count > 0)
            {
                // Accepts the bag number still held in WayBillNumber. Once any bag is listed, both
                // branches ask for confirmation before switching, and cancelling leaves all tables
                // unchanged. A bag already listed is reselected; a new one is stored, loaded and
                // appended as the only checked row.
                List<DataRow> hasbag = DataTableBag.AsEnumerable().Where(i => i["BagNum"].ToString() == WayBillNumber.Trim()).ToList();
                //2.1在表格中包含这个袋号
                if (hasbag.Count > 0)
                {

                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmChangeBagSign"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Cancel)
                    {
                        WayBillNumber = "";
                        IsWaybillnumberFocus = true;
                        return;
                    }
                    // Reselecting a listed bag switches the detail view to it without adding a bag
                    // row.
                    SelectBagByBagNum(WayBillNumber.Trim());

                }
                else//2.2不包含
                {
                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmChangeBagSign"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Cancel)
                    {
                        WayBillNumber = "";
                        IsWaybillnumberFocus = true;
                        return;
                    }
                    // On the first switch, the shown detail table itself becomes SaveData. The new
                    // bag's rows are copied in as a separate table, so the two do not share rows.
                    if (SaveData == null)
                    {
                        SaveData = DataTableBagDetail;
                        DataTableBagDetail = ScanData.DefaultView.ToTable();
                    }
                    else
                    {

                        var row2 = SaveData.AsEnumerable().Where(i => i["BAG_NUM"].ToString() == WayBillNumber.Trim()).ToList();


                        if (row2.Count > 0)//如果保存数据里有这个袋号，之前扫描过
                        {

                            // Rows stored earlier for this bag are shown as a copy, so edits to
                            // them stay apart from SaveData until a later merge.
                            DataTableBagDetail = row2.CopyToDataTable();

                        }
                        else
                        {

                            // The shown rows are merged into a copy of SaveData. A row whose
                            // WAYBILL_NUM cell compares equal with == to a stored one overwrites
                            // that row's counts and status; any other row is appended. The copy
                            // replaces SaveData only after the loop.
                            DataTable dt = SaveData.Copy();
                            for (int i = 0; i < DataTableBagDetail.Rows.Count; i++)
                            {
                                bool b = false;
                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    if (dt.Rows[j]["WAYBILL_NUM"] == DataTableBagDetail.Rows[i]["WAYBILL_NUM"])
                                    {
                                        dt.Rows[j]["SEND_PIECES"] = DataTableBagDetail.Rows[i]["SEND_PIECES"];
                                        dt.Rows[j]["RECEIVE_PIECES"] = DataTableBagDetail.Rows[i]["RECEIVE_PIECES"];
                                        dt.Rows[j]["MATCH_STATUS"] = DataTableBagDetail.Rows[i]["MATCH_STATUS"];
                                        b = true;
                                    }
                                    if (b)
                                    {
                                        break;
                                    }
                                }
                                if (!b)
                                {
                                    dt.Rows.Add(DataTableBagDetail.Rows[i].ItemArray);
                                }

                            }

                            // The new bag's query rows become the detail. A bag that came through
                            // the rule dialog has none, so the old detail is emptied instead; its
                            // rows were already copied into dt.
                            if (ScanData.Rows.Count > 0)
                            {
                                DataTableBagDetail = ScanData;
                            }
                            else
                            {

                                DataTableBagDetail.Clear();
                            }

                            SaveData = dt;

                        }

                    }
                    // The new bag row reads WayBillNumber and the detail row count, so it has to
                    // come after the detail table is replaced.
                    DataTableBagAdd();
                }
            }
            else//扫描第一个袋号
            {


                // First bag: its query rows are copied into the detail, and SaveData stays null
                // until another bag is accepted.
                DataTableBagDetail = ScanData.DefaultView.ToTable();

                DataTableBagAdd();
            }
            Speech.SpeakAsync(Speech.Setting.Forward.InputSuccess);
            // Recording the accepted bag here lets later waybill scans file under it and blocks an
            // immediate rescan.
            SaveBagNumber = WayBillNumber.Trim();
            WayBillNumber = "";
            IsWaybillnumberFocus = true;
        }

        /// <summary>
        /// Returns one row per waybill of the bag, summing pieces from t_site_forwarding_item for
        /// bags whose t_site_forwarding header has send_status 2. nvl turns missing sums into 0,
        /// and decode sets MATCH_STATUS to 1 when the sums are equal and 2 otherwise. For example,
        /// 3 sent and none received gives 3, 0 and 2. The bag number goes into the SQL text with
        /// single quotes doubled, so a quote stays inside the string literal.
        /// </summary>
        public DataTable ScanByBagNum(string bagNum)
        {
            #region 总体-SQL
            string queryCollectSql = string.Format(
            @"
                                            select t.bag_num,
                                                    t.waybill_num,
                                                    nvl(sum(t.send_pieces),0) send_pieces,
                                                    nvl(sum(t.receive_pieces),0) receive_pieces,
                                                    decode(nvl(sum(t.send_pieces), 0),  nvl(sum(t.receive_pieces),0), 1, 2) MATCH_STATUS
                                               from t_site_forwarding s, t_site_forwarding_item t
                                                      where s.bag_num = t.bag_num
                                                        and s.send_status = 2
                                                        and t.bag_num = '{0}' group by t.waybill_num, t.bag_num", bagNum == null ? null : bagNum.Replace("'", "''"));
            #endregion

            DataTable data = Core.Proxy.DataRequest.Query(queryCollectSql, DataColumnUtils.IsSelectedDefaultFalse);
            return data;
        }

        /// <summary>
        /// Tests the trimmed WayBillNumber, the same value callers pass in, against every rule of
        /// type Out with a non-blank pattern, and returns true at the first match. IsMatch finds
        /// the pattern anywhere in the text unless the pattern is anchored. No rules, or no match,
        /// gives false.
        /// </summary>
        public bool BagRuleByBagNum(string bagNum)
        {
            foreach (DataRow item in SettingValue.BagRuleData.Rows)
            {
                string rule = Core.Proxy.Converter.Convert<string>(item["BagRule"]);
                if (!string.IsNullOrWhiteSpace(rule) && Converter.Convert<string>(item["BagType"]) == "Out")
                {
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(rule);
                    if (re.IsMatch(WayBillNumber.Trim()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// IsSelected列改变
        /// </summary>
        public void SelectedRowChange()
        {
            // Takes the bag numbers of all checked rows and opens the first in table order;
            // SelectBagByBagNum then unchecks the rest. Nothing happens while SaveData is still
            // null.
            List<object> model = DataTableBag.AsEnumerable().Where(i => Core.Proxy.Converter.Convert<bool>(
           i["IsSelected"])).Select(i => i["BagNum"]).ToList();
            if (model.Count > 0 && SaveData != null)
            {
                SelectBagByBagNum(model[0].ToString());
            }

        }


        /// <summary>
        /// 选中编号袋数据
        /// </summary>
        public void SelectBagByBagNum(string bagNum)
        {
            // Switches the detail view to bagNum. When SaveData already holds that bag, the shown
            // rows are merged into a copy of SaveData first, so counts scanned for the bag being
            // left are kept. The new bag's rows are then taken from the merged copy.
            List<DataRow> row2 = SaveData.AsEnumerable().Where(i => i["BAG_NUM"].ToString() == bagNum).ToList();

            if (row2.Count > 0)//如果保存数据里有这个袋号，之前扫描过
            {
                // Same merge as MergeDetailInto: the first row with an equal WAYBILL_NUM cell
                // takes the shown counts and status, and unmatched rows are appended.
                DataTable dt = SaveData.Copy();
                for (int i = 0; i < DataTableBagDetail.Rows.Count; i++)
                {
                    bool b = false;
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        if (dt.Rows[j]["WAYBILL_NUM"] == DataTableBagDetail.Rows[i]["WAYBILL_NUM"])
                        {
                            dt.Rows[j]["SEND_PIECES"] = DataTableBagDetail.Rows[i]["SEND_PIECES"];
                            dt.Rows[j]["RECEIVE_PIECES"] = DataTableBagDetail.Rows[i]["RECEIVE_PIECES"];
                            dt.Rows[j]["MATCH_STATUS"] = DataTableBagDetail.Rows[i]["MATCH_STATUS"];
                            b = true;
                        }
                        if (b)
                        {
                            break;
                        }
                    }
                    if (!b)
                    {
                        dt.Rows.Add(DataTableBagDetail.Rows[i].ItemArray);
                    }

                }
                SaveData = dt;
                // The grid is rebuilt from the merged rows of this bag, so edits merged just above
                // for this same bag appear in it.
                DataTableBagDetail = dt.AsEnumerable().Where(i => i["BAG_NUM"].ToString() == bagNum).ToList().CopyToDataTable();
            }
            else//如果保存数据没有这个袋号，= 多加一个数据集，和袋数据中数据相同
            {
                // The bag has no rows in SaveData yet. The visible detail rows are merged first, so
                // a bag shown now keeps its counts. Otherwise the scan query result is appended
                // whole and also becomes the visible detail table.
                DataTable dt = SaveData.Copy();
                MergeDetailInto(dt);
                List<DataRow> merged = dt.AsEnumerable().Where(i => i["BAG_NUM"].ToString() == bagNum).ToList();
                if (merged.Count > 0)
                {
                    DataTableBagDetail = merged.CopyToDataTable();
                }
                else
                {
                    for (int i = 0; i < ScanData.Rows.Count; i++)
                    {
                        dt.Rows.Add(ScanData.Rows[i].ItemArray);
                    }
                    DataTableBagDetail = ScanData;
                }
                SaveData = dt;
            }
            // Leaves only rows of bagNum checked, keeping the bag list in step with the detail
            // view.
            foreach (DataRow item in DataTableBag.Rows)
            {
                if (Core.Proxy.Converter.Convert<string>(item["BagNum"]) == bagNum)
                {
                    item["IsSelected"] = true;
                }
                else
                {
                    item["IsSelected"] = false;
                }
            }
        }


        /// <summary>
        /// Merges the shown detail rows into dt in place. For each row, the first dt row whose
        /// WAYBILL_NUM cell compares equal with == takes its SEND_PIECES, RECEIVE_PIECES and
        /// MATCH_STATUS; with no such row, the whole row is appended. Matching looks at the waybill
        /// only, not BAG_NUM. The rows are added by ItemArray position, so dt must have the detail
        /// table's column order.
        /// </summary>
        private void MergeDetailInto(DataTable dt)
        {
            for (int i = 0; i < DataTableBagDetail.Rows.Count; i++)
            {
                bool b = false;
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    if (dt.Rows[j]["WAYBILL_NUM"] == DataTableBagDetail.Rows[i]["WAYBILL_NUM"])
                    {
                        dt.Rows[j]["SEND_PIECES"] = DataTableBagDetail.Rows[i]["SEND_PIECES"];
                        dt.Rows[j]["RECEIVE_PIECES"] = DataTableBagDetail.Rows[i]["RECEIVE_PIECES"];
                        dt.Rows[j]["MATCH_STATUS"] = DataTableBagDetail.Rows[i]["MATCH_STATUS"];
                        b = true;
                        break;
                    }
                }
                if (!b)
                {
                    dt.Rows.Add(DataTableBagDetail.Rows[i].ItemArray);
                }
            }
        }

        /// <summary>
        /// 删除选中
        /// </summary>
        public void RemoveSelectedItem()
        {
            // Deletes every checked bag row together with its stored detail rows; an empty bag
            // list only shows a prompt. Exceptions, such as an IsSelected value that bool.Parse
            // cannot read, end in a message box.
            try
            {
                if (DataTableBag.Rows.Count == 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The checked rows are collected into a list first, so they can be removed from
                // DataTableBag inside the loop.
                List<DataRow> rows = DataTableBag.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in rows)
                {
                    if (SaveData != null)
                    {
                        for (int i = 0; i < SaveData.Rows.Count; i++)
                        {
                            if (SaveData.Rows[i]["BAG_NUM"].ToString() == item["BagNum"].ToString())
                            {

                                SaveData.Rows.Remove(SaveData.Rows[i]);
                            }
                            else
                            {
                                DataTableBagDetail.Clear();
                                break;
                            }
                        }
                    }
                    else //如果保存数据为null则清空
                    {
                        // Before a second bag exists, the only detail is the one on screen, so
                        // removing a bag empties it.
                        DataTableBagDetail.Clear();
                    }

                    DataTableBag.Rows.Remove(item);
                }


            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// 添加表格数据
        /// </summary>
        public void DataTableBagAdd()
        {
            // Appends a checked row for the bag in WayBillNumber with the current batch.
            // TotalCount and MatchNumber both start at the detail row count, so Match starts at 1.
            // A bag loaded with 5 waybills gets 5, 5 and 1; one accepted by rule gets 0, 0 and 1.
            DataRow dr = DataTableBag.NewRow();
            dr["IsSelected"] = true;
            dr["BatchNum"] = BatchNum;
            dr["BagNum"] = WayBillNumber.Trim();
            dr["TotalCount"] = DataTableBagDetail.Rows.Count;
            dr["MatchNumber"] = DataTableBagDetail.Rows.Count;
            dr["Match"] = 1;
            DataTableBag.Rows.Add(dr);
            // The other bags are then unchecked, so the new bag is the only selection.
            foreach (DataRow item in DataTableBag.Rows)
            {
                if (Core.Proxy.Converter.Convert<string>(item["BagNum"]) == WayBillNumber.Trim())
                {
                    item["IsSelected"] = true;
                }
                else
                {
                    item["IsSelected"] = false;
                }
            }
        }

        /// <summary>
        /// 删除明细表选中
        /// </summary>
        public void RemoveSelectedDetail()
        {
            // Deletes checked detail rows from the view and rows with the same bag and waybill
            // from SaveData; an empty detail only shows a prompt. Exceptions are shown as
            // messages.
            try
            {
                if (DataTableBagDetail.Rows.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Collected into a list first, so the rows can be removed while looping.
                List<DataRow> rows = DataTableBagDetail.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in rows)
                {
                    bool b = false;
                    if (SaveData != null)
                    {
                        for (int j = 0; j < SaveData.Rows.Count; j++)
                        {
                            if (SaveData.Rows[j]["BAG_NUM"].ToString() == item["BAG_NUM"].ToString() && SaveData.Rows[j]["WAYBILL_NUM"].ToString() == item["WAYBILL_NUM"].ToString())
                            {

                                SaveData.Rows.Remove(SaveData.Rows[j]);
                            }
                        }
                    }

                    DataTableBagDetail.Rows.Remove(item);
                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Posts one update per listed bag, each with the receiver, site, memo, receiveStatus 2 and
        /// its item rows. A bag with Match 2 needs confirmation, and cancelling any one of them
        /// abandons the whole save with nothing posted. An empty bag list only shows a prompt.
        /// </summary>
        public void Save(Window win)
        {
            if (DataTableBag.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
            }
            else
            {

                try
                {
                    List<SiteForwardingEditViewModel.SiteForwardingUpdateParam> lists = new List<SiteForwardingEditViewModel.SiteForwardingUpdateParam>();
                    foreach (DataRow item in DataTableBag.Rows)
                    {
                        if (Converter.Convert<int>(item["Match"].ToString()) == 2)
                        {

                            // The bag number leads the prompt so the user can tell which bag does
                            // not match.
                            MessageBoxResult result = MessageBox.Show(item["BagNum"].ToString() + ":" + Language.Get("Lang.Alert.CheckDocumentsWithBag"), Language.Get("Lang.HintInformation"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                            if (result == MessageBoxResult.Cancel)
                            {
                                return;
                            }
                        }
                        SiteForwardingEditViewModel.SiteForwardingUpdateParam siteForwardingUpdateParam = new SiteForwardingEditViewModel.SiteForwardingUpdateParam();
                        siteForwardingUpdateParam.batchNum = item["BatchNum"].ToString();
                        siteForwardingUpdateParam.bagNum = item["BagNum"].ToString();
                        siteForwardingUpdateParam.receiveSite = this.ReceiveSite;
                        siteForwardingUpdateParam.receiver = this.Receive;
                        siteForwardingUpdateParam.receiveMemo = item["ReceivingMemo"].ToString();
                        siteForwardingUpdateParam.receiveStatus = 2;
                        // Clone copies only the schema, so rows taken from SaveData or the view
                        // can be added to it by ItemArray.
                        DataTable dtTemp = DataTableBagDetail.Clone();
                        // The rows sent for a bag come from the visible detail table when it shows
                        // that bag, else from SaveData when that bag was saved
                        // there. Otherwise they come from the visible detail table, which holds
                        // the current bag when only one bag was scanned.
                        if (SaveData == null)
                        {
                            dtTemp = DataTableBagDetail.DefaultView.ToTable();
                        }
                        else
                        {
                            List<DataRow> rowTemp = SaveData.AsEnumerable().Where(i => i["BAG_NUM"].ToString() == item["BagNum"].ToString()).ToList();
                            List<DataRow> rowShown = DataTableBagDetail.AsEnumerable().Where(i => i["BAG_NUM"].ToString() == item["BagNum"].ToString()).ToList();
                            if (rowShown.Count > 0)
                            {
                                rowTemp = rowShown;
                            }
                            if (rowTemp.Count > 0)//如果保存数据里有这个袋号，之前扫描过
                            {
                                foreach (DataRow item1 in rowTemp)
                                {
                                    dtTemp.Rows.Add(item1.ItemArray);
                                }
                            }
                            else
                            {
                                dtTemp = DataTableBagDetail.DefaultView.ToTable();
                            }
                        }

                        // receiveResult starts at 1 and becomes 2 when any item's sent and
                        // received counts differ; compared as int?, null equals only null. For
                        // example, items (2,2) and (1,0) give 2.
                        List<SiteForwardingItem> siteForwardingItems = new List<SiteForwardingItem>();
                        int result1 = 1;

                        foreach (DataRow item2 in dtTemp.Rows)
                        {
                            SiteForwardingItem siteForwardingItem = new SiteForwardingItem();
                            siteForwardingItem.bagNum = Core.Proxy.Converter.Convert<string>(item2["BAG_NUM"]);
                            siteForwardingItem.waybillNum = Core.Proxy.Converter.Convert<string>(item2["WAYBILL_NUM"]);
                            siteForwardingItem.sendPieces = Core.Proxy.Converter.Convert<int?>(item2["SEND_PIECES"]);
                            siteForwardingItem.receivePieces = Core.Proxy.Converter.Convert<int?>(item2["RECEIVE_PIECES"]);
                            if (siteForwardingItem.sendPieces != siteForwardingItem.receivePieces)
                            {
                                result1 = 2;
                            }
                            // match is the row's own MATCH_STATUS, kept separate from the
                            // bag-level receiveResult.
                            siteForwardingItem.match = Core.Proxy.Converter.Convert<int?>(item2["MATCH_STATUS"]);
                            siteForwardingItems.Add(siteForwardingItem);
                        }
                        siteForwardingUpdateParam.siteForwardingItems = siteForwardingItems;
                        siteForwardingUpdateParam.receiveResult = result1;
                        lists.Add(siteForwardingUpdateParam);
                    }
                    // All bags go out in a single request, as the Json.NET serialization of the
                    // update list.
                    string jsonTemp = JsonConvert.SerializeObject(lists);

                    // Success is judged only by the Status text "success"; otherwise the server's
                    // Message is appended to the failure text.
                    var result2 = Core.Proxy.DataRequest.Post<int?>("/siteForwarding/receive", jsonTemp, 300000, true);
                    if (result2.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                        // Setting DialogResult closes a window opened with ShowDialog.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + result2.Message);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }
        /// <summary>
        /// Closes the window passed as the command parameter without posting anything.
        /// </summary>
        public void Close(Window win)
        {
            win.Close();
        }
    }
}
