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

        /// <summary>
        /// The chosen receipt row fills the editor fields.
        /// </summary>
        private void dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.ReceivableViewModel).SelectionChangeCommand.Execute();
        }

        /// <summary>
        /// A changed payment method reads the balance of its wallet.
        /// </summary>
        private void PayMethod_LostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.ReceivableViewModel).PayMethodChangeCommand.Execute();
        }
    }
}
