/*
 * Code-behind for a window that only loads its XAML layout.
 */
using System.Windows;

namespace Primary.Views.FM
{
    public partial class ChangePeriodWindow : Window
    {
        public ChangePeriodWindow()
        {
            InitializeComponent();
        }
    }
}
