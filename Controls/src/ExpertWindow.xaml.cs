/*
 * Defines a WPF window whose content and layout come from its paired XAML markup.
 */
namespace Controls
{
    using ICSharpCode.AvalonEdit.Highlighting;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Win32;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        public ExportWindow()
        {
            // Loads the XAML-defined content; named elements from the markup stay null until this
            // call runs.
            this.InitializeComponent();
        }
    }
}
