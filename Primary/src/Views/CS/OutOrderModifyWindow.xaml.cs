/*
 * Builds this window's controls from its XAML markup and adds no behaviour of its own.
 */
using System.Windows;

namespace Primary.Views.CS
{
    public partial class OutOrderModifyWindow : Window
    {
        public OutOrderModifyWindow()
        {
            InitializeComponent();
        }
    }
}
