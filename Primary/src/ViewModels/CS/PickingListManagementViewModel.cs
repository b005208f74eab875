/*
 * Backs a picking-list management screen: Query builds a filtered SQL statement over picking lists
 * and loads the result into DataList, and most other commands act on the rows whose IsSelected
 * column is true. The print commands post the selected IDs to the server, save the returned PDF
 * and print it, and PrintPickingList then calls PrintSheet to download and print each order's
 * label. CancelPickingList posts the IDs and re-runs Query. RemoveSelectedItem, KeepSelectedItem,
 * SaveSelected and Return reshape only the in-memory table, with SaveData holding a snapshot that
 * Return restores. Query, or a restored snapshot, has to fill DataList before any selection
 * command can do its work.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Spire.Pdf;
using Primary.Ext;
using Newtonsoft.Json.Linq;
using Controls;
using Controls.ViewModels;
using System.ComponentModel;
using System.Diagnostics;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.CS
{
    class PickingListManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Holds a query template whose {0} receives the filter text Query builds; every fragment
        /// starts with "and", so it can follow "where 1=1" as it is. The outer select over alias p
        /// lets filters use the computed columns orderNum and pickingliststatus.
        /// </summary>
        private string BaseSql;

        /// <summary>
        /// Holds the text "Collapsed" or "Visible". The SaveData setter switches it to "Visible"
        /// and Return switches it back.
        /// </summary>
        private string _visible = "Collapsed";
        public DelegateCommand NumberCommand { get; private set; }
        public DelegateCommand NumberTypeCommand { get; private set; }
        public DelegateCommand PrintSheetCommand { get; private set; }
        public DelegateCommand PrintPickingListCommand { get; private set; }
        public DelegateCommand PrintSinglePickingListCommand { get; private set; }
        public DelegateCommand DetailsCommand { get; private set; }
        public DelegateCommand CancelPickingListCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        /// <summary>
        /// Holds the grid's table. Query, KeepSelectedItem and Return replace it as a whole, and
        /// RemoveSelectedItem deletes rows from it in place. Selection commands call bool.Parse on
        /// each row's IsSelected value, so every row needs text that parses as a boolean.
        /// </summary>
        private DataTable _dataList;

        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }
        private DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                // A null or empty table is still stored, but Visible only turns to "Visible" when
                // at least one row was saved, so saving an empty selection leaves the current
                // state unchanged.
                _saveData = value; 
                if(_saveData !=null && _saveData.Rows.Count>0)
                {
                    // The field is written directly and the change is then raised by hand, which
                    // gives the same result as calling the Visible setter.
                    _visible = "Visible";
                    this.RaisePropertyChanged("Visible");
                }
                this.RaisePropertyChanged("SaveData");

            }
        }
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }
        private string _number;
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.RaisePropertyChanged("Number");
            }
        }

        private int _state;
        public int State
        {
            get { return _state; }
            set
            {
                _state = value;
                this.RaisePropertyChanged("State");
            }
        }
        /// <summary>
        /// Acts as a mode selector. NumberClick and Query compare it with the localized labels, so
        /// the value must match one of the three labels exactly.
        /// </summary>
        private string _packingListOrNumber = Language.Get("Lang.PickingListNo");
        public string PackingListOrNumber
        {
            get { return _packingListOrNumber; }
            set
            {
                _packingListOrNumber = value;
                this.RaisePropertyChanged("PackingListOrNumber");
            }

        }
        /// <summary>
        /// Holds the numbers the user enters, one per line. Query splits this text on newlines, and
        /// the current PackingListOrNumber mode decides how each value is matched.
        /// </summary>
        private string _packingListNumberText;

        public string PackingListNumberText
        {
            get { return _packingListNumberText; }
            set
            {
                _packingListNumberText = value;
                this.RaisePropertyChanged("PackingListNumberText");
            }
        }
        private int? _status;

        /// <summary>
        /// Null means no status filter. Otherwise Query compares the value with the computed
        /// pickingliststatus, not with the raw status column.
        /// </summary>
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }
        private DateTime? _startTime;

        /// <summary>
        /// Query compares this date with the day part of CREATE_DATE and includes the day itself in
        /// the range.
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }
        private DateTime? _endTime;

        /// <summary>
        /// Query also compares this date with the day part of CREATE_DATE, so rows created at any
        /// time on the end day still match.
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }
        private bool _isLoading;

        /// <summary>
        /// Set to true inside each background worker and cleared in its completion handler.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        private int _totalCount;

        /// <summary>
        /// Set again after every change to DataList's rows, so it matches the rows the grid shows.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }

        private DataRowView _row;

        /// <summary>
        /// Holds the grid's current row. Details reads its ID column.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Mode selector for the PackageNumber text. NumberTypeClick cycles it, and Query compares
        /// it with the localized labels.
        /// </summary>
        private string _numberType = Language.Get("Lang.PackageNumber");

        public string NumberType
        {
            get { return _numberType; }
            set
            {
                _numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
        }

        private string _packageNumber;

        /// <summary>
        /// Holds package numbers or SKUs, one per line, that Query matches against picking list
        /// items.
        /// </summary>
        public string PackageNumber
        {
            get { return _packageNumber; }
            set
            {
                _packageNumber = value;
                this.RaisePropertyChanged("PackageNumber");
            }
        }



        /// <summary>
        /// Binds each command to its handler and builds the base query. No data is loaded until
        /// Query runs.
        /// </summary>
        public PickingListManagementViewModel()
        {
            this.NumberCommand = new DelegateCommand(this.NumberClick);
            this.NumberTypeCommand = new DelegateCommand(this.NumberTypeClick);
            this.DetailsCommand = new DelegateCommand(Details);
            this.RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            this.KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            this.SaveSelectedCommand = new DelegateCommand(SaveSelected);
            this.ReturnCommand = new DelegateCommand(Return);
            this.PrintSheetCommand = new DelegateCommand(PrintSheet);
            this.PrintPickingListCommand = new DelegateCommand(PrintPickingList);
            this.PrintSinglePickingListCommand = new DelegateCommand(PrintSinglePickingList);
            this.CancelPickingListCommand = new DelegateCommand(CancelPickingList);
            this.QueryCommand = new DelegateCommand(Query);
            this.ExportCommand = new DelegateCommand<DataGrid>(this.Export);
            // orderNum counts distinct orders, so three items spread over two orders give 2.
            // pickingliststatus becomes 3 when a list's status is 1 and at least one of its items
            // has status 2; a status-1 list with no such item stays 1, and any other status passes
            // through unchanged. Results are sorted newest first.
            this.BaseSql = @"select * from(SELECT t.*,
                           (SELECT count(distinct(i.out_order_id))
                              FROM t_picking_list_item i
                              where i.picking_list_id=t.id
                             ) orderNum,
                              (case
                             when t.status = 1 and (select count(i.id)
                                                      from t_picking_list_item i
                                                     where i.picking_list_id = t.id
                                                       and i.status = 2) > 0 then
                              3
                             else
                              t.status
                           end) pickingliststatus
                      FROM T_PICKING_LIST t)p where 1=1  {0} order by p.CREATE_DATE desc";

        }

        /// <summary>
        /// 捡货单编号或运单号切换
        /// </summary>
        public void NumberClick()
        {
            // Cycles through picking list number, waybill number and mixed number, then back to
            // the start. If the current text matches none of these labels, it stays as it is.
            if (PackingListOrNumber == Language.Get("Lang.PickingListNo"))
            {
                PackingListOrNumber = Language.Get("Lang.WaybillNumber");
            }
            else if (PackingListOrNumber == Language.Get("Lang.WaybillNumber"))
            {
                PackingListOrNumber = Language.Get("Lang.MixedNumber");
            }
            else if (PackingListOrNumber == Language.Get("Lang.MixedNumber"))
            {
                PackingListOrNumber = Language.Get("Lang.PickingListNo");
            }
        }
        /// <summary>
        /// 包裹号或SKU切换
        /// </summary>
        public void NumberTypeClick()
        {
            // Cycles through package number, SKU and mixed number, then back to the start. Text
            // that matches no label stays unchanged.
            if (NumberType == Language.Get("Lang.PackageNumber"))
            {
                NumberType = Language.Get("Lang.SKU");
            }
            else if (NumberType == Language.Get("Lang.SKU"))
            {
                NumberType = Language.Get("Lang.MixedNumber");
            }
            else if (NumberType == Language.Get("Lang.MixedNumber"))
            {
                NumberType = Language.Get("Lang.PackageNumber");
            }

        }
        public void Details()
        {
            // With no current grid row there is no ID to open, so the user is asked to pick one.
            if (this.Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            var ID = Converter.Convert<int?>(this.Row["ID"]);
            // The picking list ID is handed to the editing window's view model before ShowDialog,
            // which blocks until the window closes. The list is not refreshed here afterwards.
            var view = new Primary.Views.CS.PickingEditingWindow();
            (view.DataContext as PickingEditingViewModel).Id = Converter.Convert<int?>(this.Row["ID"]);
            view.ShowDialog();

        }
        public void PrintSheet()
        {
            // Runs on the UI thread. For each selected picking list, it finds the orders linked
            // through its items, downloads each order's label PDF into DownloadTemplate, and
            // prints it. One PdfDocument instance is reused for every file.
            try
            {
                string localPath = null;
                PdfDocument pdftest = new Spire.Pdf.PdfDocument();
                List<object> listparam = new List<object>();
                // If DataList is null, the exception is caught by the outer handler and shown as
                // text.
                var deliverList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (deliverList.Count > 0)
                {
                    foreach (var item in deliverList)
                    {
                        // The picking list ID is placed in the subquery, so only orders that have
                        // at least one item on this list are returned.
                        var ordersData = Core.Proxy.DataRequest.Query(string.Format(
                            @"SELECT o.label_url,o.tracking_number
                                      FROM t_out_order o
                                     where o.id in (SELECT t.out_order_id
                                                      FROM t_picking_list_item t
                                                     where t.picking_list_id ={0})", item["ID"]));
                        foreach (DataRow data in ordersData.Rows)
                        {
                            // The file is named after the tracking number, for example AB123
                            // becomes DownloadTemplate\AB123.pdf under the current directory. A
                            // later download with the same tracking number replaces the file.
                            localPath = System.Environment.CurrentDirectory + "\\DownloadTemplate" + "\\" + Path.GetFileName(data["TRACKING_NUMBER"].ToString() + ".pdf");
                            // An order with no label URL gets a message, and the loop moves on to
                            // the next order.
                            if (string.IsNullOrEmpty(data["LABEL_URL"].ToString()))
                            {
                                MessageBox.Show("Lang.SheetIsNull");
                            }
                            else
                            {

                                WebClient wc = new WebClient();
                                // The download blocks the UI thread until the file is written.
                                wc.DownloadFile(data["LABEL_URL"].ToString(), localPath);
                                if (File.Exists(localPath))
                                {
                                    pdftest.LoadFromFile(localPath);
                                    try
                                    {
                                        PrintDocument printDoc = pdftest.PrintDocument;
                                        // StandardPrintController prints without the progress
                                        // dialog.
                                        printDoc.PrintController = new StandardPrintController();
                                        printDoc.Print();
                                        pdftest.Close();
                                    }
                                    catch (Exception e)
                                    {
                                        // If printing fails, the file is opened with the system's
                                        // default handler for PDFs instead, so the user can print
                                        // it by hand.
                                        System.Diagnostics.Process.Start(localPath);
                                        pdftest.Close();
                                    }
                                }
                                else
                                {
                                    // The return ends the whole method, so no further labels for
                                    // any selected list are printed.
                                    MessageBox.Show(Language.Get("Lang.Alert.NotExist", item["TRACKING_NUMBER"].ToString() + ".pdf"));
                                    return;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception exception)
            {

                MessageBox.Show(exception.ToString());
            }
        }
        /// <summary>
        /// Sends the selected picking list IDs to the server, saves the PDF it returns, and prints
        /// it. If that print succeeds, PrintSheet then prints each order's labels. Network and file
        /// work run in a BackgroundWorker, and printing runs in its completion handler.
        /// </summary>
        public void PrintPickingList()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Each row's ID is read as text and must parse as an integer for the conversion
                // below.
                var deliverList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (deliverList.Count > 0)
                {
                    var idlist = string.Join(",", deliverList);
                    List<int> listparam = new List<int>();
                    foreach (var item in deliverList)
                    {
                        listparam.Add(int.Parse(item));
                    }
                    // DoWork returns a file path through e.Result only when the PDF was written.
                    // In every other case the result stays null, and the completion handler just
                    // clears IsLoading.
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        this.IsLoading = true;
                        string content = JsonConvert.SerializeObject(listparam);
                        // The body is a JSON array of IDs, for example [12,15].
                        var result = Core.Proxy.DataRequest.Post<string>("/picking/print", content, 300000,true);

                        // Returning without a result leaves e.Result null, so the completion
                        // handler ends quietly.
                        if (result == null)
                        {
                            MessageBox.Show("Lang.DoFailed");
                            return;
                        }
                        // A success status alone is not enough: an empty Data field is treated as
                        // a failure and reported with the server message.
                        if (result.Status == "success" && (!string.IsNullOrEmpty(result.Data)))
                        {
                            var savePath = System.Environment.CurrentDirectory + "\\DownloadTemplate";
                            // The name ends in a timestamp down to the second, so two runs within
                            // the same second map to the same file.
                            var filePath = savePath + "\\捡货单-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                            // Base64 uses '+' but never a space, so each space is turned back into
                            // '+' before decoding.
                            result.Data = result.Data.Replace(' ', '+');
                            // A malformed payload throws here, outside the inner try. The worker
                            // then reports it through e.Error in the completion handler.
                            byte[] arr = Convert.FromBase64String(result.Data);

                            MemoryStream ms = new MemoryStream(arr);
                            byte[] bytes = ms.ToArray();
                            try
                            {
                                if (!Directory.Exists(savePath))
                                {
                                    Directory.CreateDirectory(savePath);
                                }
                                // File.Create makes or empties the file. FileMode.Create on the
                                // next line truncates it again before the bytes are written.
                                File.Create(filePath).Close();
                                using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                {
                                    fs.Write(bytes, 0, bytes.Length);
                                    fs.Flush();
                                    fs.Close();
                                }
                                // Setting the path is the signal for the completion handler to
                                // print.
                                e.Result = filePath;
                            }
                            catch (Exception exe)
                            {
                                MessageBox.Show(exe.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                        }
                    };
                    bgWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // Worker exceptions arrive here, for example from the base64 decode. The
                        // loading flag is cleared before the message is shown.
                        if (e.Error != null)
                        {
                            this.IsLoading = false;
                            MessageBox.Show(e.Error.Message);
                            return;
                        }
                        var filePath = (string)e.Result;
                        // A null path means DoWork already showed its own message.
                        if (filePath == null)
                        {
                            this.IsLoading = false;
                            return;
                        }
                        PdfDocument pdftest = new PdfDocument();
                        try
                        {
                            pdftest.LoadFromFile(filePath);
                            PrintDocument printDoc = pdftest.PrintDocument;
                            printDoc.PrintController = new StandardPrintController();
                            printDoc.Print();
                            pdftest.Close();
                            // Labels are printed only after the picking list PDF prints without an
                            // exception. If that print fails, the catch opens the file instead and
                            // no labels are printed.
                            PrintSheet();
                        }
                        catch (Exception exe)
                        {
                            System.Diagnostics.Process.Start(filePath);
                            pdftest.Close();
                        }
                        // Clears the loading flag after printing, or after the fallback that opens
                        // the file.
                        if (filePath != null)
                        {
                            this.IsLoading = false;
                        }

                    };
                    bgWorker.RunWorkerAsync();
                }
                else
                {
                    // Nothing was ticked, so nothing is sent.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }
        }
        /// <summary>
        /// Follows the same path as PrintPickingList, with the same endpoint and file handling.
        /// After the picking list PDF is printed, it stops and does not call PrintSheet.
        /// </summary>
        public void PrintSinglePickingList()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var deliverList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (deliverList.Count > 0)
                {
                    var idlist = string.Join(",", deliverList);
                    List<int> listparam = new List<int>();
                    foreach (var item in deliverList)
                    {
                        listparam.Add(int.Parse(item));
                    }
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    // Posts the IDs, then decodes and saves the returned PDF. e.Result is set only
                    // when the file was written.
                    bgWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        this.IsLoading = true;
                        string content = JsonConvert.SerializeObject(listparam);
                        var result = Core.Proxy.DataRequest.Post<string>("/picking/print", content, 300000,true);

                        if (result == null)
                        {
                            MessageBox.Show("Lang.DoFailed");
                            return;
                        }
                        if (result.Status == "success" && (!string.IsNullOrEmpty(result.Data)))
                        {
                            var savePath = System.Environment.CurrentDirectory + "\\DownloadTemplate";
                            var filePath = savePath + "\\捡货单-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                            // Turns spaces back into '+', because valid base64 contains no spaces.
                            result.Data = result.Data.Replace(' ', '+');
                            byte[] arr = Convert.FromBase64String(result.Data);

                            MemoryStream ms = new MemoryStream(arr);
                            byte[] bytes = ms.ToArray();
                            try
                            {
                                if (!Directory.Exists(savePath))
                                {
                                    Directory.CreateDirectory(savePath);
                                }
                                File.Create(filePath).Close();
                                using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                {
                                    fs.Write(bytes, 0, bytes.Length);
                                    fs.Flush();
                                    fs.Close();
                                }
                                e.Result = filePath;
                            }
                            catch (Exception exe)
                            {
                                MessageBox.Show(exe.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                        }
                    };
                    bgWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        if (e.Error != null)
                        {
                            this.IsLoading = false;
                            MessageBox.Show(e.Error.Message);
                            return;
                        }
                        // A null path means the failure was already reported in DoWork.
                        var filePath = (string)e.Result;
                        if (filePath == null)
                        {
                            this.IsLoading = false;
                            return;
                        }
                        PdfDocument pdftest = new PdfDocument();
                        try
                        {
                            pdftest.LoadFromFile(filePath);
                            PrintDocument printDoc = pdftest.PrintDocument;
                            printDoc.PrintController = new StandardPrintController();
                            printDoc.Print();
                            pdftest.Close();
                        }
                        catch (Exception exe)
                        {
                            // If printing fails, the saved file is opened with the default PDF
                            // handler instead.
                            System.Diagnostics.Process.Start(filePath);
                            pdftest.Close();
                        }
                        if (filePath != null)
                        {
                            this.IsLoading = false;
                        }

                    };
                    bgWorker.RunWorkerAsync();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }
        }

        /// <summary>
        /// Posts the selected IDs to the cancel endpoint. Each ID is kept as text and wrapped in
        /// w&lt;string&gt; before JSON serialization. On success it shows a toast and re-runs Query
        /// so the grid shows the new statuses. With nothing selected, it does nothing and shows no
        /// message.
        /// </summary>
        public void CancelPickingList()
        {
            try
            {
                List<object> parameters = new List<object>();
                var deliverList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (deliverList.Count > 0)
                {
                    foreach (var i in deliverList)
                    {
                        w<string> li = new w<string>(i.ToString());
                        parameters.Add(li);
                    }
                    string content = JsonConvert.SerializeObject(parameters);
                    var result = Core.Proxy.DataRequest.Post<int?>("/picking/cancel",content, 300000,true);

                    // Any status other than "success" shows the server's message next to the
                    // failure text.
                    if (result.Status == "success")
                    {
                        Primary.Utils.Toast.Show(Language.Get("Lang.Success"));
                        this.Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.Fail") + " " + result.Message);
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }

        }
        /// <summary>
        /// Builds the filter text from the input fields in a fixed order: numbers, then package or
        /// SKU, then dates, then status. It runs the query in a BackgroundWorker and replaces
        /// DataList only when a table comes back.
        /// </summary>
        public void Query()
        {
            try
            {
                // Collects the "and …" fragments that fill the {0} slot of BaseSql. With no inputs
                // it stays empty, and every picking list is returned.
                string flag = "";
                // Holds the positional values for the "?" placeholders, in the same order they
                // appear. Only Status uses one.
                List<object> parameters = new List<object>();
                List<string> ids = new List<string>();
                if (!String.IsNullOrWhiteSpace(this.PackingListNumberText))
                {
                    // Lines are split on "\n" and Trim removes any trailing "\r", so
                    // "PL1\r\nPL2\r\n\r\n" becomes PL1 and PL2, and blank lines are skipped.
                    string[] arry = Regex.Split(this.PackingListNumberText, "\n", RegexOptions.IgnoreCase);
                    foreach (string key in arry)
                    {
                        if (!key.ToString().Trim().Equals(""))
                        {
                            var id = key.ToString().Trim();
                            ids.Add(id);
                        }
                    }
                    if (PackingListOrNumber == Language.Get("Lang.PickingListNo"))
                    {
                        // In picking list mode, the entered values are matched against the list's
                        // BATCH column.
                        flag += string.Format("and ({0}) ", SqlUtils.getOracleSQLIn(ids, "p.BATCH"));
                    }
                    if (PackingListOrNumber == Language.Get("Lang.WaybillNumber"))
                    {
                        // The column text stops inside two open subqueries on tracking_number. The
                        // "))" appended next closes them, so a list matches when any of its items
                        // belongs to an order with that waybill number.
                        flag += string.Format("and ({0}) ", SqlUtils.getOracleSQLIn(ids, @"p.id in
                                                       (SELECT i.picking_list_id
                                                          FROM t_picking_list_item i
                                                         where i.out_order_id in
                                                               (SELECT o.id FROM t_out_order o where o.tracking_number"));
                        flag += "))";
                    }
                    if (PackingListOrNumber == Language.Get("Lang.MixedNumber"))
                    {
                        // In mixed mode, a list matches when either its batch or one of its
                        // orders' tracking numbers is among the entered values.
                        flag += string.Format("and (({0}) or  ({1})))", SqlUtils.getOracleSQLIn(ids, "p.BATCH") , SqlUtils.getOracleSQLIn(ids, @"p.id in
                                                       (SELECT i.picking_list_id
                                                          FROM t_picking_list_item i
                                                         where i.out_order_id in
                                                               (SELECT o.id FROM t_out_order o where o.tracking_number"));
                        flag += ")";
                    }

                }
                if (!String.IsNullOrWhiteSpace(this.PackageNumber))
                {
                    string[] arry = Regex.Split(this.PackageNumber, "\n", RegexOptions.IgnoreCase);
                    foreach (string key in arry)
                    {
                        if (!key.ToString().Trim().Equals(""))
                        {
                            var id = key.ToString().Trim();
                            ids.Add(id);
                        }
                    }
                    if (NumberType == Language.Get("Lang.PackageNumber"))
                    {
                            // The extra ")" in the format closes the "p.id in(" subquery, so a
                            // list matches when any of its items carries one of the package
                            // numbers.
                            flag += string.Format("and ({0})) ", SqlUtils.getOracleSQLIn(ids, "p.id in(SELECT i.picking_list_id FROM t_picking_list_item i where i.package_number"));
                    }
                    if (NumberType == Language.Get("Lang.SKU"))
                    {
                            // Matches picking lists with at least one item whose SKU is among the
                            // entered values.
                            flag += string.Format("and ({0})) ", SqlUtils.getOracleSQLIn(ids, "p.id in(SELECT i.picking_list_id FROM t_picking_list_item i where i.sku"));
                    }
                    if (NumberType == Language.Get("Lang.MixedNumber"))
                    {
                        // In mixed mode, a list matches by either the package number or the SKU of
                        // any of its items.
                        flag += string.Format("and (({0})) or  ({1})))", SqlUtils.getOracleSQLIn(ids, "p.id in(SELECT i.picking_list_id FROM t_picking_list_item i where i.package_number"),SqlUtils.getOracleSQLIn(ids, "p.id in(SELECT i.picking_list_id FROM t_picking_list_item i where i.sku"));
                    }

                }

                if (this.StartTime.HasValue)
                {
                    // The date is formatted with the invariant culture, so the yyyy-mm-dd mask in
                    // TO_DATE always receives digits in that order, whatever the machine's locale.
                    string start = this.StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string Start = "TO_DATE('" + start + "','yyyy-mm-dd')";
                    // trunc removes the time of day, so the start bound includes the whole start
                    // day.
                    flag += string.Format("AND trunc(p.CREATE_DATE)>={0}", Start);
                }
                if (this.EndTime.HasValue)
                {
                    string end = this.EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string End = "TO_DATE('" + end + "','yyyy-mm-dd')";
                    // Together with trunc, this bound includes rows created at any time on the end
                    // day.
                    flag += string.Format(" AND trunc(p.CREATE_DATE)<={0}", End);
                }
                if (this.Status.HasValue)
                {
                    // Filtering for 3 finds lists whose stored status is 1 but that have an item
                    // with status 2, because the compared column is the computed one.
                    flag += " AND p.pickingliststatus=?";
                    parameters.Add(Status);
                }
                var sql = String.Format(BaseSql, flag);
                if (!String.IsNullOrEmpty(sql))
                {
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.DoWork += (Object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            this.IsLoading = true;
                            // The query runs off the UI thread. The IsSelectedDefaultFalse
                            // argument is passed along with the query, and the selection commands
                            // later read an IsSelected column from every row.
                            var dt = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse,true);
                            e.Result = dt;
                        }
                        catch (Exception ee)
                        {
                            // On failure e.Result stays null, so the grid keeps its previous rows.
                            MessageBox.Show(ee.Message);
                        }
                    };
                    bgWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // A null result leaves DataList and TotalCount unchanged; only the loading
                        // flag is reset.
                        var dt = (DataTable)e.Result;
                        if (dt != null)
                        {
                            this.DataList = dt;
                            this.TotalCount = this.DataList.Rows.Count;
                        }
                        this.IsLoading = false;
                    };
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (Exception exception)
            {
            }
        }
        /// <summary>
        /// Removes the selected rows from the grid's table only; nothing is sent to the server.
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // ToList takes the selection before any removal, because removing rows while
                // enumerating the live collection would throw.
                foreach (var rowSelected in DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList())
                {
                    DataList.Rows.Remove(rowSelected);
                }
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Replaces the grid's table with a copy that holds only the selected rows. Clone copies
        /// the columns without data, and each ItemArray becomes a new row.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var rowlist = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                dt = DataList.Clone();
                foreach (var item in rowlist)
                {
                    dt.Rows.Add(item.ItemArray);
                }
                // Assigning a new table, rather than editing the old one, raises DataList so the
                // grid rebinds.
                DataList = dt;
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Stores a copy of the selected rows in SaveData without changing the grid. Return can
        /// later restore that copy.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var rowlist = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                dt = DataList.Clone();
                foreach (var item in rowlist)
                {
                    dt.Rows.Add(item.ItemArray);
                }
                // The setter makes Visible "Visible" only when at least one row was copied.
                SaveData = dt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Puts the saved snapshot back into the grid and hides the element bound to Visible. If
        /// nothing was saved, DataList becomes null, the count line throws, and the message is
        /// shown.
        /// </summary>
        public void Return()
        {
                try
                {
                    DataList = SaveData;
                    Visible = "Collapsed";
                    this.TotalCount = DataList.Rows.Count;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
        }
        /// <summary>
        /// 导出excel
        /// </summary>
        private void Export(DataGrid grid)
        {
            // Export covers every row in DataList, not only the selected ones. An empty table
            // stops the export with a message.
            if (this.DataList == null || this.DataList.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The grid's column-manager ID is the key used to look up the user's saved column
            // layout.
            var uid = (string)grid.GetValue(ColumnManager.IdProperty);
            var com = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> cols = new List<Column>();
            // If there are no settings, no ID or no entry for this grid, cols stays empty and the
            // default layout below is used.
            if (com != null && uid != null)
            {
                if (com.Setting.ContainsKey(uid))
                {
                    cols = com.Setting[uid];
                }
            }
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            foreach (var col in cols)
            {
                // A column whose header equals the localized State label is always exported from
                // STATUS, with each value turned into display text for "PickingList".
                if (col.Header.Equals(Language.Get("Lang.State")))
                {
                    columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value =>
                    {
                        return ResourceUtils.Status("PickingList", value);
                    }));
                }
                else
                {
                    columns.Add(new ExcelGridTextColumn(col.Header, col.Path));
                }
            }

            // The default layout lists CREATE_DATE twice, once under the generation date heading
            // and once under the create date heading.
            if (columns.Count.Equals(0))
            {
                if (this.DataList == null || this.DataList.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.DateOfGeneration"), "CREATE_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BatchNumber"), "BATCH"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.QuantityOfOrder"), "ORDERNUM"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "Memo"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateDate"), "CREATE_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifiedPerson"), "MODIFY_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ModifyDate"), "MODIFY_DATE"));
            }


            // The export window opens modelessly with the current table, the chosen columns and
            // the screen title as its name.
            var view = new ExportWindow();
            (view.DataContext as ExportViewModel).DataSouce = this.DataList;
            (view.DataContext as ExportViewModel).Columns = columns;
            (view.DataContext as ExportViewModel).Name = Language.Get("Lang.PickingListManagement");
            view.Show();
        }


    }

}
