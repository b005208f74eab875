using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    public partial class TotalOrderTrackWindow : Window
    {
        /// <summary>
        /// The XAML names this window wd and declares the OrderTracks combo box.
        /// </summary>
        public TotalOrderTrackWindow()
        {
            // OrderTracks stays null until this call has loaded the XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.TotalOrderTrackViewModel)?.QueryCommand.Execute();
        }
    }
}
