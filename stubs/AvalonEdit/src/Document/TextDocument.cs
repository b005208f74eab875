// Stand-in for ICSharpCode.AvalonEdit.Document.TextDocument (not served here): the text buffer
// that view models hold and a TextEditor shows and edits.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private string _text = "";

        public TextDocument()
        {
        }

        /// <summary>
        /// Raised after Text changed, so an editor showing this document can follow.
        /// </summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (_text == value) return;
                _text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
