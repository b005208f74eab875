/*
 * Page defined entirely by its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// CostInquiryPage.xaml 的交互逻辑
    /// </summary>
    public partial class CostInquiryPage : Page
    {
        public CostInquiryPage()
        {
            // Loads the XAML; controls are null before this.
            InitializeComponent();
        }
    }
}
