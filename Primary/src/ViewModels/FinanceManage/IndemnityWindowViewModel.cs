/*
 * Backs an editing grid of compensation requests whose fixed-schema table is built by the
 * constructor. Rows come from an Excel import or from AddLine, and Run posts each row to the
 * compensation endpoint, writing the outcome back into RunStatus and RunResult. RunStatus is 1
 * after import, 3 when the server answers success, and 2 on any other status or an exception.
 * Export writes the waybill, amount and memo columns to Excel. DownloadTemplate writes the four
 * headers that Import maps back to column names, so a filled-in template can be read in again.
 */
using Export;
using Microsoft.Win32;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Core.Proxy;
using Primary.Models;
using Microsoft.Practices.Prism.Commands;
using System.Threading;

namespace Primary.ViewModels.FinanceManage
{
    class IndemnityWindowViewModel : NotificationObject
    {
        public DelegateCommand RunCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        private string _selectionFormat;
        public string SelectionFormat
        {
            get { return this._selectionFormat; }
            set { this._selectionFormat = value; this.RaisePropertyChanged("SelectionFormat"); }
        }
      
        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return this._dataTable; }
            set { this._dataTable = value; this.RaisePropertyChanged("DataTable"); }
        }
        private DataRowView _row;
        public DataRowView Row
        {
            get { return this._row; }
            set { this._row = value; this.RaisePropertyChanged("Row"); }
        }
        /// <summary>
        /// The column names set here are the keys used by Import, Run, Export and DeleteLine.
        /// Because IsSelected is bool and IndemnityAmount is decimal, string values assigned to
        /// them are converted by the column type.
        /// </summary>
        public IndemnityWindowViewModel()
        {

            DataTable = new DataTable();
            
            DataTable.Columns.Add("IsSelected", typeof(bool));
            DataTable.Columns.Add("WaybillNumber", typeof(string));
            DataTable.Columns.Add("IndemnityAmount", typeof(decimal));
            DataTable.Columns.Add("IndemnityType", typeof(string));
            DataTable.Columns.Add("Memo", typeof(string));
            DataTable.Columns.Add("RunStatus", typeof(int));
            DataTable.Columns.Add("RunResult", typeof(string));
            RunCommand = new DelegateCommand(Run);
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        /// <summary>
        /// Nothing runs unless the user confirms with OK. Posting happens on a separate thread so
        /// the dialog stays responsive; that thread hands the rows to the thread pool and waits for
        /// all of them.
        /// </summary>
        public void Run()
        {
            if (DataTable == null)
            {
                return;
            }


            if (MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.Indemnity"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                try
                {
                    //子线程调度同步代码
                    Thread m_RunThread = new Thread(() =>
                    {
                        // These pool limits apply to the whole process, not only to these posts.
                        System.Threading.ThreadPool.SetMinThreads(1, 1);//线程池最小空闲线程
                        System.Threading.ThreadPool.SetMaxThreads(3, 3);//线程池最大并发线程
                        // The event starts with one count per row. Each work item signals in its
                        // finally block, so Wait returns only after every row has finished,
                        // whether it succeeded or threw. With zero rows the event starts already
                        // set, and Wait returns at once.
                        CountdownEvent countdown = new CountdownEvent(this.DataTable.Rows.Count);
                        foreach (DataRow item in this.DataTable.Rows)
                        {
                            string str = Converter.Convert<string>(item["WaybillNumber"]);
                            // Each foreach iteration gets its own item variable, so every work
                            // item posts and updates its own row.
                            ThreadPool.QueueUserWorkItem(
                            state =>
                            {
                                try
                                {
                                    string requestJson = JsonConvert.SerializeObject(new

                                    {
                                        WaybillNumber = Converter.Convert<string>(item["WaybillNumber"]),
                                        IndemnityAmount = Converter.Convert<decimal?>(item["IndemnityAmount"]),
                                        IndemnityType = Converter.Convert<string>(item["IndemnityType"]),
                                        Memo = Converter.Convert<string>(item["Memo"])
                                    });
                                    Result<string> ret = DataRequest.Post<string>("/fm/compensation", requestJson,300000,true);
                                    // Writes to the shared table go through one lock, since
                                    // DataTable is not safe for concurrent writes. The POST itself
                                    // runs outside the lock, so requests can overlap.
                                    lock (DataTable)
                                    {
                                        if (ret.Status == "success")
                                        {
                                            item["RunStatus"] = 3;
                                            item["RunResult"] = Language.Get("Lang.RunSuccess");
                                        }
                                        else
                                        {
                                            item["RunStatus"] = 2;
                                            item["RunResult"] = ret.Message;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    lock (DataTable)
                                    {
                                        item["RunStatus"] = 2;
                                        item["RunResult"] = ex.Message;
                                    }
                                }
                                finally
                                {
                                    countdown.Signal();
                                }
                            }, str);
                        }
                        countdown.Wait();
                    });
                    m_RunThread.Start();
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message);
                }
            }

        }

        /// <summary>
        /// IndemnityType is not among the exported columns. SelectionFormat is passed through to
        /// ExportUtils unchanged.
        /// </summary>
        public void Export()
        {
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNumber"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IndemnityAmount"), "IndemnityAmount"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "Memo"));
            ExportUtils.ToExcel(DataTable, columns, Language.Get("Lang.Indemnity"), SelectionFormat);
        }
        public void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                // Maps the localized header titles, which are the same titles DownloadTemplate
                // writes, to the table's column names.
                Dictionary<string, string> columns = new Dictionary<string, string>();
                columns.Add(Language.Get("Lang.WaybillNumber"), "WaybillNumber");
                columns.Add(Language.Get("Lang.IndemnityAmount"), "IndemnityAmount");
                columns.Add(Language.Get("Lang.IndemnityType"), "IndemnityType");
                columns.Add(Language.Get("Lang.Memo"), "Memo");

                try
                {
                    DataTable dataTable = ExcelHelper.ExcelToTable(openFileDialog.FileName, columns);
                    // Existing rows are cleared only after the file has been read, so a failed
                    // read leaves the grid untouched. An exception while copying, such as amount
                    // text the decimal column cannot convert, keeps the rows copied so far.
                    this.DataTable?.Clear();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DataRow row = this.DataTable.NewRow();
                        // Null checks miss DBNull cells; DBNull.ToString gives an empty string.
                        // The decimal IndemnityAmount column rejects "", so a blank amount is
                        // stored as DBNull.
                        row["WaybillNumber"] = dataTable.Rows[i]["WaybillNumber"]==null?"": dataTable.Rows[i]["WaybillNumber"].ToString();
                        row["IndemnityAmount"] = string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[i]["IndemnityAmount"])) ? (object)DBNull.Value : dataTable.Rows[i]["IndemnityAmount"].ToString();
                        row["IndemnityType"] = dataTable.Rows[i]["IndemnityType"] == null?"": dataTable.Rows[i]["IndemnityType"].ToString();
                        row["Memo"] = dataTable.Rows[i]["Memo"] == null ? "" : dataTable.Rows[i]["Memo"].ToString();
                        // Imported rows start with RunStatus 1 and unselected.
                        row["RunStatus"] = 1;
                        row["IsSelected"] = false;
                        this.DataTable.Rows.Add(row);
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

            DataRow row = this.DataTable.NewRow();
            // The bool column converts the string "False". Replacing DataTable with a copy from
            // DefaultView.ToTable raises the DataTable change notification, so the bound grid
            // receives a new table instance holding the same rows.
            row["IsSelected"] = "False";
            this.DataTable.Rows.Add(row);
            this.DataTable = this.DataTable.DefaultView.ToTable();

        }

        public void DeleteLine()
        {
            // Rows are collected first and removed afterwards, because removing rows while
            // iterating Rows would break the enumeration. Since the check compares text with
            // "True", a DBNull IsSelected cell is kept rather than throwing.
            List<DataRow> rowNeedDelet = new List<DataRow>();
            foreach (DataRow row in this.DataTable.Rows)
            {
                if (row["IsSelected"].ToString().Equals("True"))
                {
                    rowNeedDelet.Add(row);
                }
            }
            foreach (DataRow row in rowNeedDelet)
            {
                this.DataTable.Rows.Remove(row);
            }
        }
        public void DownloadTemplate()
        {

            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>()
            {
                new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNumber"),
                new ExcelGridTextColumn(Language.Get("Lang.IndemnityAmount"), "IndemnityAmount"),
                new ExcelGridTextColumn(Language.Get("Lang.IndemnityType"), "IndemnityType"),
                new ExcelGridTextColumn(Language.Get("Lang.Memo"), "Memo")
            };

            ExportUtils.DownloadTemplate(columns, Language.Get("Lang.IndemnityTemplate"));

        }
    }
}
