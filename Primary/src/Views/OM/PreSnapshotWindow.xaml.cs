#region Using

using Core;

using Primary.ViewModels.OM;
using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// PreSnapshotWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreSnapshotWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; the constructor only loads its markup.
        /// </summary>
        public PreSnapshotWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the snapshot the caller set in SnapShotString.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PreSnapshotWindowViewModel).LoadedCommand.Execute();
        }
    }
}
