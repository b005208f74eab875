using NLog;
using Primary.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerPriceDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerPriceDetailWindow : Window
    {
        #region 全局变量

        /// <summary>
        /// This window has no constructor arguments, so whatever it shows has to be supplied after
        /// construction.
        /// </summary>
        public CustomerPriceDetailWindow()
        {
            // Loads the XAML markup; controls referenced by name exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Loads the prices of the client the caller set; the table is needed before lines can be added.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.CustomerPriceDetailWindowViewModel).QueryCommand.Execute();
        }

        #endregion


        #region 初始化数据

        #endregion

        #region 函数

        #endregion

        #region 控件事件
        #endregion
    }
}
