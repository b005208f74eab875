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
    /// TrackSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TrackSettingPage : Page
    {
        /// <summary>
        /// The constructor only loads the XAML layout; the page has no further logic here.
        /// </summary>
        public TrackSettingPage()
        {
            InitializeComponent();
        }
    }
}
