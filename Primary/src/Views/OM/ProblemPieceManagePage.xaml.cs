#region Using

using Core;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// ProblemPieceManagePage.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemPieceManagePage : Page
    {
        /// <summary>
        /// The page is defined in XAML; this constructor only loads its markup.
        /// </summary>
        public ProblemPieceManagePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's LoadedCommand, which fills the search conditions.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.OM.ProblemPieceManagePageViewModel)?.LoadedCommand.Execute();
        }
    }
}
