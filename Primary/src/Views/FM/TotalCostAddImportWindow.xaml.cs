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

        /// <summary>
        /// On load the view model builds the empty table that 添加行, 删除行 and 导入 fill.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Primary.ViewModels.FM.TotalCostAddImportViewModel).QueryCommand.Execute();
        }
    }
}
