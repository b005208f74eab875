using System.Windows;
using System.Windows.Controls;
using Primary.Configuration.DataGridProfile;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.Utility.LinqExpressionBuilder;
using Primary.Utility.FileDirectoryHelper.Excel;
using Primary.WebService.RestApiClient.Business.CM;
using Primary.WebService.RestApiClient.Business.CS;

namespace Primary.Views.CS
{
    public partial class ReturnResendPage : Page
    {
        /// <summary>
        /// Code-behind for the returns and resends page, with a header button and data grid
        /// declared in the XAML.
        /// </summary>
        public ReturnResendPage()
        {
            // The named controls dg and btn_setting_column are available only after this call.
            InitializeComponent();
        }
    }
}
