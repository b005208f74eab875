/*
 * Runs four finance handlers in Primary, reached by reflection on view models made without their
 * constructors. They cover the cost total, deleting and adding bulk cost lines, and the balance
 * text for online payment. Properties are set and read by name. Call passes no arguments, so every
 * handler tested here must be public and take no parameters.
 */
using System;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The finance windows' WPF-free rules (Primary.ViewModels.FM). Their constructors build
    /// DelegateCommand&lt;Window&gt;, which cannot load here, so the view models are made without
    /// running them and the handlers are called as the bound commands call them.
    /// </summary>
    public class FmTests
    {
        private static readonly Assembly Primary = Assembly.Load("Primary");

        private static object Bare(string type)
        {
            // A wrong type name throws here. The object gets no constructor or field initializer,
            // so each test sets every property its handler reads.
            return RuntimeHelpers.GetUninitializedObject(Primary.GetType(type, true));
        }

        private static void Set(object vm, string property, object value)
        {
            vm.GetType().GetProperty(property).SetValue(vm, value);
        }

        private static object Get(object vm, string property)
        {
            return vm.GetType().GetProperty(property).GetValue(vm);
        }

        private static void Call(object vm, string method)
        {
            vm.GetType().GetMethod(method).Invoke(vm, null);
        }

        [Fact]
        public void CostInfoTotalIsProviderCostsPlusExtraCostsWithEmptyCellsAsZero()
        {
            var vm = Bare("Primary.ViewModels.FM.CostInfoViewModel");
            var provider = new DataTable();
            provider.Columns.Add("service_provider_amount", typeof(decimal));
            provider.Rows.Add(12.5m);
            // An empty provider amount counts as zero, so the expected total is 12.5 + 0 + 3 +
            // 0.25 = 15.75.
            provider.Rows.Add(DBNull.Value);
            var extra = new DataTable();
            extra.Columns.Add("AMOUNT", typeof(decimal));
            extra.Rows.Add(3m);
            extra.Rows.Add(0.25m);
            // The service_provider_amount column of ServiceProviderData and the AMOUNT column of
            // Data are the two columns that get summed.
            Set(vm, "ServiceProviderData", provider);
            Set(vm, "Data", extra);

            Call(vm, "ComputingCosts");

            Assert.Equal(15.75m, (decimal?)Get(vm, "TotalCost"));
        }

        [Fact]
        public void BulkCostDeleteLineDropsOnlyTickedLines()
        {
            var vm = Bare("Primary.ViewModels.FM.BulkAddCostViewModel");
            var lines = new DataTable();
            lines.Columns.Add("Number", typeof(string));
            lines.Columns.Add("Amount", typeof(decimal));
            lines.Columns.Add("IsSelected", typeof(bool));
            lines.Rows.Add("A1", 1m, true);
            lines.Rows.Add("A2", 2m, false);
            // A3's IsSelected is DBNull, which DeleteLine treats as not ticked, so only A1 is
            // removed.
            lines.Rows.Add("A3", 3m, DBNull.Value);
            Set(vm, "DataAmount", lines);

            Call(vm, "DeleteLine");

            var left = (DataTable)Get(vm, "DataAmount");
            // The rows that remain keep their original order.
            Assert.Equal(new[] { "A2", "A3" }, new[] { left.Rows[0]["Number"], left.Rows[1]["Number"] });
        }

        [Fact]
        public void BulkCostAddLineAppendsAnUntickedLine()
        {
            var vm = Bare("Primary.ViewModels.FM.BulkAddCostViewModel");
            var lines = new DataTable();
            lines.Columns.Add("Number", typeof(string));
            lines.Columns.Add("Amount", typeof(decimal));
            lines.Columns.Add("IsSelected", typeof(bool));
            lines.Rows.Add("A1", 1m, true);
            Set(vm, "DataAmount", lines);

            Call(vm, "AddLine");

            var now = (DataTable)Get(vm, "DataAmount");
            Assert.Equal(2, now.Rows.Count);
            // The added row's IsSelected is set to false rather than left as DBNull, even though
            // the column has no default value.
            Assert.Equal(false, now.Rows[1]["IsSelected"]);
        }

        [Fact]
        public void ReceivableOnlinePayWithNoRowSelectedShowsZeroBalance()
        {
            var vm = Bare("Primary.ViewModels.FM.ReceivableViewModel");
            // With PayMethod 2 and no row selected, FindRemainAmount sets the balance text to "0"
            // rather than failing on the missing selection.
            Set(vm, "PayMethod", 2);

            Call(vm, "FindRemainAmount");

            Assert.Equal("0", Get(vm, "RemainAmountText"));
        }
    }
}
