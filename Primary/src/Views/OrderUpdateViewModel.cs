/*
 * Backs a batch order-update window: a DataTable of waybill numbers with editable memo, receiver
 * and status fields is filled by hand, by clipboard paste, from an Excel file or from ParaRows.
 * Run posts each row as JSON to a server edit endpoint on a background worker and writes the
 * outcome back into that row. The grid control reaches the view model only through LoadedCommand,
 * and the paste, delete-row and export commands use that stored reference, so they rely on Loaded
 * having run first. IsChecked switches the request between two update types, and Import,
 * DownloadTemplate and the Run field filter share one set of localized header-to-column pairs.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.Views
{
    public class OrderUpdateViewModel : NotificationObject
    {
        /// <summary>
        /// Format value handed unchanged to ExportUtils.ToExcel when exporting.
        /// </summary>
        private string _selectionFormat;

        /// <summary>
        /// Rows supplied by the opener; Loaded copies only their WAYBILL_NUM values into Data, so
        /// this must be set before the grid raises LoadedCommand.
        /// </summary>
        private DataRowCollection _paraRows;

        private bool _isLoading = false;

        /// <summary>
        /// When true, Run sends updateType 1 for every row; when false it sends 0.
        /// </summary>
        private bool _isChecked;
        public DelegateCommand AddCommand { get; set; }
        public DelegateCommand RunCommand { get; set; }
        public DelegateCommand<System.Windows.Window> CancelCommand { get; set; }
        public DelegateCommand<System.Windows.Controls.DataGrid> LoadedCommand
        {
            get;
            private set;
        }
        public DelegateCommand KeyDownPasteCommand { get; private set; }
        public DelegateCommand DeleteRowCommand { get; private set; }

        public DelegateCommand SettingCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }

        /// <summary>
        /// Set only by Loaded; DeleteRow, KeyDownPaste and Export dereference it without a null
        /// check.
        /// </summary>
        private DataGrid _dataGrid;

        /// <summary>
        /// Table bound to the grid; all commands read and change it in place.
        /// </summary>
        private DataTable _data;


        public string SelectionFormat
        {
            get
            {
                return _selectionFormat;
            }
            set
            {
                _selectionFormat = value;
                this.RaisePropertyChanged("SelectionFormat");
            }
        }

        public DataRowCollection ParaRows
        {
            get
            {
                return _paraRows;
            }
            set
            {
                _paraRows = value;
                this.RaisePropertyChanged("ParaRows");
            }
        }


        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public DataTable Data { get { return _data; } set { _data = value; RaisePropertyChanged("Data"); } }

        /// <summary>
        /// Wires every command to its handler and builds the table with a fixed schema: a bool
        /// IsSelected column, eighteen editable text columns, the two RunResult columns that Run
        /// fills per row, and STATUS, which holds a status name translated to a number by
        /// GetStatus.
        /// </summary>
        public OrderUpdateViewModel()
        {
            this.AddCommand = new DelegateCommand(this.Add);
            this.RunCommand = new DelegateCommand(this.Run);
            this.DeleteRowCommand = new DelegateCommand(this.DeleteRow);
            this.CancelCommand = new DelegateCommand<System.Windows.Window>(this.Cancel);
            this.LoadedCommand = new DelegateCommand<System.Windows.Controls.DataGrid>(this.Loaded);
            this.KeyDownPasteCommand = new DelegateCommand(this.KeyDownPaste);
            this.ClearCommand = new DelegateCommand(this.Clear);
            this.ExportCommand = new DelegateCommand(this.Export);
            this.ImportCommand = new DelegateCommand(this.Import);
            this.DownloadTemplateCommand = new DelegateCommand(this.DownloadTemplate);

            DataTable dt = new DataTable();
            dt.Columns.Add("IsSelected", typeof(bool));
            dt.Columns.Add("WAYBILL_NUM", typeof(string));
            dt.Columns.Add("MEMO1", typeof(string));
            dt.Columns.Add("MEMO2", typeof(string));
            dt.Columns.Add("MEMO3", typeof(string));
            dt.Columns.Add("MEMO4", typeof(string));
            dt.Columns.Add("MEMO5", typeof(string));
            dt.Columns.Add("MEMO", typeof(string));
            dt.Columns.Add("OPER_MEMO", typeof(string));
            dt.Columns.Add("RECEIVER_NAME", typeof(string));
            dt.Columns.Add("RECEIVER_ADDR", typeof(string));
            dt.Columns.Add("RECEIVER_CITY", typeof(string));
            dt.Columns.Add("RECEIVER_POSTCODE", typeof(string));
            dt.Columns.Add("RECEIVER_PROVINCE", typeof(string));
            dt.Columns.Add("RECEIVER_COUNTRY", typeof(string));
            dt.Columns.Add("RECEIVER_PHONE", typeof(string));
            dt.Columns.Add("RECEIVER_SMS", typeof(string));
            dt.Columns.Add("RECEIVER_IDNUMBER", typeof(string));
            dt.Columns.Add("RECEIVER_TAXNUMBER", typeof(string));
            dt.Columns.Add("RunResult", typeof(string));
            dt.Columns.Add("RunResulCWMg", typeof(string));
            dt.Columns.Add("STATUS", typeof(string));
            // Assigned through the property so a bound grid is notified of the new table.
            Data = dt;
        }

        /// <summary>
        /// Appends a blank row with IsSelected set to false; every other column starts as DBNull
        /// until the user edits it.
        /// </summary>
        public void Add()
        {
            try
            {
                System.Data.DataRow dr = Data.NewRow();
                dr["IsSelected"] = false;
                Data.Rows.Add(dr);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends every row in Data, whatever its IsSelected value, as a separate POST, one after
        /// another on a BackgroundWorker thread. IsLoading is raised at the start of the work and
        /// cleared in RunWorkerCompleted, which runs even when the work lambda returns early or
        /// catches an exception.
        /// </summary>
        public void Run()
        {
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += (object sender, System.ComponentModel.DoWorkEventArgs e) =>
            {
                try
                {
                    IsLoading = true;
                    // The saved grid column settings must contain a non-empty list under
                    // "OrderUpdateWindowDataGrid"; if the key is missing or the list is empty,
                    // nothing is sent and no row result changes.
                    ColumnSettingModel model = SerializeUtils.Deserialize<ColumnSettingModel>();
                    if (model.Setting.ContainsKey("OrderUpdateWindowDataGrid"))
                    {
                        List<Column> SetList = model.Setting["OrderUpdateWindowDataGrid"];

                        if (SetList == null || SetList.Count == 0) { return; }
                        string st = "";
                        // Stays 0 unless IsChecked is set, then becomes 1 for every row; it is
                        // nullable because updateBatch.updateType is assigned from it.
                        int? UpdateType = 0;
                        foreach (DataRow drs in Data.Rows)
                        {
                            if (IsChecked)
                            {
                                UpdateType = 1;
                            }
                            UpdateBatch updateBatch = new UpdateBatch();

                            // Type 0 request: a cell that compares equal to "" is sent as null;
                            // any other value goes through Converter.Convert as text.
                            updateBatch.waybillNum = drs["WAYBILL_NUM"] == "" ? null : Converter.Convert<string>(drs["WAYBILL_NUM"]);
                            updateBatch.memo1 = drs["MEMO1"] == "" ? null : Converter.Convert<string>(drs["MEMO1"]);
                            updateBatch.memo2 = drs["MEMO2"] == "" ? null : Converter.Convert<string>(drs["MEMO2"]);
                            updateBatch.memo3 = drs["MEMO3"] == "" ? null : Converter.Convert<string>(drs["MEMO3"]);
                            updateBatch.memo4 = drs["MEMO4"] == "" ? null : Converter.Convert<string>(drs["MEMO4"]);
                            updateBatch.memo5 = drs["MEMO5"] == "" ? null : Converter.Convert<string>(drs["MEMO5"]);
                            updateBatch.memo = drs["MEMO"] == "" ? null : Converter.Convert<string>(drs["MEMO"]);
                            updateBatch.operMemo = drs["OPER_MEMO"] == "" ? null : Converter.Convert<string>(drs["OPER_MEMO"]);
                            updateBatch.receiverName = drs["RECEIVER_NAME"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_NAME"]);
                            updateBatch.receiverAddr = drs["RECEIVER_ADDR"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_ADDR"]);
                            updateBatch.receiverCity = drs["RECEIVER_CITY"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_CITY"]);
                            updateBatch.receiverPostcode = drs["RECEIVER_POSTCODE"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_POSTCODE"]);
                            updateBatch.receiverProvince = drs["RECEIVER_PROVINCE"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_PROVINCE"]);
                            updateBatch.receiverCountry = drs["RECEIVER_COUNTRY"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_COUNTRY"]);
                            updateBatch.receiverPhone = drs["RECEIVER_PHONE"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_PHONE"]);
                            updateBatch.receiverSms = drs["RECEIVER_SMS"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_SMS"]);
                            updateBatch.receiverIdnumber = drs["RECEIVER_IDNUMBER"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_IDNUMBER"]);
                            updateBatch.receiverTaxnumber = drs["RECEIVER_TAXNUMBER"] == "" ? null : Converter.Convert<string>(drs["RECEIVER_TAXNUMBER"]);
                            updateBatch.updateType = UpdateType;
                            // STATUS is sent as the numeric value GetStatus finds for its name, or
                            // null when the name matches nothing.
                            updateBatch.status = drs["STATUS"] == "" ? null : GetStatus(Converter.Convert<string>(drs["STATUS"]));

                            // Type 1 request: the same fields are rebuilt, but a cell comparing
                            // equal to "" is now sent as "" instead of null, and the header filter
                            // below then nulls the fields whose columns are not in the saved
                            // column settings.
                            if (updateBatch.updateType == 1)
                            {
                                updateBatch.memo1 = drs["MEMO1"] == "" ? "" : Converter.Convert<string>(drs["MEMO1"]);
                                updateBatch.memo2 = drs["MEMO2"] == "" ? "" : Converter.Convert<string>(drs["MEMO2"]);
                                updateBatch.memo3 = drs["MEMO3"] == "" ? "" : Converter.Convert<string>(drs["MEMO3"]);
                                updateBatch.memo4 = drs["MEMO4"] == "" ? "" : Converter.Convert<string>(drs["MEMO4"]);
                                updateBatch.memo5 = drs["MEMO5"] == "" ? "" : Converter.Convert<string>(drs["MEMO5"]);
                                updateBatch.memo = drs["MEMO"] == "" ? "" : Converter.Convert<string>(drs["MEMO"]);
                                updateBatch.operMemo = drs["OPER_MEMO"] == "" ? "" : Converter.Convert<string>(drs["OPER_MEMO"]);
                                updateBatch.receiverName = drs["RECEIVER_NAME"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_NAME"]);
                                updateBatch.receiverAddr = drs["RECEIVER_ADDR"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_ADDR"]);
                                updateBatch.receiverCity = drs["RECEIVER_CITY"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_CITY"]);
                                updateBatch.receiverPostcode = drs["RECEIVER_POSTCODE"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_POSTCODE"]);
                                updateBatch.receiverProvince = drs["RECEIVER_PROVINCE"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_PROVINCE"]);
                                updateBatch.receiverCountry = drs["RECEIVER_COUNTRY"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_COUNTRY"]);
                                updateBatch.receiverPhone = drs["RECEIVER_PHONE"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_PHONE"]);
                                updateBatch.receiverSms = drs["RECEIVER_SMS"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_SMS"]);
                                updateBatch.receiverIdnumber = drs["RECEIVER_IDNUMBER"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_IDNUMBER"]);
                                updateBatch.receiverTaxnumber = drs["RECEIVER_TAXNUMBER"] == "" ? "" : Converter.Convert<string>(drs["RECEIVER_TAXNUMBER"]);
                                updateBatch.status = drs["STATUS"] == "" ? null : GetStatus(Converter.Convert<string>(drs["STATUS"]));
                                // Localized headers of the nineteen request fields, in the same
                                // wording the grid settings store in Column.Header.
                                List<string> exList = new List<string>() { Language.Get("Lang.WaybillNumber"), Language.Get("Lang.Memo1"),
                                Language.Get("Lang.Memo2"),Language.Get("Lang.Memo3"),Language.Get("Lang.Memo4"),Language.Get("Lang.Memo5"),Language.Get("Lang.Memo"),
                                Language.Get("Lang.OPER_MEMO"),Language.Get("Lang.ReceivePName"),Language.Get("Lang.ReceiveAddress"),Language.Get("Lang.ReceiveCity"),
                                Language.Get("Lang.ReceivePostCode"),Language.Get("Lang.ReceiveProvince"),Language.Get("Lang.ReceiveCountry"),Language.Get("Lang.RECEIVER_PHONE"),
                                Language.Get("Lang.RECEIVER_SMS"),Language.Get("Lang.RECEIVER_IDNUMBER"),Language.Get("Lang.ReceiverTaxNumber"),Language.Get("Lang.State")
                            }.ToArray();
                                List<string> removeEx = new List<string>();
                                foreach (string ex in exList)
                                {
                                    if (!removeEx.Contains(ex))
                                        removeEx.Add(ex);
                                }
                                // Toggle step: a setting header already in the list is removed,
                                // and one not in it is added. With settings for Memo1 and
                                // ReceiveCity plus a "Custom" header, the result is the other
                                // seventeen names plus "Custom", so only memo1 and receiverCity
                                // keep their values. A header listed twice in the settings toggles
                                // back in and its field is nulled again.
                                foreach (var s in SetList)
                                {

                                    if (!removeEx.Contains(s.Header.ToString()))
                                        removeEx.Add(s.Header.ToString());
                                    else
                                        removeEx.Remove(s.Header.ToString());
                                }
                                // Any field whose localized header survived the toggle is set to
                                // null. The waybill number has no branch here, and names that are
                                // not field headers, such as "Custom", match nothing, so both pass
                                // through unchanged.
                                foreach(var w in removeEx.ToArray())
                                {
                                    if (w.ToString() == Language.Get("Lang.Memo1"))
                                        updateBatch.memo1 = null;
                                    if (w.ToString() == Language.Get("Lang.Memo2"))
                                        updateBatch.memo2 = null;
                                    if (w.ToString() == Language.Get("Lang.Memo3"))
                                        updateBatch.memo3 = null;
                                    if (w.ToString() == Language.Get("Lang.Memo4"))
                                        updateBatch.memo4 = null;
                                    if (w.ToString() == Language.Get("Lang.Memo5"))
                                        updateBatch.memo5 = null;
                                    if (w.ToString() == Language.Get("Lang.Memo"))
                                        updateBatch.memo = null;
                                    if (w.ToString() == Language.Get("Lang.OPER_MEMO"))
                                        updateBatch.operMemo = null;
                                    if (w.ToString() == Language.Get("Lang.ReceivePName"))
                                        updateBatch.receiverName = null;
                                    if (w.ToString() == Language.Get("Lang.ReceiveAddress"))
                                        updateBatch.receiverAddr = null;
                                    if (w.ToString() == Language.Get("Lang.ReceiveCity"))
                                        updateBatch.receiverCity = null;
                                    if (w.ToString() == Language.Get("Lang.ReceivePostCode"))
                                        updateBatch.receiverPostcode = null;
                                    if (w.ToString() == Language.Get("Lang.ReceiveProvince"))
                                        updateBatch.receiverProvince = null;
                                    if (w.ToString() == Language.Get("Lang.ReceiveCountry"))
                                        updateBatch.receiverCountry= null;
                                    if (w.ToString() == Language.Get("Lang.RECEIVER_PHONE"))
                                        updateBatch.receiverPhone = null;
                                    if (w.ToString() == Language.Get("Lang.RECEIVER_SMS"))
                                        updateBatch.receiverSms = null;
                                    if (w.ToString() == Language.Get("Lang.RECEIVER_IDNUMBER"))
                                       updateBatch.receiverIdnumber= null;
                                    if (w.ToString() == Language.Get("Lang.ReceiverTaxNumber"))
                                        updateBatch.receiverTaxnumber = null;
                                    if (w.ToString() == Language.Get("Lang.State"))
                                       updateBatch.status = null;
                                }
                            }
                            // The whole UpdateBatch is serialized with JsonConvert defaults, so
                            // every field, null or not, goes into the body.
                            string jsonPara = JsonConvert.SerializeObject(updateBatch);
                            // Posts to the edit endpoint with the 300000 argument and the final
                            // true flag passed straight to DataRequest.Post; each row waits for
                            // its reply before the next row is built.
                            var result = DataRequest.Post<string>("/wlms/sendout/edit", jsonPara,300000, true);
                            // Only the exact status text "success" counts as success; the row then
                            // gets RunResult "1" and the localized success text.
                            if (result.Status == "success")
                            {
                                drs["RunResult"] = "1";
                                drs["RunResulCWMg"] = Language.Get("Lang.RunSuccess");
                            }
                            else
                            {
                                // Any other status sets RunResult to "2", and the reply message is
                                // passed through EH.Parse before being shown in RunResulCWMg.
                                drs["RunResult"] = "2";
                                drs["RunResulCWMg"] = EH.Parse(result.Message);
                            }
                        }
                        // st starts empty and nothing in the loop assigns it, so this message box
                        // is reached only if st is given a value.
                        if (!string.IsNullOrEmpty(st))
                        {
                            MessageBox.Show(Language.Get("Lang.RunFailed") + st);
                        }
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            };
            // Runs after DoWork finishes or throws, so the loading state is always cleared.
            bg.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                IsLoading = false;
            };
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Turns a status display name into its number by taking the first entry of
        /// EnumProvider().OutboundStatus whose Name equals the text exactly. A null or unmatched
        /// name returns null, and null is then sent as the request status.
        /// </summary>
        private int? GetStatus(string status)
        {
            if (status != null)
            {
                return new EnumProvider().OutboundStatus.Where(i => i.Name == status).ToArray().FirstOrDefault()?.Value;
            }
            return null;
        }

        /// <summary>
        /// Bound to the grid's load event: stores the grid for later commands, then appends one row
        /// per ParaRows entry with only WAYBILL_NUM filled; other columns, including IsSelected,
        /// stay DBNull. Calling it again appends the same waybills again.
        /// </summary>
        public void Loaded(DataGrid dg)
        {
            _dataGrid = dg;
            if (ParaRows != null)
            {
                foreach (DataRow dr in ParaRows)
                {
                    DataRow drs = Data.NewRow();
                    drs["WAYBILL_NUM"] = dr["WAYBILL_NUM"];
                    Data.Rows.Add(drs);
                }
            }
        }

        /// <summary>
        /// Closes the window passed as the command parameter; rows and results are not kept.
        /// </summary>
        public void Cancel(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// Deletes every row that has at least one selected cell. A HashSet collects each row once
        /// even when several of its cells are selected, and removal waits until the loop ends
        /// because removing bound rows changes the grid's selection.
        /// </summary>
        public void DeleteRow()
        {
            HashSet<DataRow> removeRows = new HashSet<DataRow>();
            foreach (DataGridCellInfo cellInfo in _dataGrid.SelectedCells)
            {
                DataRow dr = (cellInfo.Item as System.Data.DataRowView).Row;
                if (!removeRows.Contains(dr))
                {
                    removeRows.Add(dr);
                }
            }
            foreach (DataRow row in removeRows)
            {
                Data.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Pastes tab-separated clipboard text into Data starting at the first selected cell, or at
        /// row 0 and column 0 when nothing is selected.
        /// </summary>
        public void KeyDownPaste()
        {
            // Moves each table column to the display position of the grid column with the same
            // SortMemberPath, so the table's column index matches what the user sees. The paste
            // loop below relies on this, since it uses DisplayIndex as a table column index. The
            // new order stays in Data after the paste.
            foreach (DataGridColumn dGColumn in _dataGrid.Columns)
            {
                foreach (DataColumn dataColumn in Data.Columns)
                {
                    if (dataColumn.ColumnName == dGColumn.SortMemberPath)
                    {
                        dataColumn.SetOrdinal(dGColumn.DisplayIndex);
                        break;
                    }
                }
            }
            var strExcel = GetExcelPaste();
            if (strExcel != null)
            {
                int RowIndex = 0, colIndex = 0;

                var rows = _dataGrid.SelectedCells;
                if (rows.Count > 0)
                {

                    //获取第一个被选中的单元格的行号和列号
                    var cellInfo = rows[0];

                    RowIndex = Data.Rows.IndexOf((cellInfo.Item as System.Data.DataRowView).Row);
                    colIndex = cellInfo.Column.DisplayIndex;
                }
                //循环把数据插入到DataTable中
                for (int row = 0; row < strExcel.Count; row++)
                {
                    // One empty row is appended for each clipboard line that runs past the last
                    // row.
                    if (RowIndex >= Data.Rows.Count)
                    {
                        Data.Rows.Add(Data.NewRow());
                    }
                    int columnindex = colIndex;
                    for (int i = 0; i < strExcel[row].Length; i++)
                    {
                        try
                        {
                            // Fields past the last table column are dropped for that line.
                            if (columnindex >= Data.Columns.Count)
                            {
                                break;
                            }
                            // Trim also strips the '\r' left at the end of each line when the
                            // clipboard uses CRLF line endings, since GetExcelPaste splits only on
                            // '\n'.
                            Data.Rows[RowIndex][columnindex] = strExcel[row][i].Trim();
                            columnindex = columnindex + 1;
                        }
                        catch (Exception exp)
                        {
                            // A value the column cannot take, such as text in the bool IsSelected
                            // column, leaves that cell unchanged and the next field still moves
                            // one column right.
                            columnindex = columnindex + 1;
                        }
                    }
                    RowIndex++;
                }

            }
        }

        /// <summary>
        /// Removes all rows but keeps the columns, including any order set by KeyDownPaste.
        /// </summary>
        public void Clear()
        {
            Data.Clear();
        }

        /// <summary>
        /// Exports the whole table behind the grid, not only the selected rows, using each text
        /// column's header and binding path, so the file follows the grid's columns rather than the
        /// table's.
        /// </summary>
        public void Export()
        {
            try
            {
                var dg = _dataGrid;

                var ss = dg.SelectedItems;

                var dataTable = (dg.ItemsSource as DataView).Table;

                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                // Only DataGridTextColumn columns are exported; any other column type is skipped.
                foreach (var col in dg.Columns)
                {
                    if (col is DataGridTextColumn)
                    {
                        var textCol = col as DataGridTextColumn;
                        var header = col.Header.ToString();

                        var bindPath = "";
                        if (textCol != null)
                        {
                            var binding = textCol.Binding as Binding;
                            bindPath = binding.Path.Path.ToString();
                        }
                        columns.Add(new ExcelGridTextColumn(header, bindPath));
                    }
                }

                ExportUtils.ToExcel(dataTable, columns, Language.Get("Lang.ExportData"), SelectionFormat);
            }
            catch (Exception exx)
            {
                Console.WriteLine(exx);
            }
        }

        /// <summary>
        /// Appends rows from an .xls or .xlsx file; existing rows are kept. ShowDialog returns
        /// false on cancel, and nothing is read.
        /// </summary>
        public void Import()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Excel文件|*.xls;*.xlsx";
            if ((bool)dialog.ShowDialog())
            {
                // Maps each localized sheet header to a table column, with the same eighteen pairs
                // DownloadTemplate writes, so a filled-in template reads back. STATUS and
                // IsSelected are not imported and stay DBNull in the new rows.
                Dictionary<string, string> mapping = new Dictionary<string, string>();
                mapping.Add(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM");
                mapping.Add(Language.Get("Lang.Memo1"), "MEMO1");
                mapping.Add(Language.Get("Lang.Memo2"), "MEMO2");
                mapping.Add(Language.Get("Lang.Memo3"), "MEMO3");
                mapping.Add(Language.Get("Lang.Memo4"), "MEMO4");
                mapping.Add(Language.Get("Lang.Memo5"), "MEMO5");
                mapping.Add(Language.Get("Lang.Memo"), "MEMO");
                mapping.Add(Language.Get("Lang.OPER_MEMO"), "OPER_MEMO");
                mapping.Add(Language.Get("Lang.ReceivePName"), "RECEIVER_NAME");
                mapping.Add(Language.Get("Lang.ReceiveAddress"), "RECEIVER_ADDR");
                mapping.Add(Language.Get("Lang.ReceiveCity"), "RECEIVER_CITY");
                mapping.Add(Language.Get("Lang.ReceivePostCode"), "RECEIVER_POSTCODE");
                mapping.Add(Language.Get("Lang.ReceiveProvince"), "RECEIVER_PROVINCE");
                mapping.Add(Language.Get("Lang.ReceiveCountry"), "RECEIVER_COUNTRY");
                mapping.Add(Language.Get("Lang.RECEIVER_PHONE"), "RECEIVER_PHONE");
                mapping.Add(Language.Get("Lang.RECEIVER_SMS"), "RECEIVER_SMS");
                mapping.Add(Language.Get("Lang.RECEIVER_IDNUMBER"), "RECEIVER_IDNUMBER");
                mapping.Add(Language.Get("Lang.ReceiverTaxNumber"), "RECEIVER_TAXNUMBER");
                try
                {
                    // ExcelHelper.ExcelToTable is expected to return a table with the mapped
                    // column names; an error from it or from a missing column is shown with the
                    // localized Excel error prefix.
                    DataTable dt = ExcelHelper.ExcelToTable(dialog.FileName, mapping);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        System.Data.DataRow drs = Data.NewRow();
                        // Each mapped cell is stored as text through ToString.
                        drs["WAYBILL_NUM"] = dt.Rows[i]["WAYBILL_NUM"] == null ? "" : dt.Rows[i]["WAYBILL_NUM"].ToString();
                        drs["MEMO1"] = dt.Rows[i]["MEMO1"] == null ? "" : dt.Rows[i]["MEMO1"].ToString();
                        drs["MEMO2"] = dt.Rows[i]["MEMO2"] == null ? "" : dt.Rows[i]["MEMO2"].ToString();
                        drs["MEMO3"] = dt.Rows[i]["MEMO3"] == null ? "" : dt.Rows[i]["MEMO3"].ToString();
                        drs["MEMO4"] = dt.Rows[i]["MEMO4"] == null ? "" : dt.Rows[i]["MEMO4"].ToString();
                        drs["MEMO5"] = dt.Rows[i]["MEMO5"] == null ? "" : dt.Rows[i]["MEMO5"].ToString();
                        drs["MEMO"] = dt.Rows[i]["MEMO"] == null ? "" : dt.Rows[i]["MEMO"].ToString();
                        drs["OPER_MEMO"] = dt.Rows[i]["OPER_MEMO"] == null ? "" : dt.Rows[i]["OPER_MEMO"].ToString();
                        drs["RECEIVER_NAME"] = dt.Rows[i]["RECEIVER_NAME"] == null ? "" : dt.Rows[i]["RECEIVER_NAME"].ToString();
                        drs["RECEIVER_ADDR"] = dt.Rows[i]["RECEIVER_ADDR"] == null ? "" : dt.Rows[i]["RECEIVER_ADDR"].ToString();
                        drs["RECEIVER_CITY"] = dt.Rows[i]["RECEIVER_CITY"] == null ? "" : dt.Rows[i]["RECEIVER_CITY"].ToString();
                        drs["RECEIVER_POSTCODE"] = dt.Rows[i]["RECEIVER_POSTCODE"] == null ? "" : dt.Rows[i]["RECEIVER_POSTCODE"].ToString();
                        drs["RECEIVER_PROVINCE"] = dt.Rows[i]["RECEIVER_PROVINCE"] == null ? "" : dt.Rows[i]["RECEIVER_PROVINCE"].ToString();
                        drs["RECEIVER_COUNTRY"] = dt.Rows[i]["RECEIVER_COUNTRY"] == null ? "" : dt.Rows[i]["RECEIVER_COUNTRY"].ToString();
                        drs["RECEIVER_PHONE"] = dt.Rows[i]["RECEIVER_PHONE"] == null ? "" : dt.Rows[i]["RECEIVER_PHONE"].ToString();
                        drs["RECEIVER_SMS"] = dt.Rows[i]["RECEIVER_SMS"] == null ? "" : dt.Rows[i]["RECEIVER_SMS"].ToString();
                        drs["RECEIVER_IDNUMBER"] = dt.Rows[i]["RECEIVER_IDNUMBER"] == null ? "" : dt.Rows[i]["RECEIVER_IDNUMBER"].ToString();
                        drs["RECEIVER_TAXNUMBER"] = dt.Rows[i]["RECEIVER_TAXNUMBER"] == null ? "" : dt.Rows[i]["RECEIVER_TAXNUMBER"].ToString();
                        Data.Rows.Add(drs);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes an empty sheet whose headers and bindings are the same eighteen pairs Import
        /// maps, titled with the localized template name; STATUS is not part of the template.
        /// </summary>
        public void DownloadTemplate()
        {
            ExportUtils.DownloadTemplate(new List<ExcelGridTextColumn>() {
             new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"),"WAYBILL_NUM"),
             new ExcelGridTextColumn(Language.Get("Lang.Memo1"),"MEMO1"),
             new ExcelGridTextColumn(Language.Get("Lang.Memo2"),"MEMO2"),
             new ExcelGridTextColumn(Language.Get("Lang.Memo3"),"MEMO3"),
             new ExcelGridTextColumn(Language.Get("Lang.Memo4"),"MEMO4"),
             new ExcelGridTextColumn(Language.Get("Lang.Memo5"),"MEMO5"),
             new ExcelGridTextColumn(Language.Get("Lang.Memo"),"MEMO"),
             new ExcelGridTextColumn(Language.Get("Lang.OPER_MEMO"),"OPER_MEMO"),
             new ExcelGridTextColumn(Language.Get("Lang.ReceivePName"),"RECEIVER_NAME"),
             new ExcelGridTextColumn(Language.Get("Lang.ReceiveAddress"),"RECEIVER_ADDR"),
             new ExcelGridTextColumn(Language.Get("Lang.ReceiveCity"),"RECEIVER_CITY"),
             new ExcelGridTextColumn(Language.Get("Lang.ReceivePostCode"),"RECEIVER_POSTCODE"),
             new ExcelGridTextColumn(Language.Get("Lang.ReceiveProvince"),"RECEIVER_PROVINCE"),
             new ExcelGridTextColumn(Language.Get("Lang.ReceiveCountry"),"RECEIVER_COUNTRY"),
             new ExcelGridTextColumn(Language.Get("Lang.RECEIVER_PHONE"),"RECEIVER_PHONE"),
             new ExcelGridTextColumn(Language.Get("Lang.RECEIVER_SMS"),"RECEIVER_SMS"),
             new ExcelGridTextColumn(Language.Get("Lang.RECEIVER_IDNUMBER"),"RECEIVER_IDNUMBER"),
             new ExcelGridTextColumn(Language.Get("Lang.ReceiverTaxNumber"),"RECEIVER_TAXNUMBER"),
            }, Language.Get("Lang.BatchUpdateTemplate"));
        }

        /// <summary>
        /// Splits clipboard text into lines and tab-separated fields for KeyDownPaste. Empty or
        /// missing text returns null. Example: "a\tb\r\nc\td\r\n" becomes [["a","b\r"],["c","d"]],
        /// the '\r' later removed by Trim.
        /// </summary>
        public List<string[]> GetExcelPaste()
        {
            try
            {
                //创建一个list对象临时存放剪切板中的数据
                string ss = System.Windows.Clipboard.GetText();
                if (string.IsNullOrEmpty(ss))
                {
                    return null;
                }
                // Trailing CR and LF characters are trimmed first so a final line break does not
                // produce an extra empty row.
                string[] row1s = ss.TrimEnd('\r', '\n').Split('\n');
                List<string[]> row1 = new List<string[]>();
                for (int i = 0; i < row1s.Length; i++)
                {

                    string[] row2 = row1s[i].Split('\t');
                    row1.Add(row2);
                }
                return row1;
            }
            catch (Exception ex)
            {
                // Any error reading the clipboard is shown to the user, and null is returned so
                // the paste does nothing.
                System.Windows.MessageBox.Show(ex.Message);
                return null;
            }
        }
    }
}
