/*
 * Page whose whole layout is declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// EstimatedCostPage.xaml 的交互逻辑
    /// </summary>
    public partial class EstimatedCostPage : Page
    {
        public EstimatedCostPage()
        {
            // Loads that layout before the page is used.
            InitializeComponent();
        }
    }
}
