/*
 * WPF window code-behind that does nothing beyond loading its XAML markup on construction.
 */
using System.Windows;

namespace Primary.Views.CS
{
    /// <summary>
    /// MessageWidow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWidow : Window
    {
        public MessageWidow()
        {
            InitializeComponent();
        }
    }
}
