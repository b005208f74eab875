using System.Runtime.CompilerServices;
using Primary.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The customer windows' WPF-free rules. Their constructors build DelegateCommand&lt;Window&gt;,
    /// which cannot load here, so the view models are made without running them.
    /// </summary>
    public class CustomerTests
    {
        [Fact]
        public void DiscountLinesBeforeAnyQueryDoNothing()
        {
            // Add line and delete line pressed while no client's discounts are loaded yet.
            var vm = (CustomerDiscountDetailViewModel)RuntimeHelpers.GetUninitializedObject(typeof(CustomerDiscountDetailViewModel));
            vm.AddLine();
            vm.DeleteLine();
            Assert.Null(vm.DataTable);
        }
    }
}
