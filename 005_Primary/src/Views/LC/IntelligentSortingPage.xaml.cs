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
        /// Copies the selected rule into the edit fields.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as IntelligentSortingViewModel).SelectionChangeCommand.Execute();
        }
    }
}
