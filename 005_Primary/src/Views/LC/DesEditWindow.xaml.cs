using System.Windows;
using System.Windows.Controls;
using AForge.Video;
using AForge.Video.DirectShow;
using AForge.Controls;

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
    }
}
