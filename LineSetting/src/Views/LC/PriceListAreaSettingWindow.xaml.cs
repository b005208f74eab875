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
    /// PriceListAreaSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListAreaSettingWindow : Window
    {
        /// <summary>
        /// The constructor loads the XAML; the handlers below pass the window's events to its view model.
        /// </summary>
        public PriceListAreaSettingWindow()
        {
            InitializeComponent();
        }

        private PriceListAreaSettingViewModel ViewModel
        {
            get { return DataContext as PriceListAreaSettingViewModel; }
        }

        /// <summary>
        /// 窗口打开时读取调用者给定 Id 的价格表的分区
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.QueryCommand.Execute(null);
        }

        /// <summary>
        /// 输入目的地时筛选下拉列表
        /// </summary>
        private void Des_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ViewModel.SelectDesCommand.Execute(null);
        }

        private void Area_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.PriceSelectedCommand.Execute(null);
        }

    }
}
