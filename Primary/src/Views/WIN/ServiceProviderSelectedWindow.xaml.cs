/*
 * Code-behind for a window that only loads its XAML layout.
 */
using System.Windows;

namespace Primary.Views.WIN
{
    public partial class ServiceProviderSelectedWindow : Window
    {
        public ServiceProviderSelectedWindow()
        {
            InitializeComponent();
        }
    }
}
