using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using NPOI.SS.UserModel;

namespace LineSetting.Utils
{
    /// <summary>
    /// Excel 导入：把表格读成 DataTable
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// Reads a .xls or .xlsx file. The first row of the sheet holds the headers; columns maps a
        /// header text to the name of the result column, so a sheet column is read only when its
        /// header matches a key. The result has one text column per value of columns, also those
        /// the sheet lacks (their cells stay DBNull, except IsSelected, which is "True" so the
        /// imported rows are saved), and one row per sheet row that has a value in a mapped
        /// column. sheetName picks the sheet; empty, or a name the file lacks, reads the first
        /// sheet.
        /// </summary>
        public static DataTable ExcelToTable(string fileName, Dictionary<string, string> columns, string sheetName = "")
        {
            DataTable table = new DataTable();
            foreach (string column in columns.Values)
            {
                table.Columns.Add(column);
            }

            IWorkbook workbook;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = WorkbookFactory.Create(stream);
            }
            ISheet sheet = string.IsNullOrEmpty(sheetName) ? null : workbook.GetSheet(sheetName);
            if (sheet == null)
            {
                sheet = workbook.GetSheetAt(0);
            }

            IRow header = sheet.GetRow(sheet.FirstRowNum);
            if (header == null)
            {
                return table;
            }
            // Sheet column index -> result column name.
            Dictionary<int, string> mapped = new Dictionary<int, string>();
            foreach (ICell cell in header.Cells)
            {
                string text = CellText(cell);
                if (text != null && columns.TryGetValue(text.Trim(), out string column))
                {
                    mapped[cell.ColumnIndex] = column;
                }
            }

            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                DataRow dataRow = table.NewRow();
                bool hasValue = false;
                foreach (KeyValuePair<int, string> pair in mapped)
                {
                    string text = CellText(row.GetCell(pair.Key));
                    if (!string.IsNullOrEmpty(text))
                    {
                        dataRow[pair.Value] = text;
                        hasValue = true;
                    }
                }
                if (hasValue)
                {
                    if (table.Columns.Contains("IsSelected") && !mapped.ContainsValue("IsSelected"))
                    {
                        dataRow["IsSelected"] = bool.TrueString;
                    }
                    table.Rows.Add(dataRow);
                }
            }
            return table;
        }

        /// <summary>
        /// A number is written with a dot as decimal separator, a date as yyyy-MM-dd HH:mm:ss, a
        /// formula as its cached result; a blank or missing cell gives null.
        /// </summary>
        private static string CellText(ICell cell)
        {
            if (cell == null)
            {
                return null;
            }
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        return cell.DateCellValue?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    return cell.NumericCellValue.ToString(CultureInfo.InvariantCulture);
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue ? "True" : "False";
                default:
                    return null;
            }
        }
    }
}
