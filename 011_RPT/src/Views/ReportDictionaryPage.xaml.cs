using System.Windows;
using System.Windows.Controls;

namespace RPT.Views
{
    /// <summary>
    /// ReportDictionaryPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportDictionaryPage : Page
    {
        /// <summary>
        /// Only loads the XAML layout; no logic lives in this code-behind.
        /// </summary>
        public ReportDictionaryPage()
        {
            InitializeComponent();
        }
    }
}
