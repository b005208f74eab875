/*
 * Creates the page by loading its XAML-declared controls; the code-behind adds no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// TrackMappingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TrackMappingPage : Page
    {
        public TrackMappingPage()
        {
            InitializeComponent();
        }
    }
}
