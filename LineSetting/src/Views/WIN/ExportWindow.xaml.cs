/*
 * Code-behind for the export window; the constructor only loads the XAML, so the export options
 * and actions come from the markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Export;
using LineSetting.Views.WIN;
using NPOI;

// |========================================
// | 功能：Export操作区
// |========================================
namespace LineSetting.Views.WIN
{
    /// <summary>
    /// ExportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExportWindow : System.Windows.Window
    {
        public ExportWindow()
        {
            InitializeComponent();
        }


    }
}
