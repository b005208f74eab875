/*
 * Window whose layout and bindings live only in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// ReceiptEditingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReceiptEditingWindow : Window
    {
        public ReceiptEditingWindow()
        {
            // Builds the controls before the window is shown.
            InitializeComponent();
        }
    }
}
