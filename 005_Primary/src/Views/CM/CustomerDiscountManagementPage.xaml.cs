using System.Windows;
using System.Windows.Controls;
using Primary.Configuration.DataGridProfile;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.WebService.RestApiClient.Business.CM;
using System.Windows.Media.Animation;


namespace Primary.Views.CM
{
    public partial class CustomerDiscountManagementPage : Page
    {
        /// <summary>
        /// Customer discount management page; its XAML declares an empty grid.
        /// </summary>
        public CustomerDiscountManagementPage()
        {
            // Loads the page markup before the page is used.
            InitializeComponent();
        }
    }
}
