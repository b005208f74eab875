/*
 * Code-behind for the picking-list window; its constructor only loads the XAML layout.
 */
using System.Windows;

namespace Primary.Views.CS
{
    /// <summary>
    /// GeneratePickingListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GeneratePickingListWindow : Window
    {
        public GeneratePickingListWindow()
        {
            InitializeComponent();
        }

    }
}
