/*
 * Window with layout and bindings declared only in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderChooseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderChooseWindow : Window
    {
        public ServiceProviderChooseWindow()
        {
            // Controls are null until this call.
            InitializeComponent();
        }
    }
}
