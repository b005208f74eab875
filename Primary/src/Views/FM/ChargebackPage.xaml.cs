/*
 * Code-behind for a page that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Primary.Views.FM
{
    public partial class ChargebackPage : Page
    {
        public ChargebackPage()
        {
            InitializeComponent();
        }
    }
}
