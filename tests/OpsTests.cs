/*
 * Checks DataHelper.GetDataTable on the pre-snapshot window's SnapShot items and the outbound
 * label page's Checked scan method. The snapshot tests expect each camel-case field to become an
 * upper-case column that keeps its .NET type, and null items to be dropped. The scan test expects
 * a row outside the open shipment to be rejected with its scan count unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Primary.ViewModels.OM;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Primary operations pages: the WPF-free part of the pre-snapshot window (problem pieces),
    /// which turns the parsed order snapshot into the grid's table, and the outbound label page's
    /// scan counting.
    /// </summary>
    public class OpsTests
    {
        [Fact]
        public void SnapshotTableHasUpperCaseColumnsTheLookupsRead()
        {
            var list = new List<PreSnapshotWindowViewModel.SnapShot>
            {
                new PreSnapshotWindowViewModel.SnapShot { clientId = 7, serviceTypeId = 3, waybillNum = "W1", weight = 1.5 }
            };

            var table = DataHelper.GetDataTable(list);

            Assert.Single(table.Rows);
            // Column names are the field names upper-cased, so waybillNum becomes WAYBILLNUM. The
            // values stay boxed in their own types, which is why 7 compares as an int.
            Assert.Equal(7, table.Rows[0]["CLIENTID"]);
            Assert.Equal(3, table.Rows[0]["SERVICETYPEID"]);
            Assert.Equal("W1", table.Rows[0]["WAYBILLNUM"]);
            Assert.Equal(typeof(double), table.Columns["WEIGHT"].DataType);
        }

        [Fact]
        public void SnapshotTableSkipsNullItems()
        {
            // A null item ahead of a real one must not add an empty row.
            var list = new List<PreSnapshotWindowViewModel.SnapShot> { null, new PreSnapshotWindowViewModel.SnapShot { orderId = 9 } };

            var table = DataHelper.GetDataTable(list);

            Assert.Single(table.Rows);
            Assert.Equal(9, table.Rows[0]["ORDERID"]);
        }

        [Fact]
        public void PackageScanOutsideTheOpenShipmentLeavesItsCountAlone()
        {
            var table = new DataTable();
            // Columns are added without a type, so every value put into them is stored as a
            // string.
            foreach (var name in new[] { "PACKAGE_NUMBER", "CHECKED", "SCAN_QUANTITY", "PICK_QUANTITY" })
            {
                table.Columns.Add(name);
            }
            // NO marks P2 as the current package, while SaveDataList, a copy of the schema only,
            // holds just P1. The scanned P2 row belongs to the separate source table.
            var vm = new OutBoundPrintNumberPageViewModel { SaveDataList = table.Clone(), NO = "P2" };
            vm.SaveDataList.Rows.Add("P1", 2, 0, 1);
            var other = table.Rows.Add("P2", 0, 0, 1);

            // Any ArgumentException or subtype satisfies ThrowsAny.
            Assert.ThrowsAny<ArgumentException>(() => vm.Checked(other, 1));

            // The untyped column stored the added 0 as text, so the string "0" is compared.
            Assert.Equal("0", other["SCAN_QUANTITY"]);
        }
    }
}
