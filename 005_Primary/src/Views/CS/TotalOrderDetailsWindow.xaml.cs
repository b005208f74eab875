using System.Windows;
using System.Windows.Controls;
using Primary.Configuration.DataGridProfile;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.Utility.FileDirectoryHelper.Excel;
using Primary.WebService.RestApiClient.Business.CS;

namespace Primary.Views.CS
{
    /// <summary>
    /// TotalOrderDetailsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TotalOrderDetailsWindow : Window
    {
        /// <summary>
        /// Window that shows total order details; its XAML holds only an empty grid.
        /// </summary>
        public TotalOrderDetailsWindow()
        {
            // Builds the window content from the XAML; other setup belongs after this line.
            InitializeComponent();
        }
    }
}
