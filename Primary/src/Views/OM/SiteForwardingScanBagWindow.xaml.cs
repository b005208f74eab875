/*
 * Window code-behind that only loads its XAML-defined content.
 */
using System.Windows;

namespace Primary.Views.OM
{
    public partial class SiteForwardingScanBagWindow : Window
    {
        public SiteForwardingScanBagWindow()
        {
            InitializeComponent();
        }
    }
}
