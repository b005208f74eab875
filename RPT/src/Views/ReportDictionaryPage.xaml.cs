using System.Windows;
using System.Windows.Controls;
using RPT.ViewModels;

namespace RPT.Views
{
    /// <summary>
    /// ReportDictionaryPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportDictionaryPage : Page
    {
        /// <summary>
        /// Loads the XAML layout.
        /// </summary>
        public ReportDictionaryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the dictionaries when the page opens, so its table exists before 新增 uses it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ReportDictionaryViewModel).QueryCommand.Execute();
        }
    }
}
