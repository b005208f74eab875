/*
 * A WPF view model for a grid of waybill-number and memo rows that are sent, one row per request,
 * to a batch-update endpoint, with the outcome written back into each row. Rows come from blank
 * lines, Excel import or clipboard paste, and can be removed, cleared, exported or matched against
 * a downloadable template. Everything works on the shared Data table bound to the grid, and
 * IsLoading is raised while Run works. LoadedCommand must run first, because DeleteRow and
 * KeyDownPaste read the grid it stores.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Primary.Ext;
using Primary.Models.Settings;
using Export;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.OM
{
    public class SecurityCheckUpdateViewModel: NotificationObject
    {
        /// <summary>
        /// Set only by Loaded. DeleteRow and KeyDownPaste dereference it, so they throw a
        /// NullReferenceException if they run before LoadedCommand has executed.
        /// </summary>
        private DataGrid _dataGrid;
        public DelegateCommand<DataGrid> LoadedCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; set; }
        public DelegateCommand DeleteRowCommand { get; private set; }
        public DelegateCommand RunCommand { get; set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand KeyDownPasteCommand { get; private set; }
        public DelegateCommand<DataGrid> DownloadTemplateCommand { get; private set; }

        private DataTable _data;
        private bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private bool _isChecked = false;
        /// <summary>
        /// Chooses how Run sends blank fields. When true, a converted value of null is sent as an
        /// empty string. When false, a converted empty string is sent as null.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        public SecurityCheckUpdateViewModel()
        {
            LoadedCommand = new DelegateCommand<DataGrid>(Loaded);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteRowCommand = new DelegateCommand(DeleteRow);
            RunCommand = new DelegateCommand(Run);
            KeyDownPasteCommand = new DelegateCommand(KeyDownPaste);
            ClearCommand = new DelegateCommand(Clear);
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand<DataGrid>(DownloadTemplate);
            // The column order here is not fixed for good. KeyDownPaste writes cells by ordinal,
            // so it first moves these columns to match the grid's display order. RunResult and
            // RunResultMsg are filled only by Run.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("IsSelected", typeof(Boolean));
            dataTable.Columns.Add("WaybillNum", typeof(String));
            dataTable.Columns.Add("Memo", typeof(String));
            dataTable.Columns.Add("RunResult", typeof(String));
            dataTable.Columns.Add("RunResultMsg", typeof(String));
            Data = dataTable;
        }

        public void Loaded(DataGrid dg)
        {
            _dataGrid = dg;
        }

        public void AddLine()
        {
            try
            {
                // The new row gets IsSelected = false, and its other columns stay empty until
                // edited, pasted or run.
                DataRow dr = Data.NewRow();
                dr["IsSelected"] = false;
                Data.Rows.Add(dr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public void DeleteRow()
        {
            // Several selected cells in the same row collapse to one entry here, so each row is
            // removed once. The removal happens in a second loop, after the selection has been
            // fully read, rather than while walking it.
            HashSet<DataRow> rowSet = new HashSet<DataRow>();
            IList<DataGridCellInfo> cells = _dataGrid.SelectedCells;
            foreach (DataGridCellInfo info in cells)
            {
                DataRow row = (info.Item as DataRowView).Row;
                if (!rowSet.Contains(row))
                {
                    rowSet.Add(row);
                }
            }
            foreach (DataRow row in rowSet)
            {
                Data.Rows.Remove(row);
            }
        }

        public void Run()
        {
            BackgroundWorker bw = new BackgroundWorker();
            // The work runs on a BackgroundWorker thread, and rows are processed in table order.
            // An exception stops the loop, so later rows keep whatever result they had before.
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    // Set to true here and back to false only in RunWorkerCompleted, which runs
                    // even if DoWork caught an exception.
                    IsLoading = true;
                    ColumnSettingModel columnSetting = SerializeUtils.Deserialize<ColumnSettingModel>();
                    DataTable dt = new DataTable();
                    dt.Columns.Add("waybillNum", Type.GetType("System.String"));
                    dt.Columns.Add("weight", typeof(Decimal));
                    if (Data.Rows.Count > 0)
                    {
                        List<Object> list = new List<Object>();
                        // Each row costs one blocking POST. A table of 50 rows therefore makes 50
                        // sequential requests, not one combined call.
                        foreach (DataRow row in Data.Rows)
                        {
                            String waybillNum = ""; String memo = ""; String runResult = "";
                            if (IsChecked)
                            {
                                waybillNum = Converter.Convert<String>(row["WaybillNum"]) == null ? "" : Converter.Convert<String>(row["WaybillNum"]);
                                memo = Converter.Convert<String>(row["Memo"]) == null ? "" : Converter.Convert<String>(row["Memo"]);
                            }
                            else
                            {
                                waybillNum = Converter.Convert<String>(row["WaybillNum"]) == "" ? null : Converter.Convert<String>(row["WaybillNum"]);
                                memo = Converter.Convert<String>(row["Memo"]) == "" ? null : Converter.Convert<String>(row["Memo"]);
                            }

                            var body = new
                            {
                                waybillNum = waybillNum,
                                memo = memo
                            };
                            // The list is emptied and refilled with this row's object alone, so
                            // each request body is a JSON array with one element. For example,
                            // with IsChecked false, WaybillNum "A1" and an empty Memo, the body
                            // becomes [{"waybillNum":"A1","memo":null}].
                            list.Clear();
                            list.Add(body);

                            String bodyStr = JsonConvert.SerializeObject(list);
                            Result<String> result = DataRequest.Post<String>("/orderCheck/update/batch", bodyStr, 300000, true);
                            // Only the exact status "success" counts as success. RunResult becomes
                            // "1" on success and "2" otherwise, and RunResultMsg carries the
                            // localized text for the user.
                            if (result.Status == "success")
                            {
                                row["RunResult"] = "1";
                                row["RunResultMsg"] = Language.Get("Lang.RunSuccess");
                            }
                            else
                            {
                                row["RunResult"] = "2";
                                // A missing waybill number gets the localized required-field
                                // message instead of the server's message. This check covers both
                                // the null and the empty-string forms that IsChecked can produce.
                                if (String.IsNullOrEmpty(body.waybillNum))
                                {
                                    row["RunResultMsg"] = Language.Get("Lang.Alert.Required", "Lang.WaybillNumber");
                                }
                                else
                                {
                                    row["RunResultMsg"] = result.Message;
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A single failure ends the whole run after the message has been shown.
                    MessageBox.Show(ex.Message);
                }

            };

            bw.RunWorkerCompleted += (sender, e) =>
            {
                // Always resets the flag, whether DoWork finished normally or stopped early.
                IsLoading = false;
            };
            bw.RunWorkerAsync();
        }

        public void Clear()
        {
            // Removes all rows but keeps the column definitions, so the grid stays usable.
            Data.Clear();
        }

        public void Export()
        {
            // Only the waybill and memo columns go to the workbook, under localized headers.
            // IsSelected and the run results are left out.
            List<ExcelGridTextColumn> gridCols = new List<ExcelGridTextColumn>()
            {
                new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNum"),
                new ExcelGridTextColumn(Language.Get("Lang.Memo"), "Memo")
            };
            ExportUtils.ToExcel(Data, gridCols, Language.Get("Lang.ModifyMultipleBatch"));
        }

        public void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                Dictionary<String, String> headers = new Dictionary<String, String>();
                headers.Add(Language.Get("Lang.WaybillNumber"), "WaybillNum");
                headers.Add(Language.Get("Lang.Memo"), "Memo");
                try
                {
                    // The map links localized header text to table column names, so a workbook
                    // saved by Export or filled from the template reads back into the same
                    // columns.
                    DataTable dataTable = ExcelHelper.ExcelToTable(openFileDialog.FileName, headers, "");
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DataRow row = Data.NewRow();
                        // Imported rows are appended after the existing ones, with IsSelected
                        // false. Rows added before an exception stay in the table.
                        row["WaybillNum"] = dataTable.Rows[i]["WaybillNum"] == null ? "" : dataTable.Rows[i]["WaybillNum"].ToString();
                        row["Memo"] = dataTable.Rows[i]["Memo"] == null ? "" : dataTable.Rows[i]["Memo"].ToString();
                        row["IsSelected"] = false;
                        Data.Rows.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        public void DownloadTemplate(DataGrid grid)
        {
            string id = (string)grid.GetValue(ColumnManager.IdProperty);
            ColumnSettingModel columnSetting = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            // The template's columns come from the saved column settings stored under the grid's
            // ColumnManager id. If there are no settings, no id, or no entry for that id, the
            // template has no columns at all.
            if (columnSetting != null && id != null && columnSetting.Setting.ContainsKey(id))
            {
                columns = columnSetting.Setting[id];
            }
            List<ExcelGridTextColumn> gridCols = new List<ExcelGridTextColumn>();
            foreach (Column column in columns)
            {
                gridCols.Add(new ExcelGridTextColumn(column.Header, column.Path));
            }
            ExportUtils.DownloadTemplate(gridCols, Language.Get("Lang.CheckMixedChangeTemplate"));
        }

        public void KeyDownPaste()
        {
            ObservableCollection<DataGridColumn> columns = _dataGrid.Columns;
            // Each table column whose name matches a grid column's SortMemberPath moves to that
            // column's DisplayIndex. This way the ordinal used below points at the column the user
            // sees in that position.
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
            List<string[]> res = GetExcelPaste();
            if (res != null)
            {
                // Pasting starts at the first selected cell. With no selection, it starts at row
                // 0, column 0.
                int rowIndex = 0;
                int columnIndex = 0;
                IList<DataGridCellInfo> cells = _dataGrid.SelectedCells;
                if (cells.Count > 0)
                {
                    DataGridCellInfo info = cells[0];
                    rowIndex = Data.Rows.IndexOf((info.Item as DataRowView).Row);
                    columnIndex = info.Column.DisplayIndex;
                }
                // Each clipboard line fills one row, and a new row is appended when the target
                // runs past the end. For example, with three rows and a start at row 2, column 1,
                // pasting "A\tB\r\nC\tD" writes A and B into row 2 and then adds row 3 for C and
                // D.
                for (int k = 0; k < res.Count; k++)
                {
                    if (rowIndex >= Data.Rows.Count)
                    {
                        Data.Rows.Add(Data.NewRow());
                    }
                    int index = columnIndex;
                    for (int j = 0; j < res[k].Length; j++)
                    {
                        try
                        {
                            // Values past the last column are dropped for that line.
                            if (index >= Data.Columns.Count)
                            {
                                break;
                            }
                            // Trim removes the '\r' that remains on each line's last cell after
                            // splitting on '\n'. If an assignment throws, for example because text
                            // cannot go into the Boolean IsSelected column, index is not advanced.
                            // The next value is then tried in the same column.
                            Data.Rows[rowIndex][index] = res[k][j].Trim();
                            index++;
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.ToString());
                        }
                    }
                    rowIndex++;
                }
            }
        }

        public List<string[]> GetExcelPaste()
        {
            try
            {
                // Reads the clipboard as plain text, which for cells copied from Excel is tab- and
                // newline-separated.
                String text = Clipboard.GetText();

                if (String.IsNullOrEmpty(text))
                {
                    // A null result makes KeyDownPaste skip the paste entirely. The same happens
                    // when reading the clipboard throws.
                    return null; ;
                }
                // Trailing line breaks are trimmed first so the trailing newline that Excel appends does
                // not produce an extra empty row. For example, "A\tB\r\nC\tD\r\n" becomes two rows
                // of two cells.
                String[] rowArray = text.TrimEnd('\r', '\n').Split('\n');
                List<string[]> resultArray = new List<string[]>();
                for (int i = 0; i < rowArray.Length; i++)
                {
                    // Cells are split on tabs only, so the rows can have different lengths. Any
                    // '\r' stays in the last cell until the caller trims it.
                    String[] colArray = rowArray[i].Split('\t');
                    resultArray.Add(colArray);
                }
                return resultArray;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }
    }
}
