/*
 * Code-behind for a report window that only builds its XAML-defined content, with no handlers or
 * state.
 */
#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.RPT
{
    /// <summary>
    /// ReportPermissionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReportPermissionWindow : Window
    {
        public ReportPermissionWindow()
        {
            InitializeComponent();
        }
    }
}
