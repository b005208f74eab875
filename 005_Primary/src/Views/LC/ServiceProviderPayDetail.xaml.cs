using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.LC
{
    /// <summary>
    /// ServiceProviderPayDetail.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceProviderPayDetail : Window
    {
        /// <summary>
        /// InitializeComponent loads this window's XAML; named elements are unavailable before this
        /// call.
        /// </summary>
        public ServiceProviderPayDetail()
        {
            InitializeComponent();
        }
    }
}
