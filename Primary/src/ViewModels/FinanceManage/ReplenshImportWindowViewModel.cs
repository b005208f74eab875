/*
 * Lets the user type or import top-up rows and post the selected ones to the server, each on its
 * own thread-pool work item. Init, run through InitCommand, creates DataList; every other command
 * uses it and needs Init to have run first. Import fills rows from Excel and looks up each row's
 * client by its waybill number. Save posts each checked row to "/charge/add" from a background
 * thread and writes the outcome into the row's RunStatus and RunResult columns. A CountdownEvent
 * lets that thread wait until every row has finished, whether it failed early or was posted.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.FinanceManage
{
    class ReplenshImportWindowViewModel : NotificationObject
    {
        private DataTable _dataList;

        /// <summary>
        /// Runs Init when the page loads; until then DataList is null.
        /// </summary>
        public DelegateCommand InitCommand { get; private set; }//页面加载命令
        public DelegateCommand SaveCommand { get; private set; }//保存
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }//增行
        public DelegateCommand DeleteLineCommand { get; private set; }//删除


        /// <summary>
        /// AddLine assigns a new table instance here, and the change notification makes the grid
        /// rebind to it.
        /// </summary>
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
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        public ReplenshImportWindowViewModel()
        {
            InitCommand = new DelegateCommand(Init);
            SaveCommand = new DelegateCommand(Save);
            ExportCommand = new DelegateCommand<DataGrid>(this.Export);
            ImportCommand = new DelegateCommand(Import);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        /// <summary>
        /// ClientId is an int column, so a row with no client found holds DBNull; its text is
        /// empty, which is how Save spots it. Amount is kept as text and only converted to a number
        /// in Save.
        /// </summary>
        private void Init()
        {
            DataList = new DataTable();
            DataList.Columns.Add("IsSelected", typeof(bool));
            DataList.Columns.Add("RunStatus", typeof(int));
            DataList.Columns.Add("RunResult", typeof(string));
            DataList.Columns.Add("ClientName", typeof(string));
            DataList.Columns.Add("ClientId", typeof(int));
            DataList.Columns.Add("managerName", typeof(string));
            DataList.Columns.Add("WaybillNumber", typeof(string));
            DataList.Columns.Add("Amount", typeof(string));
            DataList.Columns.Add("Type", typeof(string));
            DataList.Columns.Add("Instructions", typeof(string));
        }

        public void Save()
        {
            if (DataList == null)
            {
                return;
            }

            if (MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.Save"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Import and AddLine both set IsSelected, so every row's text parses as True or
                // False; only rows that parse as true are posted.
                List<DataRow> toSaveArr = DataList.AsEnumerable().Where(i =>
                {
                    return Boolean.Parse(i["IsSelected"].ToString());
                }).ToList();
                if (toSaveArr.Count == 0 || toSaveArr == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));

                    return;
                }

                try
                {

                    // This thread keeps the UI free and is the only one that waits. The pool
                    // limits apply to the whole process. SetMaxThreads returns false and changes
                    // nothing when asked for fewer threads than the machine has processors.
                    new Thread(() =>
                    {
                        ThreadPool.SetMinThreads(1, 1);//1为异步获取线程数量
                        ThreadPool.SetMaxThreads(3, 3);
                        // One signal per selected row. Rows rejected in the client lookup signal
                        // directly and never reach the pool, so the count still reaches zero.
                        CountdownEvent handler = new CountdownEvent(toSaveArr.Count);
                        foreach (DataRow items in toSaveArr)//遍历加载数据
                        {
                            // Client lookups run one at a time on this thread, before the row's
                            // work item is queued. Doubling quotes keeps the name a single SQL
                            // literal: O'Neil becomes 'O''Neil'.
                            if (items["ClientId"].ToString() == "")
                            {
                                Dictionary<string, object> client = DataRequest.QueryDictionary(String.Format("select * from t_client where name = '{0}'", items["ClientName"].ToString().Replace("'", "''")));
                                if (client == null)
                                {
                                    // A null lookup result marks the row failed with status 0 and
                                    // skips the post.
                                    lock (DataList)
                                    {
                                        items["RunStatus"] = 0;
                                        items["RunResult"] = "Failed. Client name is not exsist";
                                    }
                                    handler.Signal();
                                    continue;
                                }

                                lock (DataList)
                                {
                                    // The found ID and manager name are written into the row so
                                    // the work item can read them from the row.
                                    items["ClientId"] = client["ID"];
                                    items["managerName"] = client["MANAGER_NAME"];
                                }
                            }

                            // Since C# 5 each foreach iteration has its own loop variable, so each
                            // work item captures its own row.
                            ThreadPool.QueueUserWorkItem((p) =>
                            {
                                try
                                {
                                    var entity = new
                                    {
                                        clientId = items["ClientId"],
                                        waybillNum = Converter.Convert<string>(items["WaybillNumber"]),
                                        amount = Converter.Convert<double?>(items["Amount"]),
                                        type = Converter.Convert<string>(items["Type"]),
                                        managerName = Converter.Convert<string>(items["managerName"]),
                                        instructions = Converter.Convert<string>(items["Instructions"]),
                                        chargeClass = 1
                                    };

                                    // Type and amount are required. A return here still runs the
                                    // finally block, so the countdown is signalled.
                                    if (entity.type == null)
                                    {
                                        lock (DataList)
                                        {
                                            items["RunStatus"] = 0;
                                            items["RunResult"] = "Failed." + Language.Get("Lang.ReplenishmentType") + Language.Get("Lang.IsRequired");
                                        }
                                        return;
                                    }

                                    if (entity.amount == null)
                                    {
                                        lock (DataList)
                                        {
                                            items["RunStatus"] = 0;
                                            items["RunResult"] = "Failed." + Language.Get("Lang.ReplenishmentAmount") + Language.Get("Lang.IsRequired");
                                        }
                                        return;
                                    }

                                    var json = JsonConvert.SerializeObject(entity);

                                    // chargeClass is always sent as 1. Here a success sets
                                    // RunStatus to 1 and a failure sets it to 0.
                                    var result = DataRequest.Post<string>("/charge/add", json, 300000, true);
                                    lock (DataList)
                                    {
                                        if (result.Status == "success")
                                        {
                                            items["RunStatus"] = 1;
                                            items["RunResult"] = "Success.";
                                        }
                                        else
                                        {
                                            items["RunStatus"] = 0;
                                            items["RunResult"] = "Failed." + result.Message;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions from conversion, serialization or the post mark
                                    // the row failed with the exception text, so one bad row does
                                    // not stop the others.
                                    lock (DataList)
                                    {
                                        items["RunStatus"] = 0;
                                        items["RunResult"] = "Exception." + ex.Message;
                                    }
                                }
                                finally
                                {
                                    handler.Signal();
                                }

                            });
                        }
                        // Only the background thread blocks here. Nothing runs after the wait, so
                        // the results show up only in the row columns.
                        handler.Wait();
                    }).Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Exports the four data columns under their localized headers. Errors go to the console
        /// only, so a failed export shows the user nothing.
        /// </summary>
        private void Export(DataGrid DataGrid)
        {
            try
            {
                ExportUtils.ToExcel(DataList, new List<ExcelGridTextColumn>
                {
                    new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNumber"),
                    new ExcelGridTextColumn(Language.Get("Lang.ReplenishmentAmount"), "Amount"),
                    new ExcelGridTextColumn(Language.Get("Lang.ReplenishmentType"), "Type"),
                    new ExcelGridTextColumn(Language.Get("Lang.Instructions"), "Instructions"),
                }, Language.Get("Lang.ReplenishBatchImportTemplate"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Headers are matched in the UI language. Existing rows are cleared before any new row is
        /// added.
        /// </summary>
        public void Import()
        {
            string result = null;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add(Language.Get("Lang.WaybillNumber"), "WaybillNumber");
                dic.Add(Language.Get("Lang.ReplenishmentAmount"), "Amount");
                dic.Add(Language.Get("Lang.ReplenishmentType"), "Type");
                dic.Add(Language.Get("Lang.Instructions"), "Instructions");

                try
                {
                    var importTable = ExcelHelper.ExcelToTable(dialog.FileName, dic);
                    DataList?.Clear();
                    for (int i = 0; i < importTable.Rows.Count; i++)
                    {
                        // One client query per imported row. The waybill is trimmed and its quotes
                        // doubled. If no order matches, the client columns stay DBNull and Save
                        // later tries to look the client up by name.
                        DataRow dr = DataList.NewRow();//填充列数据
                        var dt = DataRequest.Query(String.Format(@"SELECT id,name,MANAGER_NAME FROM t_client 
                           where id = (select client_id from t_sendout_order 
                           where waybill_num = '{0}')", importTable.Rows[i]["WaybillNumber"].ToString().Trim().Replace("'", "''")));

                        // If several rows come back, the last one's values are the ones kept.
                        foreach (DataRow item in dt.Rows)
                        {
                            dr["ClientName"] = item["NAME"].ToString();
                            dr["ClientId"] = Converter.Convert<int?>(item["ID"]);
                            dr["managerName"] = Converter.Convert<string>(item["MANAGER_NAME"]);
                        }

                        // An empty cell is DBNull, whose text is "", so missing values become
                        // empty strings rather than DBNull.
                        dr["WaybillNumber"] = importTable.Rows[i]["WaybillNumber"].ToString();
                        dr["Amount"] = importTable.Rows[i]["Amount"].ToString();
                        dr["Type"] = importTable.Rows[i]["Type"].ToString();
                        dr["Instructions"] = importTable.Rows[i]["Instructions"].ToString();
                        dr["IsSelected"] = false;
                        DataList.Rows.Add(dr);
                    }

                    if (result != null)
                    {
                        MessageBox.Show(result);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        public void AddLine()
        {
            // The string "False" is converted to the bool column's type. Rebuilding from
            // DefaultView gives a new instance, and new row objects, which the grid rebinds to.
            DataRow dr = DataList.NewRow();
            dr["IsSelected"] = "False";
            DataList.Rows.Add(dr);
            DataList = DataList.DefaultView.ToTable();
        }

        /// <summary>
        /// Rows are collected first and removed afterwards, because removing rows during the
        /// foreach over Rows would break that enumeration.
        /// </summary>
        public void DeleteLine()
        {
            List<DataRow> deleteRows = new List<DataRow>();
            foreach (DataRow dr in DataList.Rows)
            {
                if (dr["IsSelected"].ToString().Equals("True"))
                {
                    deleteRows.Add(dr);
                }
            }
            foreach (DataRow dr in deleteRows)
            {
                DataList.Rows.Remove(dr);
            }
        }

        /// <summary>
        /// The template is copied from an ExcelTemplate folder under the process's current working
        /// directory, which may not be the executable's folder. The file name is the localized
        /// template name.
        /// </summary>
        public void DownloadTemplate()
        {
            string filename = string.Format("{0}", Language.Get("Lang.ReplenishBatchImportTemplate"));
            string sourceFile = Directory.GetCurrentDirectory() + string.Format("\\{0}{1}", "ExcelTemplate\\", Language.Get("Lang.ReplenishBatchImportTemplate"));
            ExportUtils.DownloadTemplate(filename, sourceFile);
        }
    }
}
