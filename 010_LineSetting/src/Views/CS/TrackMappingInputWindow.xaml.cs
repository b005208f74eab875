using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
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
        /// The constructor only loads the XAML; this window defines no further behaviour here.
        /// </summary>
        public TrackMappingInputWindow()
        {
            InitializeComponent();
        }
    }
}
