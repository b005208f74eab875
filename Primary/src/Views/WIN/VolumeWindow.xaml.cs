using System.Windows;

namespace Primary.Views.WIN
{
    /// <summary>
    /// Interaction logic for VolumeWindow.xaml
    /// </summary>
    public partial class VolumeWindow : Window
    {
        /// <summary>
        /// Layout comes entirely from the XAML, and this class adds no behaviour.
        /// </summary>
        public VolumeWindow()
        {
            InitializeComponent();
        }
    }
}
