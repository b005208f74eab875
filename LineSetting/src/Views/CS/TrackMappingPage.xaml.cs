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
    /// TrackMappingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TrackMappingPage : Page
    {
        /// <summary>
        /// The constructor loads the XAML, which declares the TrackNet combo box; TrackNet_KeyUp below
        /// passes its text to the view model's network filter.
        /// </summary>
        public TrackMappingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 输入时按文字筛选跟踪网络
        /// </summary>
        private void TrackNet_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            (DataContext as TrackMappingViewModel).SelectTrackNetwrokCommand.Execute(TrackNet.Text);
        }

    }
}
