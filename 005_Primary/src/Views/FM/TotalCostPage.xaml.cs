using System.Windows;
using System.Windows.Controls;
using Export;
using Primary.Views.WIN;

namespace Primary.Views.FM
{
    /// <summary>
    /// TotalCostPage.xaml 的交互逻辑
    /// </summary>
    public partial class TotalCostPage : Page
    {
        /// <summary>
        /// Builds the total cost page from XAML. Any code touching named elements must run after
        /// this call.
        /// </summary>
        public TotalCostPage()
        {
            InitializeComponent();
        }
    }
}
