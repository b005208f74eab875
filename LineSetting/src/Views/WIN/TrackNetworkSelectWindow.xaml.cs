using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.WIN
{
    /// <summary>
    /// TrackNetworkSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrackNetworkSelectWindow : Window
    {
        /// <summary>
        /// The constructor only loads the XAML, which binds the view model.
        /// </summary>
        public TrackNetworkSelectWindow()
        {
            InitializeComponent();
        }
    }
}
