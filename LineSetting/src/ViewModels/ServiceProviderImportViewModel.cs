/*
 * Bulk-creates service providers from grid rows that are typed in or loaded from an Excel
 * workbook. Init must run first, because it builds the DataList schema that every other command
 * writes into. Import and AddLine fill rows, DeleteLine drops ticked ones, and DownloadTemplate
 * exports a blank workbook whose headers use the same texts as Import's map. Save asks for
 * confirmation and then hands the ticked rows to a background thread. That thread rejects names
 * already in t_service_provider and posts the rest concurrently on the thread pool, writing each
 * outcome into the row's RunStatus and RunResult.
 */
using Core.Proxy;
using LineSetting.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace LineSetting.ViewModels
{
    public class ServiceProviderImportViewModel : NotificationObject
    {
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        private DataTable _dataList;
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }
        public ServiceProviderImportViewModel()
        {
            this.InitCommand = new DelegateCommand(Init);
            this.ImportCommand = new DelegateCommand(Import);
            this.AddLineCommand = new DelegateCommand(AddLine);
            this.DeleteLineCommand = new DelegateCommand(DeleteLine);
            this.DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            this.SaveCommand = new DelegateCommand(Save);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Assigning a new table raises the DataList change so the grid rebinds. RunStatus and
            // RunResult stay null until a save processes the row, after which RunStatus is 1 for
            // success and 0 for failure or duplicate.
            DataList = new DataTable();
            DataList.Columns.Add("IsSelected", typeof(bool));
            DataList.Columns.Add("RunStatus", typeof(int));
            DataList.Columns.Add("RunResult", typeof(String));
            DataList.Columns.Add("Name", typeof(String));
            DataList.Columns.Add("Account", typeof(String));
            DataList.Columns.Add("Password", typeof(String));
            DataList.Columns.Add("WebSite", typeof(String));
            DataList.Columns.Add("Address", typeof(String));
            DataList.Columns.Add("CooperationState", typeof(String));
            DataList.Columns.Add("Contact", typeof(String));
            DataList.Columns.Add("Phone", typeof(string));
            DataList.Columns.Add("Memo", typeof(string));
        }
        /// <summary>
        /// 保存方法
        /// </summary>
        public void Save()
        {
            if (DataList == null)
            {
                return;
            }
            var From = System.Windows.MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.Save"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (From == MessageBoxResult.OK)
            {
                // Boolean.Parse needs IsSelected to print as "True" or "False", which rows made by
                // Import or AddLine do.
                List<DataRow> list= DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
                if (list.Count == 0 || list == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
 
 
                try
                {
                  
                   // A dedicated thread lets Save return at once while rows are processed. The
                   // surrounding catch sees only errors from creating or starting the thread,
                   // since failures inside it are recorded per row.
                   Thread thread = new Thread(() =>
                    {
                        //设置线程池数量
                        ThreadPool.SetMinThreads(1, 1);
                        // These settings change the process-wide pool, not only this import.
                        // SetMaxThreads leaves the limit unchanged and returns false when asked
                        // for fewer threads than the machine has processors.
                        ThreadPool.SetMaxThreads(3, 3);
                        //CountdownEvent允许将计数设置为0
                        CountdownEvent countdown = new CountdownEvent(list.Count);
                        foreach (DataRow item in list)
                        {
                            bool exists;
                            try
                            {
                                // Lookups run one row at a time on this thread before a post is
                                // queued. Doubling single quotes keeps a name like a'b inside the
                                // literal as 'a''b', and any non-null result counts as an existing
                                // provider.
                                exists = DataRequest.QueryDictionary($"select * from t_service_provider where name= '{item["Name"].ToString().Replace("'", "''")}'") != null;
                            }
                            catch (Exception)
                            {
                                // Row writes go through a lock on DataList because pool threads
                                // write rows of the same table at the same time.
                                lock (DataList)
                                {
                                    item["RunStatus"] = 0;
                                    item["RunResult"] = Language.Get("Lang.RunFailed");
                                }
                                countdown.Signal();
                                continue;
                            }
                            if (exists)
                            {
                                lock (DataList)
                                {
                                    item["RunStatus"] = 0;
                                    item["RunResult"] = Language.Get("Lang.Alert.Existed", "Lang.Permission.R_ServiceProvider");
                                }
                                countdown.Signal();
                                continue;
                            }
                            // item is the foreach variable, which C# 5 and later capture fresh on
                            // each iteration, so each work item updates its own row.
                            ThreadPool.QueueUserWorkItem((p) =>
                            {
                                try
                                {
                                    int status=0;
                                    var stas = Converter.Convert<string>(item["CooperationState"]);
                                    // Only the exact text "合作" maps to state 1; any other value,
                                    // blank included, sends 0.
                                    if (stas=="合作")
                                    {
                                        status = 1;
                                    }
                                    else
                                    {
                                        status=0;
                                    }
                                    var Import = new
                                    {
                                        name = Converter.Convert<string>(item["Name"]),
                                        account = Converter.Convert<string>(item["Account"]),
                                        password = Converter.Convert<string>(item["Password"]),
                                        webSite = Converter.Convert<string>(item["WebSite"]),
                                        address = Converter.Convert<string>(item["Address"]),
                                        contact = Converter.Convert<string>(item["Contact"]),
                                        phone = Converter.Convert<string>(item["Phone"]),
                                        state = status,
                                        memo = Converter.Convert<string>(item["Memo"])
                                    };
                                    // A blank name shows a message and returns without setting
                                    // RunStatus or RunResult, yet the finally below still signals
                                    // the countdown.
                                    if (string.IsNullOrWhiteSpace(Import.name))
                                    {
                                        System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ServiceProvider"));
                                        return;
                                    }
                                    var parmas = Newtonsoft.Json.JsonConvert.SerializeObject(Import);
                                    var result = DataRequest.Post<int?>("/serviceProvider/add", parmas, 300000, true);
                                    lock (DataList)
                                    {
                                        if (result.Status == "success")
                                        {
                                            //导入成功
                                            item["RunStatus"] = 1;
                                            item["RunResult"] = Language.Get("Lang.RunSuccess");
                                        }
                                        else
                                        {
                                            //导入失败
                                            item["RunStatus"] = 0;
                                            item["RunResult"] = Language.Get("Lang.RunFailed");
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    lock (DataList)
                                    {
                                        item["RunStatus"] = 0;
                                        item["RunResult"] = Language.Get("Lang.RunFailed");
                                    }
                                }
                                finally
                                {
                                    countdown.Signal();//引发信号，称为按一下
                                }
                            });
                        }
                        // Blocks only this background thread, since Save itself has already
                        // returned.
                        countdown.Wait();//阻塞线程直到计数归零
                    }) ;
                    thread.Start();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }


        }
        /// <summary>
        /// 导入
        /// </summary>
        public void Import()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                Dictionary<String, String> keyValuePairs = new Dictionary<String, String>();
                keyValuePairs.Add(Language.Get("Lang.Name"), "Name");
                keyValuePairs.Add(Language.Get("Lang.Account"), "Account");
                keyValuePairs.Add(Language.Get("Lang.PassWord"),"Password");
                keyValuePairs.Add(Language.Get("Lang.Enum.WebSite"),"WebSite");
                keyValuePairs.Add(Language.Get("Lang.Addr"), "Address");
                keyValuePairs.Add(Language.Get("Lang.CooperationStatus"),"CooperationState");
                keyValuePairs.Add(Language.Get("Lang.ContactsUser"),"Contact");
                keyValuePairs.Add(Language.Get("Lang.ContactPhone"),"Phone");
                keyValuePairs.Add(Language.Get("Lang.Memo"), "Memo");
                try
                {
                    // The map pairs each header text in the current language with the DataList
                    // column it fills. Every one of those nine columns is read by name below, so
                    // the returned table must carry all of them.
                    DataTable dataTable = ExcelHelper.ExcelToTable(openFileDialog.FileName, keyValuePairs);
                    // Clear keeps Init's schema. If Init has not run, DataList is null, NewRow
                    // throws, and the catch shows it as an Excel error.
                    DataList?.Clear();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DataRow dataRow = DataList.NewRow();
                        dataRow["Name"] = dataTable.Rows[i]["Name"].ToString();
                        dataRow["Account"] = dataTable.Rows[i]["Account"].ToString();
                        dataRow["Password"] = dataTable.Rows[i]["Password"].ToString();
                        dataRow["WebSite"] = dataTable.Rows[i]["WebSite"].ToString();
                        dataRow["Address"] = dataTable.Rows[i]["Address"].ToString();
                        dataRow["CooperationState"] =  dataTable.Rows[i]["CooperationState"].ToString();
                        dataRow["Contact"] =  dataTable.Rows[i]["Contact"].ToString();
                        dataRow["Phone"] = dataTable.Rows[i]["Phone"].ToString();
                        dataRow["Memo"] = dataTable.Rows[i]["Memo"].ToString();
                        // Imported rows start unticked, so nothing is saved or deleted until the
                        // user selects them.
                        dataRow["IsSelected"] = false;
                        DataList.Rows.Add(dataRow);
                    }
                }
                catch (Exception ex)
                {

                    System.Windows.MessageBox.Show(Language.Get("Lang.ExcelError")+ex.Message);
                }
            }
        }
        public void AddLine()
        {
            DataRow dataRow = DataList.NewRow();
            // The text "False" is converted into the bool column, so Save's Boolean.Parse later
            // reads false.
            dataRow["IsSelected"] = "False";
            dataRow["CooperationState"] = "合作";
            DataList.Rows.Add(dataRow);
            // ToTable copies the rows into a new table, and the setter raises DataList so the grid
            // rebinds with the added row.
            DataList = DataList.DefaultView.ToTable();
        }
        /// <summary>
        /// 删除行
        /// </summary>
        public void DeleteLine()
        {
            //获取要删除的行
            List<DataRow> rowsToDelete = new List<DataRow>();
            // Rows are collected first because removing from DataList.Rows while enumerating it
            // throws InvalidOperationException. IsSelected is compared as text, so a null value,
            // which prints as an empty string, counts as not ticked.
            foreach (DataRow row in DataList.Rows)
            {
                //判断选中或者没有选中状态,被选中的添在要删除的集合中
                if (row["IsSelected"].ToString().Equals("True"))
                {
                    rowsToDelete.Add(row);
                }
            }
            //删除集合的行
            foreach (DataRow item in rowsToDelete)
            {
                DataList.Rows.Remove(item);
            }
        }
        /// <summary>
        /// 下载模板
        /// </summary>
        public void DownloadTemplate()
        {
            // Header texts use the same Language keys as Import's map, so the exported headers
            // match the texts Import looks up.
            List<Export.ExcelGridTextColumn> columns = new List<Export.ExcelGridTextColumn>();
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Name"), "Name"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Account"), "Account"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.PassWord"), "Password"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Enum.WebSite"), "Website"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Addr"), "Address"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.CooperationStatus"), "CooperationState"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ContactsUser"), "Contact"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ContactPhone"), "Phone"));
            columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Memo"), "Memo"));
            ExportUtils.DownloadTemplate(columns, Language.Get("Lang.ServiceProviderTemplate"));
        }
    }
}
