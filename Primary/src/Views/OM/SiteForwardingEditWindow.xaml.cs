using Primary.ViewModels;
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

        /// <summary>
        /// Loads the forwarding record whose Id and bag number the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SiteForwardingEditViewModel).QueryCommand.Execute();
        }
    }
}
