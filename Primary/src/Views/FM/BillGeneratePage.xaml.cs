/*
 * Code-behind for a page that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    public partial class BillGeneratePage : Page
    {
        public BillGeneratePage()
        {
            InitializeComponent();
        }

    }
}
