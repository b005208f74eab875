/*
 * Checks two LC-area page view models. The first is the supplier cost page: its edit-control
 * switch and its cargo-type radios. The second is the intelligent sorting page, which copies the
 * grid's current row into its edit fields when the selection-change command runs. Each test
 * assigns the static Environmental.Permission before building a view model, and the expected
 * values depend on what was set.
 */
using System.Data;
using Core.Proxy;
using Primary.ViewModels;
using Primary.ViewModels.LC;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The supplier cost page's form rules (Primary.ViewModels.LC.SupplierCostManagementViewModel).
    /// </summary>
    public class SupplierCostManagementTests
    {
        /// <summary>
        /// Assigns the static permission first so the view model is built under it. The value stays
        /// set afterwards for any later code that reads it.
        /// </summary>
        private static SupplierCostManagementViewModel NewViewModel(string permission)
        {
            Environmental.Permission = permission;
            return new SupplierCostManagementViewModel();
        }

        [Fact]
        public void EditControlsShowOnlyWithWritePermission()
        {
            // W_SupplierCost shows the edit controls. W_Price, a write right named for another
            // page, leaves them collapsed.
            Assert.Equal("Visible", NewViewModel("R_SupplierCost,W_SupplierCost").PriceAuth);
            Assert.Equal("Collapsed", NewViewModel("R_SupplierCost,W_Price").PriceAuth);
        }

        [Fact]
        public void OnlyTheCheckedCargoRadioSetsTheType()
        {
            var vm = NewViewModel("W_SupplierCost");
            // A freshly built view model starts at cargo type 1.
            Assert.Equal(1, vm.CargoType);

            vm.TypeBag = true;
            // The radio being unchecked sends false; that must not change the type.
            vm.TypePackage = false;
            // Checking the bag radio gives type 2. The package radio's false then leaves the type
            // and both radio flags as they were.
            Assert.Equal(2, vm.CargoType);
            Assert.True(vm.TypeBag);
            Assert.False(vm.TypePackage);
        }
    }

    /// <summary>
    /// The intelligent sorting page copies the selected rule into its edit fields.
    /// </summary>
    public class IntelligentSortingTests
    {
        /// <summary>
        /// Builds a one-row table with ID, NAME, DESCRIPTION and RULE columns and returns that
        /// row's view, the shape the sorting grid hands over. The id may be DBNull.Value, as for a
        /// row with no database id yet.
        /// </summary>
        private static DataRowView Rule(object id)
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME");
            table.Columns.Add("DESCRIPTION");
            table.Columns.Add("RULE");
            table.Rows.Add(id, "US", "to the US", "des == 'US'");
            return table.DefaultView[0];
        }

        [Fact]
        public void SelectingASavedRuleFillsTheFields()
        {
            Environmental.Permission = "W_SortingRule";
            var vm = new IntelligentSortingViewModel();
            // Row is set before the command runs because the command copies the fields from it.
            vm.Row = Rule(7);
            vm.SelectionChangeCommand.Execute();

            Assert.Equal(7, vm.Id);
            Assert.Equal("US", vm.Name);
            Assert.Equal("des == 'US'", vm.Rule);
            // IsValue is true when the row carries an id and false for the DBNull case in the next
            // test.
            Assert.True(vm.IsValue);
        }

        [Fact]
        public void ARowNotYetSavedHasNoId()
        {
            Environmental.Permission = "W_SortingRule";
            var vm = new IntelligentSortingViewModel();
            vm.Row = Rule(System.DBNull.Value);
            vm.SelectionChangeCommand.Execute();

            // A DBNull ID must give a null Id, not zero.
            Assert.Null(vm.Id);
            Assert.False(vm.IsValue);
        }

        [Fact]
        public void NoSelectionEmptiesTheFields()
        {
            // After a delete the reload leaves no row selected; the deleted rule must not stay
            // in the fields, or Save would update it.
            Environmental.Permission = "W_SortingRule";
            var vm = new IntelligentSortingViewModel();
            vm.Row = Rule(7);
            vm.SelectionChangeCommand.Execute();
            // Clearing Row and running the command again must reset every field the previous
            // selection filled.
            vm.Row = null;
            vm.SelectionChangeCommand.Execute();

            Assert.Null(vm.Id);
            Assert.Null(vm.Name);
            Assert.False(vm.IsValue);
        }
    }
}
