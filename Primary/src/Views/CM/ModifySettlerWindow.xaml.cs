/*
 * Window code-behind whose layout comes entirely from its XAML.
 */
using System.Windows;

namespace Primary.Views.CM
{
    /// <summary>
    /// ModifySettlerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ModifySettlerWindow : Window
    {
        public ModifySettlerWindow()
        {
            // Named controls exist only after this returns.
            InitializeComponent();
        }
    }
}
