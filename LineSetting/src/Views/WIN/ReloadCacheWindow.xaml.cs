/*
 * Code-behind for the cache reload window, whose constructor loads the XAML only outside design
 * mode.
 */
using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.WIN
{
    /// <summary>
    /// ReloadCacheWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReloadCacheWindow : Window
    {
        public ReloadCacheWindow()
        {
            // Skips loading the component when the window is created by a designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                InitializeComponent();
            }
        }
    }
}
