/*
 * Holds a table of customer edit rows that the user fills by pasting clipboard text, importing an
 * Excel sheet, or adding blank rows, then sends each row as a client update request. The view
 * hands over its DataGrid through LoadedCommand, and paste and row deletion read that grid's
 * selection and column order, so Loaded must run before them. Save runs on a background thread. It
 * resolves each client name to an id against a client list cached on first lookup, posts the
 * update, and writes a status and message back into the RunResult columns through the UI
 * dispatcher.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ExcelGridTextColumn = Export.ExcelGridTextColumn;

namespace Primary.ViewModels.CM
{
    using Customer = Primary.Models.Customer;
    /// <summary>
    /// 修改客户批量窗口 
    /// ViewModel
    /// </summary>
    public class CustomerUpdateBatchWindowViewModel : NotificationObject
    {
        #region 命令
        /// <summary>
        /// 粘贴命令
        /// </summary>
        public DelegateCommand KeyDownPasteCommand { get; set; }
        /// <summary>
        /// 删除行命令
        /// </summary>
        public DelegateCommand DeleteRowCommand { get; set; }
        /// <summary>
        /// 加载完成命令
        /// </summary>
        public DelegateCommand<DataGrid> LoadedCommand { get; set; }
        /// <summary>
        /// 保存命令
        /// </summary>
        public DelegateCommand SaveCommand { get; set; }

        /// <summary>
        /// Context menu command; Meun picks the action from the string parameter (AddLine,
        /// DownloadTemplate, Import or Clear), and any other value does nothing.
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }
        #endregion

        #region 回调
        /// <summary>
        /// 回调
        /// </summary>
        private DataGrid _dataGrid;
        #endregion

        #region 变量
        /// <summary>
        /// Backing field for Data; because it is public, assigning it directly skips the change
        /// notification that the Data setter raises.
        /// </summary>
        public DataTable _data;

        /// <summary>
        /// 客户列表
        /// </summary>
        private List<Customer> dt;

        /// <summary>
        /// Grid source table; the constructor fixes its columns, and KeyDownPaste reorders them to
        /// follow the grid's displayed order.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }
        /// <summary>
        /// Save builds a different payload only when this is exactly false; true and null both keep
        /// the first payload, where a null conversion becomes an empty string.
        /// </summary>
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set { _IsChecked = value; RaisePropertyChanged("IsChecked"); }
        }

        private bool? _IsChecked = false;

        #endregion

        /// <summary>
        /// Wires the commands and builds eight string columns: six hold user input and
        /// RunResult/RunResultMsg receive the per-row outcome that Save writes through
        /// SetRunResult.
        /// </summary>
        public CustomerUpdateBatchWindowViewModel()
        {
            MenuCommand = new DelegateCommand<string>(Meun);
            KeyDownPasteCommand = new DelegateCommand(KeyDownPaste);
            SaveCommand = new DelegateCommand(Save);
            DeleteRowCommand = new DelegateCommand(DeleteRow);
            LoadedCommand = new DelegateCommand<DataGrid>(Loaded);
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ClientName", typeof(string));
            dataTable.Columns.Add("HandlePerson", typeof(string));
            dataTable.Columns.Add("CustomerService1", typeof(string));
            dataTable.Columns.Add("SettlementPerson", typeof(string));
            dataTable.Columns.Add("Feature", typeof(string));
            dataTable.Columns.Add("ClientMemo", typeof(string));
            dataTable.Columns.Add("RunResult", typeof(string));
            dataTable.Columns.Add("RunResultMsg", typeof(string));

            Data = dataTable;
        }

        /// <summary>
        /// Ctrl + V 功能
        /// </summary>
        public void KeyDownPaste()
        {
            // Moves each DataColumn whose name equals a grid column's SortMemberPath to that
            // column's DisplayIndex, so a pasted value at display position k lands in table column
            // k; _dataGrid is dereferenced here, so Loaded must have run.
            var columns = _dataGrid.Columns;
            foreach (DataGridColumn column in columns)
            {
                foreach (DataColumn dataColumn in Data.Columns)
                {
                    if (dataColumn.ColumnName == column.SortMemberPath)
                    {
                        dataColumn.SetOrdinal(column.DisplayIndex);
                        break;
                    }
                }
            }

            // Null means an empty clipboard or a read failure, and then nothing changes.
            var arr = GetExcelPaste();
            if (arr != null)
            {
                //插入开始索引
                int index = 0;
                //插入列开始索引
                int columnIndex = 0;
                //获取选中单元格索引
                var cells = _dataGrid.SelectedCells;
                // Paste starts at the first selected cell's row and display column; with nothing
                // selected it starts at row 0, column 0.
                if (cells.Count > 0)
                {
                    var first = cells[0];
                    index = Data.Rows.IndexOf((first.Item as DataRowView).Row);
                    columnIndex = first.Column.DisplayIndex;
                }
                for (int i = 0; i < arr.Count; i++)
                {
                    // Past the last row, one blank row is appended per clipboard line; with 3 rows
                    // and a 4-line paste starting at row 2, row 2 is filled and rows 3, 4 and 5
                    // are added.
                    if (index >= Data.Rows.Count)
                    {
                        Data.Rows.Add(Data.NewRow());
                    }
                    int k = columnIndex;
                    for (int j = 0; j < arr[i].Length; j++)
                    {
                        try
                        {
                            // Values beyond the last column are dropped: starting at column 6 of
                            // 8, a line of four values fills columns 6 and 7 and discards the
                            // other two.
                            if (k >= Data.Columns.Count)
                            {
                                break;
                            }
                            // Trim also removes the carriage return that splitting on newline
                            // alone leaves on the last value of each line.
                            Data.Rows[index][k] = arr[i][j].Trim();
                            k++;
                        }
                        catch (Exception e)
                        {
                            // A failing cell is reported and skipped by still advancing k, so the
                            // rest of the line keeps its column positions.
                            MessageBox.Show(e.ToString());
                            k++;
                        }
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// 获取Excel复制数据
        /// </summary>
        /// <returns></returns>
        public List<string[]> GetExcelPaste()
        {

            try
            {
                // Spreadsheet copies arrive as text with tab-separated columns and
                // newline-separated rows.
                string pasteString = Clipboard.GetText();
                if (string.IsNullOrEmpty(pasteString))
                {
                    return null;
                }

                // Trailing line breaks are removed first so a final newline adds no empty row;
                // "a\tb\r\nc\td\r\n" gives [a, b\r] and [c, d], and KeyDownPaste later trims the
                // stray \r.
                string[] lines = pasteString.TrimEnd('\r', '\n').Split('\n');
                List<string[]> excelArr = new List<string[]>();

                for (int i = 0; i < lines.Length; i++)
                {
                    string[] values = lines[i].Split('\t');
                    excelArr.Add(values);
                }
                return excelArr;
            }
            catch (Exception ex)
            {
                // Any clipboard failure is shown and returned as null, which KeyDownPaste treats
                // as nothing to paste.
                MessageBox.Show(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 加载数据表格回调
        /// </summary>
        /// <param name="dg"></param>
        public void Loaded(DataGrid dg)
        {
            // Must run before KeyDownPaste or DeleteRow, which read this grid.
            _dataGrid = dg;
        }
        /// <summary>
        /// 右键菜单
        /// </summary>
        /// <param name="parameter"></param>
        public void Meun(string parameter)
        {
            // Appends one blank row at the end of the table.
            if (parameter == "AddLine")
            {
                try
                {
                    var dr = Data.NewRow();
                    Data.Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }

            }
            if (parameter == "DownloadTemplate")
            {
                // Headers are localized captions; for a filled template to import, they must match
                // the caption keys in the import rules below.
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>() {
                    new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "ClientName"),
                    new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SettlementPerson"),
                    new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "CustomerService1"),
                    new ExcelGridTextColumn(Language.Get("Lang.CustomerFeature"), "Feature"),
                };
                ExportUtils.DownloadTemplate(columns, Language.Get("Lang.CustomerMixedChangeTemplate"));
            }
            if (parameter == "Import")
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";

                if (openFileDialog.ShowDialog() == true)
                {

                    // Maps localized header text in the sheet to field names, so the sheet's
                    // headers must match the current language's captions; the Memo column lands in
                    // ClientMemo.
                    Dictionary<string, string> rules = new Dictionary<string, string>
                    {
                        {Language.Get("Lang.ClientName"),"ClientName"},
                        {Language.Get("Lang.Settler"),"SettlementPerson"},
                        {Language.Get("Lang.CustomerService1"),"CustomerService1"},
                        {Language.Get("Lang.CustomerFeature"),"Feature"},
                        {Language.Get("Lang.Memo"),"Memo"},

                    };

                    try
                    {
                        var table = ExcelHelper.ExcelToTable(openFileDialog.FileName,
                            rules,
                            ""
                            );
                        // Clearing happens only after the sheet has been read, so a read error
                        // leaves the old rows in place, while a successful import replaces rather
                        // than appends.
                        Data?.Clear();
                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            var newRow = Data.NewRow();
                            // Each cell is copied as its string form, with a null cell becoming
                            // empty; HandlePerson and the result columns stay unset.
                            newRow["ClientName"] = table.Rows[i]["ClientName"] == null ? "" : table.Rows[i]["ClientName"].ToString();
                            newRow["SettlementPerson"] = table.Rows[i]["SettlementPerson"] == null ? "" : table.Rows[i]["SettlementPerson"].ToString();
                            newRow["CustomerService1"] = table.Rows[i]["CustomerService1"] == null ? "" : table.Rows[i]["CustomerService1"].ToString();
                            newRow["Feature"] = table.Rows[i]["Feature"] == null ? "" : table.Rows[i]["Feature"].ToString();
                            newRow["ClientMemo"] = table.Rows[i]["Memo"] == null ? "" : table.Rows[i]["Memo"].ToString();
                            Data.Rows.Add(newRow);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(Language.Get("Lang.ExcelError") + e.Message);
                        return;
                    }



                }

            }
            // Removes every row but keeps the columns.
            if (parameter == "Clear")
            {
                Data.Clear();
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {

            // Captured on the UI thread before the worker starts: values are read from the
            // snapshot copy, so edits made during the run do not change what is sent, and results
            // go to the original row objects at the same index.
            var rows = Data.Rows.Cast<DataRow>().ToArray();
            var copy = Data.Copy();
            var bgWorker = new BackgroundWorker();
            //连接方法
            bgWorker.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                try
                {


                    for (int i = 0; i < rows.Length; i++)
                    {
                        var target = rows[i];
                        var row = copy.Rows[i];
                        var ClientName = Converter.Convert<string>(row["ClientName"]);
                      
                        int? ClientId = SelectIdByName(ClientName);
                        // A name with no matching client marks the row with result 2 and a
                        // not-exist message and skips the request.
                        if (ClientId == null)
                        {
                            SetRunResult(target, "2", Language.Get("Lang.Alert.NotExist", Language.Get("Lang.Enum.Source.CLIENT")));

                            continue;
                            
                        }


                        // Payload holding the client id and the four editable fields; each field
                        // uses an empty string where the conversion gives null.
                        dynamic data = new
                        {
                            ClientId,
                            SettlementPerson = Converter.Convert<string>(row["SettlementPerson"])== null ? "": Converter.Convert<string>(row["SettlementPerson"]),
                            CustomerService1 =Converter.Convert<string>(row["CustomerService1"]) == null ? "":Converter.Convert<string>(row["CustomerService1"]),
                            Feature = Converter.Convert<string>(row["Feature"]) == null ? "": Converter.Convert<string>(row["Feature"]),
                            ClientMemo = Converter.Convert<string>(row["ClientMemo"])==null ? "": Converter.Convert<string>(row["ClientMemo"]),
                        };


                        //设置SettlementPerson, CustomerService1, Feature为null的话 更新会报错
                        if (IsChecked == false)
                        {
                            // Rebuilt only when IsChecked is exactly false: the three fields are
                            // compared against an empty string to choose between null and the
                            // converted value, while ClientMemo keeps the empty-string fallback.
                            data = new
                            {
                                ClientId,
                                SettlementPerson = row["SettlementPerson"] == "" ? null : Converter.Convert<string>(row["SettlementPerson"]),
                                CustomerService1 = row["CustomerService1"] == "" ? null : Converter.Convert<string>(row["CustomerService1"]),
                                Feature = row["Feature"] == "" ? null : Converter.Convert<string>(row["Feature"]),
                                ClientMemo = Converter.Convert<string>(row["ClientMemo"]) == null ? "" : Converter.Convert<string>(row["ClientMemo"]),
                            };
                        }
                        var jsonData = JsonConvert.SerializeObject(data);
                        // One request per row; a "success" status marks the row 1 with a success
                        // text, and any other status marks it 2 with the server's message.
                        var result = DataRequest.Post<int?>("/client/update",jsonData,300000,true);
                        if (result.Status == "success")
                        {
                            SetRunResult(target, "1", Language.Get("Lang.RunSuccess"));
                        }
                        else
                        {
                            SetRunResult(target, "2", result.Message);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the loop, so rows after the failing one keep whatever
                    // result they had before.
                    MessageBox.Show(ex.ToString());
                }
            });
            //完成方法
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
            {

            });
            //开始异步读任务
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Marshals the write onto the UI thread, because Save calls this from the worker while the
        /// rows are bound to the grid; result is "1" for success and "2" for failure.
        /// </summary>
        private void SetRunResult(DataRow row, string result, string msg)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                row["RunResult"] = result;
                row["RunResultMsg"] = msg;
            }));
        }
        /// <summary>
        /// 根据名称查询客户ID
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns>ID</returns>
        public int? SelectIdByName(string name)
        {
            //如果客户列表为空
            if (dt == null)
            {
                //读取动态数据客户列表
                dt = new DynamicDataProvider().Client;
            }
            //通过名称查询客户列表
            var dt1 = dt?.Where(i => i.Name == (name??"") ).ToArray();
            //如果数组小于0
            if (dt1.Length < 0)
            {
                //返回空
                return null;

            }

            //否则通过动态数据获取客户列表，查询名称相同的客户的
            var results = dt.Where(i => i.Name == name).ToArray();
            //如果查询的长度大于0
            if (results.Count() > 0)
            {
                //返回第一个查询结果的ID
                return Converter.Convert<int?>(results[0].Id);
                //否则客户名称不存在于动态数据里）
            }
            {
                // Reached when no client name equals the given name; dt is loaded from
                // DynamicDataProvider on the first call and reused afterwards, so later lookups
                // see that same list, and with duplicate names the first match's Id wins.
                return null;
            }
        }

     

        /// <summary>
        /// 删除行
        /// </summary>
        public void DeleteRow()
        {
            // Distinct rows are gathered first, so a row with several selected cells is removed
            // once and the selection is not enumerated while rows leave it.
            HashSet<DataRow> rows = new HashSet<DataRow>();
            // Before Loaded has supplied a grid, the method does nothing.
            var cells = _dataGrid?.SelectedCells;
            if (cells == null)
            {
                return;
            }

            foreach (var cell in cells)
            {
                var row = (cell.Item as DataRowView).Row;
                if (!rows.Contains(row))
                {
                    rows.Add(row);
                }
            }

            foreach (var row in rows)
            {
                Data.Rows.Remove(row);
            }
        }
    }
}
