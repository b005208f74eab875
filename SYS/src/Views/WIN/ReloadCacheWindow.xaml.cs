/*
 * Opens a window whose XAML content is loaded only at run time; in design mode InitializeComponent
 * is skipped.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SYS.Views.WIN
{
    /// <summary>
    /// ReloadCacheWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReloadCacheWindow : Window
    {


        public ReloadCacheWindow()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {

                InitializeComponent();

            }
        }
    }
}
