/*
 * Builds this page's controls from its XAML markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Primary.Views.OM
{
    public partial class SubcontractPage : Page
    {
        public SubcontractPage()
        {
            InitializeComponent();
        }
    }
}
