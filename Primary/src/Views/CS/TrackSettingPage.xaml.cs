/*
 * Builds the page from its XAML markup, with no other code-behind.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    public partial class TrackSettingPage : Page
    {
        public TrackSettingPage()
        {
            InitializeComponent();
        }
    }
}
