/*
 * Code-behind for a page that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    public partial class BillInquiryPage : Page
    {
        public BillInquiryPage()
        {
            InitializeComponent();
        }
    }
}
