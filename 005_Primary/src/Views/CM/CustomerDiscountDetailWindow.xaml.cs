using System.Windows;
using System.Windows.Controls;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.WebService.RestApiClient.Business.CM;

namespace Primary.Views.CM
{
    /// <summary>
    /// CustomerDiscountDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerDiscountDetailWindow : Window
    {
        /// <summary>
        /// Customer discount detail window with an empty grid in its XAML.
        /// </summary>
        public CustomerDiscountDetailWindow()
        {
            // Builds the window from its XAML before any other setup.
            InitializeComponent();
        }
    }
}
