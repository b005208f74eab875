/*
 * Drives an outbound label-printing scan page in which the operator first scans a picking list
 * number, which loads every item row of that list's outbounds into DataList, and then scans
 * package codes one at a time. NOInput routes each scan: it loads a picking list, moves on to a
 * new one, or counts a package through AddData. AddData and Checked track per-row scan counts and
 * a CHECKED code, collecting the rows of the tracking number in progress in SaveDataList. Once
 * every row there is fully scanned, PrintSheet requests the label PDF from the server, downloads
 * it and prints it. IsFinishi then resets the per-waybill totals.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using NLog;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Core.Proxy;
using System.Windows;
using System.Web;
using Export;
using Controls;
using Controls.ViewModels;
using Proxy = Core.Proxy;

namespace Primary.ViewModels.OM
{
    /// <summary>
    /// 出库面单打印
    /// </summary>
    public class OutBoundPrintNumberPageViewModel
        : NotificationObject
    {
        /// <summary>
        /// Class-wide NLog logger.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rows loaded by QueryPicklistNumber: one per picking list item, with added scan, check,
        /// order and message columns plus an IsSelected column that the grid and Print read.
        /// </summary>
        private DataTable _dataList;

        /// <summary>
        /// Rows of the one tracking number currently being scanned, copied out of DataList; when it
        /// is null or empty, the next package scan starts a new tracking number in AddData.
        /// </summary>
        private DataTable _savedataList;

        /// <summary>
        /// 保存扫描的数据
        /// </summary>
        private List<string> _saveList = new List<string>();

        /// <summary>
        /// 是否聚焦文本框
        /// </summary>
        private bool _isTextFocus;

        /// <summary>
        /// 运单详情的快递单号
        /// </summary>
        private string _no;

        /// <summary>
        /// 运单数据中包含的某一运单号
        /// </summary>
        private string _wayBillNum;

        /// <summary>
        /// 运单中包裹的总数
        /// </summary>
        private int? _totalNum;


        /// <summary>
        /// 第几个完成扫描的容器号
        /// </summary>
        private int? _totalScan = 0;

        /// <summary>
        /// 集包的包裹号
        /// </summary>
        private string _packageNumbers;

        /// <summary>
        /// 批次号
        /// </summary>
        private string _batch;
        /// <summary>
        /// 定义提示信息和取值范围
        /// </summary>
        /// <returns></returns>
        private string _message;
        /// <summary>
        /// 成功失败
        /// </summary>
        private bool? _isSuccess;

       /// <summary>
       /// 扫描
       /// </summary>
        public DelegateCommand NOInputCommand { get; private set; }

        /// <summary>
		/// 导出
		/// </summary>
		public DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// 重置扫描数
        /// </summary>
        public DelegateCommand ResetTheNumberOfScansCommand { get; private set; }
        /// <summary>
        /// 打印面单
        /// </summary>
        public DelegateCommand PrintCommand { get; private set; }

        public int? VolumetricMethod { get; set; }
        public decimal? VolumetricRate { get; set; }
        public int VolumetricType { get; set; }
        /// <summary>
        /// Tracking numbers already printed by PrintSheet in this view model's lifetime; PrintSheet
        /// refuses to print any number found here again.
        /// </summary>
        public List<string> SaveList
        {
            get { return _saveList; }
            set
            {
                _saveList = value;
                RaisePropertyChanged(nameof(SaveList));
            }
        }
        /// <summary>
        /// 数据
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged(nameof(DataList));
            }
        }

        /// <summary>
        /// Working set for the tracking number in progress; Checked empties it after the label
        /// print attempt, and ResetTheNumberOfScans removes rows from it.
        /// </summary>
        public DataTable SaveDataList
        {
            get { return _savedataList; }
            set
            {
                _savedataList = value;
                RaisePropertyChanged(nameof(SaveDataList));
            }
        }

        /// <summary>
        /// 是否聚焦文本框
        /// </summary>
        public bool IsTextFocus
        {
            get { return _isTextFocus; }
            set
            {
                _isTextFocus = value;
                RaisePropertyChanged(nameof(IsTextFocus));
            }
        }

        /// <summary>
        /// 运单详情的快递单号
        /// </summary>
        public string NO
        {
            get { return _no; }
            set
            {
                _no = value;
                RaisePropertyChanged(nameof(NO));
            }
        }

        /// <summary>
        /// Tracking number whose packages are being scanned; IsFinishi uses it to count finished
        /// rows and nulls it once the waybill is complete.
        /// </summary>
        public string WayBillNum
        {
            get { return _wayBillNum; }
            set
            {
                _wayBillNum = value;
                RaisePropertyChanged(nameof(WayBillNum));
            }
        }

        /// <summary>
        /// Sum of the QUANTITY column over all rows of WayBillNum, set in AddData and compared with
        /// the scanned totals in IsFinishi.
        /// </summary>
        public int? TotalNum
        {
            get { return _totalNum; }
            set
            {
                _totalNum = value;
                RaisePropertyChanged(nameof(TotalNum));
            }
        }
        /// <summary>
        /// Running count of accepted package scans; each accepted row stores the current value in
        /// ISSCANED, so sorting by ISSCANED descending puts the latest scan first.
        /// </summary>
        public int? TotalScan
        {
            get { return _totalScan; }
            set
            {
                _totalScan = value;
                RaisePropertyChanged(nameof(TotalScan));
            }
        }

        /// <summary>
        /// 集包的包裹号
        /// </summary>
        public string PackageNumbers
        {
            get { return _packageNumbers; }
            set
            {
                _packageNumbers = value;
                RaisePropertyChanged(nameof(PackageNumbers));
            }
        }
        /// <summary>
        /// 批次号
        /// </summary>
        public string Batch
        {
            get { return _batch; }
            set
            {
                _batch = value;
                RaisePropertyChanged(nameof(Batch));
            }
        }

        /// <summary>
        /// 定义提示信息和取值范围
        /// </summary>
        /// <returns></returns>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }
        /// <summary>
        /// 成功失败
        /// </summary>
        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set
            {
                _isSuccess = value;
                RaisePropertyChanged(nameof(IsSuccess));
            }
        }

        /// <summary>
        /// Binds each page command to its handler; all four run without a CanExecute check.
        /// </summary>
        public OutBoundPrintNumberPageViewModel()
        {
            this.NOInputCommand = new DelegateCommand(this.NOInput);
            this.ExportCommand = new DelegateCommand(this.Export);
            this.ResetTheNumberOfScansCommand = new DelegateCommand(this.ResetTheNumberOfScans);
            this.PrintCommand = new DelegateCommand(this.Print);
        }

        /// <summary>
        /// 打印
        /// </summary>
        public void Print()
        {
            // Prints a label for each selected row, one after another; the result text returned by
            // PrintSheet is discarded here, so a duplicate or failed print gives no feedback from
            // this command.
            if (DataList != null)
            {
                // IsSelected is read through its string form and bool.Parse, so the column must
                // hold a true or false value in every row.
                List<DataRow> row = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow dr in row)
                {
                    PrintSheet(Proxy.Converter.Convert<string>(dr["TRACKING_NUMBER"]), Proxy.Converter.Convert<int?>(dr["OUT_ORDER_ID"]));
                }
            }
        }

        /// <summary>
        /// 数据输入方法
        /// </summary>
        public void NOInput()
        {
            // Any exception in the scan flow is shown in a message box and clears the input box,
            // so a bad scan never leaves stale text behind.
            try
            {
                // 获取识别的单号（ 运单）
                string num = DataRequest.QueryOne<string>("select * from t_picking_list p where p.inner_number=?", new object[] { NO });
                // An empty scan is rejected with a spoken prompt before any further routing.
                if (string.IsNullOrEmpty(NO))
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.Alert.PleaseScan", "Lang.TrackingNumber");
                    Speech.SpeakAsync(Message);
                    return;
                }
                // With no picking list loaded yet, the scanned value is treated as a picking list
                // number and its rows are loaded into DataList.
                if (string.IsNullOrEmpty(Batch))
                {
                    this.QueryPicklistNumber();
                    if (DataList.Rows.Count == 0)
                    {
                        IsSuccess = false;
                        Message = Language.Get("Lang.Alert.NotExist", "Lang.PickingListNo");
                        Speech.SpeakAsync(Message);
                    }
                    else 
                    {
                        // Only the first row's picking list status is checked; a Pending or Cancel
                        // list is refused and its rows are cleared so no package scans can match
                        // them.
                        if (DataList.Rows[0]["PICK_STATUS"].ToString() == "Pending" || DataList.Rows[0]["PICK_STATUS"].ToString() == "Cancel")
                        {
                            IsSuccess = false;
                            Message = Language.Get("Lang.PickingFalse");
                            NO = null;
                            DataList.Clear();
                            return;
                        }
                        else
                        {
                            IsSuccess = true;
                            // Remembering the scanned number in Batch makes the following scans go
                            // down the package path.
                            Batch = NO;
                            Message = Language.Get("Lang.ScanSuccess");
                            Speech.SpeakAsync(Message);
                        }
                    }
                    // Runs on both the empty-result and success branches so the input box is
                    // cleared and refocused for the next scan.
                    this.ClearData();
                    return;
                }
                // A scan that matches a picking list other than the loaded Batch means the
                // operator wants to switch lists; the switch is allowed only when every loaded row
                // has SCAN_QUANTITY equal to PICK_QUANTITY.
                if (!string.IsNullOrEmpty(num) && Batch != num)
                {
                    string str = "";
                    // Stops at the first incomplete row, and only that row's tracking number is
                    // reported.
                    foreach (DataRow dr in DataList.Rows) 
                    {
                        if (Proxy.Converter.Convert<decimal?>(dr["SCAN_QUANTITY"].ToString()) != Proxy.Converter.Convert<decimal?>(dr["PICK_QUANTITY"]))
                        {
                            str = dr["TRACKING_NUMBER"].ToString() + ":" + Language.Get("Lang.Enum.RefundState.0");
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(str))
                    {
                        Message = str;
                        Speech.SpeakAsync(Language.Get("Lang.Failed"));
                        IsSuccess = false;
                        this.ClearData();
                        return;
                    }
                    // On OK, Batch is cleared and NOInput runs again with the same NO, which now
                    // takes the picking-list branch above and loads the new list; on Cancel
                    // nothing changes and the scanned text stays in the box.
                    if (MessageBox.Show(Language.Get("Lang.ScanNewPickingList"), Language.Get("Lang.HintInformation"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        Batch = null;
                        NOInput();
                    }
                    
                }
                else
                {
                    // All other scans, including scans of the loaded picking list itself, are
                    // counted as package codes.
                    AddData();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.ClearData();
            }
        }
        /// <summary>
        /// Loads the item rows of every picking list that is linked to any outbound of the picking
        /// list whose inner number is NO. SCAN_QUANTITY, CHECKED and ISSCANED start at 0 and
        /// MESSAGE starts empty. Rows are ordered by picking list inner number. Single quotes in NO
        /// are doubled before the value is placed in the SQL text, and a null NO becomes an empty
        /// string.
        /// </summary>
        private void QueryPicklistNumber() 
        {
            // 执行查询
            string sql = string.Format(@"
                                        select it.code package_number,
                                               b.name,
                                               t.quantity,--应该拣货数量
                                               nvl(t.pick_quantity,0) pick_quantity,--实际拣货数量
                                               0 scan_quantity,--扫描数量
                                               o.*,
                                               ou.tracking_number,
                                               ou.status,
                                               lt.status pick_status,
                                               ou.id out_order_id,
                                               0 checked,
                                               0 isscaned,
                                               '' message
                                          from t_picking_list_item t
                                          left join t_picking_list_outbound o
                                            on t.picking_list_id = o.picking_list_id
                                          left join t_storage_item it
                                            on t.storage_item_id = it.id
                                          left join t_storage_block b
                                            on t.storage_block_id = b.id
                                          left join t_outbound ou
                                            on o.outbound_id = ou.id
                                          left join t_picking_list lt
                                             on t.picking_list_id = lt.id
                                          where exists (select 1
                                                   from t_picking_list l
                                                   left join t_picking_list_item li
                                                     on l.id = li.picking_list_id
                                                   left join t_picking_list_outbound plo
                                                     on li.picking_list_id = plo.picking_list_id
                                                  where l.INNER_NUMBER = '{0}'
                                                    and plo.outbound_id = ou.id)
                                           --and o.status <> 'Failed'
                                          order by lt.inner_number asc", (NO ?? string.Empty).Replace("'", "''"));

            // The IsSelected column that the rest of the class reads is not produced by the SQL,
            // so it comes from this Query call and its DataColumnUtils argument.
            DataList = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
        }
        /// <summary>
        /// Counts one scan of package code NO. The scan is rejected when no loaded row has that
        /// PACKAGE_NUMBER. When a tracking number is already in progress, the scan goes to the
        /// first unfinished matching row. Otherwise the rows of that row's tracking number are
        /// copied into SaveDataList first and the waybill totals are computed. The scan count
        /// itself is applied by Checked.
        /// </summary>
        private void AddData() 
        {
            //有订单数据表示此快递还有包裹未录入可以继续录入
            if (DataList != null && DataList.Rows.Count > 0) 
            {
                // PACKAGE_NUMBER is the storage item code selected as package_number in
                // QueryPicklistNumber.
                List<DataRow> row = DataList.AsEnumerable().Where(p => p["PACKAGE_NUMBER"].ToString() == NO).ToList();
                if (row.Count == 0) 
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.Alert.NotExist","Lang.PackageNumber");
                    ClearData();
                    Speech.SpeakAsync(Message);
                    return;

                }
                // The counter advances only for scans that match a loaded row.
                TotalScan = TotalScan + 1;
            }
            // A tracking number is already in progress, so this scan is applied to it directly.
            if (SaveDataList != null && SaveDataList.Rows.Count > 0)
            {
                ///遍历显示列表未打印和电池单证未打印的单据
                foreach (DataRow dr in DataList.Rows)
                {
                    // IsSelected is cleared on each row visited, up to and including the match;
                    // rows after the matching row keep their current selection.
                    dr["IsSelected"] = false;
                    // CHECKED 1 marks a completed row and 4 marks a failed print; both are skipped
                    // so that a package code appearing on several rows counts toward the next
                    // unfinished one.
                    if (Proxy.Converter.Convert<string>(dr["PACKAGE_NUMBER"]) == NO && !(Proxy.Converter.Convert<int?>(dr["CHECKED"].ToString()) == 1 || Proxy.Converter.Convert<int?>(dr["CHECKED"].ToString()) == 4))
                    {
                        dr["IsSelected"] = true;
                        Checked(dr, TotalScan);
                        break;
                    }
                }
            }
            else
            {
                // No tracking number in progress: the first unfinished row with this package code
                // picks the tracking number to start on.
                List<DataRow> row = DataList.AsEnumerable().Where(r => Proxy.Converter.Convert<string>(r["PACKAGE_NUMBER"]) == NO && !(Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 1 || Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 4)).ToList();
                if (row.Count > 0 && DataList.AsEnumerable().Where(r => Proxy.Converter.Convert<string>(r["TRACKING_NUMBER"]) == Proxy.Converter.Convert<string>(row[0]["TRACKING_NUMBER"]) && !(Proxy.Converter.Convert<int?>(row[0]["CHECKED"].ToString()) == 1 || Proxy.Converter.Convert<int?>(row[0]["CHECKED"].ToString()) ==4)).ToList().Count > 0) 
                {
                    // Clone copies only the columns, so SaveDataList starts empty and receives
                    // just this tracking number's rows below.
                    SaveDataList = DataList.Clone();
                    string trackingNumber = Proxy.Converter.Convert<string>(row[0]["TRACKING_NUMBER"]);
                    // Marks every row of the chosen tracking number. Cancelled rows get CHECKED 5
                    // and stay out of SaveDataList. Other rows get 1 when their scan count already
                    // equals the pick quantity, or 2 otherwise, and are then copied into
                    // SaveDataList.
                    foreach (DataRow dr in DataList.Rows)
                    {
                        if (Proxy.Converter.Convert<string>(dr["TRACKING_NUMBER"]) == trackingNumber && dr["PACKAGE_NUMBER"].ToString() == this.NO)
                        {
                            dr["IsSelected"] = true;
                        }
                        if (Proxy.Converter.Convert<string>(dr["TRACKING_NUMBER"]) == trackingNumber )
                        {
                            if (dr["STATUS"].ToString() == "Cancel")                                                            //如果状态是取消
                            {
                                dr["CHECKED"] = 5;
                                IsSuccess = false;
                                Message = Language.Get("Lang.OrderCancelled");

                            }
                            else
                            {
                                if (dr["SCAN_QUANTITY"].Equals(dr["PICK_QUANTITY"]))
                                {
                                    dr["CHECKED"] = 1;
                                }
                                else
                                {
                                    dr["CHECKED"] = 2;
                                }
                                // ItemArray adds a copy of the values, so later edits to the
                                // DataList row and the SaveDataList row are made separately, which
                                // is why Checked updates both.
                                SaveDataList.Rows.Add(dr.ItemArray);
                            }
                        }
                    }
                } 
                
                // Applies this scan to the first row with code NO that is not finished, failed or
                // cancelled, and sets up the waybill display values for its tracking number first.
                foreach (DataRow dr in DataList.Rows)
                {
                    if (Proxy.Converter.Convert<string>(dr["PACKAGE_NUMBER"]) == this.NO && !(Proxy.Converter.Convert<int?>(dr["CHECKED"].ToString()) == 1 || Proxy.Converter.Convert<int?>(dr["CHECKED"].ToString()) == 4 || Proxy.Converter.Convert<int?>(dr["CHECKED"].ToString()) == 5))
                    {
                        List<DataRow> rows = DataList.AsEnumerable().Where(r => Proxy.Converter.Convert<string>(r["PACKAGE_NUMBER"]) == this.NO && !(Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 1 || Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 4 || Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 5)).ToList();
                        // in1 holds every row of that tracking number, cancelled ones included,
                        // and feeds WayBillNum, PackageNumbers and TotalNum.
                        List<DataRow> in1 = DataList.AsEnumerable().Where(r => Proxy.Converter.Convert<string>(r["TRACKING_NUMBER"]) == rows[0]["TRACKING_NUMBER"].ToString()).ToList();
                        //快递单号
                        this.WayBillNum = in1[0]["TRACKING_NUMBER"].ToString();
                        //总数是计算订单数量
                        TotalNum = 0;
                        // For example, two rows with QUANTITY 3 and 2 give TotalNum 5 and list
                        // both package codes, one per line. PackageNumbers is appended to and not
                        // reset here, so it is cleared only by IsFinishi or a reset.
                        foreach (DataRow item in in1)
                        {
                            //订单号
                            PackageNumbers += item["PACKAGE_NUMBER"].ToString() + "\r\n";
                            TotalNum = TotalNum + int.Parse(item["QUANTITY"].ToString());
                        }
                        Checked(dr, TotalScan);
                        break;
                    }
                }
            }
            // Shows the most recently scanned rows first; IsFinishi later turns this view order
            // into a new table.
            DataList.DefaultView.Sort = "ISSCANED DESC";
            // Clearing NO before speaking is safe because Message was already set by the branches
            // above or by Checked.
            ClearData();
            Speech.SpeakAsync(Message);
        }
        /// <summary>
        /// 打印面单
        /// </summary>
        public string PrintSheet(string trackingNumber, int?outOrderId)
        {
            // A tracking number printed before is refused with a notice telling the operator to
            // print by hand.
            if (SaveList.Where(s => s.ToString() == trackingNumber).ToList().Count > 0)
            {
                return "面单重复打印，请手动打印";
            }
            try
            {
                // The server receives the outbound order id as the ids field; on success its
                // Message carries the label file address.
                var data = JsonConvert.SerializeObject(new { ids = outOrderId });
                var result = DataRequest.Post<object>("/outbound/label", data, 300000, true);
                // Any other status, or a success without an address, returns an empty string,
                // which callers treat as a failed print.
                if (result.Status == "success" && !string.IsNullOrEmpty(result.Message))
                {
                    // Each label is saved as a PDF under DownloadTemplate in the current working
                    // directory. The tracking number and a seconds-resolution timestamp in the
                    // file name keep repeated downloads from overwriting each other.
                    string FilePath = @System.Environment.CurrentDirectory + "\\DownloadTemplate";

                    //下载位置
                    string svaepath = FilePath + "\\面单-" + trackingNumber + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                    // Spaces in the returned address are turned back into '+' before the address
                    // is passed to the download.
                    result.Message = result.Message.ToString().Replace(' ', '+');
                    try
                    {
                        PrintTheDownloadUtils.DownloadForWebClient(result.Message.ToString(), svaepath, true);
                        PrintTheDownloadUtils.print(svaepath);
                        // A tracking number is recorded only after both the download and the print
                        // call return without an exception.
                        SaveList.Add(trackingNumber);
                        // Success is reported by this localized text, and Checked decides success
                        // by comparing against the same text, so the two must stay in step.
                        return Proxy.Language.Get("Lang.PrintSheet");
                    }
                    catch (Exception error)
                    {
                        return error.Message;
                    }
                }
                return "";
            }
            catch (Exception er)
            {
                return er.Message;
            }
        }

        /// <summary>
        /// 是否选定
        /// </summary>
        public void Checked(DataRow row,int? scanNum)
        {
            // Applies one scan to a DataList row and to its copy in SaveDataList. The copy is
            // taken as the first SaveDataList row with code NO whose CHECKED is not 1 or 4, so
            // SaveDataList must hold such a row when this is called. The rows' CHECKED becomes 1
            // when the scan count reaches the pick quantity, or 3 otherwise.
            List<DataRow> rows = SaveDataList.AsEnumerable().Where(r => Proxy.Converter.Convert<string>(r["PACKAGE_NUMBER"]) == NO && !(Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 1 || Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 4)).ToList();
            // Both copies are incremented because the SaveDataList rows were added as separate
            // value copies.
            rows[0]["SCAN_QUANTITY"] = Proxy.Converter.Convert<int?>(rows[0]["SCAN_QUANTITY"]) + 1;
            //更改数据
            row["SCAN_QUANTITY"] = Proxy.Converter.Convert<int?>(row["SCAN_QUANTITY"]) + 1;
            // For example, with PICK_QUANTITY 2 the first scan leaves SCAN_QUANTITY 1 and CHECKED
            // 3, and the second brings it to 2 and CHECKED 1.
            if (row["SCAN_QUANTITY"].Equals(row["PICK_QUANTITY"]))
            {
                row["CHECKED"] = 1;
                rows[0]["CHECKED"] = 1;
            }
            else
            {
                row["CHECKED"] = 3;
                rows[0]["CHECKED"] = 3;
                rows[0]["IsSelected"] = true;
            }

            //设置订单顺序
            row["ISSCANED"] = scanNum;
            // The label is printed only when every row in SaveDataList has reached its pick
            // quantity, so one tracking number prints once after its last package scan.
            string str = "";
            foreach (DataRow dr in SaveDataList.Rows)
            {
                if (!dr["SCAN_QUANTITY"].Equals(dr["PICK_QUANTITY"]))
                {
                    str = "No";
                    break;
                }
            }
            if (string.IsNullOrEmpty(str))
            {
                // The print result text is stored in the row's MESSAGE column for display.
                row["MESSAGE"] = PrintSheet(Proxy.Converter.Convert<string>(row["TRACKING_NUMBER"]), Proxy.Converter.Convert<int?>(row["OUT_ORDER_ID"]));
                if (row["MESSAGE"].ToString() == Language.Get("Lang.PrintSheet"))
                {
                    row["CHECKED"] = 1;
                    IsSuccess = true;
                    Message = Language.Get("Lang.PrintSheet");
                    IsFinishi();
                }
                else 
                {
                    // CHECKED 4 marks the row as failed; AddData and Checked skip it like a
                    // finished row, and IsFinishi counts it as done.
                    row["CHECKED"] = 4;
                    IsSuccess = false;
                    Message = Language.Get("Lang.PrintFail");
                    IsFinishi();
                }
                // Emptying SaveDataList after the print attempt, whether it worked or failed, ends
                // this tracking number, so the next scan starts a new one in AddData.
                SaveDataList.Clear();
            }
            else
            {
                // Called before SaveDataList is cleared, so its quantity sum covers the current
                // tracking number.
                IsFinishi();
                IsSuccess = true;
                Message = Language.Get("Lang.Speech.CheckOut.InputSuccess");
            }
        }
        /// <summary>
        /// 同一个快递订单数量集合
        /// </summary>
        public void IsFinishi() 
        {
            // Clears the waybill display values once WayBillNum is complete. It is complete when
            // the number of its rows with CHECKED 1 or 4 equals TotalNum, or when the summed
            // SCAN_QUANTITY in SaveDataList equals TotalNum.
            int num = 0;
            List<DataRow> row = DataList.AsEnumerable().Where(r => Proxy.Converter.Convert<string>(r["TRACKING_NUMBER"]) == WayBillNum && (Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 1 || Proxy.Converter.Convert<int?>(r["CHECKED"].ToString()) == 4)).ToList();
            foreach (DataRow dr in SaveDataList.Rows)
            {
                num += int.Parse(dr["SCAN_QUANTITY"].ToString());
            }
            // For example, TotalNum 5 with scanned quantities 3 and 2 in SaveDataList gives num 5
            // and resets the display.
            if (row.Count == TotalNum || num == TotalNum)
            {
                WayBillNum = null;
                TotalNum = null;
                PackageNumbers = null;
            }
            // Replaces DataList with a new table in its current view order, which raises the
            // change notification so the grid rebinds; row objects held by callers then belong to
            // the old table.
            DataList = DataList.DefaultView.ToTable();
        }
        /// <summary>
        /// 没扫描或扫描成功
        /// </summary>
        public void ClearData()
        {
            // Resets the scan box and asks the view to focus it for the next scan.
            NO = null;
            //清空文本框
            IsTextFocus = true;
        }

        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // Export needs a loaded table; a table with no columns is refused just like a null
            // one.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // Exports only package code, tracking number, scanned, picked and item quantities and
            // shelf location, each under a localized header.
            List<ExcelGridTextColumn> cols = new List<ExcelGridTextColumn>();
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.PackageNumber"), "PACKAGE_NUMBER"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackingNumber"), "TRACKING_NUMBER"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.QuantityOfScan"), "SCAN_QUANTITY"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.PickQuantity"), "PICK_QUANTITY"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
            cols.Add(new ExcelGridTextColumn(Language.Get("Lang.ShelfLocation"), "NAME"));

            // The export window takes DataList as its source and opens without blocking.
            ExportWindow exportW = new ExportWindow();
            (exportW.DataContext as ExportViewModel).DataSouce = DataList;
            (exportW.DataContext as ExportViewModel).Columns = cols;
            (exportW.DataContext as ExportViewModel).Name = Language.Get("Lang.Permission.R_OutBoundPrintNumber");
            exportW.Show();
        }

        /// <summary>
        /// Undoes scanning for one tracking number. The last selected row in DataList picks the
        /// tracking number. Every DataList row whose package code matches a row of that tracking
        /// number gets its scan count and CHECKED set to 0, and that tracking number's rows are
        /// removed from SaveDataList.
        /// </summary>
        public void ResetTheNumberOfScans()
        {
            if (DataList != null)
            {
                List<DataRow> rows = new List<DataRow>();
                List<DataRow> rows1 = new List<DataRow>();
                if (DataList == null&& DataList.Rows.Count == 0) 
                {
                    MessageBox.Show("Lang.PleaseCheckTheData");
                    return;
                }
                // rows and rows1 are overwritten on each selected row, so only the last selected
                // row in table order decides what is reset; with nothing selected both stay empty
                // and no row changes.
                foreach (DataRow row in DataList.Rows) 
                {
                    if (Proxy.Converter.Convert<bool>(row["IsSelected"].ToString()))
                    {
                        rows = DataList.AsEnumerable().Where(e => e["TRACKING_NUMBER"].ToString() == row["TRACKING_NUMBER"].ToString()).ToList();
                        rows1 = SaveDataList == null ? new List<DataRow>() : SaveDataList.AsEnumerable().Where(e => e["TRACKING_NUMBER"].ToString() == row["TRACKING_NUMBER"].ToString()).ToList();
                    }
                }
                foreach (DataRow row in DataList.Rows)
                {
                    foreach (DataRow row1 in rows)
                    {
                        // Matching is by package code, so a row of another tracking number that
                        // shares a package code is reset as well.
                        if (row1["PACKAGE_NUMBER"].ToString() == row["PACKAGE_NUMBER"].ToString())
                        {

                            row["SCAN_QUANTITY"] = 0;
                            row["CHECKED"] = 0;
                            if (SaveDataList != null && SaveDataList.Rows.Count > 0)
                            {
                                foreach (DataRow _row in rows1)
                                {
                                    SaveDataList.Rows.Remove(_row);
                                }

                            }
                        }
                    }
                }
                // WayBillNum and TotalScan are left as they are; only the input, the waybill total
                // and the package list are cleared.
                NO = null;
                TotalNum = null;
                PackageNumbers = null;
                // Rebuilding the table raises the change notification so the grid shows the reset
                // counts.
                DataList = DataList.DefaultView.ToTable();
            }
        }
    }

}
