#region Using

using Core;

using Primary.ViewModels;
using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// MainNumberSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainNumberSelectWindow : Window
    {
        /// <summary>
        /// The window is defined in XAML; this constructor only loads the markup.
        /// </summary>
        public MainNumberSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the master waybills of the state the caller set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MainNumberSelectViewModel).QueryCommand.Execute();
        }
    }
}
