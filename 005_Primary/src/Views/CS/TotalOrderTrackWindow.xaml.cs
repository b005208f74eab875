using System.Windows;
using System.Windows.Controls;
using Primary.DBHelper.DAL;
using Primary.Services.Main;
using Primary.Utility.LogHelper;
using Primary.WebService.RestApiClient.Business.CS;

namespace Primary.Views.CS
{
    public partial class TotalOrderTrackWindow : Window
    {
        /// <summary>
        /// The XAML names this window wd and declares the OrderTracks combo box.
        /// </summary>
        public TotalOrderTrackWindow()
        {
            // OrderTracks stays null until this call has loaded the XAML.
            InitializeComponent();
        }
    }
}
