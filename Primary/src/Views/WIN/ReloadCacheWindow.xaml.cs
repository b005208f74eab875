/*
 * Window code-behind that skips loading its content under a designer.
 */
using System.ComponentModel;
using System.Windows;

namespace Primary.Views.WIN
{
    /// <summary>
    /// ReloadCacheWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ReloadCacheWindow : Window
    {
        public ReloadCacheWindow()
        {
            // In design mode the constructor returns before InitializeComponent, so the window
            // stays empty there.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            InitializeComponent();
        }
    }
}
