/*
 * Hosts an AvalonEdit TextDocument in a dialog window. The document, syntax highlighting, line
 * numbers and editability are dependency properties, and the XAML binds to them through the window
 * itself as data context. Text and TextLanguage are plain wrappers: Text reads and writes the
 * document, and TextLanguage looks up a highlighting definition by name. Setting IsEditable also
 * stores a "Visible" or "Collapsed" string for bound visibility. The buttons copy the text, or
 * close the window with a false or true dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Controls
{
    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : Window
    {

        public static readonly DependencyProperty TextDocumentProperty =
            DependencyProperty.Register("TextDocument", typeof(TextDocument), typeof(TextWindow), new PropertyMetadata(null));

        private static readonly DependencyProperty SyntaxHighlightingProperty =
            DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(TextWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(TextWindow), new PropertyMetadata(false));

        private static readonly DependencyProperty IsEditableVisibleProperty =
          DependencyProperty.Register("IsEditableVisible", typeof(string), typeof(TextWindow), new PropertyMetadata("Collapsed"));

        public TextWindow()
        {
            
            InitializeComponent();

            // Bindings in the XAML resolve against this window's own properties, so values such as
            // ShowLineNumbers and TextDocument are read from here.
            DataContext = this;


            // A fresh document is assigned so that Text can be read and written before any caller
            // supplies its own TextDocument.
            TextDocument = new TextDocument();
        }

       

        public TextDocument TextDocument
        {
            get
            {
                return (TextDocument)GetValue(TextDocumentProperty);
            }
            set
            {
                SetValue(TextDocumentProperty, value);
            }
        }

        public IHighlightingDefinition SyntaxHighlighting
        {
            get
            {
                return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty);
            }
            set
            {
                SetValue(SyntaxHighlightingProperty, value);
            }
        }
        //当前代码语言

        public string TextLanguage
        {
            get
            {
                if (SyntaxHighlighting != null)
                    return SyntaxHighlighting.Name;
                return null;
            }
            set
            {
                // The name is looked up in the shared HighlightingManager on every set, and
                // reading TextLanguage back goes through the stored definition, not the string
                // passed in.
                SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition(value);
            }
        }

       


        public bool ShowLineNumbers
        {
            get
            {
                return (bool)GetValue(ShowLineNumbersProperty);
            }
            set
            {
                SetValue(ShowLineNumbersProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return TextDocument.Text;
            }
            set
            {
                // A null value is stored as an empty string, so the document is never handed null
                // text.
                TextDocument.Text = value ?? "";
            }
        }

       



        public bool IsEditable
        {
            get
            {
                return (bool)GetValue(IsEditableProperty);
            }
            set
            {
                // The visibility string is updated only through this CLR setter; a binding or a
                // direct SetValue on IsEditableProperty changes IsEditable without touching
                // IsEditableVisible.
                if (value == true)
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

        public string IsEditableVisible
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

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard errors are swallowed, so a failed copy shows no message.
                Clipboard.SetText(this.TextDocument.Text);
            }
            catch (Exception)
            {

                
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set before Close so that a caller waiting on ShowDialog sees false
            // here and true from the OK button.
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
