/*
 * Window code-behind that only loads its XAML-defined content and adds no handlers or state of its
 * own.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Primary.Views.WIN
{
    /// <summary>
    /// ExportWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ExportWindow : Window
    {
        public ExportWindow()
        {
            InitializeComponent();
        }
    }
}
