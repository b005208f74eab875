using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels.LC;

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

        /// <summary>
        /// Reads the transaction to edit once the caller has set Type, ServiceProviderId and the transaction id.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceAddWindowViewModel).OperateCommand.Execute();
        }

        /// <summary>
        /// Works out the balance after this amount when the amount box loses focus.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceAddWindowViewModel).LostFocusCommand.Execute();
        }
    }
}
