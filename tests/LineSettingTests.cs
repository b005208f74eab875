using Core.Proxy;
using LineSetting.ViewModels;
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
            Assert.Equal("Collapsed", NewViewModel("R_Price").PriceAuth);
        }

        [Fact]
        public void OnlyTheCheckedCargoRadioSetsTheType()
        {
            var vm = NewViewModel("W_Price");
            Assert.Equal(1, vm.CargoType);

            // The radio being unchecked sends false; that must not change the type.
            vm.TypeFile = false;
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

            vm.PriceType = 0;
            Assert.Equal("visible", vm.TotalPriceVisible);
            Assert.Equal("Collapsed", vm.UnitPriceVisible);

            vm.PriceType = 2;
            Assert.Equal("visible", vm.FirstPriceVisible);
            Assert.Equal("visible", vm.UnitWeightVisible);
            Assert.Equal("Collapsed", vm.TotalPriceVisible);
            Assert.Equal("Collapsed", vm.AdditionalPriceVisible);

            vm.PriceType = 3;
            Assert.Equal("visible", vm.AdditionalPriceVisible);
            Assert.Equal("Collapsed", vm.FirstPriceVisible);
        }
    }
}
