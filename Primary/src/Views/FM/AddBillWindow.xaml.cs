/*
 * Code-behind for a window that loads its XAML and closes itself when its IsEnabled turns false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// Interaction logic for AddBillWindow.xaml
    /// </summary>
    public partial class AddBillWindow : Window
    {
        public AddBillWindow()
        {
            InitializeComponent();
        }

        private void MButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void LoginWindow_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the new IsEnabled value, so switching the window off, for example
            // through a binding, closes it, while switching it back on does nothing.
            if (!(bool)e.NewValue)
            {
                this.Close();
            }
        }

        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {

        }
    }
}
