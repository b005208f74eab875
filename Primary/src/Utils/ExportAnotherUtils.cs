/*
 * Exports a DataGrid backed by a DataView to a file. ToExcel copies the grid to the clipboard with
 * headers, reads back the CSV form, writes it as UTF-8 and then restores the earlier clipboard
 * text. Any failure on that path shows an error and falls back to ToExcelNPOI, which builds a
 * header and binding-path column list and hands the table to ExportUtils.ToExcel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Core.Proxy;
using Export;
using Microsoft.Win32;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.Utils
{
    public class ExportAnotherUtils
    {
        public static void ToExcel(DataGrid dg,string defaultFileName)
        {
            // The user's clipboard text is saved first because the grid copy below overwrites it.
            // It is put back after the CSV is read.
            var orgData = (string)Clipboard.GetData(DataFormats.Text);
            var table = ((DataView)dg.ItemsSource).Table;
            if (table == null || table.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }   

            try
            {
                // Rows flagged in an IsSelected column decide the mode. With none flagged, the
                // user must confirm a full export; otherwise the current grid selection is copied
                // as it is.
                if (table.Select("IsSelected = True").Length == 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.ConfirmExportAll"), Language.Get("Lang.Title.Alert"),
                        MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Selecting every cell makes the copy cover the whole grid, and the
                        // selection is cleared again after the copy.
                        dg.SelectAllCells();
                        dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                        ApplicationCommands.Copy.Execute(null, dg);
                        dg.UnselectAllCells();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                    ApplicationCommands.Copy.Execute(null, dg);
                }
              
                // The file name is the yyyyMMdd stamp alone, or the given name, a hyphen and the
                // stamp; for example "Stock" becomes "Stock-" followed by the stamp.
                var defaultName = DateTime.Now.ToString("yyyyMMdd");
                if (!string.IsNullOrWhiteSpace(defaultFileName))
                {
                    defaultName = defaultFileName+"-"+DateTime.Now.ToString("yyyyMMdd");
                }
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = defaultName,
                    DefaultExt = "csv",
                    Filter = "csv|*.csv",
                    AddExtension = true,
                    RestoreDirectory = true,
                };

                var dialogResult = saveFileDialog.ShowDialog();//ShowDialog()方法会返回一个Nullable<bool>可空类型
                if (dialogResult == true && !string.IsNullOrWhiteSpace(saveFileDialog.FileName))
                {
                    // Reads the comma-separated form of the copy and only then puts the saved text
                    // back, because restoring the clipboard first would lose the CSV.
                    var clipboardText = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);//复制的datagrid的text会放到剪切板
                    Clipboard.SetText(orgData??"");
                    var oft = "";
                    oft = clipboardText;
                    File.WriteAllText(saveFileDialog.FileName, oft, System.Text.Encoding.UTF8);
                    if (MessageBox.Show(Language.Get("Lang.ExportCompletedOpenNow"), Language.Get("Lang.Title.Alert"),
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Process.Start(saveFileDialog.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                var message = e.Message;
                MessageBox.Show(Language.Get("Lang.ExportFailed") + ":" + Language.Get("Lang.CloseFile") + ":" + message);
                // After the error is reported, the NPOI path is tried with the same grid and name.
                ToExcelNPOI(dg, defaultFileName);
            }
        }

        /// <summary>
        /// Exports through ExportUtils using header and binding-path pairs instead of the
        /// clipboard. Its own failures are only reported in a message box.
        /// </summary>
        public static void ToExcelNPOI(DataGrid dg, string defaultFileName)
        {
            try
            {
                var dg1 = dg;
                var table = ((DataView)dg1.ItemsSource).Table;
                
                #region 判断是否有动态列

                var gridColumnList = new List<ExcelGridTextColumn>();
                // The grid's ColumnManager id selects its saved column settings. Without an id, a
                // stored model or a matching entry, the list stays empty and no filtering happens.
                var tid = (string)dg1.GetValue(ColumnManager.IdProperty);
                var model = SerializeUtils.Deserialize<ColumnSettingModel>();
                var list = new List<Column>();
                if (tid != null && model != null && model.Setting.ContainsKey(tid))
                {
                    list = model.Setting[tid];
                }
                foreach (var column in dg1.Columns)
                {
                    if (column is DataGridTextColumn)
                    {

                        var currentColumn = column as DataGridTextColumn;
                        var excell = column.Header?.ToString();
                        var txt = "";

                        if (currentColumn != null)
                        {
                            txt = ((column as DataGridTextColumn)?.Binding as Binding).Path.Path
                                .ToString();
                        }
                        

                        // With saved settings, a column is added once for each setting whose
                        // header occurs inside the column header, and is skipped when none does.
                        // For example, header "Order No" with settings "Order" and "No" is added
                        // twice.
                        if(list!=null&&list.Count>0)
                        {
                            foreach (var column1 in list)
                            {
                                if (excell.Contains(column1.Header.ToString()))
                                {
                                    gridColumnList.Add(new ExcelGridTextColumn(excell, txt));
                                }
                            }

                            continue;
                        }

                        // Without saved settings every text column is exported. Other column types
                        // are never included.
                        gridColumnList.Add(new ExcelGridTextColumn(excell, txt));
                    }
                }
                #endregion

                ExportUtils.ToExcel(table, gridColumnList, Language.Get("Lang.ExportData"), "excel");
            }
            catch (Exception e)
            {
                var message = e.Message;
                MessageBox.Show(Language.Get("Lang.ExportFailed") + ":" + Language.Get("Lang.CloseFile") + ":" + message);
                
            }
        }
    }
}
