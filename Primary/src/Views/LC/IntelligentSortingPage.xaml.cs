using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels;

namespace Primary.Views.LC
{
    /// <summary>
    /// IntelligentSortingPage.xaml 的交互逻辑
    /// </summary>
    public partial class IntelligentSortingPage : Page
    {
        /// <summary>
        /// Builds the page from its XAML; named elements and bindings exist only after this call.
        /// </summary>
        public IntelligentSortingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the sorting rules when the page opens, so its table exists before 新增 uses it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as IntelligentSortingViewModel).QueryCommand.Execute();
        }

        /// <summary>
        /// Copies the selected rule into the edit fields.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as IntelligentSortingViewModel).SelectionChangeCommand.Execute();
        }
    }
}
