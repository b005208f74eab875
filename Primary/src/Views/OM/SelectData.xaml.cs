using System.Windows;

namespace Primary.Views.OM
{
    /// <summary>
    /// Send-time dialog of the site forwarding page. Its DataContext is the caller's
    /// SiteForwardingViewModel, which reads SendTime after OK.
    /// </summary>
    public partial class SelectData : Window
    {
        public SelectData()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
