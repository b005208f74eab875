/*
 * Collects waybill numbers, typed or imported from an Excel template, and posts them to the server
 * for one express model in batches. BatchImport fills OrederNumbers from the sheet, one number per
 * CRLF-separated line. Save splits that text, sends pages of up to 1000 numbers, and records the
 * numbers the server rejects as rows in the bound DataTable together with a reason. Init must run
 * before BatchImport, because BatchImport clears DataTable without a null check.
 */
using Primary.Utils;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Core.Proxy;
using Newtonsoft.Json;
using NLog;
using Primary.Models;
using Primary.Views;
using Primary.Views.LC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.LC
{
    /// <summary>
    /// The view binds ExpressModelCode, OrederNumbers and the three counters. Init, BatchImport,
    /// DownloadTemplate and Save are each exposed as commands.
    /// </summary>
    class WaybillNumberImportViewModel: NotificationObject
    {
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand BatchImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }

        private DataTable _dataTable;
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }

            set
            {
                _dataTable = value;

                RaisePropertyChanged("DataTable");
            }
        }
        private string _expressModelCode;
        public string ExpressModelCode
        {
            get
            {
                return _expressModelCode;
            }

            set
            {
                _expressModelCode = value;

                RaisePropertyChanged("ExpressModelCode");
            }
        }

        /// <summary>
        /// The waybill numbers as one text block, one per line. Save splits it only on "\r\n", so a
        /// line ending in only "\n" stays joined to the next line.
        /// </summary>
        private string _orederNumbers;
        public string OrederNumbers
        {
            get
            {
                return _orederNumbers;
            }

            set
            {
                _orederNumbers = value;

                RaisePropertyChanged("OrederNumbers");
            }
        }

        private int _totalNumber;
        public int TotalNumber
        {
            get
            {
                return _totalNumber;
            }

            set
            {
                _totalNumber = value;

                RaisePropertyChanged("TotalNumber");
            }
        }

        private int _saveSuccessNumber;
        public int SaveSuccessNumber
        {
            get
            {
                return _saveSuccessNumber;
            }

            set
            {
                _saveSuccessNumber = value;

                RaisePropertyChanged("SaveSuccessNumber");
            }
        }

        /// <summary>
        /// Status text shown to the user: empty after an import, the "executing" text while saving,
        /// and the "run complete" text at the end.
        /// </summary>
        private string _excuteType;
        public string ExcuteType
        {
            get
            {
                return _excuteType;
            }

            set
            {
                _excuteType = value;

                RaisePropertyChanged("ExcuteType");
            }
        }

        private int _saveFailedNumber;
        public int SaveFailedNumber
        {
            get
            {
                return _saveFailedNumber;
            }

            set
            {
                _saveFailedNumber = value;

                RaisePropertyChanged("SaveFailedNumber");
            }
        }

        public WaybillNumberImportViewModel()
        {
            InitCommand = new DelegateCommand(Init);
            BatchImportCommand = new DelegateCommand(BatchImport);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            SaveCommand = new DelegateCommand(Save);
            
        }

        /// <summary>
        /// Creates the table that lists failed numbers: the number, the server's reason, and a
        /// selection column.
        /// </summary>
        public void Init()
        {
            DataTable = new DataTable();
            DataTable.Columns.Add("OrderNumber");
            DataTable.Columns.Add("Reason");
            DataTable.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);
        }

        /// <summary>
        /// Runs synchronously on the calling thread, page by page, and updates the counters as it
        /// goes.
        /// </summary>
        private void Save()
        {
            // The results of a previous run are cleared before validation, so the grid and
            // counters are reset even if the express model check stops the save.
            if (DataTable != null)
            {
                DataTable.Clear();
            }
            SaveFailedNumber = 0;
            SaveSuccessNumber = 0;
            TotalNumber = 0;

            if (string.IsNullOrEmpty(ExpressModelCode))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.ExpressModel"));
               return;
            }

            int totalPage = 1;
            int pageSize = 1000;

            ExcuteType = Language.TryGet("Lang.Excuting");//正在执行...
            // Empty lines are dropped, so blank lines or a trailing CRLF do not count toward
            // TotalNumber.
            string[] singleNumbers = (OrederNumbers ?? string.Empty).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            TotalNumber = singleNumbers.Length;
            // For example, 2500 numbers give ceil(2500 / 1000) = 3 pages. Pages 1 and 2 hold 1000
            // numbers each, and page 3 holds indexes 2000 to 2499. With no numbers, there are 0
            // pages and the loop does not run.
            totalPage = (int)Math.Ceiling((double)TotalNumber / (double)pageSize);
            for (int i = 1; i < totalPage + 1; i++)
            {
                string numbers = "";
                // Takes indexes pageSize*(i-1) up to pageSize*i, capped at TotalNumber, and joins
                // them with CRLF. The cut below removes only the final separator.
                for (int j = (pageSize * (i - 1)); j < (pageSize * i) && j < TotalNumber; j++)
                {
                    numbers += singleNumbers[j] + "\r\n";
                }
                numbers = numbers.Substring(0, numbers.LastIndexOf("\r\n"));

                var param = new { expressModelCode = ExpressModelCode, waybillNum = numbers };
                if (string.IsNullOrEmpty(numbers))
                {
                    return;
                }
                var paramJson = JsonConvert.SerializeObject(param);

                var result = DataRequest.Post<List<ReturnData>>("/waybillnumber/addBatch", paramJson, 300000, true);
                if (result.Status == "success")
                {
                    // This running count is a placeholder during the loop. After all pages are
                    // sent, it is replaced by TotalNumber minus the failures.
                    SaveSuccessNumber += pageSize;
                }
                else
                {
                    // On failure, the server's data lists each rejected number (Value) and its
                    // reason (Message). Each becomes a grid row and counts as one failure.
                    foreach (var item in result.Data)
                    {
                        DataRow dr = DataTable.NewRow();
                        dr["OrderNumber"] = Converter.Convert<string>(item.Value);
                        dr["Reason"] = Converter.Convert<string>(item.Message);
                        DataTable.Rows.Add(dr);
                        SaveFailedNumber += 1;
                    } 
                }

            }

            // With the 2500-number example, if 3 numbers are rejected, the success count shown is
            // 2497.
            SaveSuccessNumber = TotalNumber - SaveFailedNumber;
            ExcuteType = Language.Get("Lang.RunCompelete");
        }

        /// <summary>
        /// Writes an empty Excel template whose single column has the localized waybill-number
        /// header, matching the header BatchImport looks for.
        /// </summary>
        private void DownloadTemplate()
        {
            List<Export.ExcelGridTextColumn> cols = new List<Export.ExcelGridTextColumn>();
            cols.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNum"));//运单号
            Primary.Utils.ExportUtils.DownloadTemplate(cols, Language.Get("Lang.NumberTemplate"));//运单号模板
        }

        /// <summary>
        /// Resets the counters and the failure grid, then replaces OrederNumbers with the numbers
        /// read from the chosen sheet.
        /// </summary>
        private void BatchImport()
        {
            TotalNumber = 0;
            ExcuteType = "";
            SaveFailedNumber = 0;
            SaveSuccessNumber = 0;
            DataTable.Clear();

            string alert = string.Empty;// 提示框内容
            DataTable table = new DataTable();
            Dictionary<string, object> records = new Dictionary<string, object>();
            Dictionary<string, string> type = new Dictionary<string, string>();
           
          // Maps the localized sheet header to the column name WAYBILL_NUM, so the imported
          // table's values are read under that name.
          type.Add(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM");//运单号

            try
            {
                table = Primary.Utils.ExportUtils.ImportExcel(type);
                OrederNumbers = "";
                foreach (DataRow row in table.Rows)
                {
                    // Blank cells are skipped and reported together in one message after the loop,
                    // with one line per blank row.
                    if (string.IsNullOrWhiteSpace(row["WAYBILL_NUM"].ToString()))
                    {
                        alert = alert + Language.Get("Lang.Alert.NotExist", "Lang.WaybillNumber") + "\r";//运单号的值不允许为空
                        continue;
                    }
                    // Each number is followed by CRLF, the separator Save splits on. Save removes
                    // empty entries, so the trailing separator adds no extra number.
                    OrederNumbers = OrederNumbers + row["WAYBILL_NUM"].ToString() + "\r\n";
                    // This count is only for display after an import; Save recomputes TotalNumber
                    // from the split text.
                    TotalNumber += 1;
                }
                if (!string.IsNullOrEmpty(alert))
                {
                    MessageBox.Show(alert);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
