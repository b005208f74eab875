/*
 * Window that, when loaded, runs its DataContext's LoadCommand; the DataContext must already be an
 * OrderInputPreSetting, since the as-cast otherwise yields null and calling Execute throws.
 */
#region Using

using Core;

using Primary.ViewModels;
using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderInputPreSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderInputPreSettingWindow : Window
    {
        public OrderInputPreSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the saved settings.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as OrderInputPreSetting).LoadCommand.Execute();
        }
    }
}
