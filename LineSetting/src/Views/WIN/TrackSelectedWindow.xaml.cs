using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using LineSetting.ViewModels.WIN;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.WIN
{
    /// <summary>
    /// TrackSelectedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrackSelectedWindow : Window
    {
        /// <summary>
        /// The constructor loads the XAML; Loaded below runs the view model's query.
        /// </summary>
        public TrackSelectedWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口打开时读取轨迹设置列表
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as TrackSelectedViewModel).QueryCommand.Execute(null);
        }

    }
}
