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
    }
}
