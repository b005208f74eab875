/*
 * Code-behind for a WPF window, holding only a constructor whose body is empty.
 */
using Primary.ViewModels.CF;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CF
{
    /// <summary>
    /// OrganizationAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrganizationAddWindow : Window
    {
        public OrganizationAddWindow()
        {
            
        }
    }
}
