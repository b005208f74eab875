using System.Windows;
using System.Windows.Controls;
using Primary.Configuration.DataGridProfile;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.Utility.TextValidationHelper;
using Primary.Utility.FileDirectoryHelper.Excel;
using Primary.WebService.RestApiClient.Business.CS;

namespace Primary.Views.CS
{
    public partial class OrderUpdateBatchWindow : Window
    {
        /// <summary>
        /// Batch order update window; its XAML declares only an empty grid, so there are no named
        /// controls to reference.
        /// </summary>
        public OrderUpdateBatchWindow()
        {
            // Must run before anything touches the window's content, since it builds the visual
            // tree from the XAML.
            InitializeComponent();
        }
    }
}
