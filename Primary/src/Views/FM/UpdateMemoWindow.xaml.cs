/*
 * WPF window code-behind; the constructor loads the window's XAML markup, nothing more.
 */
using System.Windows;

namespace Primary.Views.FM
{
    /// <summary>
    /// UpdateMemoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateMemoWindow : Window
    {
        public UpdateMemoWindow()
        {
            InitializeComponent();
        }

    }
}
