/*
 * Code-behind for a report window that only builds its XAML content and adds no handlers or logic.
 */
#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.RPT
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
