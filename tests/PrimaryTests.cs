/*
 * Checks Primary.Utils helpers: the SqlUtils row window and IN/LIKE builders, header-driven Excel
 * import, the role permission map, the scanned-number rule, the JSON extensions and the key/value
 * cache. Several tests touch shared state: the static PageArgument window, the module map loaded
 * by InitPermissionListMap, and a cache file in the working folder. The file-backed tests remove
 * their file in a finally block.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using Primary.Utils;
using Primary.Utils.PermissionListUtils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The row window and the IN / LIKE conditions of Primary's list queries (Primary.Utils.SqlUtils).
    /// </summary>
    public class SqlUtilsTests
    {
        [Fact]
        public void NextPageStartsAfterTheRowsOfTheFirst()
        {
            // A new query: rows 1..500; the next page moves the window as the FM pages do.
            PageArgument.RowsStart = 500;
            // RowsEnd 0 with RowsStart 500 is the first window. The wrapped query must keep rownum
            // <= 500 and rownum_ > 0.
            PageArgument.RowsEnd = 0;
            string first = SqlUtils.ConvertSql("select * from t_order", PageArgument.RowsStart, PageArgument.RowsEnd);
            // Paging forward, the old upper bound becomes the lower bound and the upper bound
            // grows by 5000. That gives the window 500 to 5500.
            PageArgument.RowsEnd = PageArgument.RowsStart;
            PageArgument.RowsStart += 5000;
            string next = SqlUtils.ConvertSql("select * from t_order", PageArgument.RowsStart, PageArgument.RowsEnd);

            Assert.Contains("rownum <= 500)", first);
            Assert.EndsWith("rownum_ > 0", first);
            Assert.Contains("rownum <= 5500)", next);
            Assert.EndsWith("rownum_ > 500", next);
        }

        [Fact]
        public void InListIsSplitAtOracleLimitAndQuotesEscaped()
        {
            // 1001 values is one over the 1000-item IN limit. The expected result is two IN groups
            // joined by a single or: 1000 values first, then N1001 alone.
            var numbers = Enumerable.Range(1, 1001).Select(i => "N" + i).ToList();
            // A quote inside a value must come out doubled, as O''1.
            numbers[0] = "O'1";
            string sql = SqlUtils.getOracleSQLIn(numbers, "o.waybill_num");

            Assert.Equal(2, sql.Split(new[] { " or " }, System.StringSplitOptions.None).Length);
            Assert.StartsWith("o.waybill_num in ('O''1','N2'", sql);
            Assert.EndsWith("o.waybill_num in ('N1001')", sql);
        }

        [Fact]
        public void EmptyListsMatchNothing()
        {
            // An empty IN list becomes in (null), which no row satisfies. An empty LIKE list
            // becomes the always-false 1 = 2.
            Assert.Equal("o.id in (null)", SqlUtils.getOracleSQLIn(new List<int>(), "o.id"));
            Assert.Equal("1 = 2", SqlUtils.getOracleSQLLike(new List<string>(), "o.refer_num"));
        }
    }

    /// <summary>
    /// Reading an import sheet by its header texts (Primary.Utils.ExcelHelper), as the import
    /// windows do.
    /// </summary>
    public class ExcelHelperTests
    {
        [Fact]
        public void MappedHeadersBecomeColumnsAndBlankRowsAreSkipped()
        {
            // A GUID keeps the temp workbook's name unique per run.
            string path = Path.Combine(Path.GetTempPath(), "primary-import-" + System.Guid.NewGuid() + ".xlsx");
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            var header = sheet.CreateRow(0);
            header.CreateCell(0).SetCellValue("Waybill");
            header.CreateCell(1).SetCellValue("Other");
            header.CreateCell(2).SetCellValue("Weight");
            var row1 = sheet.CreateRow(1);
            row1.CreateCell(0).SetCellValue("W1");
            row1.CreateCell(1).SetCellValue("x");
            row1.CreateCell(2).SetCellValue(1.5);
            // Row 2 has a cell only under the unmapped Other header, so it is expected to count as
            // blank and be skipped.
            sheet.CreateRow(2).CreateCell(1).SetCellValue("only unmapped");
            using (var stream = File.Create(path)) workbook.Write(stream);

            try
            {
                // Memo has no header in the sheet yet still gets a column, left DBNull. Other is
                // not in the map and gets no column.
                var map = new Dictionary<string, string> { { "Waybill", "WAYBILL_NUM" }, { "Weight", "WEIGHT" }, { "Memo", "MEMO" } };
                DataTable table = ExcelHelper.ExcelToTable(path, map);

                // Columns follow the map's order, not the sheet's.
                Assert.Equal(new[] { "WAYBILL_NUM", "WEIGHT", "MEMO" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Single(table.Rows);
                Assert.Equal("W1", table.Rows[0]["WAYBILL_NUM"]);
                // The numeric cell 1.5 is read back as the string "1.5".
                Assert.Equal("1.5", table.Rows[0]["WEIGHT"]);
                Assert.Equal(System.DBNull.Value, table.Rows[0]["MEMO"]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// A role's permissions laid over the module map (Primary.Utils.PermissionListUtils).
    /// </summary>
    public class PermissionListUtilTests
    {
        [Fact]
        public void RolePermissionsAreTickedInTheirGroups()
        {
            // A module's permissions may come as a JSON array or a comma-separated string. The
            // spaces after the commas are expected to be trimmed, as the names R_Bill and W_Bill
            // show.
            var modules = new Dictionary<string, object>
            {
                { "warehouse", Newtonsoft.Json.Linq.JArray.FromObject(new[] { "R_Stock", "W_Stock" }) },
                { "finance", "R_Bill, W_Bill" },
            };
            PermissionListUtil.InitPermissionListMap(modules);

            // The argument lists the permissions the role holds. Each group keeps the module's
            // order and ticks only the listed names.
            var groups = PermissionListUtil.GetAllpermissionDic("W_Stock,R_Bill");

            Assert.Equal(new[] { false, true }, groups["warehouse"].Select(p => p.IsSelected));
            Assert.Equal(new[] { "R_Bill", "W_Bill" }, groups["finance"].Select(p => p.Name));
            Assert.Equal(new[] { true, false }, groups["finance"].Select(p => p.IsSelected));
        }
    }

    /// <summary>
    /// The scanned-number rule of the scan pages (Primary.Utils.WaybillNumberRule).
    /// </summary>
    public class WaybillNumberRuleTests
    {
        [Fact]
        public void ZipPrefixIsTakenOffUspsBarcodeAndOtherTextIsLeft()
        {
            // The expected number is the input without its first eight characters. Input without
            // that prefix gives an empty string.
            Assert.Equal("9400111899223100000000", WaybillNumberRule.ReturnNo("420902109400111899223100000000"));
            Assert.Equal("", WaybillNumberRule.ReturnNo("SF1234567890"));
        }
    }

    /// <summary>
    /// The JSON extensions of Primary.Utils.ObjectToJson.
    /// </summary>
    public class ObjectToJsonTests
    {
        [Fact]
        public void InvalidJsonGivesNullAndEmptyTextCountsAsNull()
        {
            // Malformed JSON gives null instead of throwing.
            Assert.Null("{not json".ToObject<Dictionary<string, string>>());
            Assert.Equal("A1", "{\"no\":\"A1\"}".ToObject<Dictionary<string, string>>()["no"]);
            // The empty string counts as null, but a single space does not.
            Assert.True("".IsNull());
            Assert.False(" ".IsNull());
        }
    }

    /// <summary>
    /// The stored key/value settings (Primary.Utils.ConstantCache).
    /// </summary>
    public class ConstantCacheTests
    {
        [Fact]
        public void SavingAKeyAgainKeepsTheNewValue()
        {
            // SerializeUtils names the file by the MD5 of the type's full name, in the working folder.
            var hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.Default.GetBytes(typeof(Primary.Models.AppDictionary).FullName));
            // Lower-case hex of the 16 hash bytes gives the 32-character file name, which is
            // deleted afterwards.
            string file = string.Concat(hash.Select(b => b.ToString("x2")));
            try
            {
                Assert.True(ConstantCache.Save("printer", "A"));
                // A second Save of the same key must succeed and overwrite the first value.
                Assert.True(ConstantCache.Save("printer", "B"));
                Assert.Equal("B", ConstantCache.Get("printer"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
