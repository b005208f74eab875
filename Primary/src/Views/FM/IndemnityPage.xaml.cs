/*
 * Page with all layout and bindings in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// IndemnityPage.xaml 的交互逻辑
    /// </summary>
    public partial class IndemnityPage : Page
    {
        public IndemnityPage()
        {
            // Named elements become available once this returns.
            InitializeComponent();
        }
    }
}
