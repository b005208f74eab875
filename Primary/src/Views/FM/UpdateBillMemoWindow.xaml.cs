/*
 * WPF window code-behind that only loads its XAML markup in the constructor.
 */
using System.Windows;

namespace Primary.Views.FM
{
    /// <summary>
    /// UpdateBillMemoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateBillMemoWindow : Window
    {
        public UpdateBillMemoWindow()
        {
            InitializeComponent();
        }

    }
}
