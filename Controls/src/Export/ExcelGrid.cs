/*
 * Exports a DataTable as a spreadsheet. ToExcel picks CSV or XLSX by the path's extension, and
 * both writers emit one header row from Columns followed by one row per table row. Each cell value
 * comes from CellValue, which reads the column's Field and passes it through the column's
 * converter. Text turns non-numeric values into strings. The XLSX writer keeps boxed numbers as
 * numeric cells, while the CSV writer escapes every field through CsvField. Columns and ItemSource
 * are read only when ToExcel runs, so they must be filled before that call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Export
{
    /// <summary>
    /// Writes ItemSource under the headers of Columns, one row per data row, each value through its
    /// column's converter. ToExcel writes a .csv file when the path ends in .csv and an .xlsx file
    /// otherwise.
    /// </summary>
    public class ExcelGrid
    {
        public ExcelGrid()
        {
            Columns = new List<ExcelGridTextColumn>();
        }

        public List<ExcelGridTextColumn> Columns { get; private set; }

        public DataTable ItemSource { get; set; }

        public void ToExcel(string path)
        {
            // The extension test ignores case, so "out.CSV" also writes CSV. Every other
            // extension, or none at all, writes XLSX.
            if (string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase))
            {
                WriteCsv(path);
            }
            else
            {
                WriteXlsx(path);
            }
        }

        private void WriteXlsx(string path)
        {
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            // Headers take row 0, so table row r lands on sheet row r + 1. A null ItemSource
            // leaves only the header row.
            IRow header = sheet.CreateRow(0);
            for (int c = 0; c < Columns.Count; c++)
            {
                header.CreateCell(c).SetCellValue(Columns[c].Header ?? "");
            }
            if (ItemSource != null)
            {
                for (int r = 0; r < ItemSource.Rows.Count; r++)
                {
                    IRow row = sheet.CreateRow(r + 1);
                    for (int c = 0; c < Columns.Count; c++)
                    {
                        object value = CellValue(ItemSource.Rows[r], Columns[c]);
                        ICell cell = row.CreateCell(c);
                        // Only boxed numeric types become numeric cells. A numeric string such as
                        // "12" stays text, and a DBNull becomes an empty text cell through Text.
                        if (IsNumber(value))
                        {
                            cell.SetCellValue(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            cell.SetCellValue(Text(value));
                        }
                    }
                }
            }
            // FileMode.Create replaces any file already at the path.
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
        }

        private void WriteCsv(string path)
        {
            StringBuilder csv = new StringBuilder();
            for (int c = 0; c < Columns.Count; c++)
            {
                if (c > 0) csv.Append(',');
                csv.Append(CsvField(Columns[c].Header ?? ""));
            }
            csv.Append("\r\n");
            if (ItemSource != null)
            {
                foreach (DataRow dataRow in ItemSource.Rows)
                {
                    for (int c = 0; c < Columns.Count; c++)
                    {
                        if (c > 0) csv.Append(',');
                        // Numbers go through Convert.ToString with the current culture, so 1.5 may
                        // come out as "1,5" and then be quoted by CsvField.
                        csv.Append(CsvField(Text(CellValue(dataRow, Columns[c]))));
                    }
                    csv.Append("\r\n");
                }
            }
            // UTF-8 with a byte order mark, so Excel reads the headers' Chinese text correctly.
            File.WriteAllText(path, csv.ToString(), new UTF8Encoding(true));
        }

        /// <summary>
        /// The row's value of the column's field through the column's converter; a field the
        /// table does not hold gives an empty cell.
        /// </summary>
        private static object CellValue(DataRow row, ExcelGridTextColumn column)
        {
            // A null or absent field returns null before the converter runs, so the converter only
            // ever sees values the table holds.
            if (column.Field == null || !row.Table.Columns.Contains(column.Field))
            {
                return null;
            }
            object value = row[column.Field];
            return column.Converter == null ? value : column.Converter.Convert(value);
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is decimal
                || value is double || value is float || value is uint || value is ulong
                || value is ushort || value is byte || value is sbyte;
        }

        private static string Text(object value)
        {
            // Both null and DBNull give an empty string.
            if (value == null || value == DBNull.Value) return "";
            return System.Convert.ToString(value);
        }

        private static string CsvField(string text)
        {
            // A field holding a comma, quote, CR or LF is wrapped in quotes with its inner quotes
            // doubled, so a"b becomes "a""b". Other text is written as it is.
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
