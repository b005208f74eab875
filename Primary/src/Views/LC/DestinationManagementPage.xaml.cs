/*
 * Code-behind for a WPF page that only builds its XAML-defined content; it holds no handlers or
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// DestinationManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class DestinationManagementPage : Page
    {
        public DestinationManagementPage()
        {
            InitializeComponent();
        }
    }
}
