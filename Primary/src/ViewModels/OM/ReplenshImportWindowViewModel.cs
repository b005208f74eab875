/*
 * Lets the user build a batch of replenishment charges, by importing an Excel sheet or adding rows
 * by hand, and posts each ticked row to /charge/add. Init creates the DataList table with its
 * fixed columns and must run before Import, AddLine, DeleteLine or Save, since they all read or
 * write that table. Save does its work on a separate thread: each selected row has its client
 * looked up by name, then a thread-pool work item posts the charge and writes RunStatus and
 * RunResult back into the row under a lock on DataList. DownloadTemplate produces a sheet headed
 * with the same localized labels that Import maps.
 */
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace Primary.ViewModels.OM
{
    class ReplenshImportWindowViewModel : NotificationObject
    {
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }

        /// <summary>
        /// Grid rows. Save fills each processed row's RunStatus with 1 on success or 0 on failure,
        /// and puts the reason in RunResult.
        /// </summary>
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

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        public ReplenshImportWindowViewModel()
        {
            InitCommand = new DelegateCommand(Init);
            SaveCommand = new DelegateCommand(Save);
            ImportCommand = new DelegateCommand(Import);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        /// <summary>
        /// Replaces any existing table, so rows already loaded are lost. Amount is kept as text and
        /// only converted to a number when Save builds the request.
        /// </summary>
        private void Init()
        {
            DataList = new DataTable();

            DataList.Columns.Add("IsSelected", typeof(bool));
            DataList.Columns.Add("RunStatus", typeof(int));
            DataList.Columns.Add("RunResult", typeof(String));
            DataList.Columns.Add("ClientName", typeof(string));
            DataList.Columns.Add("WaybillNumber", typeof(string));
            DataList.Columns.Add("Amount", typeof(string));
            DataList.Columns.Add("Weight", typeof(decimal));
            DataList.Columns.Add("Type", typeof(string));
            DataList.Columns.Add("Instructions", typeof(string));
        }

        public void Save()
        {
            if (DataList == null)
            {
                return;
            }

            // Nothing is posted unless the user confirms with OK.
            var dr = MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.AreYouSure", "Lang.Save"), Core.Proxy.Language.Get("Lang.Title.Alert"),
               MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (dr != MessageBoxResult.OK)
            {
                return;
            }

            // bool.Parse needs each row's IsSelected text to be "True" or "False". Import and
            // AddLine set it, so every row must have it set before Save runs.
            var number = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

            if (number.Count == 0 || number == null)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                return;
            }

            try
            {
                // Running on its own thread lets Save return at once. The surrounding try only
                // covers creating and starting the thread, not exceptions thrown inside it.
                Thread run = new Thread(() =>
                {
                    // These calls ask for limits of one to three worker threads on the whole
                    // process's pool, not only for this batch.
                    ThreadPool.SetMinThreads(1, 1);
                    ThreadPool.SetMaxThreads(3, 3);
                    // One count per selected row. The client-lookup failure signals directly, and
                    // each queued item signals in its finally, so the Wait at the end returns once
                    // every row has been handled.
                    CountdownEvent e = new CountdownEvent(number.Count);

                    foreach (var item in number)
                    {
                        // Single quotes in the name are doubled so that a name containing an
                        // apostrophe stays one string literal.
                        var sql1 = $"select * from t_client where name = '{item["ClientName"].ToString().Replace("'", "''")}'";
                        var result1 = Core.Proxy.DataRequest.QueryDictionary(sql1);
                        // A null result is treated as an unknown client: the row is marked failed
                        // and no charge is posted for it.
                        if (result1 == null)
                        {
                            lock (DataList)
                            {
                                item["RunStatus"] = 0;
                                item["RunResult"] = "Failed. Client name is not exsist";
                            }
                            e.Signal();
                            continue;
                        }
                        // The client's ID and MANAGER_NAME travel to the work item as its state
                        // object and become clientId and userId in the request.
                        object[] param = { Core.Proxy.Converter.Convert<int>(result1["ID"]), Core.Proxy.Converter.Convert<string>(result1["MANAGER_NAME"]) };

                        ThreadPool.QueueUserWorkItem(p => {
                            var arr = p as object[];
                            try
                            {


                                // Amount is converted to double? and weight to text, and status is
                                // always 1.
                                var info = new
                                {
                                    clientId = Core.Proxy.Converter.Convert<int?>(arr[0]),
                                    waybillNumber = Core.Proxy.Converter.Convert<string>(item["WaybillNumber"]),
                                    amount = Core.Proxy.Converter.Convert<double?>(item["Amount"]),
                                    type = Core.Proxy.Converter.Convert<string>(item["Type"]),
                                    userId = Core.Proxy.Converter.Convert<string>(arr[1]),
                                    memo = Core.Proxy.Converter.Convert<string>(item["Instructions"]),
                                    weight = Core.Proxy.Converter.Convert<string>(item["Weight"]),
                                    status = 1
                                };

                                // Type and amount are checked after conversion. A missing value
                                // marks the row failed and returns early, and the finally still
                                // signals the countdown.
                                if (info.type == null)
                                {
                                    lock (DataList)
                                    {
                                        item["RunStatus"] = 0;
                                        item["RunResult"] = "Failed." + Core.Proxy.Language.Get("Lang.ReplenishmentType") + Core.Proxy.Language.Get("Lang.IsRequired");
                                    }
                                    return;
                                }
                                if (info.amount == null)
                                {
                                    lock (DataList)
                                    {
                                        item["RunStatus"] = 0;
                                        item["RunResult"] = "Failed." + Core.Proxy.Language.Get("Lang.ReplenishmentAmount") + Core.Proxy.Language.Get("Lang.IsRequired");
                                    }
                                    return;
                                }

                                var temp = JsonConvert.SerializeObject(info);

                                var json = Core.Proxy.DataRequest.Post<string>("/charge/add", temp, 300000, true);

                                lock (DataList)
                                {
                                    // Only a Status of exactly "success" counts. Any other status
                                    // marks the row failed with the server's message appended.
                                    if (json.Status == "success")
                                    {
                                        item["RunStatus"] = 1;
                                        item["RunResult"] = "Success.";
                                    }
                                    else
                                    {
                                        item["RunStatus"] = 0;
                                        item["RunResult"] = "Failed." + json.Message;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception from conversion, serialization or the post is
                                // recorded on the row instead of stopping the batch.
                                lock (DataList)
                                {
                                    item["RunStatus"] = 0;
                                    item["RunResult"] = "Exception." + ex.Message;

                                }
                            }
                            finally
                            {
                                e.Signal();
                            }
                        }, param);
                    }
                    // Blocks only this background thread until every row has signalled. Save
                    // itself has already returned.
                    e.Wait();
                });
                run.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void Import()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                // Maps each localized column label to the DataList column that ExcelToTable should
                // fill from it, so the sheet's headers must use the app's current language.
                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add(Core.Proxy.Language.Get("Lang.Client"), "ClientName");
                header.Add(Core.Proxy.Language.Get("Lang.WaybillNumber"), "WaybillNumber");
                header.Add(Core.Proxy.Language.Get("Lang.ReplenishmentAmount"), "Amount");
                header.Add(Core.Proxy.Language.Get("Lang.ReplenishmentType"), "Type");
                header.Add(Core.Proxy.Language.Get("Lang.Instructions"), "Instructions");

                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(dialog.FileName, header, "");
                    // Existing rows are cleared first. If reading fails partway, the rows already
                    // added stay in the table.
                    DataList?.Clear();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var dr = DataList.NewRow();
                        dr["ClientName"] = dt.Rows[i]["ClientName"].ToString();
                        dr["WaybillNumber"] = dt.Rows[i]["WaybillNumber"].ToString();
                        dr["Amount"] = dt.Rows[i]["Amount"].ToString();
                        dr["Type"] = dt.Rows[i]["Type"].ToString();
                        dr["Instructions"] = dt.Rows[i]["Instructions"].ToString();
                        // Imported rows start unticked, so the user must select them before Save
                        // posts anything.
                        dr["IsSelected"] = false;
                        DataList.Rows.Add(dr);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ExcelError") + e.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// IsSelected is given the text "False", which the bool column stores as false. Copying
        /// through DefaultView.ToTable gives DataList a new instance, so the setter raises a change
        /// and the grid rebinds with the new row.
        /// </summary>
        public void AddLine()
        {
            DataRow dr = DataList.NewRow();

            dr["IsSelected"] = "False";

            DataList.Rows.Add(dr);
            DataList = DataList.DefaultView.ToTable();
        }

        public void DeleteLine()
        {
            // Selected rows are collected first and removed afterwards, because removing from Rows
            // while enumerating it would throw. A row whose IsSelected is empty yields "" and is
            // kept.
            List<DataRow> number = new List<DataRow>();

            foreach (DataRow i in DataList.Rows)
            {
                if (i["IsSelected"].ToString().Equals("True"))
                {
                    number.Add(i);
                }
            }

            foreach (var i in number)
            {
                DataList.Rows.Remove(i);
            };
        }

        public void DownloadTemplate()
        {
            // The template holds four of the columns Import maps. Instructions is left out.
            var headerList = new List<ExcelGridTextColumn>();
            headerList.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Client"), "ClientName"));
            headerList.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.WaybillNumber"), "WaybillNumber"));
            headerList.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ReplenishmentAmount"), "Amount"));
            headerList.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ReplenishmentType"), "Type"));
            ExportUtils.DownloadTemplate(headerList, Core.Proxy.Language.Get("Lang.ReplenishBatchImportTemplate"));
        }
    }

}
