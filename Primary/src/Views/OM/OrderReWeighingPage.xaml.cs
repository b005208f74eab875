/*
 * Page whose layout and bindings live in its XAML.
 */
using System.Windows.Controls;

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderReWeighingPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderReWeighingPage : Page
    {
        public OrderReWeighingPage()
        {
            // Loads it; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
