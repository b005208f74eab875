/*
 * Builds an editable grid of waybill, box, SKU, quantity and size rows, fills it by hand or from
 * an Excel sheet, and posts it to the clearance batch confirmation endpoint. AddLine, DeleteLine
 * and Import read DataTable without a null check, so InitCommand has to create the table before
 * they run. Import validates each sheet row and checks its SKU through IsExitSku. IsExitSku asks
 * the server once per SKU and keeps accepted answers in SkuSetMap for the life of the view model.
 * DownloadTemplate writes the same four localized headers that Import maps back to column names,
 * so the two lists change together.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using NPOI.SS.Formula.Functions;
using Core.Proxy;
using Primary.Utils;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using Controls;
using Export;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.Data.OleDb;
using NPOI.OpenXmlFormats.Dml.WordProcessing;
using NPOI.SS.Util;

namespace Primary.ViewModels.Operate
{
    class CheckBoxsQuickViewModel : NotificationObject
    {
        //SKU-RowBase
        private Dictionary<string, Dictionary<string, object>> _skuSetMap;
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }

        #region bind property

        /// <summary>
        /// Cache from SKU text to the dictionary returned by /good/checkSku. Only IsExitSku fills
        /// it, and only after a successful reply with a non-blank "sku" entry. Nothing here clears
        /// it, so a SKU that passed once is not checked on the server again. Keys use the default
        /// string comparer, so "abc" and "ABC" are separate entries.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> SkuSetMap
        {
            get
            {
                return _skuSetMap;
            }
            set
            {
                _skuSetMap = value;
                RaisePropertyChanged(() => SkuSetMap);
            }
        }


        DataTable _dataTable;
        /// <summary>
        /// Grid rows, with the columns defined in initDataTable. AddLine and DeleteLine replace
        /// this with a fresh copy, so the setter raises change notification and the bound grid
        /// reloads.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                RaisePropertyChanged(() => DataTable);
            }
        }


        DataRowView _row;
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged(() => Row);
            }
        }

        int? _trackingStatus;
        /// <summary>
        /// 动态 存储状态
        /// </summary>
        public int? TrackingStatus
        {
            get
            {
                return _trackingStatus;
            }
            set
            {
                _trackingStatus = value;
                RaisePropertyChanged(() => TrackingStatus);
            }

        }

        string _trackingAlias;
        /// <summary>
        /// 动态 轨迹别名
        /// </summary>
        public string TrackingAlias
        {
            get
            {
                return _trackingAlias;
            }
            set
            {
                _trackingAlias = value;
                RaisePropertyChanged(() => TrackingAlias);
            }
        }

        #endregion
        /// <summary>
        /// Wires each command to its handler. SkuSetMap starts empty, while DataTable stays null
        /// until InitCommand runs.
        /// </summary>
        public CheckBoxsQuickViewModel()
        {
            InitCommand = new DelegateCommand(initDataTable);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            SkuSetMap = new Dictionary<string, Dictionary<string, object>>();
        }
        //Sku实例化
        private void initDataTable()
        {
            // Replaces any existing table, so rows added earlier are dropped. Every column except
            // IsSelected is a string, and only Height is converted to a number, in Save.
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(bool));
            DataTable.Columns.Add("WaybillNumber", typeof(string));
            DataTable.Columns.Add("BoxNum", typeof(string));
            DataTable.Columns.Add("SKU", typeof(string));
            DataTable.Columns.Add("Quantity", typeof(string));
            DataTable.Columns.Add("Leght", typeof(string));
            DataTable.Columns.Add("Width", typeof(string));
            DataTable.Columns.Add("Height", typeof(string));
        }

        /// <summary>
        /// Sends every row, selected or not, as an object with number, length, width and height.
        /// BoxNum, SKU and Quantity are not part of the payload. Height goes through
        /// Converter.Convert to decimal?, while length and width stay text. For example, a row with
        /// Leght "10" and Height "2.5" is sent as length "10" and height 2.5. When DataTable is
        /// null nothing is sent.
        /// </summary>
        public void Save(Window win)
        {
            if (DataTable != null)
            {
                var dict = new List<object>();

                foreach (DataRow row in DataTable.Rows)
                {
                    var single = new { number = row["WaybillNumber"].ToString(), length = row["Leght"].ToString(), width = row["Width"].ToString(), height = Converter.Convert<decimal?>(row["Height"].ToString()) };
                    dict.Add(single);
                }
                string json = JsonConvert.SerializeObject(dict);
                // Only a Status of exactly "success" counts as saved; any other status shows the
                // server's Message. The grid is left as it is in both cases.
                Result<int?> res = DataRequest.Post<int?>("/order/clearanceBatchConfirmation", json, 300000, true);
                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));                 
                }
                else
                { 
                    MessageBox.Show(res.Message);
                }
            }
        }

        /// <summary>
        /// Closes the window directly, without setting DialogResult.
        /// </summary>
        public void Close(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// Appends the valid rows of a user-chosen Excel file to the existing grid rather than
        /// replacing it. A row that fails a check is skipped and described in one message shown
        /// after the loop. A thrown exception, for example from reading the file or from DataTable
        /// still being null, ends the import and shows Lang.ExcelError with the exception text.
        /// Rows added before the exception stay in the grid.
        /// </summary>
        public void Import()
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Filter = "Excel文件|*.xls;*.xlsx"
            };
            if (dialog.ShowDialog() == true)
            {
                // Keys are the header texts in the current language and values are the grid column
                // names. A sheet header is therefore matched by its localized text, the same text
                // DownloadTemplate writes.
                Dictionary<string, string> mapping = new Dictionary<string, string>();
                mapping.Add(Language.Get("Lang.WaybillNumber"), "WaybillNumber");
                mapping.Add(Language.Get("Lang.BoxNum"), "BoxNum");
                mapping.Add(Language.Get("Lang.SKU"), "SKU");
                mapping.Add(Language.Get("Lang.Quantity"), "Quantity");
                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(dialog.FileName, mapping);

                    string errMsg = "";

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        DataRow item = dt.Rows[i];

                        DataRow row = DataTable.NewRow();

                        row["IsSelected"] = false;
                        row["WaybillNumber"] = Converter.Convert<string>(item["WaybillNumber"]);

                        // The checks run in a fixed order: waybill, box, quantity, SKU presence,
                        // then SKU existence on the server. The first failure skips the row, so
                        // each rejected row adds exactly one line to errMsg. The server is asked
                        // only about rows that passed the earlier checks.
                        if (item["WaybillNumber"] == DBNull.Value)
                        {
                            errMsg += row["WaybillNumber"] + ":" + Language.Get("Lang.Alert.Required", "Lang.WaybillNumber") + "\r\n";
                            continue;
                        }

                        if (item["BoxNum"] == DBNull.Value)
                        {
                            errMsg += row["BoxNum"] + ":" + Language.Get("Lang.Alert.Required", "Lang.BoxNum") + "\r\n";
                            continue;
                        }

                        if (item["Quantity"] == DBNull.Value)
                        {
                            errMsg += row["Quantity"] + ":" + Language.Get("Lang.Alert.Required", "Lang.Quantity") + "\r\n";
                            continue;
                        }
                        if (item["SKU"] == DBNull.Value)
                        {
                            errMsg += row["SKU"] + ":" + Language.Get("Lang.Alert.Required", "Lang.SKU") + "\r\n";
                            continue;
                        }
                        // For an uncached SKU this costs one request, so a file with many distinct
                        // new SKUs makes one server call for each of them.
                        if (!IsExitSku(item["SKU"].ToString()))
                        {
                            errMsg += row["SKU"] + ":" + Language.Get("Lang.Speech.CheckIn.SkuNoExist") + "\r\n";
                            continue;
                        }
                        // BoxNum, SKU and Quantity are copied only after every check passes.
                        // Leght, Width and Height are not read from the file and stay DBNull.
                        row["BoxNum"] = Converter.Convert<string>(item["BoxNum"]);
                        row["SKU"] = Converter.Convert<string>(item["SKU"]);
                        row["Quantity"] = Converter.Convert<string>(item["Quantity"]);
                        DataTable.Rows.Add(row);
                    }
                    // The TextWindow opens only when at least one row was rejected. By then the
                    // accepted rows are already in the grid.
                    if (!string.IsNullOrEmpty(errMsg))
                    {  
                        var win = new TextWindow()
                        {
                            Text = errMsg
                        };
                        win.ShowDialog();
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        /// <summary>
        /// Blank input returns false without a request, and a SKU already in SkuSetMap returns true
        /// without one. Otherwise the server is asked, and the reply counts only when Status is
        /// "success", Data is non-null and its "sku" entry is non-blank. That reply is cached under
        /// the queried text. A failed or empty reply is not cached, so the same SKU is asked about
        /// again next time.
        /// </summary>
        public bool IsExitSku(string sku)
        {
            if (string.IsNullOrWhiteSpace(sku))
            {
                return false;
            }
            if (!SkuSetMap.ContainsKey(sku))
            {
                var json = JsonConvert.SerializeObject(new {sku = sku });
                Result<Dictionary<string,object>> res = DataRequest.Post<Dictionary<string, object>>("/good/checkSku", json, 300000, true);
                if(res.Status == "success")
                {
                    var dic =  res.Data;
                    if (dic == null)
                    {
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace((dic["sku"] == null ? "" : dic["sku"].ToString())))
                    {
                        return false;
                    }
                    SkuSetMap[sku] =  dic;
                    return true;
                }
             return false;
            }
            else
            {
                return true;
            }
        }
        //下载模板
        public void DownloadTemplate()
        {
            string fileName = Language.Get("Lang.CheckBoxsQuickTemplate");
            // The template is written with the headers that Import reads.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNumber"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.BoxNum"), "BoxNum"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "Quantity"));
            // The order of this list sets the column order of the template. Import's mapping is
            // keyed by header text rather than position.
            ExportUtils.DownloadTemplate(columns, fileName);
        }
        //增加行
        public void AddLine()
        {

            // Appends a row with IsSelected set from the text "False", which the Boolean column
            // converts to false. All other fields stay DBNull.
            DataRow dataRow = DataTable.NewRow();
            dataRow["IsSelected"] = "False";

            DataTable.Rows.Add(dataRow);

            // ToTable on the unfiltered default view copies all rows into a new DataTable.
            // Assigning it raises the DataTable notification so the bound grid reloads. Row
            // references taken before this point belong to the old table.
            DataTable = DataTable.DefaultView.ToTable();
        }
        //删除行
        public void DeleteLine()
        {

            // Selected rows are gathered first and removed in a second loop, because removing from
            // DataTable.Rows while enumerating it throws.
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow row in DataTable.Rows)
            {
                // A true Boolean prints as "True", so only checked rows match. A DBNull IsSelected
                // prints as an empty string, and that row is kept.
                if (row["IsSelected"].ToString().Equals("True"))
                {
                    list.Add(row);
                }
            }

            foreach (DataRow row in list)
            {
                DataTable.Rows.Remove(row);
            }
            // The table is rebuilt as in AddLine, so the grid gets a new table even when nothing
            // was removed.
            DataTable = DataTable.DefaultView.ToTable();
        }
    }
}
