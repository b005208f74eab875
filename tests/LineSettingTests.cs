/*
 * Checks the price list page's view model and the LineSetting Excel import. The view model tests
 * set the permission before construction, which decides whether the edit controls show. They also
 * expect the cargo radios to react only to being checked and the price type to choose which price
 * fields are shown. The import test writes a temporary workbook and reads it back through
 * ExcelHelper.ExcelToTable with a header map. It deletes the file in a finally block.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Core.Proxy;
using LineSetting.Utils;
using LineSetting.ViewModels;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The price list page's form rules (LineSetting.ViewModels.PriceListManagementViewModel).
    /// </summary>
    public class PriceListManagementTests
    {
        private static PriceListManagementViewModel NewViewModel(string permission)
        {
            Environmental.Permission = permission;
            return new PriceListManagementViewModel();
        }

        [Fact]
        public void EditControlsShowOnlyWithWritePermission()
        {
            Assert.Equal("Visible", NewViewModel("R_Price,W_Price").PriceAuth);
            // Read permission alone collapses the edit controls.
            Assert.Equal("Collapsed", NewViewModel("R_Price").PriceAuth);
        }

        [Fact]
        public void OnlyTheCheckedCargoRadioSetsTheType()
        {
            var vm = NewViewModel("W_Price");
            Assert.Equal(1, vm.CargoType);

            // The radio being unchecked sends false; that must not change the type.
            vm.TypeFile = false;
            // Unchecking a radio at the initial type leaves type 1 in place.
            Assert.Equal(1, vm.CargoType);

            vm.TypeBag = true;
            vm.TypePackage = false;
            Assert.Equal(2, vm.CargoType);
            Assert.True(vm.TypeBag);
            Assert.False(vm.TypePackage);
        }

        [Fact]
        public void PriceTypeSwitchesTheFormFields()
        {
            var vm = NewViewModel("W_Price");

            // The asserted strings differ in case: lower-case "visible" for a shown field and
            // "Collapsed" for a hidden one. Price type 0 shows only the total price of the fields
            // checked here.
            vm.PriceType = 0;
            Assert.Equal("visible", vm.TotalPriceVisible);
            Assert.Equal("Collapsed", vm.UnitPriceVisible);

            // Type 2 shows first price and unit weight and hides the total and additional price.
            vm.PriceType = 2;
            Assert.Equal("visible", vm.FirstPriceVisible);
            Assert.Equal("visible", vm.UnitWeightVisible);
            Assert.Equal("Collapsed", vm.TotalPriceVisible);
            Assert.Equal("Collapsed", vm.AdditionalPriceVisible);

            // Type 3 brings back the additional price and hides the first price.
            vm.PriceType = 3;
            Assert.Equal("visible", vm.AdditionalPriceVisible);
            Assert.Equal("Collapsed", vm.FirstPriceVisible);
        }
    }

    /// <summary>
    /// The import sheets of destinations and zones (LineSetting.Utils.ExcelHelper): their saves
    /// keep the rows whose IsSelected parses as true.
    /// </summary>
    public class ExcelImportTests
    {
        [Fact]
        public void ImportedRowsAreSelectedWhenTheSheetHasNoIsSelectedColumn()
        {
            // A GUID in the temp-file name keeps repeated or concurrent runs from writing the same
            // file.
            string path = Path.Combine(Path.GetTempPath(), "zone-import-" + System.Guid.NewGuid() + ".xlsx");
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            // The sheet has only a Des header and one data row, so it has no IsSelected column at
            // all.
            sheet.CreateRow(0).CreateCell(0).SetCellValue("Des");
            sheet.CreateRow(1).CreateCell(0).SetCellValue("Berlin");
            using (var stream = File.Create(path)) workbook.Write(stream);

            try
            {
                // IsSelected is mapped even though the sheet lacks it. The reader is expected to
                // create the column anyway and fill it with text that bool.Parse reads as true.
                var map = new Dictionary<string, string> { { "Des", "NAME" }, { "IsSelected", "IsSelected" } };
                DataTable table = ExcelHelper.ExcelToTable(path, map);

                Assert.Single(table.Rows);
                Assert.True(bool.Parse(table.Rows[0]["IsSelected"].ToString()));
            }
            finally
            {
                // Removes the workbook even when an assertion has failed.
                File.Delete(path);
            }
        }
    }
}
