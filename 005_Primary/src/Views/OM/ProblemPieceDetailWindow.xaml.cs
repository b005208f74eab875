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
    }
}
