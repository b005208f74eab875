using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// TotalOrderDetailsPage.xaml 的交互逻辑
    /// </summary>
    public partial class TotalOrderDetailsPage : Page
    {
        /// <summary>
        /// Page form of the total order details view; it needs a matching XAML file with this class
        /// name to compile.
        /// </summary>
        public TotalOrderDetailsPage()
        {
            // Loads the markup from the paired XAML before any other setup.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.TotalOrderDetailsViewModel)?.QueryCommand.Execute();
        }
    }
}
