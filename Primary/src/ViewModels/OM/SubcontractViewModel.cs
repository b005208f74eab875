/*
 * Drives a WPF scanning station that checks picked packages against their waybills and prints each
 * waybill's label once all its packages are scanned. NOInput routes each scan: text matching the
 * batch pattern loads that batch's package rows into DataList, and any other text is treated as a
 * package number and counted. The first package of a waybill copies that waybill's rows into
 * SaveDataList. Checked then raises scan counts in both tables, and once every SaveDataList row
 * has as many scans as its quantity, it calls PrintSheet and empties SaveDataList so the next scan
 * starts a new waybill. The CHECKED column holds each row's state: 0 when loaded or reset, 1
 * complete, 2 copied while incomplete, 3 partly scanned, 4 label print failed, 5 cancelled order.
 * Print reprints labels for selected rows, ResetTheNumberOfScans clears counts for the selected
 * rows' waybills, and Export hands DataList to an export window.
 */
using Controls.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using NLog;
using Primary.Utils;
using Spire.Pdf;
using System;
using System.Net;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json;
using System.Drawing.Printing;
using System.Diagnostics;
using Converter = Core.Proxy.Converter;

namespace Primary.ViewModels.OM
{
    /// <summary>
    /// 外部加工
    /// </summary>
    public class SubcontractViewModel : NotificationObject
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Rows of the loaded batch, one per package number of each out order. SCAN_QUANTITY,
        /// CHECKED, ISSCANED and MESSAGE are updated in place as packages are scanned, and every
        /// scan, print and reset path reads this table.
        /// </summary>
        private DataTable _dataList;
        /// <summary>
        /// Working copy of the waybill being scanned. It is null after a batch loads, becomes an
        /// empty clone of DataList's columns filled with that waybill's rows when its first package
        /// is scanned, and is emptied after its label prints. Whether it has rows decides which
        /// branch NOInput takes.
        /// </summary>
        private DataTable _savedataList;
        /// <summary>
        /// Set true after each handled scan and after printing; the setter raises a change
        /// notification even when the value is already true.
        /// </summary>
        private bool _isTextFocus = false;
        private string _no;
        private string _wayBillNum;
        private int? _totalNum;
        private string _packageNumbers;
        /// <summary>
        /// Tracking numbers already passed to PrintSheet; a number found here gets the repeat-print
        /// text back instead of a second label.
        /// </summary>
        private List<string> _saveList = new List<string>();
        /// <summary>
        /// Running count of accepted package scans. It starts at 0 and is not reset when a new
        /// batch loads, and each counted scan stamps its value into the row's ISSCANED column.
        /// </summary>
        private int? _totalScan = 0;

        /// <summary>
        /// Batch number of the loaded pick list, compared with t.batch in the batch query; package
        /// scans are refused while it is empty.
        /// </summary>
        private string _batch;
        private string _message;
        private bool? _isSuccess;

        public DelegateCommand NOInputCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ResetTheNumberOfScansCommand { get; private set; }
        public DelegateCommand PrintCommand { get; private set; }
        public List<string> SaveList
        {
            get { return _saveList; }
            set { _saveList = value; RaisePropertyChanged("SaveList"); }
        }
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }
        public DataTable SaveDataList
        {
            get { return _savedataList; }
            set { _savedataList = value; RaisePropertyChanged("SaveDataList"); }
        }
        public bool IsTextFocus
        {
            get { return _isTextFocus; }
            set { _isTextFocus = value; RaisePropertyChanged("IsTextFocus"); }
        }

        /// <summary>
        /// 扫描单号
        /// </summary>
        public string NO
        {
            get { return _no; }
            set { _no = value; RaisePropertyChanged("NO"); }
        }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WayBillNum
        {
            get { return _wayBillNum; }
            set { _wayBillNum = value; RaisePropertyChanged("WayBillNum"); }
        }
        /// <summary>
        /// 总数
        /// </summary>
        public int? TotalNum
        {
            get { return _totalNum; }
            set { _totalNum = value; RaisePropertyChanged("TotalNum"); }
        }

        /// <summary>
        /// 扫描次数
        /// </summary>
        public int? TotalScan
        {
            get { return _totalScan; }
            set { _totalScan = value; RaisePropertyChanged("TotalScan"); }
        }
        /// <summary>
        /// 包裹号集合
        /// </summary>
        public string PackageNumbers
        {
            get { return _packageNumbers; }
            set { _packageNumbers = value; RaisePropertyChanged("PackageNumbers"); }
        }
        /// <summary>
        /// 批号--拣货单号
        /// </summary>
        public string Batch
        {
            get { return _batch; }
            set
            {
                _batch = value;
                RaisePropertyChanged("Batch");
            }
        }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set
            {
                _isSuccess = value;
                RaisePropertyChanged("IsSuccess");
            }
        }

        /// <summary>
        /// 计量方式
        /// </summary>
        public int? VolumetricMethod { get; set; }
        /// <summary>
        /// 计量系数
        /// </summary>
        public decimal? VolumetricRate { get; set; }

        /// <summary>
        /// 计量系数类型
        /// </summary>
        public int VolumetricType { get; set; }

        /// <summary>
        /// Each command runs its method directly, and none is given a can-execute condition.
        /// </summary>
        public SubcontractViewModel()
        {
            NOInputCommand = new DelegateCommand(NOInput);
            ExportCommand = new DelegateCommand(Export);
            ResetTheNumberOfScansCommand = new DelegateCommand(ResetTheNumberOfScans);
            PrintCommand = new DelegateCommand(Print);
        }
        /// <summary>
        /// 重打影像
        /// </summary>
        public void Print()
        {
            if (this.DataList != null)
            {
                // bool.Parse requires every IsSelected cell to read "True" or "False". Unlike
                // PrintSheet, this path neither consults SaveList nor posts the print log, so
                // reprints are never blocked as repeats.
                var orderList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow row in orderList)
                {
                    if (row["LABEL_URL"].ToString() != null)
                    {
                        // For this configured server URL the label comes from the /label endpoint
                        // as Base64 text. PrintSheet uses this route for two URLs, while Print
                        // uses it for only the first of them; every other server downloads the PDF
                        // from LABEL_URL.
                        if (Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8521/")
                        {
                            var trace = new
                            {
                                trackingNumber = row["TRACKING_NUMBER"].ToString(),
                                countryCode = ""
                            };
                            string jsonData = JsonConvert.SerializeObject(trace);
                            var resulto = Core.Proxy.DataRequest.Post<object>("/label", jsonData, 300000);
                            // A status other than success skips this row without any message.
                            if (resulto.Status == "success")
                            {
                                string InstallURI = Environment.CurrentDirectory;
                                string dir = InstallURI + @"\DownloadTemplate";


                                // The PDF is written to the current directory, named after the
                                // tracking number plus a timestamp to the second, so reprints in
                                // different seconds produce separate files.
                                var _path = InstallURI + @"\" + "面单-" + trace.trackingNumber + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                            

                                // Base64 text uses '+', which can arrive as a space.
                                // Convert.FromBase64String skips spaces as whitespace, so without
                                // this swap the decoded bytes would be wrong.
                                resulto.Data = resulto.Data.ToString().Replace(' ', '+');
                                byte[] arr = new MemoryStream(Convert.FromBase64String(resulto.Data.ToString())).ToArray();
                                try
                                {
                                    if (!Directory.Exists(dir))   //判断路径是否存在 
                                    {
                                        Directory.CreateDirectory(dir);  //不存在则创建 
                                    }
                                    File.Create(_path).Close();
                                    using (FileStream fs = new FileStream(_path, FileMode.Create, FileAccess.Write))
                                    {

                                        fs.Write(arr, 0, arr.Length);
                                        fs.Flush();
                                        fs.Close();
                                    }

                                    PdfDocument pdf = new PdfDocument();
                                    if (!File.Exists(_path))  //判断文件是否存在
                                    {
                                        // A missing file returns from Print entirely, so any later
                                        // selected rows are not printed.
                                        System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.NotExist", row["TRACKING_NUMBER"].ToString() + ".pdf"));
                                        return;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            pdf.LoadFromFile(_path);  //读取文件
                                            System.Drawing.Printing.PrintDocument printDoc = pdf.PrintDocument;
                                            printDoc.PrintController = new System.Drawing.Printing.StandardPrintController();
                                            printDoc.Print();   //执行打印
                                            pdf.Close();
                                        }
                                        catch (Exception ex)   //print方法对pdf版本要求比较严格，有可能报错，因此采用第二方案
                                        {

                                            // When loading or printing throws, the PDF is opened
                                            // with the shell's default handler so the operator can
                                            // print it by hand.
                                            Process.Start(_path);
                                            pdf.Close();

                                        }

                                    }
                                }
                                catch (Exception ex)
                                {

                                    // A decode, write or print failure for this row is shown, and
                                    // the loop then continues with the next selected row.
                                    MessageBox.Show(ex.Message);
                                }
                            }
                            
                        }
                        else
                        {
                            //下载面单PDF并打印
                            string InstallURI = Environment.CurrentDirectory;
                            string dir = InstallURI + @"\DownloadTemplate";
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);  //不存在则创建 
                            }
                            // Downloaded labels are named after the tracking number alone, so a
                            // reprint overwrites the earlier file.
                            string path = dir + @"\" + row["TRACKING_NUMBER"].ToString() + ".pdf";
                            PdfDocument pdf = new PdfDocument();
                            WebClient wc = new WebClient();
                            try
                            {


                                wc.DownloadFile(row["LABEL_URL"].ToString(), path);
                                if (!File.Exists(path))  //判断文件是否存在
                                {
                                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.NotExist", row["TRACKING_NUMBER"].ToString() + ".pdf"));
                                    return;
                                }
                                else
                                {
                                    pdf.LoadFromFile(path);
                                    System.Drawing.Printing.PrintDocument printDoc = pdf.PrintDocument;
                                    printDoc.PrintController = new System.Drawing.Printing.StandardPrintController();
                                    printDoc.Print();   //执行打印
                                    pdf.Close();
                                    IsTextFocus = true;
                                }
                            }
                            catch (Exception)
                            {

                                // If the download, load or print fails, the file is opened
                                // instead; if that also fails, the print-failure text is shown
                                // along with the error.
                                try
                                {

                                    Process.Start(path);
                                    pdf.Close();
                                    IsTextFocus = true;
                                }

                                catch (Exception ex)
                                {

                                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PrintFail") + ":" + ex.Message);

                                }


                            }
                        }




                    }
                }
            }
        }
        /// <summary>
        /// Handles one scan held in NO. Every path except the empty-input check calls ClearData so
        /// NO is cleared for the next scan. Batch scans speak their result and return early, so the
        /// final spoken Message covers package scans only.
        /// </summary>
        public void NOInput()
        {
            try
            {
                if (string.IsNullOrEmpty(NO))
                {
                    IsSuccess = false;
                    Message = Core.Proxy.Language.Get("Lang.ScanPackageNumber");
                    Speech.SpeakAsync(Message);
                    return;
                }
                // IsMatch is not anchored, so any text containing eight digits, a hyphen and six
                // or more digits counts as a batch number; all other text is taken as a package
                // number.
                Regex reg = new Regex(@"\d{8}-\d{6,}");
                if (reg.IsMatch(NO))
                {
                    // The first batch is accepted as is. A different batch needs confirmation
                    // because loading it discards the current batch's progress. Rescanning the
                    // same batch skips the prompt and reloads it, which resets its scan counts.
                    if (string.IsNullOrEmpty(Batch))
                    {
                        Batch = NO;
                    }
                    //剪枝操作
                    else if (Batch != NO)
                    {
                        if (MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmEnd"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Batch = NO;
                            DataList.Clear();
                        }
                        else
                        {
                            // Declining keeps the current batch and its rows untouched.
                            ClearData();
                            return;
                        }
                    }


                    // Items are summed per pick list, SKU, package number and out order, and a
                    // missing package number falls back to the SKU. Orders with status 3 are left
                    // out, and the counters start at 0 with an empty message. Single quotes in
                    // Batch are doubled so the value stays inside its SQL literal.
                    var sql = $@"
                                          select tl.picking_list_id,
                                                   o.tracking_number,
                                                   o.status,
                                                   o.label_url,
                                                   o.id out_order_id,
                                                   tl.package_number,
                                                   --tl.location,
                                                   tl.quantity,
                                                   0 scan_quantity,
                                                   0 checked,
							                       0 isScaned,
                                                   '' message
                                              from t_picking_list t
                                              left join (select sum(pl.quantity) quantity,
                                                                pl.out_order_id,
                                                                pl.picking_list_id,
                                                                nvl(pl.package_number, pl.sku) package_number
                                                           from t_picking_list_item pl
                                                          group by pl.picking_list_id,
                                                                   pl.sku,
                                                                   pl.package_number,
                                                                   pl.out_order_id) tl
                                                on t.id = tl.picking_list_id
                                              inner join (select t.* from t_out_order t ) o --where t.status !=1 and t.status !=2
                                                on tl.out_order_id = o.id where t.batch = '{Batch.Replace("'", "''")}' and o.status!=3 order by o.tracking_number asc";

                    DataList = Core.Proxy.DataRequest.Query(sql, Utils.DataColumnUtils.IsSelectedDefaultFalse);
                    // A new DataList discards any waybill in progress, so SaveDataList and the
                    // waybill display fields are reset with it.
                    SaveDataList = null;
                    WayBillNum = null;
                    TotalNum = null;
                    PackageNumbers = null;
                    if (DataList.Rows.Count == 0)
                    {
                        // An unknown batch clears Batch, so the next scan is again expected to be
                        // a batch number.
                        IsSuccess = false;
                        Message = Core.Proxy.Language.Get("Lang.Alert.NotExist", "Lang.PickingListNo");
                        Speech.SpeakAsync(Message);
                        Batch = null;
                        ClearData();
                        return;
                    }

                    IsSuccess = true;
                    Message = Core.Proxy.Language.Get("Lang.ScanSuccess");
                    Speech.SpeakAsync(Message);

                    ClearData();
                    return;

                }
                else
                {
                    // Package scans are refused until a batch is loaded.
                    if (string.IsNullOrEmpty(Batch))
                    {
                        ClearData();
                        IsSuccess = false;
                        Message = Core.Proxy.Language.Get("Lang.ScanBatchNum");
                        Speech.SpeakAsync(Message);
                        return;
                    }

                    // A package number that appears in no row of the batch is rejected before
                    // TotalScan is advanced.
                    if (DataList != null && DataList.Rows.Count > 0 && DataList.AsEnumerable().Where(p => p["PACKAGE_NUMBER"].ToString() == NO).ToList().Count == 0)
                    {
                        IsSuccess = false;
                        Message = Core.Proxy.Language.Get("Lang.Alert.NotExist", "Lang.PackageNumber");
                        ClearData();
                        Speech.SpeakAsync(Message);
                        return;
                    }
                    // The scan count advances here, so a scan rejected further down still keeps
                    // the increment.
                    TotalScan = TotalScan + 1;
                    // A waybill is in progress. The scanned package must match a SaveDataList row
                    // that is neither complete (1) nor print-failed (4), so packages of other
                    // waybills are refused until this one prints or is reset.
                    if (SaveDataList != null && SaveDataList.Rows.Count > 0)
                    {
                        //判断已扫描列表中是否存在包裹号
                        var isScanOrder = SaveDataList.AsEnumerable().Where(r => Converter.Convert<string>(r["PACKAGE_NUMBER"]) == NO && (Converter.Convert<int?>(r["CHECKED"].ToString()) != 1 && Converter.Convert<int?>(r["CHECKED"].ToString()) != 4)).ToList();
                        if (isScanOrder.Count == 0)
                        {
                            IsSuccess = false;
                            Message = Core.Proxy.Language.Get("Lang.ScanFailed") + ":" + Core.Proxy.Language.Get("Lang.PackageNumberNotInOrder");
                            ClearData();
                            Speech.SpeakAsync(Message);
                            return;
                        }
                        // IsSelected is cleared on rows up to the first open row with this package
                        // number, which is then selected and counted; rows after it keep their
                        // previous selection.
                        foreach (DataRow row in DataList.Rows)
                        {
                            row["IsSelected"] = false;
                            if (Converter.Convert<string>(row["PACKAGE_NUMBER"]) == NO && Converter.Convert<int?>(row["CHECKED"].ToString()) != 1 && Converter.Convert<int?>(row["CHECKED"].ToString()) != 4)
                            {
                                row["IsSelected"] = true;
                                Checked(row, TotalScan);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // No waybill is in progress, so this package starts one; its waybill is
                        // found through the first open row that carries the package number.
                        var orderSigle = DataList.AsEnumerable().Where(r => Converter.Convert<string>(r["PACKAGE_NUMBER"]) == NO && (Converter.Convert<int?>(r["CHECKED"].ToString()) != 1 && Converter.Convert<int?>(r["CHECKED"].ToString()) != 4)).ToList();
                        // 判断包裹号是否重复--始终是当做运单号处理
                        if (orderSigle.Count > 0)
                        {
                            // The added condition tests orderSigle[0], which the filter above
                            // already restricts to states other than 1 and 4, so this selects
                            // every row sharing that tracking number.
                            var orderfirst = DataList.AsEnumerable().Where(r => Converter.Convert<string>(r["TRACKING_NUMBER"]) == Converter.Convert<string>(orderSigle[0]["TRACKING_NUMBER"]) && (Converter.Convert<int?>(orderSigle[0]["CHECKED"].ToString()) != 1 && Converter.Convert<int?>(orderSigle[0]["CHECKED"].ToString()) != 4)).ToList();
                            if (orderfirst.Count > 0)
                            {
                                //将已扫描包裹存入已扫描列表
                                SaveDataList = DataList.Clone();
                                // SaveDataList has just become an empty copy of DataList's
                                // columns. Each row of this waybill is selected if it carries the
                                // scanned package, given its starting state, and copied unless its
                                // order is cancelled.
                                var orderNO = Converter.Convert<string>(orderSigle[0]["TRACKING_NUMBER"]);
                                foreach (DataRow row in DataList.Rows)
                                {
                                    if (Converter.Convert<string>(row["TRACKING_NUMBER"]) == orderNO && row["PACKAGE_NUMBER"].ToString() == NO)
                                    {
                                        row["IsSelected"] = true;
                                    }
                                    if (Converter.Convert<string>(row["TRACKING_NUMBER"]) == orderNO)
                                    {
                                        // STATUS 2 marks a cancelled order. Its rows get state 5
                                        // and stay out of SaveDataList, which keeps them out of
                                        // the counting loop below and leaves the cancellation text
                                        // as the spoken message.
                                        if (row["STATUS"].ToString() == "2")
                                        {
                                            row["CHECKED"] = 5;
                                            IsSuccess = false;
                                            Message = Core.Proxy.Language.Get("Lang.OrderCancelled");
                                        }
                                        else
                                        {
                                            // Equals compares the boxed cell values, so a row
                                            // counts as complete only when both cells hold the
                                            // same type and number.
                                            if (row["SCAN_QUANTITY"].Equals(row["QUANTITY"]))
                                            {
                                                row["CHECKED"] = 1;
                                            }
                                            else
                                            {
                                                row["CHECKED"] = 2;
                                            }
                                            // ItemArray copies the values into a new row, so later
                                            // edits to the DataList row do not reach the saved
                                            // copy; Checked updates both.
                                            SaveDataList.Rows.Add(row.ItemArray);
                                        }
                                    }
                                }
                            }
                        }
                        // The scan is counted against the first row with this package number that
                        // is not complete, print-failed or cancelled. If no row qualifies, nothing
                        // is counted.
                        foreach (DataRow row in DataList.Rows)
                        {
                            if (Converter.Convert<string>(row["PACKAGE_NUMBER"]) == NO && Converter.Convert<int?>(row["CHECKED"].ToString()) != 1 && Converter.Convert<int?>(row["CHECKED"].ToString()) != 4 && Converter.Convert<int?>(row["CHECKED"].ToString()) != 5)
                            {
                                var packageNumOrder = DataList.AsEnumerable().Where(r => Converter.Convert<string>(r["PACKAGE_NUMBER"]) == NO).ToList();
                                var orders = DataList.AsEnumerable().Where(r => Converter.Convert<string>(r["TRACKING_NUMBER"]) == packageNumOrder[0]["TRACKING_NUMBER"].ToString()).ToList();
                                WayBillNum = orders[0]["TRACKING_NUMBER"].ToString();
                                // TotalNum becomes the summed quantity of all the waybill's rows,
                                // and PackageNumbers lists their package numbers one per line.
                                // Concatenating onto a null PackageNumbers starts from an empty
                                // string. Example: packages A (quantity 1) and B (quantity 2) give
                                // TotalNum 3.
                                TotalNum = 0;
                                foreach (DataRow orderRow in orders)
                                {
                                    PackageNumbers = PackageNumbers + orderRow["PACKAGE_NUMBER"].ToString() + "\r\n";
                                    TotalNum = TotalNum + int.Parse(orderRow["QUANTITY"].ToString());
                                }
                                Checked(row, TotalScan);
                                break;
                            }
                        }
                    }
                    //排序
                    DataList.DefaultView.Sort = "ISSCANED DESC";
                    ClearData();
                }
                // Package scans end by speaking whichever Message the branch above set.
                Speech.SpeakAsync(Message);
            }
            catch (Exception ex)
            {
                // Any exception, such as from the query or printing, is shown, and the input is
                // cleared so scanning can continue.
                MessageBox.Show(ex.Message);
                ClearData();
            }
        }
        /// <summary>
        /// 打印面单
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="address"></param>
        /// <param name="outOrderId"></param>
        /// <returns></returns>
        public string PrintSheet(string trackingNumber, string address, int? outOrderId)
        {

            // The returned text is the outcome. Checked treats only the localized Lang.PrintSheet
            // text as success, so the repeat text, an empty string, a missing-label text or an
            // exception message all leave the row in state 4.
            if (SaveList.Count == 0)
            {
                SaveList.Add(trackingNumber);
            }
            else
            {
                var order = SaveList.Where(s => s.ToString() == trackingNumber).ToList();
                if (order.Count > 0)
                {
                    return "面单重复打印，请手动打印";
                }
            }
            try
            {
                //面单服务
                if (Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8521/" || Core.Proxy.Language.Get("server.url") == "http://203.0.113.11:8521/")
                {
                    // For either of these two configured server URLs the label is fetched as
                    // Base64 from the /label endpoint; any other server downloads the PDF from
                    // address instead.
                    var trace = new
                    {
                        trackingNumber = trackingNumber,
                        countryCode = "",
                    };
                    // The elapsed time of the /label call is logged at Debug level; Duration keeps
                    // the span non-negative.
                    TimeSpan starttime = new TimeSpan(DateTime.Now.Ticks);
                    string jsonData = JsonConvert.SerializeObject(trace);
                    var resulto = Core.Proxy.DataRequest.Post<object>("/label", jsonData, 300000);
                    if (resulto.Status == "success")
                    {
                        TimeSpan endtime = new TimeSpan(DateTime.Now.Ticks);
                        TimeSpan ts = endtime.Subtract(starttime);
                        TimeSpan ts1 = ts.Duration();
                        string span = ts1.Hours + " h " + ts1.Minutes + " min " + ts1.Seconds + " s " + ts1.Milliseconds + " ms ";
                        _logger.Debug("下载文件所用时间:" + span);
                        string InstallURI = Environment.CurrentDirectory;
                        string dir = InstallURI + @"\DownloadTemplate";
                        // Same timestamped naming in the current directory as in Print, so
                        // repeated prints never share a file.
                        var _path = InstallURI + @"\" + "面单-" + trace.trackingNumber + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";



                        // Restores '+' characters that arrived as spaces, as in Print, before
                        // decoding.
                        resulto.Data = resulto.Data.ToString().Replace(' ', '+');
                        byte[] arr = new MemoryStream(Convert.FromBase64String(resulto.Data.ToString())).ToArray();
                        try
                        {
                            if (!Directory.Exists(dir))   //判断路径是否存在 
                            {
                                Directory.CreateDirectory(dir);  //不存在则创建 
                            }
                            File.Create(_path).Close();
                            using (FileStream fs = new FileStream(_path, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(arr, 0, arr.Length);
                                fs.Flush();
                                // The size is rounded up to whole kilobytes, so 1500 bytes logs as
                                // 2 KB.
                                _logger.Debug("文件大小:" + Math.Ceiling(arr.Length / 1024.0) + " KB");
                                fs.Close();
                            }
                           

                            PdfDocument pdf = new PdfDocument();
                            if (!File.Exists(_path))  //判断文件是否存在
                            {
                                System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.NotExist", trackingNumber + ".pdf"));
                            }
                            try
                            {
                                pdf.LoadFromFile(_path);
                                System.Drawing.Printing.PrintDocument printDoc = pdf.PrintDocument;
                                printDoc.PrintController = new System.Drawing.Printing.StandardPrintController();
                                printDoc.Print();   //执行打印
                                pdf.Close();
                                try
                                {
                                    string outJson;
                                    outJson = JsonConvert.SerializeObject(new 
                                    {
                                        trackingNumber = trackingNumber,
                                    });
                                    // The print log is posted only after Print returns. Any
                                    // failure to post it is swallowed, so a printed label still
                                    // reports success.
                                    Core.Proxy.DataRequest.Post<dynamic>("/out_order/addLog", outJson);
                                }
                                catch(Exception)
                                {
                                    
                                }
                                return Core.Proxy.Language.Get("Lang.PrintSheet");
                            }
                            catch (Exception ex)   //print方法对pdf版本要求比较严格，有可能报错，因此采用第二方案
                            {

                                // When printing throws, the PDF is opened in the default viewer
                                // and the success text is still returned. Checked then marks the
                                // row complete, and no print log is posted.
                                Process.Start(_path);
                                pdf.Close();
                                return Core.Proxy.Language.Get("Lang.PrintSheet");

                            }

                        }
                        catch (Exception ex)
                        {

                            // Decode, write or load failures return the exception text, which
                            // Checked records as a failed print.
                            return ex.Message;
                        }
                    }
                    // A /label response other than success returns an empty string, which Checked
                    // also treats as a failure.
                    return "";
                }

                string tmpDoc = null;
                PdfDocument pdfDoc = new PdfDocument();
                string path = Environment.CurrentDirectory + @"\DownloadTemplate";
                // Downloaded labels go into DownloadTemplate under the tracking number alone,
                // replacing any earlier file with that name.
                tmpDoc = path + "\\" + trackingNumber + ".pdf";
               
                if (address == null)
                {
                    // A row with no label URL gets the SheetIsNull text and nothing is downloaded.
                    return Core.Proxy.Language.Get("Lang.SheetIsNull");
                }
                
                WebClient wc = new WebClient();
                // A download error falls through to the outer catch and comes back as text.
                wc.DownloadFile(address, tmpDoc);

                if (!File.Exists(tmpDoc))  //判断文件是否存在
                {
                    return Core.Proxy.Language.Get("Lang.Alert.NotExist", trackingNumber + ".pdf");
                }
                try
                {
                    pdfDoc.LoadFromFile(tmpDoc);
                    System.Drawing.Printing.PrintDocument printDoc = pdfDoc.PrintDocument;

                    printDoc.PrintController = new System.Drawing.Printing.StandardPrintController();
                    printDoc.Print();   //执行打印
                    pdfDoc.Close();
                    try
                    {
                        string outJson;
                        outJson = JsonConvert.SerializeObject(new
                        {
                            trackingNumber = trackingNumber,
                        });
                        Core.Proxy.DataRequest.Post<dynamic>("/out_order/addLog", outJson);
                    }
                    catch (Exception)
                    {

                    }
                    return Core.Proxy.Language.Get("Lang.PrintSheet");
                }
                catch (Exception ex)   //print方法对pdf版本要求比较严格，有可能报错，因此采用第二方案
                {
                    var message = ex.Message;
                    System.Diagnostics.Process.Start(tmpDoc);
                    pdfDoc.Close();
                    return Core.Proxy.Language.Get("Lang.PrintSheet");

                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Counts one scan of package NO on a DataList row and mirrors it on the first open
        /// SaveDataList row with that package number. SaveDataList must hold such a row; otherwise
        /// indexing saveRow[0] throws, and NOInput catches it. Once every saved row's scan count
        /// equals its quantity, the label is printed and SaveDataList is emptied.
        /// </summary>
        public void Checked(DataRow row, int? scanNum)
        {
            //扫描包裹，累加扫描包裹数
            row["SCAN_QUANTITY"] = Converter.Convert<int?>(row["SCAN_QUANTITY"]) + 1;
            //查询已扫包裹
            var saveRow = SaveDataList.AsEnumerable().Where(r => Converter.Convert<string>(r["PACKAGE_NUMBER"]) == NO && ((Converter.Convert<int?>(r["CHECKED"].ToString()) != 1 && Converter.Convert<int?>(r["CHECKED"].ToString()) != 4))).ToList();
            saveRow[0]["SCAN_QUANTITY"] = Converter.Convert<int?>(saveRow[0]["SCAN_QUANTITY"]) + 1;
            //若包裹数量一致，状态改为1，反之改为3
            if (row["SCAN_QUANTITY"].Equals(row["QUANTITY"]))
            {
                row["CHECKED"] = 1;
                saveRow[0]["CHECKED"] = 1;
            }
            else
            {
                // Completion is judged on the DataList row. A partly scanned package gets state 3
                // in both tables, and its saved copy is selected.
                row["CHECKED"] = 3;
                saveRow[0]["CHECKED"] = 3;
                saveRow[0]["IsSelected"] = true;
            }

            string isOk = "";
            // The label prints only when no saved row is short of its quantity. Example, with A
            // (quantity 1) and B (quantity 2): scanning A completes A, but B is still at 0, so
            // nothing prints. After B's second scan every saved row matches, and PrintSheet runs.
            foreach (DataRow row1 in SaveDataList.Rows)
            {
                if (!row1["SCAN_QUANTITY"].Equals(row1["QUANTITY"]))
                {
                    isOk = "No";
                    break;
                }
            }
            //判断是否可以打印某一运单号的面单
            if (string.IsNullOrEmpty(isOk))
            {
                // Only the row of the final scan receives PrintSheet's text in MESSAGE, and that
                // text decides whether its state becomes 1 or 4.
                row["MESSAGE"] = PrintSheet(Converter.Convert<string>(row["TRACKING_NUMBER"]), Converter.Convert<string>(row["LABEL_URL"]), Converter.Convert<int?>(row["OUT_ORDER_ID"]));
                if (row["MESSAGE"].ToString() == Core.Proxy.Language.Get("Lang.PrintSheet"))
                {
                    row["CHECKED"] = 1;
                    IsSuccess = true;
                    Message = Core.Proxy.Language.Get("Lang.PrintSheet");
                    IsFinishi();
                }
                else
                {
                    row["CHECKED"] = 4;
                    IsSuccess = false;
                    Message = Core.Proxy.Language.Get("Lang.PrintFail");
                    IsFinishi();
                }
                // Emptying SaveDataList ends the waybill, so NOInput treats the next package scan
                // as the start of a new one.
                SaveDataList.Clear();
            }
            else
            {
                IsFinishi();
                IsSuccess = true;
                Message = Core.Proxy.Language.Get("Lang.Speech.CheckOut.InputSuccess");
            }
            // The scan number lets the view, sorted by ISSCANED descending, show the most recently
            // scanned rows first.
            row["ISSCANED"] = scanNum;


        }
        /// <summary>
        /// Clears the waybill display once the WayBillNum rows in state 1 or 4 match TotalNum,
        /// either by row count or by summed quantity. Example, with TotalNum 3 from A (1) and B
        /// (2): after A alone the count and sum are both 1; once B is done they are 2 and 3, so the
        /// fields are cleared.
        /// </summary>
        public void IsFinishi()
        {
            int qantity;
            qantity = 0;
            var orders = DataList.AsEnumerable().Where(r => Converter.Convert<string>(r["TRACKING_NUMBER"]) == WayBillNum && (Converter.Convert<int?>(r["CHECKED"].ToString()) == 1 || Converter.Convert<int?>(r["CHECKED"].ToString()) == 4)).ToList();
            foreach (DataRow row in orders)
            {
                qantity += int.Parse(row["QUANTITY"].ToString());
            }
            if (orders.Count == TotalNum || qantity == TotalNum)
            {
                WayBillNum = null;
                TotalNum = null;
                PackageNumbers = null;
            }
        }
        /// <summary>
        /// 清空数据
        /// </summary>
        public void ClearData()
        {
            // Runs after nearly every scan: it clears the input and requests focus back on it.
            NO = null;
            IsTextFocus = true;
        }
        /// <summary>
        /// 设置
        /// </summary>
        public void Setting()
        {

        }
        public void Export()
        {
            // Opens a non-modal export window over the whole DataList with five fixed columns; a
            // null table or one without columns is refused.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            List<Export.ExcelGridTextColumn> columns = new List<Export.ExcelGridTextColumn>();
            columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.PackageNumber"), "PACKAGE_NUMBER"));
            columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.WaybillNumber"), "TRACKING_NUMBER"));
            columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.QuantityOfScan"), "SCAN_QUANTITY"));
            columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Quantity"), "QUANTITY"));
            columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ShelfLocation"), "LOCATION"));
            var wd = new Controls.ExportWindow();
            (wd.DataContext as ExportViewModel).DataSouce = DataList;
            (wd.DataContext as ExportViewModel).Columns = columns;
            (wd.DataContext as ExportViewModel).Name = Core.Proxy.Language.Get("Lang.Subcontract");
            wd.Show();
        }
        //重置数量
        public void ResetTheNumberOfScans()
        {
            // Resets every waybill that has a selected row. It first gathers all DataList rows
            // sharing a selected row's tracking number, plus the matching SaveDataList rows once a
            // waybill has started; Union keeps each row only once.
            var selectedDataRows = new List<DataRow>();
            var saveDataRows = new List<DataRow>();
            //遍历选择列表是否有数据
            if (DataList == null || DataList.Rows.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            foreach (DataRow row in DataList.Rows)
            {
                if (Converter.Convert<bool>(row["IsSelected"].ToString()))
                {
                    selectedDataRows = selectedDataRows.Union(DataList.AsEnumerable().Where(e => e["TRACKING_NUMBER"].ToString() == row["TRACKING_NUMBER"].ToString())).ToList();
                    // SaveDataList stays null until the first package of a batch is scanned.
                    if (SaveDataList != null)
                    {
                        saveDataRows = saveDataRows.Union(SaveDataList.AsEnumerable().Where(e => e["TRACKING_NUMBER"].ToString() == row["TRACKING_NUMBER"].ToString())).ToList();
                    }
                }
            }
            foreach (DataRow orderList in DataList.Rows)
            {
                foreach (var orderRow in selectedDataRows)
                {
                    orderRow["PACKAGE_NUMBER"].ToString();
                    orderList["PACKAGE_NUMBER"].ToString();
                    // Rows are reset by package number alone. Any DataList row whose package
                    // number equals one in the gathered set is zeroed, including rows of other
                    // waybills with the same number, while ISSCANED and MESSAGE keep their values.
                    if (orderRow["PACKAGE_NUMBER"].ToString() == orderList["PACKAGE_NUMBER"].ToString())
                    {
                        orderList["SCAN_QUANTITY"] = 0;
                        orderList["CHECKED"] = 0;
                        if (SaveDataList != null && SaveDataList.Rows.Count > 0)
                        {
                            foreach (var saveRow in saveDataRows)
                            {
                                // The saved copies of the selected waybills are removed. If that
                                // empties SaveDataList, the next package scan starts a new
                                // waybill.
                                SaveDataList.Rows.Remove(saveRow);
                            }
                        }
                    }
                }
            }
            WayBillNum = null;
            TotalNum = null;
            PackageNumbers = null;
            // ToTable copies the rows into a new table in the view's current ISSCANED order, and
            // the assignment raises the DataList change notification so bound views pick up the
            // new table.
            DataList = DataList.DefaultView.ToTable();
        }

    }
}
