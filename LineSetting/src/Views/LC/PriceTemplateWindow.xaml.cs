/*
 * Code-behind for the price template window; the constructor only loads its XAML, so all other
 * behavior comes from the markup and its bindings.
 */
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
    /// PriceTemplateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceTemplateWindow : Window
    {
        public PriceTemplateWindow()
        {
            InitializeComponent();
        }

    }
}
