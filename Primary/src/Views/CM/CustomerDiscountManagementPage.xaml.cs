/*
 * Builds the page from its XAML through InitializeComponent; the class declares nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Primary.Views.CM
{
    public partial class CustomerDiscountManagementPage : Page
    {
        public CustomerDiscountManagementPage()
        {
            InitializeComponent();
        }
    }
}
