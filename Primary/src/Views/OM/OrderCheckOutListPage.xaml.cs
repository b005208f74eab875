/*
 * Code-behind for a page that only builds its XAML-defined content in the constructor, adding no
 * event handlers or state.
 */
#region Using

using Core;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using ICSharpCode.AvalonEdit.Document;

#endregion

namespace Primary.Views.OM
{
    /// <summary>
    /// OrderCheckOutListPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckOutListPage : Page
    {
        public OrderCheckOutListPage()
        {
            InitializeComponent();
        }
    }
}
