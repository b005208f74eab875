using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Primary.Common;
using Primary.Dto.DTOBase;
using Primary.Dto.DTOBase.Order;
using Primary.Helper;
using Primary.Source;
using 鲜花_新框架.Helper;
using 鲜花_新框架.Views.WIN;
using DTO = Primary.Dto.DTOBase;
using Primary.Dto.Adapter;
using System.Windows.Media.Effects;
using Primary.Views.WIN;
using Controls;
using Newtonsoft.Json.Linq;
using Primary.Api;
using Export;
using Primary.Dto.DTOBase.Collection;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderManagementPage : Page
    {
        /// <summary>
        /// InitializeComponent creates the page's XAML elements. Any setup that reads or binds
        /// named controls has to come after this call.
        /// </summary>
        public OrderManagementPage()
        {
            InitializeComponent();
        }
    }
}
