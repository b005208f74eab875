/*
 * Page whose toolbar, on load, hides its template's overflow part and drops the main panel
 * border's margin.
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
    /// ReportManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportManagementPage : Page
    {
        public ReportManagementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sender must be a ToolBar; it is not null-checked.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolbar = sender as ToolBar;

            var overFlowGrid = toolbar.Template.FindName("OverflowGrid", toolbar) as FrameworkElement;
            // Named template parts may be absent in a restyled toolbar, so each change is skipped
            // when FindName finds nothing.
            if (overFlowGrid != null)
            {
                overFlowGrid.Visibility = Visibility.Collapsed;
            }

            var mainPanelBorder = toolbar.Template.FindName("MainPanelBorder", toolbar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }
    }
}
