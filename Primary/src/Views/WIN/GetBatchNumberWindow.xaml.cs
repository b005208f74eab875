/*
 * Window code-behind that only loads its XAML-defined content and adds no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.WIN
{
    /// <summary>
    /// GetBatchNumberWindow.xaml 的互動邏輯
    /// </summary>
    public partial class GetBatchNumberWindow : Window
    {
        public GetBatchNumberWindow()
        {
            InitializeComponent();
        }
    }
}
