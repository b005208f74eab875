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
    /// TrackSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TrackSettingPage : Page
    {
        /// <summary>
        /// The constructor loads the XAML; Search_Click below runs the view model's quick search.
        /// </summary>
        public TrackSettingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 快速查询：按名称或代码搜索
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as TrackSettingViewModel).SearchAction(SearchText.Text);
        }

    }
}
