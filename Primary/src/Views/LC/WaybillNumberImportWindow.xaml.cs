using System.Windows;
using System.Windows.Controls;
using Primary.ViewModels.LC;

namespace Primary.Views.LC
{
    /// <summary>
    /// WaybillNumberImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WaybillNumberImportWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads this window's XAML; named elements are unavailable before this
        /// call.
        /// </summary>
        public WaybillNumberImportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the empty result table before any import or save.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as WaybillNumberImportViewModel).InitCommand.Execute();
        }
    }
}
