using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Primary.Views.FM
{
    /// <summary>
    /// TotalCostAddImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TotalCostAddImportWindow : Window
    {
        /// <summary>
        /// Loads the import window's XAML layout. Named controls are null until this call has run.
        /// </summary>
        public TotalCostAddImportWindow()
        {
            InitializeComponent();
        }
    }
}
