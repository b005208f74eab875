using System.Windows;
using System.Windows.Controls;
using Primary.Configuration.DataGridProfile;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.FileDirectoryHelper.Excel;
using Primary.Utility.LogHelper;
using Primary.WebService.RestApiClient.Business.CM;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerBalanceInquiryPage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerBalanceInquiryPage : Page
    {
        /// <summary>
        /// Customer balance inquiry page with an empty grid in its XAML.
        /// </summary>
        public CustomerBalanceInquiryPage()
        {
            // Builds the page from its XAML before it is used.
            InitializeComponent();
        }
    }
}
