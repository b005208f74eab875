using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// SupplierCostManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierCostManagementPage : Page
    {
        /// <summary>
        /// Builds the page from its XAML; named elements and bindings exist only after this call.
        /// </summary>
        public SupplierCostManagementPage()
        {
            InitializeComponent();
        }
    }
}
