using System.Windows;

namespace Primary.Views.OM
{
    public partial class SiteForwardingScanReceptionWindow : Window
    {
        /// <summary>
        /// Dialog for scanning receptions for site forwarding.
        /// </summary>
        public SiteForwardingScanReceptionWindow()
        {
            InitializeComponent();
        }
    }
}
