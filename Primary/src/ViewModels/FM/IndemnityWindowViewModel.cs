/*
 * Collects compensation lines in an editable DataTable, filled by hand with AddLine or from an
 * Excel sheet with Import, and submits the selected lines to the server. Run posts each selected
 * row as JSON to /fm/compensation on thread-pool threads, waits for them on a separate thread with
 * a CountdownEvent, and writes RunStatus and RunResult back into each row. DownloadTemplate
 * produces a sheet whose localized headers match the ones Import maps to columns. Export writes
 * the current lines out, and DeleteLine removes the selected ones.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace Primary.ViewModels.FM
{
    class IndemnityWindowViewModel : NotificationObject
    {
        public DelegateCommand RunCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        /// <summary>
        /// The schema is fixed here and every other method reads these column names. RunStatus is
        /// set to 1 on import and becomes 3 or 2 after a post.
        /// </summary>
        public IndemnityWindowViewModel()
        {
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(Boolean));
            DataTable.Columns.Add("WaybillNumber", typeof(String));
            DataTable.Columns.Add("IndemnityAmount", typeof(Decimal));
            DataTable.Columns.Add("IndemnityType", typeof(String));
            DataTable.Columns.Add("Memo", typeof(String));
            DataTable.Columns.Add("RunStatus", typeof(Int32));
            DataTable.Columns.Add("RunResult", typeof(String));
            RunCommand = new DelegateCommand(Run);
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        /// <summary>
        /// 提交赔偿数据
        /// </summary>
        public void Run()
        {
            if (DataTable == null)
            {
                return;
            }
            // Asks for confirmation first, and Cancel leaves the table untouched.
            MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.Indemnity"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // A row whose IsSelected holds DBNull makes bool.Parse throw here, outside the try
                // below. Import and AddLine both set the column, so their rows parse.
                List<DataRow> rows = DataTable.AsEnumerable().Where(i => { return bool.Parse(i["IsSelected"].ToString()); }).ToList();
                if (rows.Count == 0 || rows == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                try
                {
                    // The waiting happens on a dedicated thread so that countdown.Wait does not
                    // block the UI thread. Run itself returns and shows its toast right after
                    // Start, while the posts are still running.
                    new Thread(() =>
                   {
                       // These calls change the limits of the process-wide thread pool, not just
                       // of this loop, asking for at most 3 worker and 3 I/O threads.
                       ThreadPool.SetMinThreads(1, 1);
                       ThreadPool.SetMaxThreads(3, 3);

                       // Expects one signal per selected row. Wait below returns only after every
                       // queued item has signalled, and the finally signals even when the work
                       // item throws.
                       CountdownEvent countdown = new CountdownEvent(rows.Count);
                       foreach (DataRow row in rows)
                       {
                           string key = Converter.Convert<string>(row["WaybillNumber"]);
                           // Each foreach iteration has its own row variable, so every work item
                           // updates the row it was queued for.
                           ThreadPool.QueueUserWorkItem((state) =>
                           {
                               try
                               {

                                   {
                                       try
                                       {
                                           // The payload uses the server's field names. The amount
                                           // is read as a nullable decimal because the column may
                                           // hold DBNull.
                                           var data = new
                                           {
                                               waybill_num = Converter.Convert<string>(row["WaybillNumber"]),
                                               amount = Converter.Convert<decimal?>(row["IndemnityAmount"]),
                                               indemnityType = Converter.Convert<string>(row["IndemnityType"]),
                                               memo = Converter.Convert<string>(row["Memo"])
                                           };
                                           string sentDataStr = JsonConvert.SerializeObject(data);
                                           // Posts synchronously on the pool thread, passing a
                                           // timeout argument of 300000.
                                           Result<String> postResult = Core.Proxy.DataRequest.Post<String>("/fm/compensation", sentDataStr, 300000, true);
                                           lock (DataTable)
                                           {
                                               if (postResult.Status == "success")
                                               {
                                                   // The rows are written from pool threads, so
                                                   // every path locks the table.
                                                   row["RunStatus"] = 3;
                                                   row["RunResult"] = Language.Get("Lang.RunSuccess");
                                               }
                                               else
                                               {
                                                   // Any status other than "success" marks the row with
                                                   // 2 and shows the server's message as its result.
                                                   row["RunStatus"] = 2;
                                                   row["RunResult"] = postResult.Message;
                                               }
                                           }

                                       }
                                       catch (Exception ex)
                                       {
                                           lock (DataTable)
                                           {
                                               row["RunStatus"] = 2;
                                               row["RunResult"] = ex.Message;
                                           }

                                       }



                                   }
                               }
                               finally
                               {
                                   countdown.Signal();
                               }
                           }, key);
                       }
                       countdown.Wait();
                   }).Start();
                    Toast.Show(Language.Get("Lang.RunCompelete"));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // Only WaybillNumber, IndemnityAmount and Memo are exported. IndemnityType and the run
            // columns are left out.
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNumber"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IndemnityAmount"), "IndemnityAmount"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "Memo"));
            ExportWindow window = new ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = DataTable;
            (window.DataContext as ExportViewModel).Columns = columns;
            (window.DataContext as ExportViewModel).Name = Language.Get("Lang.Indemnity");
            window.Show();
        }

        /// <summary>
        /// 导入
        /// </summary>
        public void Import()
        {
            // The filter limits the dialog to .xls and .xlsx files. The dictionary maps each
            // localized header text to a column name of the grid table.
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (fileDialog.ShowDialog() == true)
            {
                Dictionary<string, string> tempDic = new Dictionary<string, string>();
                tempDic.Add(Language.Get("Lang.WaybillNumber"), "WaybillNumber");
                tempDic.Add(Language.Get("Lang.IndemnityAmount"), "IndemnityAmount");
                tempDic.Add(Language.Get("Lang.IndemnityType"), "IndemnityType");
                tempDic.Add(Language.Get("Lang.Memo"), "Memo");
                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(fileDialog.FileName, tempDic, "");
                    // Import replaces all current lines rather than adding to them. A file that
                    // cannot be read throws inside the try and shows the Excel error message.
                    this.DataTable?.Clear();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = DataTable.NewRow();
                        // The checks cover null objects only. A DBNull cell becomes "" through
                        // ToString.
                        row["WaybillNumber"] = dt.Rows[i]["WaybillNumber"] == null ? "" : dt.Rows[i]["WaybillNumber"].ToString();
                        // An empty amount cell is stored as DBNull in the Decimal column.
                        row["IndemnityAmount"] = dt.Rows[i]["IndemnityAmount"] == null || string.IsNullOrEmpty(dt.Rows[i]["IndemnityAmount"].ToString()) ? (object)DBNull.Value : dt.Rows[i]["IndemnityAmount"].ToString();
                        row["IndemnityType"] = dt.Rows[i]["IndemnityType"] == null ? "" : dt.Rows[i]["IndemnityType"].ToString();
                        row["Memo"] = dt.Rows[i]["Memo"] == null ? "" : dt.Rows[i]["Memo"].ToString();
                        // Imported rows start with RunStatus 1 and unselected, so nothing is
                        // submitted until the user ticks rows.
                        row["RunStatus"] = 1;
                        row["IsSelected"] = false;
                        DataTable.Rows.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }


        }

        public DataTable DataTable
        {
            get
            {
                return this._dataTable;
            }
            set
            {
                this._dataTable = value;
                base.RaisePropertyChanged("DataTable");
            }
        }

        public DataRowView Row
        {
            get
            {
                return this._row;
            }
            set
            {
                this._row = value;
                base.RaisePropertyChanged("Row");
            }
        }
        /// <summary>
        /// 下载模板
        /// </summary>
        public void DownloadTemplate()
        {
            // The headers come from the same language keys that Import looks up, so a filled
            // template imports with its columns matched.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IndemnityAmount"), "IndemnityAmount"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IndemnityType"), "IndemnityType"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            ExportUtils.DownloadTemplate(columns, Language.Get("Lang.IndemnityTemplate"));

        }
        public void AddLine()
        {
            // Storing "False" as text works because the Boolean column converts it. Rebuilding
            // through DefaultView.ToTable and reassigning DataTable raises a property change, so
            // the grid is bound to a new table.
            DataRow row = this.DataTable.NewRow();
            row["IsSelected"] = "False";
            DataTable.Rows.Add(row);
            DataTable = DataTable.DefaultView.ToTable();
        }
        /// <summary>
        /// Matches IsSelected by its text "True", so rows holding DBNull are skipped rather than
        /// throwing. Rows are gathered first and removed afterwards, so the Rows collection is not
        /// changed while it is being enumerated.
        /// </summary>
        public void DeleteLine()
        {
            List<DataRow> listRow = new List<DataRow>();

            foreach (DataRow row in DataTable.Rows)
            {
                if (row["IsSelected"].ToString().Equals("True"))
                {
                    listRow.Add(row);
                }
            }
            foreach (DataRow row in listRow)
            {
                DataTable.Rows.Remove(row);
            }
        }
        private DataTable _dataTable;

        private DataRowView _row;
    }
}
