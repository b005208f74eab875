using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.WIN
{
    /// <summary>
    /// Interaction logic for TrackNetworkSelectWindow.xaml
    /// </summary>
    public partial class TrackNetworkSelectWindow : Window
    {
        /// <summary>
        /// Layout comes entirely from the XAML, and this class adds no behaviour.
        /// </summary>
        public TrackNetworkSelectWindow()
        {
            InitializeComponent();
        }
    }
}
