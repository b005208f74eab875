using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.LC
{
    /// <summary>
    /// PriceListAreaSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListAreaSettingWindow : Window
    {
        /// <summary>
        /// The constructor only loads the XAML; this window has no code-behind logic here.
        /// </summary>
        public PriceListAreaSettingWindow()
        {
            InitializeComponent();
        }
    }
}
