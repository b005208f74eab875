/*
 * Window defined wholly in XAML; the class adds no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// SelectServiceProviderBillTypeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectServiceProviderBillTypeWindow : Window
    {
        public SelectServiceProviderBillTypeWindow()
        {
            // Loads the markup so its named controls exist.
            InitializeComponent();
        }
    }
}
