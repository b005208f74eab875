/*
 * Window that, when loaded, runs the LoadCommand of its OutSettingViewModel DataContext; any other
 * or missing DataContext makes the as-cast null, so Execute throws a NullReferenceException.
 */
#region Using

using Core;

using Primary.ViewModels.OM;
using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OutSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OutSettingWindow : Window
    {
        public OutSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the saved bag-number rules.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as OutSettingViewModel).LoadCommand.Execute();
        }
    }
}
