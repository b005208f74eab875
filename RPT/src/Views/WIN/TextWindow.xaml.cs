/*
 * Dialog that shows a text document in an AvalonEdit editor, with optional syntax highlighting,
 * line numbers and an editable mode. The window is its own DataContext, so bindings in its XAML
 * resolve to TextDocument, SyntaxHighlighting, ShowLineNumbers, IsEditable and IsEditableVisible.
 * Callers set Text and TextLanguage, then read Text back along with the dialog result from OK or
 * Close.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Windows;

namespace RPT.Views.WIN
{
    /// <summary>
    /// TextWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TextWindow : Window
    {
        public static readonly DependencyProperty TextDocumentProperty = DependencyProperty.Register("TextDocument", typeof(TextDocument), typeof(TextWindow));
        private static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(TextWindow));
        public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(TextWindow), new PropertyMetadata(false));
        private static readonly DependencyProperty IsEditableVisibleProperty = DependencyProperty.Register("IsEditableVisible", typeof(string), typeof(TextWindow), new PropertyMetadata("Collapsed"));

        public TextWindow()
        {
            InitializeComponent();
            this.DataContext = this;
            // Created after InitializeComponent and before any caller can set Text, whose
            // accessors need an existing document.
            TextDocument = new TextDocument();
        }

        public TextDocument TextDocument
        {
            get { return (TextDocument)GetValue(TextDocumentProperty); }
            set { SetValue(TextDocumentProperty, value); }
        }

        private IHighlightingDefinition SyntaxHighlighting
        {
            get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        /// <summary>
        /// Looks up the highlighting definition by name from AvalonEdit's shared manager. Reading
        /// it returns the current definition's name, or null when none is set.
        /// </summary>
        public string TextLanguage
        {
            get { return SyntaxHighlighting?.Name; }
            set { SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(value); }
        }

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public string Text
        {
            get { return TextDocument.Text; }
            // A null value is stored as an empty string.
            set { TextDocument.Text = value ?? ""; }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set
            {
                // IsEditableVisible holds the matching Visibility name as a string and is set
                // before IsEditable itself; the two change together only when set through this
                // property.
                if (value)
                {
                    SetValue(IsEditableVisibleProperty, "Visible");
                }
                else
                {
                    SetValue(IsEditableVisibleProperty, "Collapsed");
                }
                SetValue(IsEditableProperty, value);
            }
        }

        private string IsEditableVisible
        {
            get { return (string)GetValue(IsEditableVisibleProperty); }
            set { SetValue(IsEditableVisibleProperty, value); }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any clipboard error is ignored, so a failed copy has no effect.
                Clipboard.SetText(this.TextDocument.Text);
            }
            catch (Exception) { }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close reports false to a ShowDialog caller, and OK reports true.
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
