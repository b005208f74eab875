/*
 * Builds the page's controls from its XAML markup; construction is the only work this code-behind
 * does.
 */
using System.Windows;
using System.Windows.Controls;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Util;


namespace Primary.Views.CS
{
    public partial class OrderTrackManagementPage : Page
    {
        public OrderTrackManagementPage()
        {
            InitializeComponent();
        }
    }
}
