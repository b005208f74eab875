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
    /// TrackMappingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TrackMappingPage : Page
    {
        /// <summary>
        /// The constructor only loads the XAML, which declares the TrackNet combo box.
        /// </summary>
        public TrackMappingPage()
        {
            InitializeComponent();
        }
    }
}
