/*
 * Window defined wholly by its XAML; this class holds no fields, handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderBillAddChargebackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillAddChargebackWindow : Window
    {
        public ServiceProviderBillAddChargebackWindow()
        {
            // Creates the XAML controls.
            InitializeComponent();
        }
    }
}
