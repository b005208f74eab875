using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using Microsoft.Win32;

namespace Primary.Views.CM
{
    /// <summary>
    /// ProblemPieceAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemPieceAddWindow : Window
    {
        /// <summary>
        /// Only the XAML is loaded; this class declares nothing else.
        /// </summary>
        public ProblemPieceAddWindow()
        {
            // Named controls become usable only after this returns.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's InitCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OM.ProblemPieceAddWindowViewModel)?.InitCommand.Execute();
        }

    }
}
