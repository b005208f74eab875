using System.Windows;
using System.Windows.Controls;
using Primary.Configuration.DataGridProfile;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.WebService.RestApiClient.Business.CM;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerBalanceChangeRecordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerBalanceChangeRecordWindow : Window
    {
        /// <summary>
        /// Window listing a customer's balance change records; its XAML holds an empty grid.
        /// </summary>
        public CustomerBalanceChangeRecordWindow()
        {
            // Loads the XAML markup; any later setup must follow this call.
            InitializeComponent();
        }
    }
}
