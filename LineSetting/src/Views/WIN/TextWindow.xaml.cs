/*
 * Shows an AvalonEdit TextDocument in a dialog with optional syntax highlighting, line numbers and
 * editing. Its settings are dependency properties, and the window is its own DataContext so the
 * XAML can bind to them. Callers set Text, TextLanguage, ShowLineNumbers and IsEditable, show the
 * window, and can read Text back after it returns.
 */
using System;
using System.Windows;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Document;

namespace LineSetting.Views.WIN
{
    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : Window
    {
        public static readonly DependencyProperty TextDocumentProperty = DependencyProperty.Register("TextDocument", typeof(TextDocument), typeof(TextWindow), new PropertyMetadata(null));

        public TextDocument TextDocument
        {
            get { return (TextDocument)GetValue(TextDocumentProperty); }
            set { SetValue(TextDocumentProperty, value); }
        }

        private static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(TextWindow), new PropertyMetadata(null));

        private IHighlightingDefinition SyntaxHighlighting
        {
            get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        /// <summary>
        /// Converts a highlighting name to a definition through AvalonEdit's HighlightingManager;
        /// reads null when no definition is set.
        /// </summary>
        public string TextLanguage
        {
            get { return SyntaxHighlighting == null ? null : SyntaxHighlighting.Name; }
            set { SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(value); }
        }

        public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextWindow), new PropertyMetadata(false));

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        /// <summary>
        /// Reads and writes the TextDocument that the constructor creates; a null value is stored
        /// as an empty string.
        /// </summary>
        public string Text
        {
            get { return TextDocument.Text; }
            set { TextDocument.Text = value ?? ""; }
        }

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(TextWindow), new PropertyMetadata(false));

        /// <summary>
        /// Also sets IsEditableVisible to "Visible" or "Collapsed"; only assignment through this
        /// setter keeps the two in step, since SetValue on IsEditableProperty does not run it.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set
            {
                if (value)
                {
                    this.SetValue(IsEditableVisibleProperty, "Visible");
                }
                else
                {
                    this.SetValue(IsEditableVisibleProperty, "Collapsed");
                }
                this.SetValue(IsEditableProperty, value);
            }
        }

        private static readonly DependencyProperty IsEditableVisibleProperty = DependencyProperty.Register("IsEditableVisible", typeof(string), typeof(TextWindow), new PropertyMetadata("Collapsed"));

        private string IsEditableVisible
        {
            get { return (string)GetValue(IsEditableVisibleProperty); }
            set { SetValue(IsEditableVisibleProperty, value); }
        }

        /// <summary>
        /// The window is its own DataContext so its properties bind in XAML; each window gets a
        /// fresh TextDocument.
        /// </summary>
        public TextWindow()
        {
            InitializeComponent();
            this.DataContext = this;
            this.TextDocument = new TextDocument();
        }

        /// <summary>
        /// Any exception from the clipboard is swallowed, so a failed copy does nothing visible.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(this.TextDocument.Text);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns false to a ShowDialog caller; OK below returns true.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
