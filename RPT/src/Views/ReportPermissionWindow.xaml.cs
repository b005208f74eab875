/*
 * Code-behind for the permission window; its constructor only loads the XAML layout.
 */
using System.Windows;

namespace RPT.Views
{
    /// <summary>
    /// ReportPermissionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReportPermissionWindow
    {
        public ReportPermissionWindow()
        {
            InitializeComponent();
        }
    }
}
