/*
 * Builds this page's controls from its XAML markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Primary.Views.CS
{
    public partial class PickingListManagementPage : Page
    {
        public PickingListManagementPage()
        {
            InitializeComponent();
        }
    }
}
