using System.Windows;

namespace Primary.Views.CS
{
    public partial class ListingEditWindow : Window
    {
        public ListingEditWindow()
        {
            // The window has no code-behind logic beyond loading its XAML.
            InitializeComponent();
        }
    }
}
