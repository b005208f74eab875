/*
 * Backs a dialog that asks the server to create a picking list and then prints it. Type is set by
 * whoever opens the dialog. It decides both the default Quantity that Loaded fills in and the type
 * string that Generate sends to /picking/create. When creation succeeds and returns an id,
 * PrintPickingList fetches that list as a base64 PDF on a BackgroundWorker, saves it under
 * DownloadTemplate in the current directory, and prints it once the worker completes. The dialog
 * closes with DialogResult true after a successful create, or with false through Cancel.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Windows;

namespace Primary.ViewModels.CS
{
    class AutoGeneratePickingListViewModel : NotificationObject
    {
        /// <summary>
        /// Loaded and Generate act only on "Single" and "Polymerization"; any other value,
        /// including null, makes both of them do nothing.
        /// </summary>
        private string _type;

        public string Type
        {
            get { return _type; }
            set { _type = value; RaisePropertyChanged("Type"); }
        }

        private DataTable _data;

        public DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }

        /// <summary>
        /// Kept as text and sent to the server as a string, without being parsed here.
        /// </summary>
        private string _quantity;

        public string Quantity
        {
            get { return _quantity; }
            set { _quantity = value; RaisePropertyChanged("Quantity"); }
        }

        public DelegateCommand LoadedCommand { get; private set; }
        public DelegateCommand<Window> GenerateCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        public AutoGeneratePickingListViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            GenerateCommand = new DelegateCommand<Window>(Generate);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }

        /// <summary>
        /// Runs from LoadedCommand, so Type must already be set when the view loads: "Single"
        /// preloads 50, "Polymerization" preloads 16, and any other Type leaves Quantity as it was.
        /// </summary>
        public void Loaded()
        {
            if (Type == "Polymerization")
            {
                Quantity = "16";
            }
            if (Type == "Single")
            {
                Quantity = "50";
            }
        }

        /// <summary>
        /// Both branches post the same request and differ only in the type string: "Single" becomes
        /// SINGLE and "Polymerization" becomes MULTIPLE. On success the returned id, if any, is
        /// printed, a toast is shown and the window closes with true. A failed status keeps the
        /// window open and shows the server message, and exceptions from the request end in the
        /// catch below.
        /// </summary>
        public void Generate(Window win)
        {
            try
            {
                if (Type != null)
                {
                    if (Type == "Single")
                    {
                        var args = new { type = "SINGLE", quantity = Quantity };
                        var body = JsonConvert.SerializeObject(args);
                        Result<int?> result = DataRequest.Post<int?>("/picking/create", body, 300000, true);
                        if (result.Status == "success")
                        {
                            // A success that carries no id still closes the dialog, only without
                            // printing.
                            if (result.Data != null)
                            {
                                PrintPickingList(result.Data.ToString());
                            }
                            Toast.Show(Language.Get("Lang.Success"));
                            win.DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.Fail") + " " + result.Message);
                        }

                    }
                    if (Type == "Polymerization")
                    {
                        var args = new { type = "MULTIPLE", quantity = Quantity };
                        var body = JsonConvert.SerializeObject(args);
                        Result<int?> result = DataRequest.Post<int?>("/picking/create", body, 300000, true);
                        if (result.Status == "success")
                        {
                            if (result.Data != null)
                            {
                                PrintPickingList(result.Data.ToString());
                            }
                            Toast.Show(Language.Get("Lang.Success"));
                            win.DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.Fail") + " " + result.Message);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(Language.Get("Lang.Fail") + " " + ex.Message);
            }
        }

        /// <summary>
        /// id must parse as an int; it comes from the int? returned by Generate, and a parse
        /// failure lands in the outer catch. The server request and the file write run in DoWork
        /// off the calling thread, and the saved path reaches RunWorkerCompleted through e.Result,
        /// where the PDF is loaded and printed.
        /// </summary>
        public void PrintPickingList(string id)
        {
            try
            {
                // The print endpoint takes a JSON array of ids, so the single id is wrapped in a
                // list, e.g. 42 is serialized as [42].
                List<int> ids = new List<int>();
                ids.Add(int.Parse(id));
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    var data = JsonConvert.SerializeObject(ids);
                    Result<string> result = DataRequest.Post<string>("/picking/print", data, 300000, true);
                    if (result == null)
                    {
                        MessageBox.Show("Lang.DoFailed");
                        return;
                    }
                    if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                    {
                        string folderPath = Environment.CurrentDirectory + "\\DownloadTemplate";
                        // The timestamp to the second keeps saved files apart unless two prints
                        // fall in the same second, in which case the later file replaces the
                        // earlier.
                        string savePath = folderPath + "\\捡货单-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                        // Spaces are turned back into '+'; Convert.FromBase64String skips
                        // whitespace, so leaving them in would decode different bytes.
                        result.Data = result.Data.Replace(' ', '+');
                        //二进制转换成Byte[] 
                        var new_Byte = new System.IO.MemoryStream(System.Convert.FromBase64String(result.Data)).ToArray();
                        try
                        {
                            if (!System.IO.Directory.Exists(folderPath))
                            {
                                System.IO.Directory.CreateDirectory(folderPath);
                            }
                            System.IO.File.Create(savePath).Close();
                            using (var fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(new_Byte, 0, new_Byte.Length);  //using中无需Flush();但万一呢
                                fs.Flush();
                                fs.Close();
                            }
                            // Only this path sets e.Result. On every failure path it stays null,
                            // so LoadFromFile in the completed handler fails and that handler's
                            // catch just closes the document.
                            e.Result = savePath;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                    }
                };
                // Runs after DoWork returns; e.Error is set only when DoWork threw something it
                // did not catch itself.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        MessageBox.Show(e.Error.Message);
                        return;
                    }
                    var file = (string)e.Result;

                    //声明PdfDocument对象用于加载pdf文档并打印。
                    PdfDocument pdfDoc = new PdfDocument();
                    try
                    {
                        // Loads the saved file and prints it through StandardPrintController,
                        // which prints without the page-progress dialog; the document is closed
                        // whether printing succeeds or throws.
                        pdfDoc.LoadFromFile(file);
                        //创建 PrintDocument 对象, 并将PdfDocument中数据传入 
                        PrintDocument printDoc = pdfDoc.PrintDocument;
                        //打印参数设置
                        printDoc.PrintController = new StandardPrintController();

                        // 打印当前Pdf文档
                        printDoc.Print();
                        pdfDoc.Close();
                    }
                    catch (Exception)
                    {
                        pdfDoc.Close();
                    }
                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Closing with false tells the caller that no list was created.
        /// </summary>
        public void Cancel(Window win)
        {
            win.DialogResult = false;
        }
    }

}
