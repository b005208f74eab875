using System.Windows;

namespace Primary.Views.OM
{
    public partial class SiteForwardingEditWindow : Window
    {
        /// <summary>
        /// Dialog for editing a site forwarding.
        /// </summary>
        public SiteForwardingEditWindow()
        {
            InitializeComponent();
        }
    }
}
