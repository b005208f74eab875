using System.Windows;
using LineSetting.ViewModels.WIN;

namespace Primary.Views.WIN
{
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
