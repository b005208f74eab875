#region Using

using Core;

using System.Windows;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// ProblemPieceDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemPieceDetailWindow : Window
    {
        /// <summary>
        /// Window defined in XAML; this constructor only loads the markup.
        /// </summary>
        public ProblemPieceDetailWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OM.ProblemPieceDetailWindowViewModel)?.LoadedCommand.Execute();
        }
    }
}
