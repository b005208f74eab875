/*
 * Page code-behind that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Primary.Views.OM
{
    public partial class SiteForwardingPage : Page
    {
        public SiteForwardingPage()
        {
            InitializeComponent();
        }
    }
}
