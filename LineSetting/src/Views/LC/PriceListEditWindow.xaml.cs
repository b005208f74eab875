using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using LineSetting.ViewModels;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.LC
{
    /// <summary>
    /// PriceListEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListEditWindow : Window
    {
        /// <summary>
        /// The constructor loads the XAML; Loaded below runs the view model's query.
        /// </summary>
        public PriceListEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口打开时读取价格表（新建时 Id 为空，不读取）
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PriceListEditViewModel).QueryCommand.Execute(null);
        }

    }
}
