using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Primary.Views.CS
{
    public partial class PreRecordEditWindow : Window
    {
        /// <summary>
        /// Editing window for a pre-recorded order; both text boxes in its XAML, including FEE,
        /// share one mouse-down handler.
        /// </summary>
        public PreRecordEditWindow()
        {
            // Attaches the PreviewMouseLeftButtonDown handlers declared in the XAML and assigns
            // FEE.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's QueryCommand once the view is loaded, after its opener has set the
        /// values it reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.PreRecordEditViewModel)?.QueryCommand.Execute();
        }
        /// <summary>
        /// Preview events tunnel, so this runs before the text box handles the click itself.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The as cast yields null if the handler is ever attached to something other than a
            // TextBox.
            TextBox tb = sender as TextBox;
        }
    }
}
