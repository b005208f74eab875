using System.Windows;
using System.Windows.Controls;

namespace RPT.Views
{
    /// <summary>
    /// ReportRunPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportRunPage : Page
    {
        public ReportRunPage()
        {
            InitializeComponent();
        }

        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyName.Equals("IsSelected"))
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
        }
    }
}
