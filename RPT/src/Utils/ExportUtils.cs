using Controls;
using Controls.ViewModels;
using Export;
using System.Collections.Generic;
using System.Data;

namespace RPT.Utils
{
    /// <summary>
    /// Hands a table to the export window, where the user picks the file and which rows to write.
    /// </summary>
    public class ExportUtils
    {
        public static void ToExcel(DataTable table, List<ExcelGridTextColumn> columns, string name)
        {
            Show(table, columns, name, false);
        }

        /// <summary>
        /// Every column of the table is written except the IsSelected tick column.
        /// </summary>
        public static void ToCSV(DataTable table, string name)
        {
            var columns = new List<ExcelGridTextColumn>();
            foreach (DataColumn column in table.Columns)
            {
                if (!column.ColumnName.Equals("IsSelected"))
                {
                    columns.Add(new ExcelGridTextColumn(column.ColumnName, column.ColumnName));
                }
            }
            Show(table, columns, name, true);
        }

        private static void Show(DataTable table, List<ExcelGridTextColumn> columns, string name, bool csv)
        {
            var window = new ExportWindow();
            var model = window.DataContext as ExportViewModel;
            model.DataSouce = table;
            model.Columns = columns;
            model.Name = name;
            model.CsvCheck = csv;
            model.ExcelCheck = !csv;
            window.ShowDialog();
        }
    }
}
