/*
 * Code-behind for a page that only loads its XAML-defined content and adds no handlers or logic.
 */
#region Using

using Core;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// ManualSortingPage.xaml 的交互逻辑
    /// </summary>
    public partial class ManualSortingPage : Page
    {
        public ManualSortingPage()
        {
            InitializeComponent();
        }
    }
}
