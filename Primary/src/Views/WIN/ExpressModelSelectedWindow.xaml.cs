/*
 * Window code-behind that only loads its XAML-defined content.
 */
using System.Windows;

namespace Primary.Views.WIN
{
    public partial class ExpressModelSelectedWindow : Window
    {
        public ExpressModelSelectedWindow()
        {
            InitializeComponent();
        }
    }
}
