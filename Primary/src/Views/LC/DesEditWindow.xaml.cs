using System.Windows;
using System.Windows.Controls;
using AForge.Video;
using AForge.Video.DirectShow;
using AForge.Controls;
using Primary.ViewModels.LC;

namespace Primary.Views.LC
{
    /// <summary>
    /// DesEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DesEditWindow : Window
    {
        /// <summary>
        /// Loads the window's XAML; named elements are available only after this call returns.
        /// </summary>
        public DesEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the postcode grid to the view model and reads the destination whose Id the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as DesEditViewModel).LoadedCommand.Execute(dg);
        }
    }
}
