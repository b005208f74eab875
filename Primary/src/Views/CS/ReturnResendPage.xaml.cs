/*
 * Builds the page from its XAML markup, with no other code-behind.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    public partial class ReturnResendPage : Page
    {
        public ReturnResendPage()
        {
            InitializeComponent();
        }
    }
}
