/*
 * Code-behind for a window that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    public partial class AddChargebackWindow : Window
    {
        public AddChargebackWindow()
        {
            InitializeComponent();
        }
    }
}
