using System.Windows;
using System.Windows.Controls;
using Primary.Configuration.DataGridProfile;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.WebService.RestApiClient.Business.CS;

namespace Primary.Views.CS
{
    public partial class OrderTransferPage : Page
    {
        /// <summary>
        /// Code-behind for the order transfer page; its XAML declares an empty grid, so no named
        /// elements exist yet.
        /// </summary>
        public OrderTransferPage()
        {
            // Loads the XAML markup; any setup added later must come after this call.
            InitializeComponent();
        }
    }
}
