/*
 * Creates picking lists from a dialog and prints each one. Generate cuts the rows in Data into
 * batches of Quantity orders and posts each batch's IDs to the picking-list service. It passes
 * each returned list ID to PrintPickingList, which fetches that list as Base64 PDF text on a
 * background worker. The worker writes the PDF under a DownloadTemplate folder in the current
 * directory and prints it once loading finishes. The outcome closes the dialog with a success
 * toast, or shows a message box that gathers every rejected batch.
 */
using Controls;
using Core.Proxy;
using Export;
using LineSetting;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using NLog;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.CS
{
    class GeneratePickingListViewModel : NotificationObject
    {
        #region 属性
        public DelegateCommand<Window> GenerateCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        private int? _type;
        public int? Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        private List<DataRow> _data;
        /// <summary>
        /// Rows to batch; each row needs an "ID" column, whose text becomes one order ID in the
        /// create request.
        /// </summary>
        public List<DataRow> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        private string _quantity;
        /// <summary>
        /// Batch size as text; it is parsed again on every use, so a non-numeric value sends
        /// Generate into its catch.
        /// </summary>
        public string Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                RaisePropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// Number of batches to try; it starts at one.
        /// </summary>
        private string _pickingQuantity = "1";
        public string PickingQuantity
        {
            get { return _pickingQuantity; }
            set
            {
                _pickingQuantity = value;
                RaisePropertyChanged("PickingQuantity");
            }
        }
        #endregion

        public GeneratePickingListViewModel()
        {
            GenerateCommand = new DelegateCommand<Window>(Generate);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }

        public void Generate(Window win)
        {
            // Gathers one line per rejected batch; while it stays null or empty the run counts as
            // a success.
            string message = null;
            // Offset of the first row not yet sent; it moves forward only after a batch is
            // created.
            int num = 0;
            try
            {
                // Each pass takes the next Quantity rows, so PickingQuantity batches of Quantity
                // orders each are created. For example, 25 rows, Quantity "10" and PickingQuantity
                // "3" give two lists of 10; the third pass finds only 5 rows and stops.
                // Non-numeric text in either box throws, and the catch below reports it.
                for (int i = 0; i < int.Parse(PickingQuantity); i++)
                {

                    List<DataRow> list = (from DataRow c in Data.AsEnumerable().Skip(num).Take(int.Parse(Quantity)) select c).ToList();
                    // A short or empty slice ends the run early and reports the result the same
                    // way a complete run does below.
                    if (list.Count != int.Parse(Quantity))
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            Utils.Toast.Show(Language.Get("Lang.Success"));
                            win.DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(message);
                        }
                        return;
                    }
                    else
                    {
                        List<object> list2 = new List<object>();
                        foreach (DataRow r in list)
                        {
                            list2.Add(r["ID"].ToString());
                        }
                        string data = Newtonsoft.Json.JsonConvert.SerializeObject(new
                        {
                            type = "MULTIPLE",
                            order_ids = list2,
                            way = 0
                        });
                        // A success with no ID skips printing but still moves the offset past the
                        // batch.
                        Result<int?> result = DataRequest.Post<int?>("/picking/create", data, 300000);
                        if (result.Status == "success")
                        {
                            if (result.Data.HasValue)
                            {
                                PrintPickingList(result.Data.ToString());
                            }
                            num += int.Parse(Quantity);
                        }
                        else
                        {
                            // A failed batch leaves num unchanged, so the next pass sends the same
                            // rows again.
                            message += Language.Get("Lang.Fail") + " " + result.Message + "\n";
                        }
                    }
                }
                if (string.IsNullOrEmpty(message))
                {
                    Utils.Toast.Show(Language.Get("Lang.Success"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(message);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception stops the remaining batches; failures already gathered appear
                // ahead of the exception text.
                MessageBox.Show(message + Language.Get("Lang.Fail") + " " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches and prints one picking list without blocking the caller, so Generate moves on to
        /// the next batch before the print finishes.
        /// </summary>
        public void PrintPickingList(string id)
        {
            //新建任务线程 
            try
            {
                List<int> data = new List<int>();
                // The id is parsed before the worker starts, so a non-numeric id reaches the outer
                // catch and not the worker.
                data.Add(int.Parse(id));
                BackgroundWorker worker = new BackgroundWorker();
                //异步方法
                worker.DoWork += (sender, e) =>
                {
                    string JsonDate = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                    // The body is a JSON array holding the single ID, e.g. [42].
                    Result<string> result = DataRequest.Post<string>("/picking/print", JsonDate, 300000);
                    if (result == null)
                    {
                        MessageBox.Show("Lang.DoFailed");
                        return;
                    }
                    if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                    {
                        string path = System.Environment.CurrentDirectory + "\\DownloadTemplate";
                        // The name carries the picking list ID, so prints of different lists in
                        // the same second write to different files.
                        string pdfName = path + "\\捡货单-" + id + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        // Turns spaces back into '+' so that Convert.FromBase64String accepts the
                        // text.
                        result.Data = result.Data.Replace(' ', '+');
                        byte[] bytes = new MemoryStream(Convert.FromBase64String(result.Data)).ToArray();
                        try
                        {
                            if (!Directory.Exists(path))
                            {
                                Directory.CreateDirectory(path);
                            }
                            File.Create(pdfName).Close();
                            using (var fs = new FileStream(pdfName, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Flush();
                                fs.Close();
                            }
                            // Only a written file sets the result; each failure path above leaves
                            // it null.
                            e.Result = pdfName;
                        }
                        catch (Exception exc)
                        {
                            MessageBox.Show(exc.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                    }
                    return;
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // Exceptions thrown in DoWork and not caught there arrive here.
                    if (e.Error != null)
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + e.Error.Message);
                        return;
                    }
                    // This is null when DoWork wrote no file; the load then fails into the catch
                    // below, which only closes the document.
                    string PaperName = (string)e.Result;
                    PdfDocument doc = new PdfDocument();
                    try
                    {
                        doc.LoadFromFile(PaperName);
                        //用PdfDocument. PrintDocument获取PrintDocument类的对象，然后调用PrintDocument类的Print()方法打印
                        PrintDocument printDocument = doc.PrintDocument;
                        // StandardPrintController prints without the progress dialog that
                        // PrintDocument's default controller shows.
                        printDocument.PrintController = new StandardPrintController();
                        printDocument.Print();
                        doc.Close();
                    }
                    catch (System.Exception)
                    {
                        doc.Close();
                    }
                    return;
                };
                worker.RunWorkerAsync();
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        public void Cancel(Window win)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to its
            // caller.
            win.DialogResult = false;
        }
    }
}
