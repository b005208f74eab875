using System.Collections.Generic;
using System.Data;
using System.IO;
using Export;
using Microsoft.Win32;

namespace LineSetting.Utils
{
    /// <summary>
    /// 下载导入模板：用户选择保存位置后写出模板文件
    /// </summary>
    public class ExportUtils
    {
        /// <summary>
        /// Copies the template file at path to the place the user picks, offered under fileName.
        /// Cancelling the dialog copies nothing.
        /// </summary>
        public static void DownloadTemplate(string fileName, string path)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = fileName;
            dialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                File.Copy(path, dialog.FileName, true);
            }
        }

        /// <summary>
        /// Writes an empty sheet whose header row holds the columns' headers, the file the import
        /// reads back by those header texts. Cancelling the dialog writes nothing.
        /// </summary>
        public static void DownloadTemplate(List<ExcelGridTextColumn> columns, string name)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = name + ".xlsx";
            dialog.Filter = "Excel文件|*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                ExcelGrid grid = new ExcelGrid();
                grid.Columns.AddRange(columns);
                grid.ItemSource = new DataTable();
                grid.ToExcel(dialog.FileName);
            }
        }
    }
}
