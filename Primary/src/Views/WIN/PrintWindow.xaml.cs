/*
 * Window code-behind that only loads its XAML-defined content.
 */
using System.Windows;

namespace Primary.Views.WIN
{
    public partial class PrintWindow : Window
    {
        public PrintWindow()
        {
            InitializeComponent();
        }
    }
}
