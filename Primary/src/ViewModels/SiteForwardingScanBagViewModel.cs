/*
 * Drives a dialog where an operator scans bag numbers and waybill numbers to build one
 * site-forwarding batch, then posts it to the server. Scan does most of the work. Input that
 * matches an "Out" bag rule from the settings becomes the current bag, and it may take the batch
 * and receiving site already stored for that bag. Any other input is treated as a waybill: it is
 * checked against active intercepts, then added to or adjusted in the in-memory DataTable under
 * the current bag. After each waybill change, Cal recounts bags, waybills and pieces, and it
 * clears the bag and batch state once the table is empty. Save copies the header fields and every
 * row into a request object, validates it and posts it.
 */
using BRIVABEX.Models.Settings;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.ViewModels;
using Primary.Views;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Controls;
using Primary.Models.Settings;
using Core.Proxy;
using Primary.Utils;
using static Core.Proxy.Converter;
using DataTable = System.Data.DataTable;
using System.Data.SqlClient;
using System.Data.OleDb;
using static Primary.ViewModels.SiteForwardingEditViewModel;

namespace Primary.ViewModels
{
    /// <summary>
    /// 站点转发扫包
    /// </summary>
    public class SiteForwardingScanBagViewModel : NotificationObject
    {
        /// <summary>
        /// 站点转发扫包按批次号命令
        /// </summary>
        public DelegateCommand BatchNumCommand
        {
            // Assigned once in the constructor; the private setter keeps bound views from
            // replacing the command.
            get;
            private set;
        }

        /// <summary>
        /// 保存命令
        /// </summary>
        public DelegateCommand<System.Windows.Window> SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭命令
        /// </summary>
        public DelegateCommand<System.Windows.Window> CloseCommand
        {
            get;
            private set;
        }

        // 按ENTER扫描运单号时扫描
        public DelegateCommand ScanWayBillNumberCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 配置对象
        /// </summary>
        private OrderInputPreSettingModel SettingValue => SerializeUtils.Get<OrderInputPreSettingModel>();

        /// <summary>
        /// Read only by Scan. When true, scanning a waybill that is already in the current bag
        /// lowers its Pieces, and scanning an unknown waybill is refused. When false, a repeat scan
        /// raises Pieces instead.
        /// </summary>
        private bool _isCheckded = false;
        /// <summary>
        /// 当前资料是否已经被选择（若已选择，扫描时替换选中对象）
        /// </summary>
        public bool IsCheckded
        {
            get
            {
                return _isCheckded;
            }
            set
            {
                _isCheckded = value;
                RaisePropertyChanged("IsCheckded");
            }
        }

        /// <summary>
        /// This flag and IsAvailableBySite are driven by the SaveBatchNum setter, so they always
        /// hold opposite values once SaveBatchNum has been assigned.
        /// </summary>
        private bool _isAvailable = false;
        /// <summary>
        /// 批次号可用
        /// </summary>
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                _isAvailable = value;
                RaisePropertyChanged("IsAvailable");
            }
        }

        private bool _isAvailableBySite = true;
        /// <summary>
        /// 站点可用
        /// </summary>
        public bool IsAvailableBySite
        {
            get { return _isAvailableBySite; }
            set
            {
                _isAvailableBySite = value;
                RaisePropertyChanged("IsAvailableBySite");
            }
        }

        /// <summary>
        /// Recomputed by Cal as the number of distinct BagNum values in DataTable.
        /// </summary>
        private int _totalBags = 0;
        /// <summary>
        /// 总包数
        /// </summary>
        public int TotalBags
        {
            get
            {
                return _totalBags;
            }
            set
            {
                _totalBags = value;
                RaisePropertyChanged("TotalBags");
            }
        }

        /// <summary>
        /// Counts distinct WaybillNum values, so the same waybill scanned into two bags counts once
        /// here but appears as two rows.
        /// </summary>
        private int _totalCount = 0;
        /// <summary>
        /// 总票数
        /// </summary>
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        // 总件数
        private int _totalPieces = 0;
        /// <summary>
        /// Sum of the Pieces column, computed by Cal; it is 0 whenever the table has no rows.
        /// </summary>
        public int TotalPieces
        {
            get
            {
                return _totalPieces;
            }
            set
            {
                _totalPieces = value;
                RaisePropertyChanged("TotalPieces");
            }
        }

        private DataTable _dataTable;
        /// <summary>
        /// Holds one row per bag and waybill pair, with the schema built in the constructor. Scan
        /// edits the rows, Cal totals them, and Save sends the BagNum, WaybillNum and Pieces of
        /// each row.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 是否获取了焦点
        /// </summary>
        private bool _isWaybillnumberFocus;
        /// <summary>
        /// Scan assigns true after it finishes handling most scans, including rejected ones; no
        /// code in this class assigns false.
        /// </summary>
        public bool IsWaybillnumberFocus
        {
            get
            {
                return _isWaybillnumberFocus;
            }
            set
            {
                _isWaybillnumberFocus = value;
                RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }
        /// <summary>
        /// Raw scanner input. Scan clears it after each handled scan. For a waybill, it may first
        /// be replaced by the number that WaybillNumberRule.ReturnNo extracts.
        /// </summary>
        private string _wayBillNumber;
        /// <summary>
        /// 运单号
        /// </summary>
        public string WayBillNumber
        {
            get
            {
                return _wayBillNumber;
            }
            set
            {
                _wayBillNumber = value;
                RaisePropertyChanged("WayBillNumber");
            }
        }

        /// <summary>
        /// The batch number shown and sent by Save. It is filled either with a timestamp by
        /// BatchNumLeftClick or with the stored batch of the first scanned bag that has one.
        /// </summary>
        private string _batchNum;
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNum
        {
            get
            {
                return _batchNum;
            }
            set
            {
                _batchNum = value;
                RaisePropertyChanged("BatchNum");
            }
        }

        /// <summary>
        /// The batch locked in by a scanned bag. Once it is set, Scan rejects bags whose stored
        /// batch differs from it.
        /// </summary>
        private string _saveBatchNum;
        /// <summary>
        /// 批次号
        /// </summary>
        public string SaveBatchNum
        {
            get
            {
                return _saveBatchNum;
            }
            set
            {
                // Example: a bag whose stored BATCH_NUM is B1 sets this to B1, so IsAvailable
                // becomes true and IsAvailableBySite false. When Cal later sets it to an empty
                // string, both flags flip back.
                _saveBatchNum = value;
                //如果选择了，标识不可用
                if (!string.IsNullOrEmpty(_saveBatchNum))
                {
                    IsAvailable = true;
                    IsAvailableBySite = false;
                }
                else
                {
                    IsAvailable = false;
                    IsAvailableBySite = true;
                }
                RaisePropertyChanged("SaveBatchNum");
            }
        }

        private string _sender;
        /// <summary>
        /// 寄件人
        /// </summary>
        public string Sender
        {
            get
            {
                return _sender;
            }
            set
            {
                _sender = value;
                RaisePropertyChanged("Sender");
            }
        }

        private string _sendSite;
        /// <summary>
        /// 寄件站点
        /// </summary>
        public string SendSite
        {
            get
            {
                return _sendSite;
            }
            set
            {
                _sendSite = value;
                RaisePropertyChanged("SendSite");
            }
        }

        private string _receiveSite;
        /// <summary>
        /// 收件站点
        /// </summary>
        public string ReceiveSite
        {
            get
            {
                return _receiveSite;
            }
            set
            {
                _receiveSite = value;
                RaisePropertyChanged("ReceiveSite");
            }
        }

        /// <summary>
        /// The bag number stamped on every new waybill row. It is also part of the key Scan uses to
        /// find a repeat scan.
        /// </summary>
        private string _savePackageNum;
        /// <summary>
        /// 包号
        /// </summary>
        public string SavePackageNum
        {
            get
            {
                return _savePackageNum;
            }
            set
            {
                _savePackageNum = value;
                RaisePropertyChanged("SavePackageNum");
            }
        }

        private string _sendMemo;
        /// <summary>
        /// 寄件备注
        /// </summary>
        public string SendMemo
        {
            get
            {
                return _sendMemo;
            }
            set
            {
                _sendMemo = value;
                RaisePropertyChanged("SendMemo");
            }
        }

        /// <summary>
        /// Set together with SavePackageNum whenever a bag is accepted, and cleared by Cal when the
        /// table becomes empty.
        /// </summary>
        private string _currentBag;

        /// <summary>
        /// 当前包号
        /// </summary>
        public string CurrentBag
        {
            get
            {
                return _currentBag;
            }
            set
            {
                _currentBag = value;
                RaisePropertyChanged("CurrentBag");
            }
        }

        /// <summary>
        /// Sender and SendSite are taken from the logged-in environment. The table schema must
        /// exist before any scan, because Scan, Cal and Save all read these columns by name.
        /// </summary>
        public SiteForwardingScanBagViewModel()
        {
            // 寄件人文本框可编辑，默认填写当前登录人姓名
            // 寄件站点文本框不可编辑，默认填写当前登录人所属站点
            Sender = Core.Proxy.Environmental.Name;
            SendSite = Core.Proxy.Environmental.OrganizationName;

            //初始化DAT
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(bool));
            DataTable.Columns.Add("BagNum", typeof(string));
            DataTable.Columns.Add("WaybillNum", typeof(string));
            DataTable.Columns.Add("Pieces", typeof(int));
            // Idx is the row key. Scan gives each new row the current maximum plus one and uses it
            // to find the row to adjust on a repeat scan.
            DataTable.Columns.Add("Idx", typeof(int));

            //扫描按钮点击事件
            this.ScanWayBillNumberCommand = new DelegateCommand(Scan);
            //批次号命令
            this.BatchNumCommand = new DelegateCommand(this.BatchNumLeftClick);
            //保存命令
            this.SaveCommand = new DelegateCommand<System.Windows.Window>(this.Save);
            //关闭命令
            this.CloseCommand = new DelegateCommand<System.Windows.Window>(this.Close);
        }

        /// <summary>
        /// Handles one scanner entry in two phases. First it tries the input against the bag rules
        /// and returns if one matches. Otherwise it processes the input as a waybill: intercept
        /// check, then update or insert in DataTable, then Cal.
        /// </summary>
        public void Scan()
        {
            // Empty or whitespace-only input is announced as a failed scan and nothing else
            // changes.
            if (string.IsNullOrWhiteSpace(WayBillNumber))
            {
                WayBillNumber = "";
                Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.ScanFailed"));
            }
            else
            {
                //正则验证之前先验证是否是大包格式
                try
                {
                    // SettingValue reads the settings again through SerializeUtils.Get on each
                    // access. With no bag rule table at all, every scan is rejected, even input
                    // that would be a valid waybill.
                    if (SettingValue.BagRuleData == null)
                    {
                        Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.BagDoesNotExist"));
                        WayBillNumber = "";
                        return;
                    }
                    // Rows are tried in table order. The first "Out" rule matching the trimmed
                    // input handles it as a bag and returns. If no rule matches, control falls
                    // through to the waybill phase.
                    foreach (DataRow item in SettingValue.BagRuleData.Rows)
                    {
                        //包号规则
                        string bagRule = Convert<string>(item["BagRule"]);
                        //如果包号规则不为空，且枚举类型为出仓
                        if (!string.IsNullOrWhiteSpace(bagRule) && Convert<string>(item["BagType"]) == "Out")
                        {
                            // The pattern comes straight from the settings. An invalid pattern
                            // throws, and the catch below shows the check-settings message and
                            // ends the scan.
                            Regex regBag = new Regex(bagRule);
                            if (regBag.IsMatch(WayBillNumber.Trim()))
                            {
                                // Scanning the bag that is already current is announced as already
                                // scanned and changes nothing.
                                if (!string.IsNullOrEmpty(SavePackageNum) && SavePackageNum == WayBillNumber)
                                {
                                    Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.Scanned"));
                                    WayBillNumber = "";
                                    IsWaybillnumberFocus = true;
                                    return;
                                }
                                //如果已经开始扫描，推送询问是否确定开始新的扫描
                                if (!string.IsNullOrEmpty(SavePackageNum))
                                {
                                    var result = System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmScanNewBagSign"),
                                    Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                                    if (result == MessageBoxResult.Cancel)
                                    {
                                        WayBillNumber = "";
                                        IsWaybillnumberFocus = true;
                                        return;
                                    }
                                }
                                var sql21 = "select s.batch_num,s.receive_site from t_site_forwarding s where s.bag_num=?";
                                // Looks up an existing forwarding record for this bag by its
                                // trimmed number. The result is read through upper-case column
                                // keys.
                                var item21 = Core.Proxy.DataRequest.QueryDictionary(sql21, new object[] { WayBillNumber.Trim() }, true);
                                // With no stored record, the bag is still accepted and the batch
                                // and receiving site stay as they are.
                                if (item21["BATCH_NUM"] != null)
                                {
                                    if (!string.IsNullOrEmpty(SaveBatchNum))
                                    {
                                        //如果包内的批次号和当前用户选择的批次号不一样，弹窗提示
                                        if (SaveBatchNum != item21["BATCH_NUM"].ToString())
                                        {
                                            //【巴号尺寸与批次号尺寸不一致。】
                                            Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.Alert.BagSizeDiff", "Lang.BatchNumber"));
                                            WayBillNumber = "";
                                            IsWaybillnumberFocus = true;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // The first bag that has a record fills in BatchNum,
                                        // SaveBatchNum and ReceiveSite. Setting SaveBatchNum also
                                        // switches the availability flags.
                                        BatchNum = item21["BATCH_NUM"].ToString();
                                        SaveBatchNum = item21["BATCH_NUM"].ToString();
                                        ReceiveSite = item21["RECEIVE_SITE"].ToString();
                                    }
                                }
                                //开始扫描，绑定数据
                                CurrentBag = WayBillNumber.Trim();
                                // From here on, new waybill rows are stamped with this bag number.
                                // Cal is not called for a bag scan, so the totals stay unchanged
                                // until the next waybill.
                                SavePackageNum = WayBillNumber.Trim();

                                Speech.SpeakAsync(Speech.Setting.CheckOut.InputSuccess);
                                WayBillNumber = "";
                                return;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception in the bag phase, from settings, the pattern or the query,
                    // shows this message and ends the scan with WayBillNumber left as entered.
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckSetting"));
                    return;
                }
                //运单样式{运单号}
                //运单号正则处理
                try
                {
                    // ReturnNo may reduce a formatted scan to the bare waybill number. An empty
                    // result leaves the input unchanged.
                    var dt = WaybillNumberRule.ReturnNo(WayBillNumber.Trim());
                    if (!string.IsNullOrEmpty(dt))
                    {
                        WayBillNumber = dt;
                    }
                    //验证是否拦截
                    string waybillSql = "";
                    List<object> waybillParams = new List<object>();
                    // Each line of the input gets one placeholder. Example: "A\nB" gives the
                    // placeholder text "?,?,", which the trailing-comma removal below turns into
                    // "?,?", with parameters [A, B].
                    string[] waybill = Regex.Split(WayBillNumber.Trim(), "\n", RegexOptions.IgnoreCase);
                    foreach (var item in waybill)
                    {
                        var waybillValue = item.ToString().Trim();
                        waybillSql += "?,";
                        waybillParams.Add(waybillValue);
                    }
                    waybillSql = waybillSql.Substring(0, waybillSql.LastIndexOf(","));
                    // The same placeholder text fills {0} and {1}, so the parameter list is passed
                    // twice by the Concat below. Example: for "A" the condition becomes
                    // o.waybill_num = ? or o.transfer_num = ?, with parameters [A, A].
                    var sql1 = string.Format(@"select t.* from t_order_intercept t, t_order o
                                                             where t.status = 1
                                                               and (o.waybill_num = t.waybill_num or o.transfer_num = t.waybill_num)
                                                               and (o.waybill_num = {0} or
                                                                   o.transfer_num = {1})",
                        waybillSql, waybillSql);
                    var item1 = Core.Proxy.DataRequest.Query(sql1, waybillParams.Concat(waybillParams).ToArray());
                    // Any row means an active intercept (status 1) whose number matches the
                    // waybill or its transfer number. The scan is refused and nothing is added.
                    if (item1.Rows.Count > 0)
                    {
                        Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.AlredyIntercept"));
                        WayBillNumber = "";
                        IsWaybillnumberFocus = true;
                        return;
                    }

                    // Matches only rows in the current bag, so the same waybill scanned under
                    // another bag is treated as new and gets its own row.
                    var selectResult = (DataTable.AsEnumerable().Where(i => i["WaybillNum"].ToString() == WayBillNumber.Trim() && i["BagNum"].ToString() == SavePackageNum)).Select(i => i["Idx"].ToString()).ToList();
                   
                    if (selectResult != null && selectResult.Count > 0)
                    {
                        //当前已扫描录入，需判断是否是多件
                        //选中状态Plus和设置多件，则-1
                        for (int i = 0; i < DataTable.Rows.Count; i++)
                        {
                            // Only the row whose Idx equals the first match is adjusted. Because
                            // Idx is unique, that is at most one row.
                            if (Convert<string>(DataTable.Rows[i]["Idx"]) == selectResult[0])
                            {
                                //1：如果已被选择
                                if (IsCheckded)
                                {
                                    //选中，数量-1（当前资料）
                                    if (Convert<int>(DataTable.Rows[i]["Pieces"]) > 1)
                                    {
                                        DataTable.Rows[i]["Pieces"] = Convert<int?>(DataTable.Rows[i]["Pieces"]) - 1;
                                    }
                                    else
                                    {
                                        //移除这条数据
                                        DataTable.Rows.Remove(DataTable.Rows[i]);
                                        //否则删除当前数据
                                    }
                                }
                                else
                                {
                                    //未选中，数量+1（当前资料）
                                    DataTable.Rows[i]["Pieces"] = Convert<int?>(DataTable.Rows[i]["Pieces"]) + 1;
                                }
                            }
                        }
                        //联网查询目的地
                        var sql = string.Format(@"select o.des from t_order o where o.waybill_num=?");
                        // The destination is only used for the spoken confirmation. With no order
                        // found, a plain success is announced.
                        var item = Core.Proxy.DataRequest.QueryDictionary(sql, new object[] { WayBillNumber.Trim() }, true);
                        if (item["DES"] != null)
                        {
                            //重复输入
                            Speech.SpeakAsync(item["DES"].ToString() + Core.Proxy.Language.Get("Lang.ScanSuccess"));
                        }
                        else
                        {
                            //除选中外，其他直接累加
                            Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.ScanSuccess"));
                        }
                        WayBillNumber = "";
                        IsWaybillnumberFocus = true;
                    }
                    else
                    {
                        //未扫描，需在DataTable中插入一条信息
                        //选中状态Plus，则不做任何操作，不允许插入数据
                        if (IsCheckded)
                        {
                            Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.ScanFailed") + Core.Proxy.Language.Get("Lang.NoData"));
                            WayBillNumber = "";
                            IsWaybillnumberFocus = true;
                            return;
                        }
                        else
                        {
                            // A new row starts unselected with one piece under the current bag.
                            DataRow dr = DataTable.NewRow();
                            dr["IsSelected"] = false;
                            dr["BagNum"] = SavePackageNum;
                            dr["WaybillNum"] = WayBillNumber.Trim();
                            dr["Pieces"] = 1;
                            if (DataTable.Rows.Count > 0)
                            {
                                // Example: rows with Idx 1, 2 and 5 give the new row 6. An empty
                                // table starts at 1.
                                dr["Idx"] = Convert<int>(DataTable.Compute("max(Idx)", "true")) + 1;
                            }
                            else
                            {
                                dr["Idx"] = 1;
                            }
                            DataTable.Rows.Add(dr);
                            Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.ScanSuccess"));
                            WayBillNumber = "";
                            IsWaybillnumberFocus = true;
                        }
                    }
                    // Reached after both the update and the insert paths, so the totals follow
                    // every waybill change.
                    Cal();
                }
                catch (Exception e)
                {
                    // Exceptions in the waybill phase end the scan with no message shown.
                    // WayBillNumber keeps whatever value it had at that point.
                    string s = e.Message;
                }
            }
        }

        /// <summary>
        /// Produces the three totals from DataTable, or resets the scan state when the table is
        /// empty.
        /// </summary>
        public void Cal()
        {
            if (DataTable.Rows.Count > 0)
            {
                //总包数
                DataTable dtBag = DataTable.Clone();
                //总票数
                DataTable dtWayBill = DataTable.Clone();
                try
                {
                    string[] columnBag = new string[] { "BagNum" };
                    //获取包数
                    string[] columnWayBillNum = new string[] { "WaybillNum" };
                    //获取票数
                    DataView dv = new DataView(DataTable);
                    //按照列去重
                    dtBag = dv.ToTable(true, columnBag);
                    // ToTable with distinct set to true keeps one row per value. Example: rows
                    // (P1,W1,2), (P1,W2,1), (P2,W1,1) give 2 bags and 2 waybills, and the sum
                    // below gives 4 pieces.
                    dtWayBill = dv.ToTable(true, columnWayBillNum);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }

                TotalBags = dtBag.Rows.Count;
                TotalCount = dtWayBill.Rows.Count;
                TotalPieces = Convert<int>(DataTable.Compute("sum(Pieces)", "true"));
            }
            else
            {
                // An emptied table drops the current bag and batch. Clearing SaveBatchNum
                // re-enables the site and disables the batch through its setter.
                CurrentBag = "";
                SavePackageNum = "";
                BatchNum = "";
                SaveBatchNum = "";
                TotalBags = 0;
                TotalCount = 0;
                TotalPieces = 0;
            }
        }

        // 按批次号命令
        public void BatchNumLeftClick()
        {
            // Produces a 14-digit local timestamp. SaveBatchNum is not touched, so the
            // availability flags and the bag batch check are unaffected.
            BatchNum = DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        #region  保存、取消
        // 保存命令
        public void Save(Window win)
        {
            // The header fields are copied as they are. Validation below runs on this copy rather
            // than on the properties.
            SiteForwardingUpdateParam item = new SiteForwardingUpdateParam();
            item.batchNum = this.BatchNum;
            item.sender = this.Sender;
            item.sendSite = this.SendSite;
            item.receiveSite = this.ReceiveSite;
            item.sendMemo = this.SendMemo;
            //站点转发明细
            if (DataTable != null)
            {
                List<SiteForwardingItem> itemsList = new List<SiteForwardingItem>();
                // Only BagNum, WaybillNum and Pieces are sent. IsSelected and Idx stay local.
                foreach (DataRow row in DataTable.Rows)
                {
                    SiteForwardingItem item2 = new SiteForwardingItem();
                    item2.bagNum = Convert<string>(row["BagNum"]);
                    item2.waybillNum = Convert<string>(row["WaybillNum"]);
                    item2.sendPieces = Convert<int?>(row["Pieces"]);
                    itemsList.Add(item2);
                }
                item.siteForwardingItems = itemsList;
            }
            //未扫描任何一票件，不允许保存
            if (DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.DataRequired"));
            }
            //必填项校验
            else if (string.IsNullOrEmpty(item.batchNum))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.BatchNumber"));
            }
            else if (item.sender == Core.Proxy.Language.Get("Lang.None"))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.Sendering"));
            }
            else if (item.sendSite == Core.Proxy.Language.Get("Lang.None"))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.SendingSite"));
            }
            else if (item.receiveSite == Core.Proxy.Language.Get("Lang.None"))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.ReceivingSite"));
            }
            else
            {
                try
                {
                    var json = JsonConvert.SerializeObject(item);
                    // Posts the serialized object to the add endpoint with a timeout argument of
                    // 300000.
                    var result = DataRequest.Post<int?>("/siteForwarding/add", json, 300 * 1000);
                    // On success the dialog result is set to true. Otherwise the server message is
                    // appended to the failure text and the scanned rows stay in place for another
                    // attempt.
                    if (result.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + " " + result.Message);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }
        
        // 取消命令
        public void Close(Window win)
        {
            // Closes without setting a dialog result, and the scanned rows are discarded with the
            // window.
            win.Close();
        } 
        #endregion
    }
}
