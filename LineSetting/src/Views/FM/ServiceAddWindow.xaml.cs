using LineSetting.Models;
using LineSetting.ViewModels;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;
using LineSetting.Views.WIN;

namespace LineSetting.Views.FM
{
    /// <summary>
    /// ServiceAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceAddWindow : Window
    {
        /// <summary>
        /// The constructor loads the XAML, including the Cb_BankName combo box; the handlers below
        /// pass the window's events to its view model.
        /// </summary>
        public ServiceAddWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口打开时按调用者给定的 Type 读取（"Update" 时读取该笔转账）
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceAddWindowViewModel).OperateCommand.Execute(null);
        }

        /// <summary>
        /// 金额输入完后重算转账后余额
        /// </summary>
        private void Amount_LostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as ServiceAddWindowViewModel).LostFocusCommand.Execute(null);
        }

    }
}
