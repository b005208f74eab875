/*
 * Lets the user build a grid of problem-piece records from blank lines or an Excel import, offers
 * a matching Excel template, and sends the selected records to the server. Init creates the
 * seventeen-column DataList that Save, Import, AddLine and DeleteLine index by name, so it must
 * run first. Save asks for confirmation, then posts each selected row as JSON to
 * "/orderAbnormal/add" in thread-pool work items queued from a background thread. Each outcome is
 * written back into that row's RunStatus and RunResult through the UI dispatcher. Import and
 * DownloadTemplate share the same localized header-to-column pairs.
 */
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Primary.ViewModels.OM
{
    class ProblemPieceAddWindowViewModel : NotificationObject
    {
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        public ProblemPieceAddWindowViewModel()
        {
            InitCommand = new DelegateCommand(Init);
            SaveCommand = new DelegateCommand(Save);
            ImportCommand = new DelegateCommand(Import);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        /// <summary>
        /// RunStatus and RunResult are not among the Excel mappings. Only Save fills them, with 1
        /// for success and 0 for a failed post or an exception.
        /// </summary>
        private void Init()
        {
            DataList = new DataTable();
            DataList.Columns.Add("IsSelected", typeof(bool));
            DataList.Columns.Add("RunStatus", typeof(int));
            DataList.Columns.Add("RunResult", typeof(string));
            DataList.Columns.Add("WaybillNum", typeof(string));
            DataList.Columns.Add("ScaleWeight", typeof(double));
            DataList.Columns.Add("Length", typeof(double));
            DataList.Columns.Add("Width", typeof(double));
            DataList.Columns.Add("Height", typeof(double));
            DataList.Columns.Add("Description", typeof(string));
            DataList.Columns.Add("Amount", typeof(double));
            DataList.Columns.Add("Memo1", typeof(string));
            DataList.Columns.Add("Memo2", typeof(string));
            DataList.Columns.Add("Memo3", typeof(string));
            DataList.Columns.Add("Memo4", typeof(string));
            DataList.Columns.Add("Memo5", typeof(string));
            DataList.Columns.Add("Status", typeof(string));
            DataList.Columns.Add("Type", typeof(string));
        }

        public void Save()
        {
            if (DataList == null)
            {
                return;
            }
            // Boolean.Parse reads the cell's text, so this relies on every row having IsSelected
            // set. AddLine and Import both set it when they create rows.
            List<DataRow> list = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
            if (list.Count == 0 || list == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // Nothing is sent unless the user answers OK.
            var result = MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.AreYouSure", "Lang.Save"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                try
                {
                    // The work runs off the UI thread, so the window stays responsive. Save
                    // returns as soon as the thread starts, and the catch below covers only
                    // creating and starting the thread.
                    Thread thread = new Thread(() =>
                    {
                        // These calls set the thread-pool limits for the whole process, not only
                        // for this save.
                        ThreadPool.SetMinThreads(1, 1);
                        ThreadPool.SetMaxThreads(3, 3);
                        // Expects one signal per selected row. Wait below returns only after every
                        // work item has signalled, whether it succeeded or not.
                        var countdownEvent = new CountdownEvent(list.Count);

                        foreach (DataRow row in list)
                        {
                            object taskNumber = "";
                            // In C# 5 and later each foreach iteration gets its own row variable,
                            // so every queued item works on its own row rather than the last one.
                            ThreadPool.QueueUserWorkItem(new WaitCallback((object way) =>
                            {
                                try
                                {
                                    // Built on the pool thread from the row's values at send time.
                                    // The property names of this anonymous object become the JSON
                                    // field names.
                                    var e = new
                                    {
                                        waybillNum = Core.Proxy.Converter.Convert<string>(row["WaybillNum"]),
                                        scaleWeight = Core.Proxy.Converter.Convert<double?>(row["ScaleWeight"]),
                                        length = Core.Proxy.Converter.Convert<double?>(row["Length"]),
                                        width = Core.Proxy.Converter.Convert<double?>(row["Width"]),
                                        height = Core.Proxy.Converter.Convert<double?>(row["Height"]),
                                        description = Core.Proxy.Converter.Convert<string>(row["Description"]),
                                        amount = Core.Proxy.Converter.Convert<double?>(row["Amount"]),
                                        memo1 = Core.Proxy.Converter.Convert<string>(row["Memo1"]),
                                        memo2 = Core.Proxy.Converter.Convert<string>(row["Memo2"]),
                                        memo3 = Core.Proxy.Converter.Convert<string>(row["Memo3"]),
                                        memo4 = Core.Proxy.Converter.Convert<string>(row["Memo4"]),
                                        memo5 = Core.Proxy.Converter.Convert<string>(row["Memo5"]),
                                        status = Core.Proxy.Converter.Convert<string>(row["Status"]),
                                        type = Core.Proxy.Converter.Convert<string>(row["Type"])
                                    };
                                    string json = JsonConvert.SerializeObject(e);
                                    // Any Status other than "success" counts as a failure, and the
                                    // server's message is appended to RunResult.
                                    Core.Proxy.Result<string> r = Core.Proxy.DataRequest.Post<string>("/orderAbnormal/add", json, 300000, true);
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (r.Status == "success")
                                        {
                                            // These row writes run on the UI thread, which owns
                                            // the grid bound to the same table.
                                            row["RunStatus"] = 1;
                                            row["RunResult"] = "Success.";
                                        }
                                        else
                                        {
                                            row["RunStatus"] = 0;
                                            row["RunResult"] = "Failed." + r.Message;
                                        }
                                    }));

                                }
                                catch (Exception e)
                                {
                                    // Like the writes above, these run on the UI thread.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        row["RunStatus"] = 0;
                                        row["RunResult"] = "Exception." + e.Message;
                                    }));
                                }
                                finally
                                {
                                    // Signalling in finally makes the countdown reach zero even
                                    // when the post or the dispatch throws, so Wait cannot stall
                                    // on a failed row.
                                    countdownEvent.Signal();
                                }
                            }), taskNumber);
                        }
                        // Blocks only this background thread until all rows finish. Nothing
                        // follows it, so completion shows only through each row's RunResult.
                        countdownEvent.Wait();
                    });
                    thread.Start();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

            }
        }

        /// <summary>
        /// Imported rows replace the grid: the current rows are cleared first, and each Excel row
        /// is added unselected.
        /// </summary>
        public void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = @"Excel文件|*.xls;*.xlsx";

            if (openFileDialog.ShowDialog() == true)
            {
                // Keys are the localized header texts the sheet is matched against; values are the
                // DataList column names. DownloadTemplate writes the same pairs, so a filled-in
                // template imports back.
                Dictionary<string, string> mappings = new Dictionary<string, string>();
                mappings.Add(Core.Proxy.Language.Get("Lang.WaybillNumber"), "WaybillNum");
                mappings.Add(Core.Proxy.Language.Get("Lang.Weighing"), "ScaleWeight");
                mappings.Add(Core.Proxy.Language.Get("Lang.Length"), "Length");
                mappings.Add(Core.Proxy.Language.Get("Lang.Width"), "Width");
                mappings.Add(Core.Proxy.Language.Get("Lang.Height"), "Height");
                mappings.Add(Core.Proxy.Language.Get("Lang.QuestionDescription"), "Description");
                mappings.Add(Core.Proxy.Language.Get("Lang.Money"), "Amount");
                mappings.Add(Core.Proxy.Language.Get("Lang.Memo1"), "Memo1");
                mappings.Add(Core.Proxy.Language.Get("Lang.Memo2"), "Memo2");
                mappings.Add(Core.Proxy.Language.Get("Lang.Memo3"), "Memo3");
                mappings.Add(Core.Proxy.Language.Get("Lang.Memo4"), "Memo4");
                mappings.Add(Core.Proxy.Language.Get("Lang.Memo5"), "Memo5");
                mappings.Add(Core.Proxy.Language.Get("Lang.State"), "Status");
                mappings.Add(Core.Proxy.Language.Get("Lang.Types"), "Type");
                // Read inside the try block, so an exception thrown while reading the file is
                // turned into the Excel error message.
                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(openFileDialog.FileName, mappings, "");
                    DataList?.Clear();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = DataList.NewRow();
                        dr["WaybillNum"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["WaybillNum"]);
                        dr["ScaleWeight"] = Core.Proxy.Converter.Convert<double?>(dt.Rows[i]["ScaleWeight"]);
                        dr["Length"] = Core.Proxy.Converter.Convert<double?>(dt.Rows[i]["Length"]);
                        dr["Width"] = Core.Proxy.Converter.Convert<double?>(dt.Rows[i]["Width"]);
                        dr["Height"] = Core.Proxy.Converter.Convert<double?>(dt.Rows[i]["Height"]);
                        dr["Description"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Description"]);
                        dr["Amount"] = Core.Proxy.Converter.Convert<double?>(dt.Rows[i]["Amount"]);
                        dr["Memo1"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Memo1"]);
                        dr["Memo2"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Memo2"]);
                        dr["Memo3"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Memo3"]);
                        dr["Memo4"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Memo4"]);
                        dr["Memo5"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Memo5"]);
                        dr["Status"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Status"]);
                        dr["Type"] = Core.Proxy.Converter.Convert<string>(dt.Rows[i]["Type"]);
                        dr["IsSelected"] = false;
                        DataList.Rows.Add(dr);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ExcelError") + e.Message);
                }
            }
        }

        public void AddLine()
        {
            DataRow dr = DataList.NewRow();
            // A string is stored in the bool column, and DataTable converts "False" to false.
            dr["IsSelected"] = "False";
            DataList.Rows.Add(dr);
            // Replacing DataList with a new table raises its change notification, so bound grids
            // refresh.
            DataList = DataList.DefaultView.ToTable();
        }

        public void DeleteLine()
        {
            List<DataRow> RemoveRows = new List<DataRow>(); //for checking selected 
            foreach (DataRow dr in DataList.Rows)
            {
                // A true bool cell prints as "True". An empty (DBNull) cell prints as "" and its
                // row is kept.
                if (dr["IsSelected"].ToString().Equals("True"))
                {
                    RemoveRows.Add(dr);
                }
            }

            // Rows are removed after the scan, because changing Rows during the foreach above
            // would throw.
            foreach (DataRow dr in RemoveRows)
            {
                DataList.Rows.Remove(dr);
            }
        }

        /// <summary>
        /// The template headers and column names follow the same order as Import's mappings, so the
        /// file's columns line up with what Import expects.
        /// </summary>
        public void DownloadTemplate()
        {
            List<ExcelGridTextColumn> EgDataTable = new List<ExcelGridTextColumn>();
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.WaybillNumber"), "WaybillNum"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Weighing"), "ScaleWeight"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Length"), "Length"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Width"), "Width"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Height"), "Height"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.QuestionDescription"), "Description"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Money"), "Amount"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo1"), "Memo1"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo2"), "Memo2"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo3"), "Memo3"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo4"), "Memo4"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Memo5"), "Memo5"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.State"), "Status"));
            EgDataTable.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Types"), "Type"));
            ExportUtils.DownloadTemplate(EgDataTable, Core.Proxy.Language.Get("Lang.ProblemPiecesTemplate"));
        }
    }
}
