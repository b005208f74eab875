using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Primary.Views.CS
{
    public partial class PickUpUpdateWindow : Window
    {
        /// <summary>
        /// The XAML class name is PickUpUpdateWindow with a capital U, which must match this class
        /// name exactly.
        /// </summary>
        public PickUpUpdateWindow()
        {
            // Loads the XAML, which names the window wd, before any code refers to it.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.CS.PickUpUpdateWindowViewModel)?.QueryCommand.Execute();
        }
    }
}
