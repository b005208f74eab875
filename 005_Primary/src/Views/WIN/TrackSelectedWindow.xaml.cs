using System.Windows;

namespace Primary.Views.WIN
{
    public partial class TrackSelectedWindow : Window
    {
        /// <summary>
        /// Layout comes entirely from the XAML, and this class adds no behaviour.
        /// </summary>
        public TrackSelectedWindow()
        {
            InitializeComponent();
        }
    }
}
