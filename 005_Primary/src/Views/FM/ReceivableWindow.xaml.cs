using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ReceivableWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReceivableWindow : Window
    {
        public ReceivableWindow()
        {
            InitializeComponent();
        }
    }
}
