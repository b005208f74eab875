/*
 * Window whose controls and bindings all come from XAML, with no handlers here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderBillImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillImportWindow : Window
    {
        public ServiceProviderBillImportWindow()
        {
            // Loads that XAML first.
            InitializeComponent();
        }
    }
}
