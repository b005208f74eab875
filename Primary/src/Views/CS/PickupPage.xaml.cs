/*
 * Loads the page's XAML-defined controls in the constructor; InitializeComponent must run before
 * any named control is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Primary.Views.CS
{
    public partial class PickupPage : Page
    {
        public PickupPage()
        {
            InitializeComponent();
        }
        private void DataGrid_SelectionChanged()
        {
        }
    }
}
