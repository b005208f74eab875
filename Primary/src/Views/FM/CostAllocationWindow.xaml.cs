using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// CostAllocationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CostAllocationWindow : Window
    {
        /// <summary>
        /// The allocation the view model's Save hands back before closing with DialogResult true;
        /// the cost-sharing list reads it into a new or edited row.
        /// </summary>
        public string CostType { get; set; }
        public decimal Amount { get; set; }
        public string ApportionType { get; set; }
        public string WaybillNum { get; set; }
        public string CostNo { get; set; }

        public CostAllocationWindow()
        {
            InitializeComponent();
        }
    }
}
