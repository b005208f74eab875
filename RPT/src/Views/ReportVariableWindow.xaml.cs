/*
 * Code-behind for the variable window; its constructor only loads the XAML layout.
 */
using System.Windows;

namespace RPT.Views
{
    /// <summary>
    /// ReportVariableWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReportVariableWindow : Window
    {
        public ReportVariableWindow()
        {
            InitializeComponent();
        }
    }
}
