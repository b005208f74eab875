/*
 * Window built only from its XAML, with no code-behind handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// DetailedBillInquiryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DetailedBillInquiryWindow : Window
    {
        public DetailedBillInquiryWindow()
        {
            // Creates the named elements from the XAML.
            InitializeComponent();
        }
    }
}
