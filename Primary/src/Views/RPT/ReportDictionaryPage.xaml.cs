/*
 * Code-behind for a report page that only builds its XAML-defined content and adds no handlers or
 * state.
 */
#region Using

using Core;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.RPT
{
    /// <summary>
    /// ReportDictionaryPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportDictionaryPage : Page
    {
        public ReportDictionaryPage()
        {
            InitializeComponent();
        }
    }
}
