/*
 * Constructs the page from its XAML markup via InitializeComponent, with no event handlers in the
 * code-behind.
 */
using System.Windows;
using System.Windows.Controls;


namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerDataManagementListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerDataManagementPage : Page
    {
        public CustomerDataManagementPage()
        {
            InitializeComponent();
        }
    }
}
