/*
 * Exports a two-row table through ExcelGrid and reads the output back. Each test first builds the
 * same three-column grid, with converters on some columns. It then writes the grid to an .xlsx
 * path, a .csv path, or an .xlsx path with an empty copy of the table. The xlsx results are opened
 * with NPOI and the csv results are checked as raw bytes and lines. Every file goes into a folder
 * that belongs to one test instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Export;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Tests
{
    public class ExcelGridTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own uniquely named
        /// folder. The constructor creates the folder and Dispose removes it along with everything
        /// in it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ControlsTests-" + Guid.NewGuid().ToString("N"));

        public ExcelGridTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // As ExportViewModel.Save builds it: the caller's columns, the table, then ToExcel(path).
        private static ExcelGrid Grid(DataTable table)
        {
            var grid = new ExcelGrid();
            // ID has no converter, STATUS maps "1" to one label and anything else to the other,
            // and NAME goes through an identity delegate. The table's IsSelected column is not
            // listed, so it is left out of the export.
            grid.Columns.AddRange(new List<ExcelGridTextColumn>
            {
                new ExcelGridTextColumn("编号", "ID"),
                new ExcelGridTextColumn("状态", "STATUS", new ExcelGridConverter(value => value.ToString() == "1" ? "启用" : "停用")),
                new ExcelGridTextColumn("名称", "NAME", (object value) => value),
            });
            grid.ItemSource = table;
            return grid;
        }

        private static DataTable Table()
        {
            var table = new DataTable();
            table.Columns.Add("IsSelected", typeof(bool));
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("STATUS", typeof(string));
            table.Columns.Add("NAME", typeof(string));
            // The first NAME holds a comma and the second holds double quotes; the CSV test needs
            // both cases to see how fields are quoted.
            table.Rows.Add(true, 7, "1", "Shenzhen, Bao'an");
            table.Rows.Add(false, 8, "0", "say \"hi\"");
            return table;
        }

        [Fact]
        public void XlsxHoldsHeadersAndConvertedValues()
        {
            var path = Path.Combine(_dir, "out.xlsx");
            Grid(Table()).ToExcel(path);

            using (var stream = File.OpenRead(path))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                // LastRowNum is zero-based, so 2 means the header row plus the two data rows.
                Assert.Equal(2, sheet.LastRowNum);
                var header = sheet.GetRow(0);
                // LastCellNum is one past the last cell index, so 3 means exactly the three listed
                // columns are present and no IsSelected column.
                Assert.Equal(3, header.LastCellNum);
                Assert.Equal("编号", header.GetCell(0).StringCellValue);
                Assert.Equal("状态", header.GetCell(1).StringCellValue);
                // The int ID is written as a numeric cell, not as text.
                Assert.Equal(CellType.Numeric, sheet.GetRow(1).GetCell(0).CellType);
                Assert.Equal(7d, sheet.GetRow(1).GetCell(0).NumericCellValue);
                Assert.Equal("启用", sheet.GetRow(1).GetCell(1).StringCellValue);
                Assert.Equal("停用", sheet.GetRow(2).GetCell(1).StringCellValue);
                Assert.Equal("Shenzhen, Bao'an", sheet.GetRow(1).GetCell(2).StringCellValue);
            }
        }

        [Fact]
        public void CsvPathWritesQuotedCsv()
        {
            var path = Path.Combine(_dir, "out.csv");
            // The same grid written to a path ending in .csv gives CSV text instead of a workbook.
            Grid(Table()).ToExcel(path);

            var bytes = File.ReadAllBytes(path);
            // The file starts with the UTF-8 byte order mark.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
            // Every row ends with CRLF, the last one included, so the split leaves an empty fourth
            // element.
            var lines = File.ReadAllText(path, Encoding.UTF8).Split("\r\n");
            Assert.Equal("编号,状态,名称", lines[0]);
            Assert.Equal("7,启用,\"Shenzhen, Bao'an\"", lines[1]);
            // A field that holds quotes is wrapped in quotes and each inner quote is doubled; a
            // field that holds a comma is only wrapped, as the line above shows.
            Assert.Equal("8,停用,\"say \"\"hi\"\"\"", lines[2]);
            Assert.Equal("", lines[3]);
        }

        [Fact]
        public void EmptyTableGivesHeaderRowOnly()
        {
            var path = Path.Combine(_dir, "empty.xlsx");
            // Clone copies the columns but none of the rows, so the export gets the same schema
            // with no data.
            Grid(Table().Clone()).ToExcel(path);

            using (var stream = File.OpenRead(path))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                // LastRowNum 0 means only the header row was written, yet it still carries all
                // three headers.
                Assert.Equal(0, sheet.LastRowNum);
                Assert.Equal("名称", sheet.GetRow(0).GetCell(2).StringCellValue);
            }
        }
    }
}
