using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.LC
{
    /// <summary>
    /// PriceListManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListManagementPage : Page
    {
        /// <summary>
        /// The constructor only loads the XAML; the page defines no further behaviour here.
        /// </summary>
        public PriceListManagementPage()
        {
            InitializeComponent();
        }
    }
}
