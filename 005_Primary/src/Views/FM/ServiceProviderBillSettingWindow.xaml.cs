using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceProviderBillSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderBillSettingWindow : Window
    {
        public ServiceProviderBillSettingWindow()
        {
            InitializeComponent();
        }
    }
}
