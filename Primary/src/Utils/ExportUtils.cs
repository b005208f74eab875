using Export;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Primary.Utils
{
    /// <summary>
    /// 导入导出: LineSetting's ExportUtils (the two DownloadTemplate forms) and what Primary's
    /// pages call besides: writing a table to the Excel or CSV file the user picks (through the
    /// Export writer), and reading an import file the user picks.
    /// </summary>
    public class ExportUtils : LineSetting.Utils.ExportUtils
    {
        /// <summary>
        /// Writes the table's columns to the file the user picks, offered under name; format
        /// "csv" writes CSV, anything else Excel (.xlsx). Cancelling writes nothing.
        /// </summary>
        public static void ToExcel(DataTable table, List<ExcelGridTextColumn> columns, string name, string format = "excel")
        {
            bool csv = string.Equals(format, "csv", System.StringComparison.OrdinalIgnoreCase);
            string path = AskSavePath(name, csv);
            if (path == null)
                return;
            var grid = new ExcelGrid();
            grid.Columns.AddRange(columns);
            grid.ItemSource = table;
            grid.ToExcel(path);
        }

        /// <summary>Writes every column of the table, headed by its name, as CSV.</summary>
        public static void ToCSV(DataTable table, string name)
        {
            var columns = table.Columns.Cast<DataColumn>().Select(c => new ExcelGridTextColumn(c.ColumnName, c.ColumnName)).ToList();
            ToExcel(table, columns, name, "csv");
        }

        /// <summary>A template that already holds the table's rows, written as Excel.</summary>
        public static void DownTemplate(DataTable table, List<ExcelGridTextColumn> columns, string name)
        {
            ToExcel(table, columns, name, "excel");
        }

        /// <summary>
        /// Reads the Excel file the user picks, mapping header texts to column names (see
        /// ExcelHelper.ExcelToTable); cancelling gives a table with the mapped columns and no rows.
        /// </summary>
        public static DataTable ImportExcel(Dictionary<string, string> columns)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Excel|*.xls;*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                return ExcelHelper.ExcelToTable(dialog.FileName, columns);
            }
            var table = new DataTable();
            foreach (string column in columns.Values)
            {
                table.Columns.Add(column);
            }
            return table;
        }

        private static string AskSavePath(string name, bool csv)
        {
            var dialog = new SaveFileDialog();
            dialog.FileName = name;
            dialog.Filter = csv ? "CSV|*.csv" : "Excel|*.xlsx";
            dialog.DefaultExt = csv ? "csv" : "xlsx";
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
