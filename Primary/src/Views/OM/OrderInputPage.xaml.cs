/*
 * Builds its XAML page and selects a text box's whole text on focus.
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
    /// OrderInputPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderInputPage : Page
    {
        public OrderInputPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whole-text selection lets typing replace the old value; a non-TextBox sender casts to
        /// null and is skipped.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null) textbox.SelectAll();
        }
    }
}
