/*
 * A window that shows text in an AvalonEdit document and exposes its editor settings as dependency
 * properties for the XAML to bind to. The constructor makes the window its own DataContext and
 * creates an empty TextDocument, and Text reads and writes that document's content. TextLanguage
 * turns a highlighting name into a definition kept in a private property, and IsEditable keeps a
 * visibility string in step with its flag. The buttons copy the text to the clipboard or close the
 * window with a dialog result of true or false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Primary.Views.WIN
{
    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : Window
    {
        /// <summary>
        /// Holds the document the editor shows. Text reads and writes it directly, so it must not
        /// be null whenever Text is used.
        /// </summary>
        public static readonly DependencyProperty TextDocumentProperty = DependencyProperty.Register(
                "TextDocument",
                typeof(TextDocument),
                typeof(TextWindow),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets/sets the document displayed by this editor.
        /// </summary>
        public TextDocument TextDocument
        {
            get { return (TextDocument)GetValue(TextDocumentProperty); }
            set { SetValue(TextDocumentProperty, value); }
        }

        private static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register(
                "SyntaxHighlighting",
                typeof(IHighlightingDefinition),
                typeof(TextWindow),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets/sets the syntax highlighting rules used by the editor.
        /// </summary>
        private IHighlightingDefinition SyntaxHighlighting
        {
            get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        /// <summary>
        /// Gets/sets the name of the syntax highlighting used.
        /// </summary>
        public string TextLanguage
        {
            get { return SyntaxHighlighting == null ? null : SyntaxHighlighting.Name; }
            // The name is looked up in AvalonEdit's HighlightingManager, and a name it does not
            // know yields null, which leaves the editor without highlighting.
            set { SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(value); }
        }

        /// <summary>
        /// Shows/Hides the line numbers in the editor.
        /// </summary>
        public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register(
                "ShowLineNumbers",
                typeof(bool),
                typeof(TextWindow),
                new PropertyMetadata(false));

        /// <summary>
        /// Gets/sets whether the line numbers are show in the text editor.
        /// </summary>
        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public string Text
        {
            get
            {
                return TextDocument.Text;
            }
            set
            {
                // Null is written as an empty string.
                TextDocument.Text = value ?? "";
            }
        }

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
                "IsEditable",
                typeof(bool),
                typeof(TextWindow),
                new PropertyMetadata(false));
        public bool IsEditable
        {
            get
            {
                return (bool)GetValue(IsEditableProperty);
            }
            set
            {
                // The visibility string is set before the flag, and only through this CLR setter.
                // A XAML binding or SetValue on IsEditableProperty writes the dependency property
                // directly and leaves IsEditableVisible unchanged.
                if (value)
                    SetValue(IsEditableVisibleProperty, "Visible");
                else
                    SetValue(IsEditableVisibleProperty, "Collapsed");
                SetValue(IsEditableProperty, value);
            }
        }
        /// <summary>
        /// Holds "Visible" or "Collapsed" for the XAML to bind to. Its default of "Collapsed"
        /// matches IsEditable's default of false.
        /// </summary>
        private static readonly DependencyProperty IsEditableVisibleProperty = DependencyProperty.Register(
                "IsEditableVisible",
                typeof(string),
                typeof(TextWindow),
                new PropertyMetadata("Collapsed"));
        private string IsEditableVisible
        {
            get
            {
                return (string)GetValue(IsEditableVisibleProperty);
            }
            set
            {
                SetValue(IsEditableVisibleProperty, value);
            }
        }
        public TextWindow()
        {
            InitializeComponent();
            // The window is its own DataContext, so bindings in the XAML resolve against these
            // dependency properties.
            this.DataContext = this;
            // A fresh empty document is created after InitializeComponent, and Text depends on it
            // being set.
            this.TextDocument = new ICSharpCode.AvalonEdit.Document.TextDocument();
        }
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the clipboard is swallowed, so a failed copy gives no message
                // and the window stays open.
                Clipboard.SetText(TextDocument.Text);
            }
            catch (Exception)
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can be set only when the window was opened with ShowDialog, and
            // otherwise WPF throws InvalidOperationException. The caller of ShowDialog gets false
            // here and true from btnOk_Click.
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            this.Close();
        }
    }
}
