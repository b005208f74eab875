/*
 * WPF window code-behind that loads its markup and handles cancel by ending the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderPreFeeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderPreFeeWindow : Window
    {
        public OrderPreFeeWindow()
        {
            InitializeComponent();
        }

        private void CancelClick(object sender, RoutedEventArgs e) //取消
        {
            // Closes the window and makes ShowDialog return false; this works only for a window
            // opened with ShowDialog.
            DialogResult = false;
        }
    }
}
