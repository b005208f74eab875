/*
 * WPF window code-behind; its constructor loads the XAML markup and nothing else.
 */
using System.Windows;

namespace Primary.Views.FM
{
    /// <summary>
    /// TotalCostAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TotalCostAddWindow : Window
    {
        public TotalCostAddWindow()
        {
            InitializeComponent();
        }

    }
}
