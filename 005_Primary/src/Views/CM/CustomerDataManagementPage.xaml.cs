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
    /// CustomerDataManagementListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerDataManagementPage : Page
    {
        /// <summary>
        /// The XAML file is named CustomerDataManagementListPage but declares this class, so the
        /// link depends on x:Class, not the file name.
        /// </summary>
        public CustomerDataManagementPage()
        {
            // Loads the XAML that declares this class.
            InitializeComponent();
        }
    }
}
