/*
 * Builds the page from its XAML markup in the constructor and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerBalanceInquiryPage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerBalanceInquiryPage : Page
    {
        public CustomerBalanceInquiryPage()
        {
            InitializeComponent();
        }
    }
}
