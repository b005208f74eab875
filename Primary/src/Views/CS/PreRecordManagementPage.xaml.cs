/*
 * Builds the page's controls from its XAML markup in the constructor; the code-behind does nothing
 * beyond construction.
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
    public partial class PreRecordManagementPage : Page
    {
        public PreRecordManagementPage()
        {
            InitializeComponent();
        }
    }
}
