using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using LineSetting.ViewModels;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.CS
{
    /// <summary>
    /// TrackSettingInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrackSettingInputWindow : Window
    {
        /// <summary>
        /// The constructor loads the XAML, which declares the TrackStatus combo box; the handlers
        /// below pass the window's events to its view model.
        /// </summary>
        public TrackSettingInputWindow()
        {
            InitializeComponent();
          
        }

        private TrackSettingInputViewModel ViewModel
        {
            get { return DataContext as TrackSettingInputViewModel; }
        }

        /// <summary>
        /// 窗口打开时读取调用者给定 Id 的轨迹设置（新增时 Id 为空，不读取）
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.QueryCommand.Execute(null);
        }

        /// <summary>
        /// 输入时按文字筛选轨迹状态
        /// </summary>
        private void TrackStatus_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ViewModel.SelectTrackNetwrokCommand.Execute(TrackStatus.Text);
        }

       
    }
}
