/*
 * Page defined wholly by its XAML markup.
 */
using System.Windows.Controls;

namespace Primary.Views.OM
{
    /// <summary>
    /// OperationRecordPage.xaml 的交互逻辑
    /// </summary>
    public partial class OperationRecordPage : Page
    {
        public OperationRecordPage()
        {
            // Builds the named controls from it.
            InitializeComponent();
        }
    }
}
