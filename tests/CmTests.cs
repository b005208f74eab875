using System.Data;
using System.Linq;
using Core.Proxy;
using Primary.ViewModels.CustomerManage;
using Xunit;

namespace Tests
{
    public class CmTests
    {
        [Fact]
        public void ReviewSelectAllTicksEveryRowAndIndeterminateLeavesThem()
        {
            // The review page's Delete and Review act on the rows whose IsSelected is ticked;
            // its select-all box ticks or unticks them all.
            // The constructor reads the signed-in user's permissions; other tests set them too.
            if (Environmental.Permission == null) Environmental.Permission = "";
            var vm = new CustomerRegistrationReviewListViewModel();
            var table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("IsSelected", typeof(bool));
            table.Rows.Add(1, false);
            table.Rows.Add(2, true);
            vm.DataTable = table;

            vm.IsSelectAll = true;
            Assert.All(table.Rows.Cast<DataRow>(), r => Assert.True((bool)r["IsSelected"]));

            table.Rows[0]["IsSelected"] = false;
            vm.IsSelectAll = null;
            Assert.False((bool)table.Rows[0]["IsSelected"]);
            Assert.True((bool)table.Rows[1]["IsSelected"]);

            vm.IsSelectAll = false;
            Assert.All(table.Rows.Cast<DataRow>(), r => Assert.False((bool)r["IsSelected"]));
        }
    }
}
