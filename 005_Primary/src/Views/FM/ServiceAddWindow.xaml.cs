using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ServiceAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceAddWindow : Window
    {
        /// <summary>
        /// Builds the window from its XAML layout before it is shown.
        /// </summary>
        public ServiceAddWindow()
        {
            InitializeComponent();
        }
    }
}
