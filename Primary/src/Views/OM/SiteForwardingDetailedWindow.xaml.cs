using Primary.ViewModels;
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

        /// <summary>
        /// Loads the bag whose number the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SiteForwardingDetailedViewModel).QueryCommand.Execute();
        }
    }
}
