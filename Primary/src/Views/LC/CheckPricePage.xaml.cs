/*
 * Code-behind for a WPF page that only builds its XAML-defined content and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// CheckPricePage.xaml 的交互逻辑
    /// </summary>
    public partial class CheckPricePage : Page
    {
        public CheckPricePage()
        {
            InitializeComponent();
        }
    }
}
