/*
 * Code-behind for the SelectRoleWindow dialog; its constructor only loads the XAML layout and adds
 * no logic.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace RPT.Views.CF
{
    /// <summary>
    /// SelectRoleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectRoleWindow
    {
        public SelectRoleWindow()
        {
            InitializeComponent();
        }
    }
}
