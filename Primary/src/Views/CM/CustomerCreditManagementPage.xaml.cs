/*
 * Creates the page by loading its XAML-declared controls and bindings; the code-behind holds no
 * further logic.
 */
using System.Windows;
using System.Windows.Controls;


namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerCreditManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerCreditManagementPage : Page
    {
        public CustomerCreditManagementPage()
        {
            InitializeComponent();
        }
    }
}
