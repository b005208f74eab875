using System.Windows;
using System.Windows.Controls;
using RPT.ViewModels;

namespace RPT.Views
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
        /// Reads the report tree when the page opens, so its table exists before 新增 uses it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ReportManagementViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// Hands the tree to the view model once the selection has changed, so it fills the edit
        /// fields from the selected report.
        /// </summary>
        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            (DataContext as ReportManagementViewModel).SelectedCommand.Execute(sender as TreeView);
        }

        /// <summary>
        /// Hides the toolbar's overflow area and removes the main panel's margin by reaching into
        /// named template parts.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            // FindName gives null when the template has no such part, so each tweak is skipped
            // rather than throwing.
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness(0);
            }
        }
    }
}
