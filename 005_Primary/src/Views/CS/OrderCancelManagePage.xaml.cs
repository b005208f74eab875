using System.Windows;
using System.Windows.Controls;
using Primary.Common;
using System.Windows.Media.TextFormatting;
using Primary.Api;
using Primary.Dto.DTOBase;
using Primary.Source;

namespace Primary.Views.CS
{
    /// <summary>
    /// OrderCancelManagePage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCancelManagePage : Page
    {
        /// <summary>
        /// Builds the cancellation page from XAML. Code that uses its named elements must run after
        /// this call.
        /// </summary>
        public OrderCancelManagePage()
        {
            InitializeComponent();
        }

    }
}
