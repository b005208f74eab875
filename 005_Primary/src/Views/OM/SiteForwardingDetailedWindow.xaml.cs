using System.Windows;

namespace Primary.Views.OM
{
    public partial class SiteForwardingDetailedWindow : Window
    {
        /// <summary>
        /// Dialog showing the details of one site forwarding.
        /// </summary>
        public SiteForwardingDetailedWindow()
        {
            InitializeComponent();
        }
    }
}
