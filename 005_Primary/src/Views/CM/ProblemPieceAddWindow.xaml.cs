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

    }
}
