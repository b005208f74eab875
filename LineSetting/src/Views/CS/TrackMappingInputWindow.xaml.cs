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
    /// TrackMappingInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrackMappingInputWindow : Window
    {
        /// <summary>
        /// The constructor loads the XAML; Loaded below reads the mapping being edited.
        /// </summary>
        public TrackMappingInputWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 修改时（调用者给定了 Id）读取该映射；新增时不读取
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as TrackMappingInputViewModel;
            if (viewModel.Id.HasValue)
            {
                viewModel.QueryCommand.Execute(null);
            }
        }

    }
}
